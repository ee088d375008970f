using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Beldator.Helpers
{
    /// <summary>
    /// An image drawn in grey and half transparent while it is disabled.
    /// </summary>
    public class EnableImage : Image
    {
        public EnableImage()
        {
            IsEnabledChanged += (sender, e) => InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            BitmapSource bitmap = Source as BitmapSource;
            if (IsEnabled || bitmap == null)
            {
                base.OnRender(dc);
                return;
            }
            // Grey8 drops the alpha channel, so the original picture masks the grey copy.
            dc.PushOpacityMask(new ImageBrush(bitmap));
            dc.PushOpacity(0.5);
            dc.DrawImage(new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0), new Rect(RenderSize));
            dc.Pop();
            dc.Pop();
        }
    }
}
