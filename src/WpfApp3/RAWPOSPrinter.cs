/*
 * Sends data to a Windows printer as a raw spooler job, so the bytes reach the printer without
 * driver rendering. SendFileToPrinter and SendStringToPrinter each copy their input into an
 * unmanaged CoTaskMem buffer, pass it to SendBytesToPrinter, and free it after that call returns.
 * SendBytesToPrinter opens the printer, starts a document and a page, writes once, then ends the
 * page and the document and closes the printer in reverse order. No state is shared between calls,
 * since each send opens and closes its own printer handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WpfApp3
{
    /// <summary>
    /// Sends raw bytes, files or strings straight to a printer through the spooler
    /// </summary>
    public class RAWPOSPrinter
    {
        /// <summary>
        /// Mirrors the native DOC_INFO_1 structure, so the field order must stay as it is. Each
        /// field carries its own LPStr marshaling, so the strings are passed as ANSI.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// OpenPrinterA is the ANSI entry point. SetLastError lets Marshal.GetLastWin32Error read
        /// the failure code after a false result.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Level 1 tells the spooler to read di as DOC_INFO_1.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Sends a block of unmanaged bytes to the named printer as a single raw document
        /// </summary>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount)
        {
            int dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool success = false;

            // pOutputFile stays null, so the job goes to the printer rather than to a file. The
            // RAW datatype passes the bytes through unchanged.
            di.pDocName = "My C#.NET RAW Document";
            di.pDataType = "RAW";

            // The calls are nested so that each End or Close call runs only when its matching Open
            // or Start call succeeded. A failure at any stage skips the inner steps and leaves
            // success false.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // The returned result reflects only this write. dwWritten is filled in but
                        // is not compared with dwCount.
                        success = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }

            if (!success)
            {
                Marshal.GetLastWin32Error();
            }
            return success;
        }

        /// <summary>
        /// Reads a whole file and sends it to the named printer
        /// </summary>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            using (FileStream fs = new FileStream(szFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader br = new BinaryReader(fs))
            {
                IntPtr pUnmanagedBytes = new IntPtr(0);
                // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue
                // bytes, so such files are never sent.
                int nLength = Convert.ToInt32(fs.Length);
                byte[] bytes = br.ReadBytes(nLength);

                // The buffer is allocated to the exact file length and only lives for the single
                // send below.
                pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
                Marshal.Copy(bytes, 0, pUnmanagedBytes, nLength);
                bool success = SendBytesToPrinter(szPrinterName, pUnmanagedBytes, nLength);
                Marshal.FreeCoTaskMem(pUnmanagedBytes);
                return success;
            }
        }

        /// <summary>
        /// Sends a string to the named printer as ANSI bytes
        /// </summary>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            IntPtr pBytes;
            // The string's size in ANSI bytes, without the terminator that StringToCoTaskMemAnsi
            // adds. For example, "ABC" gives 3.
            int dwCount = System.Text.Encoding.Default.GetByteCount(szString);

            // The unmanaged copy ends with a terminator byte, but only dwCount bytes are written,
            // so the terminator is never sent to the printer.
            pBytes = Marshal.StringToCoTaskMemAnsi(szString);
            bool success = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            Marshal.FreeCoTaskMem(pBytes);
            return success;
        }
    }
}
