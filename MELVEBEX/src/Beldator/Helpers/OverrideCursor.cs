/*
 * Replaces Mouse.OverrideCursor with a given cursor and restores the earlier one on Dispose. A
 * single static active instance keeps nested uses from stacking. OverrideBusyCursor always uses
 * Cursors.Wait and can queue its own disposal.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Beldator.Helpers
{
    public class OverrideCursor : IDisposable
    {
        /// <summary>
        /// The instance that currently holds the override; while it is set, new instances leave the
        /// cursor and their own savedCursor untouched.
        /// </summary>
        static OverrideCursor s_Instance;
        protected Cursor savedCursor;

        public OverrideCursor(Cursor newCursor)
        {
            if (s_Instance == null)
            {
                s_Instance = this;
                this.savedCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = newCursor;
            }
        }

        public void Dispose()
        {
            if (this == s_Instance)
            {
                s_Instance = null;
                if (savedCursor != Mouse.OverrideCursor)
                {
                    Mouse.OverrideCursor = this.savedCursor;
                    this.savedCursor = Mouse.OverrideCursor;
                }
            }
        }
    }

    public class OverrideBusyCursor : OverrideCursor
    {
        public OverrideBusyCursor()
            : base(Cursors.Wait)
        {
        }

        /// <summary>
        /// 消除自身
        /// </summary>
        /// <param name="autoDispose">是否自动在Dispatcher中消除</param>
        public OverrideBusyCursor(bool autoDispose)
            : this()
        {
            if (autoDispose)
            {
                // Dispose is queued on the current thread's dispatcher, so the wait cursor stays
                // until the dispatcher runs queued work after the current code returns.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => this.Dispose()));
            }
        }
    }
}
