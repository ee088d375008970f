/*
 * Converts between device-independent units, at 96 per inch, and whole device pixels, using a
 * resolution captured from the control when the helper is made.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Milelix.PixelAlignControl
{
    /// <summary>
    /// 单点像素对齐算法使用的帮助类。
    /// </summary>
    public class PixelAlignHelper
    {
        protected Size Resolution;

        public PixelAlignHelper(PixelAlignControl control)
        {
            this.Resolution = control.Resolution;
        }

        public int WidthToPixel(double width)
        {
            // Rounds down: at 300 per inch, 10 units is 31.25, so the result is 31 pixels, and
            // PixelToWidth(31) returns 9.92.
            return (int)Math.Floor(width * Resolution.Width / 96.0);
        }
        public double PixelToWidth(int pixel)
        {
            return pixel * 96.0 / Resolution.Width;
        }

        public int HeightToPixel(double height)
        {
            return (int)Math.Floor(height * Resolution.Height / 96.0);
        }

        public double PixelToHeight(int pixel)
        {
            return pixel * 96.0 / Resolution.Height;
        }

        /// <summary>
        /// Shrinks each side to the largest size that spans a whole number of device pixels.
        /// </summary>
        public Size PixelAlign(Size size)
        {
            Size dpi = Resolution;
            return new Size(
                Math.Floor(size.Width * dpi.Width / 96.0) * 96.0 / dpi.Width,
                Math.Floor(size.Height * dpi.Height / 96.0) * 96.0 / dpi.Height);
        }
    }



}
