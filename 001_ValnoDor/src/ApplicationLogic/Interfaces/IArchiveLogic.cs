/*
 * Declares moving captures between active storage and an archive folder, exporting or deleting
 * archived ones, and reading archived users and captures back. ArchiveCapture and RestoreCapture
 * delete the source copy by default, and @override is the verbatim form of the C# keyword.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoDor.Models.Archive;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface IArchiveLogic
    {
        void SetArchiveStorageFolder(string newStorageDirectory, bool @override = false);
        string GetArchiveStorageFolder();

        void ArchiveCapture(int activeCaptureId, bool deleteOriginal = true);
        void ExportArchivedCapture(int archivedCaptureId, string targetFilename);
        void RestoreCapture(int archivedCaptureId, bool deleteArchived = true);
        void DeleteArchivedCapture(int archivedCaptureId);

        List<ArchivedUser> GetUsers();
        ILookup<ArchivedUser, int> GetUsersGroups();
        ArchivedUser GetUser(int archivedUserId);
        /// <summary>
        /// params lets callers pass several archived user ids in one call.
        /// </summary>
        List<ArchivedCapture> GetUsersCaptures(params int[] archivedUserId);
        ArchivedCapture GetCapture(int archivedCaptureId);

        bool IsDirectoryDefault { get; }
        bool ShowDefaultDirectoryWarning { get; set; }
    }
}
