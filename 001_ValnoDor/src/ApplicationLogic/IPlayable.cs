/*
 * Declares a disposable recording that exposes video frames, single items of type T by index or
 * time stamp, export to a file or zip, and flags for its video and saved state. It also defines
 * the NotificationLevel scale that INotifier takes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic
{
    public interface IPlayable<T> : IDisposable
    {

        List<BitmapFrame> Frames { get; }
        /// <summary>
        /// Frames and ByteFrames give the video as WPF bitmap frames or as raw byte arrays.
        /// </summary>
        List<byte[]> ByteFrames { get; }
        IEnumerable<T> GetListOfSingulars();
        T GetSingularByTimeStamp(float timeStamp);
        T GetSingularByIndex(int index);
        void Export(string fileName, string zipName = null);
        void ExportCaldavik(string fileName, int? playerId = null);
        double Frequency { get; }
        int CountOfSingulars { get; }
        bool HasVideo { get; }
        bool IsSaved { get; }
        bool IsVideoRgb { get; }
        bool IsVideoImage { get; }
        bool IsConverted { get; }
        Capture SavedCapture { get; }
        int? CaptureId { get; }
        bool IsLoadedFromFile { get; }
        string VideoFileName { get; }
        string Club { get; set; }
        /// <summary>
        /// Only Syvatro measurements aligned with input caldavik data.
        /// </summary>
        SyvatroMeasurement SyvatroMeasurement { get; set; }
    }

    /// <summary>
    /// Severity rises in declaration order, with implicit values 0, 1 and 2.
    /// </summary>
    public enum NotificationLevel
    {
        Message,
        Warning,
        Critical
    }
}
