#region Using Statements

using System.Collections.Generic;

#endregion Using Statements

namespace Velneto.RetailPlatform.LaminatePatternDownloader
{
    /// <summary>
    /// The kind of printer whose laminate patterns are served; it names the pattern folder.
    /// </summary>
    public enum PrinterType
    {
        Writer
    }

    /// <summary>
    /// The outcome reported for one pattern image on one printer, or for a whole download.
    /// </summary>
    public enum DownloadStatus
    {
        Downloaded,
        Failed,
        AllDownloaded
    }

    /// <summary>
    /// Reports the download status of a pattern image of the given type on the given printer.
    /// </summary>
    public delegate void LaminatePatternStatus_D(string printer, DownloadStatus dls, string pattern, string type);

    /// <summary>
    /// Downloads named laminate patterns to the PPaC of every attached printer.
    /// </summary>
    public interface ILaminatePatternControl
    {
        /// <summary>
        /// The printer type whose patterns are used.
        /// </summary>
        PrinterType Printer { get; set; }

        /// <summary>
        /// Raised for each image downloaded or failed, and once with AllDownloaded when a download ends.
        /// </summary>
        event LaminatePatternStatus_D LaminatePatternStatus_E;

        /// <summary>
        /// The names of the patterns available for the printer type.
        /// </summary>
        List<string> GetLaminateNames();

        /// <summary>
        /// Starts the download of the named pattern and returns at once.
        /// </summary>
        void SetLaminateName(string name);

        /// <summary>
        /// Starts the download of the default pattern.
        /// </summary>
        void LoadDefaultPattern();
    }
}
