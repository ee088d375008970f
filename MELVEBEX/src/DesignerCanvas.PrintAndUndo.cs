/*
 * Prints the label and keeps the canvas's undo/redo log. DoPrint copies the printable items
 * through XAML, builds one FixedPage per record or sequence step, and sends the FixedDocument to
 * the chosen print queue through an XpsDocumentWriter. While logging is on, edits are collected
 * into logUndoCurrChanges and committed by StopLogUndoInfo as one group in logUndoChangesChain.
 * logUndoCurrEditIndex points just past the last applied group, and logUndoCurrSavedIndex marks
 * the saved state. Undo and Redo replay groups through RedoChange with logging turned off, and the
 * item event handlers feed new entries into the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media;
using System.Windows.Xps;
using System.IO;
using System.Printing;

using MELVEBEX.Objects;
using Beldator.Helpers;
using Beldator.Utilities;
using Milelix.PixelAlignControl;

namespace MELVEBEX
{
    public partial class DesignerCanvas : Canvas, ISpyInfoChange
    {
        #region Functions.

        /// <summary>
        /// Shows the print dialog, may store the chosen printer settings in labelProperty, then
        /// renders and submits the job. It returns without printing when the dialog is cancelled,
        /// when no printer name is chosen, or when no print queue can be made for that name.
        /// </summary>
        protected void DoPrint()
        {
            UpdateInfoTypes();

            // The last job setting is reused so the dialog reopens with the previous choices. Undo
            // and Redo set lastPrintJobSetting to null when they replay a label property change,
            // so after that a fresh setting is built from labelProperty.
            PrintJobSetting jobSetting = lastPrintJobSetting == null
                ? new PrintJobSetting(labelProperty)
                : lastPrintJobSetting;
            PrintSettingDialog settingDialog = new PrintSettingDialog(jobSetting, theDataManager, HasSequenceData);
            // The dialog result is compared with false, so a false result is what cancels the
            // print.
            if(settingDialog.ShowDialog(this) == false)
                return;
            jobSetting = settingDialog.JobSetting;
            // An empty printer name stops here, before anything is written back to labelProperty.
            if(string.IsNullOrEmpty(jobSetting.PrinterSetting.PrinterName))
                return;

            // 如果需要保存信息, 或者可以直接改变标签信息配置
            if(jobSetting.SaveInfoAfterPrint || string.IsNullOrEmpty(labelProperty.PrinterName))
            {
                // 如果印表機变化，则刷新标签只读属性
                bool printerChanged = (labelProperty.PrinterName != jobSetting.PrinterSetting.PrinterName);

                labelProperty.PrinterName = jobSetting.PrinterSetting.PrinterName;
                // Quality, darkness and speed each overwrite the label value only when the dialog
                // supplied one; a null leaves the label's own value.
                if(jobSetting.PrinterSetting.PrintQuality.HasValue)
                    labelProperty.PrintQuality = jobSetting.PrinterSetting.PrintQuality.Value;
                if(jobSetting.PrinterSetting.PrintDarkness.HasValue)
                    labelProperty.DarknessAdjust = jobSetting.PrinterSetting.PrintDarkness.Value;
                if(jobSetting.PrinterSetting.PrintSpeed.HasValue)
                    labelProperty.SpeedAdjust = jobSetting.PrinterSetting.PrintSpeed.Value;

                // The label properties are refreshed only when the printer name actually changed.
                if(printerChanged)
                    RefreshLabelProperty(true);
            }

            // Create a print queue based on the selected printer name.
            PrintQueue printQ = MyLocalPrinters.GetPrintQueue(jobSetting.PrinterSetting.PrinterName);
            // If no queue can be made, a message is shown and lastPrintJobSetting is left
            // unchanged, so the rejected setting is not remembered.
            if(printQ == null)
            {
                MyMessageBox.Show(this, Properties.Resources.CreatePrinterFailed,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The setting is remembered only once a usable queue exists.
            lastPrintJobSetting = jobSetting;

            // The busy cursor lasts only for the using block and covers building and submitting
            // the whole document.
            using(new OverrideBusyCursor(false))
            {
                // 如果有数剧库数据，我们要取出当前数据库记录位置，以便后面的操作。
                ArrayList printItems = GetPrintItems();
                // originalItems keeps the list returned by GetPrintItems. printItems is replaced
                // by copies below, so the originals are never shifted or stepped, and the
                // copy-back after printing compares the two lists by position.
                ArrayList originalItems = printItems;

                // 添加标签产生的偏移
                // NOTE: 通过XAML方式来复制元素，修改复制的元素偏移，因为Canvas提供的Clone方式并不正确计算顺序叠放关系。
                if(MyLengthHelper.Equals(labelProperty.LeftAdjust, 0.0d) == false ||
                   MyLengthHelper.Equals(labelProperty.TopAdjust, 0.0d) == false)
                {
                    // The offset is applied to XAML copies, never to the live items. Millimetres
                    // become 96-per-inch units as mm × 96 / mmPerInch; with mmPerInch at 25.4, a 2
                    // mm adjustment moves each copy by about 7.56 units.
                    string xamlContent = ItemsToXamlContent(printItems);
                    printItems = XamlContentToItems(xamlContent);
                    // A null result becomes an empty list, so the job still runs and produces
                    // pages with no items.
                    if(printItems == null)
                        printItems = new ArrayList();
                    foreach(DesignerItem item in printItems)
                    {
                        SetLeft(item, GetLeft(item) + labelProperty.LeftAdjust * 96d / LabelProperty.mmPerInch);
                        SetTop(item, GetTop(item) + labelProperty.TopAdjust * 96d / LabelProperty.mmPerInch);
                    }
                }

                // -1 means there is no cached database data; otherwise this is the row to return
                // to. Later branches set it back to -1 once they have settled the row, so the
                // finally block restores the row only on the exception path.
                int savedDataRowIndex = theDataManager.CacheCount > 0 ? theDataManager.CurrentRow : -1;
                try
                {
                    // 建立列印票根
                    PrintTicket printTicket = printQ.UserPrintTicket ?? printQ.DefaultPrintTicket;
                    // Label size in 96-per-inch units. A landscape label swaps width and height
                    // for the media size only; the page canvas below keeps the unswapped size.
                    double labelPixelWidth = labelProperty.LabelWidth * 96d / LabelProperty.mmPerInch;
                    double labelPixelHeight = labelProperty.LabelHeight * 96d / LabelProperty.mmPerInch;
                    if(labelProperty.PrintLandscape)
                        printTicket.PageMediaSize = new PageMediaSize(labelPixelHeight, labelPixelWidth);
                    else
                        printTicket.PageMediaSize = new PageMediaSize(labelPixelWidth, labelPixelHeight);
                    // The copy count goes to the printer through the ticket; the document itself
                    // holds one page per record.
                    printTicket.CopyCount = jobSetting.JobCopies;
                    PrintCapabilities caps = null;
                    // Any failure while reading capabilities is swallowed. A null caps then counts
                    // as supporting everything, so colour, portrait and collation are set without
                    // a check.
                    try
                    {
                        caps = printQ.GetPrintCapabilities();
                    }
                    catch
                    {
                    }
                    if(caps == null || caps.OutputColorCapability.Contains(OutputColor.Color))
                        printTicket.OutputColor = OutputColor.Color;
                    // Orientation is always requested as portrait; landscape is expressed by the
                    // swapped media size instead.
                    if(caps == null || caps.PageOrientationCapability.Contains(PageOrientation.Portrait))
                        printTicket.PageOrientation = PageOrientation.Portrait;
                    // Collation matters only when several copies of a multi-page job are printed.
                    // AutoSeperatePage asks for collated output and its absence asks for
                    // uncollated; if the printer lacks that mode, the ticket keeps its existing
                    // collation.
                    if(jobSetting.JobCopies > 1 && jobSetting.JobPages > 1)
                    {
                        if(jobSetting.AutoSeperatePage &&
                           (caps == null || caps.CollationCapability.Contains(Collation.Collated)))
                        {
                            printTicket.Collation = Collation.Collated;
                        }
                        else if(!jobSetting.AutoSeperatePage &&
                            (caps == null || caps.CollationCapability.Contains(Collation.Uncollated)))
                        {
                            printTicket.Collation = Collation.Uncollated;
                        }
                    }

                    // Clear all printing influce label change info.
                    jobSetting.PrinterSetting.ChangePrintParameters(false);
                    // The ticket's page resolution wins; a null axis falls back to the label DPI.
                    int dpiX = printTicket.PageResolution.X ?? LabelDpiX;
                    int dpiY = printTicket.PageResolution.Y ?? LabelDpiY;
                    // Designer dpi initial with labelDpi. So every item that used setting label dpi.

                    SetLabelDpi(dpiX, dpiY);
                    // Turns off undo logging so that moving records, stepping sequences and
                    // building copies are not recorded. This also queues StopLogUndoInfo at
                    // ApplicationIdle, which puts the log back into the NotStart stage after the
                    // print.
                    EnableLogUndoInfo(false);

                    // StartRecNo is counted from 1, the cache from 0. For example, StartRecNo 3
                    // with JobPages 5 caches five rows starting at index 2 and moves to index 2.
                    if(savedDataRowIndex >= 0)
                    {
                        // 初始化缓存
                        theDataManager.EnsureCache(jobSetting.StartRecNo - 1, jobSetting.JobPages);
                        theDataManager.MoveTo(jobSetting.StartRecNo - 1);
                    }

                    // Each copied PixelAlignControl gets this scaler, so its pixel alignment
                    // follows the printer DPI, not the screen.
                    PixelAlignScaler printScaler = new PixelAlignScaler(null, dpiX, dpiY, labelProperty.PrintLandscape);

                    // 设立文档
                    FixedDocument doc = new FixedDocument();
                    doc.PrintTicket = printTicket;
                    try
                    {
                        // Any exception while naming, such as a file name that is not a valid
                        // element name, is swallowed and leaves the document unnamed.
                        doc.Name = string.IsNullOrEmpty(theLabelFile)
                                       ? "Untitled"
                                       : FileName.GetFilePathWithoutExtension(System.IO.Path.GetFileName(
                                           theLabelFile));
                    }
                    catch
                    {
                    }

                    // 安排每一个记录的页面
                    for(int pageIndex = 0; pageIndex < jobSetting.JobPages; pageIndex++)
                    {
                        // 因为物件的顺序是依照插入/建立顺序，所以简单取得副本的方法就是以XAML来取一次。
                        SystemInfo.NotifyChangeSync();
                        // Each page takes fresh copies of the previous page's items. An element
                        // can sit in only one page canvas, and the copies carry forward any
                        // sequence values stepped on the page before. After the loop, printItems
                        // holds the last page's copies.
                        string xamlContent = ItemsToXamlContent(printItems);
                        printItems = XamlContentToItems(xamlContent);
                        if(printItems == null)
                            printItems = new ArrayList();
                        // 建立页面
                        Canvas pageCanvas = new Canvas();
                        {
                            // The canvas uses the unrotated label size; rotation is applied
                            // through LayoutTransform below.
                            pageCanvas.Width = labelPixelWidth;
                            pageCanvas.Height = labelPixelHeight;
                            pageCanvas.SnapsToDevicePixels = true;

                            foreach(DesignerItem item in printItems)
                            {
                                // Items whose content is not a Control are skipped and do not
                                // appear on the page.
                                Control child = item.Content as Control;
                                if(child != null)
                                {
                                    // BeginInit and EndInit bracket the scaler and info-type
                                    // setup. EndInit runs only after the item has been added to
                                    // the page canvas.
                                    child.BeginInit();
                                    // 初始化控件
                                    if(child is PixelAlignControl)
                                    {
                                        (child as PixelAlignControl).PixelAlignScaler = printScaler;
                                    }

                                    if(child is IItemData)
                                    {
                                        DataProperty dataProperty = GetItemData(item);
                                        if(dataProperty != null)
                                            dataProperty.UpdateInfoType();
                                    }

                                    // Page copies are always added unselected.
                                    item.IsSelected = false;
                                    pageCanvas.Children.Add(item);
                                    child.EndInit();
                                    // ApplyItemData runs after insertion and EndInit. UpdateLayout
                                    // then measures the item at once, so its size is final before
                                    // the page joins the document.
                                    ApplyItemData(item, true);
                                    // 立刻更新大小
                                    item.UpdateLayout();
                                }
                            }

                            // LayoutTransform, unlike RenderTransform, changes the laid-out
                            // bounds. A 90-degree turn of a 100×50 canvas therefore occupies
                            // 50×100 on the page.
                            switch(labelProperty.PrintDirection)
                            {
                            case PrintDirection.RotateLeft90:
                                pageCanvas.LayoutTransform = new RotateTransform(-90.0d);
                                break;
                            case PrintDirection.RotateRight90:
                                pageCanvas.LayoutTransform = new RotateTransform(90.0d);
                                break;
                            case PrintDirection.Rotate180:
                                pageCanvas.LayoutTransform = new RotateTransform(180.0d);
                                break;
                            default:
                                break;
                            }
                        }

                        // 依照页面建立PAGE
                        PageContent pageContent = new PageContent();
                        {
                            // 建立FixedPage
                            FixedPage fixedPage = new FixedPage();
                            // The media size was set above, so Value is present. For landscape
                            // labels these dimensions are already swapped.
                            fixedPage.Width = printTicket.PageMediaSize.Width.Value;
                            fixedPage.Height = printTicket.PageMediaSize.Height.Value;
                            fixedPage.ContentBox = new Rect(0, 0, fixedPage.Width, fixedPage.Height);
                            fixedPage.BleedBox = new Rect(0, 0, fixedPage.Width, fixedPage.Height);
                            {
                                fixedPage.Children.Add(pageCanvas);
                                pageContent.Child = fixedPage;

                                // 将FixedPage加入文档
                                doc.Pages.Add(pageContent);

                                // 移动到下一笔数据
                                if(jobSetting.SaveInfoAfterPrint || pageIndex + 1 < jobSetting.JobPages)
                                {
                                    // The database row moves only when cached data existed at the
                                    // start of the job.
                                    if(savedDataRowIndex >= 0)
                                        theDataManager.MoveNext();
                                    if(HasSequenceData)
                                    {
                                        // Only items whose data carries the SequenceData info type
                                        // are stepped; other items keep their value.
                                        foreach(DesignerItem item in printItems)
                                        {
                                            DataProperty dataProperty = GetItemData(item);
                                            if(dataProperty != null &&
                                               dataProperty.HasInfoType(InfoChangeType.SequenceData))
                                                dataProperty.StepNext();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if(jobSetting.SaveInfoAfterPrint)
                    {
                        // Logging resumes here so that the copied-back sequence values become an
                        // undo group through item_SequenceChanged. StartLogUndoInfo opens that
                        // group and commits it at ApplicationIdle.
                        EnableLogUndoInfo(true);
                        // When saving, the database stays on the advanced record, so the finally
                        // block must not move it back.
                        savedDataRowIndex = -1;
                        // Copy back print result
                        if(HasSequenceData && originalItems.Count == printItems.Count)
                        {
                            for(int index = 0; index < originalItems.Count; index++)
                            {
                                DesignerItem a = originalItems[index] as DesignerItem;
                                DataProperty dataPropA = GetItemData(a);
                                if(dataPropA != null && dataPropA.HasInfoType(InfoChangeType.SequenceData))
                                {
                                    DataProperty dataPropB = GetItemData(printItems[index] as DesignerItem);
                                    if(dataPropB != null && dataPropB.HasInfoType(InfoChangeType.SequenceData))
                                    {
                                        string oldValue = dataPropA.DataValue;
                                        dataPropA.DataValue = dataPropB.DataValue;
                                        // Records the old-to-new change as an undo entry; nothing
                                        // is recorded if the value did not change.
                                        item_SequenceChanged(a, oldValue);
                                    }
                                }
                            }
                            SystemInfo.NotifyChange(InfoChangeType.SequenceData);
                        }
                    }
                    else if(savedDataRowIndex >= 0)
                    {
                        // Without saving, the row is put back and the marker cleared, so the
                        // finally block does not restore it a second time.
                        theDataManager.MoveTo(savedDataRowIndex);
                        savedDataRowIndex = -1;
                        SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
                    }

                    // 送交打印
                    XpsDocumentWriter docWriter = PrintQueue.CreateXpsDocumentWriter(printQ);
                    // Writing happens in the try block, so a failure is reported by the catch
                    // below; the finally block then releases the queue and restores the row.
                    docWriter.Write(doc, printTicket);
                }
                catch(Exception ex)
                {
                    // BeginInvoke because MessageBox.ShowDialog method can not be used from within the
                    // context of an asynchronous operation.
                    Dispatcher.BeginInvoke((Action)
                                           (() =>
                                            MyMessageBox.Show(this,
                                                              string.Format(Properties.Resources.PrintUnknownError,
                                                                            ex.Message),
                                                              MessageBoxButton.OK, MessageBoxImage.Hand)));
                    // The finally block still runs after this return.
                    return;
                }
                finally
                {
                    // The queue is disposed on success and on failure alike.
                    if(printQ != null)
                        printQ.Dispose();
                    // Only the exception path reaches here with a row still saved, because both
                    // success paths set the marker to -1.
                    if(savedDataRowIndex >= 0)
                    {
                        theDataManager.MoveTo(savedDataRowIndex);
                        SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
                    }
                    // I'd like the Designer window go forward
                    Window.GetWindow(this).Activate();
                }
            }
        }

        #endregion

        #region LogUndo

        /// <summary>
        /// The content counts as changed whenever the edit position differs from the saved
        /// position. For example, after saving at 3 and undoing to 2 it is changed, and redoing to
        /// 3 makes it unchanged again. The setter only accepts false, which marks the current
        /// position as saved; a saved index of -1 can never match again.
        /// </summary>
        public bool ContentIsChanged
        {
            get { return logUndoCurrEditIndex != logUndoCurrSavedIndex; }
            protected set
            {
                if(value == false)
                    logUndoCurrSavedIndex = logUndoCurrEditIndex;
            }
        }

        public bool CanUndo
        {
            // There is nothing to undo before the first group or when no chain exists yet.
            get { return logUndoChangesChain == null ? false : (logUndoCurrEditIndex > 0); }
        }

        /// <summary>
        /// Reverts the group just before logUndoCurrEditIndex and returns false if there is none.
        /// The affected items are then refreshed and the ones it put back are reselected.
        /// </summary>
        public bool Undo()
        {
            if(!CanUndo)
                return false;

            new OverrideBusyCursor(true);

            // Replaying fires the same create, delete and property handlers that record changes,
            // so logging must be off first or the undo would log itself.
            EnableLogUndoInfo(false);
            // The edit index points past the last applied group, so it is decremented before
            // indexing. Redo does the reverse: it reads at the index, then increments.
            logUndoCurrEditIndex--;
            LogUndoItemType undoItemType = LogUndoItemType.None;
            ArrayList undoGroup = logUndoChangesChain[logUndoCurrEditIndex] as ArrayList;
            Dictionary<DesignerItem, bool> changedItems = new Dictionary<DesignerItem, bool>();
            Dictionary<DesignerItem, bool> toggleSelectItems = new Dictionary<DesignerItem, bool>();
            // Undo in traversal by reverse sequence
            for(int index = undoGroup.Count - 1; index >= 0; index--)
            {
                LogUndoItemType itemType;
                DesignerItem changedItem = RedoChange(undoGroup[index] as LogUndoItem, true, out itemType);
                undoItemType |= itemType;
                if(changedItem != null)
                {
                    // The dictionaries act as sets, so an item touched by several entries is
                    // refreshed only once.
                    changedItems[changedItem] = true;
                    if((itemType & LogUndoItemType.SelectItem) != 0)
                        toggleSelectItems[changedItem] = true;
                }
            }

            if((undoItemType & LogUndoItemType.LabelProperty) != 0)
            {
                // Dropping the cached print setting makes the next print dialog start from the
                // restored label properties.
                lastPrintJobSetting = null;
                RefreshLabelProperty(false);
            }

            foreach(DesignerItem item in changedItems.Keys)
            {
                ApplyItemData(item, false);
            }

            UpdateInfoTypes();
            if(toggleSelectItems.Count > 0)
                SelectSelected(toggleSelectItems.Keys, true);

            return true;
        }

        public bool CanRedo
        {
            // A redo is possible while groups remain at or after the edit index; a new commit
            // truncates them.
            get { return logUndoChangesChain == null ? false : (logUndoCurrEditIndex < logUndoChangesChain.Count); }
        }

        /// <summary>
        /// Applies the group at logUndoCurrEditIndex in recorded order, then moves the index
        /// forward. The follow-up refresh steps are the same as in Undo.
        /// </summary>
        public bool Redo()
        {
            if(!CanRedo)
                return false;

            new OverrideBusyCursor(true);

            EnableLogUndoInfo(false);
            LogUndoItemType undoItemType = LogUndoItemType.None;
            ArrayList undoGroup = logUndoChangesChain[logUndoCurrEditIndex] as ArrayList;

            Dictionary<DesignerItem, bool> changedItems = new Dictionary<DesignerItem, bool>();
            Dictionary<DesignerItem, bool> toggleSelectItems = new Dictionary<DesignerItem, bool>();
            for(int index = 0; index < undoGroup.Count; index++)
            {
                LogUndoItemType itemType;
                DesignerItem changedItem = RedoChange(undoGroup[index] as LogUndoItem, false, out itemType);
                undoItemType |= itemType;
                if(changedItem != null)
                {
                    changedItems[changedItem] = true;
                    if((itemType & LogUndoItemType.SelectItem) != 0)
                        toggleSelectItems[changedItem] = true;
                }
            }

            logUndoCurrEditIndex++;

            if((undoItemType & LogUndoItemType.LabelProperty) != 0)
            {
                lastPrintJobSetting = null;
                RefreshLabelProperty(false);
            }

            foreach(DesignerItem item in changedItems.Keys)
            {
                ApplyItemData(item, false);
            }

            UpdateInfoTypes();
            if(toggleSelectItems.Count > 0)
                SelectSelected(toggleSelectItems.Keys, true);

            return true;
        }

        /// <summary>
        /// Applies one log entry in the direction given by undo and returns the affected
        /// DesignerItem, or null when the entry belongs to the label or data manager. itemType
        /// reports a selection, label-property or data-manager effect so the caller can refresh.
        /// Create and delete entries mirror each other: undoing a create removes the item, and
        /// undoing a delete reinserts it.
        /// </summary>
        protected DesignerItem RedoChange(LogUndoItem undoItem, bool undo, out LogUndoItemType itemType)
        {
            itemType = LogUndoItemType.None;
            if(undoItem is LogUndoItemCreate)
            {
                DesignerItem item = (undoItem as LogUndoItemCreate).Item;
                int index = (undoItem as LogUndoItemCreate).Index;
                if(undo)
                {
                    // item_Deleted runs while the item is still a child so GetItemIndex can find
                    // it; with logging off it records nothing. The removed item leaves the
                    // selection too.
                    item_Deleted(item);
                    DeselectItem(item);
                    Children.Remove(item);
                }
                else
                {
                    // A reinserted item is marked selected and flagged, so the caller passes it to
                    // SelectSelected.
                    item.IsSelected = true;
                    itemType |= LogUndoItemType.SelectItem;

                    // The item goes back at its recorded index, which restores its stacking order.
                    // item_Created then reattaches handlers and the scaler; with logging off it
                    // records nothing.
                    InsertItem(index, item);
                    item_Created(item);
                }
                return item;
            }
            else if(undoItem is LogUndoItemDelete)
            {
                DesignerItem item = (undoItem as LogUndoItemDelete).Item;
                int index = (undoItem as LogUndoItemDelete).Index;
                if(undo)
                {
                    item.IsSelected = true;
                    itemType |= LogUndoItemType.SelectItem;

                    InsertItem(index, item);
                    item_Created(item);
                }
                else
                {
                    item_Deleted(item);
                    DeselectItem(item);
                    Children.Remove(item);
                }
                return item;
            }
            else if(undoItem is LogUndoPropChange)
            {
                LogUndoPropChange undoPropChange = undoItem as LogUndoPropChange;
                // Property entries hold both values, so one entry serves both directions.
                if(undo)
                    undoPropChange.Object.SetValue(undoPropChange.Property, undoPropChange.OldValue);
                else
                    undoPropChange.Object.SetValue(undoPropChange.Property, undoPropChange.NewValue);

                if(undoPropChange.Object is DesignerItem)
                {
                    // The owning item is resolved in order: the changed object itself, the owner
                    // stored in the entry, then the parent of a changed control. A control whose
                    // parent is not a DesignerItem yields null.
                    return undoPropChange.Object as DesignerItem;
                }
                else if(undoPropChange is LogUndoOwnerItem)
                {
                    return (undoPropChange as LogUndoOwnerItem).Item;
                }
                else if(undoPropChange.Object is Control)
                {
                    Control control = undoPropChange.Object as Control;
                    return control.Parent as DesignerItem;
                }
                else if(undoPropChange.Object is LabelProperty)
                    itemType |= LogUndoItemType.LabelProperty;
                else if(undoPropChange.Object is DataManager)
                    itemType |= LogUndoItemType.DataManager;
            }

            return null;
        }

        #region Process

        /// <summary>
        /// Enabling resumes Logging only if a change list is still open, and otherwise returns to
        /// NotStart. Disabling queues a single StopLogUndoInfo at ApplicationIdle. Because the
        /// stage is then not Logging, that stop discards any open list unless logging was enabled
        /// again before it runs.
        /// </summary>
        protected void EnableLogUndoInfo(bool enable)
        {
            if(enable)
            {
                logUndoStage = logUndoCurrChanges == null ? LogUndoStage.NotStart : LogUndoStage.Logging;
            }
            else if(logUndoStage != LogUndoStage.Disable)
            {
                logUndoStage = LogUndoStage.Disable;
                // Sync undo info after property changing back.
                Dispatcher.BeginInvoke((Action)(() => StopLogUndoInfo()), DispatcherPriority.ApplicationIdle);
            }
        }

        protected bool StartLogUndoInfo()
        {
            return StartLogUndoInfo(true);
        }

        /// <summary>
        /// A group is opened only from NotStart; the result is true whenever the stage ends up
        /// Logging, including an already open group. With autoCommit, the group is committed at
        /// ApplicationIdle, so all changes in one burst of dispatcher work become one undo step.
        /// Without it, the group stays open until StopLogUndoInfo is called.
        /// </summary>
        protected bool StartLogUndoInfo(bool autoCommit)
        {
            if(logUndoStage == LogUndoStage.NotStart)
            {
                logUndoStage = LogUndoStage.Logging;
                logUndoCurrChanges = new ArrayList();
                if(autoCommit)
                {
                    // Sync undo info after property changing back.
                    Dispatcher.BeginInvoke((Action)(() => StopLogUndoInfo()), DispatcherPriority.ApplicationIdle);
                }
            }
            return logUndoStage == LogUndoStage.Logging;
        }

        /// <summary>
        /// Starts a drag as one open undo group and snapshots each selected item's rectangle. It
        /// returns false with no selection or when logging is disabled. Only the first call takes a
        /// snapshot; later calls during the same drag keep it.
        /// </summary>
        public bool StartLogItemDragging()
        {
            if(SelectedCount <= 0)
                return false;
            if(!StartLogUndoInfo(false))
                return false;
            if(logUndoDraggingItems == null)
            {
                logUndoDraggingItems = new Dictionary<DesignerItem, ItemDraggingChangedInfo>();
                foreach(DesignerItem item in SelectedItems)
                {
                    ItemDraggingChangedInfo info = new ItemDraggingChangedInfo();
                    info.OriginalRect = new Rect(GetLeft(item), GetTop(item), item.Width, item.Height);
                    // See designerItem_PropertyChanged for more.
                    info.ChangedFlags = 0;
                    logUndoDraggingItems[item] = info;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns the drag snapshot into property entries and commits them as one group. Each
        /// dimension is logged only if its flag bit was set during the drag and its final value
        /// differs from the snapshot. For example, a purely horizontal move sets bit 1 and logs a
        /// single Left change from the original to the final value.
        /// </summary>
        public bool StopLogItemDragging(bool Canceled)
        {
            if(logUndoDraggingItems == null)
                return false;
            if(StartLogUndoInfo())
            {
                foreach(KeyValuePair<DesignerItem, ItemDraggingChangedInfo> pair in logUndoDraggingItems)
                {
                    if(pair.Value.ChangedFlags != 0)
                    {
                        // Bits 1, 2, 4 and 8 stand for Left, Top, Width and Height and are set by
                        // designerItem_PropertyChanged.
                        if((pair.Value.ChangedFlags & 1) != 0 &&
                           GetLeft(pair.Key) != pair.Value.OriginalRect.Left)
                            AddLogUndoItem(new LogUndoPropChange(pair.Key, Canvas.LeftProperty, pair.Value.OriginalRect.Left,
                                                                 GetLeft(pair.Key)));
                        if((pair.Value.ChangedFlags & 2) != 0 &&
                           GetTop(pair.Key) != pair.Value.OriginalRect.Top)
                            AddLogUndoItem(new LogUndoPropChange(pair.Key, Canvas.TopProperty,
                                                                 pair.Value.OriginalRect.Top, GetTop(pair.Key)));
                        if((pair.Value.ChangedFlags & 4) != 0 &&
                           pair.Key.Width != pair.Value.OriginalRect.Width)
                            AddLogUndoItem(new LogUndoPropChange(pair.Key, FrameworkElement.WidthProperty,
                                                                 pair.Value.OriginalRect.Width, pair.Key.Width));
                        if((pair.Value.ChangedFlags & 8) != 0 &&
                           pair.Key.Height != pair.Value.OriginalRect.Height)
                            AddLogUndoItem(new LogUndoPropChange(pair.Key, FrameworkElement.HeightProperty,
                                                                 pair.Value.OriginalRect.Height, pair.Key.Height));
                    }
                }
            }
            // Runs even if logging could not start, so the snapshot is always released.
            StopLogUndoInfo();
            return true;
        }

        /// <summary>
        /// Commits the open group if it is Logging and holds entries, then always resets to
        /// NotStart. Empty groups are dropped.
        /// </summary>
        protected void StopLogUndoInfo()
        {
            if(logUndoStage == LogUndoStage.Logging)
            {
                if(logUndoCurrChanges.Count > 0)
                {
                    // remove the tailing outdated info
                    if(logUndoCurrEditIndex < logUndoChangesChain.Count)
                        logUndoChangesChain.RemoveRange(logUndoCurrEditIndex, logUndoChangesChain.Count - logUndoCurrEditIndex);
                    // Can not redo to this saved point.
                    if(logUndoCurrSavedIndex > logUndoCurrEditIndex)
                        logUndoCurrSavedIndex = -1;
                    logUndoChangesChain.Add(logUndoCurrChanges);
                    logUndoCurrEditIndex++;
                    // remove exceed info
                    if(logUndoCurrEditIndex > logUndoChainCapacity)
                    {
                        if(logUndoCurrSavedIndex == 0)
                            logUndoCurrSavedIndex = -1;
                        else if(logUndoCurrSavedIndex > 0)
                            logUndoCurrSavedIndex--;
                        logUndoChangesChain.RemoveAt(0);
                        logUndoCurrEditIndex--;
                    }
                }
            }
            logUndoStage = LogUndoStage.NotStart;
            logUndoCurrChanges = null;
            logUndoDraggingItems = null;

            // Makes WPF query CanExecute again, so undo and redo commands pick up the new state.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Setting NotStart first makes StopLogUndoInfo discard, not commit, any open group. The
        /// fresh chain with both indices at 0 reports no undo, no redo and no change.
        /// </summary>
        protected void ClearLogUndoInfo()
        {
            logUndoStage = LogUndoStage.NotStart;
            StopLogUndoInfo();
            logUndoChangesChain = new ArrayList();
            logUndoCurrSavedIndex = 0;
            logUndoCurrEditIndex = 0;
            logUndoDraggingItems = null;
        }

        /// <summary>
        /// Entries are ignored unless a group is Logging, so callers call StartLogUndoInfo first.
        /// </summary>
        protected void AddLogUndoItem(LogUndoItem undoItem)
        {
            if(logUndoStage == LogUndoStage.Logging)
                logUndoCurrChanges.Add(undoItem);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Hooks a newly added item into tracking and logs its creation. It must run while the item
        /// is already a child, so GetItemIndex records its real position for a later reinsert.
        /// </summary>
        protected void item_Created(DesignerItem item)
        {
            // Explicit bind
            if(item.Content is PixelAlignControl)
                (item.Content as PixelAlignControl).PixelAlignScaler = labelScaler;
            // Update data info
            DataProperty dataProperty = GetItemData(item);
            if(dataProperty != null)
                dataProperty.UpdateInfoType();
            // Add prop change tracking event handlers
            item.PropertyChanged += designerItem_PropertyChanged;
            {
                IItemContent itemContent = item.Content as IItemContent;
                if(itemContent != null)
                    itemContent.PropertyChanged += item_PropertyChanged;
            }
            // Add New Log Undo Item
            if(StartLogUndoInfo())
            {
                int itemIndex = GetItemIndex(item);
                AddLogUndoItem(new LogUndoItemCreate(item, itemIndex));
            }
        }

        /// <summary>
        /// Unhooks the tracking handlers, releases the scaler and logs the deletion with the item's
        /// current index.
        /// </summary>
        protected void item_Deleted(DesignerItem item)
        {
            // Remove prop change tracking event handlers
            item.PropertyChanged -= designerItem_PropertyChanged;
            {
                IItemContent itemContent = item.Content as IItemContent;
                if(itemContent != null)
                    itemContent.PropertyChanged -= item_PropertyChanged;
            }
            if(item.Content is PixelAlignControl)
                (item.Content as PixelAlignControl).PixelAlignScaler = null;
            // Add Delete Log Undo Item
            if(StartLogUndoInfo())
            {
                int itemIndex = GetItemIndex(item);
                AddLogUndoItem(new LogUndoItemDelete(item, itemIndex));
            }
        }

        /// <summary>
        /// Read-only properties are ignored because they cannot be set back. During a drag,
        /// geometry changes on snapshotted items only set flag bits and are logged once when the
        /// drag stops. Any other property on a dragged item is logged at once. Items outside the
        /// snapshot are logged as usual.
        /// </summary>
        protected void designerItem_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.Property.ReadOnly)
                return;

            // Trace item dragging information
            if(logUndoDraggingItems != null)
            {
                DesignerItem item = sender as DesignerItem;
                if(logUndoDraggingItems.ContainsKey(item))
                {
                    ItemDraggingChangedInfo draggingInfo = logUndoDraggingItems[item];
                    if(e.Property == Canvas.LeftProperty)
                    {
                        draggingInfo.ChangedFlags |= 1;
                        // An open in-place editor follows the item as it moves or resizes.
                        if(InPlaceEdit && inPlaceItem == item)
                            Canvas.SetLeft(inPlaceTextBox, (double)e.NewValue);
                    }
                    else if(e.Property == Canvas.TopProperty)
                    {
                        draggingInfo.ChangedFlags |= 2;
                        if(InPlaceEdit && inPlaceItem == item)
                            Canvas.SetTop(inPlaceTextBox, (double)e.NewValue);
                    }
                    else if(e.Property == Control.WidthProperty)
                    {
                        draggingInfo.ChangedFlags |= 4;
                        if(InPlaceEdit && inPlaceItem == item)
                            inPlaceTextBox.Width = (double)e.NewValue;
                    }
                    else if(e.Property == Control.HeightProperty)
                    {
                        draggingInfo.ChangedFlags |= 8;
                        if(InPlaceEdit && inPlaceItem == item)
                            inPlaceTextBox.Height = (double)e.NewValue;
                    }
                    else
                    {
                        item_PropertyChanged(sender, e);
                    }
                    return;
                }
            }

            item_PropertyChanged(sender, e);
        }

        protected void item_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.Property.ReadOnly)
                return;
            // Every change becomes its own entry; the auto-commit at ApplicationIdle groups them
            // into one step.
            if(sender is DependencyObject && StartLogUndoInfo())
            {
                AddLogUndoItem(new LogUndoPropChange(sender as DependencyObject, e.Property, e.OldValue, e.NewValue));
            }
        }

        /// <summary>
        /// Logs a sequence value change for an item and returns whether the value changed. Null and
        /// empty count as equal, so a change from "" to null returns false and logs nothing. It
        /// returns true even when logging is off and no entry is added.
        /// </summary>
        protected bool item_SequenceChanged(DesignerItem item, string oldValue)
        {
            DataProperty itemData = GetItemData(item);
            if(null == itemData)
                return false;
            var curValue = itemData.DataValue;
            if((oldValue ?? string.Empty) == (curValue ?? string.Empty))
                return false;
            if(StartLogUndoInfo())
            {
                AddLogUndoItem(new LogUndoOwnedPropChange(itemData, DataProperty.DataValueProperty, oldValue, curValue, item));
            }
            return true;
        }

        #endregion

        #region Size & Position

        public Rect GetRect(DesignerItem item)
        {
            // Canvas Left and Top are NaN for an item that was never positioned, and Width and
            // Height are NaN when not set explicitly.
            return new Rect(GetLeft(item), GetTop(item), item.Width, item.Height);
        }

        public Point GetPos(DesignerItem item)
        {
            return new Point(GetLeft(item), GetTop(item));
        }

        public Size GetSize(DesignerItem item)
        {
            return new Size(item.Width, item.Height);
        }

        public void SetPos(DesignerItem item, double left, double top)
        {
            SetLeft(item, left);
            SetTop(item, top);
        }

        public void SetLeft(DesignerItem item, double left)
        {
            Canvas.SetLeft(item, left);
        }

        public void SetTop(DesignerItem item, double top)
        {
            Canvas.SetTop(item, top);
        }

        public void SetSize(DesignerItem item, double width, double height)
        {
            item.Width = width;
            item.Height = height;
        }

        public void SetWidth(DesignerItem item, double width)
        {
            item.Width = width;
        }

        public void SetHeight(DesignerItem item, double height)
        {
            item.Height = height;
        }

        /// <summary>
        /// Does nothing when both values are null. Otherwise it sends only the given dimensions
        /// through ChangePosition, so the default-size minimum still applies.
        /// </summary>
        public void ChangeDimension(DesignerItem item, double? width, double? height)
        {
            if(width == null && height == null)
                return;
            ItemPositionChangeInfo changeInfo = new ItemPositionChangeInfo(true);
            changeInfo.NewWidth = width;
            changeInfo.NewHeight = height;
            ChangePosition(item, changeInfo);
        }

        /// <summary>
        /// The change is applied to the content control first, because content may change its own
        /// size. For IObjectSize content, a requested or current size below the default is raised
        /// and applied again. For example, with no new width, item.Width 20 and a default width of
        /// 30, NewWidth becomes 30. Canvas position and size are set last.
        /// </summary>
        public void ChangePosition(DesignerItem item, ItemPositionChangeInfo changeInfo)
        {
            // Content even create self UI in Loaded event, here primary update which we need.(Because overvalue item and propertyGrid's value)
            // Why not only in item.Loaded: ObjectText, override UpdateUI to create text, it invoked by chagne Bold,Italic...properties.
            ChangePosition(item.Content as Control, changeInfo);

            if(item.Content is IObjectSize)
            {
                // Update size for Resource
                Size defSize;
                Size miniSize = new Size();
                if(CalcItemSizes(item.Content as Control, out defSize, ref miniSize))
                {
                    bool sizeChanged = false;
                    if((changeInfo.NewWidth ?? item.Width) < defSize.Width)
                    {
                        changeInfo.NewWidth = defSize.Width;
                        sizeChanged = true;
                    }
                    if((changeInfo.NewHeight ?? item.Height) < defSize.Height)
                    {
                        changeInfo.NewHeight = defSize.Height;
                        sizeChanged = true;
                    }
                    if(sizeChanged)
                        ChangePosition(item.Content as Control, changeInfo);
                }
            }

            // Update dimension last because ObjectText will try change self size.(eg. Set FormatString property)
            if(changeInfo.NewX != null)
            {
                this.SetLeft(item, (double)changeInfo.NewX);
            }
            if(changeInfo.NewY != null)
            {
                this.SetTop(item, (double)changeInfo.NewY);
            }
            if(changeInfo.NewWidth != null)
            {
                this.SetWidth(item, (double)changeInfo.NewWidth);
            }
            if(changeInfo.NewHeight != null)
            {
                this.SetHeight(item, (double)changeInfo.NewHeight);
            }
        }

        public void BetterPosition(DesignerItem item)
        {
            BetterPosition(item, true);
        }

        /// <summary>
        /// Grows an item so it is at least its content's default size; the item never shrinks.
        /// Content that does not implement IObjectSize is left alone. When ownerCalcSize is true
        /// and the content computes its own size, OwnerCalcSize may adjust the current size first.
        /// UpdateItemSize applies the result.
        /// </summary>
        public void BetterPosition(DesignerItem item, bool ownerCalcSize)
        {
            IObjectSize sizeControl = item.Content as IObjectSize;
            // Calc: minSize.Width <= Width, minSize.Height <= Height;
            if(sizeControl == null)
                return;
            Size curSize = GetSize(item);
            if(ownerCalcSize && sizeControl is IOwnerCalcSize)
                OwnerCalcSize(sizeControl as Control, ref curSize);

            Size defSize, minSize;
            minSize = new Size();
            if(CalcItemSizes(sizeControl as Control, out defSize, ref minSize))
            {
                if(curSize.Width < defSize.Width)
                    curSize.Width = defSize.Width;
                if(curSize.Height < defSize.Height)
                    curSize.Height = defSize.Height;
            }
            UpdateItemSize(item, curSize.Width, curSize.Height);
        }
        #endregion

        #endregion
    }
}
