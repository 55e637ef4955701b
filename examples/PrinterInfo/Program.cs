/*
 * Opens the printer DLL and prints what it reports about each attached printer. The strobe offset
 * comes from the first argument, or is 0 when there is none. If the DLL cannot be opened, the
 * program exits with 1. Otherwise it asks for two DLL threads and prints the non-zero printer ids.
 * It then walks the serial table, selecting each printer by serial, printing its PPaC, status and
 * strobe values, setting the offset and sending a four-byte pass-through. It ends by releasing the
 * threads and closing the DLL, and returns 0.
 */
#region Using Statements

using System;
using System.Text;
using Velneto.RetailPlatform.ThermalPrinterInterfaces;

#endregion Using Statements

namespace PrinterInfo
{
    /// <summary>
    /// Prints what the printer DLL knows of each attached printer, and sets the strobe offset
    /// given on the command line: PrinterInfo &lt;strobe offset&gt;
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // int.Parse throws on an argument that is not a whole number, so a bad offset ends the
            // program before the DLL is opened.
            int offset = args.Length > 0 ? int.Parse(args[0]) : 0;
            VirtualEK70XXPrinter printer = new VirtualEK70XXPrinter();

            UInt16 result = 0;
            if (!printer.OpenPrinterDll(ref result))
            {
                Console.WriteLine("Could not open the printer DLL, result " + result);
                return 1;
            }

            const int threads = 2;
            // Prints the requested count only when SetMaxThreads accepts it, and 0 otherwise.
            Console.WriteLine("DLL threads: " + (printer.SetMaxThreads(threads) ? threads : 0));

            Console.Write("Printer ids:");
            foreach (byte id in printer.GetPrinterList())
            {
                // The id list is padded with zeros after the last printer, so zero entries are not
                // printed.
                if (id != 0)
                {
                    Console.Write(" " + id);
                }
            }
            Console.WriteLine();

            byte[,] serials = printer.GetPrinterSN();
            // Rows follow the last serial and are all zero, so the loop stops at the first row
            // whose first byte is 0.
            for (int row = 0; row < serials.GetLength(0) && serials[row, 0] != 0; row++)
            {
                byte[] bytes = new byte[8];
                // BlockCopy offsets count bytes, and each row is taken as 8 bytes, so row 1 starts
                // at byte 8.
                Buffer.BlockCopy(serials, row * 8, bytes, 0, 8);
                string serial = Encoding.ASCII.GetString(bytes);

                // SetPrinterSN returns 0 when the printer is selected; the values printed after
                // this belong to that printer.
                Console.WriteLine("Printer " + serial + ": select result " + printer.SetPrinterSN(serial));
                Console.WriteLine("  PPaC present: " + printer.IsPpacPresent());
                Console.WriteLine("  back printer status: " + printer.GetbackprinterStatus());
                Console.WriteLine("  strobe offset: " + printer.GetBackPrintStrobeOffset() + ", time: " + printer.GetBackPrintStrobeTime());
                // Reading the offset back after setting it shows whether the new value took
                // effect.
                Console.WriteLine("  set strobe offset " + offset + ": result " + printer.SetBackPrintStrobeOffset(offset) + ", read back " + printer.GetBackPrintStrobeOffset());

                byte[] send = { 0x01, 0x02, 0x03, 0x04 };
                byte[] receive = new byte[send.Length];
                UInt16 passResult = 0;
                // Passing the first element of each array by ref hands the call the start of each
                // buffer. The answer is printed only when the call returns true and passResult is
                // 0.
                if (printer.SendPPAPassThrough(0x10, (UInt16)send.Length, (UInt16)receive.Length, ref send[0], ref receive[0], ref passResult) && passResult == 0)
                {
                    Console.WriteLine("  pass-through answer: " + BitConverter.ToString(receive));
                }
                else
                {
                    Console.WriteLine("  pass-through error: " + passResult);
                }
            }

            // Threads are released before the DLL is closed.
            Console.WriteLine("Release threads result: " + printer.ReleaseThreads());
            printer.CloseDll();
            return 0;
        }
    }
}
