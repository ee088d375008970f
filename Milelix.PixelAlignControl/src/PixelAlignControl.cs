/*
 * A base WPF control for pixel-exact drawing: it keeps a resolution scaler, turns that scaler and
 * the control's own rotation into an effective resolution, and gives derived classes alignment
 * offsets and a pixel conversion helper. When the scaler property changes, the control moves its
 * change subscription from the old scaler to the new one. It then calls the overridable
 * OnControlScalerChanged once, so derived classes rebuild whatever depends on resolution. The
 * static constructor turns off antialiasing and layout rounding for every derived control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace Milelix.PixelAlignControl
{
    /// <summary>
    /// 支持像素级别的绘制控件基类。
    /// 派生类的属性修饰一定要添加属性修改通知，各派生类中加入下列类似代码：
    ///     protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    ///     {
    ///         (d as BarcodeControl).InvalidateVisual();
    ///     }
    /// </summary>
    public abstract class PixelAlignControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// 打印机缩放设备
        /// </summary>
        public static readonly DependencyProperty PixelAlignScalerProperty = DependencyProperty.Register("PixelAlignScaler", typeof(PixelAlignScaler), typeof(PixelAlignControl),
                new UIPropertyMetadata(PixelAlignScaler.Default, OnPixelAlignScalerChanged, CoercePixelAlignScaler));
        /// <summary>
        /// Defaults to the shared PixelAlignScaler.Default instance, and every change goes through
        /// OnPixelAlignScalerChanged.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Description("对象所应用的目标设备的分辨率。")]
        public PixelAlignScaler PixelAlignScaler
        {
            get
            {
                return (PixelAlignScaler)GetValue(PixelAlignScalerProperty);
            }
            set
            {
                // A null assignment through this setter is replaced by the shared Default scaler.
                SetValue(PixelAlignScalerProperty, value != null ? value : PixelAlignScaler.Default);
            }
        }

        /// <summary>
        /// A null value, also from a binding or a direct SetValue, becomes the shared Default scaler.
        /// </summary>
        protected static object CoercePixelAlignScaler(DependencyObject d, object baseValue)
        {
            return baseValue ?? PixelAlignScaler.Default;
        }

        protected static void OnPixelAlignScalerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Old and new values are compared by reference with the shared Default, so Default
            // never gets this control's handler; a scaler without an Owner ignores Add and Remove
            // anyway.
            PixelAlignControl pixelAlignControl = d as PixelAlignControl;

            //解除或添加属性通知
            if (e.OldValue != PixelAlignScaler.Default)
                (e.OldValue as PixelAlignScaler).RemovePropertyChangedHandler(pixelAlignControl.PixelAlignScaler_PropertyChanged);
            // The call after subscribing passes null arguments, which reach OnControlScalerChanged
            // as an empty property name, the same name a scaler sends on Unlock for a batch of
            // changes.
            if (e.NewValue != PixelAlignScaler.Default)
                (e.NewValue as PixelAlignScaler).AddPropertyChangedHandler(pixelAlignControl.PixelAlignScaler_PropertyChanged);
            //更新Visual内容
            pixelAlignControl.PixelAlignScaler_PropertyChanged(pixelAlignControl, null);
        }

        /// <summary>
        /// 通知控件设备缩放变化了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PixelAlignScaler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps a null event argument to an empty name, so overrides always receive a string.
            OnControlScalerChanged(e == null ? string.Empty : e.PropertyName);
        }

        /// <summary>
        /// 设备缩放通知，可重载。
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnControlScalerChanged(string propertyName)
        {
        }

        /// <summary>
        /// Recomputed on every read, with this control as the reference visual, so a 90 or 270
        /// degree rotation of this control swaps the two resolutions.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("得到对象的真实目标设备分辨率。")]
        public Size Resolution
        {
            get
            {
                return PixelAlignScaler.GetVisualResolution(this);
            }
        }

        /// <summary>
        /// 得到当前的像素对齐辅助工具。
        /// </summary>
        /// <returns></returns>
        public PixelAlignHelper GetPixelAlignHelper()
        {
            // The helper copies Resolution once, so get a new one after the scaler or the rotation
            // changes.
            return new PixelAlignHelper(this);
        }

        /// <summary>
        /// 得到水平对齐控件的偏移量。
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public double GetHorizontalAlignOffset(ref double width)
        {
            // The width passed in is clamped to ActualWidth, and for Stretch it is replaced by
            // ActualWidth, so callers must use the updated width together with the returned
            // offset. With ActualWidth 200 and width 150, Center gives 25, Right gives 50, and
            // Left or Stretch give 0. Any value other than Left, Right or Stretch is handled as
            // Center.
            double result = 0.0;
            if (width > this.ActualWidth)
            {
                width = this.ActualWidth;
            }
            switch (this.HorizontalContentAlignment)
            {
                default:
                    result = (this.ActualWidth - width) / 2.0;
                    break;
                case System.Windows.HorizontalAlignment.Left:
                    break;
                case System.Windows.HorizontalAlignment.Right:
                    result = this.ActualWidth - width;
                    break;
                case System.Windows.HorizontalAlignment.Stretch:
                    width = this.ActualWidth;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 得到垂直对齐控件的偏移量。
        /// </summary>
        /// <param name="height"></param>
        /// <returns></returns>
        public double GetVerticalAlignOffset(ref double height)
        {
            // Follows the horizontal rules using ActualHeight: Top gives 0, Bottom the full gap,
            // Stretch fills, and anything else takes half the gap.
            double result = 0.0;
            if (height > this.ActualHeight)
            {
                height = this.ActualHeight;
            }
            switch (this.VerticalContentAlignment)
            {
                default:
                    result = (this.ActualHeight - height) / 2.0;
                    break;
                case System.Windows.VerticalAlignment.Top:
                    break;
                case System.Windows.VerticalAlignment.Bottom:
                    result = this.ActualHeight - height;
                    break;
                case System.Windows.VerticalAlignment.Stretch:
                    height = this.ActualHeight;
                    break;
            }

            return result;
        }

        /// <summary>
        /// These overrides also apply to every derived type: the control snaps to device pixels
        /// without layout rounding, the default margin is zero, and edges are aliased so drawn bars
        /// stay hard-edged.
        /// </summary>
        static PixelAlignControl()
        {
            //设置使用屏幕的设备分辨率
            SnapsToDevicePixelsProperty.OverrideMetadata(typeof(PixelAlignControl), new FrameworkPropertyMetadata(true));
            UseLayoutRoundingProperty.OverrideMetadata(typeof(PixelAlignControl), new FrameworkPropertyMetadata(false));
            //用与打印失真方式绘制
            MarginProperty.OverrideMetadata(typeof(PixelAlignControl), new FrameworkPropertyMetadata(new Thickness(0)));
            RenderOptions.EdgeModeProperty.OverrideMetadata(typeof(PixelAlignControl), new FrameworkPropertyMetadata(EdgeMode.Aliased));
        }

        /// <summary>
        /// 由派生类指定。
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PixelAlignControl)d).InvalidateVisual();
        }

        /// <summary>
        /// 绘制透明背景。
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Filling the whole area with a transparent brush lets the full rectangle respond to
            // hit testing, not only the pixels derived classes draw.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            base.OnRender(drawingContext);
        }
    }
}
