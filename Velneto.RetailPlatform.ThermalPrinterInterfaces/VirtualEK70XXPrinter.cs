#region Using Statements

using System;
using System.Text;
using System.Threading;
using System.IO;

#endregion Using Statements
namespace Velneto.RetailPlatform.ThermalPrinterInterfaces
{
    /// <summary>
    /// This class converts the C# styles working with the C style DLL functions
    /// This class is written to make it easier to use the printer DLL the way the printer vendor wants us to.
    /// The functions are written in more C# like function calls.
    /// </summary>
    public class VirtualEK70XXPrinter
    {
        #region Constants

        /// <summary>
        /// The back printer status info
        /// </summary>
        private const UInt16 kPINFTAG_BACKPRINTER_STATUS = 10;
        /// <summary>
        /// The back printer strobe offset info
        /// </summary>
        private const UInt16 kPINFTAG_STROBE_OFFSET = 11;
        /// <summary>
        /// The back printer strobe time info
        /// </summary>
        private const UInt16 kPINFTAG_STROBE_TIME = 12;

        #endregion Constants
        
        #region Code

        #region DLL_Standard_Functions
        /// <summary>
        /// Calls the real printer DLL function to open a printer for usage
        /// It assumes the chcusb_open returns true because if it does not
        /// there is no result to check and report right now.
        /// </summary>
        /// <param name="result"></param>
        /// <returns>Success or Failure</returns>
        public bool OpenPrinterDll(ref UInt16 result)
        {
            // Starts false so that if chcusb_open throws, the caller gets false and never sees a
            // stale success value.
            bool rc = false;

            try
            {
                // Now open the printer.
                rc = EK_70XX_dll.chcusb_open(ref result);
            }
            catch (Exception e)
            {
                DebugPrint("OpenPrinter exception: " + e.ToString());
                rc = false;
                return rc;
            }

            // Success needs both a true return and a zero result code; a true return with a
            // nonzero result is still treated as a failure.
            if (rc)
            {
                if (result == 0)
                {
                    return true;
                }

                DebugPrint("Init failed with result " + result);
                return false;
            }

            // This path is reached when chcusb_open itself returns false, whatever was written
            // into result.
            DebugPrint("Init failed return value of true.");
            return false;
        }
        #endregion DLL_Standard_Functions

        #region DLL_Thread_Function_Calls
        /// <summary>
        /// Used to adjust the thread count the printer DLL is to use.
        /// </summary>
        /// <param name="threadCount"></param>
        public bool SetMaxThreads(int threadCount)
        {
            // The int is cast to UInt16 without a range check, so 65536 becomes 0 and negative
            // values wrap around.
            return (EK_70XX_dll.chcusb_MakeThread((UInt16)threadCount));
        }

        /// <summary>
        /// Used to adjust the thread count the printer DLL is to use.
        /// </summary>
        /// <param name="threads"></param>
        public void SpawnThreads(int threads)
        {
            UInt16 currentThreadCount = 0;
            UInt16 maxThreadCount = 0;

            // Reading the count before and after MakeThread only feeds the debug log; the return
            // values of these calls are not checked.
            EK_70XX_dll.chcusb_AttachThreadCount(ref currentThreadCount, ref maxThreadCount);
            DebugPrint("before chcusb_AttachThreadCount = " + currentThreadCount + ", max is " + maxThreadCount);

            // The bool from chcusb_MakeThread is discarded here, so a failed spawn shows up only
            // as an unchanged count in the "after" log line.
            EK_70XX_dll.chcusb_MakeThread((UInt16)threads);

            EK_70XX_dll.chcusb_AttachThreadCount(ref currentThreadCount, ref maxThreadCount);
            DebugPrint("after chcusb_AttachThreadCount = " + currentThreadCount + ", max is " + maxThreadCount);
        }

        /// <summary>
        /// Used to release all threads the printer DLL is to use.
        /// </summary>
        public UInt32 ReleaseThreads()
        {
            UInt16 result = 0;
            // Only the result code reaches the caller; the bool that chcusb_ReleaseThread returns
            // is dropped. The code is widened from UInt16 to UInt32.
            EK_70XX_dll.chcusb_ReleaseThread(ref result);
            return result;
        }


        #endregion DLL_Thread_Function_Calls

