/*
 * Base view model for a live force-plate view. Readouts pushed by the KistlerDataProvider go
 * through _kistlerReadoutsHandler into a rolling DataBuffer, into one Left/Right/Total series set
 * per chart segment, and into whichever quadrants the menus have registered under FeetPosition or
 * Overview3D. Camera frames go through _cameraHandler to each camera's buffer and to the display
 * timers of camera quadrants. InitQuadrants, AddChartSegment, InitSeries and BindMenu build the
 * quadrant, chart and menu state these handlers read. Capture waits, stops buffering, pairs the
 * buffered readouts with the first camera's frames and publishes the result as a "ReplayFromLive"
 * event before disposing; chart menu toggles edit the user's live layout, which is saved after a 3
 * s quiet period.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.DataProvider;
using ValnoDor.Imaging;
using ValnoDor.Models;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using ValnoDor.ViewModels.Shared;
using ValnoDor.ViewModels.Shared.ClubSelector;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Chart;
using ValnoDor.ViewModels.Shared.Controls.Menu;
using ValnoDor.ViewModels.Shared.Controls.Menu.Chart;
using ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant;
using Series = ValnoDor.Models.Chart.Enums.Series;
using Momentum = ValnoDor.Models.Chart.Enums.Momentum;
using Application = System.Windows.Application;

#endregion

namespace ValnoDor.ViewModels
{
    public abstract class LiveCore : CoreViewModel
    {

        protected readonly bool AxisReversal;
        /// <summary>
        /// Set by CheckPlatesOrientation. When true, the 3D and foot-position views get x = -y and
        /// y = x, so a CoP of (2, 5) is drawn at (-5, 2).
        /// </summary>
        protected bool SwapXY3d;

        protected Imager Imager;

        private DependencyObject _view;
        /// <summary>
        /// Holds the latest readouts. Capture takes 800 samples from it, MeasureMass takes 200 and
        /// SynchronizeFeet takes 600.
        /// </summary>
        protected readonly DataBuffer _dataBuffer;

        protected readonly KistlerDataProvider _dp;
        /// <summary>
        /// Stays null until SynchronizeFeet has run. Every consumer falls back to position 0 and to
        /// an angle of 0, or of ±90 when SwapXY3d is set.
        /// </summary>
        protected FeetSynchronizer _feetSynchronizer;

        public double Distance { get; set; } = 5;
        public TopMenuViewModel TopMenu { get; } = new TopMenuViewModel();
        public List<LayoutSegmentViewModel<ChartSeriesViewModel>> Charts { get; } = new List<LayoutSegmentViewModel<ChartSeriesViewModel>>();
        public List<LayoutSegmentViewModel<QuadrantViewModel>> Quadrants { get; } = new List<LayoutSegmentViewModel<QuadrantViewModel>>();

        protected Window _window;

        /// <summary>
        /// Sign multipliers (±1) for the horizontal forces on the 2D charts. X starts at -1 and
        /// CheckPlatesOrientation flips it to +1 for the 9260AA3 plate; Y starts at +1 and the
        /// constructor flips it to -1 when ReversePlates is set.
        /// </summary>
        protected int XReversal2d = -1;
        protected int YReversal2d = 1;

        /// <summary>
        /// When true, the handler plots Fx readouts in the Fy series and Fy readouts in the Fx
        /// series.
        /// </summary>
        protected bool SwapXY2d = true;

        protected ClubSelectorViewModel ClubSelector = new ClubSelectorViewModel { UpdateOnChange = true };
        private PopupViewModel<ClubSelectorViewModel> _clubSelectorView;
        /// <summary>
        /// The newest launch-monitor id reported while no capture has started. It is passed along
        /// with the capture and stays null if no TrackIdle event arrived.
        /// </summary>
        private Guid? _syvatroMeasurementId;

        protected readonly List<CameraViewModel> Cameras = new List<CameraViewModel>();

        /// <summary>
        /// Maps each quadrant mode to the quadrants currently showing it. The lists start empty and
        /// are filled only by the menu handlers set up in InitQuadrants, which remove a quadrant
        /// from the other two modes before adding it to one.
        /// </summary>
        protected Dictionary<QuadrantTypes, List<LayoutSegmentViewModel<QuadrantViewModel>>> QuadrantTypes = new Dictionary<QuadrantTypes, List<LayoutSegmentViewModel<QuadrantViewModel>>>();

        /// <summary>
        /// The 3D view draws vertical force at one third of its value, and the torque values sent
        /// to the charts and the 3D view are multiplied by 0.001.
        /// </summary>
        protected internal const float _zCoefficient = 1f / 3;
        protected internal const float _torqueCoefficient = 0.001f;
        /// <summary>
        /// Gates whether readouts and camera frames are buffered. Capture sets it to false so the
        /// snapshot stops growing, and Delete sets it back to true.
        /// </summary>
        protected bool _canCapture = true;

        /// <summary>
        /// Replaced on each _updateSettings call, so only the most recently scheduled save gets an
        /// uncancelled token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();

        /// <summary>
        /// Keyed by chart segment Id, then by measured quantity, then by Left/Right/Total.
        /// InitSeries creates every quantity for every chart, so AddValues feeds all charts whether
        /// or not a series is visible.
        /// </summary>
        protected Dictionary<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> _allSeries = new Dictionary<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>>();

        public bool CanCapture
        {
            get
            {
                return _canCapture;
            }

            set
            {
                _canCapture = value;
                // CanDelete is derived from CanCapture, so both must be raised together.
                NotifyOfPropertyChange(nameof(CanCapture));
                NotifyOfPropertyChange(nameof(CanDelete));
            }
        }

        public IEnumerable<SingleScanReadouts> Singulars { get; internal set; }

        public bool CanDelete
        {
            get
            {
                return !CanCapture;
            }
        }

        public bool CanExport
        {
            get
            {
                return false;
            }
        }

        public string CurrentClub => ClubSelector.CurrentClub;
        public string CurrentIcon => ClubSelector.CurrentIcon;

        public bool CaptureStarted { get; private set; }

        /// <summary>
        /// One-shot signals that are cancelled when the provider starts and when the view attaches.
        /// _showMassMeasurementPopup waits on both.
        /// </summary>
        private CancellationTokenSource _dpStarted = new CancellationTokenSource();
        private CancellationTokenSource _viewAttached = new CancellationTokenSource();

        private readonly SyvatroCalibrationViewModel _syvatroCalibration = new SyvatroCalibrationViewModel();

        public LiveCore() : base(true)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            #region CenterOfForce
            CheckPlatesReversal();
            // A start value of 1 keeps 100 / PlayerWeight finite until MeasureMass replaces it.
            PlayerWeight = 1;
            CheckPlatesOrientation();
            if (LaunchMonitor.IsLoggedIn)
            {
                LaunchMonitor.EnableMeasuring();
            }

            // This runs after CheckPlatesOrientation, which only changes X, so YReversal2d ends at
            // -1 exactly when ReversePlates is set.
            if (ReversePlates)
            {
                YReversal2d *= -1;
            }

            // These four subscriptions are removed again in LiveCore_AttemptingDeactivation.
            ClubSelector.ClubSelected += ClubSelector_ClubSelected;
            AttemptingDeactivation += LiveCore_AttemptingDeactivation;
            LaunchMonitor.LoggedInChanged += LaunchMonitor_LoggedInChanged;
            LaunchMonitorManager.TrackIdle += LaunchMonitorManager_TrackIdle;
            LaunchMonitorManager.TrackStarted += LaunchMonitorManager_TrackStarted;
            CaptureStarted = false;

            #endregion

            SetupTopMenu();
            // The view's dispatcher is what _kistlerReadoutsHandler uses to refresh charts, so
            // chart refreshes are skipped until this has run.
            ViewAttached += (s, e) => { _view = GetView() as DependencyObject; _viewAttached.Cancel(); };

            ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out double sizeX, out double sizeY, out double spacingX, out double spacingY);
            Distance = User.Settings.PlatesDistance;
            // The provider receives the Y spacing before the X spacing, then the plate distance
            // from the settings and the reversal flag.
            _dp = new KistlerDataProvider((float)spacingY, (float)spacingX, (float)Distance, ReversePlates)
            {
                RefreshRate = 50
            };
            // The handler unsubscribes itself, so its teardown runs once.
            Deactivated += LiveCore_Deactivated;
            Imager = new Imager(816 , 410, 800, 400, PixelDataFormat.BG);
            // 800 matches the 400 + 400 samples that Capture takes.
            _dataBuffer = new DataBuffer(800);

            _dp.Started += () => _dpStarted.Cancel();
            // Percent units scale by body weight, so the weight popup is queued; it waits for both
            // the provider and the view.
            if (User.Settings.ChartsUnits.ForceUnit == ForceUnit.Percents)
            {
                _showMassMeasurementPopup();
            }
        }

        private void SetupTopMenu()
        {
            TopMenu.CanCaptureMode = false;
            TopMenu.CanCompareMode = false;
            TopMenu.CanLibrary = true;
            TopMenu.CanSettings = true;
            TopMenu.IsSimplified = true;
            TopMenu.IsFromArchive = false;
            TopMenu.IsLiveView = true;
            TopMenu.PlayerName = CurrentProfile?.FullName ?? "Unknown player";
        }

        private void LiveCore_Deactivated(object sender, DeactivationEventArgs e)
        {
            // The readout and camera handlers are detached before the provider and cameras stop,
            // and camera buffers are cleared before each camera is closed and disposed.
            _dp.NewData -= _kistlerReadoutsHandler;
            _dp.Stop();
            _events.Unsubscribe(this);
            foreach (CameraViewModel camera in Cameras)
            {
                camera.Camera.ImageGrabbed -= _cameraHandler;
                camera.Synchronizer.Stop();
                camera.CameraBuffer.Clear();
                camera.Camera.Close();
                camera.Dispose();
            }
            Deactivated -= LiveCore_Deactivated;
        }

        private void ClubSelector_ClubSelected(object sender, EventArgs e)
        {
            NotifyOfPropertyChange(nameof(CurrentIcon));
            NotifyOfPropertyChange(nameof(CurrentClub));
        }

        private void LiveCore_AttemptingDeactivation(object sender, DeactivationEventArgs e)
        {
            // The club popup is closed before the subscriptions made in the constructor are
            // removed.
            _clubSelectorView?.Close(true);
            ClubSelector.ClubSelected -= ClubSelector_ClubSelected;
            LaunchMonitorManager.TrackIdle -= LaunchMonitorManager_TrackIdle;
            LaunchMonitor.LoggedInChanged -= LaunchMonitor_LoggedInChanged;
            LaunchMonitorManager.TrackStarted -= LaunchMonitorManager_TrackStarted;
            AttemptingDeactivation -= LiveCore_AttemptingDeactivation;
        }



        private void LaunchMonitorManager_TrackStarted(object sender, Guid e)
        {
            // The handler unsubscribes before capturing, so auto-trigger fires at most once per
            // view. It uses a 1000 ms delay instead of Capture's default of 2000 ms.
            if (User.Settings.AllowAutoTrigger)
            {
                LaunchMonitorManager.TrackStarted -= LaunchMonitorManager_TrackStarted;
                Capture(1000);
            }
        }

        private void LaunchMonitorManager_TrackIdle(object sender, Guid newestId)
        {
            // Once a capture has begun the id is frozen, so the capture publishes the id seen
            // before it started.
            if (!CaptureStarted)
            {
                _syvatroMeasurementId = newestId;
            }
        }

        private void LaunchMonitor_LoggedInChanged(object sender, bool isLoggedIn)
        {
            NotifyOfPropertyChange(nameof(HasSyvatro));
            NotifyOfPropertyChange(nameof(CanShowSyvatroManager));
            if (isLoggedIn)
            {
                LaunchMonitor.EnableMeasuring();
            }
        }

        /// <summary>
        /// Task.Delay(-1, token) never ends on its own; it completes as cancelled when its token is
        /// cancelled, or at once if the token already was. ContinueWith starts the second wait
        /// however the first one ended, and Unwrap makes the await follow the second wait. The
        /// cancellation it then throws is swallowed, so the popup opens after the provider has
        /// started and the view has attached, in that order.
        /// </summary>
        private async void _showMassMeasurementPopup()
        {
            try
            {
                await Task.Delay(-1, _dpStarted.Token).ContinueWith(_ => Task.Delay(-1, _viewAttached.Token)).Unwrap();
            }
            catch
            { }
            PopupViewModel<MassMeasureViewModel> popup = new PopupViewModel<MassMeasureViewModel>("Weight measurement", false, new MassMeasureViewModel(MeasureMass));
            popup.Show(true);
        }

        #region Syvatro

        public void ShowClubSelector()
        {
            // A new popup is made only when none is open and active, so repeated clicks do not
            // stack windows.
            if (_clubSelectorView?.IsActive != true)
            {
                _clubSelectorView = new PopupViewModel<ClubSelectorViewModel>("", true, ClubSelector);
                _clubSelectorView.ShowToolWindow("Club options");
            }
        }

        public void ShowSyvatroManager()
        {
            // Each call opens a new popup, but all of them share the same calibration view model.
            PopupViewModel<SyvatroCalibrationViewModel> popup = new PopupViewModel<SyvatroCalibrationViewModel>(null, true, _syvatroCalibration);
            popup.ShowToolWindow("Calibration");
        }

        public bool HasSyvatro
        {
            get
            {
                return LaunchMonitor.IsLoggedIn;
            }
        }

        public bool CanShowSyvatroManager
        {
            get
            {
                return HasSyvatro;
            }
        }

        #endregion

        public void ReturnHome()
        {
            // The view model unsubscribes first so it does not receive its own "ReturnHome"
            // message.
            _events.Unsubscribe(this);
            _events.PublishOnCurrentThread("ReturnHome");
        }

        public void Export() { }

        public void Delete()
        {
            // Only the camera buffers are emptied here. The readout buffer keeps rolling, and
            // CanCapture set back to true lets both buffers fill again.
            foreach (CameraViewModel camera in Cameras)
            {
                camera.CameraBuffer.Clear();
            }

            CanCapture = true;
        }

        public void Capture(int? delay)
        {
            // Set at once, so TrackIdle stops updating the measurement id during the delay.
            CaptureStarted = true;
            Task.Run(() =>
            {
                // A null delay means 2000 ms. Buffering stops only after the wait, so the snapshot
                // includes the motion that happens during it.
                Thread.Sleep(delay ?? 2000);
                CanCapture = false;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ReadoutsEntity dataBuff = null;
                    List<byte[]> frames = new List<byte[]>();

                    ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out double sizeX, out double sizeY, out double spacingX, out double spacingY);
                    // Takes the last 800 samples and adds the feet calibration, which is 0 when
                    // SynchronizeFeet has not run, plus the weight and the plate orientation that
                    // the replay needs.
                    dataBuff = _dataBuffer.Take(400 + 400, (float)spacingX, (float)spacingY, (float)Distance);
                    dataBuff.Foot1PosX = _feetSynchronizer?.CopXLeft ?? 0;
                    dataBuff.Foot1PosY = _feetSynchronizer?.CopYLeft ?? 0;
                    dataBuff.Foot2PosX = _feetSynchronizer?.CopXRight ?? 0;
                    dataBuff.Foot2PosY = _feetSynchronizer?.CopYRight ?? 0;
                    dataBuff.Foot1Angle = _feetSynchronizer?.AngleLeft ?? 0;
                    dataBuff.Foot2Angle = _feetSynchronizer?.AngleRight ?? 0;
                    dataBuff.PlayerWeight = PlayerWeight;
                    dataBuff.ReversePlates = ReversePlates;
                    // The flips must be set before ConvertFrame runs, because the frames are
                    // converted with this pixel format.
                    Imager.SetPixelFormat(flippedX: User.Settings.ReverseCameraInputHorizontally, flippedY: User.Settings.ReverseCameraInputVertically);

                    WaitFor(() =>
                    {
                        CameraViewModel camera = Cameras.First();
                        // Only the first camera's frames are used. They are synchronized to the
                        // readout snapshot with an offset of 0, and each matched frame is
                        // converted to display bytes.
                        IEnumerable<CameraFrame> synch = DataSynchronizer.SynchronizeCamera(camera.CameraBuffer.TakeAll().ToList(), dataBuff, 0);
                        frames = synch.Select(frame => Imager.ConvertFrame(frame.PixelData)).ToList();
                    }, "Collecting data...");

                    _events.PublishOnCurrentThread(new EventEntity
                    {
                        MethodName = "ReplayFromLive",
                        MethodParameters = new object[] {  new CaptureHandler(dataBuff, frames) { Club = CurrentClub }, _syvatroMeasurementId }
                    });
                    // This runs on the UI thread right after the event is published. Dispose stops
                    // the provider and releases the imager and series, so this instance is
                    // finished after a capture.
                    Dispose();
                });
            });
        }

        /// <summary>
        /// Waits 1 s, then averages Fz1 + Fz2 over the last 200 samples; Zip stops at the shorter
        /// channel. An empty buffer leaves the weight at 1. For the first four quantity values of
        /// every chart, each series' UnitCoefficient becomes 100 / weight: a weight of 800 gives
        /// 0.125. For the value 3, that is further divided by the kilogram force coefficient.
        /// </summary>
        public async Task MeasureMass()
        {
            await Task.Run(() =>
            {
                ReadoutsEntity dataBuff = null;
                Thread.Sleep(1000);
                ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out double sizeX, out double sizeY, out double spacingX, out double spacingY);
                dataBuff = _dataBuffer.Take(200, (float)spacingX, (float)spacingY, (float)Distance);
                List<float> final = (dataBuff.Fz1.Zip(dataBuff.Fz2, (z1, z2) => z1 + z2)).ToList();
                PlayerWeight = final.Count > 0 ? final.Average() : 1;
                foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> x in _allSeries)
                {
                    for (int t = 0; t < 4; t++)
                    {
                        Dictionary<Series, SeriesModel> currSDict = x.Value[(AllTypes)t];
                        double k = 100 / PlayerWeight;
                        if (t == 3)
                        {
                            k /= UnitCoefficientDictionary.ForceUnitCoefficient[ForceUnit.Kilograms];
                        }
                        currSDict[Series.Left].UnitCoefficient = k;
                        currSDict[Series.Right].UnitCoefficient = k;
                        currSDict[Series.Total].UnitCoefficient = k;
                    }
                }
            });
        }

        public void SynchronizeFeet()
        {
            // Runs on a pool thread. After 3 s it builds the feet calibration from the last 600
            // samples and pushes it to the 2D foot and 3D quadrants.
            Task.Run(() =>
            {
                Thread.Sleep(3000);
                ForcePlateTypeHelper.GetSize(User.Settings.ForcePlateType, out double sizeX, out double sizeY, out double spacingX, out double spacingY);
                ReadoutsEntity dataBuff = _dataBuffer.Take(600, (float)spacingX, (float)spacingY, (float)Distance);
                _feetSynchronizer = new FeetSynchronizer(dataBuff);
                InitFootPos();
                Init3d();
            });
        }

        /// <summary>
        /// Pushes the calibration to every foot-position quadrant. With SwapXY3d, left CoP (3, -2)
        /// at 10° becomes (2, 3) at 100°, and the right foot gets -90° added. A null synchronizer
        /// makes each lifted expression null, which falls to 0 or to ±90.
        /// </summary>
        protected void InitFootPos()
        {
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition])
            {
                FootPositionViewModel content = quadrant.Content.FootPosition;
                content.SynchronizeFeet(lX: SwapXY3d ? -_feetSynchronizer?.CopYLeft ?? 0 : _feetSynchronizer?.CopXLeft ?? 0, lY: SwapXY3d ? _feetSynchronizer?.CopXLeft ?? 0 : _feetSynchronizer?.CopYLeft ?? 0, rX: SwapXY3d ? -_feetSynchronizer?.CopYRight ?? 0 : _feetSynchronizer?.CopXRight ?? 0, rY: SwapXY3d ? _feetSynchronizer?.CopXRight ?? 0 : _feetSynchronizer?.CopYRight ?? 0, leftAngle: SwapXY3d ? 90 + _feetSynchronizer?.AngleLeft ?? 90 : _feetSynchronizer?.AngleLeft ?? 0, rightAngle: SwapXY3d ? -90 + _feetSynchronizer?.AngleRight ?? -90 : _feetSynchronizer?.AngleRight ?? 0);
            }
        }

        /// <summary>
        /// Uses the same mapping and fallbacks as InitFootPos, but targets the 3D quadrants.
        /// </summary>
        protected void Init3d()
        {
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D])
            {
                ForceChart3dViewModel content = quadrant.Content.ForceChart3d;
                content.SynchronizeFeet(lX: SwapXY3d ? -_feetSynchronizer?.CopYLeft ?? 0 : _feetSynchronizer?.CopXLeft ?? 0, lY: SwapXY3d ? _feetSynchronizer?.CopXLeft ?? 0 : _feetSynchronizer?.CopYLeft ?? 0, rX: SwapXY3d ? -_feetSynchronizer?.CopYRight ?? 0 : _feetSynchronizer?.CopXRight ?? 0, rY: SwapXY3d ? _feetSynchronizer?.CopXRight ?? 0 : _feetSynchronizer?.CopYRight ?? 0, leftAngle: SwapXY3d ? 90 + _feetSynchronizer?.AngleLeft ?? 90 : _feetSynchronizer?.AngleLeft ?? 0, rightAngle: SwapXY3d ? -90 + _feetSynchronizer?.AngleRight ?? -90 : _feetSynchronizer?.AngleRight ?? 0);
            }
        }

        /// <summary>
        /// Each chart's menu items under a quantity and then a series mirror that series'
        /// visibility. Toggling an item shows or hides the series, edits the saved live layout and
        /// resizes the chart. The chart's position in Charts is used as the index into
        /// LiveLayout.Charts, so the two lists are matched by order.
        /// </summary>
        protected void BindMenu()
        {
            int chartIndex = 0;
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> segment in Charts)
            {
                foreach (AllTypes type in Enum.GetValues(typeof(AllTypes)))
                {
                    foreach (Series seriesType in Enum.GetValues(typeof(Series)))
                    {
                        segment.Menu.GetDescendants(type).SelectMany(x => x.GetDescendants(seriesType)).ToList().ForEach(delegate (MenuViewModel x)
                        {
                            SeriesModel series = segment.Content.GetSeries(type, seriesType);
                            if (series != null)
                            {
                                // A copy taken per item, so each handler keeps its own chart's
                                // index rather than the loop's final value.
                                int ind = chartIndex;
                                x.IsSelected = series.IsVisible;
                                x.Triggered += (s, a) =>
                                {
                                    // Disabled items are ignored. The new IsSelected value decides
                                    // whether the series is removed or added.
                                    if (x.IsEnabled)
                                    {
                                        if (x.IsSelected == false)
                                        {
                                            series.IsVisible = false;
                                            _removeChartSeries(series.SubType, series.SeriesType, ind);
                                            segment.Content.OnResize();
                                        }
                                        else
                                        {
                                            series.IsVisible = true;
                                            _addChartSeries(series.SubType, series.SeriesType, ind);
                                            segment.Content.OnResize();
                                        }
                                    }
                                };
                            }
                        });
                    }
                }
                chartIndex++;
            }
        }

        /// <summary>
        /// Call once only. A second call throws on the duplicate dictionary keys. Only the first
        /// quadrant is created with a camera.
        /// </summary>
        protected void InitQuadrants(int quadrantNumber)
        {

            // An empty list is created for every mode, so the handlers can index any mode without
            // checking.
            foreach (QuadrantTypes type in Enum.GetValues(typeof(QuadrantTypes)))
            {
                QuadrantTypes.Add(type, new List<LayoutSegmentViewModel<QuadrantViewModel>>());
            }

            for (int i = 0; i < quadrantNumber; i++)
            {
                Quadrants.Add(new LayoutSegmentViewModel<QuadrantViewModel>(
                    new QuadrantViewModel(width: 800, height: 400, imager: Imager, serialNumber: null, initCamera: i == 0, distance: Distance ,reversePlates: ReversePlates),
                    new QuadrantMenu(1)));
            }

            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in Quadrants)
            {
                quadrant.Menu.GetDescendants("Camera").First().Triggered += (s, e) =>
                {
                    // e is the item's new selected state; only a selection (true) switches the
                    // quadrant.
                    if (e)
                    {
                        quadrant.Content.ActivateItem(quadrant.Content.CameraScreen);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Remove(quadrant);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Remove(quadrant);
                        if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Contains(quadrant))
                        {
                            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Add(quadrant);
                            Timer<byte[], CameraViewModel> synchronizer = quadrant.Content.CameraScreen?.Synchronizer;
                            // Started only once per quadrant. The timer then shows whatever frame
                            // _cameraHandler last put into NextCallbackArg.
                            if (synchronizer != null && !synchronizer.IsRunning)
                            {
                                synchronizer.Callback = (pixels, owner) =>
                                {
                                    owner.SetRawPixels(pixels);
                                };
                                synchronizer.StartTimer();
                            }
                        }
                    }
                };

                quadrant.Menu.GetDescendants("2D Chart").First().Triggered += (s, e) =>
                {
                    if (e)
                    {
                        quadrant.Content.ActivateItem(quadrant.Content.FootPosition);

                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Remove(quadrant);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Remove(quadrant);

                        if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Contains(quadrant))
                        {
                            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Add(quadrant);
                        }
                        // Reapplies the feet calibration so the quadrant just switched to this
                        // mode shows it.
                        InitFootPos();
                    }
                };

                quadrant.Menu.GetDescendants("3D Chart").First().Triggered += (s, e) =>
                {
                    if (e)
                    {
                        quadrant.Content.ActivateItem(quadrant.Content.ForceChart3d);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Remove(quadrant);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Remove(quadrant);
                        if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Contains(quadrant))
                        {
                            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Add(quadrant);
                        }
                        Init3d();
                    }
                };
            }
        }

        /// <summary>
        /// Applies a chart unit changed in the settings to the series already shown.
        /// </summary>
        public void ChangeChartUnit()
        {
            InitSeries();
        }

        /// <summary>
        /// Creates the series of each chart, or on a later call sets the current unit on them.
        /// </summary>
        protected void InitSeries()
        {
            // The force unit is read fresh on each call, so ChangeChartUnit picks up the new
            // setting.
            ForceUnit fuC = User.Settings.ChartsUnits.ForceUnit;
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> segment in Charts)
            {
                Dictionary<AllTypes, Dictionary<Series, SeriesModel>> value;
                // Segments sharing an Id would share one set of series, so segment Ids must be
                // unique.
                if (!_allSeries.TryGetValue(segment.Id, out value))
                    _allSeries.Add(segment.Id, value = new Dictionary<AllTypes, Dictionary<Series, SeriesModel>>());
                foreach (AllTypes type in Enum.GetValues(typeof(AllTypes)))
                {
                    // Quantities that the force unit does not apply to keep coefficient 1 and no
                    // unit name.
                    double coefficient = 1.0;
                    string strForceUnit = null;
                    if (UnitCoefficientDictionary.ForceUnitCoefficientApplies(type))
                    {
                        coefficient = UnitCoefficientDictionary.ForceUnitCoefficient[fuC];
                        strForceUnit = UnitCoefficientDictionary.GetUnitShortName(fuC);
                    }
                    List<StackPanel> panels = new List<StackPanel>();
                    // The torque quantity gets one label panel each for Left, Right and Total. In
                    // percent mode the label reads Nm over kg, and the coefficient becomes 100 /
                    // weight / kilogram coefficient.
                    if (type == AllTypes.Tz)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            StackPanel panel = new StackPanel() { Margin = new System.Windows.Thickness(0, -2, 0, -2), Orientation = System.Windows.Controls.Orientation.Vertical };
                            panels.Add(panel);
                            if (fuC == ForceUnit.Percents)
                            {
                                panel.Children.Add(new TextBlock() { Text = "Nm", TextDecorations = TextDecorations.Underline, FontSize = 10 });

                                panel.Children.Add(new TextBlock() { Text = "kg", Background = new SolidColorBrush(Colors.Transparent), Margin = new System.Windows.Thickness(0, -3, 6, 0), FontSize = 10 });
                                coefficient = 100 / PlayerWeight / UnitCoefficientDictionary.ForceUnitCoefficient[ForceUnit.Kilograms];
                            }
                            else
                            {
                                panel.Margin = new System.Windows.Thickness(0, 3, 0, 0);
                                panel.Children.Add(new TextBlock() { Text = "Nm", FontSize = 10 });
                            }
                        }
                    }
                    // Any quantity whose integer value is also defined in Momentum gets 0.001,
                    // overriding any coefficient set above.
                    if (Enum.IsDefined(typeof(Momentum), (int)type))
                    {
                        coefficient = 0.001;
                    }
                    // Series that already exist are updated in place and the loop skips creation,
                    // so charts keep the same objects they are bound to.
                    if (value.TryGetValue(type, out Dictionary<Series, SeriesModel> shown))
                    {
                        shown[Series.Left].SetUnit(coefficient, strForceUnit, panels?.TryGetAt(0));
                        shown[Series.Right].SetUnit(coefficient, strForceUnit, panels?.TryGetAt(1));
                        shown[Series.Total].SetUnit(coefficient, strForceUnit, panels?.TryGetAt(2));
                        continue;
                    }
                    // For non-torque quantities the panel list is empty. Each series holds up to
                    // 100 points.
                    value.Add(type, new Dictionary<Series, SeriesModel>
                    {
                        { Series.Left, new SeriesModel(type, Series.Left, coefficient, strForceUnit, panels?.TryGetAt(0)) { MaxPoints = 100 } },
                        { Series.Right, new SeriesModel(type, Series.Right, coefficient, strForceUnit, panels?.TryGetAt(1)) { MaxPoints = 100 } },
                        { Series.Total, new SeriesModel(type, Series.Total, coefficient, strForceUnit, panels?.TryGetAt(2)) { MaxPoints = 100 } }
                    });
                }
            }
        }

        /// <summary>
        /// Pushes one sample per side into every chart's series for this quantity, visible or not.
        /// This relies on InitSeries having created every quantity for each chart.
        /// </summary>
        public void AddValues(double left, double right, double total, AllTypes type)
        {
            foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> chart in _allSeries)
            {

                Dictionary<Series, SeriesModel> currSDict = chart.Value[type];
                currSDict[Series.Left].AddValue(left);
                currSDict[Series.Right].AddValue(right);
                currSDict[Series.Total].AddValue(total);
            }
        }

        public void AddValues(IEnumerable<double> left, IEnumerable<double> right, IEnumerable<double> total, AllTypes type)
        {
            foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> chart in _allSeries)
            {

                Dictionary<Series, SeriesModel> currSDict = chart.Value[type];
                currSDict[Series.Left].AddRange(left);
                currSDict[Series.Right].AddRange(right);
                currSDict[Series.Total].AddRange(total);
            }
        }

        /// <summary>
        /// The segment's series are created only by a later InitSeries call, which keys them by
        /// segment.Id.
        /// </summary>
        public LayoutSegmentViewModel<ChartSeriesViewModel> AddChartSegment()
        {
            LayoutSegmentViewModel<ChartSeriesViewModel> segment = new LayoutSegmentViewModel<ChartSeriesViewModel>(
                    new ChartSeriesViewModel(),
                    new ChartMenu(true));
            Charts.Add(segment);
            return segment;
        }

        public void Dispose()
        {
            // The camera handler is detached before each camera is disposed. Every series is
            // disposed, then the provider is stopped.
            Imager.Dispose();
            foreach (CameraViewModel camera in Cameras)
            {
                camera.Camera.ImageGrabbed -= _cameraHandler;
                camera.Dispose();
            }
            Singulars = null;
            foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> dictionary in _allSeries)
            {
                foreach (KeyValuePair<AllTypes, Dictionary<Series, SeriesModel>> innerSDic in dictionary.Value)
                {
                    foreach (KeyValuePair<Series, SeriesModel> item in innerSDic.Value)
                    {
                        item.Value.Dispose();
                    }
                }
            }
            _dp.NewData -= _kistlerReadoutsHandler;
            _dp.Stop();
            GC.Collect();
        }

        private void _swap(ref float a, ref float b)
        {
            float temp = a;
            a = b;
            b = temp;
        }

        protected virtual void _kistlerReadoutsHandler(ReadoutsEntity p)
        {
            // The whole packet is buffered for capture, but the live displays below use only the
            // last sample of each channel; an empty channel yields 0.
            if (_canCapture)
            {
                _dataBuffer.Add(p);
            }
            // ReSharper disable once PossibleMultipleEnumeration
            float fx1 = p.Fx1.LastOrDefault();
            float fx2 = p.Fx2.LastOrDefault();
            float fy1 = p.Fy1.LastOrDefault();
            float fy2 = p.Fy2.LastOrDefault();
            float fz1 = p.Fz1.LastOrDefault();
            float fz2 = p.Fz2.LastOrDefault();

            // Vertical forces are clamped to at least 1, so the pressure split never divides by
            // zero. For example, 0.2 and 600 become 1 and 600, giving a left pressure of 100 × 1 /
            // 601 ≈ 0.17 %.
            fz1 = fz1 > 1 ? fz1 : 1;
            fz2 = fz2 > 1 ? fz2 : 1;

            float leftCopX = p.LeftCoPXCoordinate.LastOrDefault();
            float leftCopY = p.LeftCoPYCoordinate.LastOrDefault();
            float rightCopX = p.RightCoPXCoordinate.LastOrDefault();
            float rightCopY = p.RightCoPYCoordinate.LastOrDefault();
            float ax1 = p.Ax1.LastOrDefault();
            float ax2 = p.Ax2.LastOrDefault();
            float ay1 = p.Ay1.LastOrDefault();
            float ay2 = p.Ay2.LastOrDefault();
            float tz1 = p.Tz1.LastOrDefault();
            float tz2 = p.Tz2.LastOrDefault();

            // Total torque is computed from the clamped vertical forces and then scaled like the
            // per-plate torques.
            float totalTorque = p.CalculateTotalTorque(ax1, ax2, ay1, ay2, fx1, fx2, fy1, fy2, fz1, fz2);

            tz1 *= _torqueCoefficient;
            tz2 *= _torqueCoefficient;
            totalTorque *= _torqueCoefficient;

            // With SwapXY2d, Fx values go into the Fy series and Fy values into the Fx series,
            // each multiplied by its reversal sign.
            AddValues(XReversal2d * fx1, XReversal2d * fx2, XReversal2d * (fx1 + fx2), SwapXY2d ? AllTypes.Fy : AllTypes.Fx);
            AddValues(YReversal2d * fy1, YReversal2d * fy2, YReversal2d * (fy1 + fy2), SwapXY2d ? AllTypes.Fx : AllTypes.Fy);
            AddValues(fz1, fz2, fz1 + fz2, AllTypes.Fz);
            AddValues(tz1, tz2, totalTorque, AllTypes.Tz);

            // Exceptions raised while updating the quadrants are swallowed, so chart refresh below
            // still runs.
            try
            {
                foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition])
                {
                    quadrant.Content.FootPosition.LeftPressure.Percentage = (100 * fz1) / (fz1 + fz2);
                    quadrant.Content.FootPosition.RightPressure.Percentage = (100 * fz2) / (fz1 + fz2);
                    quadrant.Content.FootPosition.SetLeft(SwapXY3d ? -leftCopY : leftCopX, SwapXY3d ? leftCopX : leftCopY);
                    quadrant.Content.FootPosition.SetRight(SwapXY3d ? -rightCopY : rightCopX, SwapXY3d ? rightCopX : rightCopY);
                }
                foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D])
                {
                    // Both plates' vectors use vertical force at one third and the CoP with the
                    // same swap as the foot view. The total vector is drawn with the scaled total
                    // torque times 3.
                    quadrant.Content.ForceChart3d.SetLeft(SwapXY3d ? -fy1 : fx1, SwapXY3d ? fx1 : fy1, fz1 * _zCoefficient, tz1, SwapXY3d ? -leftCopY : leftCopX, SwapXY3d ? leftCopX : leftCopY);
                    quadrant.Content.ForceChart3d.SetRight(SwapXY3d ? -fy2 : fx2, SwapXY3d ? fx2 : fy2, fz2 * _zCoefficient, tz2, SwapXY3d ? -rightCopY : rightCopX, SwapXY3d ? rightCopX : rightCopY);
                    quadrant.Content.ForceChart3d.UpdateTotalVector(totalTorque * 3);
                }
            }
            catch { }
            // Invoke blocks the provider's thread until every chart has redrawn on the UI thread.
            // Nothing happens before the view attaches.
            _view?.Dispatcher.Invoke(() =>
            {
                foreach (LayoutSegmentViewModel<ChartSeriesViewModel> chart in Charts)
                {
                    chart.Content.UpdateSeries();
                }
            });
        }

        protected virtual void _cameraHandler(Basler.Pylon.ImageGrabbedEventArgs e, CameraViewModel camera)
        {
            // The pixels are copied out of the grab result, and a missing chunk timestamp becomes
            // 0.
            CameraFrame cameraFrame = new CameraFrame
            {
                PixelData = (e.GrabResult.PixelData as byte[]).ToArray(),
                TimeStamp = e.GrabResult.ChunkData[Basler.Pylon.PLGigEChunkData.ChunkTimestamp].GetValueOrDefault(0L)
            };

            if (_canCapture)
            {
                camera.CameraBuffer.Add(cameraFrame);
            }
            byte[] pixelData = cameraFrame.PixelData.ToArray();

            // A copy, because a quadrant's mode may change on the UI thread meanwhile.
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].ToList())
            {
                // Each camera quadrant's timer gets only the newest frame, and a later frame
                // overwrites one not yet shown.
                quadrant.Content.CameraScreen.Synchronizer.NextCallbackArg = pixelData;
            }
        }

        /// <summary>
        /// The 9260AA3 plate keeps the 2D axes unswapped with X sign +1 and swaps the 3D axes. All
        /// other plates swap the 2D axes and leave the 3D axes as they are.
        /// </summary>
        private void CheckPlatesOrientation()
        {
            if (User.Settings.ForcePlateType == ForcePlateType.Kistler9260AA3)
            {
                XReversal2d *= -1;
                SwapXY2d = false;
                SwapXY3d = true;
            }
            else
            {
                SwapXY2d = true;
                SwapXY3d = false;
            }
        }

        private void _updateSettings()
        {
            // Cancelling the previous token makes an earlier pending save skip its write. With
            // calls at 0 s and 1 s, only the second one saves, at about 4 s.
            _cancellationTokenSorce.Cancel();
            _cancellationTokenSorce = new CancellationTokenSource();
            // Writes the changed live layout about 3 s after the last call, on a pool thread.
            var token = _cancellationTokenSorce.Token;
            Task.Run(async () =>
            {
                await Task.Delay(3000);
                // The delay itself has no token, so a cancelled save still waits the full 3 s
                // before it checks and exits.
                if (!token.IsCancellationRequested)
                {
                    UserSettingsLogic.UpdateSeries(User.Settings);
                    User.RefreshSettings();
                }
            });
        }

        private void _removeChartSeries(AllTypes type, Series series, int chart)
        {
            Models.Entities.Chart c = User.Settings.LiveLayout.Charts[chart];
            // Only the first entry matching both the quantity and the side is removed, and a save
            // is scheduled only when a match was found.
            ChartSeries seriesEntity = c.ChartSeries.FirstOrDefault(x => (x.Type == type) && (x.Series == series));
            if (seriesEntity != null)
            {
                c.ChartSeries.Remove(seriesEntity);
                _updateSettings();
            }
        }

        private void _addChartSeries(AllTypes type, Series series, int chart)
        {
            Models.Entities.Chart c = User.Settings.LiveLayout.Charts[chart];
            // The new entry points to the chart's Id, and a save is scheduled each time.
            c.ChartSeries.Add(new ChartSeries()
            {
                ChartId = c.Id,
                Series = series,
                Type = type
            });
            _updateSettings();
        }

    }
}
