#region Using Statements

using System;
using System.Runtime.InteropServices;

#endregion Using Statements

namespace Velneto.RetailPlatform.ThermalPrinterInterfaces
{
    /// <summary>
    /// The EK_70XX_dll works as a static IL library, so we can link to a
    /// non-managed DLL. These functions are provided in the "EK7000" DLL
    /// and are used in the same way you mights use operating system DLLs,
    /// but only used by and used to control the printer.
    /// </summary>
    class EK_70XX_dll
    {
        #region Code

        #region Constructor
        /// <summary>
        /// All members are static, so an instance has no use for the interop calls.
        /// </summary>
        public EK_70XX_dll() { }
        #endregion Constructor

        /// <summary>
        /// This function opens the DLL and searches or the printer based on the iThreadCount setting.
        /// It initializes global DLL variables based on the printer it finds... 
        /// CAUTION!!!!!! More than 1 thread per printer may be detected and the DLL may open multiple 
        /// usb printer handles. Actually returns an array of handles for each thread the DLL will manage.
        /// The Primary Handle is the first in the array of handles. Subsequent handles are for use by other
        /// threads when not using the primary handle.
        /// The settings handle chcusb_selectinfo... See DLLFunctionImports.txt.
        /// </summary>
        /// <param name="rResult">Pass by reference of the initialize result.</param>
        /// <returns>a boolean value where success is true.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_open")]
        public static extern bool chcusb_open(ref UInt16 rResult);

        /// <summary>
        /// This function closes the global printer handle, the thread handles and the printer interface.
        /// </summary>
        [DllImport("EK7000", EntryPoint = "chcusb_close")]
        public static extern void chcusb_close();

        /// <summary>
        /// This function gets a list of the USB connected PPAC version printers currently mapped/connected on the current system.
        /// </summary>
        /// <param name="ByteArray">Printer Bitmap Array Number of printers result pointer. See headers for returned results mapping alignment.</param>
        /// <returns>1 if successful and prtList pointer manipulated, 0 if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_listupPrinter")]
        public static extern UInt16 chcusb_listupPrinter(ref byte ByteArray);

        /// <summary>
        /// This function is used to force the DLL global variables to be set for the printer with its USB PID == printerID
        /// to use as the main printer for all operations. If we have more than one printer connected, we can set this
        /// as we need to. This sets the global g_hUsb file main handle.
        /// </summary>
        /// <param name="printerID">the USB PID of the printer to set as the main printer.</param>
        /// <param name="rResult">Pass by reference of the initialize result code.</param>
        /// <returns>1 if successful, 0 if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_selectPrinter")]
        public static extern byte chcusb_selectPrinter(byte printerID, ref UInt16 rResult);

        /// <summary>
        /// This function gets a list of the Serial Numbers of USB connected PPAC version printers currently mapped/connected on the current system.
        /// </summary>
        /// <param name="ByteArray">Printer Bitmap Array Number of printers result pointer. See headers for returned results mapping alignment.</param>
        /// <returns>1 if successful and prtList pointer manipulated, 0 if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_listupPrinterSN")]
        public static extern UInt16 chcusb_listupPrinterSN(ref byte ByteArray);

        /// <summary>
        /// This function is used to force the DLL global variables to be set for the printer with its USB SN == printerSN
        /// to use as the main printer for all operations. If we have more than one printer connected, we can set this
        /// as we need to. This sets the global g_hUsb file main handle.
        /// </summary>
        /// <param name="printerSN">the USB Serial Number of the printer to set as the main printer.</param>
        /// <param name="rResult">Pass by reference of the initialize result code.</param>
        /// <returns>1 if successful, 0 if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_selectPrinterSN")]
        public static extern unsafe UInt16* chcusb_selectPrinterSN(ref byte printerSN, ref UInt16 rResult);



        /// <summary>
        /// This is essentially the raw pass through of commands directly to the PPAC. 
        /// The values passed in below are expected to be built from the PIPEX_Pkt_XXXX structure.
        /// </summary>
        /// <param name="opcode">Pass by value of the request opcode byte.</param>
        /// <param name="sendSize">Pass by value of the send data size in bytes.</param>
        /// <param name="recvSize">Pass by value of the receive data size in bytes. Value returnes with the number of bytes returned in the reply USB packet data from PPAC.</param>
        /// <param name="sendData">Pass by reference of the send data array. Zero the buffer for the send size before placing your request data values in it. Pass by value the send data size bytes so we know how much to send.</param>
        /// <param name="recvData">Pass by reference of the receive data array. You must malloc the value of the expected returned size to contain any result data. If not expecting anything this can be a null value.</param>
        /// <param name="rResult">Return by reference the DLL call return value. Must be zero for the call to succeed.</param>
        /// <returns>1 if successful, 0 if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_throughpassPPA")]
        public static extern bool chcusb_throughpassPPA(Byte opcode, UInt16 sendSize, UInt16 recvSize, ref Byte sendData, ref Byte recvData, ref UInt16 rResult);

