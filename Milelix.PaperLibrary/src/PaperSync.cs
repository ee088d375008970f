/*
 * Keeps a local paper library, made of a library file plus one .kpp file per paper in the
 * executable's Paper folder, in step with a remote copy that is read over HTTP and written over
 * FTP. GetRemoteVersion fetches the remote version and GUID and caches them in RemoteVersion.
 * CompareVersion ranks that cached value against a local Papers object, and SyncPapers uses the
 * ranking to call SyncLocal (through OverwriteLocal) or OverwriteRemote. Both directions compare
 * the paper item maps by key and item version, move only changed papers, remove papers no longer
 * listed, and pass progress text to the optional SyncMsgFn callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InternetHelper;
using Beldator.Utilities;
using System.Windows.Forms;

namespace Milelix.PaperLibrary
{
    /// <summary>
    /// Receives each progress message reported by a sync step; PaperSync calls it only when one was
    /// supplied.
    /// </summary>
    public delegate void SyncMessage(string msg);

    public class PaperSync
    {
        #region PaperSync - 纸张库同步的文件路径和扩展名 - private
        private const string RemoteVersionFile = "==Version.bin";	// 远程的纸张库版本信息文件
        private const string RemotePapersFile = "==Papers.bin";	    // 远程的纸张库信息文件
        /// <summary>
        /// Remote paper files are named by the item's Name plus this extension, while local copies
        /// use Name plus .kpp inside GetPaperPath.
        /// </summary>
        private const string RemotePaperExtName = ".bin";           // 远程的纸张的扩展名
        #endregion

        /// <summary>
        /// The result ends with a backslash, so callers append file names directly, and
        /// IsInPaperPath uses this folder as its prefix.
        /// </summary>
        public static String GetPaperPath()
        {
            return FileName.GetExePath() + "Paper\\";
        }

        public static String GetLibraryFile()
        {
            return GetPaperPath() + "==Papers.kpl";
        }

        public PaperSync()
            : base()
        { }

        /// <summary>
        /// With the parameterless constructor SyncMsgFn stays null and no progress messages are
        /// sent.
        /// </summary>
        public PaperSync(SyncMessage SyncMsgFn)
            : this()
        {
            this.SyncMsgFn = SyncMsgFn;
        }

        ///
        /// 版本比较结果
        ///
        public enum VersionCompareResult
        {
            RemoteNew,  ///< 远程的纸张库更新，本地的纸张库需要更新
            LocalNew,   ///< 本地的纸张库更新，远程的纸张库需要更新
            Same,       ///< 本地的纸张库和远程的纸张库相同，因此不需要同步
            GuidDiff,   ///< 本地的纸张库和远程的纸张库版本相同，但GUID不同
        }

        /// 远程的纸张库的版本信息
        public PapersVersion RemoteVersion = new PapersVersion();

        protected SyncMessage SyncMsgFn;


        #region 同步纸张库 - public

        /// 获取远程的纸张库的版本信息
        public bool GetRemoteVersion(bool force)
        {
            // Unless forced, a version already marked valid is reused and no request is made;
            // SyncLocal and SyncPapers both pass false, so they share this cached value.
            if (!force && RemoteVersion.IsValid)
            {
                return true;
            }

            HttpWebHelper helper = GetHttpHelper();
            String text = helper.DownloadString(RemoteVersionFile);
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }

            // The text is split at the first bar into version and GUID; p <= 0 rejects text with
            // no bar or a bar in first place. Example: "17|ab12" gives version 17 and GUID "ab12".
            int p = text.IndexOf('|');
            if (p <= 0)
            {
                return false;
            }

            String guid = text.Substring(p + 1);
            text = text.Substring(0, p);

            uint version = 0;
            if (!uint.TryParse(text, out version))
            {
                return false;
            }

            // For an unsigned value this only rejects 0, so version 0 counts as no remote library;
            // on every failure path RemoteVersion keeps its earlier contents.
            if (version <= 0)
            {
                return false;
            }

            // 至此，获取纸张库版本信息完毕
            RemoteVersion.Version = version;
            RemoteVersion.GUID = guid;
            return true;
        }

        /// 比较本地的纸张库和远程的纸张库的版本
        public VersionCompareResult CompareVersion(Papers papers)
        {
            // Worked cases: local 0 with remote 4 gives RemoteNew; local 4 with remote 0 gives
            // LocalNew; local 3 with remote 5 gives RemoteNew; 5 with 5 compares the GUIDs
            // ignoring case, so "AB" and "ab" give Same.
            if (papers.Version.Version <= 0)
            {
                // 本地的纸张库版本号为0：远程的纸张库版本号不为0则远程的纸张库更新，否则两者相同
                return (RemoteVersion.Version > 0) ? VersionCompareResult.RemoteNew : VersionCompareResult.Same;
            }

            // 至此，本地的纸张库版本号不为0

            if (RemoteVersion.Version <= 0)
            {
                // 远程的纸张库版本号为0，即本地的纸张库更新
                return VersionCompareResult.LocalNew;
            }

            // 至此，本地的纸张库版本号和远程的纸张库版本号均不为0

            if (RemoteVersion.Version > papers.Version.Version)
            {
                // 远程的纸张库版本号大于本地的纸张库版本号，即远程的纸张库更新
                return VersionCompareResult.RemoteNew;
            }

            if (RemoteVersion.Version < papers.Version.Version)
            {
                // 远程的纸张库版本号小于本地的纸张库版本号，即本地的纸张库更新
                return VersionCompareResult.LocalNew;
            }

            // 至此，本地的纸张库版本号和远程的纸张库版本号均不为0且相同，需要比较GUID
            return RemoteVersion.GUID.Equals(papers.Version.GUID, StringComparison.OrdinalIgnoreCase) ? VersionCompareResult.Same : VersionCompareResult.GuidDiff;
        }

        /// 从远程下载纸张库
        public bool SyncLocal(ref Papers papers, bool force, String filterIniFile)
        {
            // 获取远程的纸张库的版本信息
            if (!GetRemoteVersion(false))
            {
                // Without a remote version nothing is downloaded and the caller's papers is left
                // as it was.
                return false;
            }

            if ((papers == null) || (!papers.Version.IsValid))
            {
                // 如果本地的纸张库版本信息为空，则强制下载远程的纸张库信息文件
                force = true;
            }

            // A force flag, whether passed in or set by the check above, skips the version test
            // and always downloads.
            if (!force && (papers != null) && (CompareVersion(papers) == VersionCompareResult.Same))
            {
                // 如果不强制下载远程的纸张库信息文件并且本地的纸张库和远程的纸张库相同，则不需要下载
                return true;
            }

            // The downloaded library file stays in this temporary file until the paper loop is
            // done, and is then moved to GetLibraryFile; every early return leaves the ref
            // argument papers unchanged.
            using (TempFile tmpfile = new TempFile())
            {
                HttpWebHelper helper = GetHttpHelper();

                // 下载远程的纸张库信息文件
                SyncMsgFn?.Invoke("正在下载远程纸张库信息文件 ...");
                if (!helper.Download(RemotePapersFile, tmpfile.Name))
                {
                    return false;
                }

                SyncMsgFn?.Invoke("正在读取远程纸张库信息文件 ...");
                Papers newPapers = Papers.Load(tmpfile.Name);
                if (newPapers == null)
                {
                    return false;
                }

                // 根据Ini文件过滤得到的最终纸张库
                newPapers = PaperFilter.Filter(newPapers, filterIniFile);
                if (newPapers == null)
                {
                    return false;
                }

                // 得到所有本地的纸张信息文件信息
                Dictionary<String, Item> oldItemMap = (papers == null) ? (new Dictionary<String, Item>()) : papers.GetItemMap();

                // 得到最新的所有纸张信息文件信息
                Dictionary<String, Item> newItemMap = newPapers.GetItemMap();

                // 确保本地的纸张信息文件目录存在，不存在则创建
                FileName.CreateDirectory(PaperSync.GetPaperPath());

                // 下载所有本地无效的纸张信息文件
                foreach (KeyValuePair<String, Item> newItem in newItemMap)
                {
                    // Item names come from the downloaded library, so the resolved path must lie
                    // inside the paper folder; a name that leaves it, for example through "..", is
                    // skipped.
                    String path = PaperSync.GetPaperPath() + newItem.Value.Name + ".kpp";
                    if (!IsInPaperPath(path))
                    {
                        continue;
                    }

                    // A paper is fetched when its key is new, its item version differs from the
                    // local one, or its .kpp file is missing; a failed download is not reported
                    // and the loop goes on to the next item.
                    if (!oldItemMap.ContainsKey(newItem.Key) || (oldItemMap[newItem.Key].Version != newItem.Value.Version) || !File.Exists(path))
                    {
                        using (TempFile tmpfile_TempPaper = new TempFile())
                        {
                            SyncMsgFn?.Invoke(String.Format("正在下载纸张信息『{0}』 ...", newItem.Value.Name));
                            if (helper.Download(newItem.Value.Name + RemotePaperExtName, tmpfile_TempPaper.Name))
                            {
                                // The existing .kpp file is replaced only after the download into
                                // the temporary file returned true.
                                FileName.MoveFile(tmpfile_TempPaper.Name, path);
                            }
                        }
                    }
                }

                SyncMsgFn?.Invoke("正在保存本地纸张库信息文件 ...");
                // The library file is replaced only after the paper loop, and stale papers are
                // removed only after it has been saved.
                if (!FileName.MoveFile(tmpfile.Name, PaperSync.GetLibraryFile()))
                {
                    return false;
                }

                // 删除所有本地无用的纸张信息文件
                foreach (KeyValuePair<String, Item> oldPaper in oldItemMap)
                {
                    // Stale files go to the recycle bin rather than being deleted outright, under
                    // the same folder check as the downloads.
                    String oldPath = PaperSync.GetPaperPath() + oldPaper.Value.Name + ".kpp";
                    if (!newItemMap.ContainsKey(oldPaper.Key) && IsInPaperPath(oldPath))
                    {
                        SyncMsgFn?.Invoke(String.Format("正在删除本地无效的纸张信息文件『{0}』 ...", oldPaper.Value.Name));
                        FileName.DeleteToRecycleBin(oldPath);
                    }
                }

                SyncMsgFn?.Invoke("成功下载纸张库。");
                // The caller's reference now points to the filtered library.
                papers = newPapers;
                return true;
            }
        }

        /// 上传本地的纸张库
        public bool OverwriteRemote(Papers papers, bool force)
        {
            FtpWebHelper ftpHelper = GetFtpHelper();

            // An absent or invalid local library removes only the remote version and library
            // files; remote paper files stay, and the Delete results are not checked.
            if ((papers == null) || (!papers.Version.IsValid))
            {
                // 如果本地的纸张库版本信息为空，则删除远程的纸张库信息文件
                SyncMsgFn?.Invoke("正在删除远程纸张信息库 ...");
                ftpHelper.Delete(RemoteVersionFile);
                ftpHelper.Delete(RemotePapersFile);
                RemoteVersion = new PapersVersion();
            }
            else
            {
                // 下载远程的纸张库信息文件
                Papers remotePapers = null;
                using (TempFile tmpfile = new TempFile())
                {
                    SyncMsgFn?.Invoke("正在下载远程纸张库信息文件 ...");
                    // If the remote library cannot be downloaded or loaded, ritems is empty, so
                    // every local paper whose file exists is uploaded and nothing remote is
                    // deleted.
                    if (ftpHelper.Download(RemotePapersFile, tmpfile.Name))
                    {
                        remotePapers = Papers.Load(tmpfile.Name);
                    }
                }

                // 得到所有本地的纸张信息文件信息
                Dictionary<String, Item> litems = papers.GetItemMap();

                // 得到所有远程的纸张信息文件信息
                Dictionary<String, Item> ritems = (remotePapers != null) ? remotePapers.GetItemMap() : (new Dictionary<String, Item>());

                // 上传所有远程无效的纸张信息文件
                foreach (KeyValuePair<String, Item> lpaper in litems)
                {
                    String path = PaperSync.GetPaperPath() + lpaper.Value.Name + ".kpp";
                    // Papers with no local file, or whose path leaves the paper folder, are
                    // skipped and do not count as failures.
                    if (!IsInPaperPath(path) || !File.Exists(path))
                    {
                        continue;
                    }

                    if (force || !ritems.ContainsKey(lpaper.Key) || ritems[lpaper.Key].Version != lpaper.Value.Version)
                    {
                        SyncMsgFn?.Invoke(String.Format("正在上传纸张信息文件『{0}』 ...", lpaper.Value.Name));
                        if (!ftpHelper.Upload(path, lpaper.Value.Name + RemotePaperExtName))
                        {
                            return false;
                        }
                    }
                }

                // 删除所有远程无用的纸张信息文件
                foreach (KeyValuePair<String, Item> rpaper in ritems)
                {
                    // Remote papers whose key is absent from the local map are deleted, and a
                    // failed delete does not stop the upload.
                    if (!litems.ContainsKey(rpaper.Key))
                    {
                        SyncMsgFn?.Invoke(String.Format("正在删除远程无效的纸张信息文件『{0}』 ...", rpaper.Value.Name));
                        ftpHelper.Delete(rpaper.Value.Name + RemotePaperExtName);
                    }
                }

                // The library is sent from the file at GetLibraryFile, not serialized from papers,
                // and the version file goes last, so the remote version changes only after the
                // papers and the library are in place.
                SyncMsgFn?.Invoke("正在上传纸张库信息文件 ...");
                if (!ftpHelper.Upload(PaperSync.GetLibraryFile(), RemotePapersFile))
                {
                    return false;
                }

                SyncMsgFn?.Invoke("正在上传纸张库版本文件 ...");
                if (!ftpHelper.UploadString(papers.Version.ToString(), RemoteVersionFile))
                {
                    return false;
                }

                // Caching a copy lets later CompareVersion calls see the uploaded version without
                // another request.
                RemoteVersion = papers.Version.Clone();
            }

            SyncMsgFn?.Invoke("成功上传纸张库。");
            return true;
        }

        public bool OverwriteLocal(ref Papers papers)
        {
            // Forces a full download with no filter file, which skips the Same check in SyncLocal.
            return SyncLocal(ref papers, true, null);
        }

        /// <summary>
        /// result is assigned only once both versions are valid; on the earlier returns it keeps
        /// the caller's value, and LocalNew and GuidDiff both push the local library with force
        /// false.
        /// </summary>
        public bool SyncPapers(ref Papers papers, ref VersionCompareResult result)
        {
            // The return value is ignored because RemoteVersion.IsValid is checked below; a
            // version cached by an earlier call is reused.
            GetRemoteVersion(false);

            if ((papers == null) || (!papers.Version.IsValid))
            {
                // 如果本地没有纸张库，则仅在远程纸张库有效时下载
                return RemoteVersion.IsValid ? OverwriteLocal(ref papers) : true;
            }

            if (!RemoteVersion.IsValid)
            {
                // 获取远程的纸张库版本信息失败时无法比较，不同步，以免用本地的纸张库覆盖更新的远程纸张库
                return false;
            }

            result = CompareVersion(papers);
            switch (result)
            {
                case VersionCompareResult.Same:
                    return true;

                case VersionCompareResult.RemoteNew:
                    return OverwriteLocal(ref papers);

                case VersionCompareResult.GuidDiff:     // 版本相同，但GUID不同，直接用本地的覆盖远程的
                default:
                    return OverwriteRemote(papers, false);
            }
        }
        #endregion

        // 判断路径是否位于纸张目录之内
        private static bool IsInPaperPath(String path)
        {
            // Both paths are made absolute so that relative parts are resolved before the
            // case-insensitive prefix test; any exception from GetFullPath yields false.
            try
            {
                String basePath = Path.GetFullPath(PaperSync.GetPaperPath());
                String fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region GetHttpHelper - HttpWebHelper - static protected
        // 获取HTTP辅助
        static protected HttpWebHelper GetHttpHelper()
        {
            // A new helper is built on each call with the remote paper folder as its base, and
            // callers pass it bare file names.
            return new HttpWebHelper("www.paperlib.example/CsAppData/melvebex/Paper/");
        }
        #endregion

        #region GetFtpHelper - FtpWebHelper - static protected
        /// 获取FTP辅助
        static protected FtpWebHelper GetFtpHelper()
        {
            // Built on each call like the HTTP helper, with the same remote folder plus login
            // details; OverwriteRemote uses one instance for its whole upload.
            return new FtpWebHelper("paperlib.example/CsAppData/melvebex/Paper/", "ftp.paperlib.example|FTP_USER", "FTP_PASSWORD");
        }
        #endregion
    }
}
