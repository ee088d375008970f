/*
 * Sets up the label designer canvas. The constructor binds each File, Edit, Insert, Format, View
 * and Data command to an execute handler and an enable handler, and the Loaded handler opens the
 * file named on the command line or starts a new label. RefreshLabelProperty rebuilds the canvas
 * from the current label settings. It extracts the label type's embedded image into a temporary
 * file, creates and binds the pixel-alignment scaler once, converts the label size from
 * millimetres to 96-per-inch units and picks a background. The canvas owns that temporary file
 * until unload or the next refresh. Changing CurrentObject swaps the cursor, using a static cache
 * of loaded cursor files.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Milelix.PaperLibrary;
using Milelix.Barcode1D.Encoding;
using Gma.QrCodeNet.Encoding;
using Dz.PDF417Net.Encoding;
using Milelix.PixelAlignControl;

namespace MELVEBEX
{
    public partial class DesignerCanvas : Canvas, ISpyInfoChange
    {
        //用于实现Undo/Redo操作的变量
        protected LogUndoStage logUndoStage = LogUndoStage.NotStart;
        /// <summary>
        /// Untyped list; whatever is stored here must be cast back by the code that reads it.
        /// </summary>
        protected ArrayList logUndoChangesChain = new ArrayList();

        /// <summary>
        /// Public and untyped, so callers can add or remove entries directly; the canvas does not
        /// filter what goes in.
        /// </summary>
        public ArrayList SelectedItems = new ArrayList();
        private double viewZoomRate = 1;//当前视图缩放比例

        /// <summary>
        /// The insertion tool the next mouse action on the canvas will use. It is backed by
        /// CurrentObjectProperty, so setting it from code or a binding runs the change callback
        /// that swaps the cursor.
        /// </summary>
        [System.ComponentModel.Category("Edit")]
        [System.Windows.Localizability(System.Windows.LocalizationCategory.NeverLocalize)]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Description("当前用于插入标签的对象类型。")]
        public ObjectType CurrentObject
        {
            get
            {
                return (ObjectType)base.GetValue(CurrentObjectProperty);
            }
            set
            {
                base.SetValue(CurrentObjectProperty, value);
            }
        }
        /// <summary>
        /// Defaults to ObjectType.Select, so a new canvas starts with the arrow cursor. The
        /// callback does not fire for that default, which is why the Select case needs no cursor
        /// load at startup.
        /// </summary>
        public static readonly DependencyProperty CurrentObjectProperty =
            DependencyProperty.Register("CurrentObject", typeof(ObjectType), typeof(DesignerCanvas),
            new FrameworkPropertyMetadata(ObjectType.Select, new PropertyChangedCallback(OnCurrentObjectChanged)));

        /// <summary>
        /// Each binding pairs an Executed handler with a CanExecute handler. Any command without a
        /// binding here stays disabled while focus is inside this canvas. Commands bound with
        /// Dummy_Enabled share one enable handler, so their availability changes together.
        /// </summary>
        public DesignerCanvas()
        {
            //File
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, New_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, Open_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, Save_Executed, Save_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAs_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, Print_Executed, Dummy_Enabled));
            //Edit
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut_Executed, Cut_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Delete_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.EditLock, EditLock_Executed, EditLock_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.LabelProperties, LabelProperties_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, Properties_Executed, Selection_Enabled_01));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAll_Executed, Object_Enabled1N));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, Undo_Executed, Undo_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, Redo_Executed, Redo_Enabled));
            //Insert
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectBarcode1D, ObjectBarcode1D_Executed, ObjectBarcode1D_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectBarcode2D, ObjectBarcode2D_Executed, ObjectBarcode2D_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectSelect, ObjectSelect_Executed, ObjectSelect_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectPDF417, ObjectPDF417_Executed, ObjectPDF417_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectText, ObjectText_Executed, ObjectText_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectTable, ObjectTable_Executed, ObjectTable_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectImage, ObjectImage_Executed, ObjectImage_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectLine, ObjectLine_Executed, ObjectLine_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ObjectRectangle, ObjectRectangle_Executed, ObjectRectangle_Enabled));
            //Format
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.FontList, FontList_Executed, FontList_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.FontSize, FontSize_Executed, FontSize_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, FontBold_Executed, FontBold_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleItalic, FontItalic_Executed, FontItalic_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleUnderline, FontUnderline_Executed, FontUnderline_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.FontStrikethrough, FontStrikethrough_Executed, FontStrikethrough_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignLeft, ContentLeft_Executed, ContentLeft_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignCenter, ContentCenter_Executed, ContentCenter_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignRight, ContentRight_Executed, ContentRight_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignJustify, ContentJustify_Executed, ContentJustify_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ContentVertTop, ContentVertTop_Executed, ContentVertTop_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ContentVertCenter, ContentVertCenter_Executed, ContentVertCenter_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ContentVertBottom, ContentVertBottom_Executed, ContentVertBottom_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ContentVertJustify, ContentVertJustify_Executed, ContentVertJustify_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, FontSizeUp_Executed, FontSizeUp_Enabled));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, FontSizeDown_Executed, FontSizeDown_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignLeft, AlignLeft_Executed, Alignment_Enabled_ChangePos2N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignTop, AlignTop_Executed, Alignment_Enabled_ChangePos2N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignRight, AlignRight_Executed, Alignment_Enabled_ChangePos2N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignBottom, AlignBottom_Executed, Alignment_Enabled_ChangePos2N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignSameWidth, AlignSameWidth_Executed, Alignment_Enabled_ChangeWidthN));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignSameHeight, AlignSameHeight_Executed, Alignment_Enabled_ChangeHeightN));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignSameAll, AlignSameAll_Executed, Alignment_Enabled_ChangeHeightN));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignHorizontalCenter, AlignHorizontalCenter_Executed, Alignment_Enabled_ChangePos1N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignVerticalCenter, AlignVerticalCenter_Executed, Alignment_Enabled_ChangePos1N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignSameHorizontalGap, AlignSameHorizontalGap_Executed, Alignment_Enabled_ChangePos3N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignSameVerticalGap, AlignSameVerticalGap_Executed, Alignment_Enabled_ChangePos3N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignHorizontalSame, AlignHorizontalSame_Executed, Alignment_Enabled_ChangePos2N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignVerticalSame, AlignVerticalSame_Executed, Alignment_Enabled_ChangePos2N));
            // All three rotation commands go to the same Rotate_Executed handler, so any
            // difference between them has to come from the command carried in the event arguments.
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.RotateLeft90, Rotate_Executed, Selection_Enabled1N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.RotateRight90, Rotate_Executed, Selection_Enabled1N));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.Rotate180, Rotate_Executed, Selection_Enabled1N));
            //Viwe
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ViewZoomIn, ViewZoomIn_Executed, ViewZoomIn_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ViewZoomOut, ViewZoomOut_Executed, ViewZoomOut_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ViewRefresh, ViewRefresh_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.ViewFitWindow, ViewFitWindow_Executed, Dummy_Enabled));
            //Data
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataCompany, DataCompany_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataDepartment, DataDepartment_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataAuthor, DataAuthor_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataSystemOther, DataSystemOther_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataDocument, DataDocument_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataExcel, DataExcel_Executed, DataExcel_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataAccess, DataAccess_Executed, DataAccess_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataText, DataText_Executed, DataText_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataODBC, DataODBC_Executed, DataODBC_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataView, DataView_Executed, Dummy_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataFind, DataFind_Executed, DataExternal_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataBegin, DataBegin_Executed, DataBegin_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataLeft, DataLeft_Executed, DataLeft_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataRight, DataRight_Executed, DataRight_Enabled));
            this.CommandBindings.Add(new CommandBinding(DesignerCanvas.DataEnd, DataEnd_Executed, DataEnd_Enabled));

            // Opening a file or creating a new label is deferred to Loaded, and the temporary
            // background image is released in Unloaded, so both depend on the canvas actually
            // entering and leaving a visual tree.
            this.Loaded += this.DesignerCanvas_Loaded;
            this.Unloaded += this.DesignerCanvas_Unloaded;
        }

        /// <summary>
        /// Runs on every Loaded event, not just the first one. Re-adding the canvas to a tree would
        /// therefore reread the command line and open or create a label again.
        /// </summary>
        private void DesignerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateContextMenu();
            string[] args = Environment.GetCommandLineArgs();
            // Environment.GetCommandLineArgs puts the program path at index 0, so a count above 1
            // means at least one user argument. Only args[1] is used and any further arguments are
            // ignored.
            if (args != null && args.Count() > 1)
            {
                string FileName = Beldator.Utilities.FileName.GetFileNameWithoutQuotation(args[1]);//命令行的参数存放在args[1]，第0个为程序名称：LMS.exe
                // The returned name may be null. The guard keeps Trim from throwing, and the next
                // check sends both null and blank names to a new file.
                if (FileName != null)
                {
                    FileName = FileName.Trim();
                }
                // The || short-circuits, so OnOpenFile is only tried on a non-empty name. A name
                // that fails to open falls back to a new label rather than leaving the canvas
                // empty.
                if (string.IsNullOrEmpty(FileName) || !OnOpenFile(FileName))//新立一个文件
                {
                   OnNewFile(true);
                }
            }
            else
            {
                OnNewFile(true);//新立一个文件
            }

        }

        /// <summary>
        /// Disposing and nulling the temporary image file here matches what
        /// RefreshLabelTypeBackgroundImage does before loading a new one. At most one such file is
        /// held at a time.
        /// </summary>
        private void DesignerCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            if (labelDefinedImageFile != null)
            {
                labelDefinedImageFile.Dispose();
                labelDefinedImageFile = null;
            }
        }

        /// <summary>
        /// Rebuilds labelDefinedImageFile from the current labelProperty.LabelType. The old file is
        /// always released first, so on any failure path the field ends up null and no stale image
        /// remains. A label type with no path name, unreadable paper info or an empty image
        /// extension leaves no image.
        /// </summary>
        private void RefreshLabelTypeBackgroundImage()
        {
            if (labelDefinedImageFile != null)
            {
                labelDefinedImageFile.Dispose();
                labelDefinedImageFile = null;
            }
            string LabelTypeDefinedFile = Milelix.PaperLibrary.Group.GetPathName(labelProperty.LabelType);
            if (!string.IsNullOrEmpty(LabelTypeDefinedFile))
            {
                // The paper file path is the paper directory, then the group path name, then the
                // ".kpp" extension.
                LabelTypeDefinedFile = PaperSync.GetPaperPath() + LabelTypeDefinedFile + ".kpp";
                Milelix.PaperLibrary.EepromFile.PaperInfo paperInfo = new Milelix.PaperLibrary.EepromFile.PaperInfo();
                // LoadPaperInfo fills paperInfo by reference. Its fields are only read when the
                // call reports success.
                if (Milelix.PaperLibrary.EepromFile.LoadPaperInfo(LabelTypeDefinedFile, ref paperInfo))
                {
                    if (!string.IsNullOrEmpty(paperInfo.imageFileExt))
                    {
                        Beldator.Utilities.TempFile tempFile = new Beldator.Utilities.TempFile();
                        // The image is written to the temp file's extension-less name first. After
                        // that the file is moved to the same name plus the stored extension, and
                        // tempFile.Name is updated to match, so the TempFile object tracks the
                        // renamed file.
                        if (Milelix.PaperLibrary.EepromFile.LoadPaperImage(LabelTypeDefinedFile, tempFile.Name))
                        {
                            String newFileName = tempFile.Name;
                            tempFile.Name = tempFile.Name + "." + paperInfo.imageFileExt;
                            Beldator.Utilities.FileName.MoveFile(newFileName, tempFile.Name);
                            // Ownership passes to the field. From here the file is disposed by the
                            // canvas on unload or on the next refresh, not by this method.
                            labelDefinedImageFile = tempFile;
                        }
                        else
                        {
                            // On a failed extraction the temp file is disposed at once, so it is
                            // never kept without an image in it.
                            tempFile.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the current labelProperty to the canvas. The busy cursor is shown for the whole
        /// refresh. The fitWindow parameter requests a fit-to-window zoom at the end.
        /// </summary>
        private void RefreshLabelProperty(bool fitWindow)
        {
            try
            {
                using (new Beldator.Helpers.OverrideBusyCursor())
                {
                    // Must run before the background is chosen below, because the fallback uses
                    // labelDefinedImageFile.
                    RefreshLabelTypeBackgroundImage();

                    // A DPI change also forces a fit to window, even when the caller passed false.
                    if (RefreshLabelDpi())
                    {
                        fitWindow = true;
                    }

                    // The scaler is created only once per canvas. On creation it is attached to
                    // every PixelAlignControl already on the canvas, while items created later
                    // must be given it elsewhere. LoopAllItems takes a filter on each item's
                    // content and an action run on the items that pass.
                    if (labelScaler == null)
                    {
                        labelScaler = new Milelix.PixelAlignControl.PixelAlignScaler(this, LabelDpiX, LabelDpiY, labelProperty.PrintLandscape);
                        //将所有PixelAlignControl.PixelAlignScaler绑定
                        LoopAllItems(delegate(object content)
                        {
                            return content is Milelix.PixelAlignControl.PixelAlignControl;
                        },
                            delegate(DesignerItem item, object param)
                            {
                                (item.Content as Milelix.PixelAlignControl.PixelAlignControl).PixelAlignScaler = labelScaler;
                            }
                        );
                    }
                    // Lock is paired with the Unlock in the finally block, so the orientation,
                    // size and background changes below all happen between the two calls.
                    labelScaler.Lock();

                    labelScaler.IsLandscape = labelProperty.PrintLandscape;
                    // Converts millimetres to WPF's 96-units-per-inch scale. For example, with
                    // 25.4 mm per inch, a 50.8 mm wide label gives 50.8 * 96 / 25.4 = 192 units.
                    this.Width = labelProperty.LabelWidth * 96 / LabelProperty.mmPerInch;
                    this.Height = labelProperty.LabelHeight * 96 / LabelProperty.mmPerInch;

                    // The background file set in labelProperty, resolved against theLabelFile,
                    // takes precedence. The label type's extracted image is used only when that
                    // name is empty.
                    if (BackgroundImage != null)
                    {
                        // Clearing the source first means a missing or failed image leaves no
                        // picture from an earlier label behind.
                        BackgroundImage.Source = null;
                        string backgroundImageFile = labelProperty.BackgroundFile.GetActualName(theLabelFile);
                        if (labelDefinedImageFile != null && string.IsNullOrEmpty(backgroundImageFile))
                        {
                            backgroundImageFile = labelDefinedImageFile.Name;
                        }

                        if (!string.IsNullOrEmpty(backgroundImageFile))
                        {
                            // A load failure is swallowed and leaves Source null, which the
                            // visibility lines below turn into showing the plain rectangle.
                            try
                            {
                                ImageSource source = BitmapHelper.LoadImage(backgroundImageFile);
                                BackgroundImage.Source = source;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Exactly one of the image and the rectangle is visible, chosen by whether
                        // a source was actually loaded.
                        BackgroundImage.Visibility = (BackgroundImage.Source != null) ? Visibility.Visible : Visibility.Hidden;
                        BackgroundRect.Visibility = (BackgroundImage.Source == null) ? Visibility.Visible : Visibility.Hidden;
                    }
                    else if (BackgroundRect != null)
                    {
                        BackgroundRect.Visibility = Visibility.Visible;
                    }

                    if (fitWindow)//如果是第一次加载，将像素对齐处理完后再缩放
                    {
                        ViewFitWindow_Executed(this, null);
                    }
                }
            }
            finally
            {
                // The scaler doesn't exist yet if the refresh failed before creating it.
                if (labelScaler != null)
                    labelScaler.Unlock();
            }
        }

        /// <summary>
        /// Tool cursors already loaded, keyed by upper-cased file name.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, Cursor> s_ResourceCursors =
            new System.Collections.Generic.Dictionary<string, Cursor>();

        /// <summary>
        /// Returns a cached cursor if one exists, or else loads and caches it. A null load result
        /// is not cached, so the next call tries the file again. Any exception, including one from
        /// a null fileName, is swallowed, and the method falls back to Cursors.Arrow, so callers
        /// always get a usable cursor.
        /// </summary>
        protected static Cursor CreateResourceCursor(String fileName)
        {
            try
            {
                string FileKey = fileName.ToUpper();
                if (s_ResourceCursors.ContainsKey(FileKey))
                {
                    return s_ResourceCursors[FileKey];
                }
                Cursor result = MyApplication.LoadCursor(fileName);
                if (result != null)
                {
                    s_ResourceCursors[FileKey] = result;
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return Cursors.Arrow;
        }

        /// <summary>
        /// Reads CurrentObject instead of e.NewValue; both give the same value when called from the
        /// property callback. Each insertion tool maps to its own cursor file, and Select or any
        /// unlisted type gets the arrow.
        /// </summary>
        protected void OnCurrentObjectChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (this.CurrentObject)
            {
                case ObjectType.Select:
                    this.Cursor = Cursors.Arrow;
                    break;
                case ObjectType.Barcode1D:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectBarcode1D.cur");
                    break;
                case ObjectType.Barcode2D:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectBarcode2D.cur");
                    break;
                case ObjectType.PDF417:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectPDF417.cur");
                    break;
                case ObjectType.Text:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectText.cur");
                    break;
                case ObjectType.Table:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectTable.cur");
                    break;
                case ObjectType.Image:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectImage.cur");
                    break;
                case ObjectType.Line:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectLine.cur");
                    break;
                case ObjectType.Rectangle:
                    this.Cursor = CreateResourceCursor("Cursors\\ObjectRectangle.cur");
                    break;
                default:
                    this.Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// The property callback registered in the metadata. The property is registered with
        /// DesignerCanvas as owner, so d is expected to be a DesignerCanvas.
        /// </summary>
        protected static void OnCurrentObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DesignerCanvas).OnCurrentObjectChanged(e);
            // Makes WPF re-run the CanExecute handlers, so tool buttons whose enabled state
            // depends on the current tool update right away instead of waiting for the next input
            // event.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
