/*
 * Edits a copy of a print job's settings in a modal window. The constructor clones the job.
 * Window_Loaded copies its values into the printer, quality, darkness, speed, page, copy and
 * start-number controls. btnOK_Click reads the controls back into JobSetting and ends the dialog
 * with true. Which page controls appear depends on whether the data manager holds cached rows or
 * the sequence-data flag is set. The internalChange flag keeps the value handlers idle while the
 * controls are first filled. Window_Loaded then clears it and calls those handlers once, so the
 * start number and page count never reach past the last data row.
 */
using System.Printing;
using System.Windows;
using System.Windows.Input;
using Beldator.Helpers;

namespace MELVEBEX
{
    public partial class PrintSettingDialog : Window
    {
        /// <summary>
        /// Only read: its CacheCount, DataTotalRows and CurrentRow choose the layout and bound the
        /// start number and page count.
        /// </summary>
        protected DataManager theDataManager;

        public PrintJobSetting JobSetting { get; protected set; }
        protected bool hasSequenceData;
        /// <summary>
        /// Starts true so the value and check handlers return at once while Window_Loaded sets
        /// initial values. Without it, loading could clamp values or toggle controls before
        /// everything is filled.
        /// </summary>
        protected bool internalChange = true;

        public PrintSettingDialog(PrintJobSetting jobSetting, DataManager dataManager, bool hasSequenceData)
        {
            // The dialog edits a clone, and the caller reads the edited result from JobSetting.
            this.JobSetting = jobSetting.Clone();
            // Window_Loaded and btnOK_Click dereference PrinterSetting without checks, so a
            // missing one is replaced here.
            if (this.JobSetting.PrinterSetting == null)
            {
                this.JobSetting.PrinterSetting = new PrinterSetting();
            }
            this.theDataManager = dataManager;
            this.hasSequenceData = hasSequenceData;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cboPrinters.SelectedPrinter = this.JobSetting.PrinterSetting.PrinterName;
            // If the saved printer is not in the list, the first printer is chosen. With an empty
            // list nothing is selected and OK refuses to close.
            if (this.cboPrinters.SelectedIndex < 0 && this.cboPrinters.Items.Count > 0) this.cboPrinters.SelectedIndex = 0;
            // Combo index 0 means same-as-printer and index n+1 holds stored value n. For example,
            // stored quality 2 selects index 3. A null value or one above the maximum leaves the
            // combo untouched.
            if (JobSetting.PrinterSetting.PrintQuality != null)
            {
                if (JobSetting.PrinterSetting.PrintQuality.Value == PrinterSetting.SameAsPrinter)
                    cboPrintQuality.SelectedIndex = 0;
                else if (JobSetting.PrinterSetting.PrintQuality.Value <= PrinterSetting.MaxPrintQuality)
                    cboPrintQuality.SelectedIndex = JobSetting.PrinterSetting.PrintQuality.Value + 1;
            }
            if (JobSetting.PrinterSetting.PrintDarkness != null)
            {
                if (JobSetting.PrinterSetting.PrintDarkness.Value == PrinterSetting.SameAsPrinter)
                    cboPrintDarkness.SelectedIndex = 0;
                else if (JobSetting.PrinterSetting.PrintDarkness.Value <= PrinterSetting.MaxPrintDarkness)
                    cboPrintDarkness.SelectedIndex = JobSetting.PrinterSetting.PrintDarkness.Value + 1;
            }
            if (JobSetting.PrinterSetting.PrintSpeed != null)
            {
                if (JobSetting.PrinterSetting.PrintSpeed.Value == PrinterSetting.SameAsPrinter)
                    cboPrintSpeed.SelectedIndex = 0;
                else if (JobSetting.PrinterSetting.PrintSpeed.Value <= PrinterSetting.MaxPrintSpeed)
                    cboPrintSpeed.SelectedIndex = JobSetting.PrinterSetting.PrintSpeed.Value + 1;
            }

            // Three layouts. With cached rows, the full row grid appears with bounds. With
            // sequence data, only the page count shows. Otherwise the page count is disabled.
            if (theDataManager.CacheCount > 0)
            {
                gridExternalData.Visibility = Visibility.Visible;
                lblHasSequenceData.Visibility = Visibility.Collapsed;
                lblNoSequenceData.Visibility = Visibility.Collapsed;
                this.numericPages.Value = JobSetting.JobPages;
                this.numericPages.MaxValue = theDataManager.DataTotalRows;
                this.numericStartNo.IsEnabled = true;
                numericStartNo.MaxValue = theDataManager.DataTotalRows;
                numericStartNo.MinValue = 1;
                // The start number is shown as CurrentRow + 1, so CurrentRow 0 shows as 1,
                // matching MinValue 1.
                numericStartNo.Value = theDataManager.CurrentRow + 1;
                // The label's DataContext holds the format string, and the total row count is
                // inserted into it.
                lblTotalRows.Content = string.Format(lblTotalRows.DataContext as string, theDataManager.DataTotalRows);
            }
            else if (hasSequenceData)
            {
                gridExternalData.Visibility = Visibility.Collapsed;
                lblHasSequenceData.Visibility = Visibility.Visible;
                lblNoSequenceData.Visibility = Visibility.Collapsed;
                this.numericPages.Value = JobSetting.JobPages;
            }
            else
            {
                gridExternalData.Visibility = Visibility.Collapsed;
                lblHasSequenceData.Visibility = Visibility.Collapsed;
                lblNoSequenceData.Visibility = Visibility.Visible;
                lblPages.IsEnabled = false;
                this.numericPages.IsEnabled = false;
            }

            this.numericCopies.Value = JobSetting.JobCopies;
            this.chkAutoSeperatePage.IsChecked = JobSetting.AutoSeperatePage;
            chkUpdateLabelData.IsChecked = JobSetting.SaveInfoAfterPrint;
            // The flag must be cleared before these manual calls, or the handlers would return
            // without doing anything. Passing null args is possible because none of them reads e.
            internalChange = false;
            // Clamps pages against start, then start against pages, then enables auto-separate,
            // then shows the matching auto-separate image.
            numericStartNo_OnValueChanged(this, null);
            numericPages_OnValueChanged(this, null);
            chkAutoSeperatePage_Checked(this, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // No printer is selected, so focus returns to the list and the dialog stays open.
            if (cboPrinters.SelectedIndex < 0)
            {
                this.cboPrinters.Focus();
                MyMessageBox.Show(this, Properties.Resources.NeedPrinter, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // A setting built from the selected name that comes back with an empty name is treated
            // as a failure to create the printer.
            PrinterSetting ps = new PrinterSetting(cboPrinters.SelectedPrinter);
            if (string.IsNullOrEmpty(ps.PrinterName))
            {
                this.cboPrinters.Focus();
                MyMessageBox.Show(this, Properties.Resources.CreatePrinterFailed, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            JobSetting.PrinterSetting.PrinterName = ps.PrinterName;
            // The reverse of the Window_Loaded mapping: index 0 stores SameAsPrinter and index n
            // stores n−1.
            if (cboPrintQuality.SelectedIndex == 0)
                JobSetting.PrinterSetting.PrintQuality = PrinterSetting.SameAsPrinter;
            else
                JobSetting.PrinterSetting.PrintQuality = cboPrintQuality.SelectedIndex - 1;

            if (cboPrintDarkness.SelectedIndex == 0)
                JobSetting.PrinterSetting.PrintDarkness = PrinterSetting.SameAsPrinter;
            else
                JobSetting.PrinterSetting.PrintDarkness = cboPrintDarkness.SelectedIndex - 1;

            if (cboPrintSpeed.SelectedIndex == 0)
                JobSetting.PrinterSetting.PrintSpeed = PrinterSetting.SameAsPrinter;
            else
                JobSetting.PrinterSetting.PrintSpeed = cboPrintSpeed.SelectedIndex - 1;
                
            JobSetting.JobPages = this.numericPages.Value;
            JobSetting.JobCopies = this.numericCopies.Value;
            // StartRecNo is written only when cached data enabled the start field. Likewise,
            // AutoSeperatePage is written only when its box is enabled. Otherwise the cloned
            // values are kept.
            if (numericStartNo.IsEnabled)
                JobSetting.StartRecNo = this.numericStartNo.Value;
            if (this.chkAutoSeperatePage.IsEnabled)
                JobSetting.AutoSeperatePage = this.chkAutoSeperatePage.IsChecked.Value;
            JobSetting.SaveInfoAfterPrint = chkUpdateLabelData.IsChecked.Value;

            this.EndDialog(true);
        }

        private void chkAutoSeperatePage_Checked(object sender, RoutedEventArgs e)
        {
            if (internalChange)
                return;
            // Exactly one of the two images is visible. Hidden rather than Collapsed keeps their
            // layout space.
            imgAutoSeperatePageYes.Visibility = chkAutoSeperatePage.IsChecked.Value ?
                Visibility.Visible : Visibility.Hidden;
            imgAutoSeperatePageNo.Visibility = chkAutoSeperatePage.IsChecked.Value ?
                Visibility.Hidden : Visibility.Visible;
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // A plain click opens the document properties and Ctrl+click opens the printer
            // properties, both for the selected printer.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                MyPrinterSetting.DocumentProperties(this, cboPrinters.SelectedPrinter);
            else
                MyPrinterSetting.PrinterProperties(this, cboPrinters.SelectedPrinter);
        }

        private void numericStartNo_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (internalChange)
                return;
            // The rule is start + pages ≤ total + 1, so the last printed row is at most the total.
            // With 100 rows, start 95 and pages 10, 105 > 101, so pages becomes 6 (rows 95–100).
            if (theDataManager.CacheCount > 0 && numericStartNo.Value + numericPages.Value > theDataManager.DataTotalRows + 1)
            {
                numericPages.Value = theDataManager.DataTotalRows + 1 - numericStartNo.Value;
            }
        }

        private void numericPages_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (internalChange)
                return;
            if (theDataManager.CacheCount > 0 && numericStartNo.Value + numericPages.Value > theDataManager.DataTotalRows + 1)
            {
                // The same rule, fixed by moving the start instead. With 100 rows, pages 10 and
                // start 95, the start becomes 91.
                numericStartNo.Value = theDataManager.DataTotalRows + 1 - numericPages.Value;
            }
            // The page count also decides whether auto-separate is allowed.
            this.numericCopies_OnValueChanged(sender, e);
        }

        private void numericCopies_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (internalChange)
                return;
            // Auto-separate can be changed only when more than one page and more than one copy are
            // printed.
            this.chkAutoSeperatePage.IsEnabled = 
                (numericPages.Value > 1 && numericCopies.Value > 1);
        }
    }
}