        #region DLL_Continued_Function_Definitions
        /// <summary>
        /// This function calls the chcusb_close function of the C DLL, wrapping it in a try catch block
        /// This function can be used to close the printer DLL and do some cleanup from the open function.
        /// It assumes the close can not fail in a way that can be reported back.
        /// </summary>
        public bool CloseDll()
        {
            try
            {
                // chcusb_close returns void, so the only failure this method can report is an
                // exception thrown across the interop boundary.
                EK_70XX_dll.chcusb_close();
                return true;
            }
            catch (Exception e)
            {
                DebugPrint("ClosePrinter exception: " + e.ToString());
                return false;
            }
        }

        #endregion DLL_Continued_Function_Definitions

        #region Printer_Servicing_DLL_Functions_And_Info_Interface

        /// <summary>
        /// This function is used to get a list of printers actually connected to the system.
        /// </summary>
        public byte[] GetPrinterList()
        {
            // Allow up to 127 printers USB address to be a return value... 
            // NOTE we have no idea if the printer DLL will actually set them all, but
            // everything above the number of printers attached will be zero if it does not.
            // It is an all or nothing DLL call to return data.
            byte[] line = new byte[128];

            // A new byte array is already all zeros in .NET, so the explicit clearing below only
            // restates that starting state.
            DebugPrint("next zero plist.");

            // Zero the buffer so we know what we actually have in it for the access call below....
            for (int i = 0; i < 128; i++)
            {
                line[i] = 0x00;
            }

            try
            {
                DebugPrint("next GetPrinterList.");
                // The first element is passed by ref so the driver gets a pointer to the whole
                // 128-byte buffer. The driver's UInt16 return is ignored, so callers must read the
                // contents to know what was found.
                EK_70XX_dll.chcusb_listupPrinter(ref line[0]);
            }
            catch (Exception e)
            {
                // The exception is swallowed, so the caller still receives the buffer, all zeros
                // or partly filled.
                DebugPrint("GetPrinterList exception: " + e.ToString());
            }

            return (line);
        }

        /// <summary>
        /// This function is used to get a list of printer serial numbers actually connected to the system.
        /// </summary>
        public byte[,] GetPrinterSN()
        {
            // This is 128 rows of 8 bytes, 1024 bytes in all, laid out contiguously in row-major
            // order. That layout is what lets the driver fill it through a pointer to element
            // [0,0].
            byte[,] printerSNList = new byte[128, 8];

            try
            {
                DebugPrint("next GetPrinterList.");
                // The driver's return value is ignored and an exception is only logged, so an
                // all-zero row is the only sign that a slot is empty.
                EK_70XX_dll.chcusb_listupPrinterSN(ref printerSNList[0,0]);
            }
            catch (Exception e)
            {
                DebugPrint("GetPrinterList exception: " + e.ToString());
            }

            return (printerSNList);
        }

        /// <summary>
        /// This function is used to select the printer with the given serial number.
        /// </summary>
        public unsafe UInt32 SetPrinterSN(string printerSN)
        {
            UInt16 result = 0;
            // The driver takes exactly 8 serial bytes. A string shorter than 8 characters throws
            // IndexOutOfRangeException, and characters after the eighth are never sent.
            byte[] bytes = new byte[8];

            // pack the string into a byte array
            for( int i = 0; i < 8; i++)
            {
                // Each UTF-16 character is truncated to its low byte, so only single-byte
                // characters survive unchanged.
                bytes[i] = (byte)printerSN[i];
            }

            try
            {
                DebugPrint("SetPrinterSN to: " + printerSN);
                // The pointer that chcusb_selectPrinterSN returns is discarded; only rResult
                // carries the outcome.
                EK_70XX_dll.chcusb_selectPrinterSN(ref bytes[0], ref result);
            }
            catch (Exception e)
            {
                DebugPrint("SetPrinterSN threw exception: " + e.ToString());
                result = 2504; // Undefined error.
            }

            return (result);
        }

