/*
 * Property page for a PDF417 barcode's encode mode and error-correction level. Loaded fills the
 * two combos from the item and clears ContentIsChanged, and a combo change after load sets it.
 * AcceptChanges then writes both values back and returns General; otherwise it returns None and
 * leaves the item untouched.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    /// <summary>
    /// UcPropPDF417.xaml 的交互逻辑
    /// </summary>
    public partial class UcPropPDF417 : UcPropertyPage
    {
        protected Barcode2DPDF417 Item = null;

        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;

            this.Item.CodeEncodeMode = cboCodeEncodeMode.GetSelectedTag<Dz.PDF417Net.Encoding.CodeEncodingMode>();
            this.Item.ErrorCorrectLevel = cboErrorCorrectionLevel.GetSelectedTag<Dz.PDF417Net.Encoding.ErrorCorrectionLevel>();

            return UcPPChangeType.General;
        }

        public UcPropPDF417()
        {
            InitializeComponent();
        }

        public UcPropPDF417(Barcode2DPDF417 item)
            : this()
        {
            this.Item = item;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            cboCodeEncodeMode.SelectEnum<Dz.PDF417Net.Encoding.CodeEncodingMode>(this.Item.CodeEncodeMode);
            cboErrorCorrectionLevel.SelectEnum<Dz.PDF417Net.Encoding.ErrorCorrectionLevel>(this.Item.ErrorCorrectLevel);
            // Cleared last, so a selection event raised by the SelectEnum calls above cannot leave
            // the freshly loaded page marked as edited.
            this.ContentIsChanged = false;
        }

        void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            this.ContentIsChanged = true;
        }
    }
}
