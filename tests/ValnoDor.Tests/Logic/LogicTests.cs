/*
 * Tests the application logic that runs without WPF against the shared Repository database: user
 * settings and their layouts, moving the capture folder, unit conversion, markers, the LiteDB
 * archive, foot angles, camera synchronisation, the generic Timer and LaunchMonitorManager talking
 * to the Device. Each test makes its own users with GUID logins, so rows left by other tests or
 * runs do not interfere. Private members are reached by reflection where a test needs state it
 * cannot reach publicly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using LaunchMonitorDevice;
using LiteDB;
using Microsoft.Win32;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.DataProvider;
using ValnoDor.Models;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using Xunit;

namespace ValnoDor.Tests.Logic
{
    using Capture = ValnoDor.Models.Entities.Capture;
    using Units = global::SelviVel.Dictionaries.LaunchDataDisplayUnit;
    using Monitor = global::SelviVel.LaunchMonitor;

    // CaptureLogic, CaptureHandler (CSV export, import) and Player load WPF types, which Mono lacks.
    public class LogicTests
    {
        /// <summary>
        /// One repository per test instance, all over the same database.
        /// </summary>
        readonly Repository _repository = new Repository();

        /// <summary>
        /// A GUID login keeps each user unique in the shared database.
        /// </summary>
        User NewUser() => _repository.Insert(new User { Login = Guid.NewGuid() + "@test.example", FirstName = "Ann", LastName = "Lee" });

        [Fact]
        public void UserSettings_EachUpdateIsStoredAndReadBack()
        {
            var logic = new UserSettingsLogic(_repository);
            var settings = logic.GetOrCreateForUser(NewUser().Id);
            // A new settings row comes with a live layout of 4 charts.
            Assert.Equal(4, settings.LiveLayout.Charts.Count);

            logic.UpdateLastSelectedClub(settings.Id, "Wood 3");
            logic.UpdateSyvatroActiveData(settings.Id, new[] { "Carry", "Total" });
            logic.UpdateLateralitySettings(settings.Id, LeftRight.Left, true, true, true);
            logic.UpdateCursorColorSettings(settings.Id, "#FF0000");
            // This one is keyed by the user id, unlike the other updates, which take the settings
            // id.
            logic.UpdateForcePlateSettings(ForcePlateType.Kistler9260AA3, DistanceUnit.Centimeters, 12, settings.UserId);
            logic.SetSyvatroUnits(settings.Id, Units.Meters, Units.MetersPerSecond);
            logic.SetAutoTrigger(settings.Id, true);
            logic.SetBallType(settings.Id, global::SelviVel.Dictionaries.BallType.Soft);
            logic.UpdateOptimalZoneSettings(settings.Id, true);

            var stored = logic.GetOrCreateForUser(settings.UserId);
            Assert.Equal(settings.Id, stored.Id);
            Assert.Equal("Wood 3", stored.LastSelectedClub);
            // The club name "Wood 3" is also stored as ClubType Wood3.
            Assert.Equal(global::SelviVel.Dictionaries.ClubType.Wood3, stored.ClubType);
            // The list of active data is stored as one string joined with ';'.
            Assert.Equal("Carry;Total", stored.ActiveMeasurementData);
            Assert.True(stored.OverrideProfileLaterality && stored.AllowSoftwarePlatesReversal);
            Assert.Equal("#FF0000", stored.CursorColor);
            Assert.Equal(ForcePlateType.Kistler9260AA3, stored.ForcePlateType);
            Assert.Equal(12, stored.PlatesDistance);
            Assert.Equal(Units.Meters, stored.LengthUnit);
            Assert.True(stored.AllowAutoTrigger && stored.IsOptimalZoneEnabled);
            Assert.Equal(global::SelviVel.Dictionaries.BallType.Soft, stored.BallType);
        }

        [Fact]
        public void UserSettings_LayoutsSharingChartsAreRebuilt()
        {
            var logic = new UserSettingsLogic(_repository);
            NewUser();
            var old = logic.GetOrCreateForUser(NewUser().Id);
            // Points every chart at the old settings id as both its live and replay layout, so the
            // two layouts share their charts.
            foreach (var chart in old.LiveLayout.Charts.Concat(old.ReplayLayout.Charts))
                _repository.Update<Chart>(new { LiveLayoutId = old.Id, ReplayLayoutId = old.Id }, x => x.Id == chart.Id);

            // Finding shared charts, GetOrCreateForUser drops the old settings and builds new ones
            // with their own charts.
            var rebuilt = logic.GetOrCreateForUser(old.UserId);

            Assert.NotEqual(old.Id, rebuilt.Id);
            Assert.Null(logic.Get(old.Id));
            Assert.Equal(4, rebuilt.ReplayLayout.Charts.Count);
        }

        [Fact]
        public void UserSettings_CaptureFolderMovesFilesAndRows()
        {
            var folder = ConfigurationManager.AppSettings["CaptureDataFolder"];
            // The name has no extension; the .vid and .jpg files are made from it.
            var name = Path.Combine(Directory.CreateDirectory(folder).Name, Guid.NewGuid().ToString());
            File.WriteAllText(name + ".vid", "vid");
            File.WriteAllText(name + ".jpg", "jpg");
            var user = NewUser();
            // The capture holds the thumbnail path and one video path, both of which must move.
            var capture = _repository.Insert(new Capture { UserId = user.Id, PlayerId = user.Id, Thumbnail = name + ".jpg", Videos = new List<Video> { new Video { LocalPath = name + ".vid" } } });
            // Saved with no video: no files.
            _repository.Insert(new Capture { UserId = user.Id, PlayerId = user.Id });
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            var logic = new UserSettingsLogic(_repository);
            // Moves the capture files into dir and rewrites the stored paths, taking the capture
            // with no files along without error.
            logic.SetCaptureStorageFolder(dir);

            var moved = _repository.Get<Capture>(capture.Id);
            // The stored path becomes dir plus the old file name: e.g. <guid>.jpg ends up as
            // dir\<guid>.jpg.
            Assert.Equal(Path.Combine(dir, Path.GetFileName(name) + ".jpg"), moved.Thumbnail);
            Assert.True(File.Exists(moved.Thumbnail) && File.Exists(moved.Videos.Single().LocalPath) && !File.Exists(name + ".vid"));
            // Moves everything back so later tests find the configured folder.
            logic.SetCaptureStorageFolder(folder);
        }

        [Fact]
        public void Units_HeightAndWeightConvertBothWays()
        {
            // 180 cm is 70.87 inches, which is 5 feet and 10.87 inches, shown rounded as 5′ 10.9″.
            Assert.Equal("5′ 10.9″", UnitsSystemsConverter.GetHeightString(180, DistanceUnit.Inches));
            Assert.Equal(180, UnitsSystemsConverter.GetMetricHeight(1800, DistanceUnit.Millimeters));
            // 70 kg times about 2.2046 gives 154.32 lb, and the next line turns it back to 70.
            Assert.Equal(154.32, UnitsSystemsConverter.GetWeight(70, ForceUnit.Pounds));
            Assert.Equal(70, UnitsSystemsConverter.GetMetricWeight(154.32, ForceUnit.Pounds));
        }

        [Fact]
        public void Markers_AreSetMovedHiddenAndCleared()
        {
            var logic = new MarkersLogic(_repository);
            var type = logic.AddMarkerType("Top " + Guid.NewGuid());
            var user = NewUser();
            var capture = _repository.Insert(new Capture { UserId = user.Id, PlayerId = user.Id });
            // Builds the single marker of this type at the given frame, as a replay sends it.
            List<Marker> At(int frame) => new List<Marker> { new Marker { MarkerTypeId = type.Id, CaptureId = capture.Id, FrameIndex = frame } };

            logic.UpdateCaptureMarkers(At(10), capture.Id);
            Assert.Equal(10, logic.GetMarkersForCapture(capture.Id).Single().FrameIndex);
            // A second update replaces the first marker instead of adding one.
            logic.UpdateCaptureMarkers(At(20), capture.Id);
            Assert.Equal(20, logic.GetMarkersForCapture(capture.Id).Single().FrameIndex);
            // Switching the type off hides its markers from GetMarkersForCapture.
            logic.ToggleMarkerType(type.Name, false);
            Assert.Empty(logic.GetMarkersForCapture(capture.Id));
            // A replay opened before the type was switched off still sends its marker.
            logic.UpdateCaptureMarkers(At(20), capture.Id);
            // While the type is off, a null update leaves its stored marker in place, so it
            // reappears at frame 20 when switched back on.
            logic.UpdateCaptureMarkers(null, capture.Id);
            logic.ToggleMarkerType(type.Name, true);
            Assert.Equal(20, logic.GetMarkersForCapture(capture.Id).Single().FrameIndex);
            // With the type on, a null update removes the marker from the database itself.
            logic.UpdateCaptureMarkers(null, capture.Id);
            Assert.Empty(_repository.Get<Marker>(x => x.CaptureId == capture.Id));
        }

        [Fact]
        public void Archive_ListsExportsDeletesAndMoves()
        {
            // Mono does not reload appSettings after a save, so the archive starts in the folder
            // this process read at start, and the registry is set to match.
            var folder = Directory.CreateDirectory(ConfigurationManager.AppSettings["ArchiveDataFolder"]).FullName;
            // ArchiveLogic reads the archive folder from the registry, so the registry is set to
            // the same folder.
            Registry.CurrentUser.CreateSubKey(@"Software\MelbeLix\Dual Force Plates 3d").SetValue("ArchiveDataFolder", folder);
            // Built by reflection from the type name, with the repository and null as its two
            // constructor arguments.
            var archive = (IArchiveLogic)Activator.CreateInstance(typeof(IArchiveLogic).Assembly.GetType("ValnoDor.ApplicationLogic.ArchiveLogic"), _repository, null);
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var login = Guid.NewGuid() + "@test.example";

            // What ArchiveCapture stores: the replay file, its thumbnail and one row each.
            var replay = Path.Combine(dir, "_arch.s2mfp");
            var thumbnail = Path.Combine(dir, "thumb");
            File.WriteAllText(replay, "replay");
            File.WriteAllText(thumbnail, "jpg");
            int id;
            // Writes the rows directly into archive.s2mfpa in the archive folder, as archiving a
            // capture would.
            using (var db = new LiteDatabase(Path.Combine(folder, "archive.s2mfpa")))
            {
                id = db.GetCollection<ArchivedCapture>().Insert(new ArchivedCapture { Description = "swing", ReplayPath = replay, Thumbnail = thumbnail });
                db.GetCollection<ArchivedUser>().Insert(new ArchivedUser { CaptureId = id, Login = login });
            }

            var group = archive.GetUsersGroups().Single(x => x.Key.Login == login);
            Assert.Equal("swing", archive.GetUsersCaptures(group.ToArray()).Single().Description);
            // Exporting copies the replay file as it is to the given path.
            archive.ExportArchivedCapture(id, Path.Combine(dir, "out.s2mfp"));
            Assert.Equal("replay", File.ReadAllText(Path.Combine(dir, "out.s2mfp")));
            // Deleting removes both rows and the replay and thumbnail files.
            archive.DeleteArchivedCapture(id);
            Assert.DoesNotContain(archive.GetUsers(), x => x.Login == login);
            Assert.False(File.Exists(replay) || File.Exists(thumbnail));

            // Onto another archive only when told to override it.
            File.WriteAllText(Path.Combine(dir, "archive.s2mfpa"), "other");
            // Refused while dir already holds an archive file, and the folder stays as it was.
            Assert.Throws<InvalidOperationException>(() => archive.SetArchiveStorageFolder(dir));
            Assert.Equal(folder, archive.GetArchiveStorageFolder());
            // With override set, the archive file moves to dir, replacing the one there.
            archive.SetArchiveStorageFolder(dir, true);
            Assert.True(File.Exists(Path.Combine(dir, "archive.s2mfpa")) && !File.Exists(Path.Combine(folder, "archive.s2mfpa")));
            Assert.Equal(dir, archive.GetArchiveStorageFolder());
            // The new folder is also saved in the program's configuration file.
            Assert.Equal(dir, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ArchiveDataFolder"].Value);
            // Moves the archive back so later runs start where the configuration points.
            archive.SetArchiveStorageFolder(folder);
        }

        [Fact]
        public void FeetSynchronizer_SplitsEachFootAtItsOwnCount()
        {
            float[] Fz(params float[] v) => v;
            var sample = new ReadoutsEntity
            {
                SensorX1 = -200, SensorX2 = 200, SensorY1 = 200, SensorY2 = -200,
                // Left foot: 4 samples along the Y axis; right foot: 2 samples along the diagonal.
                Left_raw_Fz1 = Fz(1, 2, 3, 4), Left_raw_Fz2 = Fz(1, 2, 3, 4), Left_raw_Fz3 = Fz(1, 1, 1, 1), Left_raw_Fz4 = Fz(1, 1, 1, 1),
                Right_raw_Fz1 = Fz(1, 1), Right_raw_Fz2 = Fz(3, 1), Right_raw_Fz3 = Fz(1, 1), Right_raw_Fz4 = Fz(1, 3),
            };

            var feet = new FeetSynchronizer(sample);

            // The left path runs along Y, giving 0°; the right one runs diagonally, giving -45°,
            // each from its own sample count.
            Assert.Equal(0, feet.AngleLeft, 3);
            Assert.Equal(-45, feet.AngleRight, 3);
        }

        [Fact]
        public void DataSynchronizer_PicksTheNearestFrame()
        {
            var frames = new[] { 0L, 1250000, 2500000 }.Select(t => new CameraFrame { TimeStamp = t }).ToList();

            // Each readout time is matched to the nearest camera frame, and here each of the three
            // frames is picked once, in order.
            var synced = frames.SynchronizeCamera(new ReadoutsEntity { TimeStamp = new[] { 0f, 0.009f, 0.02f } }).ToList();

            Assert.Equal(new[] { 0L, 1250000, 2500000 }, synced.Select(x => x.TimeStamp));
        }

        [Fact]
        public void Timer_CallsBackWithTheArgumentEachPeriod()
        {
            var calls = new List<string>();
            // Period of 20 ms; each call passes NextCallbackArg and the owner given here.
            var timer = new Timer<string, LogicTests>(this, 20) { NextCallbackArg = "frame", Callback = (arg, owner) => { lock (calls) calls.Add(arg); } };

            var clock = System.Diagnostics.Stopwatch.StartNew();
            timer.StartTimer();
            while (calls.Count < 5 && clock.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
            timer.Stop();

            // Five calls, and never more than one per period (a call may come 2 ms early).
            lock (calls) Assert.InRange(calls.Count, 5, clock.ElapsedMilliseconds / 18 + 1);
            Assert.All(calls, x => Assert.Equal("frame", x));
        }

        /// <summary>
        /// Collects each notification as "level: message"; the lock is there because notifications
        /// can come from other threads.
        /// </summary>
        class Notifier : INotifier
        {
            public readonly List<string> Messages = new List<string>();
            public void Notify(string title, string message, NotificationLevel level) { lock (Messages) Messages.Add(level + ": " + message); }
            public void Notify(string message, NotificationLevel level) => Notify(null, message, level);
            public void Dispose() { }
        }

        [Fact]
        public async Task LaunchMonitorManager_SendsBallAndTracksShots()
        {
            using (var device = new Device())
            {
                // Points the monitor class's static discovery address and host name at the Device
                // on the loopback address.
                Monitor.DiscoveryEndPoint = device.DiscoveryEndPoint;
                Monitor.LocalHostName = "127.0.0.1";
                var user = new AuthenticatableUser(null, null);
                // The user was built without logic or settings, so the private settings field is
                // set directly to give the ball type Soft.
                typeof(AuthenticatableUser).GetField("_settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(user, new LocalSettings { BallType = global::SelviVel.Dictionaries.BallType.Soft });
                var monitor = new Monitor();
                var manager = new LaunchMonitorManager(monitor, user, new Notifier());
                var started = new List<Guid>();
                var completed = new List<Guid>();
                manager.TrackStarted += (s, id) => started.Add(id);
                manager.TrackCompleted += (s, id) => completed.Add(id);
                manager.Init();

                await monitor.Login("Coach");
                // Shoot returns the shot's id, which the manager's events and lookups use.
                var shot = device.Shoot(60, 1);

                // Polls at most 100 times 50 ms, about 5 s, until the shot is complete and the
                // monitor reports the Soft ball.
                for (var i = 0; i < 100 && (!manager.IsComplete(shot) || monitor.SetupStatus?.Conditions.BallType != global::SelviVel.Dictionaries.BallType.Soft); i++)
                    Thread.Sleep(50);
                Assert.Equal(new[] { shot }, started);
                Assert.Equal(new[] { shot }, completed);
                Assert.True(manager.IsComplete(shot));
                Assert.Equal(global::SelviVel.Dictionaries.BallType.Soft, monitor.SetupStatus.Conditions.BallType);

                // Data before any state of its shot, then a newer Complete shot whose data has not come yet
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // Calls the private handlers directly: data for a shot never seen, then a Complete
                // state for a newer shot with no data.
                typeof(LaunchMonitorManager).GetMethod("SetMeasurement", flags).Invoke(manager, new object[] { new global::SelviVel.Models.Measurement.LaunchData { Id = Guid.NewGuid() } });
                typeof(LaunchMonitorManager).GetMethod("SetTrackerState", flags).Invoke(manager, new object[] { Guid.NewGuid(), global::SelviVel.Dictionaries.TrackerState.TrackComplete });
                // Neither call changes the latest measurement, which is still the first shot's.
                Assert.Same(manager.GetMeasurement(shot), manager.GetLatestMeasurement());
                await monitor.Logout();
            }
        }
    }
}
