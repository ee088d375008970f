/*
 * Wraps System.IO directory operations as static methods that return true or false instead of
 * throwing. A directory that is already absent counts as success for delete and rename.
 */
using System;
using System.IO;

namespace Beldator.Utilities
{
    /// <summary>
    /// 目录管理
    /// </summary>
    public sealed class DZDirectory
    {
        /// <summary>
        /// 创建一个目录
        /// </summary>
        /// <param name="path">目录路径</param>
        public static bool Create(string path)
        {
            try
            {
                // CreateDirectory also creates missing parent folders, and it succeeds when the
                // folder already exists.
                return Directory.CreateDirectory(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 删除目录及所有目录和文件
        /// </summary>
        /// <param name="path">目录</param>
        public static bool Delete(string path)
        {
            if (!Directory.Exists(path))
            {
                return true;
            }
            try
            {
                // true removes all subfolders and files; a file in use makes it throw, which gives
                // false.
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 重命名目录
        /// </summary>
        /// <param name="oldPath">旧目录</param>
        /// <param name="newPath">新目录</param>
        public static bool Rename(string oldPath, string newPath)
        {
            if (!Directory.Exists(oldPath))
            {
                // A missing source counts as success, so true does not prove that newPath exists.
                return true;
            }
            // Paths that are equal ignoring case return true without moving, so a case-only rename
            // such as Data to data leaves the name unchanged.
            if (oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            try
            {
                Directory.Move(oldPath, newPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 目录是否为空
        /// </summary>
        /// <param name="path">目录名</param>
        public static bool IsEmpty(string path)
        {
            try
            {
                DirectoryInfo theFolder = new DirectoryInfo(path);
                return theFolder.GetDirectories().Length == 0 && theFolder.GetFiles().Length == 0;
            }
            catch (Exception)
            {
                // A missing path or denied access gives false, the same answer as a folder that
                // has content.
                return false;
            }
        }
        public static bool DeleteToRecycleBin(string path)
        {
            return FileName.DeleteToRecycleBin(path);
        }
    }
}
