/*
 * Carries the Windows DEVMODEW printer settings block across P/Invoke calls, field for field in
 * native order, with the device and form names marshalled as fixed 32-character Unicode buffers
 * inside the structure.
 */
using System;
using System.Runtime.InteropServices;

namespace MELVEBEX
{
	/// <summary>
	/// The Windows DEVMODEW structure, laid out as wingdi.h lays it out (printer branch of its
	/// unions).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DEVMODE
	{
		public static readonly DEVMODE s_Empty = new DEVMODE();

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string dmDeviceName;
		public ushort dmSpecVersion;
		public ushort dmDriverVersion;
		/// <summary>
		/// Windows expects dmSize to hold this structure's own byte size and dmDriverExtra the
		/// count of private driver bytes that follow it in memory.
		/// </summary>
		public ushort dmSize;
		public ushort dmDriverExtra;
		/// <summary>
		/// Bits here tell which of the following members hold meaningful values; the others are
		/// ignored by the receiving API.
		/// </summary>
		public uint dmFields;
		public short dmOrientation;
		public short dmPaperSize;
		public short dmPaperLength;
		public short dmPaperWidth;
		public short dmScale;
		public short dmCopies;
		public short dmDefaultSource;
		public short dmPrintQuality;
		public short dmColor;
		public short dmDuplex;
		public short dmYResolution;
		public short dmTTOption;
		public short dmCollate;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string dmFormName;
		public ushort dmLogPixels;
		public uint dmBitsPerPel;
		public uint dmPelsWidth;
		public uint dmPelsHeight;
		public uint dmDisplayFlags;
		public uint dmDisplayFrequency;
		public uint dmICMMethod;
		public uint dmICMIntent;
		public uint dmMediaType;
		public uint dmDitherType;
		public uint dmReserved1;
		public uint dmReserved2;
		public uint dmPanningWidth;
		public uint dmPanningHeight;
	}
}
