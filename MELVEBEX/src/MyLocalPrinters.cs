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
    public partial class MyLocalPrinters : CommandComboBox
    {
        public MyLocalPrinters()
        {
            var printerNames = InstalledPrinters;
            if ((printerNames != null) && (printerNames.Count() > 0))
            {
                // Ranks are 9 for BrimeVio names, 8 for the other vendor names, 7 for a matching driver, 6 for the INI models, 5
                // for KP followed by a digit 1 to 9, then 4, 3 and 2 for further name substrings,
                // and 1 for everything else. Only printers not matched by name get the driver
                // check, which opens each of them once.
                byte[] priority = new byte[printerNames.Count()];
                for (int i = 0; i < priority.Count(); i++)
                {
                    if (printerNames[i].IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        priority[i] = 9;
                    }
                    else if ((printerNames[i].IndexOf("Beldator", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("Zaldanix", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("ZaldanixTech", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (printerNames[i].IndexOf("RalveRia", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        priority[i] = 8;
                    }
                    else if (IsPrtDataPrinter(printerNames[i]))
                    {
                        priority[i] = 7;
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
                    using (var printServer = new LocalPrintServer())
                    using (var defaultPrintQueue = printServer.DefaultPrintQueue)
                    {
                        if (defaultPrintQueue != null)
                        {
                            this.SelectedPrinter = defaultPrintQueue.Name;
                        }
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
    }
}
