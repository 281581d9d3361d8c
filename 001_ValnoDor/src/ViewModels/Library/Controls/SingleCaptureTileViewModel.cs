/*
 * Backs one capture tile in the library or the archive and turns tile actions into confirmed calls
 * to capture or archive logic. IsArchive is fixed at construction and picks the path for every
 * action: replay, export and delete use archive or library variants. Archive actions run only on
 * library tiles and restore actions only on archive tiles. Archive, Restore and Delete publish a
 * refresh message afterwards so the owning list reloads, while the keep-original and keep-archived
 * variants publish none.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class SingleCaptureTileViewModel : CoreViewModel
    {
        private BitmapImage _thumbnailImage;
        private bool _isAnalized;
        private bool _isSelected;

        public int CaptureId { get; set; }
        public bool IsAvailableOnline { get; set; }
        public bool IsAvailableLocal { get; set; } = true;
        public int Mark { get; set; }
        public string Description { get; set; }
        public string ClubName { get; set; }
        public DateTime Date { get; set; }
        public string DateString
        {
            get
            {
                // The format is read from user settings on every get and applied with the
                // invariant culture, so month and day names don't follow the machine culture.
                var format = User.Settings.DateTimeFormat;
                return Date.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        public string Thumbnail { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }
        public bool IsAnalized
        {
            get { return _isAnalized; }
            set
            {
                _isAnalized = value;
                NotifyOfPropertyChange("IsAnalized");
            }
        }

        public BitmapImage ThumbnailImage
        {
            get
            {
                // A missing file gives null and is not cached, so a thumbnail written later
                // appears on the next read.
                if (!File.Exists(Thumbnail)) return null;
                // Once loaded, the image is kept, so a later change to Thumbnail does not reload
                // it.
                if(_thumbnailImage == null)
                {
                    _thumbnailImage = new BitmapImage();
                    _thumbnailImage.BeginInit();
                    // OnLoad reads the whole file during EndInit instead of reading it lazily
                    // later.
                    _thumbnailImage.CacheOption = BitmapCacheOption.OnLoad;
                    _thumbnailImage.UriSource = new Uri(Path.GetFullPath(Thumbnail));
                    _thumbnailImage.EndInit();
                }
                return _thumbnailImage;
            }
        }
        public bool IsArchive { get; }

        public SingleCaptureTileViewModel(bool isArchive = false) : base(false)
        {
            this.IsArchive = isArchive;
        }

        public void LaunchReplay()
        {
            // The published method name depends on IsArchive, and the capture id is the only
            // parameter.
            if (IsArchive)
                _events.PublishOnCurrentThread(new EventEntity() { MethodName = "LaunchArchivedReplay", MethodParameters = new object[] { CaptureId } });
            else
                _events.PublishOnCurrentThread(new EventEntity() { MethodName = "LaunchReplay", MethodParameters = new object[] { CaptureId } });
        }

        public void Archive()
        {
            if (!IsArchive)
            {
                // Pressing Cancel on the default-directory warning stops the action before the
                // confirmation prompt.
                if (!CheckDefaultArchiveDirectory())
                    return;
                var result = MessageBox.Show("Archive this capture? This action will add entry to archive and delete original from library.", "Confirm Action", MessageBoxButton.YesNoCancel);
                // Only Yes proceeds; No and Cancel both drop the action.
                if (!IsArchive && result == MessageBoxResult.Yes)
                {
                    WaitFor(() => ArchiveLogic.ArchiveCapture(CaptureId));
                    // The refresh is published after WaitFor returns, so the client list reloads
                    // after the archive call.
                    _events.PublishOnCurrentThread("RefreshClientList");
                }
            }
        }

        public void ArchiveAndKeepOriginal()
        {
            if (!IsArchive)
            {
                if (!CheckDefaultArchiveDirectory())
                    return;
                var result = MessageBox.Show("Archive this capture? This action will copy entry from library to archive and keep the original.", "Confirm Action", MessageBoxButton.YesNoCancel);
                if (!IsArchive && result == MessageBoxResult.Yes)
                {
                    // Passes false as the second argument and, unlike Archive, publishes no
                    // refresh.
                    WaitFor(() => ArchiveLogic.ArchiveCapture(CaptureId, false));
                }
            }
        }
        /// <summary>
        /// Returns false only when the warning shows and the user picks Cancel. No turns the
        /// warning off for later calls and continues, and Yes continues with the warning still on.
        /// </summary>
        private bool CheckDefaultArchiveDirectory()
        {
            if (ArchiveLogic.IsDirectoryDefault && ArchiveLogic.ShowDefaultDirectoryWarning)
            {
                var result = MessageBox.Show("Current archive directory is set to be default, you should consider changing this in settings to fully utilize archiving on another storage. \n" +
                        "Do you want to keep being notified about default directory? \n" +
                        "Press Cancel and go to Settings -> Storage if you wish to change Archive directory \n" +
                        "Press Yes to see this message next time when adding entry to archive in default directory \n" +
                        "Press No if you do not want to see this message again", "Archive is set default", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                if (result == MessageBoxResult.No)
                    ArchiveLogic.ShowDefaultDirectoryWarning = false;
                else if (result == MessageBoxResult.Cancel)
                    return false;
            }
            return true;
        }

        public void RestoreAndKeepArchived()
        {
            if (IsArchive)
            {
                var result = MessageBox.Show("Restore this capture? This action will copy entry from archive to library. If restored capture will be archived again, the archive entry will be duplicated.", "Confirm Action", MessageBoxButton.YesNoCancel);
                if (IsArchive && result == MessageBoxResult.Yes)
                {
                    // Passes false as the second argument and, unlike Restore, publishes no
                    // refresh.
                    WaitFor(() => ArchiveLogic.RestoreCapture(CaptureId, false));
                }
            }
        }

        public void Restore()
        {
            if (IsArchive)
            {
                var result = MessageBox.Show("Restore this capture? This action will move entry from archive to library", "Confirm Action", MessageBoxButton.YesNoCancel);
                if (IsArchive && result == MessageBoxResult.Yes)
                {
                    WaitFor(() => ArchiveLogic.RestoreCapture(CaptureId));
                    // The archived client list is refreshed instead of the library list, because
                    // this tile belongs to the archive.
                    _events.PublishOnCurrentThread("RefreshArchivedClients");
                }
            }
        }

        /// <summary>
        /// Archives this tile.
        /// </summary>
        public void ArchiveSelected()
        {
            Archive();
        }

        public void Delete()
        {
            // Confirmation is asked for both tile kinds, and IsArchive then picks archive or
            // library deletion.
            var result = MessageBox.Show("Are you sure you want to delete this capture? This action is irreversible", "Confirm deletion", MessageBoxButton.YesNoCancel);
            if (IsArchive && result == MessageBoxResult.Yes)
            {
                try
                {
                    ArchiveLogic.DeleteArchivedCapture(CaptureId);
                    _events.PublishOnCurrentThread("RefreshArchivedClients");
                }
                catch
                {
                    // Any exception is reduced to a generic message, and the refresh above is
                    // skipped because it comes after the failing call.
                    MessageBox.Show("Unexpected error has occured.");
                }
            }else if (result == MessageBoxResult.Yes)
            {
                try
                {
                    CaptureLogic.DeleteCapture(CaptureId);
                    _events.PublishOnCurrentThread("RefreshClientList");
                }
                catch
                {
                    MessageBox.Show("Unexpected error has occured.");
                }
            }
        }

        public void Export()
        {
            // The save dialog runs inside WaitFor together with the export, under the given wait
            // text.
            WaitFor(() =>
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    FileName = "Capture",
                    DefaultExt = ".s2mfp",
                    Filter = "MelbeLix Force Plates Replay |*.s2mfp",
                };
                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, and only true means a file name was chosen.
                if (result == true)
                {
                    if (IsArchive)
                    {
                        try
                        {
                            ArchiveLogic.ExportArchivedCapture(CaptureId, saveFileDialog.FileName);
                        }
                        catch (Exception e)
                        {
                            // Export errors are shown by their message rather than rethrown.
                            MessageBox.Show(e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            CaptureLogic.ExportCapture(saveFileDialog.FileName, CaptureId);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                        }
                    }
                }
            }, "Exporting. Please wait...");
        }
    }
}
