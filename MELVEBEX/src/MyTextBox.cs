/*
 * Gives a text box that selects all its text whenever it gains keyboard focus, and can measure the
 * size its content wants.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MELVEBEX
{
    public class MyTextBox : TextBox
    {
        public MyTextBox() : base() {

            GotKeyboardFocus += new KeyboardFocusChangedEventHandler(MyTextBox_GotKeyboardFocus);
        }

        void MyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            SelectAll();
        }

        public System.Windows.Size FullSize() {
            // 绘制这么大的字，应该够了
            System.Windows.Size sz = MeasureOverride(new System.Windows.Size(10000,10000));
            if (sz.Width < 10)
                sz.Width = 10;
            if (sz.Height < 10)
                sz.Height = 5;

            return sz;
        }
    }
}