        /// <summary>
        /// This function is used to determine if the currently selected printer has a PPaC.
        /// </summary>
        /// <returns></returns>
        public bool IsPpacPresent()
        {
            // The size is passed in so the driver knows the buffer holds 6 bytes; a smaller buffer
            // than the tag needs can cause an access violation.
            UInt32 len = 6;
            byte[] bufferBytes = new byte[6];

            try
            {
                // Tag 101 is given as a literal, unlike the named tag constants above.
                EK_70XX_dll.chcusb_getPrinterInfo(101, ref bufferBytes[0], ref len);
                for (int i = 0; i < 6; i++)
                {
                    DebugPrint(i + " info byte = " + bufferBytes[i]);
                }
            }
            catch (Exception e)
            {
                DebugPrint("chcusb_getPrinterInfo threw exception: " + e.ToString());
            }

            // Only byte 0 decides the answer. If the call failed, the buffer is still zeros, so
            // the method reports false.
            if (bufferBytes[0] == 0x01) //<== Get one byte - can not be a PPaC when off == 0 if this byte is one
            {
                // This printer DLL thinks thsi printer has a PPAC...
                return true;
            }
            else
            {
                // This printer DLL thinks thsi printer has no PPAC...
                return false;
            }
        }

        /// <summary>
        /// This function is used to get the PPaC print status when the PPaC is running in back printing mode. This mode would be
        /// back printing only.
        /// </summary>
        /// <returns></returns>
        public UInt32 GetbackprinterStatus()
        {
            UInt32 len = 1;
            byte[] bufferBytes = new byte[1];

            try
            {
                EK_70XX_dll.chcusb_getPrinterInfo(kPINFTAG_BACKPRINTER_STATUS, ref bufferBytes[0], ref len);
                DebugPrint(" info byte = " + bufferBytes[0]);
            }
            catch (Exception e)
            {
                DebugPrint("chcusb_getPrinterInfo threw exception: " + e.ToString());
            }

            // The byte is widened to UInt32. A failed call looks the same as a status of 0.
            return (bufferBytes[0]);
        }

        /// <summary>
        /// This function is used to get the PPaC print strobe offset value when the PPaC is running in back printing mode. This mode would be
        /// back printing only.
        /// </summary>
        /// <returns></returns>
        public int GetBackPrintStrobeOffset()
        {
            UInt32 len = 4;
            byte[] bufferBytes = new byte[4];

            try
            {
                EK_70XX_dll.chcusb_getPrinterInfo(kPINFTAG_STROBE_OFFSET, ref bufferBytes[0], ref len);
                for (int i = 0; i < 4; i++)
                {
                    DebugPrint(i + " info byte = " + bufferBytes[i]);
                }
            }
            catch (Exception e)
            {
                DebugPrint("chcusb_getPrinterInfo threw exception: " + e.ToString());
            }

            // This assumes the driver fills 4 bytes in little-endian order; BitConverter uses the
            // host byte order. For example, bytes 0x10,0,0,0 give 16. A failed call returns 0.
            return (BitConverter.ToInt32(bufferBytes, 0));
        }

        /// <summary>
        /// This function is used to set the PPaC print strobe offset value when the PPaC is running in back printing mode. This mode would be
        /// back printing only.
        /// </summary>
        /// <returns></returns>
        public UInt16 SetBackPrintStrobeOffset(int Offset)
        {
            UInt16 result = 0;
            UInt32 len = 4;
            // GetBytes yields 4 bytes in host byte order, which mirrors how
            // GetBackPrintStrobeOffset decodes them.
            byte[] bufferBytes = BitConverter.GetBytes(Offset);

            try
            {
                // The bool that the driver returns is ignored; rResult alone decides success. Per
                // the driver docs, 8001 means invalid or wrong-size data.
                EK_70XX_dll.chcusb_setPrinterInfo(kPINFTAG_STROBE_OFFSET, ref bufferBytes[0], ref len, ref result);
                for (int i = 0; i < 4; i++)
                {
                    DebugPrint(i + " info byte = " + bufferBytes[i]);
                }
                DebugPrint("SetBackPrintStrobeOffset result: " + result);
            }
            catch (Exception e)
            {
                DebugPrint("chcusb_setPrinterInfo threw exception: " + e.ToString());
                result = 2504; // Undefined error.
            }

            return (result);
        }

