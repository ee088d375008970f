/*
 * Holds one shared paper library that is built on first read. The build loads the library file,
 * merges local changes through PaperSync and then filters the result with PaperFilter. SyncLocal
 * reads the property first, so the library exists before it is merged again.
 */
using Milelix.PaperLibrary;

namespace MELVEBEX
{
    public static class PapersInfo
    {
        #region 属性

        static Papers s_PaperLibrary = null;
        
        public static Papers PaperLibrary
        {
            get
            {
                if (s_PaperLibrary == null) 
                {
                    // The order matters: the local merge needs the loaded library, and filtering
                    // runs last, on the merged result.
                    s_PaperLibrary = Papers.Load(PaperSync.GetLibraryFile());      // 这个是单纯载入
                    new Milelix.PaperLibrary.PaperSync().SyncLocal(ref s_PaperLibrary, false, IniFile);        // 与本地变化整合
                    s_PaperLibrary = Milelix.PaperLibrary.PaperFilter.Filter(s_PaperLibrary, IniFile);          // 按kmlms的可用性筛选
                }
                return s_PaperLibrary;
            }
        }

        public static bool SyncLocal(bool force)
        {
            Papers papers = PaperLibrary;
            // Passes the field by ref, so the sync can replace the shared instance.
            return new Milelix.PaperLibrary.PaperSync().SyncLocal(ref s_PaperLibrary, force, IniFile);
        }

        public static string IniFile
        {
            get
            {
                // Recomputed on every read; the path is not cached.
                return Beldator.Utilities.FileName.GetNewExtFileName(Beldator.Utilities.FileName.GetExeFile(), ".ini");
            }
        }
        #endregion
    }
}
