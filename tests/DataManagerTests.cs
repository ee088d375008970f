/*
 * Drives DataManager over real files and an ODBC database built in a temporary folder. One part
 * tests the static FetchData call, which reads one window of rows from a text, Excel, XML or ODBC
 * source. The other part tests a manager instance that caches rows, moves a current row and
 * notifies a listener. Fetch collects FetchData's by-reference start row and total count, plus the
 * table list and source description it fills, into one Fetched object so each test can assert on
 * them. Each test instance gets its own folder, created by the constructor and deleted with its
 * contents by Dispose.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace MELVEBEX.Tests
{
    public class DataManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test a folder of its
        /// own.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));

        public DataManagerTests() { Directory.CreateDirectory(root); }
        public void Dispose() { Directory.Delete(root, true); }

        /// <summary>
        /// These are fields rather than properties because StartRow and TotalRows are passed by
        /// ref, and C# can't pass a property that way.
        /// </summary>
        class Fetched
        {
            public DataTable Table;
            public TableName Name;
            public ArrayList Tables = new ArrayList();
            public ODBCSourceTypeDesc Desc = new ODBCSourceTypeDesc();
            public int StartRow, TotalRows;
        }

        static Fetched Fetch(ExternalDataType type, string source, string table, int startRow, int maxRows)
        {
            // The name object is passed in and read back afterwards: with a null table name,
            // FetchData is expected to fill in the table it chose.
            var f = new Fetched { Name = new TableName(TableType.Table, table), StartRow = startRow };
            f.Table = DataManager.FetchData(type, source, f.Name, ref f.StartRow, maxRows, f.Desc, f.Tables, ref f.TotalRows);
            return f;
        }

        [Theory]
        [InlineData("CSVDelimited", true, ",")]
        [InlineData("TabDelimited", false, "\t")]
        [InlineData("Delimited(;)", true, ";")]
        public void TextSourceReadsTheSeparatorAndHeaderSchemaIniGives(string format, bool header, string sep)
        {
            string file = Path.Combine(root, "data.txt");
            // The first field is quoted and holds the separator and a doubled quote, so the value
            // read back checks both the quoting and the "" escape; the second row is unquoted.
            string rows = "\"Ann" + sep + " \"\"Lee\"\"\"" + sep + "12\r\nBob" + sep + "7\r\n";
            File.WriteAllText(file, (header ? "Name" + sep + "Price\r\n" : "") + rows);
            // bool's ToString writes True or False, so schema.ini states whether the first line is
            // a header, and Format selects comma, tab or a named delimiter.
            File.WriteAllText(Path.Combine(root, "schema.ini"), "[data.txt]\r\nColNameHeader=" + header + "\r\nFormat=" + format + "\r\n");

            var f = Fetch(ExternalDataType.Text, file, null, 0, 10);
            Assert.Equal("data.txt", f.Name.Name);
            // There are two data rows in every case, because a header line, when present, is not
            // counted.
            Assert.Equal(2, f.TotalRows);
            // Without a header the columns take generated names: F1, F2 and so on.
            Assert.Equal(header ? "Price" : "F2", f.Table.Columns[1].ColumnName);
            Assert.Equal("Ann" + sep + " \"Lee\"", f.Table.Rows[0][0]);
            Assert.Equal("7", f.Table.Rows[1][1]);
            Assert.Equal(file, f.Desc.Database);
        }

        /// <summary>
        /// Builds a minimal worksheet in which values that parse as numbers become numeric cells
        /// and everything else becomes an inline string, so Qty is numeric while Code stays text.
        /// </summary>
        static string Sheet(params string[][] rows)
        {
            var xml = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            foreach (var row in rows)
                xml.Append("<row>").Append(string.Concat(row.Select(v => double.TryParse(v, out _)
                    ? "<c><v>" + v + "</v></c>" : "<c t=\"inlineStr\"><is><t>" + v + "</t></is></c>"))).Append("</row>");
            return xml.Append("</sheetData></worksheet>").ToString();
        }

        [Fact]
        public void ExcelSourceListsItsSheetsAndReadsAWindow()
        {
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            string file = Path.Combine(root, "book.xlsx");
            // A minimal xlsx package: content types, the package and workbook relationships, a
            // workbook naming two sheets, and the two sheets.
            var parts = new[] {
                ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/><Override PartName=\"/xl/worksheets/sheet2.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                ("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                ("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + rel + "\"><sheets><sheet name=\"Items\" sheetId=\"1\" r:id=\"rId1\"/><sheet name=\"Other\" sheetId=\"2\" r:id=\"rId2\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet2.xml\"/></Relationships>"),
                ("xl/worksheets/sheet1.xml", Sheet(new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "B2", "6" }, new[] { "C3", "7" })),
                ("xl/worksheets/sheet2.xml", Sheet(new[] { "X" }, new[] { "y" })),
            };
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                foreach (var (name, text) in parts)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(text);

            // Asks for 2 rows from row 2 of a sheet with 3 data rows. That window would run past
            // the end, so StartRow is pulled back to 3 - 2 = 1 and the rows returned are B2 and
            // C3.
            var f = Fetch(ExternalDataType.Excel, file, null, 2, 2);
            Assert.Equal(new[] { "Items", "Other" }, f.Tables.Cast<TableName>().Select(t => t.Name));
            // With no table named, the first sheet is the one read.
            Assert.Equal("Items", f.Name.Name);
            Assert.Equal(3, f.TotalRows);
            Assert.Equal(1, f.StartRow);
            Assert.Equal(2, f.Table.Rows.Count);
            Assert.Equal("B2", f.Table.Rows[0]["Code"]);
            // The numeric cell may come back as a number rather than a string, so it is converted
            // before comparing.
            Assert.Equal("7", Convert.ToString(f.Table.Rows[1]["Qty"]));
        }

        [Fact]
        public void XmlSourceReadsEachTableOfTheSet()
        {
            string file = Path.Combine(root, "shop.xml");
            File.WriteAllText(file, "<Shop><Item><Code>A</Code></Item><Item><Code>B</Code></Item><Owner><Name>Zoe</Name></Owner></Shop>");

            // Asked for "owner", the lookup finds the source's "Owner" table, and the name comes
            // back in the source's spelling.
            var f = Fetch(ExternalDataType.Xml, file, "owner", 0, 10);
            Assert.Equal(2, f.Tables.Count);
            Assert.Equal("Owner", f.Name.Name);
            Assert.Equal("Zoe", f.Table.Rows[0]["Name"]);

            // A table the source no longer holds reads as empty, not as an unreadable source.
            f = Fetch(ExternalDataType.Xml, file, "Gone", 0, 10);
            Assert.Equal(0, f.Table.Rows.Count);
            Assert.Equal(0, f.TotalRows);
        }

        [Fact]
        public void OdbcSourceListsTablesAndViewsAndReadsAWindow()
        {
            // Needs an ODBC driver registered under the name SQLite3 on the machine running the
            // tests.
            string connection = "Driver=SQLite3;Database=" + Path.Combine(root, "shop.db");
            using (var db = new OdbcConnection(connection))
            {
                db.Open();
                var command = db.CreateCommand();
                // The table name contains a space, so reading it works only if the identifier is
                // quoted.
                command.CommandText = "CREATE TABLE \"order items\" (id INTEGER, name TEXT)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE VIEW cheap AS SELECT name FROM \"order items\" WHERE id < 3";
                command.ExecuteNonQuery();
                // ODBC parameters are positional: the names given to AddWithValue are not matched,
                // only their order counts.
                command.CommandText = "INSERT INTO \"order items\" VALUES (?, ?)";
                for (int id = 1; id <= 5; id++)
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("id", id);
                    command.Parameters.AddWithValue("name", "item" + id);
                    command.ExecuteNonQuery();
                }
            }

            // Reading 3 rows from row 4 of 5 would pass the end, so StartRow becomes 5 - 3 = 2 and
            // the rows are item3 to item5.
            var f = Fetch(ExternalDataType.ODBC, connection, "order items", 4, 3);
            Assert.Contains(f.Tables.Cast<TableName>(), t => t.Name == "order items" && t.Type == TableType.Table);
            Assert.Contains(f.Tables.Cast<TableName>(), t => t.Name == "cheap" && t.Type == TableType.View);
            Assert.Equal(5, f.TotalRows);
            Assert.Equal(2, f.StartRow);
            Assert.Equal(new[] { "item3", "item4", "item5" }, f.Table.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal("SQLite", f.Desc.DataSource);
        }

        /// <summary>
        /// Counts the notifications it receives, so the test can check that one move raises exactly
        /// one.
        /// </summary>
        class Listener : ISpyInfoChange
        {
            public int Count;
            public void OnInfoChanged(InfoChangeType type) { Count++; }
        }

        /// <summary>
        /// A manager of a label in root whose source is the text file name holding text.
        /// </summary>
        T OverText<T>(string name, string text) where T : DataManager, new()
        {
            string file = Path.Combine(root, name);
            File.WriteAllText(file, text);
            // theLabelFile is static, so it is set before the manager is built and stays set
            // afterwards.
            DataManager.theLabelFile = Path.Combine(root, "label.wdf");
            // The connection names the data file next to the label file, and the table description
            // uses the file's name as the table, with an empty list.
            return new T
            {
                ExternalDataType = ExternalDataType.Text,
                ConnectionString = new SuperFileName(DataManager.theLabelFile, file),
                DataTableDesc = new TableDesc(new TableName(TableType.Table, name), new ArrayList()),
            };
        }

        [Fact]
        public void RecordsMoveWithinTheTableAndGiveTheCurrentValues()
        {
            // 250 rows of No and Price, where Price is twice No; the parentheses in the column
            // name matter for a lookup further down.
            var dm = OverText<DataManager>("rows.csv", "No,Price(USD)\r\n" + string.Join("\r\n", Enumerable.Range(0, 250).Select(i => i + "," + i * 2)));
            var listener = new Listener();
            // The registration is undone in the finally block, so a failing assertion doesn't
            // leave the listener subscribed during later moves.
            SystemInfo.SetSpyInfoChangeType(listener, InfoChangeType.DatabaseData);
            try
            {
                dm.CacheData();
                Assert.Equal(250, dm.DataTotalRows);
                // Moving back from the first row keeps the current row at 0.
                dm.MovePrev();
                Assert.Equal(0, dm.CurrentRow);
                // The count is reset so that only the following MoveNext is measured.
                listener.Count = 0;
                dm.MoveNext();
                Assert.Equal(1, listener.Count);

                // Moving past the last row keeps the current row at 249.
                dm.MoveLast();
                dm.MoveNext();
                Assert.Equal(249, dm.CurrentRow);
                string value = "old";
                // On success the ref value is overwritten: "old" becomes "249".
                Assert.True(dm.GetExternalDataValue("No", ref value));
                Assert.Equal("249", value);

                dm.MoveFirst();
                // The data dialog shows "Price(USD)" as "Price（USD）".
                Assert.True(dm.GetExternalDataValue("Price（USD）", ref value));
                Assert.Equal("0", value);

                // Asks for rows 180 to 239 to be cached. The assertion only requires the cache to
                // cover those rows, not to start or end exactly there.
                dm.EnsureCache(180, 60);
                Assert.True(dm.CacheStartRow <= 180 && dm.CacheStartRow + dm.CacheCount >= 240);
                // Row 239 lies inside that cache, so its value is read from it.
                dm.MoveTo(239);
                Assert.True(dm.GetExternalDataValue("No", ref value));
                Assert.Equal("239", value);

                // For an unknown column the call fails and leaves the ref value as it was.
                value = "keep";
                Assert.False(dm.GetExternalDataValue("Nope", ref value));
                Assert.Equal("keep", value);
            }
            finally
            {
                SystemInfo.SetSpyInfoChangeType(listener, InfoChangeType.None);
            }

            // A manager with no source must still cache and move without throwing, and it stays on
            // row 0.
            var empty = new DataManager();
            empty.CacheData();
            empty.MoveNext();
            Assert.Equal(0, empty.CurrentRow);
        }

        class Finder : DataManager
        {
            /// <summary>
            /// Gives the test access to the protected FindRow.
            /// </summary>
            public int Find(string text, int fromRow, int toRow) { return FindRow(text, fromRow, toRow); }
        }

        [Fact]
        public void FindWalksTheCachedRowsAndFetchesOnlyPastThem()
        {
            var dm = OverText<Finder>("find.csv", "No\r\n" + string.Join("\r\n", Enumerable.Range(0, 250).Select(i => "n" + i)));
            dm.CacheData();
            DataTable cached = dm.CacheTable;
            // The search ignores case, so "N60" finds "n60". Row 60 is already cached, so the
            // cache table stays the same object.
            Assert.Equal(60, dm.Find("N60", 0, 250));
            Assert.Same(cached, dm.CacheTable);
            // Past the window the next rows are read once, from the first row not cached.
            Assert.Equal(160, dm.Find("n160", 0, 250));
            Assert.Equal(100, dm.CacheStartRow);
        }

        [Fact]
        public void UnreadableSourcesGiveNull()
        {
            // A missing file and an unknown driver both give a null table instead of an exception.
            Assert.Null(Fetch(ExternalDataType.Text, Path.Combine(root, "missing.csv"), null, 0, 10).Table);
            Assert.Null(Fetch(ExternalDataType.ODBC, "Driver=NoSuchDriver;Database=x", null, 0, 10).Table);
        }
    }
}
