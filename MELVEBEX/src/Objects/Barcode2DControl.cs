/*
 * Base of the 2D barcode objects (QR code, PDF417). UpdateBarcodeCache has the derived class's
 * encoder turn Text into a module matrix; UpdateVisualCache picks one whole number of device
 * pixels per module, the same across the symbol and its quiet zone, so the modules stay square
 * and pixel-aligned; OnRender places the symbol by the content alignment and draws each run of
 * dark modules in a row as one rectangle, as Barcode1DControl draws its bars.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Milelix.PixelAlignControl;

namespace MELVEBEX.Objects
{
	public abstract class Barcode2DControl : BarcodeControl, IItemContent, IPropertyChanged, IItemData, IObjectSize, IHorizontalContentAlignment, IVerticalContentAlignment
	{
		public abstract ItemTypeDesc ItemTypeDesc { get; }

		public abstract UcPropertyPage CreatePropertyPage();

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Barcode2DControl), new UIPropertyMetadata("1234567890", OnBarcodeValueChanged));

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Barcode Param"), Description("条码文本。")]
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Description("对象数据。")]
		public DataProperty ItemData
		{
			get { return (DataProperty)GetValue(DataProperty.ItemDataProperty); }
			set
			{
				if (value == null)
					ClearValue(DataProperty.ItemDataProperty);
				else
					SetValue(DataProperty.ItemDataProperty, value);
			}
		}

		/// <summary>
		/// Dark modules indexed [x, y] without the quiet zone; null when Text can't be encoded.
		/// </summary>
		protected bool[,] modules;

		/// <summary>
		/// Device pixels per module along each axis, chosen by UpdateVisualCache.
		/// </summary>
		protected int modulePixelsX, modulePixelsY;

		/// <summary>
		/// Encodes the text with the object's own encoder and options; false when it can't.
		/// </summary>
		protected abstract bool Encode(string text, out bool[,] modules);

		/// <summary>
		/// Light modules kept around the symbol on every side.
		/// </summary>
		protected abstract int QuietZone { get; }

		/// <summary>
		/// Module size, in 1/96 inch, of the size proposed when the object is placed by a click.
		/// </summary>
		protected abstract double PreferModuleSize { get; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool Valid { get { return modules != null; } }

		protected int ModulesX { get { return modules.GetLength(0) + QuietZone * 2; } }
		protected int ModulesY { get { return modules.GetLength(1) + QuietZone * 2; } }

		/// <summary>
		/// Unlike Barcode1DControl, a text that can't be encoded clears the symbol, so a stale
		/// barcode is never printed.
		/// </summary>
		public override void UpdateBarcodeCache()
		{
			bool[,] result;
			modules = Encode(Text, out result) ? result : null;
			OnBarcodeResultChanged(this);
		}

		public override void UpdateVisualCache()
		{
			if (!Valid)
			{
				// Nothing is drawn, but the old symbol must still leave the screen.
				InvalidateVisual();
				return;
			}

			var helper = GetPixelAlignHelper();
			// The small addition keeps a box sized to whole pixels from losing one to rounding.
			double module = Math.Min(ActualWidth / ModulesX, ActualHeight / ModulesY) + 0.0001;
			modulePixelsX = Math.Max(1, helper.WidthToPixel(module));
			modulePixelsY = Math.Max(1, helper.HeightToPixel(module));
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (!Valid || modulePixelsX <= 0) return;

			var helper = GetPixelAlignHelper();
			int quietZone = QuietZone, cx = modules.GetLength(0), cy = modules.GetLength(1);
			double width = helper.PixelToWidth(modulePixelsX * ModulesX);
			double height = helper.PixelToHeight(modulePixelsY * ModulesY);
			double left = GetHorizontalAlignOffset(ref width);
			double top = GetVerticalAlignOffset(ref height);
			double kx = width / ModulesX, ky = height / ModulesY;

			var brLight = new SolidColorBrush(LightColor);
			brLight.Freeze();
			drawingContext.DrawRectangle(brLight, null, new Rect(left, top, width, height));
			var brDark = new SolidColorBrush(DarkColor);
			brDark.Freeze();
			for (int y = 0; y < cy; y++)
			{
				for (int x = 0; x < cx; x++)
				{
					if (!modules[x, y]) continue;
					int x0 = x;
					while (x + 1 < cx && modules[x + 1, y]) x++;
					drawingContext.DrawRectangle(brDark, null,
						new Rect(left + (quietZone + x0) * kx, top + (quietZone + y) * ky, (x - x0 + 1) * kx, ky));
				}
			}
		}

		/// <summary>
		/// One device pixel per module is the least; a click proposes PreferModuleSize rounded to
		/// whole pixels.
		/// </summary>
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			if (!Valid) return;

			var helper = GetPixelAlignHelper();
			minSize = new Size(helper.PixelToWidth(ModulesX), helper.PixelToHeight(ModulesY));
			double module = helper.PixelToWidth(Math.Max(1, (int)Math.Round(PreferModuleSize * Resolution.Width / 96.0)));
			preferSize = new Size(ModulesX * module, ModulesY * module);
		}

		/// <summary>
		/// A longer text needs more modules: when the box is too small for one pixel per module,
		/// the least size that fits is proposed.
		/// </summary>
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			if (Text == shownData) return;

			Text = shownData;
			Size minSize = new Size(), size = new Size();
			CalcInitSize(ref minSize, ref size);
			if (Valid && (ActualWidth < minSize.Width || ActualHeight < minSize.Height))
				preferSize = new Size(Math.Max(ActualWidth, minSize.Width), Math.Max(ActualHeight, minSize.Height));
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		/// <summary>
		/// Forwards every change except Text, which follows the item's data.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null && !e.Property.Equals(TextProperty))
				PropertyChanged(this, e);
		}
	}
}
