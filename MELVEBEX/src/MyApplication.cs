/*
 * Loads a cursor or an image from an application resource named by a relative URI, and wraps
 * LoadLibraryW. Each helper reports failure by returning null or IntPtr.Zero instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace MELVEBEX
{
    public static class MyApplication
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryW")]
        private static extern IntPtr loadLibrary(String fileName);

        public static System.Windows.Input.Cursor LoadCursor(string fileName)
        {
            try
            {
                // Any failure, such as a missing resource or unreadable cursor data, is caught and
                // returned as null.
                return new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri(fileName, UriKind.Relative)).Stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static System.Windows.Media.ImageSource LoadImage(string fileName)
        {
            try
            {
                return System.Windows.Media.Imaging.BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri(fileName, UriKind.Relative)).Stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static IntPtr LoadLibrary(string fileName)
        {
            try
            {
                // LoadLibraryW itself returns zero on failure. The catch only covers exceptions
                // raised while making the call.
                return loadLibrary(fileName);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }
}
