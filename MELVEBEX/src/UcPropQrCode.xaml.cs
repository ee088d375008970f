/*
 * Property page for a QR code's quiet-zone width and error-correction level. Loaded fills the two
 * combos from the item and clears ContentIsChanged, and a combo change after load sets it.
 * AcceptChanges then copies both selections into the item and returns General; otherwise it
 * returns None.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    /// <summary>
    /// UcPropQrCode.xaml 的交互逻辑
    /// </summary>
    public partial class UcPropQrCode : UcPropertyPage
    {
        protected Barcode2DQrCode Item = null;

        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;

            // Both values are written together, even when only one combo was changed.
            this.Item.QuietZoneModule = cboQuietZoneModule.GetSelectedTag<Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules>();
            this.Item.ErrorCorrectLevel = cboErrorCorrectionLevel.GetSelectedTag<Gma.QrCodeNet.Encoding.ErrorCorrectionLevel>();

            return UcPPChangeType.General;
        }

        public UcPropQrCode()
        {
            InitializeComponent();
        }

        public UcPropQrCode(Barcode2DQrCode item)
            : this()
        {
            this.Item = item;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            cboQuietZoneModule.SelectEnum<Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules>(this.Item.QuietZoneModule);
            cboErrorCorrectionLevel.SelectEnum<Gma.QrCodeNet.Encoding.ErrorCorrectionLevel>(this.Item.ErrorCorrectLevel);
            // Cleared after both SelectEnum calls, so a selection event they raise does not count
            // as a user edit.
            this.ContentIsChanged = false;
        }

        void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            this.ContentIsChanged = true;
        }
    }
}