        /// <summary>
        /// This function sets the number of threads the dll should spawn and manage per printer handle to manage commands.
        /// </summary>
        /// <param name="count">Pass by value the number of threads to spawn to handle commands per printer.</param>
        /// <returns>true if successful, false if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_MakeThread")]
        public static extern bool chcusb_MakeThread(UInt16 count);

        /// <summary>
        /// This function kills all the current threads the dll has spawned per printer.
        /// </summary>
        /// <param name="rResult">Pass the result value back by reference.</param>
        /// <returns>true if successful, false if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_ReleaseThread")]
        public static extern bool chcusb_ReleaseThread(ref UInt16 rResult);

        /// <summary>
        /// This function gets the current thread count as the chcusb_MakeThread function wants it.
        /// </summary>
        /// <param name="rCount">Pass by reference the number threads the dll has created to handle commands per printer.</param>
        /// <param name="rMaxCount">Pass by reference the maximum thread descriptors allocated the dll uses to handle commands per printer.</param>
        /// <returns>true if successful, false if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_AttachThreadCount")]
        public static extern bool chcusb_AttachThreadCount(ref UInt16 rCount, ref UInt16 rMaxCount);


        /// <summary>
        /// Get Printer Information - Gets specific printer info from the main printer in use. Tags put in the define call in the header file.
        /// The DLL managed what printer we're dealing with, so this call does not take that into account; its not needed.
        /// chcusb_selectPrinter()
        /// </summary>
        /// <param name="tagNumber">Pass by value the number of the tag we want data from. Valid values are in the header file.</param>
        /// <param name="rBuffer">Pass by reference the buffer we want data to come back in. This buffer must also be of valid size for the call or you will see an Access Violation exception.</param>
        /// <param name="rLen">Pass by reference the required size of the bufferthe and the value gets updated to the size of the data the DLL gave us in the buffer.</param>
        /// <returns>true or false success value</returns>
        /// <returns>Returned data bytes in the rBuffer parameter as per the comments in the DLLFunctionImports.txt header.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_getPrinterInfo")]
        public static extern bool chcusb_getPrinterInfo(UInt16 tagNumber, ref Byte rBuffer, ref UInt32 rLen);

        /// <summary>
        /// Set Printer Information - sets specific printer info from the main printer in use. Tags put in the define call in hader file.
        /// The DLL managed what printer we're dealing with, so this call does not take that into account; its not needed.
        /// chcusb_selectPrinter()
        /// </summary>
        /// <param name="tagNumber">Pass by value the number of the tag we want data from. Valid values are in the header file.</param>
        /// <param name="rBuffer">Pass by reference the buffer we want data to come back in. This buffer must also be of valid size for the call or you will see an Access Violation exception.</param>
        /// <param name="rLen">Pass by reference the required size of the bufferthe and the value gets updated to the size of the data the DLL gave us in the buffer.</param>
        /// <param name="rResult">Pass by reference the result value back of the function call. 8001 means the data we wanted to set was invalid or the wrong size.</param>
        /// <returns>true or false success value</returns>
        /// <returns>Returned data bytes in the rBuffer parameter as per the comments in the DLLFunctionImports.txt header.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_setPrinterInfo")]
        public static extern bool chcusb_setPrinterInfo(UInt16 tagNumber, ref Byte rBuffer, ref UInt32 rLen, ref UInt16 rResult);

        /// <summary>
        /// Set the ROM image pattern that the PPaC boots from. This thing seem to empty out the downloaded copy of ROM image when a fatal error happens....
        /// </summary>
        /// <param name="tagNumber">Pass by value the printer type of the pattern.</param>
        /// <param name="data">Pass by reference the pattern data buffer.</param>
        /// <returns>Returned success or failure bytes in the rResult.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_setLaminatePattern")]
        public static extern bool chcusb_setLaminatePattern(UInt16 tagNumber, ref Byte data, ref UInt16 rResult);

        /// <summary>
        /// Get the current printer status of the main printer
        /// </summary>
        /// <param name="rResult">Pass by reference the status result; zero means ready.</param>
        /// <returns>true if successful, false if error.</returns>
        [DllImport("EK7000", EntryPoint = "chcusb_status")]
        public static extern bool chcusb_status(ref UInt16 rResult);

        #endregion Code
    }
}
