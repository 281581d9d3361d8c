/*
 * Keeps an archive of captures outside the main store: a LiteDB file plus exported replay and
 * thumbnail files in one folder, whose path is kept in the current user's registry and mirrored
 * into the app settings. The constructor makes sure a folder is recorded, falling back to a
 * default under local application data. ArchiveCapture exports a live capture through the capture
 * logic and records it together with a copy of its player, and RestoreCapture imports it back for
 * the signed-in user. Each query opens the database file for that call only, and changing the
 * folder moves the database file before the new path is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using LiteDB;
using Microsoft.Win32;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.Models;
using ValnoDor.Models.Archive;
using ValnoDor.Models.Entities;
using BsonMapper = ValnoDor.ApplicationLogic.Mapping.ExtendedMapper;

namespace ValnoDor.ApplicationLogic
{
    [Export(typeof(ArchiveLogic))]
    [Export(typeof(IArchiveLogic))]
    internal partial class ArchiveLogic : IArchiveLogic
    {
        private const string ArchiveName = "archive.s2mfpa";
        private const string KeyName = "ArchiveDataFolder";
        private readonly IRepository _repository;
        private readonly ICaptureLogic _captureLogic;


        /// <summary>
        /// Resolved from the container on every access, so it reflects whoever is signed in at the
        /// time of the call.
        /// </summary>
        AuthenticatableUser CurrentUser => IoC.Get<AuthenticatableUser>();

        /// <summary>
        /// Built from the app setting, while DbLocation reads the registry; SetArchiveStorageFolder
        /// and EnsureDbPath write both so the two point at the same folder.
        /// </summary>
        public string DbPath => Path.Combine(System.Configuration.ConfigurationManager.AppSettings[KeyName], ArchiveName);

        public string DbLocation => GetArchiveStorageFolder();

        public bool ShowDefaultDirectoryWarning
        {
            get
            {
                AssertRegistryKey();
                bool parsed;
                // A bool passed to SetValue is stored as its string form, such as "True", which
                // TryParse reads back; a missing or unparsable value yields true.
                if (bool.TryParse(GetRegistryKey().GetValue(nameof(ShowDefaultDirectoryWarning)) as string, out parsed))
                {
                    return parsed;
                }
                return true;
            }
            set
            {
                AssertRegistryKey();
                GetRegistryKey().SetValue(nameof(ShowDefaultDirectoryWarning), value);
            }
        }

        public bool IsDirectoryDefault
        {
            get
            {
                var defaultMainDir =
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "CALDAVIKForcePlatesArchive");
                // Plain ordinal comparison, so a recorded path differing only in case or in a
                // trailing separator does not count as the default.
                return string.Equals(defaultMainDir, DbLocation);
            }

        }

        [ImportingConstructor]
        public ArchiveLogic([Import]IRepository repository, [Import]ICaptureLogic captureLogic)
        {
            // Runs before the fields are set; it only touches the registry and app settings.
            EnsureDbPath();

            _repository = repository;
            _captureLogic = captureLogic;
        }

        private void EnsureDbPath ()
        {
            // First run: no folder is recorded yet, so the default folder is chosen and recorded.
            if (GetArchiveStorageFolder() == null)
            {
                SetArchiveStorageFolder(null);
            }

            // Copies the registry value into the app setting so DbPath resolves to the same folder
            // as DbLocation.
            Helpers.Extensions.SetAppSetting(KeyName, GetArchiveStorageFolder());
        }

        public void SetArchiveStorageFolder(string newStorageDirectory, bool @override = false)
        {
            AssertRegistryKey();
            // Compares the combined file paths as strings, so choosing the current folder again
            // changes nothing.
            if (System.Configuration.ConfigurationManager.AppSettings[KeyName] != null && !string.IsNullOrWhiteSpace(newStorageDirectory))
            {
                var arch1 = Path.Combine(System.Configuration.ConfigurationManager.AppSettings[KeyName], ArchiveName);
                var arch2 = Path.Combine(newStorageDirectory, ArchiveName);

                //files are the same
                if (arch1 == arch2)
                {
                    return;
                }
            }
            if (string.IsNullOrWhiteSpace(newStorageDirectory))
            {
                // An empty argument means "reset to default", which is allowed to replace an
                // archive already in the default folder.
                @override = true;
                ShowDefaultDirectoryWarning = true;
            }


            var dirPath = (!string.IsNullOrWhiteSpace(newStorageDirectory))
                ? newStorageDirectory
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CALDAVIKForcePlatesArchive");

            // Throws before anything is moved or recorded if the folder cannot be created or
            // written.
            AssertWritableDirectory(dirPath);

            if (System.Configuration.ConfigurationManager.AppSettings[KeyName] != null)
            {
                // Must run before the app setting is updated, because MoveArchive finds the
                // current file through DbPath. When no app setting exists, there is no current
                // file to move.
                MoveArchive(dirPath, @override);
            }

            GetRegistryKey().SetValue(KeyName, dirPath);
            Helpers.Extensions.SetAppSetting(KeyName, dirPath);
        }

        public string GetArchiveStorageFolder()
        {
            AssertRegistryKey();
            return GetRegistryKey().GetValue(KeyName) as string;
        }

        public void ArchiveCapture(int activeCaptureId, bool deleteOriginal = true)
        {
            // The GUID keeps each exported replay name unique inside the shared archive folder.
            var newFileGuid = $"_arch.{Guid.NewGuid().ToString().ToUpper()}.s2mfp";
            var exportFileName = Path.Combine(DbLocation, newFileGuid);
            _captureLogic.ExportCapture(exportFileName, activeCaptureId);
            var activeCapture = _captureLogic.GetCapture(activeCaptureId);

            using (var db = new LiteDatabase(DbPath))
            {
                var newThumbGuid = $"{Guid.NewGuid().ToString()}";

                // The thumbnail is copied, not moved, so the live capture keeps its own file until
                // DeleteCapture runs.
                File.Copy(
                    activeCapture.Thumbnail,
                    Path.Combine(DbLocation, newThumbGuid));

                var archivedCap = new ArchivedCapture()
                {
                    Club = activeCapture.Club,
                    CreationDate = activeCapture.CreationDate,
                    Description = activeCapture.Description,
                    ReplayPath = exportFileName,
                    Thumbnail = Path.Combine(DbLocation, newThumbGuid)
                };

                var col = db.GetCollection<ArchivedCapture>();

                var res = col.Insert(archivedCap);
                col.EnsureIndex(x => x.Id);

                // Each archived capture gets its own copy of the player, so a player archived
                // twice appears as two ArchivedUser rows; GetUsersGroups merges them by Login.
                var archivedUser = BsonMapper.Map<User, ArchivedUser>(activeCapture.Player);

                archivedUser.CaptureId = (int)res;
                // Resetting Id to 0 lets LiteDB assign a fresh id instead of reusing the live
                // user's id.
                archivedUser.Id = 0;

                var col2 = db.GetCollection<ArchivedUser>();
                col2.Insert(archivedUser);
                col2.EnsureIndex(x => x.Id);
            }

            // The original is deleted only after the export, the thumbnail copy and both inserts
            // have succeeded.
            if (deleteOriginal)
            {
                _captureLogic.DeleteCapture(activeCaptureId);
            }

        }

        public void ExportArchivedCapture(int archivedCaptureId, string targetFilename)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                var col = db.GetCollection<ArchivedCapture>();
                var x = col.FindById(archivedCaptureId);

                File.Copy(x.ReplayPath, targetFilename);
            }
        }
        public void DeleteArchivedCapture(int archivedCaptureId)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                var capColl = db.GetCollection<ArchivedCapture>();
                var usrColl = db.GetCollection<ArchivedUser>();

                // The record is read first because its file paths are still needed after the rows
                // are deleted; the id must exist.
                var cap = capColl.FindById(archivedCaptureId);

                // Removes the player copy linked to this capture before the capture row itself.
                usrColl.DeleteMany(x => x.CaptureId == archivedCaptureId);
                capColl.Delete(archivedCaptureId);

                File.Delete(cap.ReplayPath);
                File.Delete(cap.Thumbnail);
            }
        }

        public ArchivedCapture GetCapture(int archivedCaptureId)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                return db.GetCollection<ArchivedCapture>().FindById(archivedCaptureId);
            }
        }

        public ArchivedUser GetUser(int archivedUserId)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                return db.GetCollection<ArchivedUser>().FindById(archivedUserId);
            }
        }

        public List<ArchivedUser> GetUsers()
        {
            using (var db = new LiteDatabase(DbPath))
            {
                return db.GetCollection<ArchivedUser>().FindAll().ToList();
            }
        }

        /// <summary>
        /// Maps archived user ids to their CaptureId values, then returns the captures with those
        /// ids; an empty argument yields an empty list. ToList runs the query while the database is
        /// still open.
        /// </summary>
        public List<ArchivedCapture> GetUsersCaptures(params int[] archivedUserId)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                var captureIds = db.GetCollection<ArchivedUser>().Find(x => archivedUserId.Contains(x.Id)).Select(x => x.CaptureId);

                return db.GetCollection<ArchivedCapture>().Find(x => captureIds.Contains(x.Id)).ToList();
            }
        }

        /// <summary>
        /// Treats archived user copies with the same Login as one player.
        /// </summary>
        class UserComparer : IEqualityComparer<ArchivedUser>
        {
            public bool Equals(ArchivedUser x, ArchivedUser y)
            {
                return x.Login.Equals(y.Login);
            }

            public int GetHashCode(ArchivedUser obj)
            {
                return obj.Login.GetHashCode();
            }
        }
        /// <summary>
        /// Example: rows with Login "a" and Ids 3 and 7 become one key (the first row) with values
        /// 3 and 7. ToLookup materializes the result before the database is closed.
        /// </summary>
        public ILookup<ArchivedUser, int> GetUsersGroups()
        {
            using (var db = new LiteDatabase(DbPath))
            {
                return db.GetCollection<ArchivedUser>().FindAll().ToLookup(x => x, x => x.Id, new UserComparer());
            }
        }

        public void RestoreCapture(int archivedCaptureId, bool deleteArchived = true)
        {
            var x = GetCapture(archivedCaptureId);

            // The replay is imported as a new capture, with the signed-in user's id passed in both
            // positions.
            var newCapture = CaptureHandler.Import(x.ReplayPath, CurrentUser.Current.Id, CurrentUser.Current.Id);

            _captureLogic.UpdateComment(newCapture.Id, x.Description);
            // Carries the archived CreationDate over to the newly imported capture.
            _repository.Update<Capture>(new { x.CreationDate }, c => c.Id == newCapture.Id);

            if (deleteArchived)
            {
                DeleteArchivedCapture(archivedCaptureId);                    
            }
        }

        /// <summary>
        /// Moves the archive database into dirPath. An archive already there throws
        /// InvalidOperationException unless @override is set; the same file is left where it is.
        /// </summary>
        private void MoveArchive(string dirPath, bool @override)
        {
            var target = Path.Combine(dirPath, ArchiveName);
            // Paths are compared in full form and without regard to case. A missing source file
            // means there is nothing to move.
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(DbPath), StringComparison.OrdinalIgnoreCase) || !File.Exists(DbPath))
                return;
            if (File.Exists(target) && !@override)
                throw new InvalidOperationException("Another archive already exists in " + dirPath);
            // The existing target is removed first because File.Move fails when the destination
            // already exists.
            File.Delete(target);
            File.Move(DbPath, target);
        }

        private static void AssertWritableDirectory(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // Probe file: writing and then deleting it proves write access; any IO exception
            // reaches the caller.
            var tempFilePath = "._TEMP_.tmp";
            tempFilePath = System.IO.Path.Combine(dirPath, tempFilePath);

            File.WriteAllBytes(tempFilePath, new byte[] { 83, 50, 77, 70, 80, 51, 68, 95, 74, 77, 82 });
            File.Delete(tempFilePath);
        }

        private static void AssertRegistryKey()
        {
            // Creates each missing level of the chain under Software; CreateSubKey also opens
            // levels that already exist.
            if (GetRegistryKey() == null)
            {
                var sw = Registry.CurrentUser.OpenSubKey("Software", true);

                var caldavik = sw.CreateSubKey("MelbeLix");

                var fp = caldavik.CreateSubKey("Dual Force Plates 3d");
            }
        }

        private static RegistryKey GetRegistryKey()
        {
            // Returns null if any level is missing; the last key is opened writable so values can
            // be set on it.
            return Registry.CurrentUser?.OpenSubKey("Software", false)?.OpenSubKey("MelbeLix", false)?.OpenSubKey("Dual Force Plates 3d", true);
        }
    }
}
