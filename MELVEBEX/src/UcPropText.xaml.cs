/*
 * Edits a text block's line mode, width zoom, character spacing and line spacing. Zoom is shown as
 * a percentage and stored as a factor. Lengths are shown in millimetres and stored in 1/96-inch
 * units. Handlers ignore events until the control is loaded. AcceptChanges writes back only when
 * something changed, and returns OwnerCalc rather than the General returned by the image and
 * rectangle pages.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    public partial class UcPropText : UcPropertyPage
    {
        protected FullTextBlock Item;

        public UcPropText()
        {
            InitializeComponent();
        }
        public UcPropText(FullTextBlock item)
            : this()
        {
            Item = item;
        }

        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;
            // If no line-mode radio is checked, LineMode is left as it was.
            if (lineModeSingleLine.IsChecked.Value)
                Item.LineMode = TextLineMode.SingleLine;
            else if (lineModeMultiLine.IsChecked.Value)
                Item.LineMode = TextLineMode.MultiLine;
            else if (lineModeCouplet.IsChecked.Value)
                Item.LineMode = TextLineMode.Couplet;
            // Percent to factor: 150 becomes 1.5.
            Item.WidthZoom = widthZoom.Value / 100.0;
            Item.CharSpace = txtCharSpace.GetLength() * 96.0 / 25.4;
            Item.LineSpaceMode = cboLineSpaceMode.GetSelectedTag<TextLineSpace>();
            // The custom length is stored only in Custom mode. Other modes keep the previous
            // LineSpaceLength.
            if (Item.LineSpaceMode == TextLineSpace.Custom)
                Item.LineSpaceLength = txtLineSpaceLength.GetLength() * 96.0 / 25.4;
            return UcPPChangeType.OwnerCalc;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            switch (Item.LineMode)
            {
                // The default case catches every value other than the two named ones. Its position
                // in the switch does not matter.
                default: lineModeSingleLine.IsChecked = true; break;
                case TextLineMode.MultiLine: lineModeMultiLine.IsChecked = true; break;
                case TextLineMode.Couplet: lineModeCouplet.IsChecked = true; break;
            }
            // Adding 0.1 before truncating guards against floating-point error. For example, 1.15
            // × 100 evaluates just under 115, and the added 0.1 keeps it at 115 instead of 114.
            widthZoom.Value = (int)(Item.WidthZoom * 100.0 + 0.1);
            txtCharSpace.Text = MyLengthHelper.ToString(Item.CharSpace * 25.4 / 96.0);
            cboLineSpaceMode.SelectEnum(Item.LineSpaceMode);
            // The length field is enabled and filled here only in Custom mode.
            if (Item.LineSpaceMode == TextLineSpace.Custom)
            {
                txtLineSpaceLength.IsEnabled = true;
                lblLineSpaceLength.IsEnabled = true;
                txtLineSpaceLength.Text = MyLengthHelper.ToString(Item.LineSpaceLength * 25.4 / 96.0);
            }
            ContentIsChanged = false;
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            this.ContentIsChanged = true;
        }

        private void widthZoom_OnValueChanging(object sender, NumericUpDown.ValueChangingArgs e)
        {
            if (!this.IsLoaded)
                return;
            // Only arrow-driven changes are snapped. Typed values pass through unchanged.
            switch (e.Reason)
            {
                case NumericUpDown.ValueChangeReason.ArrowUp:
                    // Arrows snap to multiples of ten: up ceils the stepped value (e.g. 117 + 1 =
                    // 118 gives 120), down floors it (e.g. 117 − 1 = 116 gives 110). The bounds
                    // keep the result within MinValue 1 and MaxValue 10000.
                    if (e.newValue <= 9990)
                        e.newValue = (e.newValue + 9) / 10 * 10;
                    break;
                case NumericUpDown.ValueChangeReason.ArrowDown:
                    if (e.newValue >= 10)
                        e.newValue = e.newValue / 10 * 10;
                    break;
            }
            ContentIsChanged = true;
        }

        private void cboLineSpaceMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            if (cboLineSpaceMode.GetSelectedTag<TextLineSpace>() == TextLineSpace.Custom)
            {
                txtLineSpaceLength.IsEnabled = true;
                lblLineSpaceLength.IsEnabled = true;
                // Text already in the field is kept. The item's length is filled in only when the
                // field is empty, for example when Custom is first chosen after loading in another
                // mode.
                if (string.IsNullOrEmpty(txtLineSpaceLength.Text))
                    txtLineSpaceLength.Text = MyLengthHelper.ToString(Item.LineSpaceLength * 25.4 / 96.0);
                // Focus moves to the length field only when Custom is picked from the open
                // drop-down.
                if (cboLineSpaceMode.IsDropDownOpen)
                    txtLineSpaceLength.FocusSelectAll();
            }
            else
            {
                // Leaving Custom disables the field but keeps its text, so switching back restores
                // it.
                txtLineSpaceLength.IsEnabled = false;
                lblLineSpaceLength.IsEnabled = false;
            }
            ContentIsChanged = true;
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            ContentIsChanged = true;
        }
    }
}
