using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MELVEBEX
{
    /// <summary>
    /// Adorner over a designer item that hosts its ResizeChrome. The chrome takes the item's
    /// size and zoom, so thumb drags come in canvas units; only the thumbs and the frame are kept
    /// at a fixed size on screen.
    /// </summary>
    public class ResizeAdorner : Adorner
    {
        /// <summary>
        /// Thumb and frame sizes in screen pixels.
        /// </summary>
        protected const double ThumbPixels = 7;
        protected const double FramePixels = 1;

        private VisualCollection visuals;
        public ResizeChrome chrome;

        public ResizeAdorner(ContentControl item)
            : base(item)
        {
            SnapsToDevicePixels = true;
            chrome = new ResizeChrome();
            chrome.DataContext = item;
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The item's transform holds the canvas zoom: one canvas unit spans 'scale' pixels.
            Point origin = transform.Transform(new Point(0, 0));
            Point unit = transform.Transform(new Point(1, 1));
            double scale = Math.Max(Math.Abs(unit.X - origin.X), Math.Abs(unit.Y - origin.Y));
            if (scale > 0.0001)
            {
                chrome.ThumbSize = ThumbPixels / scale;
                chrome.BorderThickness = new Thickness(FramePixels / scale);
            }
            return base.GetDesiredTransform(transform);
        }
    }

    /// <summary>
    /// The frame and resize thumbs of a selected item; its template (Themes/Generic.xaml) puts a
    /// ResizeThumb on each edge and corner, whose alignment tells which edges it moves.
    /// </summary>
    public class ResizeChrome : Control
    {
        public static readonly DependencyProperty IsPrimaryProperty =
            DependencyProperty.Register("IsPrimary", typeof(bool), typeof(ResizeChrome), new FrameworkPropertyMetadata(false));

        public bool IsPrimary
        {
            get { return (bool)GetValue(IsPrimaryProperty); }
            set { SetValue(IsPrimaryProperty, value); }
        }

        /// <summary>
        /// Side of a thumb; ThumbMargin follows it so the thumbs sit centred on the edges.
        /// </summary>
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register("ThumbSize", typeof(double), typeof(ResizeChrome),
            new FrameworkPropertyMetadata(3.0, new PropertyChangedCallback(OnThumbSizeChanged)));

        public double ThumbSize
        {
            get { return (double)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public static readonly DependencyProperty ThumbMarginProperty =
            DependencyProperty.Register("ThumbMargin", typeof(Thickness), typeof(ResizeChrome), new FrameworkPropertyMetadata(new Thickness(-1.5)));

        public Thickness ThumbMargin
        {
            get { return (Thickness)GetValue(ThumbMarginProperty); }
            set { SetValue(ThumbMarginProperty, value); }
        }

        private static void OnThumbSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ResizeChrome).ThumbMargin = new Thickness(-(double)e.NewValue / 2);
        }

        static ResizeChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeChrome), new FrameworkPropertyMetadata(typeof(ResizeChrome)));
        }
    }
}
