/*
 * Edits a rectangle's type, internal fill, line width and corner width. Widths are shown in
 * millimetres and stored in 1/96-inch units. Handlers ignore events until the control is loaded.
 * AcceptChanges writes back only when ContentIsChanged is set.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    public partial class UcPropRectangle : UcPropertyPage
    {
        protected ObjectRectangle Item;

        public UcPropRectangle()
        {
            InitializeComponent();
        }
        public UcPropRectangle(ObjectRectangle item)
            : this()
        {
            Item = item;
        }
        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;
            Item.RectangleType = cboRectType.GetSelectedTag<ObjectRectType>();
            Item.InternalFill = chkInternalFill.IsChecked.Value;
            // Millimetres to 1/96 inch: 1 mm becomes 96/25.4 ≈ 3.78 units. Loading applies the
            // inverse.
            Item.LineWidth = txtLineWidth.GetLength() * 96.0 / 25.4;
            Item.RoundWidth = txtRoundWidth.GetLength() * 96.0 / 25.4;
            return UcPPChangeType.General;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cboRectType.SelectEnum(Item.RectangleType);
            chkInternalFill.IsChecked = Item.InternalFill;
            txtLineWidth.Text = MyLengthHelper.ToString(Item.LineWidth * 25.4 / 96.0);
            txtRoundWidth.Text = MyLengthHelper.ToString(Item.RoundWidth * 25.4 / 96.0);
            // Syncs the corner-width field with the loaded type. This call may set
            // ContentIsChanged, which the next line clears.
            this.cboRectType_SelectionChanged(this, null);
            ContentIsChanged = false;
        }

        private void cboRectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            // Corner width applies only to round rectangles. Hidden keeps the layout space.
            gridRoundWidth.Visibility = cboRectType.GetSelectedTag<ObjectRectType>() ==
                ObjectRectType.RoundRectangle ? Visibility.Visible : Visibility.Hidden;
            ContentIsChanged = true;
        }

        private void chkInternalFill_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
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
