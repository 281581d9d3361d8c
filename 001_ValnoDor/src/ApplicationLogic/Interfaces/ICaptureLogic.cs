/*
 * Declares queries, edits, export and creation of captures, which are stored with readouts and
 * optional video and Syvatro measurement data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface ICaptureLogic
    {
        List<Capture> GetCapturesInDateRange(int? playerId, DateTime? from, DateTime? to);
        /// <summary>
        /// Paged: take and skip default to the first 10 captures, and playerId may be null.
        /// </summary>
        List<Capture> GetCaptures(int? playerId, int take = 10, int skip = 0);
        DateTime? GetRangeForUser(int userId, int captureNumber);
        Capture GetCapture(int id);
        void DeleteCapture(int id);
        void UpdateComment(int id, string comment);
        void UpdateClub(int id, string club);
        void ExportCapture(string filename, int captureId, bool includePlayerProfile = true);
        /// <summary>
        /// Video may come as raw byte frames or as bitmap frames; vidWidth and vidHeight default to
        /// 800 by 400.
        /// </summary>
        Capture CreateCapture(ReadoutsEntity readouts, int userId, int playerId, string comment = null, string club = null,
            byte[][] vid = null, List<BitmapFrame> bitmapFrames = null, SyvatroMeasurement syvatroMeasurement = null,
            int vidWidth = 800, int vidHeight = 400, string cameraSerialNumber = null);
    }
}
