/*
 * A barcode base that adds light and dark colours, a validity flag and a result-changed event to
 * the cached control, and routes content updates to the abstract UpdateBarcodeCache. Colour and
 * content-alignment changes rebuild only the visual cache. Barcode value changes, size changes and
 * visual parent changes rebuild both caches. All of these rebuilds are subject to Lock and Freeze.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace Milelix.PixelAlignControl
{
    /// <summary>
    /// 支持像素级别的条码控件基类
    /// 派生类的属性修饰一定要添加属性修改通知，各派生类中加入下列类似代码：
    ///     protected static void OnContentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    ///     {
    ///         (d as BarcodeControl).UpdateContentAndVisualCache();
    ///     }
    /// </summary>
    public abstract class BarcodeControl : ContentCacheControl
    {
        public static readonly DependencyProperty LightColorProperty;
        [Category("Barcode Visual")]
        [Description("生成的显示位图的浅色（背景色），缺省为白色。")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color LightColor
        {
            get { return (Color)GetValue(LightColorProperty); }
            set { SetValue(LightColorProperty, value); }
        }

        /// <summary>
        /// 深色
        /// </summary>
        public static readonly DependencyProperty DarkColorProperty;
        [Category("Barcode Visual")]
        [Description("生成的显示位图的深色（前景色），缺省是黑色。")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color DarkColor
        {
            get { return (Color)GetValue(DarkColorProperty); }
            set { SetValue(DarkColorProperty, value); }
        }

        /// <summary>
        /// 获得是否为正确或者修正的条码。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public abstract bool Valid
        {
            get;
        }

        /// <summary>
        /// 在条码结果发生改变时发生。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event EventHandler BarcodeResultChanged;
        /// <summary>
        /// Raises the event with the given sender and empty arguments, and does nothing without
        /// subscribers.
        /// </summary>
        public void OnBarcodeResultChanged(object sender)
        {
            if (BarcodeResultChanged != null)
                BarcodeResultChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// 条码内容计算方法，必须对每个条码实现此方法。
        /// </summary>
        public abstract void UpdateBarcodeCache();
        public override void UpdateContentCache()
        {
            // Barcode classes supply their content only through UpdateBarcodeCache, so a full
            // update always computes the barcode before the visual cache is built.
            UpdateBarcodeCache();
        }

        static BarcodeControl()
        {
            // Inside this class OnVisualValueChanged resolves to the ContentCacheControl version,
            // so a colour change rebuilds the visual cache rather than only invalidating it.
            LightColorProperty = DependencyProperty.Register("LightColor", typeof(Color), typeof(BarcodeControl),
                new UIPropertyMetadata(System.Windows.Media.Colors.White, OnVisualValueChanged));

            DarkColorProperty = DependencyProperty.Register("DarkColor", typeof(Color), typeof(BarcodeControl),
                new UIPropertyMetadata(Colors.Black, OnVisualValueChanged));

            // The default style is looked up under the BarcodeControl type key, and derived
            // classes share it unless they override this metadata.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BarcodeControl), new FrameworkPropertyMetadata(typeof(BarcodeControl)));
            // Content alignment defaults to centred, and a change rebuilds the visual cache
            // through the visual callback.
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(BarcodeControl), new FrameworkPropertyMetadata(HorizontalAlignment.Center, OnVisualValueChanged));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(BarcodeControl), new FrameworkPropertyMetadata(VerticalAlignment.Center, OnVisualValueChanged));
        }

        /// <summary>
        /// 条码值发生改变时被派生类调用方法。
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void OnBarcodeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //有条码性质变化需要重新进行条码计算。
            ((BarcodeControl)d).UpdateContentAndVisualCache();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            base.OnRenderSizeChanged(info);
            // A new size rebuilds both caches, because the alignment offsets depend on ActualWidth
            // and ActualHeight.
            UpdateContentAndVisualCache();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Both caches are also rebuilt whenever the control gains or loses a visual parent.
            UpdateContentAndVisualCache();
        }
    }
}
