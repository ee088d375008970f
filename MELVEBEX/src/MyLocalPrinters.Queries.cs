/*
 * Lists installed printers, starts the print spooler service if it has stopped, opens print
 * queues, and classifies a printer either by its name or by its driver data. The driver-data check
 * opens a native printer handle, reads the driver info and closes the handle again. The instance
 * part of the class is a combo box. Its SelectedPrinter property maps a printer name to an item,
 * first by exact match and then by prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Drawing.Printing;
using System.ServiceProcess ;

namespace MELVEBEX
{
	public partial class MyLocalPrinters : CommandComboBox
	{

		/// <summary>
		/// Returns a copy of the installed printer names sorted without regard to case. If
		/// enumeration throws, it returns null rather than an empty array, so callers must check
		/// for null.
		/// </summary>
		public static string[] InstalledPrinters
		{
			get
			{
				try
				{
					PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;

					String[] names = new String[printers.Count];
					printers.CopyTo(names, 0);
					Array.Sort(names, new System.Collections.CaseInsensitiveComparer());
					return names;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Starts the spooler only when its status is Stopped and does not wait for it to reach
		/// Running. Any failure, such as missing rights, is swallowed.
		/// </summary>
		public static void OpenPrinterSpooler()
		{
			try
			{
				using (ServiceController spooler = new ServiceController("Spooler"))
				{
					if (spooler.Status.Equals(ServiceControllerStatus.Stopped))
					{
						spooler.Start();
					}
				}
			}
			catch
			{
			}
		}

		public static PrintQueue GetPrintQueue(string printerName)
		{
			try
			{
				using (LocalPrintServer server = new LocalPrintServer())
				{
					return new PrintQueue(server, printerName);
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// A printer counts as ini-configured when its name contains either of two model
		/// substrings, compared without regard to case. Null or empty names never count.
		/// </summary>
		public static bool IsIniPrinter(string printerName)
		{
			if (string.IsNullOrEmpty(printerName))
				return false ;

			return printerName.IndexOf("KP100", StringComparison.OrdinalIgnoreCase) >= 0 ||
				printerName.IndexOf("KP4300", StringComparison.OrdinalIgnoreCase) >= 0 ;
		}

		public static string GetIniPrinterIniFile(string printerName)
		{
			if (!IsIniPrinter(printerName))
				return string.Empty ;

			return Beldator.Utilities.FileName.GetSafePath(Environment.GetFolderPath(Environment.SpecialFolder.Windows)) + @"Temp\" + printerName + ".ini";
		}

		/// <summary>
		/// Opens a handle by name, runs the handle overload, then closes the handle before
		/// returning. A printer that cannot be opened is reported as false.
		/// </summary>
		public static bool IsPrtDataPrinter(string printerName)
		{
			IntPtr hPrinter = MyPrinterSetting.OpenPrinter(printerName);
			if (hPrinter == IntPtr.Zero)
				return false;

			bool okay = IsPrtDataPrinter(hPrinter);
			MyPrinterSetting.ClosePrinter(hPrinter);
			return okay;
		}

		public static bool IsPrtDataPrinter(IntPtr hPrinter)
		{
			if (hPrinter == IntPtr.Zero)
				return false;

			// Driver info with an empty driver name is treated as unreadable. Otherwise the
			// hardware ID and the manufacturer name are each searched, ignoring case, for three
			// fixed substrings, and a single hit is enough.
			MyPrinterSetting.DRIVER_INFO_6 di6 = MyPrinterSetting.GetDriverInfo6(hPrinter);
			if (string.IsNullOrEmpty(di6.pName))
				return false ;

			if (!string.IsNullOrEmpty(di6.pszHardwareID) &&
				di6.pszHardwareID.IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrEmpty(di6.pszMfgName) &&
				di6.pszMfgName.IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrEmpty(di6.pszHardwareID) &&
				di6.pszHardwareID.IndexOf("RalveRia", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrEmpty(di6.pszMfgName) &&
				di6.pszMfgName.IndexOf("RalveRia", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrEmpty(di6.pszHardwareID) &&
				di6.pszHardwareID.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrEmpty(di6.pszMfgName) &&
				di6.pszMfgName.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			return false;
		}

		public string SelectedPrinter
		{
			get
			{
				if(SelectedIndex >= 0)
				{
					return this.Items[SelectedIndex] as string;
				}
				else
				{
					return System.String.Empty ;
				}
			}
			set
			{
				if (System.String.IsNullOrEmpty(value))
				{
					SelectedIndex = -1 ;
					return;
				}

				// An exact case-insensitive match wins first. Only when none exists does the
				// second pass accept a prefix match in either direction, e.g. value "Office (2)"
				// selects item "Office", and the first matching item in list order is chosen.
				for(int i = 0; i < Items.Count; i++)
				{
					if((Items[i] as string).Equals(value, StringComparison.OrdinalIgnoreCase))
					{
						SelectedIndex = i;
						return;
					}
				}

				for (int i = 0; i < Items.Count; i++)
				{
					String printer = Items[i] as string ;
					if (printer.StartsWith(value, StringComparison.OrdinalIgnoreCase) || value.StartsWith(printer, StringComparison.OrdinalIgnoreCase))
					{
						SelectedIndex = i;
						return;
					}
				}

				// When nothing matches, the selection is cleared rather than left as it was.
				SelectedIndex = -1 ;
			}
		}

	}
	
}
