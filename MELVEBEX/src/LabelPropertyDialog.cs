/*
 * Edits a LabelProperty in place. Window_Loaded copies its values into the controls while
 * internalChange is true, so those changes are not counted as edits. After that, every user edit
 * sets contentChanged and restarts previewTimer, which redraws the label outline and background
 * image once the edits pause. Choosing a paper from the library loads that paper's file and fills
 * in size, direction, darkness, speed, gap and an optional image, which is held in a temp file
 * until the type changes or the window closes. OK validates the dimensions and writes the controls
 * back only when something changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Milelix.PaperLibrary;

using Beldator.Helpers;
using Beldator.Utilities;

namespace MELVEBEX
{
	/// <summary>
	/// Dialog returns true if user clicks okay (DialogResult = true)
	/// </summary>
	public partial class LabelPropertyDialog : Window
	{
		/// <summary>
		/// The object being edited; it is written only in btnOK_Click, and only when contentChanged
		/// is true.
		/// </summary>
		protected LabelProperty labelProperty;
		/// <summary>
		/// Pixels per inch assumed for a background image when deriving the label size from it. For
		/// example, 1200 pixels is 4 inches, which is multiplied by mmPerInch, offset by 0.1 and
		/// rounded.
		/// </summary>
		private const double ImageFileDpiX = 300;
		private const double ImageFileDpiY = 300;
		/// <summary>
		/// Set when the saved printer name is not in the printer list and had to be added to it.
		/// </summary>
		protected bool lastPrinterIsInvalid;
		/// <summary>
		/// Fallback background when neither an explicit image nor a paper image is set; cleared as
		/// soon as the label type changes.
		/// </summary>
		protected string preUsedDefinedImageFile;
		/// <summary>
		/// Image extracted from the selected paper's file; disposed on every type change and when
		/// the window closes.
		/// </summary>
		protected TempFile labelDefinedImageFile;
		/// <summary>
		/// Decides whether OK writes the values back and ends the dialog with true, or ends it with
		/// false.
		/// </summary>
		protected bool contentChanged;
		/// <summary>
		/// 0 means no preview is pending, 1 means a redraw is pending, and 2 means a redraw is
		/// pending and a new background image was picked, so the label size is taken from that
		/// image.
		/// </summary>
		protected byte previewChanged;
		/// <summary>
		/// These three are the items declared in the combo box; they serve as templates that are
		/// cloned for group, paper and user-defined entries.
		/// </summary>
		protected ComboBoxItem labelItemGroup;
		protected ComboBoxItem labelItemPaper;
		protected ComboBoxItem labelUserDefined;
		/// <summary>
		/// One-shot debounce timer: it is created on demand and discarded at the start of every
		/// tick.
		/// </summary>
		protected System.Windows.Threading.DispatcherTimer previewTimer;
		protected const double HorizontalMargin = 10.0;
		protected const double VerticalMargin = 10.0;

		/// <summary>
		/// Base path against which the background file name is resolved and shortened.
		/// </summary>
		protected static string baseFileName
		{
			get { return DataManager.theLabelFile; }
		}

		/// <summary>
		/// Dialog starts from here
		/// </summary>
		public LabelPropertyDialog(LabelProperty labelProperty, string preUsedDefinedImageFile)
		{
			this.labelProperty = labelProperty;
			this.preUsedDefinedImageFile = preUsedDefinedImageFile;

			InitializeComponent();
		}

		/// <summary>
		/// Starts true so that change events raised during loading are ignored; Window_Loaded sets
		/// it false at its end.
		/// </summary>
		protected bool internalChange = true;
		protected string backgroundImageFile = string.Empty;

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			#region cboPrinters

			// A saved printer that is not installed is appended to the list and selected, so its
			// name survives a save.
			if (!string.IsNullOrEmpty(labelProperty.PrinterName))
			{
				cboPrinters.SelectedPrinter = labelProperty.PrinterName;
				if (cboPrinters.SelectedIndex < 0)
				{
					cboPrinters.SelectedIndex = cboPrinters.Items.Add(labelProperty.PrinterName);
					lastPrinterIsInvalid = true;
				}
			}

			#endregion

			#region cboLabelType

			labelItemGroup = cboLabelType.Items[0] as ComboBoxItem;
			labelItemPaper = cboLabelType.Items[1] as ComboBoxItem;
			labelUserDefined = cboLabelType.Items[2] as ComboBoxItem;
			// With a saved type, the list temporarily holds a single user-defined entry showing
			// the saved name until the deferred rebuild below replaces it.
			if (!string.IsNullOrEmpty(labelProperty.LabelType))
			{
				cboLabelType.Items.Clear();
				string value = Group.GetPathName(labelProperty.LabelType);
				cboLabelType.Items.Add(labelUserDefined.Clone(value));
				cboLabelType.SelectedIndex = 0;
			}

			// This runs after Window_Loaded returns, when internalChange is already false, so the
			// rebuild is guarded: its selection changes must not load the paper's defaults over
			// the label's saved settings.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				internalChange = true;
				BuildLabelList(labelProperty.LabelType);
				internalChange = false;
			}), System.Windows.Threading.DispatcherPriority.Input);

			#endregion

			#region txtLabelWidth, txtLabelHeight

			txtLabelWidth.Text = MyLengthHelper.ToString(labelProperty.LabelWidth);
			txtLabelHeight.Text = MyLengthHelper.ToString(labelProperty.LabelHeight);

			#endregion

			#region cboPrintDirection

			// The enum value doubles as the item index; out-of-range values leave the current
			// selection.
			if ((int)labelProperty.PrintDirection >= 0 &&
				(int)labelProperty.PrintDirection < cboPrintDirection.Items.Count)
				cboPrintDirection.SelectedIndex = (int)labelProperty.PrintDirection;

			#endregion

			#region cboPrintQuality

			// Index 0 stands for "same as printer", so a setting n maps to index n + 1; for
			// example, quality 2 selects index 3. Values above the maximum leave the current
			// selection.
			if (labelProperty.PrintQuality == PrinterSetting.SameAsPrinter)
				cboPrintQuality.SelectedIndex = 0;
			else if (labelProperty.PrintQuality <= PrinterSetting.MaxPrintQuality)
				cboPrintQuality.SelectedIndex = labelProperty.PrintQuality + 1;

			#endregion

			#region cboPrintDarkness

			if (labelProperty.DarknessAdjust == PrinterSetting.SameAsPrinter)
				cboPrintDarkness.SelectedIndex = 0;
			else if (labelProperty.DarknessAdjust <= PrinterSetting.MaxPrintDarkness)
				cboPrintDarkness.SelectedIndex = labelProperty.DarknessAdjust + 1;

			#endregion

			#region cboPrintSpeed

			if (labelProperty.SpeedAdjust == PrinterSetting.SameAsPrinter)
				cboPrintSpeed.SelectedIndex = 0;
			else if (labelProperty.SpeedAdjust <= PrinterSetting.MaxPrintSpeed)
				cboPrintSpeed.SelectedIndex = labelProperty.SpeedAdjust + 1;

			#endregion

			#region cboGapType, txtGapLength

			// The default case sits among the others: every gap type other than None, Black or
			// Hole shows index 1, which is the inverse of the switch in btnOK_Click.
			switch (labelProperty.GapType)
			{
				case PaperGapType.None: cboGapType.SelectedIndex = 0; break;
				default: cboGapType.SelectedIndex = 1; break;
				case PaperGapType.Black: cboGapType.SelectedIndex = 2; break;
				case PaperGapType.Hole: cboGapType.SelectedIndex = 3; break;
			}
			txtGapLength.Text = MyLengthHelper.ToStringZTE(labelProperty.GapLength);

			#endregion

			#region txtLeftAdjust, txtTopAdjust

			txtLeftAdjust.Text = MyLengthHelper.ToStringZTE(labelProperty.LeftAdjust);
			txtTopAdjust.Text = MyLengthHelper.ToStringZTE(labelProperty.TopAdjust);

			#endregion

			#region txtBackgroundImage

			// The stored background name is resolved against the label file before it is shown.
			SetBackgroundImageFile(labelProperty.BackgroundFile.GetActualName(baseFileName));

			#endregion

			#region preview

			// A label with no printer saved counts as changed from the start, so pressing OK on it
			// still writes the values.
			contentChanged = string.IsNullOrEmpty(labelProperty.PrinterName);
			// Draws the preview right away; previewChanged is 0 here, so the typed size is kept.
			previewTimer_Tick(this, null);

			#endregion

			#region focus

			// More than one item remains only when no type was saved, since a saved type leaves a
			// single entry; in that case the type combo gets focus, otherwise the width box does.
			if (cboLabelType.Items.Count > 1)
				FocusManager.SetFocusedElement(this, cboLabelType);
			else
				FocusManager.SetFocusedElement(this, txtLabelWidth);

			#endregion

			internalChange = false;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (labelDefinedImageFile != null)
			{
				labelDefinedImageFile.Dispose();
				labelDefinedImageFile = null;
			}
		}

		/// <summary>
		/// Refresh the label list in cboLabelType
		/// </summary>
		/// <param name="selectedType">The current selected type.</param>
		protected void BuildLabelList(string selectedType)
		{
			// The paper tree goes first and the user-defined entry always last. Selection tries
			// the exact path, then the bare name, and otherwise falls back to SelectObject(null).
			cboLabelType.Items.Clear();
			Papers papers = PapersInfo.PaperLibrary;
			if (papers != null)
			{
				Group root = papers.ShownRoot;
				if (root != null)
					BuildLabelList(root, 0);
			}
			cboLabelType.Items.Add(labelUserDefined);

			#region Select the specified default

			if (!string.IsNullOrEmpty(selectedType) && papers != null)
			{
				// First, try exactly match
				Item item = papers.PathFindItem(selectedType);
				if (item == null)
				{
					// Then, try matching the name only
					string typeName = Group.GetPathName(selectedType);
					item = papers.FindItem(typeName);
				}
				cboLabelType.SelectObject(item);
			}

			if (cboLabelType.SelectedIndex < 0)
				cboLabelType.SelectObject(null);

			#endregion
		}

		/// <summary>
		/// Walks the tree depth-first: each group is followed by its own subtree, then the group's
		/// papers are listed. Indent is 12 per level, so level 2 gets a left margin of 24.
		/// </summary>
		protected void BuildLabelList(Group group, int level)
		{
			var margin = new Thickness(level * 12, 0, 0, 0);

			if (group.HasGroup)
				foreach (var childGroup in group.Groups)
				{
					var item = labelItemGroup.Clone(childGroup.Name, childGroup);
					item.Margin = margin;
					cboLabelType.Items.Add(item);
					BuildLabelList(childGroup, level + 1);
				}

			if (group.HasItem)
				foreach (var paper in group.Items)
				{
					var item = labelItemPaper.Clone(paper.Name, paper);
					item.Margin = margin;
					cboLabelType.Items.Add(item);
				}
		}

		/// <summary>
		/// Zero or a negative value stops and drops the timer. A positive value restarts the
		/// countdown, so repeated calls keep pushing the tick back.
		/// </summary>
		protected void StartPreviewTimer(int milliseconds)
		{
			if (milliseconds <= 0)
			{
				if (previewTimer != null)
				{
					previewTimer.Tick -= previewTimer_Tick;
					previewTimer.Stop();
					previewTimer = null;
				}
			}
			else
			{
				if (previewTimer == null)
				{
					previewTimer = new System.Windows.Threading.DispatcherTimer();
					previewTimer.Tick += previewTimer_Tick;
				}
				else
				{
					previewTimer.Stop();
				}

				// Splits the milliseconds into seconds and remainder; for example, 2000 gives 2 s
				// 0 ms and 10 gives 0 s 10 ms.
				previewTimer.Interval = new TimeSpan(0, 0, 0,
					milliseconds / 1000, milliseconds % 1000);
				previewTimer.Start();
			}
		}

		/// <summary>
		/// Both sizes must lie in 5 to 1000 inclusive. The preview calls this silently, while OK
		/// shows a warning and focuses the bad box.
		/// </summary>
		private bool CheckLabelDimension(bool showWarning)
		{
			#region Width

			double value = txtLabelWidth.GetLength();
			if (value < 5.0 || value > 1000.0)
			{
				if (showWarning)
				{
					txtLabelWidth.FocusSelectAll();
					MyMessageBox.Show(this, Properties.Resources.LabelWidthWrong,
						MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				return false;
			}

			#endregion

			#region Height

			value = txtLabelHeight.GetLength();
			if (value < 5.0 || value > 1000.0)
			{
				if (showWarning)
				{
					txtLabelHeight.FocusSelectAll();
					MyMessageBox.Show(this, Properties.Resources.LabelHeightWrong,
						MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				return false;
			}

			#endregion

			return true;
		}

		private void previewTimer_Tick(object sender, EventArgs e)
		{
			new OverrideBusyCursor(true);
			bool paperChanged = previewChanged == 2;

			// Stopping the timer first makes each tick run once, however it was triggered.
			StartPreviewTimer(0);
			previewChanged = 0;

			#region Background

			try
			{
				System.Windows.Media.Imaging.BitmapFrame source = null;
				string backgroundFile = null;
				// Precedence: the explicit background image, then the paper's extracted image,
				// then the previously used image.
				if (string.IsNullOrEmpty(backgroundImageFile))
				{
					if (labelDefinedImageFile != null)
						backgroundFile = labelDefinedImageFile.Name;
					else if (!string.IsNullOrEmpty(preUsedDefinedImageFile))
						backgroundFile = preUsedDefinedImageFile;
				}
				else
					backgroundFile = backgroundImageFile;
				if (!string.IsNullOrEmpty(backgroundFile))
					source = BitmapHelper.LoadImage(backgroundFile);

				imgLabelPreview.Source = source;
				// Only a freshly picked image (previewChanged was 2) overwrites the typed size.
				if (paperChanged && source != null)
				{
					txtLabelWidth.Text = MyLengthHelper.ToString(
						Math.Round((source.PixelWidth / ImageFileDpiX) * LabelProperty.mmPerInch + 0.1));
					txtLabelHeight.Text = MyLengthHelper.ToString(
						Math.Round((source.PixelHeight / ImageFileDpiY) * LabelProperty.mmPerInch + 0.1));
				}
			}
			catch
			{
				imgLabelPreview.Source = null;
			}

			#endregion

			// Invalid sizes leave the previous drawing in place; the 5 minimum also keeps the
			// divisions below away from zero.
			if (!CheckLabelDimension(false))
				return;

			double areaWidth = canvasPreview.ActualWidth;
			double areaHeight = canvasPreview.ActualHeight;
			// A 10-pixel margin on each side. The fit keeps the paper's aspect ratio: with a 220 x
			// 120 area and a 50 x 50 paper, 200/50 > 100/50, so the width becomes 100 and the
			// rectangle is 100 x 100 at left 60, top 10.
			double labelWidth = areaWidth - 20.0;
			double labelHeight = areaHeight - 20.0;
			double paperWidth = txtLabelWidth.GetLength();
			double paperHeight = txtLabelHeight.GetLength();
			var printDirection = (PrintDirection)cboPrintDirection.SelectedIndex;

			switch (printDirection)
			{
				// Sideways printing swaps width and height for the outline.
				case PrintDirection.RotateLeft90:
				case PrintDirection.RotateRight90:
					paperWidth = txtLabelHeight.GetLength();
					paperHeight = txtLabelWidth.GetLength();
					break;
			}
			if (labelWidth / paperWidth > labelHeight / paperHeight)
				labelWidth = labelHeight * paperWidth / paperHeight;
			else
				labelHeight = labelWidth * paperHeight / paperWidth;

			#region Set rectLabelPreview

			rectLabelPreview.Width = labelWidth;
			rectLabelPreview.Height = labelHeight;
			Canvas.SetLeft(rectLabelPreview, (areaWidth - labelWidth) / 2);
			Canvas.SetTop(rectLabelPreview, (areaHeight - labelHeight) / 2);

			#endregion

			#region Set imgLabelPreview, cntLabelPreview

			// With an image, the content panel is sized and placed like the outline and the image
			// is rotated to match the print direction; without one, only the outline is shown.
			if (imgLabelPreview.Source != null)
			{
				rectLabelPreview.Visibility = Visibility.Visible;
				cntLabelPreview.Visibility = Visibility.Visible;
				cntLabelPreview.Width = labelWidth;
				cntLabelPreview.Height = labelHeight;
				Canvas.SetLeft(cntLabelPreview, (areaWidth - labelWidth) / 2);
				Canvas.SetTop(cntLabelPreview, (areaHeight - labelHeight) / 2);

				switch (printDirection)
				{
					case PrintDirection.RotateLeft90:
						imgLabelPreview.LayoutTransform = new System.Windows.Media.RotateTransform(-90);
						break;
					case PrintDirection.RotateRight90:
						imgLabelPreview.LayoutTransform = new System.Windows.Media.RotateTransform(90);
						break;
					case PrintDirection.Rotate180:
						imgLabelPreview.LayoutTransform = new System.Windows.Media.RotateTransform(180);
						break;
					default:
						imgLabelPreview.LayoutTransform = null;
						break;
				}

				if (imgLabelPreview.Source != null)
					return;
			}
			rectLabelPreview.Visibility = Visibility.Visible;
			cntLabelPreview.Visibility = Visibility.Collapsed;

			#endregion
		}

		#region Events handling for content

		private void content_TextChanged(object sender, TextChangedEventArgs e)
		{
			contentChanged = true;
		}

		private void content_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			contentChanged = true;
		}

		#endregion

		#region Events handling for preview
		/// <summary>
		/// Typing waits 2 seconds of quiet before redrawing; an existing 2 is not lowered to 1.
		/// </summary>
		private void preview_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (internalChange)
				return;

			content_TextChanged(sender, e);
			if (previewChanged == 0)
				previewChanged = 1;
			StartPreviewTimer(2000);
		}

		/// <summary>
		/// Enter redraws at once only when a redraw is pending; otherwise the key is left
		/// unhandled.
		/// </summary>
		private void preview_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				// The preview event will do the job once "Enter" key is pressed.
				if (previewChanged != 0)
				{
					e.Handled = true;
					if (sender is TextBox)
						(sender as TextBox).SelectAll();
					if (sender is FrameworkElement)
						(sender as FrameworkElement).MoveFocusNext();

					previewTimer_Tick(sender, null);
				}
			}
			return;
		}

		/// <summary>
		/// Selection changes redraw almost at once, after 10 ms.
		/// </summary>
		private void preview_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (internalChange)
				return;

			content_SelectionChanged(sender, e);
			if (previewChanged == 0)
				previewChanged = 1;
			StartPreviewTimer(10);
		}

		#endregion

		/// <summary>
		/// Null is stored as empty; the text box shows the name relative to the label file.
		/// </summary>
		private void SetBackgroundImageFile(string imageFileName)
		{
			backgroundImageFile = imageFileName ?? string.Empty;
			txtBackgroundImage.Text = SuperFileName.GetShownName(baseFileName, backgroundImageFile);
			txtBackgroundImage.FocusToEnd();
		}

		#region btnSelectImageFile/btnClearImageFile

		private void btnSelectImageFile_Click(object sender, RoutedEventArgs e)
		{
			string fileName = BitmapHelper.SelectImageFile(
				backgroundImageFile, this);
			if (!string.IsNullOrEmpty(fileName))
			{
				SetBackgroundImageFile(fileName);
				// This runs before raising the flag, because preview_SelectionChanged only lifts 0
				// to 1; afterwards the value is 2, so the label size follows the new image.
				preview_SelectionChanged(this, null);
				if (previewChanged < 2)
					previewChanged = 2;
			}
		}

		/// <summary>
		/// Clearing the explicit image lets the preview fall back to the paper's or the previously
		/// used image.
		/// </summary>
		private void btnClearImageFile_Click(object sender, RoutedEventArgs e)
		{
			SetBackgroundImageFile(string.Empty);
			preview_SelectionChanged(this, null);
		}
		#endregion

		#region btnOK/btnCancel

		/// <summary>
		/// Pressing OK with no changes ends the dialog with false. With changes, invalid sizes keep
		/// the dialog open.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (contentChanged)
			{
				if (!CheckLabelDimension(true))
					return;

				labelProperty.PrinterName = cboPrinters.SelectedPrinter;
				labelProperty.LabelType = GetSelectedLabelType();
				labelProperty.LabelWidth = txtLabelWidth.GetLength();
				labelProperty.LabelHeight = txtLabelHeight.GetLength();
				labelProperty.PrintDirection = (PrintDirection)cboPrintDirection.SelectedIndex;
				// Inverse of the loading map: index 0 means "same as printer", and any other index
				// i stores i - 1.
				if (cboPrintQuality.SelectedIndex == 0)
					labelProperty.PrintQuality = PrinterSetting.SameAsPrinter;
				else
					labelProperty.PrintQuality = cboPrintQuality.SelectedIndex - 1;
				if (cboPrintDarkness.SelectedIndex == 0)
					labelProperty.DarknessAdjust = PrinterSetting.SameAsPrinter;
				else
					labelProperty.DarknessAdjust = cboPrintDarkness.SelectedIndex - 1;
				if (cboPrintSpeed.SelectedIndex == 0)
					labelProperty.SpeedAdjust = PrinterSetting.SameAsPrinter;
				else
					labelProperty.SpeedAdjust = cboPrintSpeed.SelectedIndex - 1;
				switch (cboGapType.SelectedIndex)
				{
					case 0: labelProperty.GapType = PaperGapType.None; break;
					default: labelProperty.GapType = PaperGapType.Gap; break;
					case 2: labelProperty.GapType = PaperGapType.Black; break;
					case 3: labelProperty.GapType = PaperGapType.Hole; break;
				}
				labelProperty.GapLength = txtGapLength.GetLength();
				labelProperty.LeftAdjust = txtLeftAdjust.GetLength();
				labelProperty.TopAdjust = txtTopAdjust.GetLength();
				// The background name is stored together with the label file as its base.
				labelProperty.BackgroundFile = new SuperFileName(baseFileName, backgroundImageFile);

				this.EndDialog(true);
			}
			else
				this.EndDialog(false);
		}
		#endregion


		/// <summary>
		/// Only paper entries carry an Item in Tag; groups and the user-defined entry return null.
		/// </summary>
		protected string GetSelectedLabelType()
		{
			var selected = cboLabelType.SelectedItem as FrameworkElement;
			if (selected == null)
				return null;

			var item = selected.Tag as Item;
			if (item != null)
				return item.Path;

			return null;
		}

		private void cboLabelType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (internalChange)
				return;

			// Raised here because SelectObject below fires this handler again.
			internalChange = true;
			content_SelectionChanged(sender, e);

			// Any image from the previous paper and the earlier fallback are dropped, so they
			// cannot show for the new type.
			if (labelDefinedImageFile != null)
			{
				labelDefinedImageFile.Dispose();
				labelDefinedImageFile = null;
			}
			preUsedDefinedImageFile = null;

			{
				var item = cboLabelType.SelectedItem as FrameworkElement;
				if (item == null)
					cboLabelType.SelectObject(null);
				else
				{
					// Picking a group heading redirects the selection to that group's first paper.
					var group = item.Tag as Group;
					if (group != null)
						cboLabelType.SelectObject(group.FirstItem);
				}
			}

			string pathName = Group.GetPathName(GetSelectedLabelType());
			if (!string.IsNullOrEmpty(pathName))
			{
				using (new OverrideBusyCursor())
				{
					// The paper's file is found by its name in the paper folder; a file that fails
					// to load leaves all fields unchanged.
					string fileName = PaperSync.GetPaperPath() + pathName + ".kpp";

					EepromFile.PaperInfo paperInfo = new EepromFile.PaperInfo();
					if (EepromFile.LoadPaperInfo(fileName, ref paperInfo))
					{
						txtLabelWidth.Text = MyLengthHelper.ToString(paperInfo.GetLength(paperInfo.paperWidth));
						txtLabelHeight.Text = MyLengthHelper.ToString(paperInfo.GetLength(paperInfo.paperHeight));

						// The masked bits are compared with the PF_ROTATE flags; a value that
						// matches none leaves the direction as it was.
						switch ((PaperFlags)(paperInfo.paperFlags & 0x06))
						{
							case PaperFlags.PF_ROTATE_NORMAL: cboPrintDirection.SelectedIndex = (int)PrintDirection.Horizontal; break;
							case PaperFlags.PF_ROTATE_RL90: cboPrintDirection.SelectedIndex = (int)PrintDirection.RotateLeft90; break;
							case PaperFlags.PF_ROTATE_180: cboPrintDirection.SelectedIndex = (int)PrintDirection.Rotate180; break;
							case PaperFlags.PF_ROTATE_LR90: cboPrintDirection.SelectedIndex = (int)PrintDirection.RotateRight90; break;
						}

						// Values outside the range leave the current selection.
						if (paperInfo.thickAdjust == PrinterSetting.SameAsPrinter)
							cboPrintDarkness.SelectedIndex = 0;
						else if (paperInfo.thickAdjust >= 0 && paperInfo.thickAdjust <= PrinterSetting.MaxPrintDarkness)
							cboPrintDarkness.SelectedIndex = paperInfo.thickAdjust + 1;

						if (paperInfo.speedAdjust == PrinterSetting.SameAsPrinter)
							cboPrintSpeed.SelectedIndex = 0;
						else if (paperInfo.speedAdjust >= 0 && paperInfo.speedAdjust <= PrinterSetting.MaxPrintSpeed)
							cboPrintSpeed.SelectedIndex = paperInfo.speedAdjust + 1;

						// The masked bits are compared with the PF_PAPER flags; anything unmatched
						// shows index 1, as when loading.
						switch ((PaperFlags)(paperInfo.paperFlags & 0xE1))
						{
							case PaperFlags.PF_PAPER_NONE: cboGapType.SelectedIndex = 0; break;
							default: cboGapType.SelectedIndex = 1; break;
							case PaperFlags.PF_PAPER_BMARK: cboGapType.SelectedIndex = 2; break;
							case PaperFlags.PF_PAPER_HOLE: cboGapType.SelectedIndex = 3; break;
						}
						txtGapLength.Text = MyLengthHelper.ToStringZTE(paperInfo.GetLength(paperInfo.gapMargin));

						// Clears the explicit image so the paper's own image, if any, takes
						// effect.
						SetBackgroundImageFile(string.Empty);
						if (!string.IsNullOrEmpty(paperInfo.imageFileExt))
						{
							var tempFile = new TempFile();
							if (EepromFile.LoadPaperImage(fileName, tempFile.Name))
							{
								string oldFileName = tempFile.Name;
								// The extracted file is renamed to carry the image extension
								// stored with the paper; if extraction fails, the temp file is
								// released.
								tempFile.Name = tempFile.Name + "." + paperInfo.imageFileExt;
								FileName.MoveFile(oldFileName, tempFile.Name);
								labelDefinedImageFile = tempFile;
							}
							else
								tempFile.Dispose();
						}

						cboLabelType.Focus();
					}
				}
			}

			internalChange = false;
			// Forces a pending state so the redraw below runs even if nothing else was pending.
			previewChanged = 1;
			preview_SelectionChanged(sender, e);
		}

		/// <summary>
		/// After a successful sync, the list is rebuilt under the guard with the previous
		/// selection, so the paper defaults are not reloaded, and then the preview is refreshed. A
		/// failed sync only shows a message.
		/// </summary>
		private void btnLabelRefresh_Click(object sender, RoutedEventArgs e)
		{
			new OverrideBusyCursor(true);
			cboLabelType.Focus();
			string lastSelected = GetSelectedLabelType();
			if (PapersInfo.SyncLocal(true))
			{
				internalChange = true;
				BuildLabelList(lastSelected);
				internalChange = false;
				previewChanged = 1;
				preview_SelectionChanged(sender, null);
			}
			else
				MyMessageBox.Show(this, Properties.Resources.SyncPaperLibraryFailed,
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}
}
