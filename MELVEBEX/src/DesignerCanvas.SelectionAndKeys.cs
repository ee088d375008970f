/*
 * Manages the canvas's selection and its keyboard handling. SelectedItems is an ordered list whose
 * index 0 is the primary item. The selection methods keep each item's IsSelected flag in step with
 * that list, then refresh the context menu and the sizing chrome, either directly or through a
 * debounced dispatcher timer; the chrome gets true for the primary item and false for the others.
 * Filter and action helpers walk either the selection or all DesignerItem children. The key
 * handlers send Tab, arrows, Enter, Escape, F2 and Delete to in-place editing, cycling, nudging,
 * properties and delete, and the static constructor adds shortcut gestures to shared commands.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace MELVEBEX
{
    public partial class DesignerCanvas : Canvas, ISpyInfoChange
    {
        #region protected Method - public

        /// <summary>
        /// Walks SelectedItems from index 0, so the primary item is tested first, and returns the
        /// first item whose Content passes the filter, or null if none does or nothing is selected.
        /// </summary>
        public DesignerItem FirstSelected(ItemFilter filter)
        {
            foreach (DesignerItem item in SelectedItems)
            {
                if (filter(item.Content))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the action with a null parameter on each selected item whose Content passes the
        /// filter. The action must not add to or remove from SelectedItems, since changing an
        /// ArrayList while enumerating it throws.
        /// </summary>
        public void LoopSelected(ItemFilter filter, ItemAction action)
        {
            foreach (DesignerItem item in SelectedItems)
            {
                if (filter(item.Content))
                {
                    action(item, null);
                }
            }
        }

        public void LoopAllItems(ItemFilter filter, ItemAction action)
        {
            LoopAllItems(filter, action, null);
        }

        /// <summary>
        /// Visits Children in collection order, skips any child that is not a DesignerItem, and
        /// hands the same param to every action call.
        /// </summary>
        public void LoopAllItems(ItemFilter filter, ItemAction action, object param)
        {
            foreach (UIElement child in Children)
            {
                DesignerItem parentItem = child as DesignerItem;
                if (parentItem != null && filter(parentItem.Content))
                {
                    action(parentItem, param);
                }
            }
        }

        public int CountSelected(ItemFilter filter)
        {
            int count = 0;
            foreach (DesignerItem item in SelectedItems)
            {
                if (filter(item.Content))
                { count++; }
            }
            return count;
        }

        /// <summary>
        /// Each newly selected child is inserted at index 0, so the last unselected child in
        /// Children order becomes the primary item. Items already selected keep their places, and
        /// nothing is refreshed when no item was added.
        /// </summary>
        public void SelectAll()
        {
            bool added = false;
            foreach (UIElement child in Children)
            {
                DesignerItem parentItem = child as DesignerItem;
                if (parentItem != null && !parentItem.IsSelected)
                {
                    // The list entry comes before the flag is set, which matches the order the
                    // other selection methods use.
                    SelectedItems.Insert(0, parentItem);
                    parentItem.IsSelected = true;
                    added = true;
                }
            }

            if (added)
            {
                UpdateContextMenu();
                StartUpdateHighlightTimer(10);
            }
        }

        /// <summary>
        /// Returns early on an empty selection, so in-place editing is left running in that case.
        /// It does not start the highlight timer, because deselected items need no chrome refresh.
        /// </summary>
        public void DeselectAll()
        {
            if (SelectedItems.Count <= 0) { return; }

            foreach (DesignerItem parentItem in SelectedItems)
            {
                parentItem.IsSelected = false;
            }
            SelectedItems.Clear();

            if (InPlaceEdit)
            {
                InPlaceEdit = false;
            }

            UpdateContextMenu();
        }

        public void SelectItem(DesignerItem item)
        {
            SelectItem(item, false);
        }

        /// <summary>
        /// With add (shift) the item becomes the primary: an already selected item is moved to the
        /// front rather than duplicated. Without add the selection is replaced by just this item.
        /// Example without add, with A and B selected and A clicked: B is cleared and the list
        /// becomes [A], with A's flag left set.
        /// </summary>
        public void SelectItem(DesignerItem item, bool add)
        {
            if (add)
            {
                // Already the primary item, so there is nothing to reorder or refresh.
                if (item.IsSelected && (SelectedItems[0] == item))
                {
                    return;
                }

                if (item.IsSelected)
                {
                    SelectedItems.Remove(item);
                }
                SelectedItems.Insert(0, item);
                item.IsSelected = true;
            }
            else //Non-shift
            {
                // Already the sole selection, so there is nothing to change.
                if (item.IsSelected && (SelectedItems.Count == 1))
                {
                    return;
                }

                if (item.IsSelected)
                {
                    //deselect all without first item

                    foreach (DesignerItem parentItem in SelectedItems)
                    {
                        if (parentItem != item)
                        {
                            parentItem.IsSelected = false;
                        }
                    }
                    SelectedItems.Clear();
                    SelectedItems.Add(item);
                }
                else
                {
                    DeselectAll();
                    SelectedItems.Add(item);
                    item.IsSelected = true;
                }
            }

            // A loaded item can have its chrome updated at once: index 0 as primary and index 1 as
            // secondary. Index 1 is the previous primary in the add case. An item that is not
            // loaded yet is handled later by the timer, which retries until it loads.
            if (item.IsLoaded)
            {
                (SelectedItems[0] as DesignerItem).UpdateSizeChromeInfo(true);

                if (SelectedCount >= 2)
                {
                    (SelectedItems[1] as DesignerItem).UpdateSizeChromeInfo(false);
                }
            }
            else
            {
                StartUpdateHighlightTimer(10);
            }

            UpdateContextMenu();
        }

        /// <summary>
        /// Does nothing for an item that is not selected. It also ends in-place editing when that
        /// item is the one being edited.
        /// </summary>
        public void DeselectItem(DesignerItem item)
        {
            if (item.IsSelected)
            {
                SelectedItems.Remove(item);
                item.IsSelected = false;

                if (InPlaceEdit && item == inPlaceItem)
                {
                    InPlaceEdit = false;
                }
                UpdateContextMenu();
                StartUpdateHighlightTimer(10);
            }
        }

        /// <summary>
        /// Rebuilds the selection from the items in the given sequence that are currently selected,
        /// in the order of that sequence or, with reverse, in the opposite order. Selected items
        /// missing from the sequence drop out. A null sequence just clears the selection.
        /// </summary>
        protected void SelectSelected(IEnumerable items, bool reverse)
        {
            if (items == null)
            {
                DeselectAll();
                UpdateContextMenu();
                return;
            }

            ArrayList selected = new ArrayList();
            foreach (DesignerItem item in items)
            {
                if (item.IsSelected)
                {
                    if (reverse)
                    {
                        selected.Insert(0, item);
                    }
                    else
                    {
                        selected.Add(item);
                    }
                }
            }

            // DeselectAll clears every IsSelected flag, so the loop below sets them again for the
            // kept items in their new order.
            DeselectAll();
            foreach (DesignerItem item in selected)
            {
                //To fix bug that the reverse order to change group box in chrome around.
                item.IsSelected = false;
                item.IsSelected = true;
            }

            // The new list replaces SelectedItems instead of being copied into it, so callers must
            // not keep a reference to the old list.
            SelectedItems = selected;
            StartUpdateHighlightTimer(10);
            UpdateContextMenu();
        }

        /// <summary>
        /// Unions the canvas Left/Top and Width/Height of each DesignerItem in the list and ignores
        /// other entries. An empty list returns the default Rect at 0,0 with zero size. Example:
        /// items at (10,10,20,20) and (50,0,10,10) give (10,0,50,30).
        /// </summary>
        protected Rect GetItemsBoundRect(ArrayList items)
        {
            Rect rect = new Rect();
            bool first = true;

            foreach (object obj in items)
            {
                DesignerItem item = obj as DesignerItem;
                if (item != null)
                {
                    Rect tempRect = new Rect(Canvas.GetLeft(item), Canvas.GetTop(item), item.Width, item.Height);
                    if (first)
                    {
                        first = false;
                        rect = tempRect;
                    }
                    else
                    {
                        rect.Union(tempRect);
                    }
                }
            }

            return rect;
        }

        /// <summary>
        /// Orders items by their index in Children, so the sort lists them in child order without
        /// changing SelectedItems.
        /// </summary>
        private int ItemZOrderComparer(DesignerItem item1, DesignerItem item2)
        {
            return this.Children.IndexOf(item1) - this.Children.IndexOf(item2);
        }
        protected ArrayList GetZOrderSelectedItems()
        {
            // Sorts a shallow copy, so the primary-first order of SelectedItems is kept.
            ArrayList items = (ArrayList)SelectedItems.Clone();
            items.Sort(new ItemComparerAdapter(ItemZOrderComparer));

            return items;
        }

        /// <summary>
        /// Null while no refresh is pending; created on demand and dropped again by a call with
        /// zero.
        /// </summary>
        protected DispatcherTimer updateHighlightTimer = null;

        /// <summary>
        /// A value of zero or less cancels and discards the timer. Any positive value restarts the
        /// countdown, so calls that come in quick succession collapse into one tick after the last
        /// call.
        /// </summary>
        protected void StartUpdateHighlightTimer(int milliseconds)
        {
            if (milliseconds <= 0)
            {
                if (updateHighlightTimer != null)
                {
                    updateHighlightTimer.Tick -= new EventHandler(updateHighlightTimer_Tick);
                    updateHighlightTimer.Stop();
                    updateHighlightTimer = null;
                }

                return;
            }

            if (updateHighlightTimer == null)
            {
                updateHighlightTimer = new DispatcherTimer();
                updateHighlightTimer.Tick += new EventHandler(updateHighlightTimer_Tick);
            }
            else
            {
                updateHighlightTimer.Stop();
            }

            updateHighlightTimer.Interval = new TimeSpan(0, 0, 0, 0, milliseconds);
            updateHighlightTimer.Start();
        }

        private void updateHighlightTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer first, since a DispatcherTimer would otherwise tick again on every
            // interval.
            StartUpdateHighlightTimer(0);

            bool bFirst = true;
            foreach (DesignerItem item in SelectedItems)
            {
                // If any item is still not loaded the whole pass is retried after 50 ms. Items
                // before it in the list were already updated and are simply updated again.
                if (!item.IsLoaded)
                {
                    StartUpdateHighlightTimer(50);
                    return;
                }

                item.UpdateSizeChromeInfo(bFirst);
                bFirst = false;
            }
        }

        #endregion protected Method - public

        #region KeyBoard Event Handler

        /// <summary>
        /// Nudges every unlocked selected item one step in the arrow's direction, and the Ctrl fine
        /// move is a tenth of that. Example: Left moves Left from 100 to about 96.22, or to about
        /// 99.62 with Ctrl. Locked items stay put without a beep, and keys other than the four
        /// arrows do nothing.
        /// </summary>
        protected void MoveSelectedItems(Key key, bool smallMove)
        {
            // Beeps instead of moving when the selection is empty or the label is locked.
            if (SelectedCount <= 0 || IsLocked)
            {
                Beldator.Helpers.MyMessageBeep.MessageBeep(Beldator.Helpers.BeepType.Ok);
                return;
            }

            double diff = 3.7795275590551185;
            if (smallMove)
            {
                diff /= 10;
            }

            switch (key)
            {
                case Key.Up:
                    LoopSelected(delegate(Object content) { return true; }, delegate(DesignerItem item, Object param)
                    {
                        if (!item.IsLocked)
                            SetTop(item, GetTop(item) - diff);
                    });
                    break;

                case Key.Left:
                    LoopSelected(delegate(Object content) { return true; }, delegate(DesignerItem item, Object param)
                    {
                        if (!item.IsLocked)
                            SetLeft(item, GetLeft(item) - diff);
                    });
                    break;

                case Key.Down:
                    LoopSelected(delegate(Object content) { return true; }, delegate(DesignerItem item, Object param)
                    {
                        if (!item.IsLocked)
                            SetTop(item, GetTop(item) + diff);
                    });
                    break;

                case Key.Right:
                    LoopSelected(delegate(Object content) { return true; }, delegate(DesignerItem item, Object param)
                    {
                        if (!item.IsLocked)
                            SetLeft(item, GetLeft(item) + diff);
                    });
                    break;
            }
        }

        /// <summary>
        /// Tab cycling over GetAllItems. With nothing selected it picks the first item, or the last
        /// when going back. With one item selected it moves to the neighbour and wraps: with 3
        /// items, next from index 2 gives 0 and back from 0 gives 2. With several selected it only
        /// rotates which of them is primary.
        /// </summary>
        protected void MoveToNextItem(bool toNext)
        {
            if (!HasItems)
            {
                Beldator.Helpers.MyMessageBeep.MessageBeep(Beldator.Helpers.BeepType.Ok);
                return;
            }

            switch (SelectedCount)
            {
                case 0:
                    {
                        ArrayList allItems = GetAllItems();
                        if (toNext)
                        {
                            SelectItem(allItems[0] as DesignerItem);
                        }
                        else
                        {
                            SelectItem(allItems[allItems.Count - 1] as DesignerItem);
                        }
                    }
                    break;
                case 1:
                    {
                        ArrayList allItems = GetAllItems();
                        int index = allItems.IndexOf(SelectedItems[0]);
                        // The selected item is not in the list, so cycling restarts at the first
                        // item.
                        if (index < 0)
                        {
                            SelectItem(allItems[0] as DesignerItem);
                            break;
                        }

                        if (toNext)
                        {
                            index += 1;
                            if (index >= allItems.Count)
                            {
                                index = 0;
                            }
                            SelectItem(allItems[index] as DesignerItem);
                        }
                        else
                        {
                            if (index <= 0)
                            {
                                index = allItems.Count - 1;
                            }
                            else
                            {
                                index -= 1;
                            }
                            SelectItem(allItems[index] as DesignerItem);
                        }
                    }
                    break;
                // Next moves the last selected item to the front and back moves the front item to
                // the end. The set of selected items stays the same, and the timer redraws the
                // chrome so the primary item changes.
                default:
                    {
                        if (toNext)
                        {
                            var obj = SelectedItems[SelectedItems.Count - 1];
                            SelectedItems.RemoveAt(SelectedItems.Count - 1);
                            SelectedItems.Insert(0, obj);
                        }
                        else
                        {
                            var obj = SelectedItems[0];
                            SelectedItems.RemoveAt(0);
                            SelectedItems.Add(obj);
                        }
                        StartUpdateHighlightTimer(10);
                    }
                    break;
            }
        }

        /// <summary>
        /// Keys are intercepted in the preview phase, before the in-place TextBox or child elements
        /// get them. Base handling runs only when the key was not handled here.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (InPlaceEdit)
            {
                switch (e.Key)
                {
                    // Swallowing Tab keeps focus inside the in-place TextBox while editing.
                    case Key.Tab:
                        e.Handled = true;
                        break;

                    case Key.Return:
                        // Ctrl+Enter commits the edit. Plain Enter puts a newline in place of the
                        // current text selection and moves the caret past it, so it ends after the
                        // newline.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                        {
                            e.Handled = true;
                            StopInPlaceEdit(true);
                        }
                        else
                        {
                            e.Handled = true;
                            inPlaceTextBox.SelectedText = "\n";
                            inPlaceTextBox.Select(inPlaceTextBox.SelectionStart + 1, 0);
                        }
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        // Alt+Tab is left to the system, and Shift+Tab reverses the direction.
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) == 0)
                        {
                            e.Handled = true;
                            MoveToNextItem((Keyboard.Modifiers & ModifierKeys.Shift) == 0);
                        }
                        break;
                    case Key.Left:
                    case Key.Right:
                    case Key.Up:
                    case Key.Down:
                        // Shift or Alt combinations are left alone so that Ctrl+Shift+arrow
                        // reaches the font size and data navigation gestures added in the static
                        // constructor.
                        if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Shift)) == 0)
                        {
                            e.Handled = true;
                            MoveSelectedItems(e.Key, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
                        }
                        break;
                }
            }

            if (!e.Handled)
            {
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Handles keys that reach the canvas normally: F2 and Enter open properties, and Delete
        /// deletes the selection.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                case Key.Return:
                    e.Handled = true;
                    Properties_Executed(this, null);
                    break;
                // Escape undoes one level at a time: it cancels in-place editing without
                // committing, then hides the rubberband, then clears the selection when the Select
                // tool is active, and otherwise switches back to the Select tool.
                case Key.Escape:
                    e.Handled = true;
                    if (InPlaceEdit)
                    {
                        StopInPlaceEdit(false);
                    }
                    else if (rubberband != null)
                    {
                        HideRubberband();
                    }
                    else
                    {
                        if (CurrentObject == ObjectType.Select)
                        {
                            DeselectAll();
                        }
                        else
                        {
                            CurrentObject = ObjectType.Select;
                        }
                    }
                    break;
                case Key.Delete:
                    e.Handled = true;
                    DeleteSelected();
                    break;
            }

            if (!e.Handled)
                base.OnKeyDown(e);
        }

        #endregion KeyBoard Event Handler

        /// <summary>
        /// Runs once, before the first use of DesignerCanvas. The gestures are added to shared
        /// static commands, so they apply wherever those commands are bound.
        /// </summary>
        static DesignerCanvas()
        {
            // Inserting at index 0 places F2 ahead of the gestures the Properties command already
            // has.
            ApplicationCommands.Properties.InputGestures.Insert(0, new KeyGesture(Key.F2));

            LabelProperties.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.Control));
            EditLock.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control));

            // These Ctrl+Shift arrow gestures rely on the preview arrow handling ignoring Shift,
            // so the keys are not taken for moving items.
            EditingCommands.IncreaseFontSize.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Control | ModifierKeys.Shift));
            EditingCommands.DecreaseFontSize.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Control | ModifierKeys.Shift));

            ViewZoomIn.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt | ModifierKeys.Control));
            ViewZoomOut.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt | ModifierKeys.Control));
            ViewFitWindow.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Alt | ModifierKeys.Control));
            ViewRefresh.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));

            DataBegin.InputGestures.Add(new KeyGesture(Key.Home, ModifierKeys.Control | ModifierKeys.Shift));
            DataLeft.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control | ModifierKeys.Shift));
            DataRight.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control | ModifierKeys.Shift));
            DataEnd.InputGestures.Add(new KeyGesture(Key.End, ModifierKeys.Control | ModifierKeys.Shift));
            DataView.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            DataFind.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
        }
    }
}
