/*
 * Draws both rulers in OnRender from the offset, zoom and ruler properties, and asks derived
 * classes to re-place their children through UpdateChildrenPosition when the size, ruler
 * visibility or ruler thickness change, but only once the canvas is loaded. Offset and zoom
 * changes here only trigger a re-render. DrawRuler handles one axis at a time: it picks a tick
 * step from the zoom, walks the millimetre indices that cover the visible strip, and draws ticks
 * and labels clipped to that strip.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELVEBEX
{
    /// <summary>
    /// A canvas that draws millimetre rulers along its top and left edges. The view is the area
    /// below and right of them; derived classes place their children there in
    /// UpdateChildrenPosition. The offsets and zooms map canvas units (1/96 inch) to the view:
    /// a unit u is drawn at (u + offset) * zoom from the view's edge.
    /// </summary>
    public class RulerCanvas : Canvas
    {
        /// <summary>
        /// Offsets are in canvas units and zooms in pixels per canvas unit; AffectsRender redraws
        /// the rulers on change, but children are not moved by these four.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty HorizontalZoomProperty = DependencyProperty.Register("HorizontalZoom", typeof(double), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty VerticalZoomProperty = DependencyProperty.Register("VerticalZoom", typeof(double), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Visibility and thickness change the view's size, so besides redrawing they re-place the
        /// children through OnRulerLayoutChanged.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalRulerVisibleProperty = DependencyProperty.Register("IsHorizontalRulerVisible", typeof(bool), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRulerLayoutChanged)));
        public static readonly DependencyProperty IsVerticalRulerVisibleProperty = DependencyProperty.Register("IsVerticalRulerVisible", typeof(bool), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRulerLayoutChanged)));
        public static readonly DependencyProperty RulerHeightProperty = DependencyProperty.Register("RulerHeight", typeof(double), typeof(RulerCanvas),
            new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRulerLayoutChanged)));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public double HorizontalZoom
        {
            get { return (double)GetValue(HorizontalZoomProperty); }
            set { SetValue(HorizontalZoomProperty, value); }
        }

        public double VerticalZoom
        {
            get { return (double)GetValue(VerticalZoomProperty); }
            set { SetValue(VerticalZoomProperty, value); }
        }

        public bool IsHorizontalRulerVisible
        {
            get { return (bool)GetValue(IsHorizontalRulerVisibleProperty); }
            set { SetValue(IsHorizontalRulerVisibleProperty, value); }
        }

        public bool IsVerticalRulerVisible
        {
            get { return (bool)GetValue(IsVerticalRulerVisibleProperty); }
            set { SetValue(IsVerticalRulerVisibleProperty, value); }
        }

        /// <summary>
        /// Thickness of each ruler.
        /// </summary>
        public double RulerHeight
        {
            get { return (double)GetValue(RulerHeightProperty); }
            set { SetValue(RulerHeightProperty, value); }
        }

        /// <summary>
        /// Width of the view right of the vertical ruler.
        /// </summary>
        public double ViewWidth
        {
            // The ruler is subtracted only when the vertical ruler is shown. The result is clamped
            // at 0, so a canvas narrower than the ruler gives an empty view, which DrawRuler
            // skips.
            get { return Math.Max(ActualWidth - (IsVerticalRulerVisible ? RulerHeight : 0), 0); }
        }

        /// <summary>
        /// Height of the view below the horizontal ruler.
        /// </summary>
        public double ViewHeight
        {
            get { return Math.Max(ActualHeight - (IsHorizontalRulerVisible ? RulerHeight : 0), 0); }
        }

        private static void OnRulerLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before Loaded, derived classes may not have their parts yet, so changes made while
            // the canvas is being built are ignored here.
            if ((d as RulerCanvas).IsLoaded)
                (d as RulerCanvas).UpdateChildrenPosition();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Children are placed from Loaded on, when derived classes have found their parts.
            if (IsLoaded)
                UpdateChildrenPosition();
        }

        /// <summary>
        /// Places the children in the view; called when the size or the rulers change.
        /// </summary>
        protected virtual void UpdateChildrenPosition()
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double ruler = RulerHeight;
            // Each ruler starts after the other ruler's thickness, so the two never overlap; the
            // shared corner is filled separately below.
            double left = IsVerticalRulerVisible ? ruler : 0;
            double top = IsHorizontalRulerVisible ? ruler : 0;
            if (IsHorizontalRulerVisible)
                DrawRuler(dc, new Rect(left, 0, ViewWidth, ruler), true, HorizontalOffset, HorizontalZoom);
            if (IsVerticalRulerVisible)
                DrawRuler(dc, new Rect(0, top, ruler, ViewHeight), false, VerticalOffset, VerticalZoom);
            // The top-left square is covered by neither ruler, so it is painted plain when both
            // are shown.
            if (IsHorizontalRulerVisible && IsVerticalRulerVisible)
                dc.DrawRectangle(SystemColors.ControlBrush, null, new Rect(0, 0, ruler, ruler));
        }

        /// <summary>
        /// Ticks every millimetre (or the smallest of 1, 5, 10, 50 mm at least 4 pixels apart),
        /// longer ticks every 5 and 10 steps, and numbers where they fit.
        /// </summary>
        protected void DrawRuler(DrawingContext dc, Rect area, bool horizontal, double offset, double zoom)
        {
            // Written as !(zoom > 0) so a NaN zoom also returns. The return comes before PushClip,
            // so no unmatched Pop can happen.
            if (area.Width <= 0 || area.Height <= 0 || !(zoom > 0) || double.IsNaN(offset) || double.IsInfinity(offset))
                return;

            // Ticks before the view edge get negative positions and the last tick may run past the
            // end; the clip hides both.
            dc.PushClip(new RectangleGeometry(area));
            dc.DrawRectangle(SystemColors.ControlLightLightBrush, null, area);

            Pen pen = new Pen(SystemColors.ControlDarkDarkBrush, 1);
            double pixelsPerMm = 96 / LabelProperty.mmPerInch * zoom;
            double step = 1;
            // For example, at 0.5 pixels per mm, 1 and 5 mm give 0.5 and 2.5 pixels, and 10 mm
            // gives 5, so step is 10. If no step reaches 4 pixels, the loop ends with step left at
            // 50.
            foreach (double s in new double[] { 1, 5, 10, 50 })
            {
                step = s;
                if (s * pixelsPerMm >= 4)
                    break;
            }
            // With step 10 at 0.5 pixels per mm, labelStep 100 spans 50 pixels and stays; labels
            // are always a power-of-ten multiple of the tick step.
            double labelStep = step * 10;
            while (labelStep * pixelsPerMm < 30)
                labelStep *= 10;

            double length = horizontal ? area.Width : area.Height;
            double thickness = horizontal ? area.Height : area.Width;
            // For example, an offset of -96 (one inch scrolled) puts the view edge at mmPerInch
            // millimetres.
            double originMm = -offset * LabelProperty.mmPerInch / 96;  // the mm value at the view edge
            // labelStep / step is a whole power of ten; rounding keeps floating error from making
            // it 9 or 99.
            long labelEvery = (long)Math.Round(labelStep / step);
            // The last index rounds up so a tick just past the far edge is still drawn, leaving no
            // gap at the end.
            long lastIndex = (long)Math.Ceiling((originMm + length / pixelsPerMm) / step);
            Typeface typeface = new Typeface(SystemFonts.MessageFontFamily.Source);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            // The first index rounds down, so the tick at or just before the view edge is
            // included; indices may be negative when the view is scrolled left or up.
            for (long index = (long)Math.Floor(originMm / step); index <= lastIndex; index++)
            {
                double mm = index * step;
                // Whole pixels plus a half keep 1-pixel ticks sharp.
                double pos = Math.Floor((mm - originMm) * pixelsPerMm) + 0.5;
                bool labelled = index % labelEvery == 0;
                // Labelled ticks span the whole ruler, every fifth index half and the rest a
                // quarter. With step 10, for example, half ticks fall every 50 mm and full ones
                // every 100 mm. The % tests also work for negative indices, whose remainder is 0
                // at the same multiples.
                double tick = labelled ? thickness : (index % 5 == 0 ? thickness / 2 : thickness / 4);

                // Ticks grow from the edge that borders the view: upward from the bottom of the
                // horizontal ruler and leftward from the right of the vertical one.
                if (horizontal)
                    dc.DrawLine(pen, new Point(area.Left + pos, area.Bottom - tick), new Point(area.Left + pos, area.Bottom));
                else
                    dc.DrawLine(pen, new Point(area.Right - tick, area.Top + pos), new Point(area.Right, area.Top + pos));

                if (labelled)
                {
                    // Labels show the millimetre value in the current culture; pixelsPerDip lets
                    // FormattedText size the text for the monitor's DPI.
                    FormattedText text = new FormattedText(mm.ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeface, 9, SystemColors.ControlTextBrush, pixelsPerDip);
                    if (horizontal)
                        dc.DrawText(text, new Point(area.Left + pos + 2, area.Top));
                    else
                        dc.DrawText(text, new Point(area.Left + 1, area.Top + pos + 1));
                }
            }
            // Balances the PushClip above so later drawing is not clipped to this ruler.
            dc.Pop();
        }
    }
}
