/*
 * Holds label-printer settings and reads or writes them either in an ini file or in the printer's
 * driver data, choosing the store when PrinterName is set. Building from a label property first
 * loads the stored values and then overwrites them from the label, so a later SavePrinterSetting
 * pushes the label's values out. Null fields mean "not known" after a load and "leave unchanged"
 * on save. ChangePrintParameters can save now and queue a restore of the previous values for when
 * the dispatcher goes idle.
 */
using System;
using Beldator.Utilities;
using System.Printing;

using System.Windows.Threading;

namespace MELVEBEX
{
	public class PrinterSetting : MyPrinterSetting, ICloneable
	{
		/// <summary>
		/// Marker meaning "use the printer's own setting". It passes the range checks in
		/// LoadPrinterSetting alongside values up to each Max constant.
		/// </summary>
		public const int SameAsPrinter = 0x000000FF ;
		public const int MaxPrintQuality = 2 ;
		public const int MaxPrintDarkness = 19 ;
		public const int DefPrintDarkness = 5 ;
		public const int MaxPrintSpeed = 4 ;
		public const int DefPrintSpeed = 2 ;
		public const int MaxGapType = 3 ;

		protected enum PrinterParamType { Unknown, IniFile, PrtData };
		protected PrinterParamType ParamType;
		
		protected string printerName = string.Empty ;
		public string PrinterName
		{
			get
			{
				return printerName ;
			}
			// Setting the name probes the printer through a native handle. The driver-data test
			// runs first, so a printer matching both tests is treated as PrtData, and a name
			// matching neither gets Unknown.
			set
			{
				this.printerName = value ;

				if(MyLocalPrinters.IsPrtDataPrinter(this.printerName))
				{
					this.ParamType = PrinterParamType.PrtData ;
				}
				else if(MyLocalPrinters.IsIniPrinter(this.printerName))
				{
					this.ParamType = PrinterParamType.IniFile ;
				}
				else
				{
					this.ParamType = PrinterParamType.Unknown ;
				}
			}
		}

		public int? PageWidth ;
		public int? PageHeight ;
		public PrintDirection? Direction ;
		public int? PrintQuality ;
		public int? PrintDarkness ;
		public int? PrintSpeed ;
		public int? GapType ;
		public int? GapLength ;

		public PrinterSetting()
		{ }

		public PrinterSetting(string printerName)
			: this()
		{
			this.PrinterName = printerName ;
			LoadPrinterSetting();
		}

		public PrinterSetting(LabelProperty prop)
			: this()
		{
			if(prop == null)
				return ;

			this.PrinterName = prop.PrinterName ;
			this.LoadPrinterSetting();

			// Page size is in device dots: label millimetres times dots per inch, divided by
			// millimetres per inch. The +0.1 before truncation keeps a product such as 399.95 from
			// dropping to 399.
			int dpiX = 0, dpiY = 0;
			if (prop.GetPrinterDpi(ref dpiX, ref dpiY))
			{
				this.PageWidth = (int)(prop.LabelWidth * dpiX / LabelProperty.mmPerInch + 0.1);
				this.PageHeight = (int)(prop.LabelHeight * dpiY / LabelProperty.mmPerInch + 0.1);
			}

			this.Direction = prop.PrintDirection;
			this.PrintQuality = prop.PrintQuality;
			this.PrintDarkness = prop.DarknessAdjust;
			this.PrintSpeed = prop.SpeedAdjust;
			this.GapType = (int)prop.GapType;
			// Stored in hundredths, rounded to nearest, e.g. a gap length of 2.5 becomes 250 and
			// 2.999 becomes 300.
			this.GapLength = (int)((prop.GapLength * 100) + 0.5);
		}

