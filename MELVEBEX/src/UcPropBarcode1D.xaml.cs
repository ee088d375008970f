/*
 * Property page that edits a one-dimensional barcode's encoding settings. On Loaded, the item's
 * values are pushed into the controls and the visibility of the option groups is refreshed.
 * ContentIsChanged is then reset, so loading does not count as an edit, and control events set it
 * again afterward. AcceptChanges copies the controls back into the item only when that flag is
 * set, and reports General or None.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    /// <summary>
    /// UcPropBarcode1D.xaml 的交互逻辑
    /// </summary>
    public partial class UcPropBarcode1D : UcPropertyPage
    {
        /// <summary>
        /// Set by the item constructor; Loaded and AcceptChanges both dereference it, so the page
        /// needs an item before it loads.
        /// </summary>
        protected Barcode1DEncoding Item = null;

        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;

            // Only the verify-char combo that matches the chosen encoding is read, so for any
            // other encoding, such as Code128, the item keeps its previous VerifyCharType.
            this.Item.CodeEncodeType = cboEncodeType.GetSelectedTag<Milelix.Barcode1D.Encoding.CodeEncodingType>();
            switch (this.Item.CodeEncodeType)
            {
                case Milelix.Barcode1D.Encoding.CodeEncodingType.Code39:
                    this.Item.VerifyCharType = cboVerifyCharTypeCode39.GetSelectedTag<Milelix.Barcode1D.Encoding.VerifyCharType>();
                    break;
                case Milelix.Barcode1D.Encoding.CodeEncodingType.ITF25:
                    this.Item.VerifyCharType = cboVerifyCharTypeITF25.GetSelectedTag<Milelix.Barcode1D.Encoding.VerifyCharType>();
                    break;
                case Milelix.Barcode1D.Encoding.CodeEncodingType.Codabar:
                    this.Item.VerifyCharType = cboVerifyCharTypeCodabar.GetSelectedTag<Milelix.Barcode1D.Encoding.VerifyCharType>();
                    break;
            }
            // These options are written whatever the encoding, even when their groups are hidden;
            // IsChecked.Value needs the check box to hold true or false, not null.
            this.Item.ShowStartStopChar = chkShowStartStopChar.IsChecked.Value;
            this.Item.CodabarLeadingChar = cboCodabarLeadingChar.GetSelectedTag<Milelix.Barcode1D.Encoding.CodabarLeadingChar>();
            this.Item.CodabarTailingChar = cboCodabarTailingChar.GetSelectedTag<Milelix.Barcode1D.Encoding.CodabarLeadingChar>();
            this.Item.Code128CodeSet = cboCode128CodeSet.GetSelectedTag<Milelix.Barcode1D.Encoding.Code128CodeSet>();
            this.Item.ReadableTextPosition = cboReadableTextPosition.GetSelectedTag<Milelix.Barcode1D.Encoding.ReadableTextPosition>();
            // The text is taken as millimetres and converted to device-independent pixels at 96
            // per inch, which is 25.4 mm: 5 mm becomes 5 * 96 / 25.4 ≈ 18.9.
            this.Item.BarcodeTextMargin = MyLengthHelper.FromString(txtBarcodeTextMargin.Text) * 96d / 25.4;

            return UcPPChangeType.General;
        }

        public UcPropBarcode1D()
        {
            InitializeComponent();
        }

        public UcPropBarcode1D(Barcode1DEncoding item)
            : this()
        {
            this.Item = item;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            cboEncodeType.SelectEnum<Milelix.Barcode1D.Encoding.CodeEncodingType>(this.Item.CodeEncodeType);
            switch (this.Item.CodeEncodeType)
            {
                case Milelix.Barcode1D.Encoding.CodeEncodingType.Code39:
                    cboVerifyCharTypeCode39.SelectEnum<Milelix.Barcode1D.Encoding.VerifyCharType>(this.Item.VerifyCharType);
                    break;
                case Milelix.Barcode1D.Encoding.CodeEncodingType.ITF25:
                    cboVerifyCharTypeITF25.SelectEnum<Milelix.Barcode1D.Encoding.VerifyCharType>(this.Item.VerifyCharType);
                    break;
                case Milelix.Barcode1D.Encoding.CodeEncodingType.Codabar:
                    cboVerifyCharTypeCodabar.SelectEnum<Milelix.Barcode1D.Encoding.VerifyCharType>(this.Item.VerifyCharType);
                    break;
            }
            chkShowStartStopChar.IsChecked = this.Item.ShowStartStopChar;
            cboCodabarLeadingChar.SelectEnum<Milelix.Barcode1D.Encoding.CodabarLeadingChar>(this.Item.CodabarLeadingChar);
            cboCodabarTailingChar.SelectEnum<Milelix.Barcode1D.Encoding.CodabarLeadingChar>(this.Item.CodabarTailingChar);
            cboCode128CodeSet.SelectEnum<Milelix.Barcode1D.Encoding.Code128CodeSet>(this.Item.Code128CodeSet);
            cboReadableTextPosition.SelectEnum<Milelix.Barcode1D.Encoding.ReadableTextPosition>(this.Item.ReadableTextPosition);
            // Reverse of the conversion in AcceptChanges, so 18.9 pixels shows as about 5 mm.
            txtBarcodeTextMargin.Text = MyLengthHelper.ToString(this.Item.BarcodeTextMargin * 25.4 / 96d);

            // Refreshes group visibility for the loaded values even if no selection event fired.
            // This call also sets ContentIsChanged, which is why the flag is cleared on the next
            // line.
            cboEncodeType_SelectionChanged(this, null);
            this.ContentIsChanged = false;
        }

        private void cboEncodeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events raised before the page has loaded are ignored, so they neither change
            // visibility nor mark the page as edited.
            if (!this.IsLoaded) return;

            var codeType = cboEncodeType.GetSelectedTag<Milelix.Barcode1D.Encoding.CodeEncodingType>();

            gridVerifyCharTypeCode39.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Code39) ? Visibility.Visible : Visibility.Collapsed;
            gridVerifyCharTypeITF25.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.ITF25) ? Visibility.Visible : Visibility.Collapsed;
            gridVerifyCharTypeCodabar.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Codabar) ? Visibility.Visible : Visibility.Collapsed;

            // Start and stop characters are offered for Code39 and Codabar; leading and tailing
            // characters are offered for Codabar alone.
            gridShowStartStopChar.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Code39 || codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Codabar) ? Visibility.Visible : Visibility.Collapsed;
            gridCodabarLeadingTailingChar.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Codabar) ? Visibility.Visible : Visibility.Collapsed;
            gridCode128CodeSet.Visibility = (codeType == Milelix.Barcode1D.Encoding.CodeEncodingType.Code128) ? Visibility.Visible : Visibility.Collapsed;
            // The text margin only matters when readable text is drawn, so it is hidden for
            // None.
            gridBarcodeTextMargin.Visibility = cboReadableTextPosition.GetSelectedTag<Milelix.Barcode1D.Encoding.ReadableTextPosition>() != Milelix.Barcode1D.Encoding.ReadableTextPosition.None
                ? Visibility.Visible : Visibility.Collapsed;

            // Because the check box and the readable-text combo also route here, a change to
            // either of them marks the page as edited.
            this.ContentIsChanged = true;
        }

        private void chkShowStartStopChar_Checked(object sender, RoutedEventArgs e)
        {
            cboEncodeType_SelectionChanged(sender, null);
        }

        private void cboReadableTextPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboEncodeType_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Marks the page as edited without touching visibility; only changes made after load
        /// count.
        /// </summary>
        void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            this.ContentIsChanged = true;
        }

        /// <summary>
        /// Same rule for text boxes: an edit after load sets ContentIsChanged so that AcceptChanges
        /// writes the values back.
        /// </summary>
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            this.ContentIsChanged = true;
        }
    }
}
