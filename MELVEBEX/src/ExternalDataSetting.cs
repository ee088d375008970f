/*
 * Lets the user pick the external data source for a DataManager: none, a file type (Excel, Access,
 * Text, Xml) or ODBC. The user then chooses a table and previews a few rows. Each type's file,
 * table and cached preview live in their own DataTypeData, so switching types keeps what was set
 * for each one. User edits change that state and call StartPreviewTimer. The timer tick calls
 * DataManager.FetchData, stores the rows and rebuilds the table list and grid through
 * FillTableList. The internalChange flag makes handlers ignore control changes the code makes
 * itself. OK copies the checked settings back into the DataManager.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Beldator.Helpers;
using Beldator.Utilities;
using Microsoft.Win32;
using MELVEBEX.Properties;

namespace MELVEBEX
{
	public partial class ExternalDataSetting : Window
	{
		/// <summary>
		/// Passed as the base to every SuperFileName built from a file path here and to each
		/// GetActualName call.
		/// </summary>
		protected static string baseFileName { get { return DataManager.theLabelFile; } }
		/// <summary>
		/// Set only by the second constructor; Window_Loaded uses it as the preselected type's
		/// file.
		/// </summary>
		protected string connectionString = String.Empty;

		/// <summary>
		/// One source type's selection plus a small preview cache. CacheTable holds rows starting
		/// at the zero-based CacheStartRow, and CurrentRow is a row index in the same numbering.
		/// Setting FileName or UsedTable to a different value drops the cached rows, so a preview
		/// never outlives the source it came from.
		/// </summary>
		protected class DataTypeData
		{
			public const int PreviewDataRows = 5;

			protected ExternalDataType Type;
			protected SuperFileName _fileName;
			protected TableName _usedTable;

			public ODBCSourceTypeDesc SourceTypeDesc;
			/// <summary>
			/// TableName entries offered in the table combo box; null until a fetch fills it, or a
			/// single entry for a Text file.
			/// </summary>
			public System.Collections.ArrayList DataTables;

			public int CurrentRow;
			public int TotalRows;
			public int CacheStartRow;
			public DataTable CacheTable;

			public DataTypeData(ExternalDataType type)
			{
				Type = type;
			}

			/// <summary>
			/// A change of file, or a null on either side, clears everything including the table
			/// list and source description. A Text file is its own only table, named after the
			/// file's name, so both the list and UsedTable are set at once.
			/// </summary>
			public SuperFileName FileName
			{
				get { return _fileName; }
				set
				{
					if (_fileName == null || value == null || _fileName.CompareTo(value) != 0)
					{
						ClearCache(true);
						if (Type == ExternalDataType.Text && value != null && !String.IsNullOrEmpty(value.AbsoluteName))
						{
							UsedTable = new TableName(TableType.Table, Path.GetFileName(value.AbsoluteName));
							DataTables = new System.Collections.ArrayList();
							DataTables.Add(UsedTable);
						}
					}
					_fileName = value;
				}
			}
			/// <summary>
			/// Assigning null or a table that compares as different clears the cached rows and
			/// counters but keeps the table list and source description.
			/// </summary>
			public TableName UsedTable
			{
				get { return _usedTable; }
				set
				{
					if (value == null || value.CompareTo(_usedTable) != 0)
					{
						ClearCache(false);
					}
					_usedTable = value;
				}
			}

			/// <summary>
			/// Copies the DataManager's table, row position and up to PreviewDataRows of its cached
			/// rows. The copy starts one row before its current row when the cache holds that row.
			/// Example: cache starts at 10 with 20 rows, CurrentRow 15, so CacheStartRow is
			/// max(14,10)=14 and the offset is 4. The count is 20-4=16, capped to 5, so absolute
			/// rows 14 to 18 are copied.
			/// </summary>
			public void CloneInfo(DataManager theDataManager)
			{
				UsedTable = (theDataManager.DataTableDesc == null ? null : theDataManager.DataTableDesc.Name);
				CurrentRow = theDataManager.CurrentRow;
				TotalRows = theDataManager.DataTotalRows;
				DataTable table = theDataManager.CacheTable;
				int cacheStartRow = theDataManager.CacheStartRow;
				if (UsedTable != null && table != null)
				{
					// Clone copies the schema only; ImportRow then fills it with the chosen rows.
					DataTable tableClone = table.Clone();
					if (table.Rows.Count > 0)
					{
						CacheStartRow = Math.Max(theDataManager.CurrentRow - 1, cacheStartRow);
						int startRow = CacheStartRow - cacheStartRow;
						// Despite its name this is a row count, the rows left after the offset,
						// capped to PreviewDataRows.
						int endRow = table.Rows.Count - startRow;
						if (endRow > PreviewDataRows)
							endRow = PreviewDataRows;
						for (int index = startRow; index < startRow + endRow; index++)
						{
							tableClone.ImportRow(table.Rows[index]);
						}
					}
					CacheTable = tableClone;
					// Added after the rows are imported so the numbers use the final
					// CacheStartRow.
					AddRowNoColumn();
				}
				else
				{
					CacheTable = null;
				}
			}

			/// <summary>
			/// Puts a blank-captioned RowNo column first, holding one-based absolute row numbers:
			/// index + CacheStartRow + 1. With CacheStartRow 14 the first row shows 15.
			/// </summary>
			public void AddRowNoColumn()
			{
				if (CacheTable == null)
					return;
				DataColumn rowNoCol = CacheTable.Columns.Add("RowNo");
				rowNoCol.SetOrdinal(0);
				rowNoCol.Caption = " ";
				for (int index = 0; index < CacheTable.Rows.Count; index++)
				{
					CacheTable.Rows[index][0] = (index + CacheStartRow + 1);
				}
			}
			/// <summary>
			/// With all set, the source description and table list go too; the row counters and
			/// cached rows are always reset.
			/// </summary>
			public void ClearCache(bool all)
			{
				if (all)
				{
					SourceTypeDesc = null;
					DataTables = null;
				}
				CurrentRow = 0;
				TotalRows = 0;
				CacheStartRow = 0;
				CacheTable = null;
			}

			/// <summary>
			/// Builds the TableDesc that OK hands to the DataManager: one FieldName per cached
			/// column. Returns null with no table, and an empty field list when nothing is cached.
			/// </summary>
			public TableDesc GetTableDesc()
			{
				if (UsedTable == null)
					return null;
				TableDesc tableDesc = new TableDesc(UsedTable, new System.Collections.ArrayList());
				if (CacheTable != null)
				{
					foreach (DataColumn column in CacheTable.Columns)
					{
						// The RowNo column was added by AddRowNoColumn: it isn't a field.
						if (column.Ordinal == 0 && column.ColumnName == "RowNo")
							continue;
						tableDesc.Fields.Add(new FieldName(column));
					}
				}
				return tableDesc;
			}
			/// <summary>
			/// FillTableList binds each grid column by a path equal to its column name. In a WPF
			/// property path, parentheses and square brackets have their own meaning. So the ASCII
			/// forms become full-width ones, e.g. "Price(USD)" becomes "Price（USD）". Only names
			/// that actually change are reassigned.
			/// </summary>
			public void checkParenthesisOfColumns()
			{
				if (CacheTable == null || CacheTable.Columns == null || CacheTable.Columns.Count <= 0)
					return;
				foreach (DataColumn column in CacheTable.Columns)
				{
					if (!String.IsNullOrEmpty(column.ColumnName))
					{
						// 處理欄位中有括號問題
						string newName = column.ColumnName.Replace('(', '（');
						newName = newName.Replace(')', '）');
						newName = newName.Replace('[', '【');
						newName = newName.Replace(']', '】');
						if (!newName.Equals(column.ColumnName))
						{
							column.ColumnName = newName;
						}
					}
				}
			}
		}

		/// <summary>
		/// Read when the window loads and written only by OK.
		/// </summary>
		protected DataManager theDataManager;
		/// <summary>
		/// Type requested through the second constructor; stays None with the first one.
		/// </summary>
		protected ExternalDataType dataType;
		/// <summary>
		/// OK writes settings back only when this is set; each user edit sets it.
		/// </summary>
		protected bool contentChanged;
		/// <summary>
		/// Set whenever a preview is scheduled; a timer tick fetches only while it is true.
		/// </summary>
		protected bool previewChanged;
		/// <summary>
		/// Starts true, so handlers raised while the window builds its controls do nothing before
		/// Window_Loaded clears it.
		/// </summary>
		protected bool internalChange = true;
		/// <summary>
		/// The constructor adds a key for each integer from 0 to ODBC cast to the enum, so lookups
		/// by any of those types find an entry.
		/// </summary>
		protected System.Collections.Generic.Dictionary<ExternalDataType, DataTypeData> m_type2TypeData = new System.Collections.Generic.Dictionary<ExternalDataType, DataTypeData>();

		/// <summary>
		/// The three XAML items are kept as templates and cloned per table; Window_Loaded takes
		/// them out of the combo box.
		/// </summary>
		protected ComboBoxItem tableItemNone;
		protected ComboBoxItem tableItemTable;
		protected ComboBoxItem tableItemView;

		/// <summary>
		/// Watches the fetched source's database path and schedules a preview refresh when it
		/// changes.
		/// </summary>
		protected FileSystemWatcher fileWatcher;
		/// <summary>
		/// Created on demand and set back to null when cancelled, so a pending preview always has
		/// exactly one timer.
		/// </summary>
		protected DispatcherTimer previewTimer;

		public ExternalDataSetting(DataManager dataManager)
		{
			theDataManager = dataManager;

			for (int index = 0; index <= (int)ExternalDataType.ODBC; index++)
			{
				m_type2TypeData[(ExternalDataType)index] = new DataTypeData((ExternalDataType)index);
			}
			InitializeComponent();
		}
		/// <summary>
		/// The type and connection string given here override the DataManager's current source in
		/// Window_Loaded.
		/// </summary>
		public ExternalDataSetting(DataManager dataManager, ExternalDataType dataType, string connectionString)
			: this(dataManager)
		{
			this.dataType = dataType;
			this.connectionString = connectionString;
		}
		/// <summary>
		/// Keeps the table templates, then seeds per-type state from the DataManager's current
		/// source, then from the constructor's type if one was given. The type is selected while
		/// internalChange is still true, so the SelectionChanged handler is skipped. It is then
		/// called directly once the flag is off. contentChanged starts true only for a requested
		/// type, so OK applies it even without further edits.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			internalChange = true;
			tableItemNone = cboTables.Items[0] as ComboBoxItem;
			tableItemTable = cboTables.Items[1] as ComboBoxItem;
			tableItemView = cboTables.Items[2] as ComboBoxItem;
			cboTables.Items.Clear();

			ExternalDataType filterType = ExternalDataType.None;
			if (theDataManager.ExternalDataType != ExternalDataType.None)
			{
				filterType = theDataManager.ExternalDataType;
				// FileName must come before CloneInfo: setting a new file clears the cache, which
				// would wipe the cloned rows.
				m_type2TypeData[filterType].FileName = theDataManager.ConnectionString;
				m_type2TypeData[filterType].CloneInfo(theDataManager);
			}
			if (dataType != ExternalDataType.None)
			{
				filterType = dataType;
				m_type2TypeData[filterType].FileName = new SuperFileName(baseFileName, connectionString);
			}
			cboDataType.SelectEnum(filterType);

			internalChange = false;
			cboDataType_SelectionChanged(this, null);
			contentChanged = dataType != ExternalDataType.None;
		}
		/// <summary>
		/// Disposes the watcher so file events no longer queue preview refreshes after the window
		/// closes.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			StartFileWatcher(null);
		}
		/// <summary>
		/// Shows the panel for the chosen type; the separator options appear only for Text. If
		/// FillTableList could show a cached preview, any pending fetch is cancelled. Otherwise a
		/// fetch is scheduled after 10 ms. For None, the controls are emptied and no fetch is
		/// scheduled.
		/// </summary>
		private void cboDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			switch (dataType)
			{
				case ExternalDataType.None:
					gridFile.Visibility = Visibility.Collapsed;
					gridODBC.Visibility = Visibility.Collapsed;
					break;
				case ExternalDataType.ODBC:
					gridFile.Visibility = Visibility.Collapsed;
					gridODBC.Visibility = Visibility.Visible;
					RefreshODBCControls();
					break;
				default:
					gridFile.Visibility = Visibility.Visible;
					gridODBC.Visibility = Visibility.Collapsed;
					if (dataType == ExternalDataType.Text)
						gridText.Visibility = Visibility.Visible;
					else
						gridText.Visibility = Visibility.Collapsed;
					RefreshFileNameControls();
					break;
			}
			if (dataType == ExternalDataType.None)
			{
				FillTableList(null);
				StartPreviewTimer(0);
			}
			else
			{
				if (FillTableList(m_type2TypeData[dataType]))
					StartPreviewTimer(0);
				else
					StartPreviewTimer(10);
			}
			contentChanged = true;
		}
		/// <summary>
		/// Rebuilds the table combo box and grid from typeData. It returns true only when a table
		/// is selected and cached rows were put in the grid. Without a type or file, everything is
		/// disabled and the parameter group stays usable only when a type is chosen. Without a
		/// table list, the combo box is disabled and shows UsedTable or the none item.
		/// internalChange stays set throughout so the combo box and grid handlers ignore these
		/// changes.
		/// </summary>
		protected bool FillTableList(DataTypeData typeData)
		{
			try
			{
				internalChange = true;
				if (typeData == null || typeData.FileName == null || typeData.FileName.IsEmpty)
				{
					btnRefresh.IsEnabled = false;
					lblTables.IsEnabled = false;
					cboTables.IsEnabled = false;
					cboTables.Items.Clear();
					cboTables.Items.Add(tableItemNone);
					cboTables.SelectedIndex = 0;
					groupDataParam.IsEnabled = (typeData != null);
					dataGrid.IsEnabled = false;
					dataGrid.ItemsSource = null;
					dataGrid.Columns.Clear();
					return false;
				}
				btnRefresh.IsEnabled = true;
				lblTables.IsEnabled = true;
				groupDataParam.IsEnabled = true;

				cboTables.Items.Clear();
				if (typeData.DataTables == null || typeData.DataTables.Count <= 0)
				{
					cboTables.IsEnabled = false;
					if (typeData.UsedTable != null)
						cboTables.Items.Add(((typeData.UsedTable.Type == TableType.View) ? tableItemView : tableItemTable).Clone(typeData.UsedTable));
					else
						cboTables.Items.Add(tableItemNone);
					cboTables.SelectedIndex = 0;
				}
				else
				{
					cboTables.IsEnabled = true;
					foreach (TableName tableItem in typeData.DataTables)
					{
						int itemIndex = cboTables.Items.Add(((tableItem.Type == TableType.View) ? tableItemView : tableItemTable).Clone(tableItem));
						// After Clear, SelectedIndex is -1, so if no entry matches UsedTable
						// nothing is selected and the grid is emptied below.
						if (tableItem.CompareTo(typeData.UsedTable) == 0)
							cboTables.SelectedIndex = itemIndex;
					}
					if (cboTables.SelectedIndex >= 0 && typeData.CacheTable != null)
					{
						dataGrid.IsEnabled = true;
						dataGrid.ItemsSource = typeData.CacheTable.DefaultView;
						dataGrid.Columns.Clear();
						foreach (DataColumn column in typeData.CacheTable.Columns)
						{
							DataGridTextColumn dc = new DataGridTextColumn();
							dc.Header = column.Caption;
							dc.Binding = new System.Windows.Data.Binding(column.ColumnName);
							dataGrid.Columns.Add(dc);
						}
						// Selects the current row only when it lies in the cache. With
						// CacheStartRow 14 and 5 rows, CurrentRow 14 to 18 qualifies, and
						// CurrentRow 16 selects grid item 2.
						if (typeData.CurrentRow >= typeData.CacheStartRow
							&& (typeData.CacheTable.Rows.Count > 0)
							&& typeData.CurrentRow < typeData.CacheStartRow + typeData.CacheTable.Rows.Count)
						{
							dataGrid.SelectedItem = dataGrid.Items[typeData.CurrentRow - typeData.CacheStartRow];
						}
						return true;
					}
				}
				dataGrid.IsEnabled = false;
				dataGrid.ItemsSource = null;
				dataGrid.Columns.Clear();
				return false;
			}
			finally
			{
				internalChange = false;
			}
		}
		/// <summary>
		/// Works only for the four file types; None and ODBC return at once. The dialog opens at
		/// the current file. Choosing the same file, compared without case, changes nothing. A new
		/// file clears that type's cached state, updates the lists without a preview, and schedules
		/// a fetch.
		/// </summary>
		private void btnSelectFile_Click(object sender, RoutedEventArgs e)
		{
			string dialogTitle;
			string dialogFilter;
			string oldFile = String.Empty;
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();

			switch (dataType)
			{
				default:
					return;
				case ExternalDataType.Excel:
					dialogTitle = MELVEBEX.Properties.Resources.SelectExcelTitle;
					dialogFilter = MELVEBEX.Properties.Resources.ExcelFileFilter;
					break;
				case ExternalDataType.Access:
					dialogTitle = MELVEBEX.Properties.Resources.SelectAccessTitle;
					dialogFilter = MELVEBEX.Properties.Resources.AccessFileFilter;
					break;
				case ExternalDataType.Text:
					dialogTitle = MELVEBEX.Properties.Resources.SelectTextTitle;
					dialogFilter = MELVEBEX.Properties.Resources.TextFileFilter;
					break;
				case ExternalDataType.Xml:
					dialogTitle = MELVEBEX.Properties.Resources.SelectXmlTitle;
					dialogFilter = MELVEBEX.Properties.Resources.XmlFileFilter;
					break;
			}
			SuperFileName theDataFile = GetDataFile(dataType);
			if (theDataFile != null)
				oldFile = theDataFile.GetActualName(baseFileName);

			OpenFileDialog dialog = new OpenFileDialog();
			dialog.CheckFileExists = true;
			dialog.Title = dialogTitle;
			dialog.Filter = dialogFilter;
			string dialogFolder = FileName.GetFilePath(oldFile);
			if (Directory.Exists(dialogFolder))
				dialog.InitialDirectory = dialogFolder;
			dialog.FileName = oldFile ?? String.Empty;

			if (dialog.ShowDialog(this) == true
				&& !oldFile.Equals(dialog.FileName, StringComparison.OrdinalIgnoreCase))
			{
				m_type2TypeData[dataType].FileName = new SuperFileName(baseFileName, dialog.FileName);
				RefreshFileNameControls();
				txtFileName.FocusToEnd();
				FillTableList(m_type2TypeData[dataType]);
				contentChanged = true;
				StartPreviewTimer(10);
			}
		}
		private SuperFileName GetDataFile(ExternalDataType dataType)
		{
			return m_type2TypeData[dataType].FileName;
		}
		/// <summary>
		/// Uses the type currently selected in the type combo box.
		/// </summary>
		private SuperFileName GetDataFile()
		{
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			return GetDataFile(dataType);
		}
		/// <summary>
		/// Shows the current file and, for Text, loads the separator options from schema.ini in the
		/// file's folder, in a section named after the file. ColNameHeader defaults to true. An
		/// empty Format picks the first separator item. A Format no item matches selects the last,
		/// custom item, which takes the single character between parentheses. "Delimited(;)" gives
		/// start 9, end 11 = start+2, so ";". "X(ab)" gives an empty box.
		/// </summary>
		private void RefreshFileNameControls()
		{
			try
			{
				internalChange = true;
				ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
				SuperFileName theDataFile = GetDataFile(dataType);
				string dataFile = (theDataFile == null ? String.Empty : theDataFile.GetActualName(baseFileName));
				if (theDataFile != null)
				{
					btnPreviewFile.IsEnabled = !String.IsNullOrEmpty(theDataFile.GetActualName(baseFileName));
					txtFileName.Text = theDataFile.GetShownName();
				}
				else
				{
					btnPreviewFile.IsEnabled = false;
					txtFileName.Text = String.Empty;
				}
				imgPreviewFile.IsEnabled = btnPreviewFile.IsEnabled;

				if (dataType != ExternalDataType.Text)
					return;
				if (String.IsNullOrEmpty(dataFile))
				{
					gridText.IsEnabled = false;
					txtSeperator.IsEnabled = false;
					return;
				}

				gridText.IsEnabled = true;
				string filePath = FileName.GetFilePath(dataFile);
				string fileName = Path.GetFileName(dataFile);
				IniFile theIniFile = new IniFile(filePath + "schema.ini");
				chkFieldName.IsChecked = theIniFile.GetValue(fileName, "ColNameHeader", true);

				string seperator = theIniFile.GetValueS(fileName, "Format");
				if (String.IsNullOrEmpty(seperator))
				{
					cboSeperator.SelectedIndex = 0;
				}
				else
				{
					cboSeperator.SelectedIndex = -1; // Prevent to disturb Control.SelectString
					cboSeperator.SelectString(seperator);
				}
				if (cboSeperator.SelectedIndex < 0)
				{
					cboSeperator.SelectedIndex = cboSeperator.Items.Count - 1;
					txtSeperator.IsEnabled = true;
					int startIndex = seperator.IndexOf('(');
					int endIndex = 0;
					if (startIndex >= 0)
						endIndex = seperator.IndexOf(')', startIndex + 1);
					if (endIndex == startIndex + 2)
						txtSeperator.Text = seperator.Substring(startIndex + 1, 1);
					else
						txtSeperator.Text = String.Empty;
					txtSeperator.FocusSelectAll();
				}
				else
				{
					txtSeperator.IsEnabled = false;
					// Fixed items carry their displayed separator in DataContext; the text box
					// only shows it.
					txtSeperator.Text = (cboSeperator.SelectedItem as ComboBoxItem).DataContext as String;
				}
			}
			finally
			{
				internalChange = false;
			}
		}
		/// <summary>
		/// Opens the data file with its associated program. A missing file gets its own warning;
		/// every other failure gets the general one.
		/// </summary>
		private void btnPreviewFile_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(GetDataFile().GetActualName(baseFileName));
			}
			catch (FileNotFoundException)
			{
				Beldator.Helpers.MyMessageBox.Show(
					this,
					MELVEBEX.Properties.Resources.OpenFileNotFound,
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
			}
			catch (Exception)
			{
				Beldator.Helpers.MyMessageBox.Show(
					this,
					MELVEBEX.Properties.Resources.OpenFileFailed,
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
			}
		}
		/// <summary>
		/// Splits on ';' and returns the value of the first part whose key before '=' matches
		/// without case, trimmed, with one pair of enclosing double quotes removed. Example:
		/// "DSN=Sales; DBQ=\"a.mdb\"" with key "dbq" returns a.mdb. Parts without a key before '='
		/// are skipped; an absent key returns an empty string.
		/// </summary>
		private static string GetConnectionStringPart(string connectionString, string key)
		{
			if (String.IsNullOrEmpty(connectionString))
				return String.Empty;
			string[] connectionStringParts = connectionString.Split(';');
			if (connectionStringParts == null || connectionStringParts.Count() <= 0)
				return String.Empty;
			foreach (string connectionStringPart in connectionStringParts)
			{
				string connectionSubString = connectionStringPart.Trim();
				if (String.IsNullOrEmpty(connectionSubString))
					continue;
				int indexOfEqual = connectionSubString.IndexOf('=');
				if (indexOfEqual > 0 && connectionSubString.Substring(0, indexOfEqual).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
				{
					connectionSubString = connectionSubString.Substring(indexOfEqual + 1).Trim();
					if (connectionSubString.Length >= 2 && connectionSubString[0] == '"' && connectionSubString[connectionSubString.Length - 1] == '"')
						connectionSubString = connectionSubString.Substring(1, connectionSubString.Length - 2);
					return connectionSubString;
				}
			}
			return String.Empty;
		}
		/// <summary>
		/// For ODBC, the file name's AbsoluteName holds the connection string. DSN is always parsed
		/// from it. FIL and DBQ come from the source description once a fetch has filled its
		/// Database, and are parsed from the string until then.
		/// </summary>
		private void RefreshODBCControls()
		{
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType != ExternalDataType.ODBC)
				return;
			SuperFileName theDataFile = GetDataFile(dataType);
			if (theDataFile != null)
			{
				DataTypeData typeData = m_type2TypeData[dataType];
				string connString = theDataFile.AbsoluteName;
				txtDSN.Text = GetConnectionStringPart(connString, "DSN");
				if (typeData.SourceTypeDesc != null && !String.IsNullOrEmpty(typeData.SourceTypeDesc.Database))
				{
					txtFIL.Text = typeData.SourceTypeDesc.DataSource;
					txtDBQ.Text = typeData.SourceTypeDesc.Database;
				}
				else
				{
					txtFIL.Text = GetConnectionStringPart(connString, "FIL");
					txtDBQ.Text = GetConnectionStringPart(connString, "DBQ");
				}
			}
			else
			{
				txtDSN.Text = String.Empty;
				txtFIL.Text = String.Empty;
				txtDBQ.Text = String.Empty;
			}
		}
		/// <summary>
		/// An empty result means nothing was chosen. The chosen string becomes the ODBC type's file
		/// name with no base file, which clears its cached tables.
		/// </summary>
		private void btnODBC_Click(object sender, RoutedEventArgs e)
		{
			string newConnString = ODBCSelector.SelectODBC();
			if (String.IsNullOrEmpty(newConnString))
				return;
			DataTypeData typeData = m_type2TypeData[ExternalDataType.ODBC];
			typeData.FileName = new SuperFileName(newConnString);
			RefreshODBCControls();
			FillTableList(typeData);
			contentChanged = true;
			StartPreviewTimer(10);
		}
		/// <summary>
		/// A null or empty name stops and detaches the watcher. An existing file is watched alone
		/// in its folder; an existing directory is watched for all its files. Any other name stops
		/// watching. A watcher on the same path and filter, compared without case, is kept;
		/// otherwise it is replaced. Only the top level is watched.
		/// </summary>
		protected void StartFileWatcher(string fileName)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				if (fileWatcher != null) // 終止FileWatcher
				{
					fileWatcher.Created -= fileWatcher_Changed;
					fileWatcher.Changed -= fileWatcher_Changed;
					fileWatcher.Deleted -= fileWatcher_Changed;
					fileWatcher.Renamed -= fileWatcher_Renamed;
					fileWatcher.Dispose();
					fileWatcher = null;
				}
			}
			else
			{
				string path = null;
				string filter = null;
				if (File.Exists(fileName))
				{
					path = FileName.GetFilePath(fileName);
					filter = Path.GetFileName(fileName);
				}
				else if (Directory.Exists(fileName))
				{
					path = fileName;
					filter = "*.*";
				}
				if (String.IsNullOrEmpty(path))
				{
					StartFileWatcher(null);
					return;
				}

				if (fileWatcher != null)
				{
					if (fileWatcher.Path.Equals(path, StringComparison.OrdinalIgnoreCase)
						&& fileWatcher.Filter.Equals(filter, StringComparison.OrdinalIgnoreCase))
					{
						return;
					}
					StartFileWatcher(null);
				}

				fileWatcher = new FileSystemWatcher(path, filter);
				fileWatcher.IncludeSubdirectories = false;
				fileWatcher.NotifyFilter = NotifyFilters.FileName
					| NotifyFilters.DirectoryName
					| NotifyFilters.Size
					| NotifyFilters.LastWrite;
				fileWatcher.Created += fileWatcher_Changed;
				fileWatcher.Changed += fileWatcher_Changed;
				fileWatcher.Deleted += fileWatcher_Changed;
				fileWatcher.Renamed += fileWatcher_Renamed;
				fileWatcher.EnableRaisingEvents = true;
			}
		}
		void fileWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			fileWatcher_Changed(sender, null);
		}
		/// <summary>
		/// Watcher events arrive off the UI thread, so the timer is started through the Dispatcher.
		/// Each event restarts the 1000 ms delay, so a burst of writes leads to one refresh a
		/// second after the last.
		/// </summary>
		void fileWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				StartPreviewTimer(1000);
			}));
		}
		/// <summary>
		/// A positive delay marks a preview as wanted and restarts the timer with that interval,
		/// replacing any pending delay. Zero or less cancels and discards the timer and leaves
		/// previewChanged as it is. The interval splits milliseconds into seconds and milliseconds:
		/// 1000 gives 1 s, 10 gives 10 ms.
		/// </summary>
		private void StartPreviewTimer(int milliseconds)
		{
			if (milliseconds > 0)
			{
				previewChanged = true;
				if (previewTimer == null)
				{
					previewTimer = new DispatcherTimer();
					previewTimer.Tick += previewTimer_Tick;
				}
				else
				{
					previewTimer.Stop();
				}
				previewTimer.Interval = new TimeSpan(0, 0, 0, milliseconds / 1000, milliseconds % 1000);
				previewTimer.Start();
			}
			else
			{
				if (previewTimer != null)
				{
					previewTimer.Tick -= previewTimer_Tick;
					previewTimer.Stop();
					previewTimer = null;
				}
			}
		}
		/// <summary>
		/// Returns the first table whose name matches without case, or null.
		/// </summary>
		private static TableName FindTable(System.Collections.ArrayList dataTables, string tableName)
		{
			if (dataTables == null)
				return null;
			foreach (TableName theTable in dataTables)
			{
				if (String.Equals(theTable.Name, tableName, StringComparison.OrdinalIgnoreCase))
					return theTable;
			}
			return null;
		}
		/// <summary>
		/// Stops the timer first so each schedule fetches once. The fetch needs a non-empty actual
		/// file name. It starts one row before CurrentRow and asks for at most PreviewDataRows
		/// rows. startRow and totalRow are passed by ref, and what FetchData leaves in them becomes
		/// CacheStartRow and TotalRows. A null result leaves all state unchanged.
		/// </summary>
		private void previewTimer_Tick(object sender, EventArgs e)
		{
			StartPreviewTimer(0);
			if (!previewChanged)
				return;
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType != ExternalDataType.None)
			{
				DataTypeData typeData = m_type2TypeData[dataType];
				if (typeData.FileName == null)
					return;
				string oldFileName = typeData.FileName.GetActualName(baseFileName);
				if (String.IsNullOrEmpty(oldFileName))
					return;

				if (typeData.SourceTypeDesc == null)
					typeData.SourceTypeDesc = new ODBCSourceTypeDesc();
				if (typeData.DataTables == null)
					typeData.DataTables = new System.Collections.ArrayList();
				if (typeData.UsedTable == null)
					typeData.UsedTable = new TableName();

				// Fetch data
				int startRow = Math.Max(0, typeData.CurrentRow - 1);
				int totalRow = 0;
				int maxRow = DataTypeData.PreviewDataRows;
				System.Collections.ArrayList newTables = new System.Collections.ArrayList();
				// A copy is passed, so a difference from UsedTable afterwards means the fetch
				// altered the table it was given, which counts as a change to apply.
				TableName oldTable = new TableName(typeData.UsedTable);
				DataTable fetchTable = DataManager.FetchData(dataType, oldFileName, oldTable, ref startRow, maxRow, typeData.SourceTypeDesc, newTables, ref totalRow);
				if (fetchTable != null)
				{
					if (typeData.UsedTable.CompareTo(oldTable) != 0)
					{
						contentChanged = true;
					}
					// The table is looked up again by name in the new list; if it is gone,
					// UsedTable becomes null and the preview is dropped.
					typeData.UsedTable = FindTable(newTables, oldTable.Name);
					typeData.DataTables = newTables;

					if (typeData.UsedTable != null && fetchTable.Columns != null)
					{
						typeData.TotalRows = totalRow;
						typeData.CacheStartRow = startRow;
						typeData.CacheTable = fetchTable;
						typeData.AddRowNoColumn();
						typeData.checkParenthesisOfColumns();
						StartFileWatcher(typeData.SourceTypeDesc.Database);
					}
					else
					{
						typeData.TotalRows = 0;
						typeData.CacheStartRow = 0;
						typeData.CacheTable = null;
						StartFileWatcher(null);
					}
					// CurrentRow is clamped into the fetched rows. With CacheStartRow 14 and 3
					// rows, 20 becomes 16 and 10 becomes 14; with no rows it becomes 0.
					if (typeData.CacheTable != null && typeData.CacheTable.Rows.Count > 0)
					{
						if (typeData.CurrentRow < typeData.CacheStartRow)
						{
							typeData.CurrentRow = typeData.CacheStartRow;
						}
						else if (typeData.CurrentRow >= typeData.CacheStartRow + typeData.CacheTable.Rows.Count)
						{
							typeData.CurrentRow = typeData.CacheStartRow + typeData.CacheTable.Rows.Count - 1;
						}
					}
					else
					{
						typeData.CurrentRow = 0;
					}
					if (dataType == ExternalDataType.ODBC)
					{
						RefreshODBCControls();
					}
					FillTableList(typeData);
				}
			}
			previewChanged = false;
			StartPreviewTimer(0);
		}
		/// <summary>
		/// Fetches at once by marking a preview as wanted and running the tick directly, with no
		/// delay.
		/// </summary>
		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			previewChanged = true;
			previewTimer_Tick(this, null);
		}
		/// <summary>
		/// Runs only for user picks, because FillTableList fills the list under internalChange. A
		/// different table clears the cached rows, and a fetch follows after 10 ms.
		/// </summary>
		private void cboTables_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;

			if (cboTables.SelectedItem is ComboBoxItem)
			{
				ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
				if (dataType == ExternalDataType.None)
					return;

				DataTypeData typeData = m_type2TypeData[dataType];
				ComboBoxItem tableItem = cboTables.SelectedItem as ComboBoxItem;
				typeData.UsedTable = tableItem.DataContext as TableName;
				contentChanged = true;
				StartPreviewTimer(10);
			}
		}
		/// <summary>
		/// Writes ColNameHeader as True or False into the file's schema.ini section, then schedules
		/// a new preview.
		/// </summary>
		private void chkFieldName_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;

			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType != ExternalDataType.Text)
				return;
			SuperFileName theDataFile = GetDataFile(dataType);
			if (theDataFile == null)
				return;
			string dataFile = theDataFile.GetActualName(baseFileName);
			if (String.IsNullOrEmpty(dataFile))
				return;

			string filePath = FileName.GetFilePath(dataFile);
			string fileName = Path.GetFileName(dataFile);
			IniFile theIniFile = new IniFile(filePath + "schema.ini");
			theIniFile.SetValue(fileName, "ColNameHeader", chkFieldName.IsChecked.Value ? "True" : "False");
			theIniFile.DeleteKeys(fileName, "Col", 1); // Remove old Col format
			contentChanged = true;
			StartPreviewTimer(10);
		}
		/// <summary>
		/// The last item is the custom mode. The text box's character, or ',' unless it holds
		/// exactly one character, is formatted into that item's Tag. RefreshFileNameControls later
		/// reads it back as the character between parentheses. Fixed items write their Tag as is
		/// and show their separator read-only.
		/// </summary>
		private void cboSeperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;
			if (cboSeperator.SelectedIndex < 0)
				return;

			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType != ExternalDataType.Text)
				return;
			SuperFileName theDataFile = GetDataFile(dataType);
			if (theDataFile == null)
				return;
			string dataFile = theDataFile.GetActualName(baseFileName);
			if (String.IsNullOrEmpty(dataFile))
				return;

			string filePath = FileName.GetFilePath(dataFile);
			string fileName = Path.GetFileName(dataFile);
			IniFile theIniFile = new IniFile(filePath + "schema.ini");
			if (cboSeperator.SelectedIndex == cboSeperator.Items.Count - 1) // User-duty mode
			{
				string seperator = txtSeperator.Text;
				if (String.IsNullOrEmpty(seperator) || seperator.Length != 1)
					seperator = ",";

				seperator = String.Format((cboSeperator.SelectedItem as ComboBoxItem).Tag as String, seperator);
				theIniFile.SetValue(fileName, "Format", seperator);
				txtSeperator.IsEnabled = true;
				txtSeperator.FocusSelectAll();
			}
			else
			{
				theIniFile.SetValue(fileName, "Format", (cboSeperator.SelectedItem as ComboBoxItem).Tag as String);
				txtSeperator.Text = (cboSeperator.SelectedItem as ComboBoxItem).DataContext as String;
				txtSeperator.IsEnabled = false;
			}
			contentChanged = true;
			StartPreviewTimer(10);
		}
		/// <summary>
		/// Acts only in custom mode and keeps just the last character typed, so typing "ab" leaves
		/// "b". That text is reset under internalChange so the nested TextChanged returns early.
		/// The character is then written as the Format like the combo box does.
		/// </summary>
		private void txtSeperator_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;
			string seperator = txtSeperator.Text;
			if (String.IsNullOrEmpty(seperator))
				return;
			if (cboSeperator.SelectedIndex != cboSeperator.Items.Count - 1)
				return;
			if (seperator.Length > 1)
			{
				internalChange = true;
				seperator = seperator.Substring(seperator.Length - 1);
				txtSeperator.Text = seperator;
				txtSeperator.SelectAll();
				internalChange = false;
			}

			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType != ExternalDataType.Text)
				return;
			SuperFileName theDataFile = GetDataFile(dataType);
			if (theDataFile == null)
				return;
			string dataFile = theDataFile.GetActualName(baseFileName);
			if (String.IsNullOrEmpty(dataFile))
				return;

			string filePath = FileName.GetFilePath(dataFile);
			string fileName = Path.GetFileName(dataFile);
			IniFile theIniFile = new IniFile(filePath + "schema.ini");
			seperator = String.Format((cboSeperator.SelectedItem as ComboBoxItem).Tag as String, seperator);
			theIniFile.SetValue(fileName, "Format", seperator);
			txtSeperator.SelectAll();
			contentChanged = true;
			StartPreviewTimer(10);
		}
		/// <summary>
		/// Turns the grid index into an absolute row: CacheStartRow 14 plus index 2 gives
		/// CurrentRow 16. No new fetch is needed.
		/// </summary>
		private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || internalChange)
				return;
			if (dataGrid.SelectedIndex < 0)
				return;
			ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
			if (dataType == ExternalDataType.None)
				return;

			DataTypeData typeData = m_type2TypeData[dataType];
			typeData.CurrentRow = typeData.CacheStartRow + dataGrid.SelectedIndex;
			contentChanged = true;
		}
		/// <summary>
		/// Without changes the dialog ends with false. For None the DataManager's source is
		/// cleared. Otherwise there must be a table list and a named table, and a table without
		/// rows needs a Yes (default No). Any failed check returns with the dialog still open. The
		/// fields handed over come from the preview's columns, without RowNo.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (contentChanged)
			{
				new Beldator.Helpers.OverrideBusyCursor(true);
				ExternalDataType dataType = cboDataType.GetSelectedTag<ExternalDataType>();
				// The data manager takes the new type only with its connection and table, after
				// the checks below pass.
				if (dataType == ExternalDataType.None)
				{
					theDataManager.ExternalDataType = dataType;
					theDataManager.ConnectionString = null;
					theDataManager.DataTableDesc = null;
					theDataManager.ClearCache();
				}
				else
				{
					DataTypeData typeData = m_type2TypeData[dataType];
					if (typeData.DataTables == null || typeData.DataTables.Count <= 0)
					{
						Beldator.Helpers.MyMessageBox.Show(
							this,
							MELVEBEX.Properties.Resources.DatabaseNoTable,
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
						return;
					}
					if (typeData.UsedTable == null || String.IsNullOrEmpty(typeData.UsedTable.Name))
					{
						Beldator.Helpers.MyMessageBox.Show(
							this,
							MELVEBEX.Properties.Resources.DatabaseNeedTable,
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
						return;
					}
					if (typeData.TotalRows <= 0)
					{
						if (Beldator.Helpers.MyMessageBox.Show(
							this,
							MELVEBEX.Properties.Resources.DatabaseTableNoData,
							MessageBoxButton.YesNo,
							MessageBoxImage.Question,
							MessageBoxResult.No) != MessageBoxResult.Yes)
						{
							return;
						}
					}
					TableDesc tableDesc = typeData.GetTableDesc();
					theDataManager.ExternalDataType = dataType;
					theDataManager.ConnectionString = typeData.FileName;
					theDataManager.DataTableDesc = tableDesc;
					theDataManager.CacheData(typeData.CurrentRow);
					theDataManager.CurrentRow = typeData.CurrentRow;
				}
				this.EndDialog(true);
			}
			else
			{
				this.EndDialog(false);
			}
		}
	}
}
