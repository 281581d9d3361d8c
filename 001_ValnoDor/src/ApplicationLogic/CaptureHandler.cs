/*
 * Wraps one recorded capture: per-sample readouts stored as parallel float arrays in a
 * ReadoutsEntity, plus optional video held as a raw byte buffer, a list of decoded frames or a
 * list of frame byte arrays. Constructors fill the readouts, take the sample rate from the first
 * two timestamps and shift all timestamps so the first is zero. GetListOfSingulars (or
 * CountOfSingulars) must run before index lookups or CSV export, because it lazily builds the
 * per-sample SingleScanReadouts array they read. ImportCore and ExportCaldavik share one encrypted
 * zip layout: Readouts.json, optional PlayerProfile.json and SyvatroMeasurement.json, and numbered
 * JPEG frames.
 */
using Caliburn.Micro;
using ValnoDor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoDor.Models.Entities;
using System.IO;
using System.Web.Script.Serialization;
using System.Reflection;
using System.Configuration;
using System.IO.Compression;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using ValnoDor.DataProvider;
using ValnoDor.DAL;

namespace ValnoDor.ApplicationLogic
{
    public class CaptureHandler : IPlayable<SingleScanReadouts>, IDisposable
    {
        /// <summary>
        /// Per-sample view of Readouts, built once by GetListOfSingulars and reused until disposal.
        /// </summary>
        SingleScanReadouts[] _listOfSingulars = null;

        private JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public ReadoutsEntity Readouts { get; protected set; }

        /// <summary>
        /// Raw video buffer from the byte[] constructor, sliced into equal per-sample pieces in
        /// CreateSingular.
        /// </summary>
        byte[] _vid = null;

        public double Frequency { get; private set; }
        public bool HasVideo { get; private set; }

        public int Width { get { return 800; } }
        public int Height { get { return 400; } }
        public int BPPSource { get { return 8; } }

        public bool IsVideoRgb { get; }
        public bool IsVideoImage { get; }
        public bool IsConverted { get; }

        /// <summary>
        /// File access used to load frames from a video file and to write export files.
        /// </summary>
        FileRepository _repo = IoC.Get<FileRepository>();

        public List<BitmapFrame> Frames { get; private set; }
        public List<byte[]> ByteFrames { get; private set; }
        public int? CaptureId { get; private set; }
        /// <summary>
        /// Reading this builds the per-sample list on first access, so it also makes index lookups
        /// and Export usable.
        /// </summary>
        public int CountOfSingulars
        {
            get
            {
                if (_listOfSingulars == null)
                {
                    GetListOfSingulars();
                }

                return _listOfSingulars.Count();
            }
        }

        public bool IsLoadedFromFile { get; set; }

        public bool IsSaved { get; protected set; } = true;

        /// <summary>
        /// Loads a capture from an encrypted export file without writing anything to the
        /// repository, because inserts are disabled. The temporary thumbnail and decrypted video
        /// are deleted after the frames are read into memory, and delete failures are ignored.
        /// IsSaved is false because no stored record exists.
        /// </summary>
        public CaptureHandler(string filename, int currentUser)
        {
            this.IsLoadedFromFile = true;
            var loaded = ImportCore(filename, currentUser, 0, false);
            HandlerFromCaptureCore(loaded);
            try
            {
                File.Delete(loaded.Thumbnail);
                foreach (Video video in loaded.Videos)
                    File.Delete(video.LocalPath);
            }
            catch { }
            this.IsSaved = false;
            IsVideoImage = true;
            this.SyvatroMeasurement = loaded.SyvatroMeasurements?.FirstOrDefault();
        }

        /// <summary>
        /// Imports an export file and stores the resulting capture and, when needed, a new player.
        /// </summary>
        public static Capture Import(string filename, int userId, int playerId)
        {
            return ImportCore(filename, userId, playerId);
        }

