using System;
using System.Windows;
using Microsoft.Win32;
using MELVEBEX;

namespace Beldator.Win
{
    /// <summary>
    /// Restores a window's position, size and maximized state from a registry key (a path as
    /// RegistryKeyExtension.OpenSubKey takes it) and saves them there when the window closes.
    /// </summary>
    public class SaveWindowPosition
    {
        protected Window window;
        protected string registryPath;

        public SaveWindowPosition(Window window, string registryPath)
        {
            this.window = window;
            this.registryPath = registryPath;
            Restore();
            // Saved while closing (RestoreBounds is empty once closed), after the window's own
            // Closing handlers, unless one of them keeps the window open.
            window.Closing += (sender, e) => { if (!e.Cancel) Save(); };
        }

        protected void Restore()
        {
            using (RegistryKey key = RegistryKeyExtension.OpenSubKey(registryPath, false))
            {
                int width = key.GetInt("Width");
                int height = key.GetInt("Height");
                if (width <= 0 || height <= 0)
                    return;
                Rect bounds = new Rect(key.GetInt("Left"), key.GetInt("Top"), width, height);
                // A place left on a screen that is gone keeps the default place.
                Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
                if (!screen.IntersectsWith(bounds))
                    return;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = bounds.Left;
                window.Top = bounds.Top;
                window.Width = bounds.Width;
                window.Height = bounds.Height;
                if (key.GetBool("Maximized"))
                    window.WindowState = WindowState.Maximized;
            }
        }

        protected void Save()
        {
            // RestoreBounds is the normal place, also of a maximized or minimized window.
            Rect bounds = window.RestoreBounds;
            if (bounds.IsEmpty)
                return;
            using (RegistryKey key = RegistryKeyExtension.OpenSubKey(registryPath, true))
            {
                if (key == null)
                    return;
                key.SetInt("Left", (int)Math.Round(bounds.Left));
                key.SetInt("Top", (int)Math.Round(bounds.Top));
                key.SetInt("Width", (int)Math.Round(bounds.Width));
                key.SetInt("Height", (int)Math.Round(bounds.Height));
                key.SetBool("Maximized", window.WindowState == WindowState.Maximized);
            }
        }
    }
}
