/*
 * Wraps the Windows print spooler: it opens printer handles, reads and writes DWORD printer data,
 * fetches driver details, and opens the printer dialogs. The DllImports use the ANSI entry points,
 * so the strings are marshalled as LPStr. OpenPrinter tries full access first and then default
 * access, and the caller owns the handle it returns and must close it with ClosePrinter.
 * GetDriverInfo6 uses the spooler's two-call pattern: it asks for the required buffer size, then
 * allocates, fills and frees the buffer. The dialogs are opened by launching rundll32 with
 * printui.dll instead of calling DocumentProperties directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Interop;
using System.ServiceProcess;

namespace MELVEBEX
{
    /// <summary>
    /// Every member is static, so the class holds no state between calls.
    /// </summary>
    public class MyPrinterSetting
    {
        #region DllImport

        /// <summary>
        /// 打印机文档属性
        /// </summary>
        /// <param name="hWnd">所属窗口的句柄（nullable）</param>
        /// <param name="hPrinter">打印机句柄</param>
        /// <param name="pDeviceName">打印机名称</param>
        /// <param name="pDevModeOutput">Dev模式的指针</param>
        /// <param name="pDevModeInput">（对话前未使用）</param>
        /// <param name="fMode"></param>
        /// <returns></returns>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "DocumentProperties")]
        public static extern int DocumentProperties(IntPtr hWnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, UInt32 fMode);

        /// <summary>
        /// The spooler returns nonzero on success. The window handle becomes the owner of the
        /// properties dialog.
        /// </summary>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "PrinterProperties")]
        public static extern int PrinterProperties(IntPtr hwnd, IntPtr hPrinter);

        /// <summary>
        /// 用默认权限打开打印机
        /// </summary>
        /// <param name="pPrinterName"></param>
        /// <param name="hPrinter"></param>
        /// <param name="pDefault"></param>
        /// <returns></returns>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "OpenPrinter")]
        private static extern int OpenPrinter(string pPrinterName, ref IntPtr hPrinter, IntPtr pDefault);
        /// <summary>
        /// 指定权限打开打印机
        /// </summary>
        /// <param name="pPrinterName"></param>
        /// <param name="hPrinter"></param>
        /// <param name="pDefault"></param>
        /// <returns></returns>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "OpenPrinter")]
        private static extern int OpenPrinter(string pPrinterName, ref IntPtr hPrinter, ref PRINTER_DEFAULTS pDefault);

        /// <summary>
        /// 关闭打印机句柄
        /// </summary>
        /// <param name="phPrinter"></param>
        /// <returns></returns>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "ClosePrinter")]
        public static extern int ClosePrinter(IntPtr phPrinter);

        /// <summary>
        /// 获取打印机信息
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <param name="Level"></param>
        /// <param name="pPrinter"></param>
        /// <param name="cbBuf"></param>
        /// <param name="pcbNeeded"></param>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetPrinter")]
        public static extern int GetPrinter(IntPtr hPrinter, uint Level, IntPtr pPrinter, uint cbBuf, ref uint pcbNeeded);

        /// <summary>
        /// 设置打印机信息
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <param name="Level"></param>
        /// <param name="pPrinter"></param>
        /// <param name="Command"></param>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "SetPrinter")]
        public static extern int SetPrinter(IntPtr hPrinter, uint Level, IntPtr pPrinter, uint Command);

        /// <summary>
        /// 获取打印机信息
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <param name="pValueName"></param>
        /// <param name="pType"></param>
        /// <param name="pData"></param>
        /// <param name="nSize"></param>
        /// <param name="pcbNeeded"></param>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetPrinterData")]
        protected static extern uint GetPrinterDataUInt(IntPtr hPrinter, string pValueName, ref uint pType, ref uint pData, uint nSize, ref uint pcbNeeded);

        /// <summary>
        /// 设置打印机信息
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <param name="pValueName"></param>
        /// <param name="Type"></param>
        /// <param name="pData"></param>
        /// <param name="cbData"></param>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "SetPrinterData")]
        protected static extern uint SetPrinterDataUInt(IntPtr hPrinter, string pValueName, uint Type, ref uint pData, uint cbData);

        /// <summary>
        /// 获取打印机驱动
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <param name="pEnvironment"></param>
        /// <param name="Level"></param>
        /// <param name="pDriverInfo"></param>
        /// <param name="cbBuf"></param>
        /// <param name="pcbNeeded"></param>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetPrinterDriver")]
        protected static extern uint GetPrinterDriver(IntPtr hPrinter, string pEnvironment, uint Level, IntPtr pDriverInfo, Int32 cbBuf, ref Int32 pcbNeeded);

        /// <summary>
        /// Each successful GlobalLock must be matched by a GlobalUnlock on the same handle, or the
        /// memory stays locked.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern IntPtr GlobalUnlock(IntPtr handle);
        #endregion
        //////////////////////////////////////////////////////////////////////////
        #region wrapper -- 获得设置打印机名称
        public static bool GetPrinterData(IntPtr hPrinter, string pValueName, ref UInt32 pData)
        {
            UInt32 type = 0;
            uint cbNeeded = 0;
            // Only a four-byte buffer is offered, so a stored value larger than a DWORD makes the
            // spooler fail and this returns false. The reported type and required size are
            // discarded.
            return (ERROR_SUCCESS == GetPrinterDataUInt(hPrinter, pValueName, ref type, ref pData, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(UInt32)), ref cbNeeded));
        }
        public static bool GetPrinterData(IntPtr hPrinter, string pValueName, ref int pData)
        {
            uint pDataUInt = 0;
            // On failure the caller's pData is left unchanged.
            if (!GetPrinterData(hPrinter, pValueName, ref pDataUInt))
            {
                return false;
            }
            // The cast reinterprets the bits under the default unchecked context, so 0xFFFFFFFF
            // becomes -1.
            pData = (int)pDataUInt;
            return true;
        }
        public static bool SetPrinterData(IntPtr hPrinter, string pValueName, UInt32 pData)
        {
            // The value is always written as REG_DWORD with a size of four bytes. A true result
            // means only that the spooler returned ERROR_SUCCESS.
            return (ERROR_SUCCESS == SetPrinterDataUInt(hPrinter, pValueName, REG_DWORD, ref pData, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(UInt32))));
        }
        /// <summary>
        /// 获取＋分配打印机句柄
        /// Dispose之前务必ClosePrinter
        /// </summary>
        /// <param name="printerName">本机打印机名称</param>
        /// <returns></returns>
        public static IntPtr OpenPrinter(string printerName)
        {
            // The handle stays zero unless one of the two attempts succeeds.
            IntPtr hPrinter = IntPtr.Zero;

            try
            {
                // 优先使用强大的权限
                PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS();
                // Full access combines 0x000F0000, 0x4 and 0x8 into 0x000F000C. The administer
                // right is part of it, and when that request fails, the second attempt below asks
                // for default access instead.
                printerDefaults.DesiredAccess = PRINTER_ALL_ACCESS;
                int opened = OpenPrinter(printerName, ref hPrinter, ref printerDefaults);
                // Success requires both a nonzero result and a nonzero handle. Exceptions from the
                // call are swallowed, so the fallback always gets its turn.
                if (0 != opened && IntPtr.Zero != hPrinter)
                {
                    return hPrinter;
                }
            }
            catch 
            {
                // ignore
            }

            try
            {
                //弱一点的权限
                int opened = OpenPrinter(printerName, ref hPrinter, IntPtr.Zero);
                // Passing IntPtr.Zero as the defaults gives the spooler's default access. If both
                // attempts fail, IntPtr.Zero is returned.
                if (0 != opened && IntPtr.Zero != hPrinter)
                {
                    return hPrinter;
                }
            }
            catch 
            {
                // ignore
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 获取打印机Level6级驱动
        /// </summary>
        /// <param name="hPrinter"></param>
        /// <returns></returns>
        public static DRIVER_INFO_6 GetDriverInfo6(IntPtr hPrinter)
        {
            // With no handle, the empty struct is returned, in which every string is null and
            // every number is zero.
            if (IntPtr.Zero == hPrinter)
            {
                return DRIVER_INFO_6.s_Empty;
            }
            IntPtr pDriverInfo6 = IntPtr.Zero;
            Int32 nNeeded = 0;
            try
            {
                // This first call passes no buffer and a size of zero only to learn the required
                // size in nNeeded, so its return value is ignored.
                GetPrinterDriver(hPrinter, null, 6, pDriverInfo6, 0, ref nNeeded);
                if (nNeeded > 0)
                {
                    // Ten bytes more than the reported size are allocated.
                    pDriverInfo6 = Marshal.AllocHGlobal(nNeeded + 10 /*可能猜的量要少1点*/);
                    // A nonzero result means the buffer was filled. PtrToStructure copies every
                    // LPStr field into managed strings, so the returned struct is still usable
                    // after the buffer is freed.
                    if (0 != GetPrinterDriver(hPrinter, null, 6, pDriverInfo6, nNeeded, ref nNeeded))
                    {
                        return (DRIVER_INFO_6)Marshal.PtrToStructure(pDriverInfo6, typeof(DRIVER_INFO_6));
                    }
                }
            }
            catch 
            {
                // ignore
            }
            finally
            {
                // The finally block also runs after the return inside try, so the buffer is freed
                // on every path.
                if (IntPtr.Zero != pDriverInfo6)
                {
                    Marshal.FreeHGlobal(pDriverInfo6);
                }
            }
            return DRIVER_INFO_6.s_Empty;
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////
        #region 常量
        public const uint ERROR_SUCCESS = 0x0;
        /// <summary>
        /// DM_PROMPT is the DocumentProperties mode that shows a dialog, and IDOK and IDCANCEL are
        /// the results it returns when that dialog closes.
        /// </summary>
        public const uint DM_PROMPT = 4;
        public const uint IDOK = 1;
        public const uint IDCANCEL = 2;
        public const UInt32 REG_SZ = 1;
        /// <summary>
        /// These are registry value types, and SetPrinterData always writes REG_DWORD.
        /// </summary>
        public const UInt32 REG_DWORD = 4;

        const uint PRINTER_ACCESS_ADMINISTER = 0x00000004;
        const uint PRINTER_ACCESS_USE = 0x00000008;
        const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        const uint PRINTER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE);
        #endregion

        //////////////////////////////////////////////////////////////////////////
        #region structure

        /// <summary>
        /// GetPrinterDriver使用的结构体
        /// </summary>
        public struct DRIVER_INFO_6
        {
            /// <summary>
            /// PtrToStructure maps fields by position in sequential layout, so the order and types
            /// must match the native level-6 driver record exactly.
            /// </summary>
            public UInt32 cVersion;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pEnvironment;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverPath;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pConfigFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pHelpFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDependentFiles;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pMonitorName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDefaultDataType;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszzPreviousNames;
            /// <summary>
            /// These two fields are private but are still marshalled, and they keep the fields
            /// after them at the right offsets.
            /// </summary>
            System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate;
            ulong dwlDriverVersion_1;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pszMfgName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszOEMUrl;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pszHardwareID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszProvider;

            /// <summary>
            /// Static fields are not part of the marshalled layout. This default value is what is
            /// returned whenever no driver details could be read.
            /// </summary>
            public static DRIVER_INFO_6 s_Empty;
        }
        /// <summary>
        /// OpenPrinter使用的结构体
        /// </summary>
        struct PRINTER_DEFAULTS
        {
            /// <summary>
            /// Only DesiredAccess is set. The data type and device mode stay zero, so the spooler
            /// uses its own defaults for them.
            /// </summary>
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public UInt32 DesiredAccess;
        };

        /// <summary>
        /// The fields follow the level-2 printer record in order. The device mode and the security
        /// descriptor are kept as raw pointers instead of being marshalled as structures.
        /// </summary>
        public struct PRINTER_INFO_2
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pServerName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pShareName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pPortName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pComment;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pLocation;
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pSepFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public Int32 Attributes;
            public Int32 Priority;
            public Int32 DefaultPriority;
            public Int32 StartTime;
            public Int32 UntilTime;
            public Int32 Status;
            public Int32 cJobs;
            public Int32 AveragePPM;

            /// <summary>
            /// As with the driver record, this static default is not part of the marshalled layout.
            /// </summary>
            public static PRINTER_INFO_2 s_Empty;        
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        #region 通过命令行来实现

        /// <summary>
        /// 调用rundll32运行printui.dll,PrintUIEntry，弹出打印机设置界面
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        private static bool RunPrintUI(string printerName, string argument)
        {
            // The helper's lifetime spans the whole launch, including the wait, and it is disposed
            // on every return.
            using (Beldator.Helpers.OverrideBusyCursor wc = new Beldator.Helpers.OverrideBusyCursor())
            {
                try
                {
                    using (Process p = new Process())
                    {
                        // 去掉名称中的引号，防止篡改命令行参数
                        printerName = printerName.Replace("\"", string.Empty);
                        // Removing quotes keeps the name inside a single quoted argument. A name
                        // such as My "A" Printer becomes printui.dll,PrintUIEntry /n "My A
                        // Printer" followed by the switch.
                        argument = "printui.dll,PrintUIEntry /n \"" + printerName + "\" " + argument;

                        p.StartInfo = new ProcessStartInfo("rundll32.exe", argument);
                        // Start returns false when no new process was started. On success, the
                        // method returns WaitForInputIdle: true once rundll32 goes idle within 10
                        // seconds and false on timeout. It never waits for the dialog to close,
                        // and disposing the Process object does not end the process.
                        if (!p.Start())
                        {// Process对象运行失败
                            return false;
                        }
                        // 等待程序进入空闲状态，等待最大10s
                        return p.WaitForInputIdle(10000);
                    }
                }
                catch 
                {
                    // Any exception, such as a failed launch or a WaitForInputIdle call on a
                    // process without a message loop, is reported as false.
                    return false;
                }
            }
        }

        public static bool DocumentProperties(DependencyObject owner, string printerName)
        {
            // A null or empty name is rejected before any process is launched. The owner argument
            // is not read.
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            // The /e switch of PrintUIEntry opens the printing preferences for the named printer.
            return RunPrintUI(printerName, "/e");
        }

        public static bool PrinterProperties(DependencyObject owner, string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            // The /p switch opens the printer properties for the named printer.
            return RunPrintUI(printerName, "/p");
        }
        #endregion
    }
}
