/*
 * Tests sending raw bytes, a file and a string to a named printer, with the SPOOLER_DIR
 * environment variable pointing at a temp folder in which each printer is a subfolder. Jobs are
 * expected to appear as numbered .prn files in the order they were sent. A send to a name with no
 * matching subfolder is expected to return false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Com.HP.App.HPToolkit;
using Xunit;

namespace HPTests.HPToolkit
{
    /// <summary>Through the spooler stand-in: a printer is a folder under SPOOLER_DIR.</summary>
    public class RawPrinterHelperTests
    {
        /// <summary>
        /// SendBytesToPrinter takes a pointer and a length, so the ASCII bytes are copied into
        /// unmanaged memory first; the finally block frees it even if the send throws.
        /// </summary>
        private static bool SendBytes(string printer, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            IntPtr unmanaged = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, unmanaged, bytes.Length);
            try
            {
                return RawPrinterHelper.SendBytesToPrinter(printer, unmanaged, bytes.Length);
            }
            finally
            {
                Marshal.FreeCoTaskMem(unmanaged);
            }
        }

        [Fact]
        public void BytesFileAndStringLandInThePrintersSpoolFolder()
        {
            using (TestFolder spool = new TestFolder())
            {
                Environment.SetEnvironmentVariable("SPOOLER_DIR", spool.Path);
                Directory.CreateDirectory(Path.Combine(spool.Path, "Office Printer"));
                // The GUID in the name makes the copy path below unique to this run, so the
                // File.Exists check cannot pass because of a file left by an earlier run.
                string document = spool.Write("job-" + Guid.NewGuid().ToString("N") + ".txt", "file contents");
                // The test expects SendFileToPrinter to leave a copy of the document, under its
                // own file name, in this folder below the common application data folder; the copy
                // is deleted afterwards.
                string copy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Velvito-Calmelix", "HPTests", Path.GetFileName(document));

                Assert.True(SendBytes("Office Printer", "raw bytes"));
                Assert.True(RawPrinterHelper.SendFileToPrinter("Office Printer", document));
                Assert.True(RawPrinterHelper.SendStringToPrinter("Office Printer", "Gr\u00fc\u00dfe \u20ac5"));

                string printed = Path.Combine(spool.Path, "Office Printer");
                // 1.prn, 2.prn and 3.prn follow the order of the three sends above.
                Assert.Equal("raw bytes", File.ReadAllText(Path.Combine(printed, "1.prn")));
                Assert.Equal("file contents", File.ReadAllText(Path.Combine(printed, "2.prn")));
                // Read back with Encoding.Default, so the test expects SendStringToPrinter to
                // encode with the system default encoding, and ü, ß and € must survive that round
                // trip.
                Assert.Equal("Gr\u00fc\u00dfe \u20ac5", File.ReadAllText(Path.Combine(printed, "3.prn"), Encoding.Default));
                Assert.True(File.Exists(copy));
                File.Delete(copy);
            }
        }

        [Fact]
        public void UnknownPrinterCannotBeOpened()
        {
            using (TestFolder spool = new TestFolder())
            {
                Environment.SetEnvironmentVariable("SPOOLER_DIR", spool.Path);
                string document = spool.Write("job.txt", "file contents");

                // No folder named No Such Printer exists under the spool folder, so each of the
                // three sends is expected to return false.
                Assert.False(SendBytes("No Such Printer", "raw bytes"));
                Assert.False(RawPrinterHelper.SendFileToPrinter("No Such Printer", document));
                Assert.False(RawPrinterHelper.SendStringToPrinter("No Such Printer", "text"));
            }
        }
    }
}
