/*
 * Reads and writes typed settings in the Windows registry. A path string such as App.RegPath is
 * split into a hive and a subkey and then opened; on write, a missing key is created. The key this
 * returns is then handed to the typed getters and setters. Getters fall back to the caller's
 * default when the key is null, the value is missing, or conversion throws. Setters return false
 * instead of throwing, and booleans and enums are stored as their string form.
 */
using System;
using System.Text;
using System.Windows.Markup;
using Microsoft.Win32;

namespace MELVEBEX
{
    public static class RegistryKeyExtension
    {
        /// <summary>
        /// The text before the first backslash is upper-cased and matched against hive names, so
        /// "hkey_local_machine\Software\X" opens Software\X under LocalMachine. A name with no
        /// backslash, or whose first segment is not a hive name, is used whole as a subkey of
        /// CurrentUser.
        /// </summary>
        public static RegistryKey OpenSubKey(string name, bool writable)
        {
            RegistryKey hKey = Registry.CurrentUser;
            if (!string.IsNullOrEmpty(name))
            {
                int splitPos = name.IndexOf(@"\");
                if (splitPos >= 0)
                {
                    string hiveName = name.Substring(0, splitPos).ToUpper();
                    string subKeyName = name.Substring(splitPos + 1);
                    switch (hiveName)
                    {
                        case "HKEY_CLASSES_ROOT": hKey = Registry.ClassesRoot; break;
                        case "HKEY_CURRENT_CONFIG": hKey = Registry.CurrentConfig; break;
                        case "HKEY_CURRENT_USER": hKey = Registry.CurrentUser; break;
                        case "HKEY_LOCAL_MACHINE": hKey = Registry.LocalMachine; break;
                        case "HKEY_PERFORMANCE_DATA": hKey = Registry.PerformanceData; break;
                        case "HKEY_USERS": hKey = Registry.Users; break;
                        default:
                            hKey = Registry.CurrentUser;
                            // The first segment was not a hive, so it stays part of the subkey
                            // path.
                            subKeyName = name;
                            break;
                    }
                    name = subKeyName;
                }
            }

            return OpenSubKey(hKey, name, writable);
        }

        public static RegistryKey OpenSubKey(RegistryKey root, string name, bool writable)
        {
            // A read-only open never creates anything, so a missing key gives null, and the
            // getters turn that into their default.
            var key = root.OpenSubKey(name, writable);
            if (key == null && writable)
                key = root.CreateSubKey(name);

            return key;
        }

        public static int GetInt(this RegistryKey This, string name)
        {
            return GetInt(This, name, 0);
        }

        public static int GetInt(this RegistryKey This, string name, int defaultValue)
        {
            if (This == null) return defaultValue;

            // GetValue returns defaultValue when the name is absent. The cast throws when the
            // stored value is not an int, for example a string, and the catch turns that into the
            // default too.
            try
            {
                return (int)This.GetValue(name, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A null key, a read-only key or a denied write all come back as false rather than as an
        /// exception.
        /// </summary>
        public static bool SetInt(this RegistryKey This, string name, int value)
        {
            try
            {
                This.SetValue(name, value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetString(this RegistryKey This, string name)
        {
            return GetString(This, name, string.Empty);
        }

        public static string GetString(this RegistryKey This, string name, string defaultValue)
        {
            if (This == null) return defaultValue;

            try
            {
                return (string)This.GetValue(name, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool SetString(this RegistryKey This, string name, string value)
        {
            try
            {
                This.SetValue(name, value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool GetBool(this RegistryKey This, string name)
        {
            return GetBool(This, name, false);
        }

        public static bool GetBool(this RegistryKey This, string name, bool defaultValue)
        {
            if (This == null) return defaultValue;

            var s = GetString(This, name, string.Empty);
            if (string.IsNullOrEmpty(s))
                return defaultValue;

            bool v;
            // 如果是 true 或者 false，那么直接解析
            //      这种情况包括一般使用的情况，简称： "TF"
            if (bool.TryParse(s, out v))
                return v;

            // Once bool.TryParse has handled "true" and "false" in any case, only the first
            // character decides. So "Yes" or "7" give true, "No" gives false, "On" gives true, and
            // "Off" or a lone "O" give false. Any other text, such as "0" or "-", ends as false,
            // not as defaultValue.
            switch (s[0])
            {
                // 检查是不是以下情况
                case 't':
                case 'T':   // 支持： T, true, True, TRUE
                case 'Y':
                case 'y':   // 支持： Y, YES, Yes, yes, Yeah, yeah
                case '1':   // 1
                case '+':   // +
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    return true;

                case 'N':
                case 'n':
                    return false;

                case 'O':
                case 'o':
                    if (s.Length == 1)
                        return false;
                    else
                        return s[1] == 'n' || s[1] == 'N';
            }
            return false;
        }

        public static bool SetBool(this RegistryKey This, string name, bool value)
        {
            try
            {
                // Stored as the text "True" or "False", which GetBool reads back through
                // bool.TryParse.
                This.SetValue(name, value.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static EnumType GetEnum<EnumType>(this RegistryKey This, string name, EnumType defaultValue)
        {
            if (This == null) return defaultValue;

            try
            {
                // The default is passed as its name, so a missing value parses back to
                // defaultValue. Enum.Parse ignores case, and an unknown name throws and is caught.
                string value = This.GetString(name, defaultValue.ToString());
                return (EnumType)Enum.Parse(typeof(EnumType), value, true);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool SetEnum<EnumType>(this RegistryKey This, string name, EnumType value)
        {
            return This.SetString(name, value.ToString());
        }
    }
}
