/*
 * Stores and loads captures as files in a folder under the user's roaming application data, and
 * the repository is exported for MEF composition. A capture is a JSON-serialized readout, saved
 * with an optional .vid file that shares its timestamped name. GetFileList lists the JSON files
 * newest first, DeleteCapture removes both files, and GetFrames decodes zipped images in numeric
 * order. User-given names live in a side file of one JSON line per entry, which is read once per
 * instance and then cached.
 */
using ValnoDor.ApplicationLogic;
using ValnoDor.Models;
using ValnoDor.Models.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace ValnoDor.DataProvider
{
    public static class FileRepoExt
    {
        public static string InDirectory(this string target, string directory)
        {
            return Path.Combine(directory, target);
        }

        /// <summary>
        /// Takes the text after the last "capture_", strips ".json" and parses the
        /// year-month-day_hour_minute_second pattern with en-US culture. A name in any other shape
        /// throws FormatException.
        /// </summary>
        public static DateTime GetDateFromCaptureFile(this string fileName)
        {
            var rule = "capture_";
            var index = fileName.LastIndexOf(rule);
            var dateStr = fileName
                .Substring(index + rule.Length)
                .Replace(".json", "");
            return DateTime.ParseExact(dateStr, "yyyy-MM-dd_HH_mm_ss", new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// Builds a new repository on each call, so the name file is read again every time rather
        /// than served from a cache.
        /// </summary>
        public static string GetCaptureName(this string fileName)
        {
            return new FileRepository().GetCaptureName(fileName);
        }
    }

    [Export(typeof(FileRepository))]
    public class FileRepository
    {
        public string CaptureNamesFileName
        {
            get { return "capture.names.data"; }
        }

        public string CapturePrefix
        {
            get { return "capture_"; }
        }

        public string DirectoryName
        {
            get { return "CALDAVIKForcePlates"; }
        }
        public string DirectoryPathAndName { get; internal set; }

        [ImportingConstructor]
        public FileRepository()
        {
            DirectoryPathAndName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            DirectoryPathAndName = Path.Combine(
                DirectoryPathAndName,
                DirectoryName
                );
        }

        public List<string> GetFileList()
        {
            if (!Directory.Exists(DirectoryPathAndName))
                Directory.CreateDirectory(DirectoryPathAndName);
            // Timestamps are zero-padded and year-first, so descending string order of the paths
            // is also newest-first time order.
            return Directory
                .EnumerateFiles(DirectoryPathAndName, "*.json", SearchOption.TopDirectoryOnly)
                .OrderByDescending(x => x) // sort so newer files be at the top of the list
                .ToList();
        }

        /// <summary>
        /// The file must be at least 22 bytes long, because seeking 22 bytes back from the end of a
        /// shorter file throws. Only that trailing block is passed to the check.
        /// </summary>
        public bool CheckSignature(string filename)
        {
            using (FileStream reader = File.Open(filename, FileMode.Open))
            {
                var tagLength = 22;
                var lastBytes = new byte[tagLength];
                reader.Seek(-tagLength, SeekOrigin.End);
                reader.Read(lastBytes, 0, tagLength);
                return EncryptionService.CheckSignature(lastBytes);
            }
        }

        /// <summary>
        /// The target is created and held open with no sharing before the source is read, so the
        /// two paths must differ.
        /// </summary>
        public void EncryptFile(string sourceName, string targetName)
        {
            using (var writer = File.Create(targetName))
            {
                var bytes = File.ReadAllBytes(sourceName);
                var enec = EncryptionService.Encrypt(bytes, "ENCRYPTION_KEY_PLACEHOLDER");
                writer.Write(enec, 0, enec.Length);
            }
        }

        public void DecryptFile(string sourceName, string targetName)
        {
            using (var writer = File.Create(targetName))
            {
                var bytes = File.ReadAllBytes(sourceName);
                var dec = EncryptionService.Decrypt(bytes, "ENCRYPTION_KEY_PLACEHOLDER");
                writer.Write(dec, 0, dec.Length);
            }
        }
        /// <summary>
        /// Uses the same decryption as the two-path overload, but returns the bytes instead of
        /// writing a file.
        /// </summary>
        public byte[] DecryptFile(string sourceName)
        {
            var bytes = File.ReadAllBytes(sourceName);
            return EncryptionService.Decrypt(bytes, "ENCRYPTION_KEY_PLACEHOLDER");
        }
        /// <summary>
        /// Both names share one timestamp so the data file and its video stay paired for
        /// DeleteCapture. Two saves within the same second overwrite each other. A failed write
        /// throws, so a returned path names a written file.
        /// </summary>
        private string SaveCapture(string content, byte[] vid = null)
        {
            if (!Directory.Exists(DirectoryPathAndName))
                Directory.CreateDirectory(DirectoryPathAndName);
            // Names carry UTC time, so the DateTime that GetDateFromCaptureFile returns reads the
            // UTC clock, although its Kind is Unspecified.
            var time = DateTime.UtcNow;
            var fileName = string
                .Format("{0}{1:yyyy-MM-dd_HH_mm_ss}.json", CapturePrefix, time)
                .InDirectory(DirectoryPathAndName);
            var vidName = string
                .Format("{0}{1:yyyy-MM-dd_HH_mm_ss}.vid", CapturePrefix, time)
                .InDirectory(DirectoryPathAndName);
            File.WriteAllText(fileName, content);
            if (vid != null)
                File.WriteAllBytes(vidName, vid);
            return fileName;
        }

        /// <summary>
        /// Writes the foot placement into the caller's readouts object before serializing, so that
        /// object keeps the new values. Any position or angle left out is stored as 0.
        /// </summary>
        public string SaveCapture(byte[] vid, ReadoutsEntity readouts,
            double leftFootX = 0, double leftFootY = 0, double leftFootAngle = 0,
            double rightFootX = 0, double rightFootY = 0, double rightFootAngle = 0)
        {
            readouts.Foot1PosX = leftFootX;
            readouts.Foot1PosY = leftFootY;
            readouts.Foot1Angle = leftFootAngle;
            readouts.Foot2PosX = rightFootX;
            readouts.Foot2PosY = rightFootY;
            readouts.Foot2Angle = rightFootAngle;
            var content = new JavaScriptSerializer().Serialize(readouts);
            return SaveCapture(content, vid);
        }

        /// <summary>
        /// Every exception is swallowed, so the caller cannot tell that a write failed. The string
        /// overload below behaves the same way.
        /// </summary>
        public void SaveFile(string fileName, byte[] content)
        {
            try
            {
                File.WriteAllBytes(fileName, content);
            }
            catch
            {
            }
        }

        public void SaveFile(string fileName, string content)
        {
            try
            {
                File.WriteAllText(fileName, content);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends one JSON line per call without looking for an existing entry, and GetCaptureName
        /// takes the last match, so a rename wins. This instance's cached list is not updated, so a
        /// lookup here after the cache is filled misses the new name.
        /// </summary>
        public void AddCaptureName(string captureFileName, string name)
        {
            var item = new CaptureName
            {
                FileName = captureFileName,
                UserName = name
            };

            try
            {
                File.AppendAllLines(
                    CaptureNamesFileName.InDirectory(DirectoryPathAndName),
                    new[] { new JavaScriptSerializer().Serialize(item) }
                    );
            }
            catch { }
        }

        /// <summary>
        /// Stays null until the first lookup, then holds the name list for the life of this
        /// instance.
        /// </summary>
        private List<CaptureName> _nameList;
        public string GetCaptureName(string captureFileName)
        {
            if (_nameList == null)
            {
                var listFileName = CaptureNamesFileName.InDirectory(DirectoryPathAndName);
                // An empty file is created so the read below finds one, and an empty file gives an
                // empty list.
                if (!File.Exists(listFileName))
                    File.Create(listFileName).Dispose();

                try
                {
                    var all = File.ReadAllLines(listFileName);
                    var serializer = new JavaScriptSerializer();
                    _nameList = all.Select(x => serializer.Deserialize<CaptureName>(x)).ToList();
                }
                catch
                {
                    // One unreadable line leaves the cache empty, so this call and every later
                    // call on the instance answer "Unnamed".
                    _nameList = new List<CaptureName>();
                    return "Unnamed";
                }
            }

            return _nameList.LastOrDefault(x => x.FileName == captureFileName)?.UserName ?? "Unnamed";
        }

        public void DeleteCapture(string fileName)
        {
            // The video name swaps the last ".json" for ".vid". A name without ".json" makes
            // Substring throw before anything is deleted.
            var videoFileName = fileName.Substring(0, fileName.LastIndexOf(".json")) + ".vid";
            DeleteFile(fileName);
            DeleteFile(videoFileName);
        }

        private void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch
            { }
        }

        /// <summary>
        /// Each entry name must start with an integer before its first dot. Entries are ordered
        /// numerically, so 10 follows 9 rather than 1, and any other name throws. Each entry is
        /// copied to memory and decoded with OnLoad, so the bitmap keeps its pixels after the
        /// stream and the archive are disposed.
        /// </summary>
        public List<BitmapFrame> GetFrames(string filename)
        {
            var list = new List<BitmapFrame>(800);
            using (var zip = ZipFile.OpenRead(filename))
            {
                // Sort for bad file
                var entries = zip.Entries.OrderBy(x => int.Parse(x.Name.Substring(0, x.Name.IndexOf("."))));
                foreach (var entry in entries)
                {
                    using (var entryStream = entry.Open())
                    {
                        using (var buffer = new MemoryStream())
                        {
                            entryStream.CopyTo(buffer);
                            buffer.Position = 0;
                            list.Add(BitmapFrame.Create(buffer,
                                BitmapCreateOptions.None,
                                BitmapCacheOption.OnLoad));
                        }
                    }
                }
            }
            return list;
        }
    }
}
