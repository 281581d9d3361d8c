using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;

using Caliburn.Micro;

using Newtonsoft.Json.Linq;

using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.DataProvider;
using ValnoDor.Imaging;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Capture logic
    /// </summary>
    [Export(typeof(ICaptureLogic)), Export(typeof(CaptureLogic))]
    public class CaptureLogic : ICaptureLogic
    {
        #region Fields

        /// <summary>
        /// Instance of the repository
        /// </summary>
        private IRepository _repository;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets a file system path to a local repository of export files
        /// </summary>
        public static string CALDAVIKLocalDir => ConfigurationManager.AppSettings["CaptureDataFolder"];

        #endregion Properties

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureLogic"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        [ImportingConstructor]
        public CaptureLogic([Import]IRepository repository)
        {
            // The repository is supplied through MEF and is used for every read, insert, update
            // and delete in this class.
            _repository = repository;
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        /// <summary>
        /// Creates a new <see cref="Capture"/>
        /// </summary>
        /// <param name="readouts">The readouts.</param>
        /// <param name="userId">The user Id.</param>
        /// <param name="playerId">The player Id.</param>
        /// <param name="comment">The comment.</param>
        /// <param name="club">The selected club.</param>
        /// <param name="rgbFrames">The RGB video frames.</param>
        /// <param name="bitmapFrames">The bitmapFrames frames.</param>
        /// <param name="vidWidth">The video width.</param>
        /// <param name="vidHeight">The video height.</param>
        /// <param name="syvatroMeasurement">The Syvatro measurement</param>
        /// <param name="cameraSerialNumber">Serial number of the camera recording the video</param>
        /// <returns>
        /// The <see cref="Capture"/> record.
        /// </returns>
        public Capture CreateCapture(
            ReadoutsEntity readouts,
            int userId,
            int playerId,
            string comment = null,
            string club = null,
            byte[][] rgbFrames = null,
            List<System.Windows.Media.Imaging.BitmapFrame> bitmapFrames = null,
            SyvatroMeasurement syvatroMeasurement = null,
            int vidWidth = 800,
            int vidHeight = 400,
            string cameraSerialNumber = null)
        {
            // Both stay null when no frames are given, so the capture is stored with a null
            // thumbnail and an empty video list.
            string thumbnailPath = null;
            Video video = null;
            // "Clubs" counts as no club chosen and is stored as null.
            if (club == "Clubs")
            { club = null; }

            // Either frame source is enough to produce a video container. Both are handed to the
            // imager as they are.
            if (rgbFrames != null || bitmapFrames != null)
            {
                using (Imager imager = new Imager(816, 410, vidWidth, vidHeight))
                {
                    imager.Frames = rgbFrames;
                    imager.BitmapFrames = bitmapFrames;
                    imager.IsRgb = true;
                    // A fresh GUID base name keeps each capture's files apart in the shared
                    // capture data folder.
                    var filename = Guid.NewGuid().ToString();
                    var file = Path.Combine(CALDAVIKLocalDir, filename);

                    // The stored thumbnail and video paths below assume the export writes files
                    // next to this base name with ".jpg" and ".vid" appended.
                    imager.ExportContainer(file);

                    // Store thumb nail file path
                    thumbnailPath = file + ".jpg";

                    video = new Video()
                    {
                        Height = vidHeight,
                        Width = vidWidth,
                        LocalPath = file + ".vid",
                        CameraSerialNumber = cameraSerialNumber
                    };
                }
            }

            // The player is read only to take its golf laterality onto the new capture.
            var player = _repository.Get<User>(id: playerId);

            Capture capture = new Capture
            {
                UserId = userId,
                PlayerId = playerId,
                Laterality = player.GolfLaterality,
                Club = club,
                Description = comment,
                ReadoutsEntity = readouts,
                Thumbnail = thumbnailPath,
                Videos = video != null ? new[] { video }.ToList() : new List<Video>(),
                SyvatroMeasurements = syvatroMeasurement != null ? new[] { syvatroMeasurement }.ToList() : new List<SyvatroMeasurement>()
            };

            return _repository.Insert<Capture>(capture);
        }

        /// <summary>
        /// Updates the comment.
        /// </summary>
        /// <param name="id">The capture id.</param>
        /// <param name="comment">The comment.</param>
        public void UpdateComment(int id, string comment)
        {
            // Only Description is set, and only on the capture whose Id matches.
            _repository.Update<Capture>(new { Description = comment }, x => x.Id == id);
        }

        /// <summary>
        /// Updates the club.
        /// </summary>
        /// <param name="id">The capture id.</param>
        /// <param name="club">The club.</param>
        public void UpdateClub(int id, string club)
        {
            _repository.Update<Capture>(new { Club = club }, x => x.Id == id);
        }

        /// <summary>
        /// Gets the capture creation date relative to the captures of the player.
        /// The captureNumber = 1 returns the last capture that was taken by the selected user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="captureNumber">The capture number.</param>
        /// <returns>The creation date of the capture</returns>
        public DateTime? GetRangeForUser(int userId, int captureNumber)
        {
            // The sort is newest first, so taking N and keeping the last one gives the Nth-newest
            // capture of the player, or the oldest when there are fewer. An empty result gives null.
            return _repository.Get<Capture, DateTime>(filter: x => x.PlayerId == userId, orderBy: x => x.CreationDate, desc: true, take: captureNumber)
                .LastOrDefault()?
                .CreationDate;
        }

        /// <summary>
        /// Deletes the capture with the given copture id
        /// </summary>
        /// <param name="captureId">The capture identifier.</param>
        public void DeleteCapture(int captureId)
        {
            // Files are removed first and database rows after. A file that cannot be deleted is
            // ignored so that the database cleanup still runs.
            var capture = GetCapture(captureId);
            // Delete thumb nail file from file store
            if (System.IO.File.Exists(capture.Thumbnail))
            {
                // Any failure is swallowed, and the thumbnail file is left on disk.
                try
                {
                    System.IO.File.Delete(capture.Thumbnail);
                }
                catch
                {
                }
            }

            // Delete video files from file store
            foreach (var video in capture.Videos)
            {
                if (System.IO.File.Exists(video.LocalPath))
                {
                    try
                    {
                        System.IO.File.Delete(video.LocalPath);
                    }
                    catch
                    {
                    }
                }
            }
            
            // Delete capture videos from database
            foreach (var video in capture.Videos)
            { _repository.Delete<Video>(video.Id); }

            // Delete capture markers from database
            foreach (var marker in capture.Markers)
            { _repository.Delete<Marker>(marker.Id); }

            // Delete syvatro measurements from the database
            if (capture.SyvatroMeasurements?.Count > 0)
            {
                // The null-conditional check above skips a null collection as well as an empty
                // one.
                foreach (var measurement in capture.SyvatroMeasurements)
                {
                    _repository.Delete<SyvatroMeasurement>(measurement.Id);
                }
            }

            // Delete capture and its readouts from database
            _repository.Delete<Capture>(captureId);
            // The readouts row is removed after the capture because the capture refers to it
            // through ReadoutsEntityId.
            if (capture.ReadoutsEntityId.HasValue) _repository.Delete<ReadoutsEntity>(capture.ReadoutsEntityId.Value);
        }

        /// <summary>
        /// Exports a capture with the specified capture identifier to a file. The exported file is a file container.
        /// </summary>
        /// <param name="filename">The filename of the container file.</param>
        /// <param name="captureId">The capture identifier.</param>
        public void ExportCapture(string filename, int captureId, bool includePlayerProfile = true)
        {
            // Null, empty and whitespace names are rejected before any file is touched.
            if (string.IsNullOrWhiteSpace(filename)) throw new ArgumentException("filename");

            Capture dbCapture = GetCapture(captureId);

            FileRepository fileRepo = IoC.Get<FileRepository>();
            var serializer = IoC.Get<Helpers.JsonSerializer>();
            var json = serializer.Serialize(dbCapture.ReadoutsEntity);

            // A GUID-named folder under local application data holds the staging JSON files.
            // exportDir + "_v" is a sibling file, not inside that folder, so it is deleted on its
            // own.
            var exportName = Guid.NewGuid().ToString().ToUpper();
            var exportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), exportName);
            if (!Directory.Exists(exportDir))
            {
                Directory.CreateDirectory(exportDir);
            }

            // SingleOrDefault throws when there is more than one measurement, so an export allows
            // at most one.
            if (dbCapture.SyvatroMeasurements.SingleOrDefault() != null)
            {
                var syvatroMeasurement = dbCapture.SyvatroMeasurements.SingleOrDefault();
                // Clearing the back-reference keeps the capture out of the measurement's JSON.
                // This changes the loaded entity, not the database.
                syvatroMeasurement.Capture = null;
                var syvatroJSON = serializer.Serialize(syvatroMeasurement);
                fileRepo.SaveFile(Path.Combine(exportDir, "SyvatroMeasurement.json"), syvatroJSON);
            }

            // Add player profile to the file
            var player = dbCapture.Player;

            // Create a new anonymous object that does not included the password
            var playerWithoutPassword = new
            {
                Address = player.Address,
                AppVersion = player.AppVersion,
                AvailableLocal = player.AvailableLocal,
                AvailableOnline = player.AvailableOnline,
                Birthday = player.Birthday,
                Captures = player.Captures,
                CreationDate = player.CreationDate,
                FirstName = player.FirstName,
                Gender = player.Gender,
                GolfLaterality = player.GolfLaterality,
                Handedness = player.Handedness,
                Height = player.Height,
                ImpulseLeg = player.ImpulseLeg,
                LastName = player.LastName,
                Login = player.Login,
                Phone = player.Phone,
                PhoneCode = player.PhoneCode,
                ShoeSize = player.ShoeSize,
                Weight = player.Weight,
                CALDAVIKApiPlayerId = player.CALDAVIKApiPlayerId,
                CALDAVIKApiUserId = player.CALDAVIKApiUserId
            };

            // Only the members listed above are exported. A new player field must be added there
            // to appear in PlayerProfile.json.
            var playerJson = serializer.Serialize(playerWithoutPassword);
            fileRepo.SaveFile(Path.Combine(exportDir, "PlayerProfile.json"), playerJson);

            // Create readouts json file
            fileRepo.SaveFile(Path.Combine(exportDir, "Readouts.json"), json);

            // The archive is a copy of the capture's .vid file with the JSON entries appended, so
            // the .vid must be a zip archive. Single requires exactly one video. The stored video
            // itself is never modified.
            File.Copy(dbCapture.Videos.Single().LocalPath, exportDir + "_v");
            // Update mode opens the existing archive so entries are added to the video's contents,
            // not written over them.
            using (var zip = ZipFile.Open(exportDir + "_v", ZipArchiveMode.Update))
            {
                if (includePlayerProfile)
                    zip.CreateEntryFromFile(Path.Combine(exportDir, "PlayerProfile.json"), "PlayerProfile.json");
                zip.CreateEntryFromFile(Path.Combine(exportDir, "Readouts.json"), "Readouts.json");
                // This uses the same condition as the file write above, so the entry is only added
                // when SyvatroMeasurement.json exists.
                if (dbCapture.SyvatroMeasurements.SingleOrDefault() != null)
                {
                    zip.CreateEntryFromFile(Path.Combine(exportDir, "SyvatroMeasurement.json"), "SyvatroMeasurement.json");
                }
            }

            // Only the encrypted result is written to the caller's file name. The plain staging
            // copies are removed next.
            fileRepo.EncryptFile(exportDir + "_v", filename);

            // Cleanup runs only when every earlier step succeeded. An exception leaves the staging
            // folder and the "_v" copy in local application data.
            Directory.Delete(exportDir, true);
            File.Delete(exportDir + "_v");

            // Check the file signature of the export container
            var isCheckedSignature = fileRepo.CheckSignature(filename);
            // The check runs after the output is written, so a failed signature throws but the
            // file at filename remains.
            if (!isCheckedSignature)
                throw new Exception("Export failed");
        }

        /// <summary>
        /// Gets the capture with the specified primary key value.
        /// </summary>
        /// <param name="id">The capture primary key.</param>
        /// <returns>A <see cref="Capture" /> record.</returns>
        public Capture GetCapture(int id)
        {
            return _repository.Get<Capture>(id);
        }

        /// <summary>
        /// Gets the captures.
        /// </summary>
        /// <param name="playerId">The player ID.</param>
        /// <param name="take">Take.</param>
        /// <param name="skip">Skip.</param>
        /// <returns>Captures.</returns>
        public List<Capture> GetCaptures(int? playerId, int take = 10, int skip = 0)
        {
            // The positional arguments are filter, order, ascending, take and skip. Page one
            // therefore holds the oldest captures.
            return _repository.Get<Capture, DateTime>(
                x => x.PlayerId == playerId,
                x => x.CreationDate,
                true,
                take,
                skip).ToList();
        }

        /// <summary>
        /// Gets the captures in date range.
        /// </summary>
        /// <param name="playerId">The player ID.</param>
        /// <param name="from">The start of the date range.</param>
        /// <param name="to">The end of the date range.</param>
        /// <returns>Captures.</returns>
        public List<Capture> GetCapturesInDateRange(int? playerId, DateTime? from, DateTime? to)
        {
            // The start is moved to midnight of its day and converted to UTC. This assumes
            // CreationDate is stored in UTC.
            if (from != null)
                from = from.Value.Date.ToUniversalTime();

            // The end moves to midnight after its day, so the whole day counts. For example, 5
            // March 14:30 becomes 6 March 00:00 before the UTC conversion.
            if (to != null)
                to = to.Value.AddDays(1).Date.ToUniversalTime();

            // A null player id returns every player's captures. A null or default bound leaves
            // that side of the range open.
            return
                _repository.Get<Capture>(
                    x =>
                        (playerId.HasValue ? x.PlayerId == playerId : true) &&
                        ((from.HasValue && from != default(DateTime)) ? x.CreationDate >= from : true) &&
                        ((to.HasValue && to != default(DateTime)) ? x.CreationDate <= to : true)).ToList();
        }

        #endregion Public Methods and Operators
    }
}
