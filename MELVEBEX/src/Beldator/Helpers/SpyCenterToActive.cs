/*
 * Calls the native DZSpyCenterToActive with 1 on construction and with 0 on disposal, so a using
 * block places its code between the two calls. A failure of either call, including a missing DLL,
 * is swallowed.
 */
using System;
using System.Runtime.InteropServices;

namespace Beldator.Helpers
{
    public class SpyCenterToActive : IDisposable
    {
        [DllImport("Dz.ODBCSelector.dll", CharSet = CharSet.Ansi)]
        static extern void DZSpyCenterToActive(int start);

        public SpyCenterToActive()
        {
            try
            {
                DZSpyCenterToActive(1);
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            try
            {
                DZSpyCenterToActive(0);
            }
            catch
            {
            }
        }
    }
}
