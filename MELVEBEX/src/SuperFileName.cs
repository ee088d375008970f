using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace MELVEBEX
{
    /// <summary>
    /// A file a label uses (background, image, data source), kept both as given and relative to
    /// the label file, so a label and its files can move together. Text that is not a rooted
    /// path (an ODBC connection string) is kept as it is. Saved in the label as one line of text:
    /// "relative|absolute", or the absolute name alone; a relative name always starts with ".".
    /// </summary>
    [TypeConverter(typeof(SuperFileNameConverter))]
    public class SuperFileName : IComparable
    {
        public static readonly SuperFileName Empty = new SuperFileName(string.Empty);

        protected const char Separator = '|';

        /// <summary>
        /// The name relative to the label file's folder, or null.
        /// </summary>
        protected string relativeName;
        protected string absoluteName;

        public SuperFileName(string file)
        {
            absoluteName = file ?? string.Empty;
        }

        /// <summary>
        /// file is taken relative to baseFile, the label file, when both are rooted paths on the
        /// same root.
        /// </summary>
        public SuperFileName(string baseFile, string file)
            : this(file)
        {
            relativeName = GetRelativeName(baseFile, absoluteName);
        }

        public string AbsoluteName
        {
            get { return absoluteName; }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(absoluteName) && string.IsNullOrEmpty(relativeName); }
        }

        /// <summary>
        /// The file to use for a label at baseFile: the relative name found beside the label,
        /// else the absolute name.
        /// </summary>
        public string GetActualName(string baseFile)
        {
            if (!string.IsNullOrEmpty(relativeName) && !string.IsNullOrEmpty(baseFile))
            {
                try
                {
                    string file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(baseFile)), relativeName));
                    if (File.Exists(file) || Directory.Exists(file) || string.IsNullOrEmpty(absoluteName))
                        return file;
                }
                catch (Exception)
                {
                }
            }
            return string.IsNullOrEmpty(absoluteName) ? (relativeName ?? string.Empty) : absoluteName;
        }

        /// <summary>
        /// The relative name for a file in the label's folder or below it, else the absolute name.
        /// </summary>
        public string GetShownName()
        {
            if (!string.IsNullOrEmpty(relativeName) && !relativeName.StartsWith(".."))
                return relativeName;
            return string.IsNullOrEmpty(absoluteName) ? (relativeName ?? string.Empty) : absoluteName;
        }

        public static string GetShownName(string baseFile, string file)
        {
            return new SuperFileName(baseFile, file).GetShownName();
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(relativeName))
                return absoluteName;
            return relativeName + Separator + absoluteName;
        }

        public static SuperFileName Parse(string text)
        {
            SuperFileName result = new SuperFileName(text);
            int separator = result.absoluteName.IndexOf(Separator);
            if (result.absoluteName.StartsWith(".") && separator > 0)
            {
                result.relativeName = result.absoluteName.Substring(0, separator);
                result.absoluteName = result.absoluteName.Substring(separator + 1);
            }
            else if (result.absoluteName.StartsWith("."))
            {
                result.relativeName = result.absoluteName;
                result.absoluteName = string.Empty;
            }
            return result;
        }

        public int CompareTo(object obj)
        {
            return string.Compare(ToString(), obj == null ? null : obj.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        protected static string GetRelativeName(string baseFile, string file)
        {
            if (string.IsNullOrEmpty(baseFile) || string.IsNullOrEmpty(file))
                return null;
            try
            {
                if (!Path.IsPathRooted(file) || !Path.IsPathRooted(baseFile))
                    return null;
                string baseFolder = Path.GetDirectoryName(Path.GetFullPath(baseFile));
                string fullName = Path.GetFullPath(file);
                StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // Another drive or share: no relative name.
                if (!string.Equals(Path.GetPathRoot(baseFolder), Path.GetPathRoot(fullName), comparison))
                    return null;

                string[] baseParts = baseFolder.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
                string[] fileParts = fullName.Split(Path.DirectorySeparatorChar);
                int common = 0;
                while (common < baseParts.Length && common < fileParts.Length - 1 &&
                       string.Equals(baseParts[common], fileParts[common], comparison))
                    common++;

                string relative = "." + Path.DirectorySeparatorChar;
                if (common < baseParts.Length)
                {
                    relative = string.Empty;
                    for (int i = common; i < baseParts.Length; i++)
                        relative += ".." + Path.DirectorySeparatorChar;
                }
                return relative + string.Join(Path.DirectorySeparatorChar.ToString(), fileParts, common, fileParts.Length - common);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Writes and reads a SuperFileName as its text, so XAML keeps it as an attribute.
    /// </summary>
    public class SuperFileNameConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return SuperFileName.Parse(value as string);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is SuperFileName)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
