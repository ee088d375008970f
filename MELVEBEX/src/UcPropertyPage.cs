/*
 * Base user control for property pages: when keyboard focus lands on the page itself it is passed
 * on, and subclasses override ContentIsChanged and AcceptChanges, which by default reports no
 * change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beldator.Helpers;

namespace MELVEBEX
{
    /// <summary>
    /// 属性页面的基础类。
    /// </summary>
    public class UcPropertyPage : UserControl
    {
        public UcPropertyPage()
        {
            GotKeyboardFocus += new KeyboardFocusChangedEventHandler(UcPropertyPage_GotKeyboardFocus);
        }

        private void UcPropertyPage_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only focus on the page control itself, not on a child, is moved on via
            // MoveFocusNext.
            if (e.NewFocus == this)
                this.MoveFocusNext();
        }

        public virtual bool ContentIsChanged { get; protected set; }

        public virtual UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            return UcPPChangeType.None;
        }
    }
}
