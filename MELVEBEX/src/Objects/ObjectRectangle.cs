/*
 * The program's rectangle object: a rectangle, rounded rectangle, circle or ellipse in its box,
 * outlined with a line of whole device pixels, or filled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Milelix.PixelAlignControl;

namespace MELVEBEX.Objects
{
	public class ObjectRectangle : PixelAlignControl, IItemContent, IPropertyChanged, IObjectSize
	{
		/// <summary>
		/// One descriptor is shared by every rectangle object and supplies the name and icon shown
		/// for the type.
		/// </summary>
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Rectangle, IconFile = @"Images\ObjectRectangle.png" };
		public ItemTypeDesc ItemTypeDesc
		{
			get { return ObjectRectangle._itemTypeDesc; }
		}

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropRectangle(this);
		}

		/// <summary>
		/// Every shape setting below uses OnVisualValueChanged, so a change only redraws the
		/// object.
		/// </summary>
		public static readonly DependencyProperty RectangleTypeProperty = DependencyProperty.Register("RectangleType", typeof(ObjectRectType), typeof(ObjectRectangle), new UIPropertyMetadata(ObjectRectType.Rectangle, OnVisualValueChanged));

		public static readonly DependencyProperty InternalFillProperty = DependencyProperty.Register("InternalFill", typeof(bool), typeof(ObjectRectangle), new UIPropertyMetadata(false, OnVisualValueChanged));

		/// <summary>
		/// Lengths in 1/96 inch: the line 0.5 mm, the corner radius 2 mm.
		/// </summary>
		public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(ObjectRectangle), new UIPropertyMetadata(0.5 * 96 / 25.4, OnVisualValueChanged));

		/// <summary>
		/// 2 * 96 is computed as an integer (192) before the division by 25.4, which gives about
		/// 7.56.
		/// </summary>
		public static readonly DependencyProperty RoundWidthProperty = DependencyProperty.Register("RoundWidth", typeof(double), typeof(ObjectRectangle), new UIPropertyMetadata(2 * 96 / 25.4, OnVisualValueChanged));

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("图形种类。")]
		public ObjectRectType RectangleType
		{
			get { return (ObjectRectType)GetValue(RectangleTypeProperty); }
			set { SetValue(RectangleTypeProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("是否填充内部。")]
		public bool InternalFill
		{
			get { return (bool)GetValue(InternalFillProperty); }
			set { SetValue(InternalFillProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("线宽（1/96英寸为单位）。")]
		public double LineWidth
		{
			get { return (double)GetValue(LineWidthProperty); }
			set { SetValue(LineWidthProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("圆角半径（1/96英寸为单位）。")]
		public double RoundWidth
		{
			get { return (double)GetValue(RoundWidthProperty); }
			set { SetValue(RoundWidthProperty, value); }
		}

		static ObjectRectangle()
		{
			// Foreground defaults to black for this type, and a change of colour also redraws the
			// shape.
			ForegroundProperty.OverrideMetadata(typeof(ObjectRectangle), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged));
		}

		/// <summary>
		/// The box and the line are cut to whole device pixels, and the pen runs inside the box,
		/// so the outer edge is the box's edge.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			var helper = GetPixelAlignHelper();
			Rect box = new Rect(helper.PixelAlign(new Size(ActualWidth, ActualHeight)));
			// The line is rounded to whole device pixels, and never drops below one, so a
			// LineWidth of zero or one thinner than a pixel still draws a one-pixel line.
			double line = helper.PixelToWidth(Math.Max(1, helper.WidthToPixel(LineWidth)));
			Brush fill = InternalFill ? Foreground : null;
			Pen pen = new Pen(Foreground, line);
			Rect inner = box;
			// The pen is centred on its path, so moving the path in by half the line keeps the
			// stroke inside the box. For example, a box 100 wide with a 2-wide line gives a path
			// from 1 to 99, and the stroke covers 0 to 100.
			inner.Inflate(-line / 2, -line / 2);
			// When the box is thinner than two half-lines, Inflate leaves an empty rect, and the
			// whole box is painted solid instead.
			if (inner.IsEmpty)
			{
				drawingContext.DrawRectangle(Foreground, null, box);
				return;
			}

			Point center = new Point(inner.X + inner.Width / 2, inner.Y + inner.Height / 2);
			switch (RectangleType)
			{
				case ObjectRectType.RoundRectangle:
					// RoundWidth serves as both corner radii. Only this case uses it.
					drawingContext.DrawRoundedRectangle(fill, pen, inner, RoundWidth, RoundWidth);
					break;
				case ObjectRectType.Circle:
					// The smaller half-side is used so the circle fits the box. An inner box of
					// 100 by 40 gives a radius of 20, centred.
					double radius = Math.Min(inner.Width, inner.Height) / 2;
					drawingContext.DrawEllipse(fill, pen, center, radius, radius);
					break;
				case ObjectRectType.Ellipse:
					drawingContext.DrawEllipse(fill, pen, center, inner.Width / 2, inner.Height / 2);
					break;
				// Rectangle, and any value not listed above, draws a plain rectangle.
				default:
					drawingContext.DrawRectangle(fill, pen, inner);
					break;
			}
		}

		/// <summary>
		/// A click proposes 20 by 10 mm.
		/// </summary>
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			// 20 by 10 mm is about 75.6 by 37.8 units. minSize is left as passed in.
			preferSize = new Size(20 * 96 / 25.4, 10 * 96 / 25.4);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		/// <summary>
		/// Listeners are raised only after the base class has handled the change.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
	}
}