        /// <summary>
        /// Decrypts the file into CaptureDataFolder under a new GUID name, opens it as a zip in
        /// update mode, and copies entry "100.jpg" to the thumbnail. It reads Readouts.json and the
        /// optional profile and measurement entries, then deletes those JSON entries from the
        /// decrypted archive. Returns null when the source file does not exist.
        /// </summary>
        private static Capture ImportCore(string filename, int userId, int playerId, bool allowInserts = true)
        {
            IRepository repo = IoC.Get<IRepository>();

            FileRepository fileRepository = IoC.Get<FileRepository>();

            Capture result = null;
            if (File.Exists(filename))
            {
                string uid = Guid.NewGuid().ToString();
                string localPath = Path.Combine(ConfigurationManager.AppSettings["CaptureDataFolder"], uid);

                fileRepository.DecryptFile(filename, localPath + ".vid");

                using (Imaging.Imager vidImager = new Imaging.Imager(800 + 16, 400 + 10, 800, 400, Imaging.PixelDataFormat.BG))
                {
                    using (var vidfile = ZipFile.Open(localPath + ".vid", ZipArchiveMode.Update))
                    {
                        using (FileStream inStream = File.Create(localPath + ".jpg"))
                            vidfile.Entries.FirstOrDefault(x => x.Name == "100.jpg")?.Open().CopyTo(inStream);
                        string readoutsJson = null;
                        using (Stream readoutsFile = vidfile.GetEntry("Readouts.json").Open())
                            using (StreamReader sr = new StreamReader(readoutsFile, System.Text.Encoding.UTF8))
                                readoutsJson = sr.ReadToEnd(); 
                        vidfile.GetEntry("Readouts.json").Delete();
                        string playerProfileJson = null;
                        using (Stream playerProfileFile = vidfile.GetEntry("PlayerProfile.json")?.Open())
                            if (playerProfileFile != null)
                                using (StreamReader sr = new StreamReader(playerProfileFile, System.Text.Encoding.UTF8))
                                    playerProfileJson = sr.ReadToEnd();
                        string syvatroMeasurementJson = null;
                        using (Stream syvatroMeasurementFile = vidfile.GetEntry("SyvatroMeasurement.json")?.Open())
                            if (syvatroMeasurementFile != null)
                                using (StreamReader sr = new StreamReader(syvatroMeasurementFile, System.Text.Encoding.UTF8))
                                    syvatroMeasurementJson = sr.ReadToEnd();
                        // Found player profile json
                        User player = null;
                        if (playerProfileJson != null)
                        {
                            vidfile.GetEntry("PlayerProfile.json").Delete();
                            player = new JavaScriptSerializer().Deserialize<User>(playerProfileJson);
                            // Player is matched by Login among the given user's players. A new
                            // player row is inserted only when none is found and inserts are
                            // allowed. Otherwise the existing Id is used, or playerId as a
                            // fallback.
                            User user = IoC.Get<Interfaces.IUserLogic>().GetPlayer(player.Login, userId);
                            if (user == null && allowInserts) {
                                player.OwnerId = userId;
                                player = repo.Insert(player);
                            }
                            else
                            {
                                player.OwnerId = userId;
                                player.Id = (user?.Id ?? playerId);
                            }
                            
                        }

                        SyvatroMeasurement syvatroMeasurement = null;
                        if (syvatroMeasurementJson != null)
                        {
                            vidfile.GetEntry("SyvatroMeasurement.json").Delete();
                            syvatroMeasurement = new JavaScriptSerializer().Deserialize<SyvatroMeasurement>(syvatroMeasurementJson);
                        }

                        var readouts = new JavaScriptSerializer().Deserialize<ReadoutsEntity>(readoutsJson);
                        // The decrypted archive itself becomes the capture's single video file.
                        Video video = new Video() { Height = 400, Width = 800, LocalPath = localPath + ".vid", CameraSerialNumber = null };
                        result = (new Capture()
                        {
                            UserId = userId,
                            PlayerId = (player?.Id
                            ?? playerId),
                            ReadoutsEntity = readouts,
                            Description = Path.GetFileNameWithoutExtension(filename),
                            Thumbnail = localPath + ".jpg",
                            Videos = video == null ?
                                new List<Video>() :
                                new List<Video>(new Video[] { video }),
                            SyvatroMeasurements = syvatroMeasurement == null ?
                                new List<SyvatroMeasurement>() :
                                new List<SyvatroMeasurement>(new SyvatroMeasurement[] { syvatroMeasurement }),
                        });
                    }
                }
                    
            }

            // Only the public Import path persists; the file-loading constructor passes
            // allowInserts false.
            if (allowInserts && result != null)
            {
                repo.Insert(result);
            }
            return result;
        }

        /// <summary>
        /// Readouts must hold at least two timestamps. Frequency is the inverse of the first
        /// interval, e.g. 0.0 and 0.004 give 250.
        /// </summary>
        public CaptureHandler(ReadoutsEntity readouts, byte[] vid)
        {
            Readouts = readouts;
            Frequency = 1f / (Readouts.TimeStamp.ElementAt(1) - Readouts.TimeStamp.ElementAt(0));
            _vid = vid;
            // Only _vid can be set here, so HasVideo reflects whether vid is non-null.
            HasVideo = _vid != null || Frames != null || ByteFrames != null;
            // Shifts the timestamps inside the caller's ReadoutsEntity instance, not a copy made
            // here.
            ReduceTimeStamp();
            IsSaved = false;
        }

