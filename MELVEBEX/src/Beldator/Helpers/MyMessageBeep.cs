/*
 * Exposes user32 MessageBeep to play the system sound for a BeepType value.
 */
using System.Runtime.InteropServices;

namespace Beldator.Helpers
{
    /// <summary>
    /// MessageBeep系统声音提示
    /// </summary>
    public sealed class MyMessageBeep
    {
        [DllImport("user32.dll")]
        public static extern bool MessageBeep(BeepType beepType);
    }
}
