/*
 * Extension methods that read a printer's DEVMODE into a managed structure. The settings object
 * hands out a global memory copy, which is locked to get a pointer and marshalled, then unlocked
 * and freed in finally. Any failure returns DEVMODE.s_Empty instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Printing;

namespace MELVEBEX
{
	public static class PrinterSettingsExtension
	{
		[DllImport("kernel32.dll", ExactSpelling = true)]
		public static extern IntPtr GlobalLock(IntPtr handle);

		[DllImport("kernel32.dll", ExactSpelling = true)]
		public static extern IntPtr GlobalUnlock(IntPtr handle);

		public static DEVMODE GetDevMode(this PrinterSettings ps)
		{
			IntPtr hmem = IntPtr.Zero;
			try
			{
				hmem = ps.GetHdevmode(ps.DefaultPageSettings);
				IntPtr pmem = GlobalLock(hmem);

				return (DEVMODE)Marshal.PtrToStructure(pmem, typeof(DEVMODE));
			}
			catch
			{ }
			finally
			{
				if (hmem != IntPtr.Zero)
				{
					GlobalUnlock(hmem);
					Marshal.FreeHGlobal(hmem);
				}
			}

			return DEVMODE.s_Empty;
		}

		/// <summary>
		/// Works like the other overload, but builds the DEVMODE from the given page settings
		/// instead of the default ones.
		/// </summary>
		public static DEVMODE GetDevMode(this PrinterSettings ps, PageSettings pageSettings)
		{
			IntPtr hmem = IntPtr.Zero;
			try
			{
				hmem = ps.GetHdevmode(pageSettings);
				IntPtr pmem = GlobalLock(hmem);

				return (DEVMODE)Marshal.PtrToStructure(pmem, typeof(DEVMODE));
			}
			catch
			{ }
			finally
			{
				if (hmem != IntPtr.Zero)
				{
					GlobalUnlock(hmem);
					Marshal.FreeHGlobal(hmem);
				}
			}

			return DEVMODE.s_Empty;
		}
	}
}
