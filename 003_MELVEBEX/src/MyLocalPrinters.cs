/*
 * Builds a printer drop-down that lists installed printers and ranks each one by name substrings
 * and driver data. The constructor reads the sorted names from InstalledPrinters and gives each a
 * priority from 9 down to 1. It adds the names highest priority first and selects the first one
 * ranked above 1, or else the system default printer. The static helpers can also be called on
 * their own to test a printer's driver or to find the INI file path for the printer models that
 * use one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Drawing.Printing;

namespace MELVEBEX
{
    public class MyLocalPrinters : CommandComboBox
    {
        public static string[] InstalledPrinters
        {
            get
            {
                // Each call builds a new array, so callers can sort or change it freely, and it is
                // empty when no printers are installed; the case-insensitive sort fixes the order
                // within each priority group in the constructor.
                var printers = PrinterSettings.InstalledPrinters;
                string[] printerNames = new string[printers.Count];
                printers.CopyTo(printerNames, 0);
                Array.Sort(printerNames, new System.Collections.CaseInsensitiveComparer());
                return printerNames;
            }
        }

        public static PrintQueue GetPrintQueue(string printerName)
        {
            // Any failure, for example an unknown printer name, is caught and returns null, so
            // callers must check for null.
            try
            {
                using (var printServer = new LocalPrintServer())
                {
                    return new PrintQueue(printServer, printerName);
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool IsIniPrinter(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            // The check is a case-insensitive substring test, so any name that contains either
            // model string counts, whatever text comes before or after it.
            return printerName.IndexOf("KP100", StringComparison.OrdinalIgnoreCase) >= 0
                || printerName.IndexOf("KP4300", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetIniPrinterIniFile(string printerName)
        {
            if (!IsIniPrinter(printerName))
            {
                return string.Empty;
            }
            // The path is GetSafePath of the Windows folder, then Temp\, then the printer name as
            // given and .ini; a non-INI printer gets an empty string, not null.
            return Beldator.Utilities.FileName.GetSafePath(Environment.GetFolderPath(Environment.SpecialFolder.Windows)) + @"Temp\" + printerName + ".ini";
        }

        public static bool IsPrtDataPrinter(string printerName)
        {
            // A zero handle means the printer could not be opened and is reported as false; the
            // handle is closed only after the driver check is finished.
            var hPrinter = MyPrinterSetting.OpenPrinter(printerName);
            if (hPrinter == IntPtr.Zero)
            {
                return false;
            }
            bool result = IsPrtDataPrinter(hPrinter);
            MyPrinterSetting.ClosePrinter(hPrinter);
            return result;
        }

        public static bool IsPrtDataPrinter(IntPtr hPrinter)
        {
            if (hPrinter == IntPtr.Zero)
            {
                return false;
            }
            var driverInfo = MyPrinterSetting.GetDriverInfo6(hPrinter);
            // A driver with no name is rejected before the hardware ID and manufacturer are
            // checked; either field containing the vendor string is enough for true.
            if (string.IsNullOrEmpty(driverInfo.pName))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(driverInfo.pszHardwareID) && driverInfo.pszHardwareID.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(driverInfo.pszMfgName) && driverInfo.pszMfgName.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        public MyLocalPrinters()
        {
            var printerNames = InstalledPrinters;
            if ((printerNames != null) && (printerNames.Count() > 0))
            {
                // Ranks are 9 for a vendor name, 8 for a matching driver, 6 for the INI models, 5
                // for KP followed by a digit 1 to 9, then 4, 3 and 2 for further name substrings,
                // and 1 for everything else. Only printers not matched by name get the driver
                // check, which opens each of them once.
                byte[] priority = new byte[printerNames.Count()];
                for (int i = 0; i < priority.Count(); i++)
                {
                    if ((printerNames[i].IndexOf("Beldator", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("Zaldanix", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("ZaldanixTech", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        priority[i] = 9;
                    }
                    else if (IsPrtDataPrinter(printerNames[i]) == true)
                    {
                        priority[i] = 8;
                    }
                    else if ((printerNames[i].IndexOf("KP100", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("KP4300", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        priority[i] = 6;
                    }
                    else if (printerNames[i].StartsWith("KP", StringComparison.OrdinalIgnoreCase)
                         && (printerNames[i].Length >= 3 && printerNames[i][2] >= '1' && printerNames[i][2] <= '9'))
                    {
                        priority[i] = 5;
                    }
                    else if (printerNames[i].IndexOf("CybeLix", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        priority[i] = 4;
                    }
                    else if (printerNames[i].IndexOf("4300", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        priority[i] = 3;
                    }
                    else if (printerNames[i].IndexOf("4200", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        priority[i] = 2;
                    }
                    else
                    {
                        priority[i] = 1;
                    }
                }
                // Priorities are scanned from high to low while names keep their alphabetical
                // order inside each priority. For example, names HP, KP105 and ZD 4300 get 1, 5
                // and 3, so they are listed as KP105, ZD 4300, HP and KP105 is selected.
                for (byte p = 9; p >= 1; p--)
                {
                    for (int i = 0; i < priority.Count(); i++)
                    {
                        if (priority[i] == p)
                        {
                            if ((p > 1) && (this.SelectedIndex < 0))
                            {
                                this.SelectedIndex = this.Items.Add(printerNames[i]);
                            }
                            else
                            {
                                this.Items.Add(printerNames[i]);
                            }
                        }
                    }
                }
                // 没有（优先级超过 1 级）的可选的打印机时，使用默认打印机为首选打印机
                if ((this.SelectedIndex < 0) && (this.Items.Count > 0))
                {
                    var printServer = new LocalPrintServer();
                    if (printServer.DefaultPrintQueue != null)
                    {
                        this.SelectedPrinter = printServer.DefaultPrintQueue.Name;
                    }
                    // If the default printer is not in the list, the first entry is selected, so a
                    // non-empty list always ends with a selection.
                    if (this.SelectedIndex < 0)
                    {
                        this.SelectedIndex = 0;
                    }
                }
            }
        }

        public string SelectedPrinter
        {
            get
            {
                if (this.SelectedIndex >= 0)
                {
                    return this.Items[this.SelectedIndex] as string;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Null or empty clears the selection.
                if (string.IsNullOrEmpty(value))
                {
                    this.SelectedIndex = -1;
                    return;
                }
                for (int i = 0; i < this.Items.Count; i++)
                {
                    string printerName = this.Items[i] as string;
                    if (printerName.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
                // When no name matches exactly, a prefix match in either direction is accepted, so
                // the value Label selects the item Label Copy 1. The first such item wins, and the
                // selection is cleared if nothing matches.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    string printerName = this.Items[i] as string;
                    if (printerName.StartsWith(value, StringComparison.OrdinalIgnoreCase)
                        || value.StartsWith(printerName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
                this.SelectedIndex = -1;
            }
        }
    }
}
