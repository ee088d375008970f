/*
 * Manages the label document on a WPF canvas: the shared command set, selection-dependent context
 * menus, in-place text editing of item data, and creating, opening, saving and reconfiguring label
 * files. New, open and save all go through QuerySaveFile, which can call DoSaveFile. They then
 * clear the undo log, remove the current items, and install a LabelProperty and DataManager
 * through SetLabelProperty and SetDataManager before RefreshLabelProperty. Files are
 * XAML-serialized ArrayLists holding the label property, the data manager and the DesignerItems.
 * The data-type flags of all items are OR-ed into SumInfoChangeType and published to SystemInfo,
 * and OnInfoChanged reapplies data to the items that care about a reported change.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.IO;
using System.Windows.Threading;
using Microsoft.Win32;

using Beldator.Helpers;
using Beldator.Utilities;
using MELVEBEX.Objects;

using Milelix.PixelAlignControl;

namespace MELVEBEX
{
	#region DesignerCanvas Section

	public partial class DesignerCanvas : Canvas, ISpyInfoChange
	{
		#region Command Section

		/// <summary>
		/// Each command is created with the parameterless constructor, so it has no name or input
		/// gestures of its own; the static instance itself is what command bindings and menu items
		/// match on, and it is shared by every canvas.
		/// </summary>
		public static RoutedCommand LabelProperties = new RoutedCommand();
		public static RoutedCommand EditLock = new RoutedCommand();
		public static RoutedCommand ObjectBarcode1D = new RoutedCommand();
		public static RoutedCommand ObjectBarcode2D = new RoutedCommand();
		public static RoutedCommand ObjectSelect = new RoutedCommand();
		public static RoutedCommand ObjectPDF417 = new RoutedCommand();
		public static RoutedCommand ObjectText = new RoutedCommand();
		public static RoutedCommand ObjectTable = new RoutedCommand();
		public static RoutedCommand ObjectImage = new RoutedCommand();
		public static RoutedCommand ObjectLine = new RoutedCommand();
		public static RoutedCommand ObjectRectangle = new RoutedCommand();
		public static RoutedCommand FontList = new RoutedCommand();
		public static RoutedCommand FontSize = new RoutedCommand();
		public static RoutedCommand FontStrikethrough = new RoutedCommand();
		public static RoutedCommand ContentVertTop = new RoutedCommand();
		public static RoutedCommand ContentVertCenter = new RoutedCommand();
		public static RoutedCommand ContentVertBottom = new RoutedCommand();
		public static RoutedCommand ContentVertJustify = new RoutedCommand();
		public static RoutedCommand AlignLeft = new RoutedCommand();
		public static RoutedCommand AlignTop = new RoutedCommand();
		public static RoutedCommand AlignRight = new RoutedCommand();
		public static RoutedCommand AlignBottom = new RoutedCommand();
		public static RoutedCommand AlignSameWidth = new RoutedCommand();
		public static RoutedCommand AlignSameHeight = new RoutedCommand();
		public static RoutedCommand AlignSameAll = new RoutedCommand();
		public static RoutedCommand AlignHorizontalCenter = new RoutedCommand();
		public static RoutedCommand AlignVerticalCenter = new RoutedCommand();
		public static RoutedCommand AlignSameHorizontalGap = new RoutedCommand();
		public static RoutedCommand AlignSameVerticalGap = new RoutedCommand();
		public static RoutedCommand AlignHorizontalSame = new RoutedCommand();
		public static RoutedCommand AlignVerticalSame = new RoutedCommand();
		public static RoutedCommand RotateLeft90 = new RoutedCommand();
		public static RoutedCommand RotateRight90 = new RoutedCommand();
		public static RoutedCommand Rotate180 = new RoutedCommand();
		public static RoutedCommand ViewZoomIn = new RoutedCommand();
		public static RoutedCommand ViewZoomOut = new RoutedCommand();
		public static RoutedCommand ViewRefresh = new RoutedCommand();
		public static RoutedCommand ViewFitWindow = new RoutedCommand();
		public static RoutedCommand DataCompany = new RoutedCommand();
		public static RoutedCommand DataDepartment = new RoutedCommand();
		public static RoutedCommand DataAuthor = new RoutedCommand();
		public static RoutedCommand DataSystemOther = new RoutedCommand();
		public static RoutedCommand DataDocument = new RoutedCommand();
		public static RoutedCommand DataExcel = new RoutedCommand();
		public static RoutedCommand DataAccess = new RoutedCommand();
		public static RoutedCommand DataText = new RoutedCommand();
		public static RoutedCommand DataODBC = new RoutedCommand();

		public static RoutedCommand DataView = new RoutedCommand();
		public static RoutedCommand DataFind = new RoutedCommand();
		public static RoutedCommand DataBegin = new RoutedCommand();
		public static RoutedCommand DataLeft = new RoutedCommand();
		public static RoutedCommand DataRight = new RoutedCommand();
		public static RoutedCommand DataEnd = new RoutedCommand();

		#endregion

		#region ContextMenu Section

		/// <summary>
		/// The element is looked up only while the cache is null, so a failed FindName is retried
		/// on the next access instead of being remembered.
		/// </summary>
		protected FrameworkElement _contextMenuContainer = null;
		protected FrameworkElement ContextMenuContainer
		{
			get
			{
				if (_contextMenuContainer == null)
					_contextMenuContainer = FindName("ContextMenuContainer") as FrameworkElement;
				return _contextMenuContainer;
			}
		}

		/// <summary>
		/// Returns the ContextMenu of the named element inside the container, or null for an empty
		/// name or when no such element exists; the container lookup must succeed for this to work.
		/// </summary>
		public System.Windows.Controls.ContextMenu GetContextMenu(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			FrameworkElement f = ContextMenuContainer.FindName(name) as FrameworkElement;

			if (f == null)
				return null;

			return f.ContextMenu;
		}

		/// <summary>
		/// Depth-first search: each entry is tested by Name before its own Items are searched, so
		/// the first match in menu order wins, including items inside submenus; name must not be
		/// null because Equals is called on it.
		/// </summary>
		public FrameworkElement GetMenuItem(ItemsControl root, string name)
		{
			foreach (object o in root.Items)
			{
				if (o is FrameworkElement && name.Equals((o as FrameworkElement).Name))
					return o as FrameworkElement;
				if (o is ItemsControl)
				{
					FrameworkElement f = GetMenuItem(o as ItemsControl, name);
					if (f != null)
						return f;
				}
			}
			return null;
		}

		public void UpdateContextMenu()
		{
			string menuName = string.Empty;
			// Zero selected gives the label menu, two or more the multi menu, and one gives the
			// single menu only for a DesignerItem; any other single selection keeps the empty
			// name, so the canvas ends up with no context menu.
			switch (SelectedCount)
			{
				case 0:
					menuName = "CMLabel";
					break;
				case 1:
					if (SelectedItems[0] is DesignerItem)
						menuName = "CMSingle";
					break;
				default:
					menuName = "CMMulti";
					break;
			}

			ContextMenu = GetContextMenu(menuName); // this will let System.Windows.Controls.Control.OpenContextMenu() work accuratly

			// For one selected item, menu entries are shown or collapsed according to the
			// interfaces its content implements.
			if (SelectedCount == 1 && SelectedItems[0] is DesignerItem && ContextMenu != null)
			{
				object o = (SelectedItems[0] as DesignerItem).Content;

				MenuItem MIFontProperties = GetMenuItem(this.ContextMenu, "MIFontProperties") as MenuItem;
				if (MIFontProperties != null)
				{
					// Font properties appear when the content supports any of style, size or the
					// second size interface.
					MIFontProperties.Visibility =
						o is IFontStyle || o is IFontSize || o is IFontSize2
						? Visibility.Visible : Visibility.Collapsed;
				}

				MenuItem MIContentAlign = GetMenuItem(this.ContextMenu, "MIContentAlign") as MenuItem;
				if (MIContentAlign != null)
				{
					MIContentAlign.Visibility =
						o is IHorizontalContentAlignment || o is IVerticalContentAlignment
						? Visibility.Visible : Visibility.Collapsed;
				}

				Separator MIFontAlignSeparator = GetMenuItem(this.ContextMenu, "MIFontAlignSeparator") as Separator;
				if (MIFontAlignSeparator != null)
				{
					// The separator shows only if at least one neighbouring entry is visible; for
					// example content implementing only IVerticalContentAlignment collapses the
					// font entry, shows the align entry and therefore shows the separator.
					MIFontAlignSeparator.Visibility =
						(MIFontProperties != null && MIFontProperties.Visibility == Visibility.Visible) ||
						(MIContentAlign != null && MIContentAlign.Visibility == Visibility.Visible)
						? Visibility.Visible : Visibility.Collapsed;
				}
			}

			// Selection changed what the commands can do, so WPF is asked to re-query every
			// CanExecute.
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region Edit Section

		#region InPlace Edit
		/// <summary>
		/// Editing is active exactly while inPlaceItem is non-null; the text box is a temporary
		/// child of this canvas laid over that item.
		/// </summary>
		protected DesignerItem inPlaceItem = null;
		protected MyTextBox inPlaceTextBox = null;
		/// <summary>
		/// The setter can only end an edit: false while editing commits the text, and true is
		/// ignored.
		/// </summary>
		public bool InPlaceEdit
		{
			get { return (inPlaceItem != null); }
			set
			{
				if (InPlaceEdit && !value)
					StopInPlaceEdit(true);
			}
		}

		/// <summary>
		/// Returns false for a null item, an item without data, or data that is neither Const nor
		/// Sequence. Editing the same item again only refocuses the box; editing another item first
		/// commits the current edit.
		/// </summary>
		public bool StartInPlaceEdit(DesignerItem item)
		{
			if (item == null)
				return false;
			DataProperty dp = GetItemData(item);
			if (dp == null)
				return false;

			DataType dataType = dp.DataType;
			if (dataType != DataType.Const && dataType != DataType.Sequence)
				return false;

			if (InPlaceEdit)
			{
				if (inPlaceItem == item)
				{
					inPlaceTextBox.Focus();
					return true;
				}
				StopInPlaceEdit(true);
				// The new edit starts only if the commit left no edit active.
				if (InPlaceEdit)
					return false;
			}

			// The box copies position, size, font and alignment from the item, batched between
			// BeginInit and EndInit.
			this.inPlaceTextBox = new MyTextBox();
			this.inPlaceTextBox.BeginInit();
			SetLeft(this.inPlaceTextBox, GetLeft(item));
			SetTop(this.inPlaceTextBox, GetTop(item));
			this.inPlaceTextBox.Width = item.Width;
			this.inPlaceTextBox.Height = item.Height;
			if (item.Content is IFontFamily)
				this.inPlaceTextBox.FontFamily = (item.Content as Control).FontFamily;
			if (item.Content is IFontSize)
				this.inPlaceTextBox.FontSize = (item.Content as Control).FontSize;
			else if (item.Content is IFontSize2)
				this.inPlaceTextBox.FontSize = 9;
			if (item.Content is IFontStyle)
			{
				FontStyleHelper helper = new FontStyleHelper(this.inPlaceTextBox);
				helper.FontBold = (item.Content as IFontStyle).FontBold;
				helper.FontItalic = (item.Content as IFontStyle).FontItalic;
				helper.Underline = (item.Content as IFontStyle).Underline;
				helper.Strikethrough = (item.Content as IFontStyle).Strikethrough;
			}
			if (item.Content is IHorizontalContentAlignment)
			{
				// Stretch maps to Justify; Left, Center and Right map one to one.
				switch ((item.Content as Control).HorizontalContentAlignment)
				{
					case HorizontalAlignment.Left: this.inPlaceTextBox.TextAlignment = TextAlignment.Left; break;
					case HorizontalAlignment.Center: this.inPlaceTextBox.TextAlignment = TextAlignment.Center; break;
					case HorizontalAlignment.Right: this.inPlaceTextBox.TextAlignment = TextAlignment.Right; break;
					case HorizontalAlignment.Stretch: this.inPlaceTextBox.TextAlignment = TextAlignment.Justify; break;
				}
			}
			// Enter inserts a line break instead of ending the edit, and zero padding and margin
			// keep the text aligned with the item underneath.
			this.inPlaceTextBox.AcceptsReturn = true;
			this.inPlaceTextBox.Padding = new Thickness(0);
			this.inPlaceTextBox.Margin = new Thickness(0);
			// The box starts from ShownValue, while the commit compares the text with DataValue.
			this.inPlaceTextBox.Text = dp.ShownValue;
			this.inPlaceTextBox.EndInit();

			// Losing keyboard focus commits the edit, and text changes grow the box.
			this.inPlaceTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(inPlaceTextBox_LostKeyboardFocus);
			this.inPlaceTextBox.TextChanged += new TextChangedEventHandler(inPlaceTextBox_TextChanged);
			this.Children.Add(this.inPlaceTextBox);
			TextBoxExtension.FocusSelectAll(this.inPlaceTextBox);

			// inPlaceItem is assigned only after the box is added and focused, so InPlaceEdit
			// turns true at this point; the item's resize border is hidden while editing.
			this.inPlaceItem = item;
			item.ShowResizeBorder(false);
			// Running the handler once by hand sizes the box for its initial text; its event
			// argument is not used.
			inPlaceTextBox_TextChanged(this, null);

			return true;
		}

		private void inPlaceTextBox_LostKeyboardFocus(
			object sender,
			System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			StopInPlaceEdit(true);
		}

		private void inPlaceTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (inPlaceItem == null || inPlaceTextBox == null)
				return;
			// The measurement is queued on the dispatcher rather than run inline. The box never
			// gets smaller than the item: an item of 100×20 whose text needs 140×18 gives a box of
			// 140×20. The 0.0001 tolerance avoids reassigning a size that is already the same.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				Size size = this.inPlaceTextBox.FullSize();
				if (size.Width < this.inPlaceItem.Width)
					size.Width = this.inPlaceItem.Width;
				if (size.Height < this.inPlaceItem.Height)
					size.Height = this.inPlaceItem.Height;
				if (Math.Abs(size.Width - this.inPlaceTextBox.Width) > 0.0001)
					this.inPlaceTextBox.Width = size.Width;
				if (Math.Abs(size.Height - this.inPlaceTextBox.Height) > 0.0001)
					this.inPlaceTextBox.Height = size.Height;
			}));
		}

		/// <summary>
		/// inPlaceItem is cleared before the commit, so InPlaceEdit is already false and a
		/// LostKeyboardFocus arriving during the rest of this method returns early instead of
		/// committing twice.
		/// </summary>
		public void StopInPlaceEdit(bool commitChange)
		{
			if (!InPlaceEdit)
				return;

			DesignerItem inPlaceItem = this.inPlaceItem;
			inPlaceItem.ShowResizeBorder(true);
			this.inPlaceItem = null;

			if (commitChange)
			{
				string text = this.inPlaceTextBox.Text;
				DataProperty dp = GetItemData(inPlaceItem);
				// Only changed text is written. The DataProperty is cloned and the clone is
				// assigned back to the content, so the previous object is not modified, and then
				// the data is reapplied to the item.
				if (dp.DataValue != text)
				{
					dp = DependencyObjectExtension.Clone(dp) as DataProperty;
					dp.DataValue = text;
					(inPlaceItem.Content as IItemData).ItemData = dp;
					ApplyItemData(inPlaceItem, true);
					UpdateInfoTypes(); // TextBox改字可能會影響"序號"
				}
			}

			// Delegates compare equal by target and method, so these new instances remove the
			// handlers added in StartInPlaceEdit.
			this.inPlaceTextBox.LostKeyboardFocus -= new System.Windows.Input.KeyboardFocusChangedEventHandler(inPlaceTextBox_LostKeyboardFocus);
			this.inPlaceTextBox.TextChanged -= new TextChangedEventHandler(inPlaceTextBox_TextChanged);
			this.Children.Remove(this.inPlaceTextBox);
			this.inPlaceTextBox = null;
		}
		#endregion

		#region Rubber Band Select
		private Point? startPoint = null;
		private Point? endPoint = null;
		private Rectangle rubberband = null;
		#endregion

		#region Drag Section
		private object dragContent = null;
		#endregion

		/// <summary>
		/// These forward to static members of DataManager, so the current file name and data
		/// manager are shared by all canvases, not held per instance.
		/// </summary>
		protected static string theLabelFile { get { return DataManager.theLabelFile; } set { DataManager.theLabelFile = value; } }
		protected static DataManager theDataManager { get { return DataManager.theDataManager; } set { DataManager.theDataManager = value; } }

		protected static DataProperty _defaultData = null;

		protected LabelProperty labelProperty = null;
		protected TempFile labelDefinedImageFile = null;
		protected PixelAlignScaler labelScaler = null;

		/// <summary>
		/// With force the save prompt and property dialog are skipped and a default LabelProperty
		/// is used; otherwise false is returned if the user cancels either one.
		/// </summary>
		public bool OnNewFile(bool force)
		{
			LabelProperty prop = new LabelProperty();
			if (!force)
			{
				if (!QuerySaveFile())
					return false;
				if (!new LabelPropertyDialog(prop, null).ShowDialog(this))
					return false;
			}

			if (InPlaceEdit)
				InPlaceEdit = false;
			CurrentObject = ObjectType.Select;

			using (new OverrideBusyCursor())
			{
				// The undo history is cleared and logging turned off before the old items are
				// deleted; this method does not turn logging back on.
				ClearLogUndoInfo();
				EnableLogUndoInfo(false);
				DeleteAll();

				this.labelScaler = null;
				SetFileName(string.Empty);
				SetLabelProperty(prop);
				SetDataManager(new DataManager());
				RefreshLabelProperty(true);

				return true;
			}
		}

		/// <summary>
		/// The file dialog starts in the folder of the current label file, and the open overload
		/// runs with querySave false because the prompt has already been answered.
		/// </summary>
		public bool OnOpenFile()
		{
			if (!QuerySaveFile())
				return false;

			Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
			openFile.CheckFileExists = true;
			openFile.Title = Properties.Resources.OpenLabelTitle;
			openFile.Filter = Properties.Resources.MelvebexFileFilter;
			openFile.InitialDirectory = FileName.GetFilePath(theLabelFile);
			return (openFile.ShowDialog(this) && OnOpenFile(openFile.FileName));
		}

		public bool OnOpenFile(string fileName) { return OnOpenFile(fileName, false); }
		/// <summary>
		/// querySave false skips the save prompt, as in the file-dialog path.
		/// </summary>
		public bool OnOpenFile(string fileName, bool querySave)
		{
			if (querySave && !QuerySaveFile())
				return false;

			if (InPlaceEdit)
				InPlaceEdit = false;
			CurrentObject = ObjectType.Select;

			using (OverrideBusyCursor busyCursor = new OverrideBusyCursor())
			{
				// A missing file returns false without any message.
				if (!File.Exists(fileName))
					return false;

				ArrayList deserialArray = null;
				LabelProperty prop = null;
				DataManager dataManager = null;
				try
				{
					// The types are checked before any object is created.
					using (XmlReader reader = XmlReader.Create(fileName))
						CheckXamlTypes(reader);
					using (XmlReader reader = XmlReader.Create(fileName))
					{
						deserialArray = XamlReader.Load(reader) as ArrayList;
						// The root must be a non-empty ArrayList with at most one LabelProperty
						// and one DataManager; a violation throws InvalidDataException, which the
						// general handler reports as an unknown load error. A missing property or
						// manager is replaced by a new default further down.
						if (deserialArray == null || deserialArray.Count <= 0)
							throw new InvalidDataException();
						foreach (object o in deserialArray)
						{
							if (o is LabelProperty)
							{
								if (prop != null)
									throw new InvalidDataException();
								prop = o as LabelProperty;
							}
							else if (o is DataManager)
							{
								if (dataManager != null)
									throw new InvalidDataException();
								dataManager = o as DataManager;
							}
						}
					}
				}
				catch (XamlParseException e)
				{
					// The busy cursor is disposed before the message box so the error dialog
					// appears with the normal cursor.
					busyCursor.Dispose();
					MyMessageBox.Show(this, string.Format(Properties.Resources.LoadFileParseError, e.LineNumber, e.LinePosition), MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
				catch (Exception)
				{
					busyCursor.Dispose();
					MyMessageBox.Show(this, Properties.Resources.LoadFileUnknownError, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}

				// The current document is discarded only after parsing succeeded, so a failed load
				// leaves the open label as it was.
				ClearLogUndoInfo();
				EnableLogUndoInfo(false);
				DeleteAll();

				labelScaler = null;
				// Only DesignerItems whose content is IItemContent and also a Control are added,
				// deselected; other entries are ignored here. BeginInit keeps each control
				// uninitialized until the label property and data manager are installed.
				foreach (object o in deserialArray)
				{
					if (o is DesignerItem && (o as DesignerItem).Content is IItemContent)
					{
						DesignerItem item = o as DesignerItem;
						Control control = item.Content as Control;
						if (control != null)
						{
							control.BeginInit();
							item.IsSelected = false;
							this.Children.Add(item);
							item_Created(item);
						}
					}
				}

				SetFileName(fileName);
				SetLabelProperty(!object.ReferenceEquals(prop, null) ? prop : new LabelProperty());
				SetDataManager(!object.ReferenceEquals(dataManager, null) ? dataManager : new DataManager());
				RefreshLabelProperty(true);
				// Each control's EndInit is paired with the BeginInit above, and then the item's
				// data is applied before the flags are summed.
				LoopAllItems(content => content is Control, (item, param) =>
				{
					(item.Content as Control).EndInit();
					ApplyItemData(item, true);
				});
				UpdateInfoTypes();

				return true;
			}
		}

		/// <summary>
		/// Any edit is ended first. Returns true when nothing changed or the user answers No; Yes
		/// returns the save result, so a cancelled or failed save also stops the calling action.
		/// </summary>
		public bool QuerySaveFile()
		{
			if (InPlaceEdit)
				InPlaceEdit = false;
			if (!ContentIsChanged)
				return true;
			switch (MyMessageBox.Show(
				this,
				Properties.Resources.QuerySaveFile,
				MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
			{
				case MessageBoxResult.Yes:
					return DoSaveFile(theLabelFile);
				case MessageBoxResult.No:
					return true;
				default:
				case MessageBoxResult.Cancel:
					return false;
			}
		}

		/// <summary>
		/// An empty fileName opens a Save As dialog. The method returns false on cancel, on a write
		/// error or on any exception, and always re-queries commands when it finishes.
		/// </summary>
		public bool DoSaveFile(string fileName)
		{
			try
			{
				if (InPlaceEdit)
					InPlaceEdit = false;
				StopLogUndoInfo();

				// 沒檔名就要開啟檔名對話框
				if (string.IsNullOrEmpty(fileName))
				{
					Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog();
					saveFile.AddExtension = true;
					saveFile.DefaultExt = App.EditFileExtension;
					saveFile.Title = Properties.Resources.SaveAsTitle;
					saveFile.Filter = Properties.Resources.MelvebexFileFilter;
					// 如果原本未指定檔名, 預設檔名就用指定的圖檔檔名
					string defaultBgImage = labelProperty.BackgroundFile.GetActualName(theLabelFile);
					// For example, with no label file yet and a background image "tag.png", the
					// dialog opens in the image's folder with the name "tag".
					if (string.IsNullOrEmpty(theLabelFile) && !string.IsNullOrEmpty(defaultBgImage))
					{
						saveFile.InitialDirectory = FileName.GetFilePath(defaultBgImage);
						saveFile.FileName = System.IO.Path.GetFileNameWithoutExtension(defaultBgImage);
					}
					else
					{
						saveFile.InitialDirectory = FileName.GetFilePath(theLabelFile);
						saveFile.FileName = theLabelFile;
					}
					if (saveFile.ShowDialog(this) == false)
						return false;
					fileName = saveFile.FileName;
				}

				using (OverrideBusyCursor busyCursor = new OverrideBusyCursor())
				{
					// 安排要存的資料
					EnableLogUndoInfo(false);
					ArrayList list = GetAllItems();
					// The background file, the data manager's data file and every image file name
					// are rebuilt by pairing the new file name with the actual name resolved
					// against the previous label file; this has to happen before SetFileName
					// changes theLabelFile.
					labelProperty.BackgroundFile = new SuperFileName(fileName, labelProperty.BackgroundFile.GetActualName(theLabelFile));
					theDataManager.UpdateActualDataFile(theLabelFile, fileName);
					LoopAllItems(content => content is ObjectImage && (content as ObjectImage).FileName != null, (item, param) =>
					{
						ObjectImage image = item.Content as ObjectImage;
						image.FileName = new SuperFileName(fileName, image.FileName.GetActualName(theLabelFile));
					});
					// The label property and data manager go in front of the items; loading finds
					// them by type, not by position.
					list.Insert(0, labelProperty);
					list.Insert(1, theDataManager);

					try
					{
						XmlWriterSettings settings = new XmlWriterSettings();
						// The XAML is written indented, with each attribute on its own line.
						settings.Indent = true;
						settings.NewLineOnAttributes = true;
						using (XmlWriter writer = XmlWriter.Create(fileName, settings))
						{
							XamlWriter.Save(list, writer);
						}
					}
					catch (Exception)
					{
						busyCursor.Dispose();
						MyMessageBox.Show(this, Properties.Resources.SaveFileUnknownError, MessageBoxButton.OK, MessageBoxImage.Error);
						return false;
					}
					// The file name and the changed flag are updated only after a successful
					// write.
					SetFileName(fileName);
					ContentIsChanged = false;

					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public bool DoSaveAsFile() { return DoSaveFile(string.Empty); }

		/// <summary>
		/// The dialog receives the live labelProperty together with the defined image name or null.
		/// Cancelling returns false; otherwise the cached print job setting is dropped.
		/// </summary>
		public bool OnLabelProperty()
		{
			string oldPrinter = labelProperty.PrinterName;
			double oldWidth = labelProperty.LabelWidth;
			double oldHeight = labelProperty.LabelHeight;
			if (!new LabelPropertyDialog(labelProperty, object.ReferenceEquals(labelDefinedImageFile, null) ? null : labelDefinedImageFile.Name).ShowDialog(this))
				return false;
			lastPrintJobSetting = null;
			using (new OverrideBusyCursor())
			{
				// A full refresh runs only when the width, the height or the printer changed;
				// other edits use the lighter refresh.
				if (MyLengthHelper.Equals(oldWidth, labelProperty.LabelWidth) &&
					MyLengthHelper.Equals(oldHeight, labelProperty.LabelHeight) &&
					string.Equals(oldPrinter, labelProperty.PrinterName))
				{
					RefreshLabelProperty(false);
				}
				else
				{
					RefreshLabelProperty(true);
				}
				return true;
			}
		}

		protected void SetFileName(string fileName)
		{
			theLabelFile = fileName;
			Window w = Window.GetWindow(this);
			if (w != null)
			{
				string shownName = FileName.GetShortShownName(fileName);
				if (string.IsNullOrEmpty(shownName))
					shownName = Properties.Resources.Untitled;
				// The arguments are swapped in the format, so the title reads application name,
				// then " - ", then the short file name or Untitled.
				w.Title = string.Format("{1} - {0}", shownName, Properties.Resources.ApplicationTitle);
			}
		}

		/// <summary>
		/// The PropertyChanged subscription moves from the old object to the new one, so only the
		/// current label property reports changes; null is accepted on either side.
		/// </summary>
		protected void SetLabelProperty(LabelProperty prop)
		{
			if (labelProperty != null)
				labelProperty.PropertyChanged -= new PropertyChangedHandler(item_PropertyChanged);
			if (prop != null)
				prop.PropertyChanged += new PropertyChangedHandler(item_PropertyChanged);
			labelProperty = prop;
			lastPrintJobSetting = null;
		}

		/// <summary>
		/// As with the label property, only the current manager stays subscribed. A non-null
		/// manager also sets ExternalDataType and has its data cached.
		/// </summary>
		protected void SetDataManager(DataManager manager)
		{
			if (theDataManager != null)
				theDataManager.PropertyChanged -= new PropertyChangedHandler(item_PropertyChanged);
			if (manager != null)
			{
				manager.PropertyChanged += new PropertyChangedHandler(item_PropertyChanged);
				ExternalDataType = manager.ExternalDataType;
			}
			theDataManager = manager;
			theDataManager?.CacheData();
		}

		#endregion

		#region Update Filenames Section
		protected System.Windows.Controls.Image _backgroundImage = null;
		protected System.Windows.Shapes.Rectangle _backgroundRect = null;
		#endregion


		/// <summary>
		/// 物件資料異動, 同步化
		/// </summary>
		protected void UpdateInfoTypes()
		{
			// Rebuilt from scratch on every call: reset, then the OR of each item's InfoType. One
			// item with SequenceData and one with None gives SequenceData, so HasSequenceData
			// becomes true.
			SumInfoChangeType = InfoChangeType.None;
			LoopAllItems(content => content is IItemData, (item, param) =>
			{
				SumInfoChangeType |= GetItemData(item).InfoType;
			});
			SystemInfo.SetSpyInfoChangeType(this, SumInfoChangeType);
		}

		/// <summary>
		/// 每個 DesignerItem 都會 Spy 系統物件異動的資訊, 檢查有沒有自己感興趣的項目.
		/// 一個 Collection 只存在一份, 確保該物件在異動的時候只會取一次資訊.
		/// </summary>
		protected InfoChangeType SumInfoChangeType = InfoChangeType.None;
		/// <summary>
		/// True when any item contributed the sequence flag at the last UpdateInfoTypes.
		/// </summary>
		public bool HasSequenceData { get { return (SumInfoChangeType & InfoChangeType.SequenceData) != 0; } }

		void ISpyInfoChange.OnInfoChanged(InfoChangeType type)
		{
			// Only items whose data declares the reported change type are reapplied, and then the
			// summed flags are recalculated.
			LoopAllItems(content => content is IItemData, (item, param) =>
			{
				if (GetItemData(item).HasInfoType(type))
					ApplyItemData(item, true);
			});
			UpdateInfoTypes();
		}

		#region Log Undo Section

		/// <summary>
		/// Cleared whenever the label property is replaced or edited through the dialog.
		/// </summary>
		protected PrintJobSetting lastPrintJobSetting = null;

		protected ArrayList logUndoCurrChanges = null;
		protected const int logUndoChainCapacity = int.MaxValue;  // 無限次 unDo
		/// <summary>
		/// Both indices start at -1, before the first logged change.
		/// </summary>
		protected int logUndoCurrSavedIndex = -1;
		protected int logUndoCurrEditIndex = -1;
		/// <summary>
		/// Holds drag information for each item that is being dragged.
		/// </summary>
		protected Dictionary<DesignerItem, ItemDraggingChangedInfo> logUndoDraggingItems =
			new Dictionary<DesignerItem, ItemDraggingChangedInfo>();
		#endregion
	}

	#endregion
}
