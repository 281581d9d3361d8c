using System;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using ValnoDor.ViewModels.HomePage;
using ValnoDor.ViewModels.Library;
using ValnoDor.ViewModels.LoginPage;
using ValnoDor.ViewModels.Replay;
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace ValnoDor.ViewModels
{
    /// <summary>
    /// Shell that hosts one active screen at a time and swaps it with ActivateItem. The home page
    /// publishes strings that match these method names: "StartNewSession", "BrowseLibrary",
    /// "OpenCapture", "ShowLoginPage" and "StartOpenCapture".
    /// </summary>
    [Export(typeof(ShellViewModel))]
    public class ShellViewModel : CoreViewModel
    {
        /// <summary>
        /// Home Page singleton.
        /// </summary>
        private HomePageViewModel _homePageInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellViewModel" /> class.
        /// </summary>
        [ImportingConstructor]
        public ShellViewModel()
            : base(subscribe: true)
        {
            DisplayName = "CALDAVIK Force plates 3d";

            // The login page is always the first screen shown.
            ActivateItem(new LoginPageViewModel(true, true));
        }

        /// <summary>
        /// Starts a live session.
        /// </summary>
        public void StartNewSession()
        {
            try
            {
                // A profile chosen beforehand survives into the live session only while
                // PreventSettingCurrentProfile is set; otherwise the session starts with no
                // profile.
                if (PreventSettingCurrentProfile == false)
                    CurrentProfile = null;

                // A failure while building the live screen is shown in a message box instead of
                // propagating.
                ActivateItem(WaitFor(() => new LiveViewModel(), "Preparing live mode"));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void BrowseLibrary()
        {
            WaitFor(() =>
            {
                ActivateItem(new LibraryViewModel());
            }, "Reading client library");
        }

        public void BrowseArchive()
        {
            WaitFor(() =>
            {
                ActivateItem(new ArchiveViewModel());
            }, "Reading archive");
        }

        public void ShowLoginPage()
        {
            ActivateItem(new LoginPageViewModel(true, false));
        }

        public void Login()
        {
            // A new home page is built on every login and kept, because ReturnHome reactivates
            // this same instance.
            _homePageInstance = new HomePageViewModel();

            ActivateItem(_homePageInstance);
        }

        /// <summary>
        /// Starts a replay from a live recording or a [recording + archive selection].
        /// </summary>
        public void ReplayFromLive(CaptureHandler handler, Guid? syvatroMeasurementId)
        {
            WaitFor(() =>
            {
                ActivateItem(new ReplayViewModel(handler, syvatroMeasurementId));
            }, "Preparing capture");
        }

        /// <summary>
        /// Brings the register screen.
        /// </summary>
        public void ShowRegister()
        {
            WaitFor(() =>
            {
                ActivateItem(new RegisterViewModel());
            }, "Please wait");
        }

        /// <summary>
        /// Starts a replay from a recording on the disk.
        /// </summary>
        public void StartOpenCapture()
        {
            // Only the first startup argument is used as the capture path.
            var filename = StartUpArgs.FirstOrDefault();

            // Arguments are cleared before any early return. The home page publishes
            // StartOpenCapture whenever its view attaches with arguments present, so leaving them
            // would reopen the same file.
            ClearStartUpArgs();

            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
                return;

            // Assigned inside the first WaitFor and read by the second one.
            CaptureHandler capture = null;

            WaitFor(() => capture = new CaptureHandler(filename, this.User.Current.Id), "Reading capture");

            WaitFor(() =>
            {
                ActivateItem(new ReplayViewModel(capture, null));
            }, "Preparing capture");
        }

        /// <summary>
        /// Asks a file to the user and starts a replay.
        /// </summary>
        public void OpenCapture()
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".s2mfp",
                Filter = "MelbeLix Force Plates Replay|*.s2mfp",
                Multiselect = false,
            };

            var result = dlg.ShowDialog();

            if (result == true)
            {
                CaptureHandler capture = null;

                WaitFor(() => capture = new CaptureHandler(dlg.FileName, User.Current.Id), "Reading capture");

                WaitFor(() =>
                {
                    ActivateItem(new ReplayViewModel(capture, null));
                }, "Preparing capture");
            }
        }

        /// <summary>
        /// Starts a replay from the Archive page.
        /// </summary>
        /// <param name="archivedCaptureId">Archived capture id of the capture to be replayed.</param>
        public void LaunchArchivedReplay(int archivedCaptureId)
        {
            // The flag is set before the capture is read, so it is already in Session even if
            // reading fails.
            Session["FromArchive"] = true;

            CaptureHandler capture = null;

            var archCapture = ArchiveLogic.GetCapture(archivedCaptureId);
            Session["ArchivedCaptureDate"] = archCapture.CreationDate;
            var filename = archCapture.ReplayPath;

            WaitFor(() => capture = new CaptureHandler(filename, User.Current.Id), "Reading capture");

            WaitFor(() =>
            {
                ActivateItem(new ReplayViewModel(capture, null));
            }, "Preparing capture");
        }

        /// <summary>
        /// Starts a replay from the Library page.
        /// </summary>
        /// <param name="idCapture">Capture id of the capture to be replayed.</param>
        public void LaunchReplay(int idCapture)
        {
            CaptureHandler capture = null;

            // Library captures are built from the stored capture entity, not from a file path and
            // user id.
            WaitFor(() => capture = new CaptureHandler(CaptureLogic.GetCapture(idCapture)), "Reading capture");

            WaitFor(() =>
            {
                ActivateItem(new ReplayViewModel(capture, null));
            }, "Preparing capture");
        }

        /// <summary>
        /// Brings back the Home screen.
        /// </summary>
        public void ReturnHome()
        {
            // Clears the profile and the prevention flag, so the next StartNewSession begins
            // without a profile unless one is set again.
            CurrentProfile = null;
            PreventSettingCurrentProfile = false;

            ActivateItem(_homePageInstance);
        }
    }
}
