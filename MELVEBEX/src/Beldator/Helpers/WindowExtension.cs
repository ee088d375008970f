/*
 * Owner lookup and modal dialog helpers for windows and the Win32 common dialogs. An owner may be
 * any element inside a window, or null for no owner.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Beldator.Helpers
{
    public static class WindowExtension
    {
        /// <summary>
        /// The window holding This; null when This is null or not inside a window.
        /// </summary>
        public static Window GetOwner(this DependencyObject This)
        {
            if (This == null)
                return null;
            return This as Window ?? Window.GetWindow(This);
        }

        /// <summary>
        /// Shows the window modally over the owner's window; true only when it closes with OK.
        /// </summary>
        public static bool ShowDialog(this Window This, DependencyObject owner)
        {
            Window ownerWindow = owner.GetOwner();
            // Only a window that has been shown can own another.
            if (ownerWindow != null && ownerWindow != This && new WindowInteropHelper(ownerWindow).Handle != IntPtr.Zero)
                This.Owner = ownerWindow;
            return This.ShowDialog() == true;
        }

        /// <summary>
        /// Shows the common dialog over the owner's window; true only when the user accepts it.
        /// </summary>
        public static bool ShowDialog(this CommonDialog This, DependencyObject owner)
        {
            Window ownerWindow = owner.GetOwner();
            return (ownerWindow != null ? This.ShowDialog(ownerWindow) : This.ShowDialog()) == true;
        }

        /// <summary>
        /// Closes a modal window with the given result; a window not shown modally just closes.
        /// </summary>
        public static void EndDialog(this Window This, bool result)
        {
            try
            {
                This.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                This.Close();
            }
        }

        /// <summary>
        /// Moves keyboard focus to the next element in tab order.
        /// </summary>
        public static bool MoveFocusNext(this FrameworkElement This)
        {
            return This.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static Point Center(this Rect This)
        {
            return new Point(This.X + This.Width / 2, This.Y + This.Height / 2);
        }
    }
}
