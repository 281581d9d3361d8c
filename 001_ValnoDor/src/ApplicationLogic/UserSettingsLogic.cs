/*
 * Stores and updates a user's local settings through the injected repository. CreateForUser builds
 * the default graph: a settings row, unit and layout rows that share its Id, and live and replay
 * layouts of four charts with their series. GetOrCreateForUser either returns that graph, builds
 * it, or deletes and rebuilds it. Most other methods write one group of fields as a partial
 * anonymous-object update, and some also copy the new values into the settings held by the
 * IoC-resolved AuthenticatableUser. The rest reads and rewrites the force plate device XML file,
 * and moves capture files when the capture folder changes, keeping the registry value, the app
 * setting and the stored paths in step.
 */
using ValnoDor.Models.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using System.IO;
using ValnoDor.Models;
using SelviVel.Dictionaries;
using static ValnoDor.Models.ForcePlateSettings;
using Caliburn.Micro;

namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// Exported under both the interface and the concrete type, so MEF can satisfy imports of
    /// either contract.
    /// </summary>
    [Export(typeof(IUserSettingsLogic))]
    [Export(typeof(UserSettingsLogic))]
    public class UserSettingsLogic : IUserSettingsLogic
    {
        private IRepository _repository;

        /// <summary>
        /// MEF builds the class through this constructor and supplies the repository export.
        /// </summary>
        [ImportingConstructor]
        public UserSettingsLogic([Import(typeof(IRepository))] IRepository repository)
        {
            _repository = repository;
        }

        public void UpdateLastSelectedClub(int id, string club)
        {
            // The club name and the ClubType resolved from it are stored together, so the two
            // columns stay consistent.
            var ct = ClubTypeExt.GetClubByName(club);
            _repository.Update<LocalSettings>(new {
                LastSelectedClub = club,
                ClubType = ct
        }, x => x.Id == id);
        }

        public void UpdateSyvatroActiveData(int id, string[] orderedActiveData)
        {
            // Aggregate with no seed throws on an empty sequence, so the empty case is handled
            // first; ["A","B","C"] becomes "A;B;C" and an empty array becomes an empty string.
            _repository.Update<LocalSettings>(new {
                ActiveMeasurementData = orderedActiveData.Any() ? orderedActiveData.Aggregate((x,y)=>x+";"+y) : string.Empty
        }, x => x.Id == id);
        }

        public LocalSettings CreateForUser(int userId)
        {
            // The new settings Id is used as the primary key of the unit and layout rows below,
            // linking each of them one-to-one with this settings row.
            var settings = _repository.Insert(new LocalSettings() { UserId = userId });
            _repository.Insert(new ProfileUnits { Id = settings.Id });
            _repository.Insert(new ChartsUnits { Id = settings.Id });

            _repository.Insert(new LiveLayout { Id = settings.Id });
            _repository.Insert(new ReplayLayout { Id = settings.Id });

            // Only the first chart of each layout is kept, because the series below reach the
            // other charts by adding 1 to 3 to its Id.
            var liveChart1 = _repository.Insert(new Chart() { Order = 0, LiveLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 1, LiveLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 2, LiveLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 3, LiveLayoutId = settings.Id });

            var replayChart1 = _repository.Insert(new Chart() { Order = 0, ReplayLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 1, ReplayLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 2, ReplayLayoutId = settings.Id });
            _repository.Insert(new Chart() { Order = 3, ReplayLayoutId = settings.Id });

            // The series are assigned by Id offset, which relies on the four charts just inserted
            // getting consecutive Ids: order 0 gets Fy, 1 gets Fx, 2 gets Tz and 3 gets Fz, each
            // with Left, Right and Total series.
            _repository.Insert<ChartSeries>(new ChartSeries[] {
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = liveChart1.Id },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = liveChart1.Id },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = liveChart1.Id },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = liveChart1.Id + 1 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = liveChart1.Id + 1 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = liveChart1.Id + 1 },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = liveChart1.Id + 2 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = liveChart1.Id + 2 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = liveChart1.Id + 2 },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = liveChart1.Id + 3 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = liveChart1.Id + 3 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = liveChart1.Id + 3 }
                });

            _repository.Insert<ChartSeries>(new ChartSeries[] {
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = replayChart1.Id },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = replayChart1.Id },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fy, ChartId = replayChart1.Id },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = replayChart1.Id + 1 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = replayChart1.Id + 1 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fx, ChartId = replayChart1.Id + 1 },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = replayChart1.Id + 2 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = replayChart1.Id + 2 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Tz, ChartId = replayChart1.Id + 2 },

                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Left, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = replayChart1.Id + 3 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Right, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = replayChart1.Id + 3 },
                new ChartSeries() { Series = ValnoDor.Models.Chart.Enums.Series.Total, Type = ValnoDor.Models.Chart.Enums.AllTypes.Fz, ChartId = replayChart1.Id + 3 }
                });

            // The settings are read back from the repository, so the caller gets the stored entity
            // and not the bare instance passed to the first insert.
            return _repository.Get<LocalSettings>(settings.Id);
        }

        public LocalSettings Get(int id)
        {
            return _repository.Get<LocalSettings>(id);
        }

        public void UpdateDateTimeFormats(int id, string dateFormat, string timeFormat)
        {
            _repository.Update<LocalSettings>(new {
                DateFormat = dateFormat,
                TimeFormat = timeFormat
        }, x => x.Id == id);
        }

        public void UpdateLateralitySettings(int id, LeftRight defaultLaterality, bool overrideProfileSettings, bool autoSoftwarePlatesReversal, bool allowSoftwarePlatesReversal)
        {

            // The overrideProfileSettings argument is written to the OverrideProfileLaterality
            // column.
            var settings = new {
                AllowSoftwarePlatesReversal = allowSoftwarePlatesReversal,
                AutoSoftwarePlatesReversal = autoSoftwarePlatesReversal,
                DefaultLaterality = defaultLaterality,
                OverrideProfileLaterality = overrideProfileSettings
        };
            _repository.Update<LocalSettings>(settings, x => x.Id == id);
        }

        public void UpdateCursorColorSettings(int id, string color)
        {
            _repository.Update<LocalSettings>(new
            {
                CursorColor = color
            }, x => x.Id == id);
        }

        public void UpdateUnitSettings(int id, DistanceUnit distanceUnitProfile, ForceUnit forceUnitProfile, ShoeSizeUnit shoeSizeUnitProfile, DistanceUnit distanceUnitCharts, ForceUnit forceUnitCharts)
        {
            // One timestamp is taken, so the profile and chart unit rows get the same ChangedAt
            // value.
            var dt = DateTime.UtcNow;
            var profile_settings = new { DistanceUnit = distanceUnitProfile, ForceUnit = forceUnitProfile, ShoeSizeUnit = shoeSizeUnitProfile, ChangedAt = dt };

            _repository.Update<ProfileUnits>(profile_settings, x => x.Id == id);
            // The chart units are also copied into the current user's in-memory settings when they
            // exist, so the running session sees the new chart units before the database row is
            // re-read.
            var settings = IoC.Get<AuthenticatableUser>().Settings;
            if (settings != null)
            {
                settings.ChartsUnits.DistanceUnit = distanceUnitCharts;
                settings.ChartsUnits.ForceUnit = forceUnitCharts;
            }

            var chart_settings = new { DistanceUnit = distanceUnitCharts, ForceUnit = forceUnitCharts, ChangedAt = dt };
            _repository.Update<ChartsUnits>(chart_settings, x => x.Id == id);
        }

        public LocalSettings GetOrCreateForUser(int userId)
        {
            // FirstOrDefault gives null when the user has no settings, and the null-conditional
            // check below then sends that case to CreateForUser.
            var settings = _repository.Get<LocalSettings>(x => x.UserId == userId).FirstOrDefault();

            // A missing row, a missing replay layout or a null chart list all lead to a full
            // default graph being built.
            if (settings?.ReplayLayout?.Charts == null)
            {
                settings = CreateForUser(userId);
            }
            else if (settings.ReplayLayout.Charts.Any(x => x.LiveLayoutId != null && x.ReplayLayoutId != null))
            {
                // Replay-only charts go as well, each chart once.
                var charts = settings.LiveLayout.Charts.Concat(settings.ReplayLayout.Charts).DistinctBy(x => x.Id).ToList();

                // Series are deleted before their charts, and charts before their layouts and
                // settings, so that no row is removed while other rows still point to it.
                foreach (var x in charts.SelectMany(x => x.ChartSeries))
                {
                    _repository.Delete<ChartSeries>(x.Id);
                }

                foreach (var x in charts)
                {
                    _repository.Delete<Chart>(x.Id);
                }

                _repository.Delete<LiveLayout>(settings.Id);
                _repository.Delete<ReplayLayout>(settings.Id);
                _repository.Delete<LocalSettings>(settings.Id);
                settings = CreateForUser(userId);
            }

            // Settings that exist without unit rows get default ProfileUnits and ChartsUnits rows,
            // keyed by the settings Id like those made in CreateForUser.
            if (settings.ProfileUnits == null)
            {
                _repository.Insert(new ProfileUnits { Id = settings.Id });
                _repository.Insert(new ChartsUnits { Id = settings.Id });
            }

            return settings;
        }

        /// <summary>
        /// Unlike the other updates, this one selects rows by UserId, and the integer distance is
        /// stored as a double.
        /// </summary>
        public void UpdateForcePlateSettings(ForcePlateType forcePlateType, DistanceUnit platesDistanceUnit, int distance, int userId)
        {
            _repository.Update<LocalSettings>(
                new
                {
                    ForcePlateType = forcePlateType,
                    PlatesDistanceUnit = platesDistanceUnit,
                    PlatesDistance = (double)distance
                },
                x => x.UserId == userId);
        }

        /// <summary>
        /// Each chart is diffed against its stored copy by series Id. For example, stored series
        /// {1,2,3} against updated {2,3,new} inserts the new one and deletes 1. Series present in
        /// both are left as stored, and the chart rows themselves are not written.
        /// </summary>
        private void _update(List<Chart> updated)
        {
            for (int i = 0; i < updated.Count; i++)
            {
                var existing = _repository.Get<Chart>(updated[i].Id);
                var removed = existing.ChartSeries.Where(x => !updated[i].ChartSeries.Any(z => z.Id == x.Id)).ToList();
                var added = updated[i].ChartSeries.Where(x => !existing.ChartSeries.Any(z => z.Id == x.Id)).ToList();

                foreach (var item in added)
                {
                    _repository.Insert(item);
                }

                foreach (var item in removed)
                {
                    _repository.Delete<ChartSeries>(item.Id);
                }
            }
        }

        /// <summary>
        /// The live charts are synced first, then the replay charts; both layouts must be loaded on
        /// the settings passed in.
        /// </summary>
        public void UpdateSeries(LocalSettings settings)
        {
            _update(settings.LiveLayout.Charts);
            _update(settings.ReplayLayout.Charts);
        }

        public void Update(LocalSettings settings)
        {
            _repository.Update(settings);
        }

        public string[] GetForcePlatesSerialNumbers()
        {
            try
            {
                // The device configuration file sits in a fixed subfolder of the roaming
                // application data folder, which is the same path SetForcePlatesSerialNumbers
                // writes.
                string deviceConfigurationXMLFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALDAVIKForcePlates", "config.xml");
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Devices));
                using (FileStream f = File.OpenRead(deviceConfigurationXMLFilePath))
                {
                    var tempDevices = serializer.Deserialize(f) as Devices;
                    // The first and last devices give the two serial numbers, so a file with a
                    // single device returns its number twice.
                    string sn1 = tempDevices.Device.First().SerialNumber;
                    string sn2 = tempDevices.Device.Last().SerialNumber;
                    return new string[] { sn1, sn2 };
                }
            }
            catch
            {
                // Any failure, such as a missing file, XML that does not parse or an empty device
                // list, is swallowed and a fixed pair of placeholder numbers is returned.
                return new string[] { "0000000", "0000000" };
            }
        }

        /// <summary>
        /// Unlike the getter, this method catches nothing, so a missing or invalid file throws to
        /// the caller.
        /// </summary>
        public void SetForcePlatesSerialNumbers(string sn1, string sn2)
        {
            string deviceConfigurationXMLFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALDAVIKForcePlates", "config.xml");
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Devices));

            Devices deserialized = null;

            // The file is read and its stream closed before it is reopened for writing;
            // FileMode.Create truncates it, so it must already be fully loaded in memory.
            using (FileStream readFs = File.OpenRead(deviceConfigurationXMLFilePath))
            {
                deserialized = serializer.Deserialize(readFs) as Devices;
                deserialized.Device.First().SerialNumber = sn1;
                deserialized.Device.Last().SerialNumber = sn2;
            }

            using (FileStream writeFs = File.Open(deviceConfigurationXMLFilePath, FileMode.Create, FileAccess.Write))
            {
                using (var stringwriter = new StringWriter())
                {
                    // The XML is serialized to a string and loaded into an XmlDocument so that a
                    // namespaced attribute can be set on the root element, which the serializer
                    // alone does not emit here.
                    serializer.Serialize(stringwriter, deserialized);

                    System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                    document.LoadXml(stringwriter.ToString());
                    document.DocumentElement.SetAttribute(
                        "noNamespaceSchemaLocation",
                        "http://www.w3.org/2001/XMLSchema-instance",
                        "DeviceConfiguration.xsd");

                    document.Save(writeFs);
                }
            }
        }

        public void UpdateCameraSettings(int id, bool flipCameraX, bool flipCameraY, bool flipDisplayX, bool flipDisplayY)
        {
            // The flags are copied into the current user's in-memory settings when they exist,
            // then written to the database row with the given Id.
            var localSettings = IoC.Get<AuthenticatableUser>().Settings;
            if (localSettings != null)
            {
                localSettings.ReverseCameraInputVertically = flipCameraY;
                localSettings.ReverseVideoVertically = flipDisplayY;
                localSettings.ReverseVideoHorizontally = flipDisplayX;
                localSettings.ReverseCameraInputHorizontally = flipCameraX;
            }

            _repository.Update<LocalSettings>(
                new { ReverseCameraInputVertically = flipCameraY, ReverseVideoVertically = flipDisplayY, ReverseVideoHorizontally = flipDisplayX, ReverseCameraInputHorizontally = flipCameraX },
                x => x.Id == id
                );
        }

        public void SetSyvatroUnits(int id, LaunchDataDisplayUnit lengthUnit, LaunchDataDisplayUnit velocityUnit)
        {
            _repository.Update<LocalSettings>(new
            {
                LengthUnit = lengthUnit,
                VelocityUnit = velocityUnit
            }, x => x.Id == id);
        }

        public void SetAutoTrigger(int id,bool allowAutotrigger)
        {
            _repository.Update<LocalSettings>(new
            {
                AllowAutoTrigger = allowAutotrigger
            }, x => x.Id == id);
        }

        public void SetBallType(int id, SelviVel.Dictionaries.BallType ball)
        {
            _repository.Update<LocalSettings>(new
            {
                BallType = ball
            }, x => x.Id == id);
        }

       
        /// <summary>
        /// The order matters: MoveCaptureFiles reads the old folder from the app settings, so the
        /// app setting can only be replaced after the files are moved.
        /// </summary>
        public void SetCaptureStorageFolder(string newStorageDirectory)
        {
            AssertRegistryKey();
            string KeyName = "CaptureDataFolder";
            //the default is AppData\Local\CALDAVIKForcePlatesDual3d
            string dir = string.IsNullOrWhiteSpace(newStorageDirectory) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CALDAVIKForcePlatesDual3d") : newStorageDirectory;
            // If the target cannot be created or written, the probe throws here, before the
            // registry, the files or the app setting are changed.
            AssertWritableDirectory(dir);

            GetRegistryKey().SetValue(KeyName, dir);
            MoveCaptureFiles(dir);
            Helpers.Extensions.SetAppSetting(KeyName, dir);
        }
        private void MoveCaptureFiles(string newStorageDirectory)
        {
            // If the new folder equals the current one (a case-sensitive comparison), nothing is
            // moved.
            string currentDirname = System.Configuration.ConfigurationManager.AppSettings["CaptureDataFolder"];
            if (newStorageDirectory.Equals(currentDirname))
                return;

            // Only files whose parent directory matches the current folder, ignoring case, are
            // moved; files stored elsewhere keep their paths.
            bool isInCurrentDir(string path) => string.Equals(System.IO.Path.GetDirectoryName(path), currentDirname, StringComparison.InvariantCultureIgnoreCase);
            //get capture file paths and Ids from db
            var allVideoCaptureFiles =
                _repository
                .Get<Video>()
                .ToDictionary(v => v.Id, v => v.LocalPath)
                .Where(vid => isInCurrentDir(vid.Value));

            var allThumbnailCaptureFiles =
                _repository
                .Get<Capture>()
                .ToDictionary(c => c.Id, c => c.Thumbnail)
                .Where(capture => isInCurrentDir(capture.Value));


            // Each file is moved and then its stored path is updated, one at a time, so a failure
            // partway leaves earlier files moved and recorded and later ones untouched.
            foreach (var file in allVideoCaptureFiles)
            {
                var filename = Path.GetFileName(file.Value);
                var newPath = Path.Combine(newStorageDirectory, filename);
                File.Move(file.Value, newPath);
                _repository.Update<Video>(new { LocalPath = newPath }, vid => vid.Id == file.Key);
            }

            foreach (var file in allThumbnailCaptureFiles)
            {
                var filename = Path.GetFileName(file.Value);
                var newPath = Path.Combine(newStorageDirectory, filename);
                File.Move(file.Value, newPath);
                _repository.Update<Capture>(new { Thumbnail = newPath }, capture => capture.Id == file.Key);
            }
        }
        /// <summary>
        /// Creates the directory if needed, then proves it is writable by writing and deleting a
        /// small temporary file; any IO exception goes to the caller.
        /// </summary>
        private static void AssertWritableDirectory(string dirPath)
        {
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

            var filePath = "._TEMP_.tmp";
            filePath = Path.Combine(dirPath, filePath);
            // The probe content is arbitrary; only the success of the write and the delete
            // matters.
            var probeBytes = new byte[] { 0x53, 0x32, 0x4D, 0x46, 0x50, 0x33, 0x44, 0x5F, 0x4A, 0x4D, 0x52 };
            File.WriteAllBytes(filePath, probeBytes);
            File.Delete(filePath);
        }

        /// <summary>
        /// Creates the vendor and product subkeys under HKCU\Software only when GetRegistryKey
        /// finds no key, so existing values are not touched.
        /// </summary>
        private static void AssertRegistryKey()
        {
            if (GetRegistryKey() == null)
            {
                Microsoft.Win32.Registry.CurrentUser
                .OpenSubKey(@"Software", true)
                .CreateSubKey("MelbeLix")
                .CreateSubKey("Dual Force Plates 3d");
            }
        }
        /// <summary>
        /// Each level is opened with a null-conditional operator, so a missing subkey returns null
        /// instead of throwing; only the last key is opened writable, because SetValue is called on
        /// it.
        /// </summary>
        private static Microsoft.Win32.RegistryKey GetRegistryKey()
        {
            return Microsoft.Win32.Registry.CurrentUser?.OpenSubKey(@"Software",false)?.OpenSubKey("MelbeLix",false)?.OpenSubKey("Dual Force Plates 3d",true);
        }

        /// <summary>
        /// Updates only the optimal zone flag on the settings row with the given Id.
        /// </summary>
        public void UpdateOptimalZoneSettings(int id, bool isEnabled)
        {
            _repository.Update<LocalSettings>(new { IsOptimalZoneEnabled = isEnabled}, settings=>settings.Id== id);
        }
    }
}
