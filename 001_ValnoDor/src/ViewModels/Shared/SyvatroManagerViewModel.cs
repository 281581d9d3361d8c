/*
 * Binds a panel to the launch monitor: it sends setup commands, follows one tracked measurement
 * through events from LaunchMonitorManager, and lets the user save it as JSON. A tracking id is
 * taken on TrackIdle only while no finished measurement is held. Later Aborted, Completed and
 * MeasurementUpdated events are handled only when their id matches. Completing sets
 * HasMeasurement, which blocks new tracks from replacing the id until ClearMeasurement resets it.
 * The constructor subscribes to the manager's events and starts a polling loop; both deactivation
 * hooks cancel the loop and unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Caliburn.Micro;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.Views.Shared;
using System.Threading.Tasks;
using SelviVel;
using SelviVel.Dictionaries;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace ValnoDor.ViewModels.Shared
{
    public class SyvatroManagerViewModel : CoreViewModel
    {
        double _xCoord, _yCoord, _zCoord;
        bool _hasMeasurement = false;
        string _measurementState;
        JToken _measurementData;
        /// <summary>
        /// Id of the track being followed; Guid.Empty until the first TrackIdle.
        /// </summary>
        Guid _currentId = Guid.Empty;

        public SyvatroManagerViewModel(bool subscribe = true) : base(subscribe)
        {
            var cts = new System.Threading.CancellationTokenSource();
            // Both hooks run the same teardown, so the loop stops and the handlers are detached
            // whichever hook fires.
            Deactivated += (s, e) => { cts.Cancel(); LaunchMonitorManager.TrackIdle -= LaunchMonitorManager_TrackIdle; LaunchMonitorManager.TrackAborted -= LaunchMonitorManager_TrackAborted; LaunchMonitorManager.TrackCompleted -= LaunchMonitorManager_TrackCompleted; LaunchMonitorManager.MeasurementUpdated -= LaunchMonitorManager_MeasurementUpdated; };
            AttemptingDeactivation += (s, e) => { cts.Cancel(); LaunchMonitorManager.TrackIdle -= LaunchMonitorManager_TrackIdle; LaunchMonitorManager.TrackAborted -= LaunchMonitorManager_TrackAborted; LaunchMonitorManager.TrackCompleted -= LaunchMonitorManager_TrackCompleted; LaunchMonitorManager.MeasurementUpdated -= LaunchMonitorManager_MeasurementUpdated; };
            // Re-raises LaunchMonitor every 500 ms so anything bound through it re-reads it,
            // ending once the token is cancelled.
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(500);
                    NotifyOfPropertyChange(() => LaunchMonitor);
                }
            });

            // Maps each MeasurementMode value to its name for a selection list, starting on
            // Outdoor.
            Mode = Enum.GetValues(typeof(MeasurementMode))
                .Cast<MeasurementMode>()
                .ToDictionary(mode => mode, name => name.ToString());
            SelectedMode = Mode.First(x => x.Key == MeasurementMode.Outdoor);
            
            // Coordinates start from the monitor's stored start position, with missing axes set to
            // 0.
            XCoord = LaunchMonitor.SetupStatus.StartPosition.X ?? 0;
            YCoord = LaunchMonitor.SetupStatus.StartPosition.Y ?? 0;
            ZCoord = LaunchMonitor.SetupStatus.StartPosition.Z ?? 0;
            LaunchMonitorManager.TrackIdle += LaunchMonitorManager_TrackIdle;
            LaunchMonitorManager.TrackAborted += LaunchMonitorManager_TrackAborted;
            LaunchMonitorManager.TrackCompleted += LaunchMonitorManager_TrackCompleted;
            LaunchMonitorManager.MeasurementUpdated += LaunchMonitorManager_MeasurementUpdated;
        }

        private void LaunchMonitorManager_TrackIdle(object sender, Guid id)
        {
            // While a finished measurement is held, new tracks are ignored, so it cannot be
            // overwritten before it is saved or cleared.
            if (!HasMeasurement)
            {
                MeasurementState = "Started";
                MeasurementData = null;
                _currentId = id;
            }
        }

        private void LaunchMonitorManager_TrackAborted(object sender, Guid id)
        {
            if (_currentId == id)
            {
                MeasurementState = "Aborted";
                // The state is cleared after 2 seconds only if no newer track has taken over in
                // the meantime.
                Task.Delay(2000).ContinueWith(_ =>
                {
                    if (_currentId == id) MeasurementState = "";
                });
            }
        }

        private void LaunchMonitorManager_TrackCompleted(object sender, Guid id)
        {
            if(_currentId == id)
            {
                MeasurementState = "Complete";
                HasMeasurement = true;
            }
        }

        private void LaunchMonitorManager_MeasurementUpdated(object sender, Guid id)
        {
            if (_currentId == id)
            {
                // Each update replaces the data with a fresh JToken built from the manager's
                // current measurement for this id.
                MeasurementData = JToken.FromObject(LaunchMonitorManager.GetMeasurement(id));
            }
        }

        public string MeasurementState
        {
            get { return _measurementState; }
            set
            {
                _measurementState = value;
                NotifyOfPropertyChange(() => MeasurementState);
            }
        }

        public JToken MeasurementData
        {
            get { return _measurementData; }
            protected set
            {
                _measurementData = value;
                NotifyOfPropertyChange(() => MeasurementData);
            }
        }

        /// <summary>
        /// Re-exposes the inherited LaunchMonitor as a public property for binding, which the
        /// polling loop refreshes.
        /// </summary>
        public new LaunchMonitor LaunchMonitor => base.LaunchMonitor;

        public void Logout()
        {
            LaunchMonitor.Logout();
        }

        public void EnableMeasurement()
        {
            LaunchMonitor.EnableMeasuring();
        }

        public void DisableMeasurement()
        {
            LaunchMonitor.DisableMeasuring();
        }

        public void ShowTargetSelector()
        {
            // Opens calibration in a separate tool window titled Calibration.
            var popup = new PopupViewModel<SyvatroCalibrationViewModel>(null, true, new SyvatroCalibrationViewModel());
            popup.ShowToolWindow("Calibration");
        }

        public IDictionary<MeasurementMode, string> Mode { get; protected set; }
        public KeyValuePair<MeasurementMode, string> SelectedMode { get; set; }

        public void ClearMeasurement()
        {
            // Re-enables taking the next TrackIdle id and disables saving.
            HasMeasurement = false;
            MeasurementData = null;
        }

        /// <summary>
        /// SetStartPosition and SetTargetPosition send the same three coordinate fields, so the
        /// fields must be edited between the two calls.
        /// </summary>
        public void SetStartPosition()
        {
            LaunchMonitor.SetStartPosition(XCoord, YCoord, ZCoord);
        }

        public void SetTargetPosition()
        {
            LaunchMonitor.SetTargetPosition(XCoord, YCoord, ZCoord);
        }

        public void SetMode()
        {
            // Sends the mode picked in the list; changing SelectedMode alone sends nothing.
            LaunchMonitor.SetMode(SelectedMode.Key);
        }

        public void SaveMeasurement()
        {
            if(HasMeasurement)
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = "Capture",
                    DefaultExt = ".json",
                    Filter = "JavaScript Object Notation |*.json"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // Serializes the manager's measurement for the tracked id, not the
                    // MeasurementData snapshot.
                    var content = JsonConvert.SerializeObject(LaunchMonitorManager.GetMeasurement(_currentId));
                    File.WriteAllText(saveFileDialog.FileName, content);
                }
            }
        }

        /// <summary>
        /// Caliburn guard for SaveMeasurement, refreshed by the HasMeasurement setter.
        /// </summary>
        public bool CanSaveMeasurement
        {
            get { return HasMeasurement; }
        }

        public double XCoord
        {
            get { return _xCoord; }
            set
            {
                _xCoord = value;
                NotifyOfPropertyChange(() => XCoord);
            }
        }

        public double YCoord
        {
            get { return _yCoord; }
            set
            {
                _yCoord = value;
                NotifyOfPropertyChange(() => YCoord);
            }
        }

        public double ZCoord
        {
            get { return _zCoord; }
            set
            {
                _zCoord = value;
                NotifyOfPropertyChange(() => ZCoord);
            }
        }

        public bool HasMeasurement
        {
            get { return _hasMeasurement; }
            set
            {
                _hasMeasurement = value;
                // Only the guard is notified; HasMeasurement itself raises no change.
                NotifyOfPropertyChange(() => CanSaveMeasurement);
            }
        }
    }
}
