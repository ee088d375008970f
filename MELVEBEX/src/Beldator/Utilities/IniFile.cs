/*
 * A Windows-style .ini file ([section] and key=value lines), read and written by section and
 * key. Names compare ignoring case; every change is written back to the file at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Beldator.Utilities
{
    /// <summary>
    /// Each call rereads the whole file into a list of lines and keeps nothing between calls, so
    /// changes others make to the file in between are seen.
    /// </summary>
    public class IniFile
    {
        protected string fileName;

        public IniFile(string path)
        {
            fileName = path;
        }

        /// <summary>
        /// A missing or unreadable file reads as no lines, so getters return their defaults and the
        /// first SetValue creates the file; reads and writes use the same system default encoding.
        /// </summary>
        protected List<string> ReadLines()
        {
            try
            {
                if (File.Exists(fileName))
                    return new List<string>(File.ReadAllLines(fileName, Encoding.Default));
            }
            catch (Exception)
            {
            }
            return new List<string>();
        }

        protected static bool IsSection(string line, out string name)
        {
            string s = line.Trim();
            // "[ Main ]" gives "Main"; "[]" gives "", which still counts as a section.
            name = (s.StartsWith("[") && s.EndsWith("]")) ? s.Substring(1, s.Length - 2).Trim() : null;
            return name != null;
        }

        /// <summary>
        /// Index of the key's line in the section, or -1; sectionEnd is where a new key goes
        /// (-1 when the section is missing).
        /// </summary>
        protected static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string name;
                if (IsSection(lines[i], out name))
                {
                    // The next header ends the search, so only the first section with the wanted
                    // name is ever searched.
                    if (inSection)
                        return -1;
                    inSection = string.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                // A line without '=' or starting with '=' is not a key.
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
                // sectionEnd moves past each non-blank line, so a new key goes after the section's
                // last entry and before blank lines: for "[A]", "x=1", "", "[B]" it is 2.
                if (lines[i].Trim().Length > 0)
                    sectionEnd = i + 1;
            }
            return -1;
        }

        /// <summary>
        /// The key's text, or empty when it is missing.
        /// </summary>
        public string GetValueS(string section, string key)
        {
            List<string> lines = ReadLines();
            int end;
            int i = FindKey(lines, section, key, out end);
            // Everything after the first '=' is the value: "k = a=b" gives "a=b".
            return i < 0 ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
        }

        public int GetValue(string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetValueS(section, key), out value) ? value : defaultValue;
        }

        public bool GetValue(string section, string key, bool defaultValue)
        {
            string s = GetValueS(section, key);
            bool value;
            // "true" or "False" parse as booleans; otherwise an integer counts, "0" as false and
            // any other, such as "2", as true.
            if (bool.TryParse(s, out value))
                return value;
            int n;
            return int.TryParse(s, out n) ? n != 0 : defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int end;
            int i = FindKey(lines, section, key, out end);
            // The whole line is replaced with no spaces around '=', and the key is written in the
            // caller's case.
            string line = key + "=" + value;
            if (i >= 0)
                lines[i] = line;
            else if (end >= 0)
                lines.Insert(end, line);
            else
            {
                // A missing section is appended at the end of the file.
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            // The whole file is rewritten; unlike reading, a write failure throws to the caller.
            File.WriteAllLines(fileName, lines.ToArray(), Encoding.Default);
        }

        public void SetValue(string section, string key, int value)
        {
            SetValue(section, key, value.ToString());
        }

        /// <summary>
        /// Removes prefix+start, prefix+(start+1), ... while they exist.
        /// </summary>
        public void DeleteKeys(string section, string prefix, int start)
        {
            List<string> lines = ReadLines();
            int end, i;
            bool changed = false;
            // Each pass rescans from the top and stops at the first missing number: with f1, f2
            // and f4 and start 1, f1 and f2 go and f4 stays.
            while ((i = FindKey(lines, section, prefix + start, out end)) >= 0)
            {
                lines.RemoveAt(i);
                start++;
                changed = true;
            }
            if (changed)
                File.WriteAllLines(fileName, lines.ToArray(), Encoding.Default);
        }
    }
}
