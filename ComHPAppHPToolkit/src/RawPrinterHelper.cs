namespace Com.HP.App.HPToolkit
{
    using System;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Text;
    using HPTools;

    public class RawPrinterHelper
    {
        // Structure and API declarions:
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        // Windows API functions.
        // Openning a printer port.
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        // Close printer port - either after write or if error.
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        // Start packet to send to printer port.
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        // Close packet to send to printer port.
        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        // Start page to send to printer port.
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        // Close page to send to printer port.
        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        // write a buffer to printer port.
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount)
        {
            int dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool bSuccess = false;

            // Open the printer.
            di.pDocName = "My C#.NET RAW Document";
            di.pDataType = "RAW";
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Start a document.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give more information
            // about why not.
            if (bSuccess == false)
            {
                dwError = Marshal.GetLastWin32Error();
            }
            return bSuccess;
        }

        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            bool bSuccess = false;
            try
            {
                // Get a folder path.
                // Create a directory.
                StringBuilder fileNameWithPath = new StringBuilder();
                fileNameWithPath.Append(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
                string appName = Preferences.GetValue("AppName");
                if (appName == null)
                {
                    appName = string.Empty;
                }
                string appDir = Path.DirectorySeparatorChar + "Velvito-Calmelix";

                fileNameWithPath.Append(appDir);
                if (!Directory.Exists(fileNameWithPath.ToString()))
                {
                    fileNameWithPath.Append(Path.DirectorySeparatorChar).Append(appName).Append(Path.DirectorySeparatorChar);
                    OSUtils.SetEveryoneFullAccessDirectorySecurity(fileNameWithPath.ToString());
                }
                else
                {
                    fileNameWithPath.Append(Path.DirectorySeparatorChar).Append(appName).Append(Path.DirectorySeparatorChar);
                    if (!Directory.Exists(fileNameWithPath.ToString()))
                    {
                        OSUtils.SetEveryoneFullAccessDirectorySecurity(fileNameWithPath.ToString());
                    }
                }
                string foldername = fileNameWithPath.ToString();
                string filename = Path.GetFileName(szFileName);

                // Copy the file.
                if (!File.Exists(foldername + filename))
                {
                    File.Copy(szFileName, foldername + filename, true);
                    // Let anyone remove.
                    OSUtils.SetEveryoneFullAccessFileSecurity(foldername + filename);
                }

                // Open the file.
                using (FileStream fs = new FileStream(szFileName, FileMode.Open, FileAccess.Read))
                {
                    // Create a BinaryReader on the file.
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        byte[] bytes = new byte[fs.Length];
                        IntPtr unmanagedBytes = new IntPtr(0);
                        int nLength = Convert.ToInt32(fs.Length);

                        // Read the contents of the file.
                        bytes = br.ReadBytes(nLength);

                        // Allocate some unmanaged memory for those bytes.
                        unmanagedBytes = Marshal.AllocCoTaskMem(nLength);
                        
                        // Copy the managed byte array into the unmanaged array.
                        Marshal.Copy(bytes, 0, unmanagedBytes, nLength);
                        
                        // Send the unmanaged bytes to the printer.
                        bSuccess = SendBytesToPrinter(szPrinterName, unmanagedBytes, nLength);
                        
                        // Free the unmanaged memory that you allocated earlier.
                        Marshal.FreeCoTaskMem(unmanagedBytes);
                    }
                }
                return bSuccess;
            }
            catch(Exception e)
            {
                Console.WriteLine("RawPrinterHelper.SendFileToPrinter() exception: {0}", e.Message);
            }


            return bSuccess;
        }

        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            IntPtr pBytes;
            Int32 dwCount;

            // How many bytes does the string take in the system's default (ANSI) encoding?
            dwCount = Encoding.Default.GetByteCount(szString);

            // Assume that the printer is expecting ANSI text, and then convert
            // the string to ANSI text.
            pBytes = Marshal.StringToCoTaskMemAnsi(szString);

            // Send the converted ANSI string to the printer.
            bool bSuccess = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            Marshal.FreeCoTaskMem(pBytes);

            return bSuccess;
        }
    }
}
