using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MELVEBEX.Objects;

namespace MELVEBEX
{
	/// <summary>
	/// The box that holds one object on the designer canvas; Content is the object control.
	/// Saved, pasted and printed through XAML, so all its state is in dependency properties.
	/// </summary>
	public class DesignerItem : ContentControl
	{
		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// Whole degrees, kept in 0..359; the content is shown turned by it.
		/// </summary>
		public static readonly DependencyProperty RotateAngleProperty =
			DependencyProperty.Register("RotateAngle", typeof(int), typeof(DesignerItem),
			new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnRotateAngleChanged), new CoerceValueCallback(CoerceRotateAngle)));

		public int RotateAngle
		{
			get { return (int)GetValue(RotateAngleProperty); }
			set { SetValue(RotateAngleProperty, value); }
		}

		/// <summary>
		/// False keeps the item off the printout.
		/// </summary>
		public static readonly DependencyProperty IsPrintProperty =
			DependencyProperty.Register("IsPrint", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(true));

		public bool IsPrint
		{
			get { return (bool)GetValue(IsPrintProperty); }
			set { SetValue(IsPrintProperty, value); }
		}

		/// <summary>
		/// A locked item is not moved or resized by the mouse or the keyboard.
		/// </summary>
		public static readonly DependencyProperty IsLockedProperty =
			DependencyProperty.Register("IsLocked", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

		public bool IsLocked
		{
			get { return (bool)GetValue(IsLockedProperty); }
			set { SetValue(IsLockedProperty, value); }
		}

		public double CenterHorizontal
		{
			get { return Canvas.GetLeft(this) + Width / 2; }
		}

		public double CenterVertical
		{
			get { return Canvas.GetTop(this) + Height / 2; }
		}

		/// <summary>
		/// Raised for the changes the designer logs for undo: position, size, rotation, print and
		/// lock.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		private bool showResizeBorder = true;
		private bool rotating = false;
		private Point? dragStart = null;
		private Point dragLast;
		private bool dragging = false;

		static DesignerItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
		}

		protected DesignerCanvas Designer
		{
			get { return Parent as DesignerCanvas; }
		}

		protected ResizeDecorator Decorator
		{
			get { return GetTemplateChild("PART_ResizeDecorator") as ResizeDecorator; }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// The box swap of a quarter turn follows from RotateAngle and is not reported itself,
			// so undo and redo replay only the angle.
			if (PropertyChanged != null && !rotating &&
				(e.Property == Canvas.LeftProperty || e.Property == Canvas.TopProperty ||
				 e.Property == WidthProperty || e.Property == HeightProperty ||
				 e.Property == RotateAngleProperty || e.Property == IsPrintProperty || e.Property == IsLockedProperty))
			{
				PropertyChanged(this, e);
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			UpdateDecorator();
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);
			ApplyRotateAngle();
		}

		#region Chrome

		/// <summary>
		/// Shows or hides the resize chrome of a selected item (hidden while editing in place).
		/// </summary>
		public void ShowResizeBorder(bool show)
		{
			showResizeBorder = show;
			UpdateDecorator();
		}

		/// <summary>
		/// The primary selected item, the anchor of the align commands, has its own chrome look.
		/// </summary>
		public void UpdateSizeChromeInfo(bool isPrimary)
		{
			ResizeDecorator decorator = Decorator;
			if (decorator != null && decorator.Chrome != null)
				decorator.Chrome.IsPrimary = isPrimary;
		}

		private void UpdateDecorator()
		{
			ResizeDecorator decorator = Decorator;
			if (decorator != null)
				decorator.ShowDecorator = IsSelected && showResizeBorder;
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as DesignerItem).UpdateDecorator();
		}

		#endregion

		#region Rotate

		private static object CoerceRotateAngle(DependencyObject d, object value)
		{
			return ((int)value % 360 + 360) % 360;
		}

		private static void OnRotateAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DesignerItem item = d as DesignerItem;
			item.ApplyRotateAngle();

			// A quarter turn swaps the box's width and height about its centre.
			DesignerCanvas canvas = item.Designer;
			if (canvas != null && ((int)e.NewValue - (int)e.OldValue) % 180 != 0)
			{
				item.rotating = true;
				try
				{
					canvas.CenterRotateItem90(item);
				}
				finally
				{
					item.rotating = false;
				}
			}
		}

		private void ApplyRotateAngle()
		{
			Control content = Content as Control;
			if (content == null)
				return;
			if (RotateAngle == 0)
				content.ClearValue(FrameworkElement.LayoutTransformProperty);
			else
				content.LayoutTransform = new RotateTransform(RotateAngle);
		}

		#endregion

		#region Mouse

		/// <summary>
		/// A click on the item, passed on by the canvas (which handles Ctrl itself): Shift toggles
		/// the item in the selection, a plain click selects it; the left button then drags the
		/// selected items.
		/// </summary>
		public void OnParentMouseDown(MouseButtonEventArgs e)
		{
			DesignerCanvas canvas = Designer;
			if (canvas == null)
				return;

			if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				if (IsSelected)
				{
					canvas.DeselectItem(this);
					return;
				}
				canvas.SelectItem(this, true);
			}
			else if (IsSelected)
				canvas.SelectItem(this, true);
			else
				canvas.SelectItem(this);

			if (e.ChangedButton == MouseButton.Left && !canvas.IsLocked && CaptureMouse())
			{
				dragStart = e.GetPosition(null);
				dragLast = e.GetPosition(canvas);
				dragging = false;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			DesignerCanvas canvas = Designer;
			if (dragStart == null || canvas == null || e.LeftButton != MouseButtonState.Pressed)
				return;

			if (!dragging)
			{
				Vector moved = e.GetPosition(null) - dragStart.Value;
				if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
					Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
					return;
				dragging = true;
				canvas.StartLogItemDragging();
			}

			Point pos = e.GetPosition(canvas);
			Vector delta = pos - dragLast;
			dragLast = pos;
			foreach (DesignerItem item in canvas.SelectedItems)
			{
				if (!item.IsLocked)
					canvas.SetPos(item, Canvas.GetLeft(item) + delta.X, Canvas.GetTop(item) + delta.Y);
			}
			e.Handled = true;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.ChangedButton == MouseButton.Left && dragStart != null)
			{
				e.Handled = true;
				ReleaseMouseCapture();
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			dragStart = null;
			if (dragging)
			{
				dragging = false;
				DesignerCanvas canvas = Designer;
				if (canvas != null)
				{
					canvas.StopLogItemDragging(false);
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		#endregion
	}
}
