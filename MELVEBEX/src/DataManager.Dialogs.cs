/*
 * Opens DataManager's dialog windows: the external data settings and a Find box. Find asks for a
 * text in a small window built in code, keeps it in a static field to prefill the next search,
 * then scans the cached rows after the current one and wraps to the top, moving to the first row
 * with any cell holding the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;

namespace MELVEBEX
{
    /// <summary>
    /// DataManager's windows, kept apart from the data code, which runs without WPF.
    /// </summary>
    public partial class DataManager
    {
        public void ShowExternalDataProperty(DependencyObject owner)
        {
            new ExternalDataSetting(this).ShowDialog(owner);
        }

        public void ShowExternalDataProperty(ExternalDataType dataType, string fileOrConnectionString, DependencyObject owner)
        {
            new ExternalDataSetting(this, dataType, fileOrConnectionString).ShowDialog(owner);
        }

        /// <summary>
        /// Static, so every DataManager shares the last accepted search text.
        /// </summary>
        protected static string lastSearchText = string.Empty;

        /// <summary>
        /// Find: asks for a text and moves to the next record holding it, from the top again after
        /// the last record; beeps when no record holds it.
        /// </summary>
        public void SearchExternalData(DependencyObject owner)
        {
            if (DataTotalRows <= 0)
                return;
            string text = AskSearchText(owner);
            if (string.IsNullOrEmpty(text))
                return;
            // Rows after the current one are searched first, then from the top up to and including
            // the current row: with 10 rows and row 7 current, the order is 8, 9, 0, 1 … 7.
            int from = CurrentRow;
            int row = FindRow(text, from + 1, DataTotalRows);
            if (row < 0)
                row = FindRow(text, 0, from + 1);
            if (row >= 0)
                MoveTo(row);
            else
            {
                // The scan moved the cache across other rows; this brings the current row back
                // into it.
                EnsureCache(from, 1);
                MyMessageBeep.MessageBeep(BeepType.IconAsterisk);
            }
        }

        protected int FindRow(string text, int fromRow, int toRow)
        {
            for (int row = fromRow; row < toRow; row++)
            {
                EnsureCache(row, 1);
                // A row that could not be brought into the cache ends the search as not found
                // instead of being skipped.
                if (CacheTable == null || row < CacheStartRow || row >= CacheStartRow + CacheCount)
                    return -1;
                foreach (object value in CacheTable.Rows[row - CacheStartRow].ItemArray)
                {
                    // Convert.ToString makes null or DBNull cells empty text; the match ignores
                    // case by the current culture.
                    if (Convert.ToString(value).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        return row;
                }
            }
            return -1;
        }

        protected static string AskSearchText(DependencyObject owner)
        {
            TextBox txtSearch = new TextBox { Text = lastSearchText, MinWidth = 240, Margin = new Thickness(8) };
            Button btnOK = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 8) };
            Button btnCancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 8) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(txtSearch);
            panel.Children.Add(buttons);
            Window window = new Window
            {
                Title = "Find",
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // Only OK needs a handler; the IsCancel button closes the dialog with a false result
            // by itself.
            btnOK.Click += (sender, e) => window.EndDialog(true);
            window.Loaded += (sender, e) => txtSearch.FocusSelectAll();
            // Null when cancelled; the text is remembered only when accepted.
            if (!window.ShowDialog(owner))
                return null;
            lastSearchText = txtSearch.Text;
            return lastSearchText;
        }
    }
}
