/*
 * Checks VirtualEK70XXPrinter against the default printers. xUnit creates a new instance for each
 * test, opening the DLL in the constructor and closing it in Dispose. setenv and unsetenv change
 * the process environment so that an open with no printers can be tried. The tests cover selection
 * by id and by serial, PPaC-only queries, the strobe offset, pass-through, DLL threads and
 * LoadPattern results, including which inputs throw and which return false.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Velneto.RetailPlatform.ThermalPrinterInterfaces;
using Xunit;

// The driver stand-in holds one set of printers per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// VirtualEK70XXPrinter over the driver stand-in, with its default printers: id 1 (EK700001)
    /// with a PPaC and id 2 (EK700002) without one.
    /// </summary>
    public class VirtualEK70XXPrinterTests : IDisposable
    {
        private readonly VirtualEK70XXPrinter m_Printer = new VirtualEK70XXPrinter();

        public VirtualEK70XXPrinterTests()
        {
            UInt16 result = 0;
            Assert.True(m_Printer.OpenPrinterDll(ref result));
            // A result of 0 means the open succeeded.
            Assert.Equal(0, result);
        }

        public void Dispose()
        {
            m_Printer.CloseDll();
        }

        /// <summary>
        /// libc is called directly so the change is made in the process's C environment.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        [Fact]
        public void OpenAndCloseFollowTheAttachedPrinters()
        {
            Assert.True(m_Printer.IsPrinterReady());
            Assert.True(m_Printer.CloseDll());
            // After CloseDll, no printer reports ready.
            Assert.False(m_Printer.IsPrinterReady());

            setenv("EK7000_PRINTERS", "", 1);
            try
            {
                UInt16 result = 0;
                // With EK7000_PRINTERS set to empty, the open fails with result 2000. unsetenv in
                // finally restores the default printers for later tests.
                Assert.False(m_Printer.OpenPrinterDll(ref result));
                Assert.Equal(2000, result);
            }
            finally
            {
                unsetenv("EK7000_PRINTERS");
            }
        }

        [Fact]
        public void ListsAndSelectsPrintersById()
        {
            byte[] list = m_Printer.GetPrinterList();
            // The list is longer than the ids and zero-padded, so only the first three entries are
            // compared.
            Assert.Equal(new byte[] { 1, 2, 0 }, list[..3]);

            Assert.True(m_Printer.SetPrinter(2));
            Assert.False(m_Printer.IsPpacPresent());
            // An id that is not attached is refused.
            Assert.False(m_Printer.SetPrinter(9));
        }

        [Fact]
        public void ListsAndSelectsPrintersBySerial()
        {
            byte[,] serials = m_Printer.GetPrinterSN();
            byte[] bytes = new byte[24];
            // The first three 8-byte rows are copied: two serials and the zero row that ends the
            // table.
            Buffer.BlockCopy(serials, 0, bytes, 0, 24);
            Assert.Equal("EK700001EK700002", Encoding.ASCII.GetString(bytes, 0, 16));
            Assert.All(bytes[16..], b => Assert.Equal(0, b));

            Assert.Equal(0u, m_Printer.SetPrinterSN("EK700002"));
            Assert.False(m_Printer.IsPpacPresent());
            // An unknown serial returns 2000 rather than throwing.
            Assert.Equal(2000u, m_Printer.SetPrinterSN("NOSUCHSN"));
            // A serial shorter than 8 characters throws instead of returning a code.
            Assert.Throws<IndexOutOfRangeException>(() => m_Printer.SetPrinterSN("SHORT"));
        }

        [Fact]
        public void ReadsPpacInfoOnlyFromAPrinterWithAPpac()
        {
            Assert.True(m_Printer.SetPrinter(1));
            Assert.True(m_Printer.IsPpacPresent());
            Assert.Equal(0u, m_Printer.GetbackprinterStatus());
            Assert.Equal(100, m_Printer.GetBackPrintStrobeTime());

            Assert.True(m_Printer.SetPrinter(2));
            Assert.False(m_Printer.IsPpacPresent());
            // A printer without a PPaC reads a strobe time of 0.
            Assert.Equal(0, m_Printer.GetBackPrintStrobeTime());
        }

        [Fact]
        public void SetsStrobeOffsetAndReadsItBack()
        {
            Assert.True(m_Printer.SetPrinter(1));
            // A negative offset is accepted with result 0.
            Assert.Equal(0, m_Printer.SetBackPrintStrobeOffset(-300));
            Assert.Equal(-300, m_Printer.GetBackPrintStrobeOffset());
        }

        [Fact]
        public void PassThroughEchoesOnlyOnAPpac()
        {
            byte[] send = { 7, 8, 9 };
            byte[] receive = new byte[3];
            // result starts at 1, so the later check for 0 shows that the call wrote it.
            UInt16 result = 1;
            // No printer is selected first; the selection left by opening is one with a PPaC,
            // which echoes the sent bytes.
            Assert.True(m_Printer.SendPPAPassThrough(0x10, 3, 3, ref send[0], ref receive[0], ref result));
            Assert.Equal(0, result);
            Assert.Equal(send, receive);

            Assert.True(m_Printer.SetPrinter(2));
            Assert.False(m_Printer.SendPPAPassThrough(0x10, 3, 3, ref send[0], ref receive[0], ref result));
            // Without a PPaC, the call returns false with result 8500.
            Assert.Equal(8500, result);
        }

        [Fact]
        public void SpawnsAndReleasesDllThreads()
        {
            Assert.True(m_Printer.SetMaxThreads(4));
            // A count of 1000 threads is refused while 4 is accepted.
            Assert.False(m_Printer.SetMaxThreads(1000));
            Assert.Equal(0u, m_Printer.ReleaseThreads());
        }

        [Fact]
        public void LoadPatternLoadsAKnownTypeAndFailsAnUnknownOne()
        {
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(file, new byte[64]);
            try
            {
                Assert.True(m_Printer.LoadPattern(file, 64, "6x8", 1));
                // An unknown image type makes LoadPattern return false rather than throw.
                Assert.False(m_Printer.LoadPattern(file, 64, "4x6", 1));
                // An empty buffer makes the driver call throw.
                Assert.False(m_Printer.LoadPattern(file, 0, "6x8", 1));
                // A missing file throws, unlike the cases above, which is why
                // LaminatePatternControl catches exceptions around LoadPattern.
                Assert.Throws<System.IO.FileNotFoundException>(() => m_Printer.LoadPattern(file + ".missing", 64, "6x8", 1));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                System.IO.File.Delete(file);
            }
        }
    }
}
