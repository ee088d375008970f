using System;
using System.Collections.Generic;
using System.IO;
using Beldator.Utilities;
using Microsoft.Win32;
using Xunit;

namespace MELVEBEX.Tests
{
    public class ShellTests
    {
        // The start mends the font list WPF reads: a value that is a relative path with folders
        // becomes usable, and one naming no file is removed; good values stay as they are.
        [Fact]
        public void FixRegistryFonts_MendsOrRemovesUnusableEntries()
        {
            string fonts = Path.Combine(Path.GetTempPath(), "fonts-" + Guid.NewGuid().ToString("N"));
            string keyName = @"Software\LMSTests\Fonts" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(fonts, "sub"));
            File.WriteAllText(Path.Combine(fonts, "a.ttf"), "");
            File.WriteAllText(Path.Combine(fonts, "sub", "b.ttf"), "");
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
                {
                    key.SetValue("A (TrueType)", "a.ttf");
                    key.SetValue("B (TrueType)", Path.Combine("sub", "b.ttf"));
                    key.SetValue("C (TrueType)", Path.Combine("gone", "c.ttf"));

                    Assert.Equal(2, DZRegistry.FixRegistryFonts(key, fonts));

                    Assert.Equal("a.ttf", key.GetValue("A (TrueType)"));
                    Assert.Equal(Path.Combine(fonts, "sub", "b.ttf"), key.GetValue("B (TrueType)"));
                    Assert.Null(key.GetValue("C (TrueType)"));
                    Assert.Equal(0, DZRegistry.FixRegistryFonts(key, fonts));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
                Directory.Delete(fonts, true);
            }
        }

        class Listener : ISpyInfoChange
        {
            public List<InfoChangeType> Told = new List<InfoChangeType>();
            public void OnInfoChanged(InfoChangeType t) { Told.Add(t); }
        }

        // Items showing dates, times or records refresh through SystemInfo: each listener hears
        // only the changes it registered for, and none once it leaves.
        [Fact]
        public void NotifyChange_TellsOnlyTheWantedChanges()
        {
            var l = new Listener();
            SystemInfo.SetSpyInfoChangeType(l, InfoChangeType.Date | InfoChangeType.DatabaseData);
            SystemInfo.NotifyChange(InfoChangeType.SequenceData | InfoChangeType.Clipboard);
            SystemInfo.NotifyChange(InfoChangeType.DatabaseData | InfoChangeType.SequenceData);
            SystemInfo.SetSpyInfoChangeType(l, InfoChangeType.None);
            SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
            Assert.Equal(InfoChangeType.DatabaseData, Assert.Single(l.Told));
        }
    }
}
