/*
 * Wraps WPF MessageBox.Show in overloads that all forward to the seven-argument version. Whatever
 * the caller leaves out is filled with an OK button, the Asterisk icon, no default result and no
 * options. The last overload gets an owner window from the given DependencyObject and uses
 * ApplicationTitle when no caption is given. It also wraps the modal box in a SpyCenterToActive
 * scope.
 */
using System;
using System.Windows;

namespace Beldator.Helpers
{
    /// <summary>
    /// System MessageBox Helper
    /// </summary>
    public sealed class MyMessageBox
    {
        /// <summary>
        /// Fallback caption for every box whose caption is null or empty; because it is public and
        /// static, one assignment applies to all later calls.
        /// </summary>
        public static string ApplicationTitle = String.Empty;

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText)
        {
            // Overloads without a caption parameter pass null, so ApplicationTitle becomes the
            // title. For example, Show(owner, "Saved") shows an OK box with the Asterisk icon
            // under that title.
            return MyMessageBox.Show(owner, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        /// <param name="caption">Caption</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption)
        {
            return MyMessageBox.Show(owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        /// <param name="caption">Caption</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return MyMessageBox.Show(owner, messageBoxText, caption, button, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return MyMessageBox.Show(owner, messageBoxText, null, button, icon, MessageBoxResult.None, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        /// <param name="caption">Caption</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MyMessageBox.Show(owner, messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            // defaultResult chooses the button that starts focused; for example,
            // MessageBoxResult.No with YesNo focuses No.
            return MyMessageBox.Show(owner, messageBoxText, null, button, icon, defaultResult, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        /// <param name="caption">Caption</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MyMessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None);
        }

        /// <summary>
        /// MessageBox.Show
        /// </summary>
        /// <param name="owner">Window UI</param>
        /// <param name="messageBoxText">Message</param>
        /// <param name="caption">Caption</param>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // MessageBox.Show is modal, so this scope stays open for as long as the box is shown.
            // SpyCenterToActive is disposed only after the user closes the box, or after showing
            // it throws.
            using (new SpyCenterToActive())
            {
                // The window obtained from owner is passed to MessageBox.Show as its owner, so the
                // box is modal over that window.
                Window window = owner.GetOwner();
                // An empty caption falls back as well as a null one, so passing "" gives
                // ApplicationTitle rather than a blank title.
                if (String.IsNullOrEmpty(caption))
                {
                    caption = ApplicationTitle;
                }
                return MessageBox.Show(window, messageBoxText, caption, button, icon, defaultResult, options);
            }
        }
    }
}