        public CaptureHandler(ReadoutsEntity readouts, List<BitmapFrame> vid)
        {
            Readouts = readouts ?? throw new ArgumentNullException(nameof(readouts));
            Frequency = 1f / (Readouts.TimeStamp.ElementAt(1) - Readouts.TimeStamp.ElementAt(0));
            Frames = vid;
            HasVideo = _vid != null || Frames != null || ByteFrames != null;
            ReduceTimeStamp();
            IsSaved = false;
            IsVideoRgb = false;
            IsVideoImage = true;
            IsConverted = true;
        }

        public CaptureHandler(ReadoutsEntity readouts, List<byte[]> vid)
        {
            Readouts = readouts ?? throw new ArgumentNullException(nameof(readouts));
            Frequency = 1f / (Readouts.TimeStamp.ElementAt(1) - Readouts.TimeStamp.ElementAt(0));
            ByteFrames = vid;
            HasVideo = _vid != null || Frames != null || ByteFrames != null;
            ReduceTimeStamp();
            IsSaved = false;
            IsVideoRgb = false;
            IsVideoImage = false;
            IsConverted = true;
        }

        /// <summary>
        /// Wraps a stored capture; its Id and Club are kept, and IsSaved is true.
        /// </summary>
        public CaptureHandler(Capture capture)
        {
            SavedCapture = capture;
            CaptureId = capture.Id;
            Club = capture.Club;
            HandlerFromCaptureCore(capture);
            IsSaved = true;
            IsVideoRgb = true;
            IsVideoImage = true;
            IsConverted = true;
        }

        /// <summary>
        /// Shared setup for stored and file-imported captures. Frame loading uses the first video's
        /// path, and any failure leaves Frames null, which makes HasVideo false.
        /// </summary>
        private void HandlerFromCaptureCore(Capture capture)
        {
            Readouts = capture.ReadoutsEntity;
            Club = capture.Club;
            Frequency = 1f / (Readouts.TimeStamp.ElementAt(1) - Readouts.TimeStamp.ElementAt(0));
            VideoFileName = capture?.Videos?.FirstOrDefault()?.LocalPath;
            try
            {
                Frames = _repo.GetFrames(capture?.Videos?.FirstOrDefault()?.LocalPath).ToList();
            }
            catch { }
            ReduceTimeStamp();
            HasVideo = _vid != null || Frames != null;
        }

        public string Club { get; set; }

        public string VideoFileName { get; private set; }

        public Capture SavedCapture { get; }
        public SyvatroMeasurement SyvatroMeasurement { get; set; }

        /// <summary>
        /// The per-sample list must already be built by GetListOfSingulars or CountOfSingulars.
        /// </summary>
        public SingleScanReadouts GetSingularByIndex(int index)
        {
            return _listOfSingulars[index];
        }

        /// <summary>
        /// Needs an exact float match against the zero-based timestamps. If no match is found,
        /// IndexOf returns -1 and the indexer throws.
        /// </summary>
        public SingleScanReadouts GetSingularByTimeStamp(float timeStamp)
        {
            var i = Array.IndexOf(Readouts.TimeStamp, timeStamp);
            return GetSingularByIndex(i);
        }
        
        /// <summary>
        /// Writes the layout ImportCore reads into a temporary GUID folder under local application
        /// data. Frames are written as 0.jpg, 1.jpg and so on, so frame 100 becomes the thumbnail
        /// on import. The folder is zipped to a sibling ".tmp" file, which is encrypted to
        /// fileName; both temporaries are then deleted.
        /// </summary>
        public void ExportCaldavik(string fileName, int? playerId = null)
        {
            var js = IoC.Get<Helpers.JsonSerializer>();
            string readoutsJson = js.Serialize(this.Readouts);
            
            string guid = Guid.NewGuid().ToString().ToUpper();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), guid);

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            if (SyvatroMeasurement != null)
            {
                string syvatroMeasurementJson = js.Serialize(this.SyvatroMeasurement);
                _repo.SaveFile(Path.Combine(folder, "SyvatroMeasurement.json"), syvatroMeasurementJson);
            }

            if (playerId.HasValue)
            {
                var user = IoC.Get<Interfaces.IUserLogic>().GetPlayer(playerId.Value);
                // Only profile fields are serialized, with no Id or owner, so import resolves the
                // player by Login.
                string userJson = js.Serialize(new
                {
                    user.Address,user.AppVersion,user.AvailableLocal,user.AvailableOnline,user.Birthday,user.Captures,user.CreationDate,user.FirstName,user.Gender,user.GolfLaterality,user.Handedness,user.Height,user.ImpulseLeg,user.LastName,user.Login,user.Phone,user.PhoneCode,user.ShoeSize,user.Weight
                });
                _repo.SaveFile(Path.Combine(folder, "PlayerProfile.json"), userJson);
            }

            _repo.SaveFile(Path.Combine(folder, "Readouts.json"), readoutsJson);

