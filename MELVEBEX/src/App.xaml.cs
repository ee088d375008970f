/*
 * Sets up application-wide behaviour. The static constructor gives message boxes the localized
 * application title before the first App is created. The instance constructor routes unhandled
 * UI-thread exceptions to an error box and then calls the registry font routine. It also holds the
 * registry path and the edit-file extension that other code reads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MELVEBEX.Properties;
using Beldator.Helpers;
using Beldator.Utilities;

namespace MELVEBEX
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        // 软件在注册表中的路径
        public static readonly string RegPath = @"HKEY_CURRENT_USER\Software\BrimeVio\SolroVia_Label\";
        // 编辑文件的扩展名
        public static readonly string EditFileExtension = ".wdf";

        static App()
        {
            MyMessageBox.ApplicationTitle = MELVEBEX.Properties.Resources.ApplicationTitle;
        }

        public App()
        {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            DZRegistry.FixRegistryFonts();
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the message and stack trace of any exception that escapes the UI thread, and
            // keeps the application running.
            MyMessageBox.Show((DependencyObject)null, e.Exception.Message + "\n\n" + e.Exception.StackTrace, MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            // Marking the exception handled stops WPF from ending the process after the box
            // closes.
            e.Handled = true;
        }
    }
}
