using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Beldator.Utilities;
using ExcelDataReader;

namespace MELVEBEX
{
    /// <summary>
    /// The label's external data source (Excel, Access, text, XML or ODBC), the table used and the
    /// current record. The source settings are saved with the label; the rows are read into a
    /// cache window around the current record. The dialogs are in DataManager.Dialogs.cs.
    /// </summary>
    public partial class DataManager : PropertyChangedObject
    {
        public static string theLabelFile = string.Empty;
        public static DataManager theDataManager;

        /// <summary>
        /// Rows read into the cache around a record.
        /// </summary>
        public const int CacheRows = 100;

        public ExternalDataType ExternalDataType
        {
            get { return (ExternalDataType)GetValue(ExternalDataTypeProperty); }
            set { SetValue(ExternalDataTypeProperty, value); }
        }

        /// <summary>
        /// The data file, relative to the label file, or the ODBC connection string.
        /// </summary>
        public SuperFileName ConnectionString
        {
            get { return (SuperFileName)GetValue(ConnectionStringProperty); }
            set { SetValue(ConnectionStringProperty, value); }
        }

        public TableDesc DataTableDesc
        {
            get { return (TableDesc)GetValue(DataTableDescProperty); }
            set { SetValue(DataTableDescProperty, value); }
        }

