/*
 * Adds text box helpers for focusing with all text selected or with the caret at the end, and for
 * reading the text as a number or a length.
 */
using System.Windows.Controls;

namespace MELVEBEX
{
    public static class TextBoxExtension
    {
        public static bool FocusSelectAll(this TextBox txt) {
            txt.SelectAll();
            return txt.Focus();
        }

        public static bool FocusToEnd(this TextBox txt) {
            // 要先选中，不然会selectstart出问题
            if (!txt.Focus())
                return false;
            txt.SelectionLength = 0;
            txt.SelectionStart = txt.Text.Length;
            txt.ScrollToEnd();
            return true;
        }

        public static double GetDouble(this TextBox txt) {
            double val;
            // Text that does not parse as a number reads as 0.
            if(double.TryParse(txt.Text, out val))
                return val;

            return 0;
        }

        public static double GetLength(this TextBox txt) {
            return MyLengthHelper.FromString(txt.Text);
        }
    }
}
