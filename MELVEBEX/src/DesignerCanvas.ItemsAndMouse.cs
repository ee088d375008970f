/*
 * Creates, clones, deletes, refreshes and resizes the DesignerItem children of the canvas, and
 * turns mouse input into rubber-band selection, click-or-drag item creation and Ctrl-drag copying.
 * The rubber-band Rectangle is also kept in Children, so every item helper filters by DesignerItem
 * and item indexes count only those. The mouse handlers share the fields rubberband, startPoint,
 * endPoint and dragContent: a press sets them, a move reads them, and a release or lost capture
 * clears them through HideRubberband. Sizes given in the content's own axes pass through
 * GetRotatedSize, ChangePosition or OwnerCalcSize, which swap width and height for content rotated
 * by 90 or 270 degrees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Printing;
using MELVEBEX.Objects;
using Beldator.Helpers;
using Milelix.PixelAlignControl;

namespace MELVEBEX
{
    public partial class DesignerCanvas : Canvas, ISpyInfoChange
    {

        #region Create Item
        /// <summary>
        /// Passes a zero-size rectangle, so the Rect overload treats both dimensions as 2 or less
        /// and falls back to the sizes computed by CalcItemSizes.
        /// </summary>
        protected DesignerItem CreateItem(ObjectType type, Point pos)
        {
            return CreateItem(type, new Rect(pos, pos));
        }
        /// <summary>
        /// Returns null, with nothing added, for a type not in the switch or when image selection
        /// yields no file. The content stays between BeginInit and EndInit while it is wrapped,
        /// given data, added to Children, selected and reported through item_Created; the final
        /// size is applied only after EndInit.
        /// </summary>
        protected DesignerItem CreateItem(ObjectType type, Rect pos)
        {
            Control newItem = null;
            switch (type)
            {
            case ObjectType.Barcode1D:
                newItem = new Objects.Barcode1DEncoding();
                break;
            case ObjectType.Barcode2D:
                newItem = new Objects.Barcode2DQrCode();
                break;
            case ObjectType.PDF417:
                newItem = new Objects.Barcode2DPDF417();
                break;
            case ObjectType.Text:
                newItem = new Objects.FullTextBlock();
                break;
            case ObjectType.Image:
                // A null or empty result leaves newItem null, so cancelling the file choice
                // creates no item.
                string imageFile = BitmapHelper.SelectImageFile(null, null);
                if (!string.IsNullOrEmpty(imageFile))
                {
                    newItem = new Objects.ObjectImage(imageFile);
                }
                break;
            case ObjectType.Line:
                newItem = new Objects.ObjectLine();
                break;
            case ObjectType.Rectangle:
                newItem = new Objects.ObjectRectangle();
                break;
            }
            if (newItem == null)
            {
                return null;
            }

            newItem.BeginInit();

            DesignerItem item = new DesignerItem();
            item.Content = newItem;

            if (newItem is IFontFamily)
            {
                // Any exception from assigning the default font is swallowed, and the content
                // keeps whatever font it already had.
                try
                {
                    newItem.FontFamily = MyFontFamily.Default.FontFamily;
                }
                catch
                {
                }
            }

            if (newItem is IItemData)
            {
                // For content without its own data this is the shared default DataProperty; the
                // size ApplyShownData reports is discarded because the final size is computed
                // below.
                DataProperty data = GetItemData(item);
                Size? shownSize = null;
                (newItem as IItemData).ApplyShownData(data.ShownValue, ref shownSize);
            }

            // A provisional size from the requested rectangle, so the item has a size when it is
            // added and selected.
            SetSize(item, pos.Width, pos.Height);

            this.Children.Add(item);
            SelectItem(item);
            item_Created(item);

            newItem.EndInit();

            Size minSize = pos.Size, preferSize;
            // The locals are passed by position: the local preferSize fills CalcItemSizes' minimum
            // slot (3×3 unless IObjectSize changes it), and minSize, seeded with pos.Size, fills
            // its preferred slot. For a plain click pos is 0×0, that seed becomes 8×6, and content
            // without IObjectSize is created 8×6.
            CalcItemSizes(newItem, out preferSize, ref minSize);

            Size newSize = pos.Size;
            Point newPos = pos.TopLeft;
            // A dimension of 2 or less counts as not dragged and takes minSize; a larger dimension
            // is only enlarged to preferSize, never shrunk. Example: a 1×50 drag on content
            // without IObjectSize gives width 8 and keeps height 50.
            if (pos.Width <= 2)
            {
                newSize.Width = minSize.Width;
            }
            else if (newSize.Width < preferSize.Width)
            {
                newSize.Width = preferSize.Width;
            }
            if (pos.Height <= 2)
            {
                newSize.Height = minSize.Height;
            }
            else if (newSize.Height < preferSize.Height)
            {
                newSize.Height = preferSize.Height;
            }

            SetPos(item, newPos.X, newPos.Y);
            // Owner-calculated content may replace the requested size; ChangeDimension handles the
            // swap for rotated content.
            if (newItem is IOwnerCalcSize)
            {
                ChangeDimension(newItem, ref newSize);
            }
            SetSize(item, newSize.Width, newSize.Height);

            // Pulls the item back inside the canvas when the requested rectangle reached past an
            // edge.
            FitItemInView(item);
            UpdateInfoTypes();
            return item;
        }
        #endregion

        #region Clone
        /// <summary>
        /// Deserializes the XAML under a busy cursor and places the result relative to ptMouse.
        /// </summary>
        public bool CloneItems(string itemsXaml, Point ptMouse)
        {
            using (new OverrideBusyCursor())
            {
                ArrayList items = XamlContentToItems(itemsXaml);
                return CloneItems(items, ptMouse);
            }
        }
        /// <summary>
        /// Adds deserialized items as a new selection and returns false only for a null or empty
        /// list. With a mouse point, every item moves by the distance from the anchor to that
        /// point. The anchor is a trailing Point? entry, as appended during a Ctrl-drag press, or
        /// else the centre of the items' bounds. Example: anchor (100,80) and mouse (150,120) give
        /// offset (-50,-40), so an item at (10,10) lands at (60,50).
        /// </summary>
        protected bool CloneItems(ArrayList items, Point? ptMouse)
        {
            if (items == null || items.Count <= 0)
            {
                return false;
            }

            DeselectAll();

            Point? cloneOffset = null;
            if (ptMouse != null)
            {
                // A Point stored in the ArrayList is boxed, and the nullable type test matches the
                // boxed Point.
                if (items[items.Count - 1] is Point?)
                {
                    cloneOffset = items[items.Count - 1] as Point?;
                }
                else
                {
                    cloneOffset = GetItemsBoundRect(items).Center();
                }
                cloneOffset = new Point(cloneOffset.Value.X - ptMouse.Value.X,
                    cloneOffset.Value.Y - ptMouse.Value.Y);
            }

            // Entries that are not DesignerItem, such as the trailing anchor point, are skipped.
            foreach (object item in items)
            {
                if (item is DesignerItem)
                {
                    DesignerItem newItem = item as DesignerItem;
                    if (newItem.Content != null && newItem.Content is IItemContent)
                    {
                        Control newContent = newItem.Content as Control;
                        if (newContent != null)
                        {
                            newContent.BeginInit();

                            double left = Canvas.GetLeft(newItem);
                            double top = Canvas.GetTop(newItem);

                            // 如果没有鼠标拖拽点相对位置信息，避免坐标重复
                            if (cloneOffset == null)
                            {
                                // Only the exact top-left corner is compared, within
                                // MyLengthHelper's tolerance, and the loop keeps stepping
                                // diagonally by the same amount past every occupied corner.
                                while (FindItemInPos(left, top) != null)
                                {
                                    left += 7.559055118110237;
                                    top += 7.559055118110237;
                                }
                            }
                            else
                            {
                                left -= cloneOffset.Value.X;
                                top -= cloneOffset.Value.Y;
                            }
                            SetPos(newItem, left, top);

                            // Cleared before SelectItem so the clone, which may carry a selected
                            // state from serialization, is treated as newly selected and joins the
                            // selection.
                            newItem.IsSelected = false;
                            this.Children.Add(newItem);
                            SelectItem(newItem, true);
                            item_Created(newItem);

                            newContent.EndInit();

                            // Data is applied after EndInit so the content is initialized; the
                            // size it reports replaces the cloned size.
                            ApplyItemData(newItem, true);
                        }
                    }
                }
            }

            UpdateInfoTypes();
            return true;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Does nothing with no selection. Each selected item is reported to item_Deleted before
        /// removal, then the last DesignerItem left in Children order, the topmost, is selected so
        /// the canvas keeps a selection whenever items remain.
        /// </summary>
        protected void DeleteSelected()
        {
            if (SelectedCount <= 0)
            {
                return;
            }

            foreach (DesignerItem item in SelectedItems)
            {
                item_Deleted(item);
            	this.Children.Remove(item);
            }

            // The selection list is cleared only after the loop, since the loop enumerates it.
            SelectedItems.Clear();
            UpdateContextMenu();

            DesignerItem lastItem = null;
            foreach (var c in this.Children)
            {
                DesignerItem item = c as DesignerItem;
                if (item != null)
                {
                    lastItem = item;
                }
            }
            if (lastItem != null)
            {
                SelectItem(lastItem);
            }
            UpdateInfoTypes();
        }
        /// <summary>
        /// GetAllItems returns a separate list, so removing from Children inside the loop does not
        /// change the collection being enumerated.
        /// </summary>
        protected void DeleteAll()
        {
            foreach (DesignerItem item in GetAllItems())
            {
                item_Deleted(item);
                this.Children.Remove(item);
            }

            SelectedItems.Clear();
            UpdateContextMenu();

            UpdateInfoTypes();
        }
        #endregion

        #region Refresh
        /// <summary>
        /// CacheData runs first so that ApplyItemData, with size updates, reads fresh values for
        /// every item; only then are content caches rebuilt and contents and items redrawn. Moving
        /// the cache update before the data pass would cache stale content.
        /// </summary>
        protected void DoRefresh()
        {
            using (new OverrideBusyCursor())
            {
                theDataManager.CacheData();

                RefreshLabelProperty(true);

                LoopAllItems(
                    content => true,
                    (item, param) =>
                    {
                        ApplyItemData(item, true);
                    });

                InvalidateVisual();

                LoopAllItems(
                    content => content is ContentCacheControl,
                    (item, param) =>
                    {
                        (item.Content as ContentCacheControl).UpdateContentAndVisualCache();
                    });

                LoopAllItems(
                    content => content is Control,
                    (item, param) =>
                    {
                        (item.Content as Control).InvalidateVisual();
                    });

                LoopAllItems(
                    content => true,
                    (item, param) =>
                    {
                        item.InvalidateVisual();
                    });

                UpdateInfoTypes();
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// Returns false for a null item, an unchanged edit or a cancelled dialog. In-place editing
        /// is tried first when requested; otherwise content implementing IItemProperty shows its
        /// own editor, and all other content gets ItemPropertyDialog with an icon and title from
        /// its ItemTypeDesc when present.
        /// </summary>
        public bool OnItemProperty(DesignerItem item, bool tryInPlace)
        {
            if (item == null)
            {
                return false;
            }

            if (tryInPlace && StartInPlaceEdit(item))
            {
                return true;
            }

            // If neither editor supplies a size it stays 0×0, and UpdateItemSize ignores sizes
            // under 0.001, so the item keeps its current size.
            Size preferSize = new Size();
            UcPPChangeType change;
            if (item.Content is IItemProperty)
            {
                change = (item.Content as IItemProperty).OnProperty(ref preferSize);
                if (change == UcPPChangeType.None)
                {
                    return false;
                }
            }
            else
            {
                ItemPropertyDialog dlg = new ItemPropertyDialog(item);

                if (item.Content is IItemContent)
                {
                    ItemTypeDesc desc = (item.Content as IItemContent).ItemTypeDesc;
                    if (desc != null)
                    {
                        ImageSource img = MyApplication.LoadImage(desc.IconFile);
                        if (img != null)
                        {
                            dlg.Icon = img;
                        }
                        if (!string.IsNullOrEmpty(desc.TypeName))
                        {
                            dlg.Title = string.Format(Properties.Resources.ItemPropertyTitleFormat, desc.TypeName);
                        }
                    }
                }

                if (!dlg.ShowDialog(this))
                {
                    return false;
                }
                change = dlg.ChangeType;
                if (change == UcPPChangeType.None)
                {
                    return false;
                }
                if (dlg.PreferSize != null)
                {
                    preferSize = dlg.PreferSize.Value;
                }
            }

            // Editors report size in the content's unrotated axes; for 90 or 270 degrees this
            // swaps it into canvas axes.
            preferSize = GetRotatedSize(item, preferSize);

            if (change.HasFlag(UcPPChangeType.ItemData))
            {
                DataProperty data = GetItemData(item);
                if (data != null)
                {
                    data.UpdateInfoType();
                }
            }

            // OwnerCalc is checked first, so when both it and Dimension are set only OwnerCalcSize
            // runs.
            if (change.HasFlag(UcPPChangeType.OwnerCalc))
            {
                OwnerCalcSize(item.Content as Control, ref preferSize);
            }
            else if (change.HasFlag(UcPPChangeType.Dimension))
            {
                ChangeDimension(item.Content as Control, ref preferSize);
            }
            UpdateItemSize(item, preferSize.Width, preferSize.Height);
            UpdateInfoTypes();
            return true;
        }

        /// <summary>
        /// Returns null only when the content does not implement IItemData. Content with no data of
        /// its own gets one static DataProperty created on first use, so every such item shares the
        /// same instance and its shown data.
        /// </summary>
        protected static DataProperty GetItemData(DesignerItem item)
        {
            IItemData data = item.Content as IItemData;
            if (data == null)
            {
                return null;
            }
            DataProperty itemData = data.ItemData;
            if (itemData != null)
            {
                return itemData;
            }
            if (_defaultData == null)
            {
                _defaultData = new DataProperty();
                _defaultData.UpdateShownData();
            }
            return _defaultData;
        }

        /// <summary>
        /// Pushes the current shown value into the content and returns false when it has no
        /// IItemData. An invalid arrange is completed first, at the item's own size, so the content
        /// has layout before ApplyShownData measures it. The reported size is in content axes and
        /// goes through UpdateItemSizeUnrotated.
        /// </summary>
        protected bool ApplyItemData(DesignerItem item, bool updateSize)
        {
            IItemData data = item.Content as IItemData;
            if (data == null)
            {
                return false;
            }
            DataProperty itemData = GetItemData(item);
            if (itemData == null)
            {
                return false;
            }

            if (!item.IsArrangeValid)
            {
                item.Measure(new Size(item.Width, item.Height));
                item.Arrange(new Rect(0, 0, item.Width, item.Height));
            }

            itemData.UpdateInfoType();
            itemData.UpdateShownData();

            Size? size = null;
            data.ApplyShownData(itemData.ShownValue, ref size);
            if (updateSize && size != null)
            {
                UpdateItemSizeUnrotated(item, size.Value.Width, size.Value.Height);
            }
            return true;
        }
        #endregion

        #region Helper
        /// <summary>
        /// The returned list is a copy in z order and leaves out the rubber-band rectangle.
        /// </summary>
        protected ArrayList GetAllItems()
        {
            ArrayList items = new ArrayList();
            foreach (UIElement child in this.Children)
            {
                if (child is DesignerItem)
                {
                    items.Add(child);
                }
            }
            return items;
        }

        /// <summary>
        /// Counts only DesignerItem children, not the rubber-band rectangle.
        /// </summary>
        protected int ItemCount
        {
            get
            {
                int c = 0;
                foreach (var child in this.Children)
                {
                    if (child is DesignerItem)
                    {
                        ++c;
                    }
                }
                return c;
            }
        }
        protected bool HasItems
        {
            get
            {
                foreach (var child in this.Children)
                {
                    if (child is DesignerItem)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the position among DesignerItem children only, not among all Children, or -1
        /// when the item is absent; InsertItem takes this same index.
        /// </summary>
        protected int GetItemIndex(DesignerItem item)
        {
            int c = 0;
            foreach (UIElement child in this.Children)
            {
                if (child is DesignerItem)
                {
                    if (child == item)
                    {
                        return c;
                    }
                    ++c;
                }
            }
            return -1;
        }

        /// <summary>
        /// Places the item before the current index-th DesignerItem, converting to a Children
        /// position. Example: Children [A, band, B] and index 1 skip A and the band, reach B at
        /// position 2 and insert there. A negative index or one past the last item appends.
        /// </summary>
        protected void InsertItem(int index, DesignerItem item)
        {
            if (index >= 0)
            {
                int c = 0;
                foreach (var child in this.Children)
                {
                    if (child is DesignerItem)
                    {
                        if (index == 0)
                        {
                            this.Children.Insert(c, item);
                            return;
                        }
                        --index;
                    }
                    ++c;
                }
            }
            this.Children.Add(item);
        }

        /// <summary>
        /// Only items with IsPrint set, in z order.
        /// </summary>
        protected System.Collections.ArrayList GetPrintItems()
        {
            ArrayList items = new ArrayList();
            foreach (UIElement child in this.Children)
            {
                if (child is DesignerItem && (child as DesignerItem).IsPrint)
                {
                    items.Add(child);
                }
            }
            return items;
        }
        /// <summary>
        /// Moves an item back inside the canvas; an item larger than the canvas is pinned to 0 by
        /// Math.Max. Example: canvas width 100, left 90 and width 30 give left 70.
        /// </summary>
        protected void FitItemInView(DesignerItem item)
        {
            double pos = Canvas.GetLeft(item);
            if (pos < 0)
            {
                SetLeft(item, 0);
            }
            else if (pos + item.Width > this.Width)
            {
                SetLeft(item, Math.Max(this.Width - item.Width, 0));
            }
            pos = Canvas.GetTop(item);
            if (pos < 0)
            {
                SetTop(item, 0);
            }
            else if (pos + item.Height > this.Height)
            {
                SetTop(item, Math.Max(this.Height - item.Height, 0));
            }
        }
        protected void FitAllItemsInView()
        {
            foreach (UIElement child in this.Children)
            {
                if (child is DesignerItem)
                {
                    FitItemInView(child as DesignerItem);
                }
            }
        }
        /// <summary>
        /// Returns the first DesignerItem, in Children order, whose top-left matches within
        /// MyLengthHelper's tolerance, or null.
        /// </summary>
        protected DesignerItem FindItemInPos(double left, double top)
        {
            foreach (UIElement child in this.Children)
            {
                if (child is DesignerItem
                    && MyLengthHelper.Equals(Canvas.GetLeft(child), left)
                    && MyLengthHelper.Equals(Canvas.GetTop(child), top))
                {
                    return child as DesignerItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The size is given in content axes and is swapped for 90 or 270 degrees before resizing.
        /// </summary>
        protected void UpdateItemSizeUnrotated(DesignerItem item, double width, double height)
        {
            Size size = new Size(width, height);
            size = GetRotatedSize(item, size);
            UpdateItemSize(item, size.Width, size.Height);
        }
        /// <summary>
        /// Ignores sizes under 0.001 and sizes equal to the current one. The anchor edge comes from
        /// the content's alignment when it implements the alignment interfaces, else the centre;
        /// for 90 or 270 degrees the two alignments swap by casting, which relies on Left/Top,
        /// Center, Right/Bottom and Stretch sharing the values 0 to 3.
        /// </summary>
        protected void UpdateItemSize(DesignerItem item, double width, double height)
        {
            if (width < 0.001 || height < 0.001)
            {
                return;
            }
            if (MyLengthHelper.Equals(width, item.Width) && MyLengthHelper.Equals(height, item.Height))
            {
                return;
            }
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
            if (item.Content is IHorizontalContentAlignment)
            {
                Control ctrlContent = item.Content as Control;
                horizontalAlignment = ctrlContent.HorizontalContentAlignment;
            }
            VerticalAlignment verticalAlignment = VerticalAlignment.Center;
            if (item.Content is IVerticalContentAlignment)
            {
                Control ctrlContent = item.Content as Control;
                verticalAlignment = ctrlContent.VerticalContentAlignment;
            }
            if (IsControlRotateHV(item.Content as Control))
            {
                HorizontalAlignment ha = horizontalAlignment;
                horizontalAlignment = (HorizontalAlignment)verticalAlignment;
                verticalAlignment = (VerticalAlignment)ha;
            }
            UpdateItemSize(item, horizontalAlignment, verticalAlignment, width, height);
        }

        /// <summary>
        /// Moves the item so the edge named by the alignment stays put while the size changes;
        /// Center, Stretch and anything else keep the centre. Example: Right, left 50, width 40 to
        /// 60 gives left 30, so the right edge stays at 90.
        /// </summary>
        protected void UpdateItemSize(DesignerItem item, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, double width, double height)
        {
            double left = Canvas.GetLeft(item);
            switch (horizontalAlignment)
            {
            case HorizontalAlignment.Right:
                left -= (width - item.Width);
                break;
            case HorizontalAlignment.Left:
                break;
            default:
                left -= (width - item.Width) / 2;
                break;
            }

            double top = Canvas.GetTop(item);
            switch (verticalAlignment)
            {
            case VerticalAlignment.Bottom:
                top -= (height - item.Height);
                break;
            case VerticalAlignment.Top:
                break;
            default:
                top -= (height - item.Height) / 2;
                break;
            }
            SetPos(item, left, top);

            SetSize(item, width, height);

            // Asks WPF to re-evaluate command availability, since the change of size and position
            // can change it.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Swaps width and height about the current centre without touching any transform. Example:
        /// centre (100,50) and size 80×20 give left 90, top 10 and size 20×80.
        /// </summary>
        public void CenterRotateItem90(DesignerItem item)
        {
            // Center horizontal 为保持不变
            double centerHorizontal = item.CenterHorizontal;
            double centerVertical = item.CenterVertical;
            double newWidth = item.Height;
            SetPos(item, centerHorizontal - newWidth / 2, centerVertical - item.Width / 2);
            SetSize(item, newWidth, item.Width);
        }

        /// <summary>
        /// Returns the rotation-adjusted minimum, or 3×3 when the content does not implement
        /// IObjectSize.
        /// </summary>
        public static Size GetItemMinSize(DesignerItem item)
        {
            Size minSize, preferSize = new Size();
            CalcItemSizes(item.Content as Control, out minSize, ref preferSize);
            return minSize;
        }

        /// <summary>
        /// Used in both directions, since swapping is its own inverse.
        /// </summary>
        protected static Size GetRotatedSize(DesignerItem item, Size size)
        {
            if (IsControlRotateHV(item.Content as Control))
            {
                return new Size(size.Height, size.Width);
            }
            return size;
        }

        /// <summary>
        /// Only a LayoutTransform that is itself a RotateTransform counts; any other transform, or
        /// none, returns false.
        /// </summary>
        protected static bool IsControlRotateHV(Control ctrl)
        {
            if (ctrl != null && ctrl.LayoutTransform is RotateTransform)
            {
                // The angle is rounded to the nearest whole degree within 0 to 359, so values like
                // 89.9 count as 90 and -90 as 270.
                int angle = ((int)Math.Floor((ctrl.LayoutTransform as RotateTransform).Angle + 0.5) % 360 + 360) % 360;
                if (angle == 90 || angle == 270)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The minimum starts at 3×3, and a preferred size under 0.0001 wide becomes 8×6; its
        /// height is not checked. Returns false, unswapped, when the content is not IObjectSize;
        /// otherwise CalcInitSize refines both in content axes and they are swapped for 90 or 270
        /// degrees.
        /// </summary>
        protected static bool CalcItemSizes(Control ctrl, out Size minSize, ref Size preferSize)
        {
            minSize = new Size(3, 3);
            if (preferSize.Width < 0.0001)
            {
                preferSize = new Size(8, 6);
            }
            if (!(ctrl is IObjectSize))
            {
                return false;
            }
            (ctrl as IObjectSize).CalcInitSize(ref minSize, ref preferSize);

            if (IsControlRotateHV(ctrl))
            {
                minSize = new Size(minSize.Height, minSize.Width);
                preferSize = new Size(preferSize.Height, preferSize.Width);
            }
            return true;
        }

        /// <summary>
        /// Runs the size through ChangePosition; when the content is not IOwnerCalcSize the values
        /// come back unchanged.
        /// </summary>
        protected static void ChangeDimension(Control ctrl, ref Size ctrlSize)
        {
            ItemPositionChangeInfo info = new ItemPositionChangeInfo(true);
            info.NewWidth = ctrlSize.Width;
            info.NewHeight = ctrlSize.Height;
            ChangePosition(ctrl, info);
            ctrlSize.Width = info.NewWidth.Value;
            ctrlSize.Height = info.NewHeight.Value;
        }
        /// <summary>
        /// Same as the Size overload, for separate width and height values.
        /// </summary>
        protected static void ChangeDimension(Control ctrl, ref double width, ref double height)
        {
            ItemPositionChangeInfo info = new ItemPositionChangeInfo(true);
            info.NewWidth = width;
            info.NewHeight = height;
            ChangePosition(ctrl, info);
            width = info.NewWidth.Value;
            height = info.NewHeight.Value;
        }

        /// <summary>
        /// After the owner calculates, NewX moves by the gap between the requested and the
        /// resulting width, and NewY likewise, so the far edge stays where it was requested.
        /// Example: requested width 100, result 80 and NewX 10 give NewX 30.
        /// </summary>
        protected static void ChangePosition(Control ctrl, ItemPositionChangeInfo changeInfo)
        {
            IOwnerCalcSize ownerCalc = ctrl as IOwnerCalcSize;
            if (ownerCalc == null)
            {
                return;
            }
            bool rotHV = IsControlRotateHV(ctrl);

            double? x = changeInfo.NewWidth;
            double? y = changeInfo.NewHeight;

            // Owner-calculated content works in its own unrotated axes, so width and height are
            // swapped before the call and the ones it computed are swapped back afterwards for
            // items rotated by 90 or 270 degrees.
            if (rotHV)
            {
                changeInfo.NewWidth = y;
                changeInfo.NewHeight = x;
            }

            ownerCalc.ChangePosition(changeInfo);

            if (rotHV)
            {
                double? newWidth = changeInfo.NewHeight;
                changeInfo.NewHeight = changeInfo.NewWidth;
                changeInfo.NewWidth = newWidth;
            }

            if (changeInfo.NewX != null && x != null)
            {
                changeInfo.NewX = changeInfo.NewX + (x - changeInfo.NewWidth);
            }
            if (changeInfo.NewY != null && y != null)
            {
                changeInfo.NewY = changeInfo.NewY + (y - changeInfo.NewHeight);
            }
        }
        /// <summary>
        /// Same swap-call-swap pattern as ChangePosition, so owner-calculated content always sizes
        /// itself in its own axes.
        /// </summary>
        protected static void OwnerCalcSize(Control ctrl, ref Size preferSize)
        {
            IOwnerCalcSize ownerCalc = ctrl as IOwnerCalcSize;
            if (ownerCalc == null)
            {
                return;
            }
            bool rotHV = IsControlRotateHV(ctrl);
            if (rotHV)
            {
                preferSize = new Size(preferSize.Height, preferSize.Width);
            }
            ownerCalc.OwnerCalcSize(ref preferSize);
            if (rotHV)
            {
                preferSize = new Size(preferSize.Height, preferSize.Width);
            }
        }
        #endregion

        #region RubberBand
        /// <summary>
        /// Does nothing if a rubber band already exists. Recording startPoint and clearing
        /// dragContent tells OnPreviewMouseMove that this is a band, not a pending drag.
        /// </summary>
        protected void ShowRubberband(Point startPoint)
        {
            if (rubberband != null)
            {
                return;
            }
            rubberband = new Rectangle();
            rubberband.Stroke = Brushes.Navy;
            rubberband.StrokeThickness = 1;
            rubberband.StrokeDashArray = new DoubleCollection(new double[] { 2 });
            this.Children.Add(rubberband);

            this.startPoint = startPoint;
            dragContent = null;
            UpdateRubberband(startPoint);
        }

        /// <summary>
        /// Capture is released only with a band present, but startPoint and dragContent are reset
        /// in every case, which also cancels a pending Ctrl-drag.
        /// </summary>
        protected void HideRubberband()
        {
            if (rubberband != null)
            {
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
                this.Children.Remove(rubberband);
                rubberband = null;
            }
            startPoint = null;
            dragContent = null;
        }

        /// <summary>
        /// Normalizes the two corners into a left-top and a positive size; startPoint must already
        /// be set by ShowRubberband.
        /// </summary>
        protected void UpdateRubberband(Point endPoint)
        {
            this.endPoint = endPoint;

            double x = Math.Min(startPoint.Value.X, this.endPoint.Value.X);
            double y = Math.Min(startPoint.Value.Y, this.endPoint.Value.Y);
            double w = Math.Abs(startPoint.Value.X - this.endPoint.Value.X);
            double h = Math.Abs(startPoint.Value.Y - this.endPoint.Value.Y);

            rubberband.Width = w;
            rubberband.Height = h;
            Canvas.SetLeft(rubberband, x);
            Canvas.SetTop(rubberband, y);
            UpdateRubberSelection();
        }

        /// <summary>
        /// Selects only in Select mode; in creation mode the band just previews the new item's
        /// rectangle. Item bounds are taken from the visual descendants and mapped into canvas
        /// coordinates, so transformed content is tested by its drawn area. Without Ctrl, items
        /// outside the band are deselected; with Ctrl, earlier selections remain.
        /// </summary>
        protected void UpdateRubberSelection()
        {
            if (CurrentObject != ObjectType.Select)
            {
                return;
            }
            Rect r = new Rect(startPoint.Value, endPoint.Value);
            foreach (var child in this.Children)
            {
                DesignerItem item = child as DesignerItem;
                if (item != null)
                {
                    Rect rr = VisualTreeHelper.GetDescendantBounds(item);
                    rr = item.TransformToAncestor(this).TransformBounds(rr);

                    if (r.IntersectsWith(rr))
                    {
                        if (!item.IsSelected)
                        {
                            SelectItem(item, true);
                        }
                    }
                    else
                    {
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                        {
                            DeselectItem(item);
                        }
                    }
                }
            }
        }
        #endregion

        #region HitTest
        /// <summary>
        /// Used as a set of distinct items hit during one HitTest call; HitTest replaces it each
        /// call.
        /// </summary>
        protected Dictionary<DesignerItem, bool> hitTestItems = null;

        /// <summary>
        /// Accepts the item itself or an element whose direct Parent is an item; any deeper element
        /// gives null.
        /// </summary>
        protected DesignerItem GetDesignerItem(object obj)
        {
            DesignerItem item = obj as DesignerItem;
            if (item == null)
            {
                FrameworkElement fe = obj as FrameworkElement;
                if (fe != null)
                {
                    item = fe.Parent as DesignerItem;
                }
            }
            return item;
        }
        /// <summary>
        /// Continue lets the test visit every visual under the point, so all overlapping items are
        /// collected.
        /// </summary>
        protected HitTestResultBehavior MyHitTestResult(HitTestResult result)
        {
            DesignerItem item = GetDesignerItem(result.VisualHit);
            if (item != null)
            {
                hitTestItems[item] = true;
            }
            return HitTestResultBehavior.Continue;
        }
        /// <summary>
        /// Returns every DesignerItem with a visual under the point, each once.
        /// </summary>
        protected ArrayList HitTest(Point pt)
        {
            hitTestItems = new Dictionary<DesignerItem, bool>();
            PointHitTestParameters hitTestParams = new PointHitTestParameters(pt);
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(MyHitTestResult), hitTestParams);
            return new ArrayList(hitTestItems.Keys);
        }
        #endregion

        #region Mouse
        /// <summary>
        /// A press ends in-place editing unless it lands in its text box. A double-click in Select
        /// mode opens properties. In creation mode or on the bare canvas, the right button clears
        /// the selection and the left starts a captured rubber band. A press on an item picks the
        /// smallest item under the point; Ctrl extends the selection or, on an already selected
        /// item, prepares a Ctrl-drag, and a plain press goes to that item's OnParentMouseDown.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }

            if (InPlaceEdit)
            {
                if (e.Source == inPlaceTextBox)
                {
                    return;
                }
                InPlaceEdit = false;
            }

            if (CurrentObject == ObjectType.Select && e.ClickCount >= 2)
            {
                e.Handled = true;
                Properties_Executed(this, null);
            }
            else if (CurrentObject != ObjectType.Select || e.Source == this)
            {
                e.Handled = true;
                if (rubberband == null)
                {
                    if (e.ChangedButton == MouseButton.Right)
                    {
                        DeselectAll();
                    }
                    else
                    {
                        this.Focus();
                        this.CaptureMouse();
                        ShowRubberband(e.GetPosition(this));
                    }
                }
            }
            else
            {
                DesignerItem item = GetDesignerItem(e.Source);
                if (item != null)
                {
                    e.Handled = true;
                    ArrayList items = HitTest(e.GetPosition(this));
                    DesignerItem choose = null;
                    if (items != null && items.Count >= 1)
                    {
                        // Smallest area wins so a small item lying over or under a large one can
                        // be reached. Example: a 200×100 item and a 20×10 item under the point
                        // choose the 20×10 one.
                        double minSize = double.MaxValue;
                        foreach (DesignerItem it in items)
                        {
                            double itemSize = it.Width * it.Height;
                            if (minSize > itemSize)
                            {
                                minSize = itemSize;
                                choose = it;
                            }
                        }
                        // When the smallest item is the source item itself, choose is dropped and
                        // item is used as is.
                        if (choose == item)
                        {
                            choose = null;
                        }
                    }

                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        if (choose != null)
                        {
                            item = choose;
                        }
                        if (item.IsSelected)
                        {
                            SelectItem(item, true);

                            string xaml = string.Empty;
                            using (new OverrideBusyCursor())
                            {
                                ArrayList zSel = GetZOrderSelectedItems();
                                Point? pressPoint = e.GetPosition(this);
                                // The press point becomes the last serialized entry, which
                                // CloneItems reads as the anchor for the drop offset.
                                zSel.Add(pressPoint);
                                xaml = ItemsToXamlContent(zSel);
                            }
                            if (!string.IsNullOrEmpty(xaml))
                            {
                                dragContent = xaml;
                                // startPoint set without a band marks a pending drag for
                                // OnPreviewMouseMove.
                                startPoint = e.GetPosition(this);
                            }
                        }
                        else
                        {
                            SelectItem(item, false);
                        }
                    }
                    else
                    {
                        (choose ?? item).OnParentMouseDown(e);
                    }
                }
            }
        }

        /// <summary>
        /// With a band, the second corner follows the mouse. With a pending drag, Ctrl must stay
        /// held: once the pointer moves the system drag distance on either axis, a copy drag of
        /// dragContent starts, and its state is cleared after DoDragDrop returns; releasing Ctrl
        /// first cancels it.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (rubberband != null)
            {
                UpdateRubberband(e.GetPosition(this));
            }
            else if (startPoint != null)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    Point p = e.GetPosition(this);
                    if (Math.Abs(startPoint.Value.X - p.X) >= System.Windows.Forms.SystemInformation.DragSize.Width ||
                        Math.Abs(startPoint.Value.Y - p.Y) >= System.Windows.Forms.SystemInformation.DragSize.Height)
                    {
                        DragDrop.DoDragDrop(this, dragContent, DragDropEffects.Copy);
                        HideRubberband();
                    }
                }
                else
                {
                    HideRubberband();
                }
            }
        }

        /// <summary>
        /// Copies the corners before HideRubberband clears startPoint. In creation mode a movement
        /// of 3 or less on both axes counts as a click and creates the item at the end point with
        /// its computed size, otherwise the dragged rectangle is used; without Ctrl the tool
        /// returns to Select, with Ctrl it stays for repeated creation.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }

            if (rubberband != null)
            {
                e.Handled = true;
                UpdateRubberband(e.GetPosition(this));

                Point start = startPoint.Value;
                Point end = endPoint.Value;
                HideRubberband();

                if (CurrentObject != ObjectType.Select)
                {
                    if (Math.Abs(start.X - end.X) <= 3 && Math.Abs(start.Y - end.Y) <= 3)
                    {
                        CreateItem(CurrentObject, end);
                    }
                    else
                    {
                        CreateItem(CurrentObject, new Rect(start, end));
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    {
                        CurrentObject = ObjectType.Select;
                    }
                }
            }
            else
            {
                HideRubberband();
            }
        }

        /// <summary>
        /// A double-click opens the label properties; a single click without Ctrl or Shift clears
        /// the selection.
        /// </summary>
        public virtual void OnParentMouseDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                OnLabelProperty();
                return;
            }
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
            {
                DeselectAll();
            }
        }

        /// <summary>
        /// Ctrl plus wheel zooms, in for positive delta; without Ctrl the event is left unhandled
        /// so normal scrolling applies.
        /// </summary>
        public virtual void OnParentMouseWheel(MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                e.Handled = true;
                if (e.Delta > 0)
                {
                    ViewZoomIn_Executed(this, null);
                }
                else
                {
                    ViewZoomOut_Executed(this, null);
                }
            }
        }

        /// <summary>
        /// Losing capture in any way removes the band and clears the pending-drag state.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            HideRubberband();
        }
        #endregion

        #region ISelectableParent Members

        public int SelectedCount
        {
            get
            {
                return SelectedItems.Count;
            }
        }

        #endregion
    }
}