        public static readonly DependencyProperty ExternalDataTypeProperty =
            DependencyProperty.Register("ExternalDataType", typeof(ExternalDataType), typeof(DataManager), new PropertyMetadata(ExternalDataType.None, OnSourceChanged));
        public static readonly DependencyProperty ConnectionStringProperty =
            DependencyProperty.Register("ConnectionString", typeof(SuperFileName), typeof(DataManager), new PropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty DataTableDescProperty =
            DependencyProperty.Register("DataTableDesc", typeof(TableDesc), typeof(DataManager), new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// The cached rows no longer match the source. Undo and redo change the source without
        /// caching it again, so it is read once the change is done, unless a caller did it already.
        /// </summary>
        protected static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataManager manager = (DataManager)d;
            manager.ClearCache();
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                if (manager.CacheTable == null && manager.ExternalDataType != ExternalDataType.None)
                    manager.CacheData();
            }));
        }

        protected int currentRow;
        /// <summary>
        /// The current record, 0-based. Setting it refreshes the items showing database fields.
        /// </summary>
        [DefaultValue(0)]
        public int CurrentRow
        {
            get { return currentRow; }
            set
            {
                if (currentRow == value)
                    return;
                currentRow = value;
                SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataTable CacheTable { get; protected set; }
        /// <summary>
        /// The record number of the cache's first row.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int CacheStartRow { get; protected set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int CacheCount { get { return CacheTable == null ? 0 : CacheTable.Rows.Count; } }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int DataTotalRows { get; protected set; }

        public void ClearCache()
        {
            CacheTable = null;
            CacheStartRow = 0;
            DataTotalRows = 0;
        }

        public void CacheData()
        {
            CacheData(CurrentRow);
        }

        /// <summary>
        /// Reads the rows around aroundRow and keeps the current record inside the table.
        /// </summary>
        public void CacheData(int aroundRow)
        {
            if (Fetch(aroundRow - CacheRows / 2, CacheRows) && CurrentRow >= DataTotalRows)
                currentRow = Math.Max(0, DataTotalRows - 1);
            SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
        }

        /// <summary>
        /// Makes the cache hold the records startRow to startRow + count - 1 (those that exist).
        /// </summary>
        public void EnsureCache(int startRow, int count)
        {
            int endRow = Math.Min(startRow + count, DataTotalRows);
            if (CacheTable != null && startRow >= CacheStartRow && endRow <= CacheStartRow + CacheCount)
                return;
            Fetch(startRow, Math.Max(count, CacheRows));
        }

        protected bool Fetch(int startRow, int maxRows)
        {
            ClearCache();
            SuperFileName source = ConnectionString;
            if (ExternalDataType == ExternalDataType.None || source == null || source.IsEmpty
                || DataTableDesc == null || DataTableDesc.Name == null)
                return false;
            string file = (ExternalDataType == ExternalDataType.ODBC) ? source.AbsoluteName : source.GetActualName(theLabelFile);
            startRow = Math.Max(0, startRow);
            int totalRows = 0;
            DataTable table = FetchData(ExternalDataType, file, new TableName(DataTableDesc.Name), ref startRow, maxRows,
                new ODBCSourceTypeDesc(), new ArrayList(), ref totalRows);
            if (table == null)
                return false;
            CacheTable = table;
            CacheStartRow = startRow;
            DataTotalRows = totalRows;
            return true;
        }

        /// <summary>
        /// Moves to the record, kept inside the table; nothing happens without data.
        /// </summary>
        public void MoveTo(int row)
        {
            if (DataTotalRows <= 0)
                return;
            row = Math.Max(0, Math.Min(row, DataTotalRows - 1));
            if (row < CacheStartRow || row >= CacheStartRow + CacheCount)
                Fetch(row - CacheRows / 2, CacheRows);
            CurrentRow = row;
        }

        public void MoveFirst() { MoveTo(0); }
        public void MovePrev() { MoveTo(CurrentRow - 1); }
        public void MoveNext() { MoveTo(CurrentRow + 1); }
        public void MoveLast() { MoveTo(DataTotalRows - 1); }

        /// <summary>
        /// Save As: the data file found from the old label file is kept relative to the new one.
        /// </summary>
        public void UpdateActualDataFile(string oldLabelFile, string newLabelFile)
        {
            if (ExternalDataType == ExternalDataType.None || ExternalDataType == ExternalDataType.ODBC
                || ConnectionString == null || ConnectionString.IsEmpty)
                return;
            ConnectionString = new SuperFileName(newLabelFile, ConnectionString.GetActualName(oldLabelFile));
        }

        /// <summary>
        /// The current record's value of the field; an unknown field leaves value as it is.
        /// </summary>
        public bool GetExternalDataValue(string fieldName, ref string value)
        {
            if (string.IsNullOrEmpty(fieldName) || CacheTable == null)
                return false;
            int index = CurrentRow - CacheStartRow;
            if (index < 0 || index >= CacheTable.Rows.Count)
                return false;
            // The data dialog shows ASCII brackets in column names as full-width ones.
            DataColumn column = CacheTable.Columns[fieldName]
                ?? CacheTable.Columns[fieldName.Replace('（', '(').Replace('）', ')').Replace('【', '[').Replace('】', ']')];
            if (column == null)
                return false;
            value = Convert.ToString(CacheTable.Rows[index][column]);
            return true;
        }

        #region Reading the sources
        /// <summary>
        /// Reads at most maxRows rows (all when maxRows &lt;= 0) from startRow of the source's table,
        /// startRow moved back so the window lies inside the table. outTables gets the source's
        /// tables and views; a table without a name is the first one, written back into table.
        /// A named table the source doesn't hold gives an empty table. desc gets the file or folder
        /// to watch and the kind of source. Null when the source can't be read.
        /// </summary>
        public static DataTable FetchData(ExternalDataType type, string fileOrConnectionString, TableName table, ref int startRow, int maxRows,
            ODBCSourceTypeDesc desc, ArrayList outTables, ref int totalRows)
        {
            totalRows = 0;
            if (string.IsNullOrEmpty(fileOrConnectionString) || table == null)
                return null;
            try
            {
                switch (type)
                {
                    case ExternalDataType.Excel:
                    case ExternalDataType.Text:
                    case ExternalDataType.Xml:
                        if (!File.Exists(fileOrConnectionString))
                            return null;
                        if (desc != null)
                        {
                            desc.Database = fileOrConnectionString;
                            desc.DataSource = type.ToString();
                        }
                        DataSet dataSet = (type == ExternalDataType.Excel) ? ReadExcel(fileOrConnectionString)
                            : (type == ExternalDataType.Text) ? ReadText(fileOrConnectionString) : ReadXml(fileOrConnectionString);
                        foreach (DataTable sheet in dataSet.Tables)
                            outTables.Add(new TableName(TableType.Table, sheet.TableName));
                        if (!PickTable(table, outTables))
                            return new DataTable();
                        DataTable source = dataSet.Tables[table.Name];
                        totalRows = source.Rows.Count;
                        FitWindow(ref startRow, maxRows, totalRows);
                        DataTable result = source.Clone();
                        for (int row = startRow; row < totalRows && (maxRows <= 0 || row < startRow + maxRows); row++)
                            result.ImportRow(source.Rows[row]);
                        return result;
                    case ExternalDataType.Access:
                        return FetchAccess(fileOrConnectionString, table, ref startRow, maxRows, desc, outTables, ref totalRows);
                    case ExternalDataType.ODBC:
                        return FetchODBC(fileOrConnectionString, table, ref startRow, maxRows, desc, outTables, ref totalRows);
                }
            }
            catch (Exception)
            {
            }
            totalRows = 0;
            return null;
        }

        /// <summary>
        /// Finds table by name (ignoring case) in tables, or takes the first when it has no name,
        /// and writes the one found back into table.
        /// </summary>
        protected static bool PickTable(TableName table, ArrayList tables)
        {
            foreach (TableName found in tables)
            {
                if (string.IsNullOrEmpty(table.Name) || string.Equals(found.Name, table.Name, StringComparison.OrdinalIgnoreCase))
                {
                    table.Type = found.Type;
                    table.Name = found.Name;
                    return true;
                }
            }
            return false;
        }

        protected static void FitWindow(ref int startRow, int maxRows, int totalRows)
        {
            startRow = (maxRows <= 0) ? 0 : Math.Max(0, Math.Min(startRow, totalRows - maxRows));
        }

        /// <summary>
        /// The header's name for the field at index; a blank or repeated one becomes F1, F2, ...
        /// </summary>
        protected static string ColumnName(DataTable table, string header, int index)
        {
            string name = header.Trim();
            return (name.Length == 0 || table.Columns.Contains(name)) ? "F" + (index + 1) : name;
        }

        /// <summary>
        /// The file is the only table. Its options are in the schema.ini beside it, in the section
        /// named after the file: ColNameHeader (default True) and Format, one of CSVDelimited
        /// (default), TabDelimited or Delimited(c). Without a header the fields are F1, F2, ...
        /// </summary>
        protected static DataSet ReadText(string file)
        {
            string section = Path.GetFileName(file);
            IniFile theIniFile = new IniFile(FileName.GetFilePath(file) + "schema.ini");
            bool hasHeader = theIniFile.GetValue(section, "ColNameHeader", true);
            string format = theIniFile.GetValueS(section, "Format");
            char seperator = ',';
            if (format.Equals("TabDelimited", StringComparison.OrdinalIgnoreCase))
                seperator = '\t';
            else if (format.Length == 12 && format.StartsWith("Delimited(", StringComparison.OrdinalIgnoreCase) && format[11] == ')')
                seperator = format[10];

            string text;
            using (StreamReader reader = new StreamReader(file, Encoding.Default, true))
                text = reader.ReadToEnd();
            ArrayList rows = SplitText(text, seperator);
            int columns = 0;
            foreach (string[] fields in rows)
                columns = Math.Max(columns, fields.Length);

            DataTable table = new DataTable(section);
            string[] header = (hasHeader && rows.Count > 0) ? (string[])rows[0] : new string[0];
            for (int index = 0; index < columns; index++)
                table.Columns.Add(ColumnName(table, (index < header.Length) ? header[index] : string.Empty, index), typeof(string));
            for (int index = hasHeader ? 1 : 0; index < rows.Count; index++)
                table.Rows.Add((object[])rows[index]);
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        /// <summary>
        /// Splits delimited text into rows of fields; a field in double quotes may hold the
        /// separator, line breaks and doubled quotes. Blank lines are skipped.
        /// </summary>
        protected static ArrayList SplitText(string text, char seperator)
        {
            ArrayList rows = new ArrayList();
            ArrayList fields = new ArrayList();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int index = 0; index <= text.Length; index++)
            {
                char c = (index < text.Length) ? text[index] : '\n';
                if (quoted && index < text.Length)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (index + 1 < text.Length && text[index + 1] == '"')
                        field.Append(text[++index]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == seperator)
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                }
                else if (c == '\r' || c == '\n')
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                    if (fields.Count > 1 || ((string)fields[0]).Length > 0)
                        rows.Add(fields.ToArray(typeof(string)));
                    fields.Clear();
                }
                else
                    field.Append(c);
            }
            return rows;
        }

        /// <summary>
        /// Each sheet of an .xls or .xlsx workbook is a table; its first row holds the field names.
        /// Empty rows are skipped.
        /// </summary>
        protected static DataSet ReadExcel(string file)
        {
            DataSet dataSet = new DataSet();
            using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    DataTable table = new DataTable(reader.Name);
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        if (Array.TrueForAll(values, value => value == null || value.ToString().Length == 0))
                            continue;
                        if (table.Columns.Count == 0)
                        {
                            for (int index = 0; index < values.Length; index++)
                                table.Columns.Add(ColumnName(table, Convert.ToString(values[index]), index), typeof(object));
                            continue;
                        }
                        table.Rows.Add(values);
                    }
                    dataSet.Tables.Add(table);
                } while (reader.NextResult());
            }
            return dataSet;
        }

        protected static DataSet ReadXml(string file)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(file);
            return dataSet;
        }

        /// <summary>
        /// Counts the table's rows and reads the window; table names can't be parameters, so the
        /// name comes quoted.
        /// </summary>
        protected static DataTable FetchRows(DbConnection connection, DbDataAdapter adapter, string quotedTable, ref int startRow, int maxRows, ref int totalRows)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM " + quotedTable;
                totalRows = Convert.ToInt32(command.ExecuteScalar());
            }
            FitWindow(ref startRow, maxRows, totalRows);
            DataTable result = new DataTable();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + quotedTable;
                adapter.SelectCommand = command;
                adapter.Fill(startRow, Math.Max(0, maxRows), result);
            }
            return result;
        }

        /// <summary>
        /// Access databases through the Access provider Windows has (ACE, else the older Jet).
        /// </summary>
        protected static DataTable FetchAccess(string file, TableName table, ref int startRow, int maxRows, ODBCSourceTypeDesc desc, ArrayList outTables, ref int totalRows)
        {
            if (!File.Exists(file))
                return null;
            foreach (string provider in new string[] { "Microsoft.ACE.OLEDB.12.0", "Microsoft.Jet.OLEDB.4.0" })
            {
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.Provider = provider;
                builder.DataSource = file;
                using (OleDbConnection connection = new OleDbConnection(builder.ConnectionString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (desc != null)
                    {
                        desc.Database = file;
                        desc.DataSource = ExternalDataType.Access.ToString();
                    }
                    foreach (DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null).Rows)
                    {
                        string kind = Convert.ToString(row["TABLE_TYPE"]);
                        if (kind == "TABLE" || kind == "VIEW")
                            outTables.Add(new TableName(kind == "VIEW" ? TableType.View : TableType.Table, Convert.ToString(row["TABLE_NAME"])));
                    }
                    if (!PickTable(table, outTables))
                        return new DataTable();
                    return FetchRows(connection, new OleDbDataAdapter(), "[" + table.Name.Replace("]", "]]") + "]", ref startRow, maxRows, ref totalRows);
                }
            }
            return null;
        }

        protected static DataTable FetchODBC(string connectionString, TableName table, ref int startRow, int maxRows, ODBCSourceTypeDesc desc, ArrayList outTables, ref int totalRows)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                string quote = ODBCCatalog.ListTables(connectionString, outTables, desc);
                if (quote == null)
                    return null;
                if (!PickTable(table, outTables))
                    return new DataTable();
                string quotedTable = string.IsNullOrEmpty(quote) ? table.Name : quote + table.Name.Replace(quote, quote + quote) + quote;
                return FetchRows(connection, new OdbcDataAdapter(), quotedTable, ref startRow, maxRows, ref totalRows);
            }
        }

        /// <summary>
        /// Lists a source's tables and views with the ODBC SQLTables call, on a connection of its
        /// own (OdbcConnection.GetSchema fails on Mono), and reads the identifier quote, the kind of
        /// database and its name.
        /// </summary>
        protected static class ODBCCatalog
        {
            const short SQL_HANDLE_ENV = 1, SQL_HANDLE_DBC = 2, SQL_HANDLE_STMT = 3, SQL_NTS = -3, SQL_C_WCHAR = -8;
            const int SQL_ATTR_ODBC_VERSION = 200;
            const ushort SQL_DRIVER_NOPROMPT = 0, SQL_DATABASE_NAME = 16, SQL_DBMS_NAME = 17, SQL_IDENTIFIER_QUOTE_CHAR = 29;

            [DllImport("odbc32.dll")]
            static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);
            [DllImport("odbc32.dll")]
            static extern short SQLSetEnvAttr(IntPtr environment, int attribute, IntPtr value, int length);
            [DllImport("odbc32.dll", CharSet = CharSet.Unicode)]
            static extern short SQLDriverConnectW(IntPtr connection, IntPtr window, string inString, short inLength,
                StringBuilder outString, short outMax, out short outLength, ushort completion);
            [DllImport("odbc32.dll", CharSet = CharSet.Unicode)]
            static extern short SQLGetInfoW(IntPtr connection, ushort infoType, StringBuilder value, short maxBytes, out short length);
            [DllImport("odbc32.dll", CharSet = CharSet.Unicode)]
            static extern short SQLTablesW(IntPtr statement, string catalog, short catalogLength, string schema, short schemaLength,
                string table, short tableLength, string tableType, short tableTypeLength);
            [DllImport("odbc32.dll")]
            static extern short SQLFetch(IntPtr statement);
            [DllImport("odbc32.dll")]
            static extern short SQLGetData(IntPtr statement, ushort column, short targetType, byte[] value, IntPtr maxBytes, out IntPtr length);
            [DllImport("odbc32.dll")]
            static extern short SQLDisconnect(IntPtr connection);
            [DllImport("odbc32.dll")]
            static extern short SQLFreeHandle(short handleType, IntPtr handle);

            static bool Succeeded(short result) { return result == 0 || result == 1; }

            static string GetInfo(IntPtr connection, ushort infoType)
            {
                StringBuilder value = new StringBuilder(512);
                short length;
                return Succeeded(SQLGetInfoW(connection, infoType, value, 1024, out length)) ? value.ToString() : string.Empty;
            }

            static string GetText(IntPtr statement, ushort column)
            {
                byte[] value = new byte[1026];
                IntPtr length;
                if (!Succeeded(SQLGetData(statement, column, SQL_C_WCHAR, value, (IntPtr)value.Length, out length)) || (long)length < 0)
                    return string.Empty;
                return Encoding.Unicode.GetString(value, 0, (int)Math.Min((long)length, value.Length - 2));
            }

            /// <summary>
            /// The identifier quote ("" when the driver has none), or null when the source can't be
            /// listed.
            /// </summary>
            public static string ListTables(string connectionString, ArrayList outTables, ODBCSourceTypeDesc desc)
            {
                IntPtr environment = IntPtr.Zero, connection = IntPtr.Zero, statement = IntPtr.Zero;
                bool connected = false;
                try
                {
                    if (!Succeeded(SQLAllocHandle(SQL_HANDLE_ENV, IntPtr.Zero, out environment)))
                        return null;
                    SQLSetEnvAttr(environment, SQL_ATTR_ODBC_VERSION, (IntPtr)3, 0);
                    if (!Succeeded(SQLAllocHandle(SQL_HANDLE_DBC, environment, out connection)))
                        return null;
                    short length;
                    connected = Succeeded(SQLDriverConnectW(connection, IntPtr.Zero, connectionString, SQL_NTS, null, 0, out length, SQL_DRIVER_NOPROMPT));
                    if (!connected || !Succeeded(SQLAllocHandle(SQL_HANDLE_STMT, connection, out statement))
                        || !Succeeded(SQLTablesW(statement, null, 0, null, 0, null, 0, "TABLE,VIEW", SQL_NTS)))
                        return null;
                    while (Succeeded(SQLFetch(statement)))
                    {
                        string name = GetText(statement, 3);
                        outTables.Add(new TableName(GetText(statement, 4) == "VIEW" ? TableType.View : TableType.Table, name));
                    }
                    if (desc != null)
                    {
                        desc.DataSource = GetInfo(connection, SQL_DBMS_NAME);
                        desc.Database = GetInfo(connection, SQL_DATABASE_NAME);
                    }
                    return GetInfo(connection, SQL_IDENTIFIER_QUOTE_CHAR).Trim();
                }
                finally
                {
                    if (statement != IntPtr.Zero)
                        SQLFreeHandle(SQL_HANDLE_STMT, statement);
                    if (connected)
                        SQLDisconnect(connection);
                    if (connection != IntPtr.Zero)
                        SQLFreeHandle(SQL_HANDLE_DBC, connection);
                    if (environment != IntPtr.Zero)
                        SQLFreeHandle(SQL_HANDLE_ENV, environment);
                }
            }
        }
        #endregion
    }
}