            // Export Video
            if (Frames?.Count > 0)
            {
                int i = 0;
                foreach (var f in Frames)
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(f);
                    using (FileStream fs = new FileStream(Path.Combine(folder, $"{(i++)}.jpg"), FileMode.Create))
                    {
                        encoder.Save(fs);
                    }
                }
            }

            ZipFile.CreateFromDirectory(folder, folder + "tmp.tmp");
            
            _repo.EncryptFile(folder + "tmp.tmp", fileName);
            Directory.Delete(folder, true);
            File.Delete(folder + "tmp.tmp");
        }

        /// <summary>
        /// Writes the per-sample list as CSV with one header row of property names, skipping
        /// properties marked ScriptIgnore. Each value has commas replaced by dots so they don't
        /// split columns, and every line ends with a trailing comma. The list must already be
        /// built.
        /// </summary>
        public void Export(string fileName, string zipName = null)
        {
            var result = new System.Text.StringBuilder();
            var directory = Path.GetDirectoryName(fileName);
            var filenameNoExtension = Path.GetFileNameWithoutExtension(fileName);
            var propinfo = typeof(SingleScanReadouts).GetProperties().Where(p => !Attribute.IsDefined(p, typeof(ScriptIgnoreAttribute))).ToArray();

            foreach (PropertyInfo p in propinfo)
            {
                result.Append(p.Name + ",");
            }

            result.AppendLine();

            foreach(var row in _listOfSingulars)
            {
                foreach(var p in propinfo)
                {
                    if (p != null && !Attribute.IsDefined(p, typeof(ScriptIgnoreAttribute)))
                    {
                        result.Append(p.GetValue(row).ToString().Replace(',', '.') + ",");
                    }
                }
                result.AppendLine();
            }

            // Archive
            if (!String.IsNullOrWhiteSpace(zipName))
                try
                {
                    // Copies zipName next to the CSV under the same base name. Failures, for
                    // example an existing target, are swallowed.
                    File.Copy(zipName, Path.Combine(directory, filenameNoExtension + ".zip"));
                }
                catch { }
            
            _repo.SaveFile(fileName, result.ToString());
        }
        

        /// <summary>
        /// Releases video data but keeps the per-sample list, only clearing each entry's
        /// CameraFrame.
        /// </summary>
        public void Dispose()
        {
            _vid = null;
            if (_listOfSingulars == null)
                return;
            foreach(var e in _listOfSingulars)
            {
                e.CameraFrame = null;
            }
        }

        public IEnumerable<SingleScanReadouts> GetListOfSingulars()
        {
            if (_listOfSingulars == null)
            {
                // One SingleScanReadouts per timestamp; the array is cached in _listOfSingulars.
                _listOfSingulars = Enumerable.Range(0, Readouts.TimeStamp.Count()).Select(CreateSingular).ToArray();
            }
            return _listOfSingulars;
        }

        /// <summary>
        /// For each writable SingleScanReadouts property, the same-named ReadoutsEntity property is
        /// read. A float array yields its element at index, other values are copied whole, and a
        /// missing property gives null.
        /// </summary>
        SingleScanReadouts CreateSingular(int index)
        {
            var propertiesInfo = typeof(SingleScanReadouts).GetProperties();
            var singular = new SingleScanReadouts();

            var recordType = typeof(ReadoutsEntity);
            foreach (var field in propertiesInfo.Where(x => x.CanWrite))
            {
                field.SetValue(singular, GetValue(recordType.GetProperty(field.Name)?.GetValue(Readouts), index));
            }

            if (_vid != null)
            {
                const int width = 800;
                // Buffer is split into 800 equal slices, e.g. 800000 bytes give 1000-byte frames,
                // and index 3 copies bytes 3000 to 3999.
                var frameLength = _vid.Length / width;
                var start = index * frameLength;

                singular.CameraFrame = new byte[frameLength];
                Array.Copy(_vid, start, singular.CameraFrame, 0, frameLength);
            }
            return singular;
        }

        void ReduceTimeStamp()
        {
            // Subtraction runs in decimal and is cast back to float, e.g. 10.5 and 10.504 become 0
            // and 0.004. Repeat calls change nothing since the first value is already zero.
            var timeOffset = (decimal)Readouts.TimeStamp.ElementAt(0);
            Readouts.TimeStamp = Readouts.TimeStamp.Select(x => (float)((decimal)x - timeOffset)).ToArray();
        }

        /// <summary>
        /// Arrays shorter than the timestamp list yield 0 for missing indices instead of throwing.
        /// </summary>
        object GetValue(object obj, int index)
        {
            if (obj is float[] arr)
                return index < arr.Length ? arr[index] : 0.0f;
            return obj;
        }
    }
}
