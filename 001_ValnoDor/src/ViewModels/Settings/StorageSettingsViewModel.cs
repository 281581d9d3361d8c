/*
 * Edits two folders: the capture storage path read from app settings and the archive path from
 * ArchiveLogic. Each path has its own changed flag next to IsChanged. Folder dialogs or SetDefault
 * assign the paths, and Save runs SaveStorageDirectory before SaveArchiveDirectory. Each of those
 * returns at once when its path is unchanged. Otherwise it asks for confirmation, applies the new
 * folder through WaitFor, and clears its flag only when that returns without throwing. Access,
 * path-length and other errors are shown as messages.
 */
using ValnoDor.ApplicationLogic;
using ValnoDor.Models;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace ValnoDor.ViewModels.Settings
{
    public class StorageSettingsViewModel : SettingsBaseViewModel
    {
        public StorageSettingsViewModel()
        {
            StorageLocalPath = ConfigurationManager.AppSettings["CaptureDataFolder"];
            ArchivePath = ArchiveLogic.GetArchiveStorageFolder();

            // The setters mark changes when the constructor assigns the loaded paths, so all three
            // flags are reset here.
            IsChanged = false;
            _archiveChanged = false;
            _storageChanged = false;

            CanSaveCore = () => IsChanged;
        }

        private string _storageLocalPath;
        private string _archivePath;

        private bool _archiveChanged;
        private bool _storageChanged;

        public string ArchivePath
        {
            get => _archivePath;
            set
            {
                // Assigning the same string again neither notifies nor marks a change.
                // String.Equals compares ordinally and treats two nulls as equal.
                if (!String.Equals(_archivePath, value))
                {
                    _archiveChanged = true;
                    _archivePath = value;
                    NotifyOfPropertyChange("ArchivePath");
                    IsChanged = true;
                }
            }
        }

        public string StorageLocalPath
        {
            get => _storageLocalPath;
            set
            {
                if (!String.Equals(_storageLocalPath, value))
                {
                    _storageChanged = true;
                    _storageLocalPath = value;
                    NotifyOfPropertyChange("StorageLocalPath");
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Process.Start hands the folder path to the shell, using the current value even if it is
        /// not saved yet.
        /// </summary>
        public void OpenFolder() => Process.Start(StorageLocalPath);

        public void OpenArchiveFolder() => Process.Start(ArchivePath);

        public void SetDefault()
        {
            // Only sets the path. It is applied on Save, after the confirmation prompt.
            StorageLocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "CALDAVIKForcePlatesDual3d");
        }

        public void ChangeStorageDirectory()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The dialog opens at the current path. Cancel leaves both the property and its
                // flag untouched.
                dlg.SelectedPath = StorageLocalPath;
                dlg.ShowNewFolderButton = true;
                dlg.Description = "Select new directory";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    StorageLocalPath = dlg.SelectedPath;
                }
            }
        }

        public void ChangeArchiveDirectory()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = ArchivePath;
                dlg.ShowNewFolderButton = true;
                dlg.Description = "Select new directory";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    ArchivePath = dlg.SelectedPath;
                }
            }
        }

        public override void Save()
        {
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            // Storage is saved before the archive. Each method catches its own errors, so a
            // failure in one does not stop the other.
            SaveStorageDirectory();
            SaveArchiveDirectory();

            // Cleared whatever the prompts returned. The per-path flags stay set for a path that
            // was declined or failed.
            IsChanged = false;

            base.Save();
        }

        public void SaveArchiveDirectory()
        {
            if (!_archiveChanged)
            {
                return;
            }

            try
            {

                // The first attempt passes false. The flag is cleared only when WaitFor returns
                // without throwing, so No, Cancel or an error leaves it set.
                if (MessageBox.Show("Changing archive directory will move all existing archive. This might take a while. Do you want to continue?",
                        "Confirm changing archive directory", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    WaitFor(() =>
                    {
                        ArchiveLogic.SetArchiveStorageFolder(ArchivePath, false);
                    }, "Applying changes...", "Please wait");

                    _archiveChanged = false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Cannot gain access to specified directory. Please choose different directory.");
            }
            catch (PathTooLongException)
            {
                MessageBox.Show("Specified path is too long. Please choose different directory.");
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException is treated as an existing archive at the target. A
                // confirmed retry passes true to overwrite it. The retry runs inside this catch,
                // so the sibling catches do not see its exceptions; its own catch shows them.
                if (MessageBox.Show("Another archive already exists in that directory. Do you want to override this archive?",
                        "Override archives", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    try
                    {
                        WaitFor(() =>
                        {
                            ArchiveLogic.SetArchiveStorageFolder(ArchivePath, true);
                        }, "Applying changes...", "Please wait");

                        _archiveChanged = false;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show($"Saving settings error.");
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show($"Saving settings error.");
            }
        }

        public void SaveStorageDirectory()
        {
            if (!_storageChanged)
            {
                return;
            }

            // Uses the same confirm-then-apply flow as the archive folder, but with no overwrite
            // retry. Errors other than access and path length end in the generic message.
            try
            {
                if (MessageBox.Show("Changing storage directory will move all existing captures. This might take a while. Do you want to continue?",
                        "Confirm changing storage directory", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    WaitFor(() =>
                    {
                        UserSettingsLogic.SetCaptureStorageFolder(StorageLocalPath);
                    }, "Applying changes...", "Please wait");

                    _storageChanged = false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Cannot gain access to specified directory. Please choose different directory.");
            }
            catch (PathTooLongException)
            {
                MessageBox.Show("Specified path is too long. Please choose different directory.");
            }
            catch (Exception)
            {
                MessageBox.Show($"Saving settings error.");
            }

        }
    }
}
