/*
 * File name helpers used by the paper library and the program: folders come back with a trailing
 * separator, and file operations return true or false instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;

namespace Beldator.Utilities
{
    /// <summary>
    /// 文件名管理
    /// </summary>
    public static class FileName
    {
        /// <summary>
        /// 正在运行的程序文件
        /// </summary>
        public static string GetExeFile()
        {
            // GetEntryAssembly is null when no managed entry point started the process (for
            // example when hosted from unmanaged code); the assembly holding this code is used
            // then.
            Assembly exe = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return exe.Location;
        }

        /// <summary>
        /// 正在运行的程序所在的目录，带结尾的分隔符
        /// </summary>
        public static string GetExePath()
        {
            // BaseDirectory usually already ends in a separator, which GetSafePath then leaves
            // unchanged.
            return GetSafePath(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Path.ChangeExtension accepts ext with or without its dot: ("C:\a\b.txt", "pdf") gives
        /// "C:\a\b.pdf".
        /// </summary>
        public static string GetNewExtFileName(string file, string ext)
        {
            return Path.ChangeExtension(file, ext);
        }

        /// <summary>
        /// 给路径加上结尾的分隔符
        /// </summary>
        public static string GetSafePath(string path)
        {
            // Null or empty gives "" instead of a lone separator, so a file name appended to it
            // stays relative.
            if (string.IsNullOrEmpty(path))
                return "";
            // Either separator counts as present, so "C:/x/" is not given a second one; "C:\Data"
            // becomes "C:\Data\".
            char last = path[path.Length - 1];
            return (last == '\\' || last == '/') ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 文件所在的目录，带结尾的分隔符
        /// </summary>
        public static string GetFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            // "C:\a\b.txt" gives "C:\a\"; for a root such as "C:\" GetDirectoryName returns null,
            // which GetSafePath turns into "".
            return GetSafePath(Path.GetDirectoryName(path));
        }

        public static string GetFilePathWithoutExtension(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            // "C:\a\b.txt" gives "C:\a\b"; a bare "b.txt" gives "b".
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>
        /// 窗口标题显示的文件名：不带目录和扩展名
        /// </summary>
        public static string GetShortShownName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// 去掉命令行参数两端的引号
        /// </summary>
        public static string GetFileNameWithoutQuotation(string file)
        {
            // Whitespace is trimmed first so quotes inside it are reached; all leading and
            // trailing quotes go: " \"C:\a b.txt\" " gives C:\a b.txt.
            return file == null ? null : file.Trim().Trim('"');
        }

        public static bool CreateDirectory(string path)
        {
            return DZDirectory.Create(path);
        }

        /// <summary>
        /// 移动文件，目标文件存在则替换
        /// </summary>
        public static bool MoveFile(string src, string dst)
        {
            try
            {
                // Moving a file onto itself would delete it in the step below, so the same path,
                // compared ignoring case, only reports whether the source exists.
                if (string.Equals(Path.GetFullPath(src), Path.GetFullPath(dst), StringComparison.OrdinalIgnoreCase))
                    return File.Exists(src);
                // File.Move refuses an existing target, so the old target is deleted first.
                if (File.Exists(dst))
                    File.Delete(dst);
                File.Move(src, dst);
                return true;
            }
            catch (Exception)
            {
                // A bad path, missing source or locked file all come back as false.
                return false;
            }
        }

        /// <summary>
        /// 删除文件或目录到回收站；没有回收站时直接删除
        /// </summary>
        public static bool DeleteToRecycleBin(string path)
        {
            try
            {
                bool isFile = File.Exists(path);
                // Nothing at the path counts as already deleted.
                if (!isFile && !Directory.Exists(path))
                    return true;
                // The recycle bin route is taken only on the Windows NT platform; elsewhere the
                // file or the whole directory tree is deleted permanently.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Dialogs appear only for errors; a user cancelling one raises an exception,
                    // which ends as false.
                    if (isFile)
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path,
                            Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    else
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path,
                            Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
                else if (isFile)
                    File.Delete(path);
                else
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
