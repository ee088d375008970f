/*
 * Turns the Text property into a string of bar and space width digits and draws it as whole-pixel
 * bars, with optional readable text. Every barcode and font property sends its changes through the
 * shared OnBarcodeValueChanged callback. UpdateBarcodeCache calls BCGEN1D to fill EncodingResult,
 * ReadableText and ActualEncodingType. UpdateVisualCache turns the counts of each width digit into
 * device-pixel widths held in the cache fields. OnRender splits the height between bars and text
 * and draws from those caches. Encoding must therefore run before sizing, and sizing before
 * drawing, since each step reads what the one before it stored.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Milelix.PixelAlignControl;

namespace Milelix.Barcode1D.Encoding.Windows.WPF
{
    /// <summary>
    /// Keeps its encoding in the public get-only result properties and its pixel sizing in the
    /// protected cache fields; a derived class that replaces OnRenderBarcode relies on both being
    /// current.
    /// </summary>
    public class Barcode1DControl : BarcodeControl
    {
        #region DP - Constants
        /// <summary>
        /// Heights in layout units. OnRender shows readable text only when ActualHeight is at least
        /// MinBarHeight + BarcodeTextMargin + MinTextHeight; otherwise the bars get the whole
        /// height.
        /// </summary>
        protected const double MinBarHeight = 7.559055118110237;
        protected const double MinTextHeight = 5.669291338582678;
        #endregion DP - Constants

        #region DP - BindingProperties
        /// <summary>
        /// The default of ten characters has even length, so in Auto mode with no ITF25 check
        /// character GenerateAuto tries it as ITF25 first.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Barcode1DControl),
                new UIPropertyMetadata("1234567890", OnBarcodeValueChanged));

        /// <summary>
        /// Auto, and any value the switch in UpdateBarcodeCache does not match, goes to
        /// BCGEN1D.GenerateAuto, which picks the symbology itself and ignores this control's other
        /// encoding options.
        /// </summary>
        public static readonly DependencyProperty CodeEncodeTypeProperty =
            DependencyProperty.Register("CodeEncodeType", typeof(CodeEncodingType), typeof(Barcode1DControl),
                new UIPropertyMetadata(CodeEncodingType.Auto, OnBarcodeValueChanged));

        public static readonly DependencyProperty InvalidCharToDefaultProperty =
            DependencyProperty.Register("InvalidCharToDefault", typeof(bool), typeof(Barcode1DControl),
                new UIPropertyMetadata(true, OnBarcodeValueChanged));

        public static readonly DependencyProperty VerifyCharTypeProperty =
            DependencyProperty.Register("VerifyCharType", typeof(VerifyCharType), typeof(Barcode1DControl),
                new UIPropertyMetadata(VerifyCharType.None, OnBarcodeValueChanged));

        public static readonly DependencyProperty Code128CodeSetProperty =
            DependencyProperty.Register("Code128CodeSet", typeof(Code128CodeSet), typeof(Barcode1DControl),
                new UIPropertyMetadata(Code128CodeSet.Auto, OnBarcodeValueChanged));

        public static readonly DependencyProperty CodabarLeadingCharProperty =
            DependencyProperty.Register("CodabarLeadingChar", typeof(CodabarLeadingChar), typeof(Barcode1DControl),
                new UIPropertyMetadata(CodabarLeadingChar.Auto, OnBarcodeValueChanged));

        public static readonly DependencyProperty CodabarTailingCharProperty =
            DependencyProperty.Register("CodabarTailingChar", typeof(CodabarLeadingChar), typeof(Barcode1DControl),
                new UIPropertyMetadata(CodabarLeadingChar.Auto, OnBarcodeValueChanged));

        public static readonly DependencyProperty ReadableTextPositionProperty =
            DependencyProperty.Register("ReadableTextPosition", typeof(ReadableTextPosition), typeof(Barcode1DControl),
                new UIPropertyMetadata(ReadableTextPosition.Bottom, OnBarcodeValueChanged));

        /// <summary>
        /// Subtracted from ActualHeight together with the text band, so the gap between bars and
        /// text is kept even when the text is squeezed to fit.
        /// </summary>
        public static readonly DependencyProperty BarcodeTextMarginProperty =
            DependencyProperty.Register("BarcodeTextMargin", typeof(double), typeof(Barcode1DControl),
                new UIPropertyMetadata(1.8897637795275593, OnBarcodeValueChanged));

        /// <summary>
        /// Passed only to the Code39 and Codabar generators; the other symbologies never read it.
        /// </summary>
        public static readonly DependencyProperty ShowStartStopCharProperty =
            DependencyProperty.Register("ShowStartStopChar", typeof(bool), typeof(Barcode1DControl),
                new UIPropertyMetadata(true, OnBarcodeValueChanged));

        /// <summary>
        /// Overrides the inherited font properties so that font changes also reach
        /// OnBarcodeValueChanged, because the measured text height decides how tall the bars can
        /// be. FontSize defaults to 9 and FontWeight to UltraBlack here, while the other font
        /// properties keep their inherited defaults.
        /// </summary>
        static Barcode1DControl()
        {
            FontFamilyProperty.OverrideMetadata(typeof(Barcode1DControl),
                new FrameworkPropertyMetadata(OnBarcodeValueChanged, OnDummyCoerceValueCallback));
            FontSizeProperty.OverrideMetadata(typeof(Barcode1DControl),
                new FrameworkPropertyMetadata(9.0, OnBarcodeValueChanged, OnDummyCoerceValueCallback));
            FontStretchProperty.OverrideMetadata(typeof(Barcode1DControl),
                new FrameworkPropertyMetadata(OnBarcodeValueChanged, OnDummyCoerceValueCallback));
            FontStyleProperty.OverrideMetadata(typeof(Barcode1DControl),
                new FrameworkPropertyMetadata(OnBarcodeValueChanged, OnDummyCoerceValueCallback));
            FontWeightProperty.OverrideMetadata(typeof(Barcode1DControl),
                new FrameworkPropertyMetadata(FontWeights.UltraBlack, OnBarcodeValueChanged, OnDummyCoerceValueCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Param"), Description("条码文本，只支持英文。")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A plain property, not a dependency property: GetFormattedText applies it when it is set,
        /// but setting it goes through no change callback.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextDecorationCollection TextDecorations { get; set; }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Param"), Description("条码编码格式。@see CodeEncodingType")]
        public CodeEncodingType CodeEncodeType
        {
            get { return (CodeEncodingType)GetValue(CodeEncodeTypeProperty); }
            set { SetValue(CodeEncodeTypeProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Param"), Description("是否将不支持的字符转化为默认字符（一般为 0）？")]
        public bool InvalidCharToDefault
        {
            get { return (bool)GetValue(InvalidCharToDefaultProperty); }
            set { SetValue(InvalidCharToDefaultProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Param"), Description("条码校验码类型。@see VerifyCharType")]
        public VerifyCharType VerifyCharType
        {
            get { return (VerifyCharType)GetValue(VerifyCharTypeProperty); }
            set { SetValue(VerifyCharTypeProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Code128 Param"), Description("Code128 编码集。@see Code128CodeSet")]
        public Code128CodeSet Code128CodeSet
        {
            get { return (Code128CodeSet)GetValue(Code128CodeSetProperty); }
            set { SetValue(Code128CodeSetProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Codabar Param"), Description("Codabar 的起始字符。@see CodabarLeadingChar")]
        public CodabarLeadingChar CodabarLeadingChar
        {
            get { return (CodabarLeadingChar)GetValue(CodabarLeadingCharProperty); }
            set { SetValue(CodabarLeadingCharProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Codabar Param"), Description("Codabar 的终止字符。@see CodabarLeadingChar")]
        public CodabarLeadingChar CodabarTailingChar
        {
            get { return (CodabarLeadingChar)GetValue(CodabarTailingCharProperty); }
            set { SetValue(CodabarTailingCharProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Text"), Description("供人识读字符所在的位置。")]
        public ReadableTextPosition ReadableTextPosition
        {
            get { return (ReadableTextPosition)GetValue(ReadableTextPositionProperty); }
            set { SetValue(ReadableTextPositionProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Text"), Description("供人识读字符和条码之间的间距（1/96英寸为单位）。")]
        public double BarcodeTextMargin
        {
            get { return (double)GetValue(BarcodeTextMarginProperty); }
            set { SetValue(BarcodeTextMarginProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
        [Category("Barcode Text"), Description("可读文本中是否显示起始终止字符（仅 Code39/Codabar 支持）？")]
        public bool ShowStartStopChar
        {
            get { return (bool)GetValue(ShowStartStopCharProperty); }
            set { SetValue(ShowStartStopCharProperty, value); }
        }

        #endregion DP - BindingProperties

        #region Parent Override
        /// <summary>
        /// False until UpdateBarcodeCache has stored a non-empty result; the counting, sizing and
        /// rendering paths all check it first.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Valid { get { return !string.IsNullOrEmpty(EncodingResult); } }

        #endregion Parent Override

        #region Real Get Properties
        /// <summary>
        /// The symbology actually produced, which can differ from CodeEncodeType in Auto mode. It
        /// decides whether width digits run '1'-'4' (Code128) or '1'-'2' (all others).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CodeEncodingType ActualEncodingType { get; private set; }

        /// <summary>
        /// One digit per bar or space, in drawing order, starting with a dark bar; each digit names
        /// the element's width class.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string EncodingResult { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ReadableText { get; private set; }

        #endregion Real Get Properties

        #region Cache Members
        /// <summary>
        /// Index i holds how many elements of width class i+1 appear in EncodingResult, as returned
        /// by GetEncodingCount.
        /// </summary>
        protected int[] barWidthCounts;
        /// <summary>
        /// Whole device-pixel width that UpdateVisualCache chose for each width class, indexed like
        /// barWidthCounts.
        /// </summary>
        protected int[] barShownWidths;
        /// <summary>
        /// Sum of count times shown width over all classes, in device pixels; zero or less makes
        /// both OnRender and OnRenderBarcode skip the bars.
        /// </summary>
        protected int barShownTotalWidth;
        /// <summary>
        /// Total modules when class i is drawn i+1 units wide; for example, counts {50,20} give 50
        /// + 40 = 90.
        /// </summary>
        protected int barShownMinWidth;
        #endregion Cache Members

        #region GetEncodingCount
        /// <summary>
        /// Counts the elements of one width class, passed as its digit character, for example '2'
        /// for wide elements; returns 0 when there is no result.
        /// </summary>
        public int GetEncodingCount(char width)
        {
            if (!Valid) return 0;

            var count = 0;
            foreach (var c in EncodingResult)
            {
                if (c == width) ++count;
            }
            return count;
        }

        /// <summary>
        /// Counts each width digit, with index 0 for '1'. It uses four classes for Code128 and two
        /// for every other symbology, skips any other character, and returns null when there is no
        /// result.
        /// </summary>
        public int[] GetEncodingCount()
        {
            if (!Valid) return null;

            int[] widths = null;
            if (ActualEncodingType == CodeEncodingType.Code128)
            {
                widths = new int[4];
                foreach (var c in EncodingResult)
                {
                    if (c >= '1' && c <= '4') ++widths[c - '1'];
                }
            }
            else
            {
                widths = new int[2];
                foreach (var c in EncodingResult)
                {
                    if (c >= '1' && c <= '2') ++widths[c - '1'];
                }
            }

            return widths;
        }
        #endregion GetEncodingCount

        #region Rendering Helpers
        /// <summary>
        /// Builds ReadableText with the control's typeface and DarkColor at the given size;
        /// OnRender measures the result to size the text band and then draws it.
        /// </summary>
        protected FormattedText GetFormattedText(double fontSize)
        {
            var fmtText = new FormattedText(ReadableText,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
            fontSize, new SolidColorBrush(DarkColor));
            if (TextDecorations != null) fmtText.SetTextDecorations(TextDecorations);
            return fmtText;
        }
        #endregion Rendering Helpers

        /// <summary>
        /// Splits ActualHeight into a bar band and an optional text band, draws the bars through
        /// OnRenderBarcode, then draws the text scaled to its band.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Valid && barShownTotalWidth > 0)
            {
                var helper = GetPixelAlignHelper();

                // -1 means no text band. It stays -1 when text is hidden or empty, or when the
                // control is shorter than the minimum bar, margin and text heights combined.
                var textHeight = -1.0;
                FormattedText fmtText = null;
                if (ReadableTextPosition != ReadableTextPosition.None && !string.IsNullOrEmpty(ReadableText))
                {
                    fmtText = GetFormattedText(FontSize);

                    if (ActualHeight >= MinBarHeight + BarcodeTextMargin + MinTextHeight)
                    {
                        // When the full text does not fit, the text is squeezed and the bars keep
                        // exactly MinBarHeight. For example, ActualHeight 20 with the default
                        // margin and a text height of 12 gives 20 < 7.56 + 1.89 + 12, so
                        // textHeight = 20 - 7.56 - 1.89 ≈ 10.55 and barHeight ≈ 7.56.
                        if (ActualHeight < MinBarHeight + BarcodeTextMargin + fmtText.Height)
                            textHeight = ActualHeight - MinBarHeight - BarcodeTextMargin;
                        else
                            textHeight = fmtText.Height;
                    }  
                }

                if (textHeight < 0)
                {
                    OnRenderBarcode(drawingContext, helper, 0, ActualHeight);
                }
                else
                {
                    // Bars take what is left after the margin and text band. With text on top they
                    // start below both; otherwise they start at 0 and the text sits under them.
                    var barHeight = ActualHeight - BarcodeTextMargin - textHeight;
                    if (ReadableTextPosition == ReadableTextPosition.Top)
                    {
                        OnRenderBarcode(drawingContext, helper, textHeight + BarcodeTextMargin, barHeight);
                    }
                    else
                    {
                        OnRenderBarcode(drawingContext, helper, 0, barHeight);
                    }
                    
                    Transform transform = null;
                    var textLeft = 0.0;
                    // The scale is centred on the text's top left corner, so the text stays in
                    // its band.
                    var textTop = (ReadableTextPosition == ReadableTextPosition.Top) ? 0 : barHeight + BarcodeTextMargin;
                    // With Stretch alignment, or text wider than the control, the text is scaled
                    // to the full width and to its band height; the width scale shrinks it when
                    // the text is too wide.
                    if (HorizontalContentAlignment == HorizontalAlignment.Stretch ||
                        fmtText.Width > ActualWidth)
                    {
                        transform = new ScaleTransform(
                            ActualWidth / fmtText.Width,
                            textHeight / fmtText.Height, 0, textTop);
                    }
                    else
                    {
                        // Otherwise the text keeps its natural width and is placed with the same
                        // horizontal alignment helper the bars use; a squeezed band squeezes
                        // only its height.
                        var w = fmtText.Width;
                        textLeft = GetHorizontalAlignOffset(ref w);

                        if (textHeight < fmtText.Height)
                        {
                            transform = new ScaleTransform(1.0, textHeight / fmtText.Height, textLeft, textTop);
                        }
                    }

                    // The finally block pops the transform, so the drawing context's push and pop
                    // stay paired even if DrawText throws.
                    try
                    {
                        if (transform != null) drawingContext.PushTransform(transform);
                        if (ReadableTextPosition == ReadableTextPosition.Top)
                        {
                            drawingContext.DrawText(fmtText, new Point(textLeft, 0));
                        }
                        else
                        {
                            drawingContext.DrawText(fmtText, new Point(textLeft, barHeight + BarcodeTextMargin));
                        }
                    }
                    finally
                    {
                        if (transform != null) drawingContext.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the whole band with LightColor, then walks EncodingResult and draws every other
        /// element in DarkColor, so light elements are just the background showing through.
        /// </summary>
        protected virtual void OnRenderBarcode(DrawingContext drawingContext, PixelAlignHelper helper, double top, double height)
        {
            if (barShownTotalWidth <= 0) return;

            // The pixel total is turned into a layout width through the helper and aligned; k is
            // then that width per pixel, so each element spans its whole pixel count times k.
            var barsWidth = helper.PixelToWidth(barShownTotalWidth);
            var deltaX = GetHorizontalAlignOffset(ref barsWidth);

            var k = barsWidth / barShownTotalWidth;

            // Brushes are frozen because a frozen Freezable cannot change, which lets WPF use it
            // without change tracking.
            var brLight = new SolidColorBrush(LightColor);
            brLight.Freeze();

            drawingContext.DrawRectangle(brLight, null,
                new Rect(0, top, ActualWidth, height));
            var brDark = new SolidColorBrush(DarkColor);
            brDark.Freeze();

            // Highest width digit the cache covers: '4' for four classes, '2' for two. Any other
            // character is skipped without switching between dark and light.
            var maxWidthDigit = (char)('1' + barShownWidths.Length - 1);
            // The first element is always dark.
            bool bDark = true;
            foreach (var c in EncodingResult)
            {
                if (c >= '1' && c <= maxWidthDigit)
                {
                    var barRealWidth = barShownWidths[c - '1'] * k;
                    if (bDark)
                    {
                        drawingContext.DrawRectangle(brDark, null,
                            new Rect(deltaX, top, barRealWidth, height));
                    }

                    bDark = !bDark;
                    deltaX += barRealWidth;
                }
            }
        }

        /// <summary>
        /// Chooses whole-pixel widths for each width class so the barcode fills as much of
        /// ActualWidth as it can, stores the totals and asks for a redraw. It needs a current
        /// EncodingResult and does nothing without one.
        /// </summary>
        public override void UpdateVisualCache()
        {
            if (!Valid) return;

            var helper = GetPixelAlignHelper();
            if (ActualEncodingType == CodeEncodingType.Code128)
            {
                // Code128 keeps the width ratios 1:2:3:4 and scales them by one whole factor. For
                // example, 200 pixels over 90 modules gives 200 / 90 = 2 in integer division, so
                // widths become {2,4,6,8} and 180 pixels are drawn. A factor of 0 or 1 leaves the
                // unit widths.
                barShownWidths = new[] { 1, 2, 3, 4 };
                if (Valid)
                {
                    barWidthCounts = GetEncodingCount();
                    var w = 0;
                    for (int i = 0; i < barWidthCounts.Length; ++i)
                    {
                        w += barShownWidths[i] * barWidthCounts[i];
                    }
                    w = helper.WidthToPixel(ActualWidth) / w;

                    if (w > 1)
                    {
                        for (int i = 0; i < 4; ++i)
                            barShownWidths[i] *= w;
                    }
                }
            }
            else
            {
                // Other symbologies use a narrow width n and a wide width m with 2n <= m <= 3n.
                // The code picks the pair that leaves the fewest unused pixels, searching n from
                // the value that fills the width at a 1:3 ratio up to the value that fills it at
                // 1:2.
                barShownWidths = new[] { 1, 2 };
                if (Valid)
                {
                    barWidthCounts = GetEncodingCount();

                    var wt = helper.WidthToPixel(ActualWidth);
                    var wmin = wt / (barWidthCounts[0] + barWidthCounts[1] * 3);
                    if (wmin < 1) wmin = 1;
                    var wmax = wt / (barWidthCounts[0] + barWidthCounts[1] * 2);
                    // If even a 1:2 ratio allows no more than one pixel per narrow element, the
                    // unit widths {1,2} are kept.
                    if (wmax > 1)
                    {
                        var leastLeftover = wt;
                        // For example, 300 pixels with 50 narrow and 20 wide elements: n runs from
                        // 2 to 3. n = 2 gives m = 10, capped to 6, leaving 80 pixels; n = 3 gives
                        // m = 7, leaving 10, so {3,7} wins. The leftover starts at the full width,
                        // so any fit beats it.
                        for (var wn = wmin; wn <= wmax; ++wn)
                        {
                            var wm = (wt - barWidthCounts[0] * wn) / barWidthCounts[1];
                            // A wide width under twice the narrow one is rejected for this n.
                            if (wm < wn * 2) continue;
                            // Capping the wide width at three times narrow leaves pixels unused,
                            // and the leftover comparison then counts them against this n.
                            if (wm > wn * 3) wm = wn * 3;
                            var w = wt - barWidthCounts[0] * wn - barWidthCounts[1] * wm;
                            if (leastLeftover > w)
                            {
                                leastLeftover = w;
                                barShownWidths[0] = wn;
                                barShownWidths[1] = wm;
                            }
                        }
                    }
                }
            }

            // Totals are rebuilt from whichever widths were chosen, including the unit widths when
            // no scaling applied.
            barShownTotalWidth = 0;
            barShownMinWidth = 0;
            for (int i = 0; i < barWidthCounts.Length; ++i)
            {
                barShownTotalWidth += barShownWidths[i] * barWidthCounts[i];
                barShownMinWidth += (i + 1) * barWidthCounts[i];
            }

            // Only marks the visual as needing a redraw; OnRender reads the caches when WPF next
            // renders.
            InvalidateVisual();
        }

        /// <summary>
        /// Encodes Text with the generator chosen by CodeEncodeType. On any failure it returns
        /// early, so EncodingResult, ReadableText and ActualEncodingType keep their previous values
        /// and OnBarcodeResultChanged is not raised.
        /// </summary>
        public override void UpdateBarcodeCache()
        {
            string barcode, readableText;
            switch (CodeEncodeType)
            {
                case CodeEncodingType.Code39:
                    {
                        if (!BCGEN1D.GenerateCode39(Text, InvalidCharToDefault, ShowStartStopChar, VerifyCharType,
                            out barcode, out readableText))
                            return;
                        ActualEncodingType = CodeEncodingType.Code39;
                    }
                    break;
                case CodeEncodingType.Code128:
                    {
                        if (!BCGEN1D.GenerateCode128(Text, InvalidCharToDefault, Code128CodeSet,
                            out barcode, out readableText))
                            return;
                        ActualEncodingType = CodeEncodingType.Code128;
                    }
                    break;
                case CodeEncodingType.ITF25:
                    {
                        if (!BCGEN1D.GenerateITF25(Text, InvalidCharToDefault, VerifyCharType,
                            out barcode, out readableText))
                            return;
                        ActualEncodingType = CodeEncodingType.ITF25;
                    }
                    break;
                case CodeEncodingType.Codabar:
                    {
                        if (!BCGEN1D.GenerateCodabar(Text, InvalidCharToDefault, ShowStartStopChar, VerifyCharType,
                            CodabarLeadingChar, CodabarTailingChar,
                            out barcode, out readableText))
                            return;
                        ActualEncodingType = CodeEncodingType.Codabar;
                    }
                    break;
                // Auto and any unmatched value go to GenerateAuto, which uses BCGEN1D's static
                // settings instead of this control's options.
                default:
                    {
                        var rt = BCGEN1D.GenerateAuto(Text, out barcode, out readableText);
                        if (rt == CodeEncodingType.Invalid) return;
                        ActualEncodingType = rt;
                    }
                    break;
            }
            // Both results are stored before OnBarcodeResultChanged runs, so anything it triggers
            // reads the new values.
            EncodingResult = barcode;
            ReadableText = readableText;
            OnBarcodeResultChanged(this);
        }
    }
}
