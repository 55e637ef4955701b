#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velneto.RetailPlatform.ThermalPrinterInterfaces;

#endregion Using Statements

namespace Velneto.RetailPlatform.LaminatePatternDownloader
{
    /// <summary>
    /// Downloads laminate patterns, each one or more PPaC ROM image files whose extension is the
    /// image type (6x8 or 5x7), to every attached printer that has a PPaC. Named patterns are read
    /// from the folder Patterns/&lt;Printer&gt; beside the program.
    /// </summary>
    public class LaminatePatternControl : ILaminatePatternControl, IDisposable
    {
        #region Constants

        /// <summary>
        /// The pattern LoadDefaultPattern downloads.
        /// </summary>
        private const string kDEFAULT_PATTERN = "Default";
        /// <summary>
        /// The seconds LoadPattern waits for a printer to become ready.
        /// </summary>
        private const int kWAIT_FOR_PRINTER_SECONDS = 5;

        #endregion Constants

        #region Code

        #region Constructors
        /// <summary>
        /// Opens the printer DLL; patterns are then downloaded by name from the pattern folder.
        /// </summary>
        public LaminatePatternControl()
        {
            UInt16 result = 0;
            if (!m_Printer.OpenPrinterDll(ref result))
            {
                DebugPrint("OpenPrinterDll failed with result " + result);
            }
        }

        /// <summary>
        /// Opens the printer DLL; the given image files, with their sizes in bytes, are then the
        /// pattern whatever name is set. The third image is used only when given.
        /// </summary>
        public LaminatePatternControl(string file1, string file1size, string file2, string file2size, string file3 = "", string file3size = "")
            : this()
        {
            m_Images = new List<KeyValuePair<string, long>>
            {
                new KeyValuePair<string, long>(file1, long.Parse(file1size)),
                new KeyValuePair<string, long>(file2, long.Parse(file2size))
            };
            if (file3 != "")
            {
                m_Images.Add(new KeyValuePair<string, long>(file3, long.Parse(file3size)));
            }
        }
        #endregion Constructors

        #region ILaminatePatternControl
        /// <summary>
        /// The printer type whose pattern folder is used.
        /// </summary>
        public PrinterType Printer { get; set; }

        /// <summary>
        /// Raised for each image downloaded or failed, and once with AllDownloaded when a download ends.
        /// </summary>
        public event LaminatePatternStatus_D LaminatePatternStatus_E;

        /// <summary>
        /// The distinct pattern names in the pattern folder, sorted.
        /// </summary>
        public List<string> GetLaminateNames()
        {
            return PatternFiles().Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Starts the download of the named pattern on a background thread, after waiting for a
        /// download that is still running.
        /// </summary>
        public void SetLaminateName(string name)
        {
            WaitForDownload();

            List<KeyValuePair<string, long>> images = m_Images ?? PatternFiles()
                .Where(f => Path.GetFileNameWithoutExtension(f) == name)
                .Select(f => new KeyValuePair<string, long>(f, new FileInfo(f).Length)).ToList();

            m_Download = new Thread(() => Download(name, images));
            m_Download.Start();
        }

        /// <summary>
        /// Starts the download of the default pattern.
        /// </summary>
        public void LoadDefaultPattern()
        {
            SetLaminateName(kDEFAULT_PATTERN);
        }
        #endregion ILaminatePatternControl

        /// <summary>
        /// Waits for a running download, then closes the printer DLL.
        /// </summary>
        public void Dispose()
        {
            WaitForDownload();
            m_Printer.CloseDll();
        }

        /// <summary>
        /// Loads each image into every printer that has a PPaC, reporting each result, and ends
        /// with AllDownloaded.
        /// </summary>
        private void Download(string name, List<KeyValuePair<string, long>> images)
        {
            if (images.Count == 0)
            {
                DebugPrint("No images for pattern " + name);
                Report("", DownloadStatus.Failed, name, "");
            }

            foreach (byte printer in m_Printer.GetPrinterList())
            {
                if (printer == 0 || !m_Printer.SetPrinter(printer) || !m_Printer.IsPpacPresent())
                {
                    continue;
                }

                foreach (KeyValuePair<string, long> image in images)
                {
                    string type = Path.GetExtension(image.Key).TrimStart('.');
                    bool loaded = false;
                    try
                    {
                        loaded = m_Printer.LoadPattern(image.Key, image.Value, type, kWAIT_FOR_PRINTER_SECONDS);
                    }
                    catch (Exception e)
                    {
                        DebugPrint("LoadPattern exception: " + e.ToString());
                    }
                    Report(printer.ToString(), loaded ? DownloadStatus.Downloaded : DownloadStatus.Failed, name, type);
                }
            }

            Report("", DownloadStatus.AllDownloaded, name, "");
        }

        /// <summary>
        /// Raises LaminatePatternStatus_E for the subscribers, if any.
        /// </summary>
        private void Report(string printer, DownloadStatus dls, string pattern, string type)
        {
            LaminatePatternStatus_E?.Invoke(printer, dls, pattern, type);
        }

        /// <summary>
        /// The image files in the folder of this printer type; none when the folder is missing.
        /// </summary>
        private IEnumerable<string> PatternFiles()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Patterns", Printer.ToString());
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Blocks until the running download, if any, has ended.
        /// </summary>
        private void WaitForDownload()
        {
            if (m_Download != null)
            {
                m_Download.Join();
            }
        }

        /// <summary>
        /// This function knows how to build the debug mess it spits out...
        /// </summary>
        private void DebugPrint(string s)
        {
            System.Diagnostics.Debug.WriteLine("LaminatePatternControl: " + s);
        }
        #endregion Code

        #region Fields

        private readonly VirtualEK70XXPrinter m_Printer = new VirtualEK70XXPrinter();
        private readonly List<KeyValuePair<string, long>> m_Images;
        private Thread m_Download;

        #endregion Fields
    }
}
