using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace MELVEBEX
{
    /// <summary>
    /// Tells the registered listeners about the changes each asked for: the date, the time (hours
    /// and minutes), the seconds and the clipboard text, found by comparing with the last check,
    /// and the changes callers report (records, sequences, ...).
    /// </summary>
    public static class SystemInfo
    {
        private static Dictionary<ISpyInfoChange, InfoChangeType> s_Listeners = new Dictionary<ISpyInfoChange, InfoChangeType>();
        private static DateTime s_LastTime = DateTime.Now;
        private static string s_LastClipboard = null;
        private static DispatcherTimer s_Timer = null;

        /// <summary>
        /// Sets the changes the listener wants to hear about; None removes it.
        /// </summary>
        public static void SetSpyInfoChangeType(ISpyInfoChange listener, InfoChangeType type)
        {
            if (type == InfoChangeType.None)
                s_Listeners.Remove(listener);
            else
                s_Listeners[listener] = type;
        }

        /// <summary>
        /// Tells each listener that wants any of the changes in type which of them happened.
        /// </summary>
        public static void NotifyChange(InfoChangeType type)
        {
            if (type == InfoChangeType.None)
                return;
            // A listener may register or leave while it is told.
            foreach (var listener in s_Listeners.ToArray())
            {
                InfoChangeType wanted = listener.Value & type;
                if (wanted != InfoChangeType.None && s_Listeners.ContainsKey(listener.Key))
                    listener.Key.OnInfoChanged(wanted);
            }
        }

        /// <summary>
        /// Checks now for date, time, seconds and clipboard changes since the last check and tells
        /// the listeners at once.
        /// </summary>
        public static void NotifyChangeSync()
        {
            NotifyChange(DetectChange(DateTime.Now, ReadClipboard()));
        }

        /// <summary>
        /// Checks for changes now and then every second.
        /// </summary>
        public static void CheckChange()
        {
            if (s_Timer == null)
            {
                s_Timer = new DispatcherTimer(DispatcherPriority.Background);
                s_Timer.Interval = TimeSpan.FromSeconds(1);
                s_Timer.Tick += (sender, e) => NotifyChangeSync();
                s_Timer.Start();
            }
            NotifyChangeSync();
        }

        /// <summary>
        /// The clipboard's text at the last check (read now if none was made yet).
        /// </summary>
        public static string CurrentClipboard
        {
            get
            {
                if (s_LastClipboard == null)
                    s_LastClipboard = ReadClipboard();
                return s_LastClipboard;
            }
        }

        /// <summary>
        /// The kinds of change between the last check and now; a later part of the time changing
        /// means the finer parts changed too (a new minute is also a new second).
        /// </summary>
        internal static InfoChangeType DetectChange(DateTime now, string clipboard)
        {
            InfoChangeType type = InfoChangeType.None;
            if (now.Date != s_LastTime.Date)
                type |= InfoChangeType.Date | InfoChangeType.Time | InfoChangeType.TimeSS;
            else if (now.Hour != s_LastTime.Hour || now.Minute != s_LastTime.Minute)
                type |= InfoChangeType.Time | InfoChangeType.TimeSS;
            else if (now.Second != s_LastTime.Second)
                type |= InfoChangeType.TimeSS;
            s_LastTime = now;

            if (s_LastClipboard != null && clipboard != s_LastClipboard)
                type |= InfoChangeType.Clipboard;
            s_LastClipboard = clipboard;
            return type;
        }

        private static string ReadClipboard()
        {
            try
            {
                return System.Windows.Clipboard.ContainsText() ? System.Windows.Clipboard.GetText() : string.Empty;
            }
            catch (Exception)
            {
                // The clipboard may be held by another program for a moment.
                return s_LastClipboard ?? string.Empty;
            }
        }
    }
}
