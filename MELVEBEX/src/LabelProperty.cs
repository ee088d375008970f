/*
 * Holds a label's page settings as WPF dependency properties on a PropertyChangedObject: type
 * name, lock flag, printer name, millimetre sizes, gap and offset adjustments, print direction,
 * quality, darkness, speed and a background file. Most setters compare the incoming value with the
 * registered default and call ClearValue instead of SetValue when they match, so a default never
 * stays as a local value and reads fall back to the metadata default. GetPrinterDpi reads the
 * named printer's default page resolution through System.Drawing.Printing, and PrintLandscape is
 * computed from PrintDirection rather than stored.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MELVEBEX.Objects;
using System.Windows.Media;

namespace MELVEBEX
{
    /// <summary>
    /// 标签属性类。
    /// <remarks>将页面与对象的绝对尺寸区分开</remarks>
    /// </summary>
    public class LabelProperty : PropertyChangedObject
    {
        /// <summary>
        /// Millimetres per inch, for converting the millimetre sizes here to printer dots; for
        /// example 70 mm at 300 dpi is 70 / 25.4 * 300, about 827 dots.
        /// </summary>
        public const double mmPerInch = 25.4;

        #region 标签类型相关信息

        /// <summary>
        /// 标签名称。
        /// </summary>
        [Description("标签类型名称。")]
        public string LabelType
        {
            get { return (string)this.GetValue(LabelTypeProperty); }
            set
            {
                this.SetValue(LabelTypeProperty, value);
            }
        }
        /// <summary>
        /// Unlike most setters in this class, LabelType always calls SetValue, so even an empty
        /// string is stored as a local value.
        /// </summary>
        public static readonly DependencyProperty LabelTypeProperty = DependencyProperty.Register("LabelType", typeof(string), typeof(LabelProperty), new UIPropertyMetadata(String.Empty));
		
		/// <summary>
        /// 标签是否锁定。
        /// </summary>
        [Description("标签类型名称。")]
        public bool IsLocked
        {
            get { return (bool)this.GetValue(IsLockedProperty); }
            set
            {
                // Only true is stored; false clears the local value and the getter falls back to
                // the registered default of false.
                if (value)
                   this.SetValue(IsLockedProperty, value);
                else
                    this.ClearValue(IsLockedProperty);
            }
        }
        
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(LabelProperty), new UIPropertyMetadata(false));
        
        #endregion

        #region 编码类型/打印机/大小

        /// <summary>
        /// 标签打印机名称定义。
        /// </summary>
        [Description("标签使用的打印机名称。")]
        public string PrinterName
        {
            get { return (string)this.GetValue(PrinterNameProperty); }
            set { this.SetValue(PrinterNameProperty, value); }
        }
        /// <summary>
        /// An empty or null PrinterName makes GetPrinterDpi return false at once.
        /// </summary>
        public static readonly DependencyProperty PrinterNameProperty =
            DependencyProperty.Register("PrinterName", typeof(string), typeof(LabelProperty), new UIPropertyMetadata(String.Empty));


        /// <summary>
        /// 获取该打印机的分辨率。
        /// </summary>
        public bool GetPrinterDpi(ref int DpiX, ref int DpiY)
        {
            // Returns before touching DpiX and DpiY, so the caller's preset values survive every
            // false result.
            if (String.IsNullOrEmpty(PrinterName))
                return false;
            try
            {
                // A fresh PrinterSettings is pointed at the named printer, and the resolution is
                // read from that printer's default page settings.
                System.Drawing.Printing.PrinterSettings s = new System.Drawing.Printing.PrinterSettings();
                s.PrinterName = this.PrinterName;

                if (s.DefaultPageSettings == null)
                    return false;

                int x = s.DefaultPageSettings.PrinterResolution.X;
                int y = s.DefaultPageSettings.PrinterResolution.Y;

                // Fills in a missing axis from the other one: X = 0 and Y = 203 becomes 203 x 203;
                // when both are 0 they stay 0 and fail the check below.
                if (x == 0 && y != 0)
                    x = y;
                else if (y == 0 && x != 0)
                    y = x;

                // Either axis below 10 is rejected, and the ref parameters are written only on
                // this path, both together.
                if (x >= 10 && y >= 10)
                {
                    DpiX = x;
                    DpiY = y;
                    return true;
                }
            }
            catch (Exception) { }
            // Reached when the resolution is rejected, the page settings are null, or any
            // exception is swallowed by the catch above.
            return false;
        }

        /// <summary>
        /// 标签宽度。
        /// </summary>
        [Description("标签宽度（以毫米为单位）。")]
        public double LabelWidth
        {
            get { return (double)this.GetValue(LabelWidthProperty); }
            set { this.SetValue(LabelWidthProperty, value); }
        }
        
        /// <summary>
        /// Width defaults to 70 and height to 50, both in millimetres per the Description
        /// attributes.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(
            "LabelWidth", typeof(double), typeof(LabelProperty), new UIPropertyMetadata(70.0d));

        /// <summary>
        /// 标签高度。
        /// </summary>
        [Description("标签高度（以毫米为单位）。")]
        public double LabelHeight
        {
            get { return (double)this.GetValue(LabelHeightProperty); }
            set { this.SetValue(LabelHeightProperty, value); }
        }
        public static readonly DependencyProperty LabelHeightProperty =
            DependencyProperty.Register("LabelHeight", typeof(double), typeof(LabelProperty), new UIPropertyMetadata(50.0d));

        /// <summary>
        /// 标签的打印方向
        /// </summary>
        [Description("标签打印方向。")]
        public PrintDirection PrintDirection
        {
            get { return (PrintDirection)this.GetValue(PrintDirectionProperty); }
            set
            {
                // Horizontal is the registered default, so assigning it clears the local value
                // instead of storing it.
                if (value != PrintDirection.Horizontal)
                    this.SetValue(PrintDirectionProperty, value);
                else
                    this.ClearValue(PrintDirectionProperty);
            }
        }
        public static readonly DependencyProperty PrintDirectionProperty =
            DependencyProperty.Register("PrintDirection", typeof(PrintDirection),
            typeof(LabelProperty), new UIPropertyMetadata(PrintDirection.Horizontal));

        /// <summary>
        /// Has no backing dependency property and no setter, so it always reflects the current
        /// PrintDirection and is hidden from designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PrintLandscape
        {
            get
            {
                // Only the two quarter turns print landscape; Horizontal and Rotate180 print
                // portrait.
                switch (PrintDirection)
                {
                    case PrintDirection.RotateLeft90:
                    case PrintDirection.RotateRight90:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 标签打印质量。
        /// </summary>
        [Description("标签打印质量。")]
        public int PrintQuality
        {
            get { return (int)this.GetValue(PrintQualityProperty); }
            set
            {
                // PrinterSetting.SameAsPrinter is the registered default here and for
                // DarknessAdjust and SpeedAdjust; assigning it clears the local value, any other
                // int is stored without a range check.
                if (value != PrinterSetting.SameAsPrinter)
                    this.SetValue(PrintQualityProperty, value);
                else
                    this.ClearValue(PrintQualityProperty);
            }
        }
        public static readonly DependencyProperty PrintQualityProperty =
            DependencyProperty.Register("PrintQuality", typeof(int), typeof(LabelProperty), new UIPropertyMetadata(PrinterSetting.SameAsPrinter));

        /// <summary>
        /// 标签打印浓度。
        /// </summary>
        [Description("标签打印浓度。")]
        public int DarknessAdjust
        {
            get { return (int)this.GetValue(DarknessAdjustProperty); }
            set
            {
                if (value != PrinterSetting.SameAsPrinter)
                    this.SetValue(DarknessAdjustProperty, value);
                else
                    this.ClearValue(DarknessAdjustProperty);
            }
        }
        public static readonly DependencyProperty DarknessAdjustProperty =
            DependencyProperty.Register("DarknessAdjust", typeof(int), typeof(LabelProperty), new UIPropertyMetadata(PrinterSetting.SameAsPrinter));

        /// <summary>
        /// 标签打印速度。
        /// </summary>
        [Description("标签打印速度。")]
        public int SpeedAdjust
        {
            get { return (int)this.GetValue(SpeedAdjustProperty); }
            set
            {
                if (value != PrinterSetting.SameAsPrinter)
                    this.SetValue(SpeedAdjustProperty, value);
                else
                    this.ClearValue(SpeedAdjustProperty);
            }
        }
        public static readonly DependencyProperty SpeedAdjustProperty =
            DependencyProperty.Register("SpeedAdjust", typeof(int), typeof(LabelProperty), new UIPropertyMetadata(PrinterSetting.SameAsPrinter));


        #endregion

        #region 背景样式

        /// <summary>
        /// 纸张边界分隔类型。
        /// </summary>
        [Description("纸张边界分隔类型。")]
        public PaperGapType GapType
        {
            get { return (PaperGapType)this.GetValue(GapTypeProperty); }
            set
            {
                // Gap is the registered default; any other PaperGapType is stored as a local
                // value.
                if (value != PaperGapType.Gap)
                   this.SetValue(GapTypeProperty, value);
                else
                    this.ClearValue(GapTypeProperty);
            }
        }
        public static readonly DependencyProperty GapTypeProperty =
            DependencyProperty.Register("GapType", typeof(PaperGapType), typeof(LabelProperty), new UIPropertyMetadata(PaperGapType.Gap));
        /// <summary>
        /// 纸张间隔长度（以毫米为单位）。
        /// </summary>
        [Description("纸张间隔长度（以毫米为单位）。")]
        public double GapLength
        {
            get { return (double)this.GetValue(GapLengthProperty); }
            set
            {
                // When MyLengthHelper.Equals reports the value equal to 3, the default of 3.0 is
                // restored by clearing; other lengths are stored as given.
                if (MyLengthHelper.Equals(value, 3))
                    this.ClearValue(GapLengthProperty);
                else
                    this.SetValue(GapLengthProperty, value);
            }
        }

        public static readonly DependencyProperty GapLengthProperty =
            DependencyProperty.Register("GapLength", typeof(double), typeof(LabelProperty), new UIPropertyMetadata(3.0d));

        /// <summary>
        /// 界面元素左侧坐标调整量（以毫米为单位）。
        /// </summary>
        [Description("左侧微调（以毫米为单位）。")]
        public double LeftAdjust
        {
            get { return (double)this.GetValue(LeftAdjustProperty); }
            set
            {
                // A value that MyLengthHelper.Equals reports equal to 0 is cleared back to the 0.0
                // default; any other offset, negative included, is stored unchanged.
                if (MyLengthHelper.Equals(value, 0))
                    this.ClearValue(LeftAdjustProperty);
                else
                    this.SetValue(LeftAdjustProperty, value);
            }
        }

        public static readonly DependencyProperty LeftAdjustProperty =
            DependencyProperty.Register("LeftAdjust", typeof(double), typeof(LabelProperty), new UIPropertyMetadata(0.0d));

        /// <summary>
        /// 界面元素顶部坐标调整量（以毫米为单位）。
        /// </summary>
        [Description("顶部微调（以毫米为单位）。")]
        public double TopAdjust
        {
            get { return (double)this.GetValue(TopAdjustProperty); }
            set
            {
                if (MyLengthHelper.Equals(value, 0))
                    this.ClearValue(TopAdjustProperty);
                else
                    this.SetValue(TopAdjustProperty, value);
            }
        }
        public static readonly DependencyProperty TopAdjustProperty =
            DependencyProperty.Register("TopAdjust", typeof(double), typeof(LabelProperty), new UIPropertyMetadata(0.0d));

        /// <summary>
        /// 标签的背景样式。
        /// </summary>
        [Description("背景图片文件绝对位置。")]
        public SuperFileName BackgroundFile
        {
            get { return (SuperFileName)this.GetValue(BackgroundFileProperty); }
            set
            {
                // Null and empty file names both clear the value, so the getter returns
                // SuperFileName.Empty rather than null after either one is assigned.
                if (value == null || value.IsEmpty)
                    this.ClearValue(BackgroundFileProperty);
                else
                    this.SetValue(BackgroundFileProperty, value);
            }
        }
        public static readonly DependencyProperty BackgroundFileProperty =
            DependencyProperty.Register("BackgroundFile", typeof(SuperFileName), typeof(LabelProperty),
            new UIPropertyMetadata(SuperFileName.Empty));

        #endregion
    }
}
