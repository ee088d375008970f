/*
 * Main ribbon window of the designer. Construction prepares the designer focus, the window
 * position and the print spooler; loading brings in every DLL found beside the executable; each
 * activation repeats SystemInfo.CheckChange. Closing is cancelled unless MyDesigner.QuerySaveFile
 * returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Printing;
using Beldator.Utilities;
using Beldator.Win;

namespace MELVEBEX
{
    public partial class MainWindow : System.Windows.Controls.Ribbon.RibbonWindow
    {
        protected SaveWindowPosition swp;
        public MainWindow()
        {
            InitializeComponent();
            // Reading PaperLibrary and discarding the result only makes its getter run here, at
            // startup.
            _ = PapersInfo.PaperLibrary;
            FocusManager.SetFocusedElement(this, MyDesigner);
            SystemInfo.CheckChange();
            swp = new SaveWindowPosition(this, App.RegPath + "MainWindow");

            // Starts the Windows spooler when it is stopped; any failure is swallowed, so the
            // window still opens without it.
            MyLocalPrinters.OpenPrinterSpooler();

        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            using (new Beldator.Helpers.OverrideBusyCursor())
            {
                // The folder searched is the one holding the running executable's main module.
                string[] dllFiles = System.IO.Directory.GetFiles(Beldator.Utilities.FileName.GetFilePath(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "*.dll");
                if (dllFiles != null && dllFiles.Count() > 0)
                {
                    foreach (string item in dllFiles)
                    {
                        MyApplication.LoadLibrary(item);
                    }
                }
            }
        }

        private void RibbonWindow_Activated(object sender, EventArgs e)
        {
            SystemInfo.CheckChange();
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // QuerySaveFile returning false keeps the window open.
            e.Cancel = !MyDesigner.QuerySaveFile();
        }

        private void MyRulerIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // Only a right-click on the ruler icon opens the URL resource.
                Process.Start(MELVEBEX.Properties.Resources.URL);
            }
        }



    }
}
