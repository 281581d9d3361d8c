/*
 * Replays one recorded shot. The constructor reads the plate distance, the Syvatro launch data,
 * the club and the per-frame readouts from the capture, and moves the camera frames into the
 * Imager. It then disposes the capture and wires a frame Player to the player controls, the
 * markers manager and the keyboard. InitQuadrants, InitSeries and BindMenu build the layout, and
 * AddValues then fills _allSeries, which maps each chart id, series type and side to a
 * SeriesModel. Menu toggles and club changes are written to storage after a short debounce.
 * Saving, deleting, comment edits and exports use Capture.CaptureId, or the id that SaveCapture
 * created when the capture had none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Microsoft.Win32;
using Newtonsoft.Json;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.Imaging;
using ValnoDor.Models;
using ValnoDor.Models.Archive;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using ValnoDor.ViewModels.Replay.Controls;
using ValnoDor.ViewModels.Shared;
using ValnoDor.ViewModels.Shared.ClubSelector;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Chart;
using ValnoDor.ViewModels.Shared.Controls.Menu;
using ValnoDor.ViewModels.Shared.Controls.Menu.Chart;
using ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant;
using Series = ValnoDor.Models.Chart.Enums.Series;
using Momentum = ValnoDor.Models.Chart.Enums.Momentum;
using SelviVel.Dictionaries;
using SelviVel.Models.Measurement;

using SyvatroMeasurement = ValnoDor.Models.Entities.SyvatroMeasurement;

namespace ValnoDor.ViewModels.Replay
    {
    /// <summary>
    /// Base class for viewing captured shot
    /// </summary>
    public abstract class ReplayCore : CoreViewModel
        {
        #region DATA

        /// <summary>
        /// Back end logic that handles player controls
        /// </summary>
        protected readonly Player<SingleScanReadouts> Player;
        /// <summary>
        /// Capture that should be visualized.
        /// </summary>
        protected readonly IPlayable<SingleScanReadouts> Capture;
        /// <summary>
        /// Should x and y axises should be swapped when drawing at 3d chart
        /// </summary>
        protected bool SwapXY3d;
        /// <summary>
        /// Sign multiplier for the 2d X axis. It starts at -1, and CheckPlatesOrientation
        /// multiplies it by -1 for one plate type, which gives 1.
        /// </summary>
        protected int XReversal2d = -1;
        protected int YReversal2d = 1;
        /// <summary>
        /// Starts true, and CheckPlatesOrientation sets it to false only for the plate type it
        /// tests.
        /// </summary>
        protected bool SwapXY2d = true;
        /// <summary>
        /// Collection of position of COP
        /// </summary>
        protected List<Point> CopTrace;
        /// <summary>
        /// Collection of left position of COP
        /// </summary>
        protected List<Point> CopTraceLeft;
        /// <summary>
        /// Collection of right position of COP
        /// </summary>
        protected List<Point> CopTraceRight;
        /// <summary>
        /// Handles places where new frame should be drawn
        /// </summary>
        protected Action<SingleScanReadouts, int> FrameHandler;
        /// <summary>
        /// Markers manager viewmodel
        /// </summary>
        protected MarkersManagerViewModel MarkersManager;
        #region Magic constants READ: https://en.wikipedia.org/wiki/Magic_number_(programming)#Unnamed_numerical_constants

        /// <summary>
        /// Both constants use float division: 1f / 3 is about 0.33333334 and 1f / 1000 is 0.001,
        /// while 1 / 3 in integers would give 0.
        /// </summary>
        protected const float _zCoefficient = 1f / 3;
        protected const float _torqueCoefficient = 1f / 1000;
        /// <summary>
        /// Set by AttachKeyCapture when the view attaches. Dispose removes KeyDown from its
        /// PreviewKeyDown.
        /// </summary>
        internal Window _window;
        /// <summary>
        /// Created by CreateMarker only when no active popup exists, and closed when deactivation
        /// is attempted.
        /// </summary>
        PopupViewModel<MarkersManagerViewModel> _markersManagerView;
        PopupViewModel<ClubSelectorViewModel> _clubSelectorView;
        #endregion
        /// <summary>
        /// Created at field initialization, so it already exists when the constructor subscribes to
        /// ClubSelected and calls SelectClub.
        /// </summary>
        protected ClubSelectorViewModel ClubSelector = new ClubSelectorViewModel();
        /// <summary>
        /// Holds the id that CaptureLogic.CreateCapture returns in SaveCapture and stays null until
        /// then. Delete, EditComment, the exports and _updateClub fall back to it when
        /// Capture.CaptureId is null.
        /// </summary>
        int? _savedCaptureId;
        bool _isSaved;
        /// <summary>
        /// Backing field for SyvatroMeasurement. The property setter also copies each assigned
        /// value onto Capture.
        /// </summary>
        LaunchData _syvatroMeasurement;

        #endregion

        #region .ctor
        /// <summary>
        /// Base constructor for replay view.
        /// </summary>
        /// <param name="capture">Capture to visualize</param>
        /// <param name="syvatroMeasurementId">Syvatro Measurement associated with the capture.</param>
        public ReplayCore(IPlayable<SingleScanReadouts> capture, Guid? syvatroMeasurementId = null)
            : base(true)
            {
            // The distance comes from the first source that has one: the live handler's readouts,
            // then the saved capture's readouts entity, then User.Settings.PlatesDistance. For
            // example, a CaptureHandler with null Readouts and no saved capture gets the user's
            // plate distance. The parameter is read here because the Capture field is not assigned
            // yet.
            Distance = (capture as CaptureHandler)?.Readouts?.Distance
                       ?? capture?.SavedCapture?.ReadoutsEntity?.Distance ?? User.Settings.PlatesDistance;

            // Assigned before SetupTopMenu, which reads the player name and creation date through
            // Capture.SavedCapture.
            Capture = capture;
            SetupTopMenu();

            // Set before HandleSyvatroMeasurement, because the launch monitor handlers compare
            // incoming ids against it. HasSyvatro is also decided there, before any menu that
            // takes it is built.
            SyvatroMeasurementId = syvatroMeasurementId;
            HandleSyvatroMeasurement(syvatroMeasurementId);

            // Subscribed before the SelectClub call below, so any ClubSelected that the call
            // raises already reaches the handler, which refreshes CurrentIcon and CurrentClub.
            ClubSelector.ClubSelected += ClubSelector_ClubSelected;

            // The deactivation handler unhooks the events added in this constructor and in
            // HandleSyvatroMeasurement.
            AttemptingDeactivation += ReplayCore_AttemptingDeactivation;

            // "Clubs" is the fallback name when the capture has no club. _updateClub never
            // persists a club with that name.
            ClubSelector.SelectClub(Capture.Club ?? "Clubs", false, true);
            // Null for an unsaved capture. Export uses this value to preset IncludePlayerInfo.
            PlayerId = Capture?.SavedCapture?.PlayerId;
            // The Player keeps its own reference to the capture and runs at 30 frames per second.
            // It is created before InitVideo disposes the capture.
            Player = new Player<SingleScanReadouts>(capture)
                {
                FPS = 30
                };
            // Taken before InitVideo, which reads each frame's CameraFrame from these items and
            // then sets it to null.
            Singulars = capture.GetListOfSingulars();
            // The Imager must exist before InitVideo assigns its Frames, and before InitQuadrants
            // hands it to every QuadrantViewModel.
            Imager = new Imager(816, 410, 800, 400, PixelDataFormat.BG);

            // AttachKeyCapture calls MarkersManager.BindKeyDown, and MarkersManager is assigned
            // further down in this constructor.
            ViewAttached += AttachKeyCapture;
            // InitVideo ends by disposing Capture. The rest of the class still reads properties
            // such as CaptureId, IsSaved and IsLoadedFromFile from it.
            InitVideo();
            // Forces a collection right after InitVideo has dropped every CameraFrame reference
            // from the readouts.
            GC.Collect();
            // PlayerView must exist first, because InitMarkersManager passes it to the
            // MarkersManagerViewModel constructor and to AssignPlayerActions.
            InitPlayerView();
            InitMarkersManager();
            // Sets SwapXY2d, SwapXY3d and XReversal2d. InitFootPos and Init3d read SwapXY3d when
            // they place the feet.
            CheckPlatesOrientation();
            }
        #endregion

        /// <summary>
        /// The player name defaults to the saved capture's player, or "Unknown player". When the
        /// replay comes from the archive, the archived client's name and the session date replace
        /// it.
        /// </summary>
        private void SetupTopMenu()
            {
            TopMenu.CanCaptureMode = true;
            TopMenu.CanCompareMode = false;
            TopMenu.CanLibrary = true;
            TopMenu.CanSettings = true;
            TopMenu.IsSimplified = true;
            // Only a boxed true in the session counts. A missing value, a false or a value of
            // another type gives false. CanCreateMarker and CanShowClubSelector use the same test.
            TopMenu.IsFromArchive = (GetFromSession("FromArchive") as bool?) == true;
            TopMenu.IsLiveView = false;
            TopMenu.PlayerName = Capture?.SavedCapture?.Player.FullName ?? "Unknown player";
            TopMenu.ReplayDate = Capture?.SavedCapture?.CreationDate ?? DateTime.Now;
            // The as cast yields null for a missing value or a value that is not an int.
            int? clientId = GetFromSession("ShowArchivedClient") as int?;

            // The archive override needs both the flag and a client id. If ArchiveLogic.GetUser
            // returns null, the defaults set above stay.
            if (TopMenu.IsFromArchive && clientId != null)
                {
                ArchivedUser user = ArchiveLogic.GetUser((int)clientId);
                if (user != null)
                    {
                    TopMenu.PlayerName = user.FirstName + " " + user.LastName;
                    // Falls back to the current time when the session holds no DateTime under that
                    // key.
                    TopMenu.ReplayDate = (Session["ArchivedCaptureDate"] as DateTime?) ?? DateTime.Now;
                    }
                }
            }

        /// <summary>
        /// Multiplies XReversal2d instead of assigning it, so each call flips the sign again. The
        /// constructor calls it once, which turns the initial -1 into 1 for the tested plate type.
        /// Any other plate type keeps the 2d swap on and the 3d swap off.
        /// </summary>
        private void CheckPlatesOrientation()
            {
            if (User.Settings.ForcePlateType == ForcePlateType.Kistler9260AA3)
                {
                XReversal2d = XReversal2d * -1;
                SwapXY2d = false;
                SwapXY3d = true;
                }
            else
                {
                SwapXY2d = true;
                SwapXY3d = false;
                }
            }

        /// <summary>
        /// Raising change notifications for both forwarded properties lets bindings read the new
        /// club and icon. _updateClub then schedules the delayed write to storage.
        /// </summary>
        private void ClubSelector_ClubSelected(object sender, EventArgs e)
            {
            NotifyOfPropertyChange(() => CurrentIcon);
            NotifyOfPropertyChange(() => CurrentClub);
            _updateClub();
            }

        /// <summary>
        /// Undoes the subscriptions made in the constructor and in HandleSyvatroMeasurement, and
        /// force-closes any open markers or club popup. It unhooks itself at the end, so a later
        /// deactivation attempt does not run it again.
        /// </summary>
        private void ReplayCore_AttemptingDeactivation(object sender, DeactivationEventArgs e)
            {
            ClubSelector.ClubSelected -= ClubSelector_ClubSelected;
            LaunchMonitorManager.MeasurementUpdated -= LaunchMonitorManager_MeasurementUpdated;
            LaunchMonitorManager.TrackerStateUpdated -= LaunchMonitorManager_TrackerStateUpdated;
            _markersManagerView?.Close(true);
            _clubSelectorView?.Close(true);
            AttemptingDeactivation -= ReplayCore_AttemptingDeactivation;
            ViewAttached -= AttachKeyCapture;
            }

        /// <summary>
        /// Initializes video.
        /// </summary>
        private void InitVideo()
            {
            // Goes through the IsSaved property, so CanShowSavingPopup, CanDelete and CanExport
            // are re-notified.
            IsSaved = Capture.IsSaved;
            // Frames are prepared only for an unsaved capture that has video. These are the frames
            // SaveCapture later stores, through ConvertedFrames or BitmapFrames.
            if (Capture.HasVideo && !IsSaved)
                {
                if (!Capture.IsVideoImage && !IsSaved)
                    {
                    // Already-converted byte frames are copied into an array and given to the
                    // Imager without further processing.
                    if (Capture.IsConverted)
                        {
                        ConvertedFrames = Capture.ByteFrames.ToArray();
                        Imager.Frames = ConvertedFrames;
                        }
                    else
                        {
                        // Raw camera frames are collected from each readout. Non-RGB data goes
                        // through Imager.ConvertFrames, and RGB data has its red and blue channels
                        // swapped.
                        Imager.Frames = Singulars.Select(x => x.CameraFrame).ToArray();
                        if (!Capture.IsVideoRgb)
                            Imager.ConvertFrames();
                        else
                            Imager.SwapRgbWithBgr();

                        // ConvertedFrames keeps the converted bytes, and SaveCapture passes them
                        // as vid.
                        ConvertedFrames = Imager.Frames;
                        }
                    }
                else
                    {
                    // Image-type video is kept as bitmaps, and SaveCapture passes them as
                    // bitmapFrames.
                    BitmapFrames = Capture.Frames;
                    }
                }

            // Every readout loses its camera frame on all paths, including saved captures and
            // captures without video. Any frames still needed are held by the Imager,
            // ConvertedFrames or BitmapFrames.
            foreach (var singular in Singulars)
                singular.CameraFrame = null;

            // The capture is disposed once its frames have been taken. The Player created in the
            // constructor keeps its reference.
            Capture.Dispose();
            }

        /// <summary>
        /// Initializes the markers manager.
        /// </summary>
        private void InitMarkersManager()
            {
            // CaptureId is null for an unsaved capture. SaveCapture assigns the new id here, and
            // onto every marker, after saving.
            MarkersManager = new MarkersManagerViewModel(PlayerView);
            MarkersManager.CaptureId = Capture.CaptureId;
            MarkersManager.AssignPlayerActions(PlayerView);
            MarkersManager.MarkerAdded += AddMarker;
            MarkersManager.MarkerRemoved += RemoveMarker;
            // Shows the named marker on every chart and on every quadrant currently in camera
            // mode. Quadrants in other modes are not touched.
            MarkersManager.MarkerActivated += name =>
            {
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> segment in Charts)
                segment.Content.SetMarker(name, true);
            foreach (LayoutSegmentViewModel<QuadrantViewModel> segment in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera])
                segment.Content.CameraScreen.SetMarker(name, true);
            };

            // Hides the marker labels on the same charts and camera quadrants that MarkerActivated
            // updates.
            MarkersManager.MarkerDeactivated += () =>
            {
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> segment in Charts)
                segment.Content.IsMarkerLabelVisible = false;
            foreach (LayoutSegmentViewModel<QuadrantViewModel> segment in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera])
                segment.Content.CameraScreen.IsMarkerLabelVisible = false;
            };

            // When playback ends, the markers manager's own player controls are paused as well as
            // the main ones.
            Player.OnFinish += MarkersManager.Player.Controls.Pause;
            }


        private void InitPlayerView()
            {
            // The timer text starts at frame "1" and time "00:00" until the Player reports a
            // frame.
            PlayerView = new PlayerViewModel();
            PlayerView.Timer.Frames = "1";
            PlayerView.Timer.Time = "00:00";

            // Each control action is forwarded to the Player and then IsPaused is set. KeyDown
            // reads that flag to choose between Play and Pause, so stepping to the next or
            // previous frame counts as paused.
            Player.OnFinish += PlayerView.Controls.Pause;
            PlayerView.Controls.OnPlay += Player.Play;
            PlayerView.Controls.OnPlay += () => PlayerView.Controls.IsPaused = false;
            PlayerView.Controls.OnPause += Player.Stop;
            PlayerView.Controls.OnPause += () => PlayerView.Controls.IsPaused = true;
            PlayerView.Controls.OnGoNext += Player.Increment;
            PlayerView.Controls.OnGoNext += () => PlayerView.Controls.IsPaused = true;
            PlayerView.Controls.OnGoPrev += Player.Decrement;
            PlayerView.Controls.OnGoPrev += () => PlayerView.Controls.IsPaused = true;
            }

        /// <summary>
        /// Binds the menu.
        /// </summary>
        protected void BindMenu()
            {
            // The counter i is the chart's position in Charts, and _addChartSeries and
            // _removeChartSeries use it to index User.Settings.ReplayLayout.Charts. Charts must
            // therefore be in the same order as the stored layout charts. Each menu item found
            // under a series type and a side is bound to that chart's matching series.
            int i = 0;
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> segment in Charts)
                {
                foreach (AllTypes type in Enum.GetValues(typeof(AllTypes)))
                    {
                    foreach (Series seriesType in Enum.GetValues(typeof(Series)))
                        {
                        // Collects the side items nested under the type items of this chart's
                        // menu. A type with no menu item yields an empty list and binds nothing.
                        IEnumerable<MenuViewModel> list = segment.Menu.GetDescendants(type)
                                                                 .SelectMany(x => x.GetDescendants(seriesType));
                        foreach (MenuViewModel x in list)
                            {
                            SeriesModel series = segment.Content.GetSeries(type, seriesType);

                            // A combination the chart has no series for leaves its menu item
                            // without a handler.
                            if (series == null)
                                continue;

                            // Copies the counter, because the lambda would otherwise read i when
                            // it runs, after the loop has advanced it.
                            int index = i;
                            // The menu check state starts from the series' current visibility.
                            x.IsSelected = series.IsVisible;
                            x.Triggered += (s, a) =>
                            {
                            // Triggers on disabled items change nothing.
                            if (x.IsEnabled)
                                {
                                // When IsSelected is null the else branch runs and the series is
                                // shown. Otherwise the result of Not on IsSelected decides whether
                                // the series is hidden.
                                if (x.IsSelected?.Not() ?? false)
                                    {
                                    series.IsVisible = false;
                                    // The layout entry is removed and a delayed settings save is
                                    // scheduled. OnResize then lays the chart out again without
                                    // the hidden series.
                                    _removeChartSeries(series.SubType, series.SeriesType, index);
                                    segment.Content.OnResize();
                                    }
                                else
                                    {
                                    series.IsVisible = true;
                                    // The layout entry is added and the same delayed save is
                                    // scheduled.
                                    _addChartSeries(series.SubType, series.SeriesType, index);
                                    segment.Content.OnResize();
                                    }
                                }
                            };
                            }
                        }
                    }
                i++;
                }
            }

        /// <summary>
        /// Has two paths. For an unsaved capture with an id, the measurement comes from
        /// LaunchMonitorManager and the handlers keep it current. Otherwise a stored measurement is
        /// used. When called from the constructor, Charts and Quadrants are still empty, so
        /// UpdateSyvatroValues has no segments to fill at that point.
        /// </summary>
        protected void HandleSyvatroMeasurement(Guid? syvatroMeasurementId)
            {
            // Any given id sets HasSyvatro, even when no measurement is found for it.
            // IsMeasurementAvailable separately records whether data exists.
            HasSyvatro = syvatroMeasurementId != null;
            IsMeasurementAvailable = false;
            // A saved capture ignores the id and goes to the stored-measurement path.
            if (HasSyvatro && !Capture.IsSaved)
                {
                // The property setter also stores the converted measurement on Capture. A null
                // result leaves IsMeasurementAvailable false.
                SyvatroMeasurement = LaunchMonitorManager.GetMeasurement(syvatroMeasurementId.Value);
                LaunchMonitorManager.MeasurementUpdated += LaunchMonitorManager_MeasurementUpdated;
                LaunchMonitorManager.TrackerStateUpdated += LaunchMonitorManager_TrackerStateUpdated;
                if (SyvatroMeasurement != null)
                    {
                    IsMeasurementAvailable = true;
                    }

                // This matches what LaunchMonitorManager_TrackerStateUpdated does on a later
                // completion, but here both handlers stay subscribed.
                if (LaunchMonitorManager.IsComplete(syvatroMeasurementId.Value))
                    {
                    LaunchMonitor.DisableMeasuring();
                    }
                }

            else
                {
                // For saved or id-less captures, the first stored measurement wins, then the one
                // on the capture. Finding one sets HasSyvatro even when no id was given.
                SyvatroMeasurement = Capture?.SavedCapture?.SyvatroMeasurements?.FirstOrDefault()?.AsLaunchData()
                                      ?? Capture?.SyvatroMeasurement?.AsLaunchData();
                // A stored measurement turns HasSyvatro on even when no id was passed. Menus built
                // afterwards then include the Syvatro entries.
                if (SyvatroMeasurement != null)
                    {
                    IsMeasurementAvailable = true;
                    HasSyvatro = true;
                    UpdateSyvatroValues();
                    }
                }
            }



        /// <summary>
        /// Reacts only when tracking is complete and the id belongs to this replay. Both handlers
        /// are then removed, so no further updates for this measurement arrive, and measuring is
        /// disabled.
        /// </summary>
        void LaunchMonitorManager_TrackerStateUpdated(object sender, Guid e)
            {
            // A null SyvatroMeasurementId never equals the incoming id, so replays without an id
            // ignore every event.
            if (LaunchMonitorManager.IsComplete(e) && SyvatroMeasurementId == e)
                {
                LaunchMonitorManager.TrackerStateUpdated -= LaunchMonitorManager_TrackerStateUpdated;
                LaunchMonitorManager.MeasurementUpdated -= LaunchMonitorManager_MeasurementUpdated;
                LaunchMonitor.DisableMeasuring();
                }
            }

        /// <summary>
        /// Updates for other measurements are ignored. A match refetches the measurement, which the
        /// setter also copies onto Capture, and rebuilds every displayed row.
        /// </summary>
        void LaunchMonitorManager_MeasurementUpdated(object sender, Guid id)
            {
            if (SyvatroMeasurementId == id)
                {
                SyvatroMeasurement = LaunchMonitorManager.GetMeasurement(SyvatroMeasurementId.Value);
                UpdateSyvatroValues();
                }
            }

        /// <summary>
        /// Does nothing without HasSyvatro. Otherwise it rebuilds the value rows in every quadrant
        /// and chart from the measurement's GetValues, using the active data split and the user's
        /// length and velocity units.
        /// </summary>
        public void UpdateSyvatroValues()
            {
            if (!HasSyvatro)
                return;

            // A null measurement is replaced by an empty LaunchData, so its rows are still
            // produced and shown.
            var measurementData = (SyvatroMeasurement ?? new LaunchData())
                .GetValues(User.Settings.ActiveMeasurementDataSplit, new[] { User.Settings.LengthUnit, User.Settings.VelocityUnit }, true);
            foreach (var segment in Quadrants)
                {
                var values = measurementData.Select(val => new SyvatroValueViewModel()
                    {
                    Name = val.Name,
                    UnitText = val.UnitName,
                    Value = val.Value,
                    IsReducedAccuracy = val.IsReducedAccuracy,
                    ValueFormatter = value =>
                                     {
                                     // Anything that is not a decimal, including null, is shown as
                                     // no text. A value's own StringFormat takes precedence over
                                     // the magnitude rules below. All text uses the current
                                     // culture's separators.
                                     decimal? dec = value as decimal?;
                                     if (dec == null)
                                         return null;
                                     if (!string.IsNullOrWhiteSpace(val.StringFormat))
                                         return (dec.Value).ToString(val.StringFormat, CultureInfo.CurrentCulture);
                                     // Magnitude is tested on the absolute value, so negatives
                                     // follow the same rules. For example, 12345.6 becomes 12.3456
                                     // and is shown as "12.35k".
                                     if (Math.Abs(dec.Value) >= 10000)
                                         return (dec.Value / 1000).ToString("0.0#k", CultureInfo.CurrentCulture);
                                     // For example, 1234.4 is shown as "1234".
                                     if (Math.Abs(dec.Value) >= 1000)
                                         return (dec.Value).ToString("0000", CultureInfo.CurrentCulture);
                                     // For example, 123.44 is shown as "123.4" and 150 as "150".
                                     if (Math.Abs(dec.Value) >= 100)
                                         return (dec.Value).ToString("000.#", CultureInfo.CurrentCulture);
                                     // For example, 12.34 is shown as "12.3".
                                     if (Math.Abs(dec.Value) >= 10)
                                         return (dec.Value).ToString("00.#", CultureInfo.CurrentCulture);
                                     // Values below 10 keep up to two decimals. For example, 5.678
                                     // is shown as "5.68" and 0.5 as "0.5".
                                     return (dec.Value).ToString("#0.##", CultureInfo.CurrentCulture);
                                     }
                    });
                // The rows are passed to OrderBySequence with the active split as the sequence and
                // each row's Name as the key.
                values = values.OrderBySequence(User.Settings.ActiveMeasurementDataSplit, t => t.Name);
                // Clearing and re-adding replaces every row on each update, instead of editing the
                // existing rows.
                segment.Content.Syvatro.Values.Clear();
                segment.Content.Syvatro.Values.AddRange(values);
                }

            foreach (var segment in Charts)
                {
                // Rebuilt inside the loop, so each chart gets its own SyvatroValueViewModel
                // instances, separate from the quadrants' instances.
                var values = measurementData.Select(val => new SyvatroValueViewModel()
                    {
                    Name = val.Name,
                    UnitText = val.UnitName,
                    Value = val.Value,
                    IsReducedAccuracy = val.IsReducedAccuracy,
                    ValueFormatter = value =>
                                     {
                                     // Same formatter as the quadrant rows. A change to one must
                                     // be repeated in the other for charts and quadrants to show
                                     // the same text.
                                     decimal? dec = value as decimal?;
                                     if (dec == null)
                                         return null;
                                     if (!string.IsNullOrWhiteSpace(val.StringFormat))
                                         return (dec.Value).ToString(val.StringFormat, CultureInfo.CurrentCulture);
                                     if (Math.Abs(dec.Value) >= 10000)
                                         return (dec.Value / 1000).ToString("0.0#k", CultureInfo.CurrentCulture);
                                     if (Math.Abs(dec.Value) >= 1000)
                                         return (dec.Value).ToString("0000", CultureInfo.CurrentCulture);
                                     if (Math.Abs(dec.Value) >= 100)
                                         return (dec.Value).ToString("000.#", CultureInfo.CurrentCulture);
                                     if (Math.Abs(dec.Value) >= 10)
                                         return (dec.Value).ToString("00.#", CultureInfo.CurrentCulture);
                                     return (dec.Value).ToString("#0.##", CultureInfo.CurrentCulture);
                                     }
                    });
                values = values.OrderBySequence(User.Settings.ActiveMeasurementDataSplit, t => t.Name);
                segment.Content.Syvatro.Values.Clear();
                segment.Content.Syvatro.Values.AddRange(values);
                }
            }

        /// <summary>
        /// Initializes quadrants.
        /// </summary>
        /// <param name="quadrantNumber">Number of quadrants to initialize.</param>
        protected void InitQuadrants(int quadrantNumber)
            {
            // Adds an empty list for each quadrant type. A second call would throw from
            // Dictionary.Add because the keys already exist.
            foreach (QuadrantTypes type in Enum.GetValues(typeof(QuadrantTypes)))
                {
                QuadrantTypes.Add(type, new List<LayoutSegmentViewModel<QuadrantViewModel>>());
                }
            for (int i = 0; i < quadrantNumber; i++)
                {
                // Every quadrant shares the one Imager and receives the Distance and ReversePlates
                // values current at this point.
                LayoutSegmentViewModel<QuadrantViewModel> quadrant = new LayoutSegmentViewModel<QuadrantViewModel>(
                    new QuadrantViewModel(800, 400, Imager, null, distance: Distance, reversePlates: ReversePlates),
                    new QuadrantMenu(1, HasSyvatro));
                // Keys pressed inside a quadrant reach the same KeyDown handler as the window.
                quadrant.KeyEventHandler += this.KeyDown;
                Quadrants.Add(quadrant);
                }

            // Each mode item moves its quadrant into exactly one QuadrantTypes list and activates
            // the matching screen. A quadrant is in no list until one of its items first fires.
            // Triggers with false, such as unchecking, change nothing.
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in Quadrants)
                {
                quadrant.Menu.GetDescendants("Camera").First().Triggered += (s, e) =>
                {
                if (e)
                    {
                    // The Contains check keeps a repeated trigger from adding the quadrant to the
                    // camera list twice.
                    quadrant.Content.ActivateItem(quadrant.Content.CameraScreen);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Remove(quadrant);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Remove(quadrant);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Syvatro].Remove(quadrant);
                    if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Contains(quadrant))
                        {
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Add(quadrant);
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
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Syvatro].Remove(quadrant);
                    if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Contains(quadrant))
                        {
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Add(quadrant);
                        }
                    // Places the feet from the first readout in every quadrant now in the
                    // feet-position list, including quadrants that were already there.
                    InitFootPos(Singulars.First());
                    }
                };
                quadrant.Menu.GetDescendants("3D Chart").First().Triggered += (s, e) =>
                {
                if (e)
                    {
                    quadrant.Content.ActivateItem(quadrant.Content.ForceChart3d);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Remove(quadrant);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Remove(quadrant);
                    QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Syvatro].Remove(quadrant);
                    if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Contains(quadrant))
                        {
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Add(quadrant);
                        }
                    // Places the feet from the first readout in every quadrant now in the 3d list,
                    // including quadrants that were already there.
                    Init3d(Singulars.First());
                    }
                };

                // The Syvatro item is looked up only when HasSyvatro is set, the same flag the
                // QuadrantMenu was built with.
                if (HasSyvatro)
                    {
                    quadrant.Menu.GetDescendants("Syvatro").First().Triggered += (s, e) =>
                    {
                    if (e)
                        {
                        quadrant.Content.ActivateItem(quadrant.Content.Syvatro);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition].Remove(quadrant);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Remove(quadrant);
                        QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Remove(quadrant);
                        if (!QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Syvatro].Contains(quadrant))
                            {
                            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Syvatro].Add(quadrant);
                            }
                        }
                    };
                    }
                }
            }

        /// <summary>
        /// Changes all series units when series unit changes
        /// </summary>
        public void ChangeChartUnit()
            {
            // The unit is read once here, and the later percent checks compare against
            // User.Settings.ChartsUnits.ForceUnit.
            var unit = User.Settings.ChartsUnits.ForceUnit;

            var firstFrame = Singulars.First();
            // Averages Fz1 + Fz2 over readouts 21 to 100. It runs even when PlayerWeight is used
            // below, so it needs more than 20 readouts or Average throws on an empty sequence.
            var avgSumLfzRfz = Singulars.Skip(20).Take(80).Average(x => x.Fz1 + x.Fz2);
            // A PlayerWeight above 1 is used as the weight. Otherwise the force average stands in
            // for it. For example, a PlayerWeight of 0 with an average of 800 gives a weight of
            // 800.
            double weight = firstFrame != null && firstFrame.PlayerWeight > 1
                ? firstFrame.PlayerWeight
                : avgSumLfzRfz;
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> chart in Charts)
                {
                var series = _allSeries[chart.Id];
                foreach (AllTypes seriesSubType in Enum.GetValues(typeof(AllTypes)))
                    {
                    double Unit = 1;
                    string unitSymbol = null;
                    // Only types that the dictionary marks get a force coefficient and a unit
                    // symbol. Other types keep a factor of 1 and a null symbol.
                    if (UnitCoefficientDictionary.ForceUnitCoefficientApplies(seriesSubType))
                        {
                        Unit = UnitCoefficientDictionary.ForceUnitCoefficient[unit];
                        if (User.Settings.ChartsUnits.ForceUnit == ForceUnit.Percents)
                            {
                            // Percent mode replaces the table coefficient with 100 / weight. With
                            // a weight of 800 that is 0.125.
                            Unit = 100 / weight;
                            }
                        unitSymbol = UnitCoefficientDictionary.GetUnitShortName(unit);
                        }

                    List<StackPanel> panels = new List<StackPanel>();
                    // Only Tz gets label panels, three of them, used by Left, Right and Total
                    // through TryGetAt(0), TryGetAt(1) and TryGetAt(2). Every other type passes an
                    // empty list.
                    if (seriesSubType == AllTypes.Tz)
                        {
                        for (int i = 0; i < 3; ++i)
                            {
                            StackPanel panel = new StackPanel
                                {
                                Margin = new Thickness(0, -2, 0, -2),
                                Orientation = Orientation.Vertical
                                };
                            panels.Add(panel);
                            // In percent mode the label is "Nm" over "kg" as a stacked fraction.
                            // Otherwise it is a single "Nm".
                            if (unit == ForceUnit.Percents)
                                {
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "Nm",
                                    TextDecorations = TextDecorations.Underline,
                                    FontSize = 10
                                    });
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "kg",
                                    Background = new SolidColorBrush(Colors.Transparent),
                                    Margin = new Thickness(0, -3, 6, 0),
                                    FontSize = 10
                                    });
                                // For Tz in percent mode, the factor is 100 / weight, further
                                // divided by the kilogram coefficient. With a weight of 800 and a
                                // kilogram coefficient c, that is 0.125 / c.
                                Unit = 100 / weight / UnitCoefficientDictionary
                                            .ForceUnitCoefficient[ForceUnit.Kilograms];
                                }
                            else
                                {
                                panel.Margin = new Thickness(0, 3, 0, 0);
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "Nm",
                                    FontSize = 10
                                    });
                                }
                            }
                        }

                    // Any AllTypes value whose number is also defined in Momentum gets a factor of
                    // 1 / 1000. This overrides any force or percent factor set above, but keeps
                    // the unit symbol, so the two enums must share numbers for the matching
                    // members.
                    if (Enum.IsDefined(typeof(Momentum), (int)seriesSubType))
                        {
                        Unit = 1d / 1000;
                        }
                    series[seriesSubType][Series.Left]
                        .SetUnit(Unit, unitSymbol, panels?.TryGetAt(0));
                    series[seriesSubType][Series.Right]
                        .SetUnit(Unit, unitSymbol, panels?.TryGetAt(1));
                    series[seriesSubType][Series.Total]
                        .SetUnit(Unit, unitSymbol, panels?.TryGetAt(2));
                    }
                // Recomputes the displayed selected values with the new factors.
                chart.Content.RefreshSelectedValues();
                }
            // Redraws the current frame so the new units show without stepping the player.
            Player.RefreshCurrent();
            }

        /// <summary>
        /// Initializes both series. Currently left and right, but as a list.
        /// Also adds them to series collection (for number of charts same left and right, but I can add Total that would be sum).
        /// </summary>
        protected void InitSeries()
            {
            ForceUnit unit = User.Settings.ChartsUnits.ForceUnit;

            var firstFrame = Singulars.First();
            var avgSumLfzRfz = Singulars.Skip(20).Take(80).Average(x => x.Fz1 + x.Fz2);
            double weight = firstFrame != null && firstFrame.PlayerWeight > 1
                ? firstFrame.PlayerWeight
                : avgSumLfzRfz;
            foreach (LayoutSegmentViewModel<ChartSeriesViewModel> chart in Charts)
                {
                //Attach syvatro command to chart.
                chart.Menu.GetDescendants("Syvatro").First().Triggered +=
                    (_, isChecked) => { chart.Content.IsSyvatroVisible = isChecked; };

                Dictionary<AllTypes, Dictionary<Series, SeriesModel>> list =
                    new Dictionary<AllTypes, Dictionary<Series, SeriesModel>>();
                // Registered under the chart's Id, which is the key AddValues and ChangeChartUnit
                // use.
                _allSeries.Add(chart.Id, list);
                foreach (AllTypes seriesSubType in Enum.GetValues(typeof(AllTypes)))
                    {
                    double Unit = 1;
                    string unitSymbol = null;
                    if (UnitCoefficientDictionary.ForceUnitCoefficientApplies(seriesSubType))
                        {
                        Unit = UnitCoefficientDictionary.ForceUnitCoefficient[unit];
                        if (unit == ForceUnit.Percents)
                            {
                            // Percent mode uses 100 / weight, for example 0.125 for a weight of
                            // 800.
                            Unit = 100 / weight;
                            }
                        unitSymbol = UnitCoefficientDictionary.GetUnitShortName(unit);
                        }

                    List<StackPanel> panels = new List<StackPanel>();
                    if (seriesSubType == AllTypes.Tz)
                        {
                        for (int i = 0; i < 3; ++i)
                            {
                            StackPanel panel = new StackPanel
                                {
                                Margin = new Thickness(0, -2, 0, -2),
                                Orientation = Orientation.Vertical
                                };
                            panels.Add(panel);
                            if (User.Settings.ChartsUnits.ForceUnit == ForceUnit.Percents)
                                {
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "Nm",
                                    TextDecorations = TextDecorations.Underline,
                                    FontSize = 10
                                    });
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "kg",
                                    Background = new SolidColorBrush(Colors.Transparent),
                                    Margin = new Thickness(0, -3, 6, 0),
                                    FontSize = 10
                                    });
                                // For Tz in percent mode the factor is 100 / weight divided by the
                                // kilogram coefficient, as in ChangeChartUnit.
                                Unit = 100 / weight / UnitCoefficientDictionary
                                            .ForceUnitCoefficient[ForceUnit.Kilograms];
                                }
                            else
                                {
                                panel.Margin = new Thickness(0, 3, 0, 0);
                                panel.Children.Add(new TextBlock
                                    {
                                    Text = "Nm",
                                    FontSize = 10
                                    });
                                }
                            }
                        }

                    // Shared numbers with Momentum force a 1 / 1000 factor here too, overriding
                    // any force or percent factor.
                    if (Enum.IsDefined(typeof(Momentum), (int)seriesSubType))
                        {
                        Unit = 1d / 1000;
                        }
                    // Panel 0 labels the left series, panel 1 the right and panel 2 the total.
                    // Types other than Tz receive whatever TryGetAt returns on an empty list.
                    list.Add(seriesSubType, new Dictionary<Series, SeriesModel>()
                        {
                        {
                        Series.Left, new SeriesModel(seriesSubType, Series.Left, Unit, unitSymbol, panels?.TryGetAt(0))
                        },
                        {
                        Series.Right, new SeriesModel(seriesSubType, Series.Right, Unit, unitSymbol, panels?.TryGetAt(1))
                        },
                        {
                        Series.Total, new SeriesModel(seriesSubType, Series.Total, Unit, unitSymbol, panels?.TryGetAt(2))
                        }
                        });
                    }
                }
            }

        /// <summary>
        /// Adds value to all series.
        /// </summary>
        /// <param name="left">Left series value.</param>
        /// <param name="right">Right series value.</param>
        /// <param name="total">Total series value.</param>
        public void AddValues(double left, double right, double total, AllTypes type)
            {
            // The same three values go into every chart's series of the given type. Each chart has
            // an entry for every AllTypes value once InitSeries has run.
            foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> kv in _allSeries)
                {
                Dictionary<Series, SeriesModel> dic = kv.Value[type];
                dic[Series.Left].AddValue(left);
                dic[Series.Right].AddValue(right);
                dic[Series.Total].AddValue(total);
                }
            }

        /// <summary>
        /// Adds ranges of values to all series.
        /// </summary>
        /// <param name="left">Left series values.</param>
        /// <param name="right">Right series values.</param>
        /// <param name="total">Total series values.</param>
        public void AddValues(IEnumerable<double> left, IEnumerable<double> right, IEnumerable<double> total, AllTypes type)
            {
            // Every chart enumerates the same sequences, so a lazily built sequence is evaluated
            // once per chart for each side.
            foreach (KeyValuePair<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> kv in _allSeries)
                {
                Dictionary<Series, SeriesModel> dic = kv.Value[type];
                dic[Series.Left].AddRange(left);
                dic[Series.Right].AddRange(right);
                dic[Series.Total].AddRange(total);
                }
            }

        /// <summary>
        /// Adds the chart segment.
        /// </summary>
        public LayoutSegmentViewModel<ChartSeriesViewModel> AddChartSegment()
            {
            // The chart menu includes Syvatro only when HasSyvatro is already set. The segment's
            // position in Charts is the index BindMenu uses into the stored layout.
            var segment = new LayoutSegmentViewModel<ChartSeriesViewModel>(
                new ChartSeriesViewModel
                    {
                    EnableOptimalZone = true
                    },
                new ChartMenu(hideCoP: false, enableSyvatro: HasSyvatro));
            segment.KeyEventHandler += this.KeyDown;
            Charts.Add(segment);
            return segment;
            }

        /// <summary>
        /// Attaches the key capture.
        /// </summary>
        private void AttachKeyCapture(object sender, EventArgs args)
            {
            // Finds the hosting window from the attached view and focuses it, so key presses
            // arrive there. PreviewKeyDown gives the window the keys before its child controls.
            _window = Window.GetWindow(this.GetView() as DependencyObject);
            _window.Focusable = true;
            _window.Focus();
            _window.PreviewKeyDown += KeyDown;
            // The markers manager forwards its own key presses to the same handler.
            MarkersManager.BindKeyDown(this.KeyDown);
            }

        /// <summary>
        /// Stops playback, detaches the frame callback and disposes the capture. It then
        /// unsubscribes from the event aggregator before publishing the "ReturnHome" message, so
        /// this instance does not receive its own message.
        /// </summary>
        public void ReturnHome()
            {
            Player.Stop();
            Player.OnNewFrame = null;
            Capture.Dispose();

            _events.Unsubscribe(this);
            this.Dispose();
            _events.PublishOnCurrentThread("ReturnHome");
            }

        /// <summary>
        /// Handles dialog window KeyDown events.
        /// </summary>
        public void KeyDown(object sender, KeyEventArgs e)
            {
            // Keys pressed with any modifier are ignored. PageUp and PageDown are matched but do
            // nothing, and e.Handled is never set.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                switch (e.Key)
                    {
                    case Key.PageDown:
                    case Key.PageUp:
                        break;

                    case Key.Space:
                    case Key.Return:
                        // The IsPaused flag set by the control handlers decides whether Space or
                        // Return plays or pauses.
                        if (!this.PlayerView.Controls.IsPaused)
                            this.PlayerView.Controls.Pause();
                        else
                            this.PlayerView.Controls.Play();
                        break;

                    case Key.Left:
                        this.PlayerView.Controls.GoPrev();
                        break;

                    case Key.Right:
                        this.PlayerView.Controls.GoNext();
                        break;

                    case Key.Home:
                        Jump(0);
                        break;

                    case Key.End:
                        Jump(100);
                        break;

                    case Key.Up:
                        // Up and Down move 50 frames forward or back from the current frame.
                        Player.JumpTo(Player.CurrentFrameIndex + 50);
                        break;

                    case Key.Down:
                        Player.JumpTo(Player.CurrentFrameIndex - 50);
                        break;
                    }
            }

        /// <summary>
        /// Starts new session.
        /// </summary>
        public void Live()
            {
            // Like ReturnHome, but it does not call Dispose and it publishes "StartNewSession"
            // instead.
            Player.Stop();
            Capture.Dispose();
            Player.OnNewFrame = null;
            _events.Unsubscribe(this);
            _events.PublishOnCurrentThread("StartNewSession");
            }

        /// <summary>
        /// Deletes capture.
        /// </summary>
        public void Delete()
            {
            // The capture is deleted only after a Yes answer. The id is CaptureId, then the id
            // from SaveCapture, then 0. The view then switches to the library.
            if (MessageBox.Show("Delete this capture?", "Confirm deletion", MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
                {
                CaptureLogic.DeleteCapture(Capture.CaptureId ?? _savedCaptureId ?? 0);
                _events.PublishOnCurrentThread("BrowseLibrary");
                }
            }

        /// <summary>
        /// Adds the marker.
        /// </summary>
        /// <param name="name">Name of the marker.</param>
        /// <param name="i">Position of the marker.</param>
        /// <returns>
        /// Marker position.
        /// </returns>
        public int AddMarker(string name, int? i = null)
            {
            // Without an explicit position, the marker goes on the frame currently shown. The
            // returned index is the one used on every chart.
            int index = i ?? Player.CurrentFrameIndex;
            Charts.ForEach(chart =>
            {
            chart.Content.AddMarker(index, name);
            });

            // The markers manager is told about the new marker's frame after all charts have it.
            MarkersManager.CheckMarkers(index);
            return index;
            }

        /// <summary>
        /// Removes the marker.
        /// </summary>
        /// <param name="name">Name of the marker.</param>
        public void RemoveMarker(string name)
            {
            Charts.ForEach(chart =>
            {
            chart.Content.RemoveMarker(name);
            });
            }

        /// <summary>
        /// Creates the marker.
        /// </summary>
        public void CreateMarker()
            {
            // Only one markers popup is shown at a time. A new one is created only when none is
            // active.
            if (_markersManagerView?.IsActive != true)
                {
                _markersManagerView = new PopupViewModel<MarkersManagerViewModel>("", true, MarkersManager);
                _markersManagerView.ShowToolWindow("Manage markers");
                }
            }

        /// <summary>
        /// Can user create the marker.
        /// </summary>
        public bool CanCreateMarker => !((GetFromSession("FromArchive") as bool?) == true);

        /// <summary>
        /// Hidden for archive replays, using the same session test as CanCreateMarker.
        /// </summary>
        public bool CanShowClubSelector => !((GetFromSession("FromArchive") as bool?) == true);

        public void ShowClubSelector()
            {
            // Only one club popup is shown at a time. It shares the ClubSelector, so a choice made
            // there raises ClubSelected.
            if (_clubSelectorView?.IsActive != true)
                {
                _clubSelectorView = new PopupViewModel<ClubSelectorViewModel>("", true, ClubSelector);
                _clubSelectorView.ShowToolWindow("Club options");
                }
            }

        /// <summary>
        /// Jumps the specified percentage of the animation.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        public void Jump(double percentage)
            {
            // Pauses through PlayerView, so IsPaused is set before the jump.
            PlayerView.Controls.Pause();
            // The percentage is a fraction of TotalFrameCount, and Math.Round rounds halves to
            // even. For example, 0.5 with 301 frames gives 150.5, which becomes frame 150.
            int toFrame = (int)Math.Round(percentage * Player.TotalFrameCount);
            Player.JumpTo(toFrame);
            }

        /// <summary>
        /// Shows saving popup.
        /// </summary>
        public void ShowSavingPopup()
            {
            // Directory.Exists returns false for a missing setting as well, so saving stops with a
            // message.
            if (!Directory.Exists(ConfigurationManager.AppSettings["CaptureDataFolder"]))
                {
                MessageBox.Show(
                    "Storage directory not found. Set valid storage directory in settings and try again.");
                return;
                }
            // With a current profile the capture is saved for it directly, with no popup and no
            // callback.
            if (CurrentProfile != null)
                {
                SaveCapture(CurrentProfile.Id, null);
                return;
                }

            var savingPopup = new PopupViewModel<SavingPopupViewModel>("Save", true, new SavingPopupViewModel());
            savingPopup.Show();
            }

        /// <summary>
        /// Opens popup window for comment edit.
        /// </summary>
        public void EditComment()
            {
            string title = "Edit Comment";
            bool showSaveConfirmation = true;
            // Starts from a comment already edited in this replay, or else the saved capture's
            // description.
            string comment = CaptureComment ?? Capture?.SavedCapture?.Description;

            PopupViewModel<EditCommentViewModel> contentSavingPopup = new PopupViewModel<EditCommentViewModel>(title, showSaveConfirmation,
                new EditCommentViewModel(comment));
            // The edited text is always kept in CaptureComment. It is written to storage only when
            // the capture is saved. Otherwise SaveCapture stores it later.
            contentSavingPopup.Content.SaveComment += editedComment =>
            {
            CaptureComment = editedComment;
            if (IsSaved)
                {
                CaptureLogic.UpdateComment(Capture.CaptureId ?? _savedCaptureId ?? 0, editedComment);
                }
            };


            contentSavingPopup.Show();
            }

        /// <summary>
        /// Saves the capture.
        /// </summary>
        /// <param name="playerId">The player identifier.</param>
        /// <param name="callback">Method to call after</param>
        /// <exception cref="System.ArgumentException">User not found</exception>
        /// <exception cref="ArgumentException">User not found</exception>
        public void SaveCapture(int playerId, System.Action callback)
            {
            // The player must exist for the current user. Otherwise the save stops with an
            // ArgumentException.
            if (!UserLogic.PlayerExists(playerId, User.Current.Id))
                {
                throw new ArgumentException("User not found");
                }
            PlayerId = playerId;
            // The readouts are taken from the capture handler. Their distance is set to the
            // current settings value before saving, not to the Distance property.
            ReadoutsEntity readouts = (Capture as CaptureHandler).Readouts;
            readouts.Distance = (float)User.Settings.PlatesDistance;
            WaitFor(() =>
                    {
                    // The save runs under a "Saving capture..." wait message. It stores the frames
                    // prepared by InitVideo, the comment, the club and the converted Syvatro
                    // measurement, and keeps the new capture's id.
                    _savedCaptureId = CaptureLogic.CreateCapture(readouts
                        , User.Current.Id
                        , playerId: playerId
                        , comment: CaptureComment
                        , club: CurrentClub
                        , vid: ConvertedFrames?.ToArray()
                        , bitmapFrames: BitmapFrames?.ToList()
                        , syvatroMeasurement: SyvatroMeasurement?.AsSyvatroMeasurement())?.Id;
                    }, "Saving capture...");

            // Setting the property re-notifies the saving, delete and export permissions, and
            // CanShowSavingPopup becomes false.
            IsSaved = true;
            // Markers placed before and after saving are stored under the new capture.
            MarkersManager.CaptureId = _savedCaptureId;
            MarkersManager.Markers.ForEach(x => x.CaptureId = _savedCaptureId.Value);
            MarkersLogic.UpdateCaptureMarkers(MarkersManager.Markers, _savedCaptureId.Value);
            // The callback runs after the markers are stored and before the success message.
            callback?.Invoke();
            WaitFor(() =>
                    {
                    // Keeps the "Capture saved" message on screen for about 1.5 seconds.
                    Thread.Sleep(1500);
                    }, "Capture saved", "Success");
            }

        /// <summary>
        /// Exports to CSV.
        /// </summary>
        /// <param name="includeVideo">Should also include video attachment file</param>
        public void ExportCsv(bool includeVideo)
            {
            // The file dialog and the export both run inside the "Exporting. Please wait..." wait
            // message.
            this.WaitFor(() =>
                         {
                         SaveFileDialog dialog = new SaveFileDialog();

                         dialog.FileName = "Capture";
                         dialog.DefaultExt = ".csv";
                         dialog.Filter = "Comma separated values (with title) |*.csv";
                         bool? result = dialog.ShowDialog();
                         if (result == true)
                             {
                             // An empty video name is passed when video is not included. A capture
                             // saved in this replay has its video only in its stored copy.
                             string video = Capture.VideoFileName ?? (_savedCaptureId != null ? CaptureLogic.GetCapture(_savedCaptureId.Value).Videos.FirstOrDefault()?.LocalPath : null);
                             Capture.Export(dialog.FileName, includeVideo ? video : "");
                             }
                         }, "Exporting. Please wait...");
            }

        /// <summary>
        /// Exports this instance.
        /// </summary>
        public void Export()
            {
            ExportCaptureViewModel content = new ExportCaptureViewModel();
            // The export popup preselects player info only when the capture has a player.
            if (PlayerId != null)
                content.IncludePlayerInfo = true;

            PopupViewModel<ExportCaptureViewModel> popup = new PopupViewModel<ExportCaptureViewModel>("Choose export format",
                true,
                content);
            popup.Show();
            }

        /// <summary>
        /// Exports to replay file.
        /// </summary>
        /// <param name="includePlayerProfile">Should also include associated Profile.</param>
        public void ExportJson(bool includePlayerProfile)
            {
            this.WaitFor(() =>
                         {
                         SaveFileDialog dialog = new SaveFileDialog();
                         dialog.FileName = "Capture";
                         // The replay file uses the .s2mfp extension. Cancelling the dialog
                         // exports nothing.
                         dialog.DefaultExt = ".s2mfp";
                         dialog.Filter = "MelbeLix Force Plates Replay |*.s2mfp";
                         bool? result = dialog.ShowDialog();
                         if (result == true)
                             {
                             // A capture saved in this replay holds its video only in its stored
                             // copy, so that copy is exported. Either way the profile goes only
                             // when it is to be included.
                             if (_savedCaptureId != null)
                                 CaptureLogic.ExportCapture(dialog.FileName, _savedCaptureId.Value, includePlayerProfile);
                             else
                                 Capture.ExportCaldavik(dialog.FileName, includePlayerProfile ? PlayerId : null);
                             }
                         }, "Exporting. Please wait...");
            }

        /// <summary>
        /// Initializes the foot positon.
        /// </summary>
        protected void InitFootPos(SingleScanReadouts firstFrame)
            {
            // Places the feet from one readout in every feet-position quadrant. With SwapXY3d set,
            // each position turns a quarter turn: x becomes -y and y becomes x. Foot 1's angle
            // gains 90 degrees and foot 2's loses 90. For example, foot 1 at (10, 20) with angle 0
            // is drawn at (-20, 10) with angle 90.
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition]
            )
                {
                quadrant.Content.FootPosition.SynchronizeFeet(
                    SwapXY3d ? -firstFrame.Foot1PosY : firstFrame.Foot1PosX
                    , SwapXY3d ? firstFrame.Foot1PosX : firstFrame.Foot1PosY
                    , SwapXY3d ? -firstFrame.Foot2PosY : firstFrame.Foot2PosX
                    , SwapXY3d ? firstFrame.Foot2PosX : firstFrame.Foot2PosY
                    , SwapXY3d ? 90d + firstFrame.Foot1Angle : firstFrame.Foot1Angle
                    , SwapXY3d ? -90d + firstFrame.Foot2Angle : firstFrame.Foot2Angle);
                }
            }

        /// <summary>
        /// Initializes the feet in the 3d chart.
        /// </summary>
        protected void Init3d(SingleScanReadouts firstFrame)
            {
            // Uses the same SwapXY3d rotation as InitFootPos, applied to the 3d chart of every 3d
            // quadrant.
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D]
            )
                {
                quadrant.Content.ForceChart3d.SynchronizeFeet(
                    SwapXY3d ? -firstFrame.Foot1PosY : firstFrame.Foot1PosX
                    , SwapXY3d ? firstFrame.Foot1PosX : firstFrame.Foot1PosY
                    , SwapXY3d ? -firstFrame.Foot2PosY : firstFrame.Foot2PosX
                    , SwapXY3d ? firstFrame.Foot2PosX : firstFrame.Foot2PosY
                    , SwapXY3d ? 90d + firstFrame.Foot1Angle : firstFrame.Foot1Angle
                    , SwapXY3d ? -90d + firstFrame.Foot2Angle : firstFrame.Foot2Angle);
                }
            }

        #region IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
            {
            // Stops playback first, so no frame is drawn while the frames, the Imager, the camera
            // screens and the series are released below.
            Player?.Stop();
            Capture?.Frames?.Clear();
            Capture?.Dispose();
            // Removes the handler that AttachKeyCapture added to the window.
            _window.PreviewKeyDown -= KeyDown;
            ConvertedFrames = null;
            Capture?.ByteFrames?.Clear();
            Imager?.Dispose();
            foreach (LayoutSegmentViewModel<QuadrantViewModel> quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera]
            )
                {
                // Only quadrants currently in camera mode have their camera screen disposed.
                quadrant.Content.CameraScreen.Dispose();
                }

            Singulars = null;
            // Disposes every SeriesModel of every chart, type and side created by InitSeries.
            foreach (var _chart in _allSeries)
                foreach (var _kv in _chart.Value)
                    foreach (var _kv2 in _kv.Value)
                        _kv2.Value.Dispose();

            GC.Collect();
            }

            #endregion

            #region Properties

        /// <summary>
        /// Fixed by HandleSyvatroMeasurement. It decides whether quadrant and chart menus built
        /// afterwards include a Syvatro entry.
        /// </summary>
        protected bool HasSyvatro { get; private set; }

        /// <summary>
        /// True once a measurement was found, either from the launch monitor or from storage.
        /// </summary>
        public bool IsMeasurementAvailable { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether capture is saved to library.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is saved; otherwise, <c>false</c>.
        /// </value>
        protected bool IsSaved
            {
            get
                {
                return _isSaved;
                }
            set
                {
                // Every change re-notifies the properties derived from it, so bound buttons enable
                // and disable.
                _isSaved = value;
                NotifyOfPropertyChange(() => IsSaved);
                NotifyOfPropertyChange(() => CanShowSavingPopup);
                NotifyOfPropertyChange(() => CanDelete);
                NotifyOfPropertyChange(() => CanExport);
                }
            }

        /// <summary>
        /// Should first and second plate be swaped in visualization.
        /// </summary>
        /// <value><c>true</c> if [reverse plates]; otherwise, <c>false</c>.</value>
        public bool ReversePlates { get; set; }

        /// <summary>
        /// Gets or sets the bitmap frames (capture camera screenshots used during capture).
        /// </summary>
        /// <value>
        /// The bitmap frames.
        /// </value>
        protected internal List<BitmapFrame> BitmapFrames { get; internal set; }

        /// <summary>
        /// Reference to the collection of single scans (1 frame).
        /// </summary>
        public IEnumerable<SingleScanReadouts> Singulars { get; internal set; }

        /// <summary>
        /// Gets or sets the player view model.
        /// </summary>
        /// <value>
        /// <see cref="PlayerViewModel" />
        /// </value>
        public PlayerViewModel PlayerView { get; set; }

        /// <summary>
        /// Can user save?
        /// </summary>
        public bool CanShowSavingPopup
            {
            get
                {
                // Saving is offered only to non-demo users, for a capture not saved in this
                // replay, not already stored and not loaded from a file.
                return !User.IsDemoUser && !IsSaved && !Capture.IsSaved && !Capture.IsLoadedFromFile;
                }
            }

        /// <summary>
        /// Can user delete?
        /// </summary>
        public bool CanDelete
            {
            get
                {
                // Deleting needs a capture saved in this replay or loaded from storage, and not
                // loaded from a file.
                return IsSaved && !Capture.IsLoadedFromFile;
                }
            }

        /// <summary>
        /// Set once in the constructor. The launch monitor handlers compare incoming ids against
        /// it.
        /// </summary>
        protected Guid? SyvatroMeasurementId { get; }

        public LaunchData SyvatroMeasurement
            {
            get
                {
                return _syvatroMeasurement;
                }
            private set
                {
                // Each assignment, including null, is also copied in converted form onto
                // Capture.SyvatroMeasurement.
                _syvatroMeasurement = value;
                Capture.SyvatroMeasurement = value?.AsSyvatroMeasurement();
                }
            }

        /// <summary>
        /// Gets the name of the club.
        /// </summary>
        /// <value>
        /// The name of the club.
        /// </value>
        public string CurrentClub => ClubSelector.CurrentClub;

        /// <summary>
        /// Forwards the selector's icon. ClubSelector_ClubSelected re-notifies it on each
        /// selection.
        /// </summary>
        public string CurrentIcon => ClubSelector.CurrentIcon;

        /// <summary>
        /// Captures loaded from a file cannot have their comment edited.
        /// </summary>
        public bool CanEditComment => !Capture.IsLoadedFromFile;

        public string CaptureComment { get; set; }
        public int? PlayerId { get; set; }
        /// <summary>
        /// Exporting uses the same rule as CanDelete.
        /// </summary>
        public bool CanExport => IsSaved && !Capture.IsLoadedFromFile;

        /// <summary>
        /// Top Menu for current component.
        /// </summary>
        public TopMenuViewModel TopMenu { get; } = new TopMenuViewModel();

        /// <summary>
        /// Set in the constructor from the readouts or the settings. Quadrants receive the value it
        /// holds when InitQuadrants runs.
        /// </summary>
        public double Distance { get; set; } = 5;

        #endregion

        /// <summary>
        /// List of available charts to observe
        /// </summary>
        public List<LayoutSegmentViewModel<ChartSeriesViewModel>> Charts { get; protected set; } =
            new List<LayoutSegmentViewModel<ChartSeriesViewModel>>();
        /// <summary>
        /// List of available quadrants to observe
        /// </summary>
        public List<LayoutSegmentViewModel<QuadrantViewModel>> Quadrants { get; } =
            new List<LayoutSegmentViewModel<QuadrantViewModel>>();
        /// <summary>
        /// List of available quadrants types to observe
        /// </summary>
        protected Dictionary<QuadrantTypes, List<LayoutSegmentViewModel<QuadrantViewModel>>> QuadrantTypes =
            new Dictionary<QuadrantTypes, List<LayoutSegmentViewModel<QuadrantViewModel>>>();
        /// <summary>
        /// Cancelled and replaced on each _updateSettings call, so only the latest scheduled
        /// settings write survives.
        /// </summary>
        CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();
        /// <summary>
        /// All series for all chart types.
        /// </summary>
        protected Dictionary<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>> _allSeries =
            new Dictionary<int, Dictionary<AllTypes, Dictionary<Series, SeriesModel>>>();
        /// <summary>
        /// Byte flow of a frames.
        /// </summary>
        internal Imager Imager;
        /// <summary>
        /// Converted frames.
        /// </summary>
        internal protected Byte[][] ConvertedFrames;
        /// <summary>
        /// Updates series and values in database after some time set in code (=> has to wait some time before updating in order not to have multication of delay).
        /// </summary>
        void _updateSettings()
        {
            // Debounces settings writes. Each call cancels the pending write and starts a new
            // 3-second wait on the thread pool. For example, toggling three series within one
            // second gives a single UpdateSeries about 3 seconds after the last toggle.
            _cancellationTokenSorce.Cancel();
            _cancellationTokenSorce = new CancellationTokenSource();
            var token = _cancellationTokenSorce.Token;
            Task.Run(async () => 
            {
                await Task.Delay(3000, token);
                // The wait throws when cancelled during the delay. This check also covers a cancel
                // that arrives just after the delay ends.
                if (!token.IsCancellationRequested)
                {
                    UserSettingsLogic.UpdateSeries(User.Settings);
                    User.RefreshSettings();
                }
            });
        }
        /// <summary>
        /// Removes the chart series and updates in the database. 
        /// </summary>
        /// <param name="type">Series type.</param>
        /// <param name="series">Series subtype.</param>
        /// <param name="chart">Chart to wich series refers to.</param>
        void _removeChartSeries(AllTypes type, Series series, int chart)
        {
            // The chart index must lie within the stored layout's Charts. If no matching series
            // entry exists, nothing changes and no save is scheduled.
            var layoutChart = User.Settings.ReplayLayout.Charts[chart];
            var seriesEntity = layoutChart.ChartSeries.FirstOrDefault(x => x.Type == type && x.Series == series);
            if (seriesEntity != null)
            {
                layoutChart.ChartSeries.Remove(seriesEntity);
                _updateSettings();
            }
        }
        /// <summary>
        /// Adds series to entity (not save to database) and calls callback for saving entity.
        /// </summary>
        /// <param name="type">Series type.</param>
        /// <param name="series">Series sub type.</param>
        /// <param name="chart">Chart.</param>
        void _addChartSeries(AllTypes type, Series series, int chart)
        {
            var layoutChart = User.Settings.ReplayLayout.Charts[chart];
            // A new entry is added for the chart's layout id, with the given series and type, and
            // the debounced save is scheduled.
            layoutChart.ChartSeries.Add(new ChartSeries()
            {
                ChartId = layoutChart.Id,
                Series = series,
                Type = type
            });
            _updateSettings();
        }

        /// <summary>
        /// Cancelled and replaced on each _updateClub call, so a quick run of club changes is
        /// written only once.
        /// </summary>
        CancellationTokenSource _cancellationTokenSorce_Club = new CancellationTokenSource();
        /// <summary>
        /// Updates selected club for current activity (when value is changed manually).
        /// </summary>
        void _updateClub()
        {
            // Only a capture with an id, either stored or created by SaveCapture, is updated. The
            // "Clubs" fallback name is never written.
            if (Capture.CaptureId != null || _savedCaptureId != null)
                if (CurrentClub != "Clubs")
                {
                    _cancellationTokenSorce_Club.Cancel();
                    _cancellationTokenSorce_Club = new CancellationTokenSource();

                    Task.Run(async () =>
                    {
                        // Waits 2 seconds before writing, and a newer call cancels the wait.
                        // CurrentClub is read when the write runs, so the latest selection is
                        // stored.
                        await Task.Delay(2000, _cancellationTokenSorce_Club.Token);
                        if (!_cancellationTokenSorce_Club.IsCancellationRequested)
                        {
                            CaptureLogic.UpdateClub(Capture.CaptureId ?? _savedCaptureId.Value, CurrentClub);
                        }
                    });
                }
        }
    }
    }
