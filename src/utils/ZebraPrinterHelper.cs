/*
 * Sends raw printer commands such as ZPL to a named Windows printer through winspool, and appends
 * dated log lines beside the assembly. PrintWithDRV opens the printer, starts a RAW document and
 * page, writes the bytes, ends page and document and closes the handle. It returns true only if
 * the whole buffer was written and every start and end call succeeded, and it can log failures
 * through WriteLog.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalvorio.utils
{
    /// <summary>
    /// 通过打印机驱动（winspool.drv）发送原始打印指令，如ZPL
    /// </summary>
    public class ZebraPrinterHelper
    {
        [DllImport("winspool.drv", EntryPoint = "GetDefaultPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int pcchBuffer);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DocInfo di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        private static readonly object logLock = new object();

        /// <summary>
        /// 默认打印机名称，没有默认打印机时为空
        /// </summary>
        public static string GetDefaultPrinter()
        {
            StringBuilder name = new StringBuilder(256);
            // Size goes in as the buffer's capacity in characters; the call fails, giving an empty
            // string, when there is no default printer or the name does not fit.
            int size = name.Capacity;
            return GetDefaultPrinter(name, ref size) ? name.ToString() : string.Empty;
        }

        /// <summary>
        /// 通过驱动把指令原样发送到打印机，全部步骤成功才返回true
        /// </summary>
        public static bool PrintWithDRV(string zpl, string printerName, bool isWriteLog)
        {
            // Bytes of Encoding.Default; written is checked against this byte count, not the
            // character count.
            byte[] bytes = Encoding.Default.GetBytes(zpl);
            IntPtr hPrinter;
            int written = 0;
            bool result = false;

            if (OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                // Level 1 with data type RAW makes the spooler hand the bytes to the printer
                // unchanged instead of rendering them.
                if (StartDocPrinter(hPrinter, 1, new DocInfo { DocName = "ZPL", DataType = "RAW" }))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        result = WritePrinter(hPrinter, bytes, bytes.Length, out written) && written == bytes.Length;
                        // The end calls run even after a failed write so the page and document get
                        // closed; result stays on the right of && so a later success cannot hide
                        // an earlier failure.
                        result = EndPagePrinter(hPrinter) && result;
                    }
                    result = EndDocPrinter(hPrinter) && result;
                }
                ClosePrinter(hPrinter);
            }

            if (!result && isWriteLog)
            {
                WriteLog(string.Format("PrintWithDRV failed, printer={0}, error={1}", printerName, Marshal.GetLastWin32Error()), LogType.Print);
            }
            return result;
        }

        /// <summary>
        /// 在本程序集目录下的Log文件夹中，按日志类型和日期追加一行带时间的日志
        /// </summary>
        public static void WriteLog(string msg, LogType logType)
        {
            // The Log folder sits beside the assembly file, not the working directory, with one
            // file per type and day, such as Print_yyyyMMdd.log.
            string dir = Path.Combine(Path.GetDirectoryName(typeof(ZebraPrinterHelper).Assembly.Location), "Log");
            string file = Path.Combine(dir, string.Format("{0}_{1:yyyyMMdd}.log", logType, DateTime.Now));
            lock (logLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, msg, Environment.NewLine));
            }
        }
    }
}
