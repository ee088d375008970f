/*
 * The program's line object: a straight line across its box, as thick as the box is high, cut to
 * whole device pixels (at least one). A quarter turn of the item makes it vertical.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Milelix.PixelAlignControl;

namespace MELVEBEX.Objects
{
	public class ObjectLine : PixelAlignControl, IItemContent, IPropertyChanged, IObjectSize
	{
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Line, IconFile = @"Images\ObjectLine.png" };
		public ItemTypeDesc ItemTypeDesc
		{
			get { return ObjectLine._itemTypeDesc; }
		}

		/// <summary>
		/// No page of its own: the General page sets its length and thickness.
		/// </summary>
		public UcPropertyPage CreatePropertyPage()
		{
			return null;
		}

		static ObjectLine()
		{
			ForegroundProperty.OverrideMetadata(typeof(ObjectLine), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged));
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			var helper = GetPixelAlignHelper();
			Size size = helper.PixelAlign(new Size(ActualWidth, ActualHeight));
			size.Height = Math.Max(size.Height, helper.PixelToHeight(1));
			drawingContext.DrawRectangle(Foreground, null, new Rect(size));
		}

		/// <summary>
		/// One device pixel is the thinnest; a click proposes 20 mm by 0.5 mm.
		/// </summary>
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			minSize = new Size(minSize.Width, GetPixelAlignHelper().PixelToHeight(1));
			preferSize = new Size(20 * 96 / 25.4, 0.5 * 96 / 25.4);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
	}
}