		public bool LoadPrinterSetting()
		{
			string printerName = PrinterName;
			if(string.IsNullOrEmpty(printerName))
				return false ;

			IntPtr hPrinter = IntPtr.Zero;

			try
			{
				int value = 0;

				// An Unknown type matches no case, so the method still returns true without
				// changing any field.
				switch(ParamType)
				{
				case PrinterParamType.IniFile:
					{
						string iniFile = MyLocalPrinters.GetIniPrinterIniFile(printerName);
						if (string.IsNullOrEmpty(iniFile))
							return false ;
						
						IniFile ini = new IniFile(iniFile);
						// The ini store has no quality entry, so quality is cleared. All keys are
						// read from one section, and a missing key yields -1, which becomes null.
						PrintQuality = null ;

						value = ini.GetValue("KP4300", "KP_DENSITY", -1);
						PrintDarkness = value >= 0 ? (int?)value : null;

						value = ini.GetValue("KP4300", "KP_SPEED", -1);
						PrintSpeed = value >= 0 ? (int?)value : null;
						
						value = ini.GetValue("KP4300", "KP_PAPER_GAP", -1);
						this.GapType = value >= 0 ? (int?)value : null;

						value = ini.GetValue("KP4300", "KP_GAP_WIDTH", -1);
						this.GapLength = value >= 0 ? (int?)value : null;
					}
					break;

				case PrinterParamType.PrtData:
					hPrinter = MyPrinterSetting.OpenPrinter(printerName);
					if (hPrinter == IntPtr.Zero)
						return false;

					if (MyPrinterSetting.GetPrinterData(hPrinter, "PrintQuality", ref value))
					{
						// A value above the Max constant becomes null unless it equals
						// SameAsPrinter, e.g. a stored speed of 7 becomes null while 255 is kept.
						this.PrintQuality = (value == SameAsPrinter || value <= PrinterSetting.MaxPrintQuality) ? value : (int?)null;
					}
					else
					{
						this.PrintQuality = null ;
					}
					if (MyPrinterSetting.GetPrinterData(hPrinter, "PrintDarkness", ref value))
					{
						this.PrintDarkness = (value == SameAsPrinter || value <= PrinterSetting.MaxPrintDarkness) ? value : (int?)null;
					}
					else
					{
						this.PrintDarkness = null ;
					}
					if (MyPrinterSetting.GetPrinterData(hPrinter, "PrintSpeed", ref value))
					{
						this.PrintSpeed = (value == SameAsPrinter || value <= PrinterSetting.MaxPrintSpeed) ? value : (int?)null;
					}
					else
					{
						this.PrintSpeed = null;
					}
					if(MyPrinterSetting.GetPrinterData(hPrinter, "GapType", ref value))
					{
						this.GapType = (value == SameAsPrinter || value <= PrinterSetting.MaxGapType) ? value : (int?)null;
					}
					else
					{
						this.GapType = null ;
					}
					// Gap length has no upper bound and is taken as read.
					if (MyPrinterSetting.GetPrinterData(hPrinter, "GapLength", ref value))
					{
						this.GapLength = value ;
					}
					else
					{
						this.GapLength = null ;
					}
					break;
				}
			}
			catch
			{
				// Any exception makes the load report false, but fields assigned before the
				// exception keep their new values.
				return false ;
			}
			finally
			{
				// Only the PrtData branch opens a handle, and it is closed here on every exit,
				// including the early returns.
				if (hPrinter != IntPtr.Zero)
				{
					MyPrinterSetting.ClosePrinter(hPrinter);
				}
			}

			return true;
		}

		/// <summary>
		/// Writes only non-null fields, to the store chosen by ParamType; page size and direction
		/// are never written. Returns true after an ini or driver-data write. Returns false for an
		/// empty name, an Unknown type, a handle that cannot be opened, or an exception.
		/// </summary>
		public bool SavePrinterSetting()
		{
			string printerName = PrinterName;
			if(string.IsNullOrEmpty(printerName))
				return false ;

			IntPtr hPrinter = IntPtr.Zero;

			try
			{
				switch(ParamType)
				{
				case PrinterParamType.IniFile:
					{
						string iniFile = MyLocalPrinters.GetIniPrinterIniFile(printerName);
						if (string.IsNullOrEmpty(iniFile))
							return false;
						
						IniFile ini = new IniFile(iniFile);

						if(PrintDarkness != null)
							ini.SetValue("KP4300", "KP_DENSITY", PrintDarkness.Value);

						if(PrintSpeed != null)
							ini.SetValue("KP4300", "KP_SPEED", PrintSpeed.Value);

						if (this.GapType != null)
							ini.SetValue("KP4300", "KP_PAPER_GAP", this.GapType.Value);
						
						if (this.GapLength != null)
							ini.SetValue("KP4300", "KP_GAP_WIDTH", this.GapLength.Value);

						return true ;
					}

				case PrinterParamType.PrtData:
					hPrinter = MyPrinterSetting.OpenPrinter(printerName);
					if (hPrinter == IntPtr.Zero)
						return false;

					if (PrintQuality != null)
						MyPrinterSetting.SetPrinterData(hPrinter, "PrintQuality", (uint)PrintQuality.Value);
					if (PrintDarkness != null)
						MyPrinterSetting.SetPrinterData(hPrinter, "PrintDarkness", (uint)PrintDarkness.Value);
					if (PrintSpeed != null)
						MyPrinterSetting.SetPrinterData(hPrinter, "PrintSpeed", (uint)PrintSpeed.Value);
					if (this.GapType != null)
						MyPrinterSetting.SetPrinterData(hPrinter, "GapType", (uint)this.GapType.Value);
					if (this.GapLength != null)
						MyPrinterSetting.SetPrinterData(hPrinter, "GapLength", (uint)this.GapLength.Value);

					return true ;
				}
			}
			catch
			{ }
			finally
			{
				if (hPrinter != IntPtr.Zero)
				{
					MyPrinterSetting.ClosePrinter(hPrinter);
				}
			}

			return false ;
		}

		public bool ChangePrintParameters(bool recoverLater)
		{
			if(recoverLater)
			{
				// The snapshot has to be taken before saving, because this constructor loads
				// whatever is stored at that moment.
				PrinterSetting oldSetting = new PrinterSetting(this.PrinterName) ;
				bool okay = this.SavePrinterSetting() ;

				// The restore is queued on the current thread's dispatcher at ApplicationIdle, so
				// it runs only after that dispatcher processes its queue and goes idle. Its result
				// is ignored.
				Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate()
				{
					oldSetting.SavePrinterSetting();
				}, DispatcherPriority.ApplicationIdle);

				return okay ;
			}
			else
			{
				return this.SavePrinterSetting() ;
			}
		}

		/// <summary>
		/// A shallow copy is enough because every field is a value, a nullable value, an enum or a
		/// string.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.MemberwiseClone() ;
		}

		public PrinterSetting Clone()
		{
			return (this as ICloneable).Clone() as PrinterSetting ;
		}
	}

}
