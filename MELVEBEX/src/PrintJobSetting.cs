/*
 * Bundles printer settings with per-job counts and flags for one print run. Clone gives the copy
 * its own PrinterSetting, so changing the copy's printer values leaves the original untouched.
 */
using System;

namespace MELVEBEX
{
	public class PrintJobSetting : ICloneable
	{
		public PrinterSetting PrinterSetting ;
		public int JobPages = 1 ;
		public int JobCopies = 1 ;
		public int StartRecNo = 1 ;
		public bool AutoSeperatePage = true ;
		public bool SaveInfoAfterPrint = true ;

		public PrintJobSetting()
		{ }

		public PrintJobSetting(LabelProperty prop)
			: this()
		{
			this.PrinterSetting = new PrinterSetting(prop) ;
		}

		object ICloneable.Clone()
		{
			PrintJobSetting s = this.MemberwiseClone() as PrintJobSetting;

			if (s == null)
				return null ;

			s.PrinterSetting = this.PrinterSetting != null ? this.PrinterSetting.Clone() : null;

			return s;
		}

		public PrintJobSetting Clone()
		{
			return (this as ICloneable).Clone() as PrintJobSetting ;
		}
	}

}
