/*
 * Mends the Windows font list in the registry before WPF first lists the system fonts. WPF reads
 * every value under HKLM\...\Fonts as a file name (a bare name is taken from the Fonts folder) and
 * fails, taking the program down, on a value that is not a usable path: one holding characters a
 * path can't hold (often quotes an installer wrote around it) or a relative path with folders.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Beldator.Utilities
{
    public sealed class DZRegistry
    {
        public const string FontsKeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// Mends the system's font entries. Writing HKLM needs rights the user may lack; then
        /// nothing is changed. Returns the number of entries mended or removed.
        /// </summary>
        public static int FixRegistryFonts()
        {
            try
            {
                using (RegistryKey fontsKey = Registry.LocalMachine.OpenSubKey(FontsKeyName, false))
                {
                    // Opened for writing only when something needs mending.
                    if (fontsKey == null || !fontsKey.GetValueNames().Any(name => FixFontFile(fontsKey.GetValue(name) as string, null) != null))
                        return 0;
                }
                using (RegistryKey fontsKey = Registry.LocalMachine.OpenSubKey(FontsKeyName, true))
                {
                    return FixRegistryFonts(fontsKey, Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Mends the entries of a Fonts key: each value becomes a usable path, or is removed when
        /// no font file can be made of it.
        /// </summary>
        public static int FixRegistryFonts(RegistryKey fontsKey, string fontsFolder)
        {
            int count = 0;
            foreach (string name in fontsKey.GetValueNames())
            {
                string fixedFile = FixFontFile(fontsKey.GetValue(name) as string, fontsFolder);
                if (fixedFile == null)
                    continue;
                try
                {
                    if (fixedFile.Length == 0)
                        fontsKey.DeleteValue(name, false);
                    else
                        fontsKey.SetValue(name, fixedFile);
                    count++;
                }
                catch (Exception)
                {
                }
            }
            return count;
        }

        /// <summary>
        /// null when the file name needs no mending; otherwise the mended name, or "" when the
        /// entry should go. fontsFolder null only tells whether mending is needed.
        /// </summary>
        static string FixFontFile(string file, string fontsFolder)
        {
            if (file == null)
                return null;
            char[] invalidChars = Path.GetInvalidPathChars();
            bool hasInvalidChars = file.IndexOfAny(invalidChars) >= 0;
            if (!hasInvalidChars && (Path.IsPathRooted(file) || Path.GetFileName(file) == file))
                return null;
            if (fontsFolder == null)
                return string.Empty;

            string mended = new string(file.Where(c => Array.IndexOf(invalidChars, c) < 0).ToArray()).Trim();
            if (mended.Length == 0)
                return string.Empty;
            string fullName = Path.GetFullPath(Path.Combine(fontsFolder, mended));
            if (!File.Exists(fullName))
                return string.Empty;
            // A file in the Fonts folder keeps the bare name, as Windows writes it.
            return string.Equals(Path.GetDirectoryName(fullName), Path.GetFullPath(fontsFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileName(fullName) : fullName;
        }
    }
}