        /// <summary>
        /// This function is used to get the PPaC print strobe time value when the PPaC is running in back printing mode. This mode would be
        /// back printing only.
        /// </summary>
        /// <returns></returns>
        public int GetBackPrintStrobeTime()
        {
            UInt32 len = 4;
            byte[] bufferBytes = new byte[4];

            try
            {
                EK_70XX_dll.chcusb_getPrinterInfo(kPINFTAG_STROBE_TIME, ref bufferBytes[0], ref len);
                for (int i = 0; i < 4; i++)
                {
                    DebugPrint(i + " info byte = " + bufferBytes[i]);
                }
            }
            catch (Exception e)
            {
                DebugPrint("chcusb_getPrinterInfo threw exception: " + e.ToString());
            }

            // Same decoding as the offset: 4 bytes read as a host-order Int32, and 0 on failure.
            return (BitConverter.ToInt32(bufferBytes, 0));
        }

        /// <summary>
        /// Used to adjust the printer DLL call to PPaC (by choosing which printer to use) 
        /// </summary>
        /// <param name="printer"></param>
        public bool SetPrinter(byte printer)
        {
            UInt16 result = 0;
            bool rc = true;

            DebugPrint("SetPrinter to: " + printer);
            try
            {
                // The returned byte is ignored; only the result code and exceptions turn rc to
                // false.
                EK_70XX_dll.chcusb_selectPrinter(printer, ref result);
                if (result != 0)
                {
                    DebugPrint("SetPrinter result not zero: " + result);
                    rc = false;
                }
            }
            catch (Exception e)
            {
                DebugPrint("SetPrinter exception: " + e.ToString());
                rc = false;
            }

            return (rc);
        }

        /// <summary>
        /// This is the function to send a Velneto printer PPaC specific command to the printer DLL.
        /// The nice feature of this function is that the DLL will translate the command to the PPaC (no checksum bits...)
        /// </summary>
        /// <returns>The success value returned by the DLL call.</returns>
        public bool SendPPAPassThrough(Byte opcode, UInt16 sendSize, UInt16 recvSize, ref Byte sendData, ref Byte recvData, ref UInt16 rResult)
        {
            bool rc = false;

            try
            {
                // Send it
                rc = EK_70XX_dll.chcusb_throughpassPPA(opcode, sendSize, recvSize, ref sendData, ref recvData, ref rResult);
                // rc reflects only the driver's bool. A nonzero rResult is logged but leaves rc
                // true, so callers must also check rResult.
                if (!rc)
                {
                    // recvSize is a by-value parameter, so clearing it here has no effect outside
                    // this method.
                    recvSize = 0;
                    DebugPrint(String.Format("XmitPacket: OpCode 0x{0:x} returned false",opcode));
                }

                // Error if result is not zero...
                if (rResult != 0)
                {
                    DebugPrint(String.Format("XmitPacket: OpCode 0x{0:x} result not zero {1}", opcode, rResult));

                    // Print what the error is too, so no need to trace it in the logs...
                    PrintPassThroughError(rResult);
                }
            }
            catch (Exception e)
            {
                // rc stays false here, and rResult keeps whatever value the caller passed in.
                recvSize = 0;
                DebugPrint(String.Format("XmitPacket: OpCode 0x{0:x} exception {1}", opcode, e.ToString()));
            }

            return (rc);
        }

