/*
 * The program's image object: a picture file kept relative to the label file, drawn over its
 * whole box. In grey and black-and-white modes the picture is first scaled to the device's own
 * pixels on white and then converted, so the screen shows the dots a thermal printer prints.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Milelix.PixelAlignControl;

namespace MELVEBEX.Objects
{
	public class ObjectImage : ContentCacheControl, IItemContent, IPropertyChanged, IObjectSize
	{
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Image, IconFile = @"Images\ObjectImage.png" };
		public ItemTypeDesc ItemTypeDesc
		{
			get { return ObjectImage._itemTypeDesc; }
		}

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropImage(this);
		}

		public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(SuperFileName), typeof(ObjectImage), new UIPropertyMetadata(null, OnContentValueChanged));

		public static readonly DependencyProperty ColorModeProperty = DependencyProperty.Register("ColorMode", typeof(ImageColorMode), typeof(ObjectImage), new UIPropertyMetadata(ImageColorMode.BlackWhite, OnVisualValueChanged));

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("图像文件。")]
		public SuperFileName FileName
		{
			get { return (SuperFileName)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("颜色模式。")]
		public ImageColorMode ColorMode
		{
			get { return (ImageColorMode)GetValue(ColorModeProperty); }
			set { SetValue(ColorModeProperty, value); }
		}

		/// <summary>
		/// The picture as loaded, and as drawn; null when the file can't be read.
		/// </summary>
		protected BitmapSource image, shownImage;

		/// <summary>
		/// Drawn size: the whole box in true colour, whole device pixels otherwise.
		/// </summary>
		protected Size shownSize;

		public ObjectImage()
		{
		}

		public ObjectImage(string imageFile)
			: this()
		{
			FileName = new SuperFileName(DataManager.theLabelFile, imageFile);
		}

		public override void UpdateContentCache()
		{
			image = FileName == null ? null : BitmapHelper.LoadImage(FileName.GetActualName(DataManager.theLabelFile));
		}

		public override void UpdateVisualCache()
		{
			shownImage = image;
			shownSize = new Size(ActualWidth, ActualHeight);
			if (image != null && ColorMode != ImageColorMode.TrueColor)
			{
				var helper = GetPixelAlignHelper();
				int width = helper.WidthToPixel(ActualWidth), height = helper.HeightToPixel(ActualHeight);
				if (width > 0 && height > 0)
				{
					// Transparent parts print as paper, so the picture is laid on white first.
					var visual = new DrawingVisual();
					using (DrawingContext dc = visual.RenderOpen())
					{
						dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
						dc.DrawImage(image, new Rect(0, 0, width, height));
					}
					var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
					bitmap.Render(visual);
					shownImage = new FormatConvertedBitmap(bitmap, ColorMode == ImageColorMode.GrayColor ? PixelFormats.Gray8 : PixelFormats.BlackWhite, null, 0);
					shownSize = new Size(helper.PixelToWidth(width), helper.PixelToHeight(height));
				}
			}
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (shownImage != null)
			{
				drawingContext.DrawImage(shownImage, new Rect(shownSize));
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo info)
		{
			base.OnRenderSizeChanged(info);
			// The device pixels follow the size; the loaded picture doesn't.
			if (!IsLocked && !IsFreezed)
				UpdateVisualCache();
		}

		/// <summary>
		/// A click proposes the picture's own size.
		/// </summary>
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			if (image != null)
			{
				preferSize = new Size(image.Width, image.Height);
			}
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
