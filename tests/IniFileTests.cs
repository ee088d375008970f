using System.IO;
using Beldator.Utilities;
using Xunit;

namespace MELVEBEX.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void SetValueThenDeleteKeysRemovesTheNumberedRun()
        {
            using (var tmp = new TempFile())
            {
                var ini = new IniFile(tmp.Name);
                ini.SetValue("a.txt", "ColNameHeader", "True");
                ini.SetValue("a.txt", "Col1", "x");
                ini.SetValue("a.txt", "Col2", "y");
                ini.SetValue("b.txt", "Col1", "z");
                ini.DeleteKeys("a.txt", "Col", 1);
                Assert.True(ini.GetValue("A.TXT", "colnameheader", false));
                Assert.Equal("", ini.GetValueS("a.txt", "Col2"));
                Assert.Equal("z", ini.GetValueS("b.txt", "Col1"));
                Assert.Equal(7, ini.GetValue("b.txt", "missing", 7));
            }
        }
    }
}
