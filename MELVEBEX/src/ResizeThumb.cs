/*
 * Thumb that resizes every selected, unlocked DesignerItem on the canvas at once, from the edge or
 * corner given by its own alignments. DragStarted takes the item from DataContext and the canvas
 * from the item's visual parent, then starts change logging. DragDelta clamps the change so no
 * item goes below its minimum size and hands each item's new bounds to ChangePosition.
 * DragCompleted stops logging and passes on whether the drag was canceled. A double-click on a
 * selected item opens its properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MELVEBEX
{
	public class ResizeThumb : Thumb
	{
		private DesignerItem designerItem;
		private DesignerCanvas designerCanvas;

		public ResizeThumb()
		{
			DragStarted += new DragStartedEventHandler(ResizeThumb_DragStarted);
			DragCompleted += new DragCompletedEventHandler(ResizeThumb_DragCompleted);
			DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// designerItem and designerCanvas are set only in ResizeThumb_DragStarted; while
			// either is null, the press goes to the base Thumb.
			if (e.ClickCount >= 2 && designerItem != null && designerCanvas != null && designerItem.IsSelected)
			{
				e.Handled = true;
				designerCanvas.OnItemProperty(designerItem, true);
			}
			else
			{
				base.OnPreviewMouseDown(e);
			}
		}

		private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			this.designerItem = this.DataContext as DesignerItem;
			if (this.designerItem != null)
			{
				this.designerCanvas = VisualTreeHelper.GetParent(this.designerItem) as DesignerCanvas;
				if (this.designerCanvas != null)
					this.designerCanvas.StartLogItemDragging();
			}
			else
			{
				this.designerCanvas = null;
			}
		}

		private void ResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (designerCanvas != null)
			{
				designerCanvas.StopLogItemDragging(e.Canceled);
			}
		}

		private void ResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			// A locked canvas or an unselected owning item ignores the drag entirely.
			if (designerItem != null && designerCanvas != null && designerItem.IsSelected && !designerCanvas.IsLocked)
			{
				// The shrink allowed is the smallest room above minimum size across all unlocked
				// selected items, so every item shrinks by the same amount. For example, heights
				// 100 and 60 with minimum 40 give room of 60 and 20, so a 50-pixel shrink is
				// clamped to 20 for both.
				double minDeltaHorizontal = double.MaxValue;
				double minDeltaVertical = double.MaxValue;

				double dragDeltaVertical, dragDeltaHorizontal;
				foreach (DesignerItem i in designerCanvas.SelectedItems)
				{
					if (i.IsLocked)
						continue;
					Size size = DesignerCanvas.GetItemMinSize(i);
					minDeltaVertical = Math.Min(minDeltaVertical, i.ActualHeight - size.Height);
					minDeltaHorizontal = Math.Min(minDeltaHorizontal, i.ActualWidth - size.Width);
				}

				foreach (DesignerItem i in designerCanvas.SelectedItems)
				{
					if (i.IsLocked)
						continue;
					// A corner or edge handle stretched along one axis changes only that axis; each
					// item gets its own info, since ChangePosition writes into it.
					Objects.ItemPositionChangeInfo changeInfo = new Objects.ItemPositionChangeInfo(this.VerticalAlignment == VerticalAlignment.Stretch || this.HorizontalAlignment == HorizontalAlignment.Stretch);
					switch (this.VerticalAlignment)
					{
						case VerticalAlignment.Top:
							{
								// For the top edge, a positive VerticalChange moves the edge down
								// and shrinks the item; the edge moves and the height changes by
								// the same clamped amount.
								dragDeltaVertical = Math.Min(e.VerticalChange, minDeltaVertical);
								changeInfo.NewY = Canvas.GetTop(i) + dragDeltaVertical;
								changeInfo.NewHeight = i.ActualHeight - dragDeltaVertical;
								break;
							}
						case VerticalAlignment.Bottom:
							{
								// Negated because dragging the bottom edge up shrinks the item. A
								// 30-pixel upward drag gives 30 and height minus 30; dragging down
								// gives a negative value, which the clamp never limits, so growth
								// is unbounded.
								dragDeltaVertical = Math.Min(-e.VerticalChange, minDeltaVertical);
								changeInfo.NewHeight = i.ActualHeight - dragDeltaVertical;
								break;
							}
					}
					switch (this.HorizontalAlignment)
					{
						case HorizontalAlignment.Left:
							{
								dragDeltaHorizontal = Math.Min(e.HorizontalChange, minDeltaHorizontal);
								changeInfo.NewX = Canvas.GetLeft(i) + dragDeltaHorizontal;
								changeInfo.NewWidth = i.ActualWidth - dragDeltaHorizontal;
								break;
							}
						case HorizontalAlignment.Right:
							{
								// Same rule as the bottom edge: only a leftward drag, which
								// shrinks the width, is clamped.
								dragDeltaHorizontal = Math.Min(-e.HorizontalChange, minDeltaHorizontal);
								changeInfo.NewWidth = i.ActualWidth - dragDeltaHorizontal;
								break;
							}
					}
					designerCanvas.ChangePosition(i, changeInfo);
				}
				e.Handled = true;

				// Forces commands to re-evaluate whether they can run once the sizes have changed.
				CommandManager.InvalidateRequerySuggested();
			}
		}
	}
}
