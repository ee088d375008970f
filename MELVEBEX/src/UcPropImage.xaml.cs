/*
 * Edits an image object's file and colour mode. On load the file field and radio buttons are
 * filled from the item and the change flag is cleared. The select button updates the pending file
 * name. AcceptChanges writes both values back only when something changed. File names are wrapped
 * in SuperFileName with the label file as base.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    /// <summary>
    /// Interaction logic for UcPropImage.xaml
    /// </summary>
    public partial class UcPropImage : UcPropertyPage
    {
        protected ObjectImage Item;
        /// <summary>
        /// The resolved full path. The text box shows the display form instead.
        /// </summary>
        protected string FileName;

        public UcPropImage()
        {
            InitializeComponent();
        }
        public UcPropImage(ObjectImage item)
            : this()
        {
            Item = item;
        }
        protected static string baseFileName
        {
            get
            {
                return DataManager.theLabelFile;
            }
        }
        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            // With no change, the item is left untouched.
            if (!this.ContentIsChanged)
                return UcPPChangeType.None;
            Item.FileName = new SuperFileName(baseFileName, FileName);
            // If neither gray nor true colour is checked, black-and-white is stored.
            if (radioGrayColor.IsChecked.Value)
                Item.ColorMode = ImageColorMode.GrayColor;
            else if (radioTrueColor.IsChecked.Value)
                Item.ColorMode = ImageColorMode.TrueColor;
            else
                Item.ColorMode = ImageColorMode.BlackWhite;
            return UcPPChangeType.General;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Item.FileName != null)
            {
                FileName = Item.FileName.GetActualName(baseFileName);
                txtImageFile.Text = Item.FileName.GetShownName();
            }
            switch (Item.ColorMode)
            {
                case ImageColorMode.TrueColor: radioTrueColor.IsChecked = true; break;
                case ImageColorMode.GrayColor: radioGrayColor.IsChecked = true; break;
                default: radioBlackWhite.IsChecked = true; break;
            }
            // Cleared last, because radio_Checked marks a change when the radios are set above.
            ContentIsChanged = false;
        }

        private void btnSelectImageFile_Click(object sender, RoutedEventArgs e)
        {
            string file = BitmapHelper.SelectImageFile(FileName, this);
            // A null or empty result means no file was chosen, and nothing changes.
            if (!string.IsNullOrEmpty(file))
            {
                FileName = file;
                txtImageFile.Text = new SuperFileName(baseFileName, file).GetShownName();
                ContentIsChanged = true;
            }
        }
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            ContentIsChanged = true;
        }
    }
}