        /// <summary>
        /// This function returns the current status of the currently selected printer as PPAC is waiting for a command on its own
        /// or doing a soft reset/fatal error initialization.
        /// </summary>
        /// <returns>true if the printer is ready to accept commands (alway is true in non PPAC printers</returns>
        /// <returns>false if the printer is not ready to accept commands</returns>
        public bool IsPrinterReady()
        {
            UInt16 result = 0;
            // The bool from chcusb_status is ignored. If the call fails without writing result, it
            // stays 0 and the printer reads as ready.
            EK_70XX_dll.chcusb_status(ref result);
            if (result != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function tells the DLL to load a file full of memory with a PPaC ROM image when the printer is running 
        /// in PPAC back print mode ONLY. This is a raw download of the image to the PPaC so it has to be a valid PPaC ROM.
        /// </summary>
        /// <returns>true if pattern loaded successfully</returns>
        /// <returns>false if the pattern could not be loaded</returns>
        public bool LoadPattern(string filename, long size, string type, int waitForPrinterSeconds)
        {
            UInt16 result = 0;
            bool rc = true;
            UInt16 printer_type = 0;

            // File.OpenRead throws if the file is missing.
            using FileStream f = File.OpenRead(filename);
            // A size larger than int.MaxValue fails the array allocation, and a negative size
            // throws.
            Byte[] pattern = new Byte[size];

            DebugPrint("Loading "+size+" bytes from file: "+filename+" as a "+type+" image. Wait "+waitForPrinterSeconds+" seconds.");

            for (int i = 0; i < size; i++)
            {
                // ReadByte returns -1 at end of file, which casts to 0xFF. A size larger than the
                // file therefore pads the buffer with 0xFF bytes.
                pattern[i] = (byte)f.ReadByte();
            }
            f.Close();
            
            // These repeat the initial values.
            result = 0;
            rc = true;

            // Check type
            switch (type.ToUpper())
            {
                case "6X8":
                    // The type string maps to the driver's printer-type code. Matching is
                    // case-insensitive because of ToUpper, and a null type throws.
                    printer_type = 1; /* HyPro - 6x8 */
                    break;

                case "5X7":
                    printer_type = 3; /* EK700 - 5x7 */
                    break;
                default:
                    // An unknown type is sent as code 0 rather than rejected here, so it reaches
                    // the driver.
                    printer_type = 0; /* Error */
                    break;
            }

            // Wait a few seconds.
            Thread.Sleep(2000);

            // Wait some time please. Printer may still be initializing the first time it
            // comes up after some time sleeping.
            for (int i=waitForPrinterSeconds; i>1; i--)
            {
                // With waitForPrinterSeconds = 10 this polls 9 times, up to about 9 seconds.
                // Values of 1 or less skip polling entirely, and a timeout still carries on to the
                // send.
                Thread.Sleep(1000);
                if (IsPrinterReady())
                {
                    break;
                }
            }

            // This fixed pause runs even after the printer reports ready, so a load always takes
            // at least 12 seconds.
            Thread.Sleep(5000);

            DebugPrint("Printer ready. Now send.");

            try
            {
                // The driver gets only a pointer and a type, with no length, so the buffer size
                // must match what that printer type expects.
                rc = EK_70XX_dll.chcusb_setLaminatePattern(printer_type, ref pattern[0], ref result);
            }
            catch (Exception e)
            {
                DebugPrint("Exception caught: " + e.ToString());
                rc = false;
            }

            if (!rc)
            {
                // Logged for a false return and for an exception alike.
                DebugPrint("-----------> Pattern Download failed with code: " + result);
            }

            // Wait on all pending commands.
            Thread.Sleep(5000);
            
            return rc;
        }

        /// <summary>
        /// Print will format to the console a string representing the PPaC error meaning.
        /// </summary>
        /// <returns></returns>
        public void PrintPassThroughError( UInt16 error )
        {
            string meaning = "";
            // Only the listed codes get a text; any other value is logged with its number.
            switch (error)
            {
                case 1500:
                    meaning = "Printer is used by another thread.";
                    break;
                case 1501:
                    meaning = "The created thread is not usable.";
                    break;
                case 2000:
                    meaning = "The printer cannot be identified.";
                    break;
                case 2001:
                    meaning = "Initializing main CPU.";
                    break;
                case 2100:
                    meaning = "Printer is busy.";
                    break;
                case 2504:
                    meaning = "Undefined error.";
                    break;
                case 2600:
                    meaning = "USB communications error.";
                    break;
                case 8500:
                    meaning = "PPA not Attached.";
                    break;
                case 8501:
                    meaning = "IPPA invalid data.";
                    break;
                case 8502:
                    meaning = "PPA invalid data length.";
                    break;
                case 8503:
                    meaning = "PPA command not valid in this state.";
                    break;
                case 8504:
                    meaning = "PPA undefined Opcode";
                    break;
                case 8505:
                    meaning = "PPA Communication timeout";
                    break;
                case 8506:
                    meaning = "PPA TXD Failed";
                    break;
                case 8507:
                    meaning = "PPA Invalid Response Byte";
                    break;
                default:
                    meaning = "Unknown error value: " + error;
                    break;
            }
            DebugPrint(meaning);
        }


        #endregion Printer_Servicing_DLL_Functions_And_Info_Interface

        /// <summary>
        /// This function knows how to build the debug mess it spits out...
        /// </summary>
        /// <param name="s"></param>
        private void DebugPrint(string s)
        {
            // The prefix here reads "EK7XXX" while the class name reads "EK70XX", so a log search
            // needs the prefix exactly as written.
            System.Diagnostics.Debug.WriteLine("VirtualEK7XXXPrinter: " + s);
        }
        #endregion Code
    }
}
