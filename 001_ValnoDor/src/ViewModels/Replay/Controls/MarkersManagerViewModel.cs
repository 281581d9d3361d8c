/*
 * Manages marker buttons for a capture, one per enabled marker type; activating a button adds a
 * marker to this view model's own player bar and to an optional main player's bar, and
 * deactivating it removes the marker. InitCaptureMarkers loads saved markers by activating their
 * buttons, after which user toggles also update Markers and schedule a debounced save.
 * CheckMarkers highlights the marker nearest a frame.
 */
namespace ValnoDor.ViewModels.Replay.Controls
{
    using ValnoDor.Models.Entities;
    using ValnoDor.ViewModels.Replay.Controls;
    using ValnoDor.ViewModels.Shared;
    using Caliburn.Micro;
    using Action = System.Action;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class MarkersManagerViewModel : CoreViewModel
    {
        private Window _window;

        private PlayerViewModel _mainPlayer;
        private bool _isInited;
        /// <summary>
        /// Holds each loaded marker's frame only while InitCaptureMarkers runs and is null
        /// otherwise; the toggle handler passes it to MarkerAdded and to both progress bars.
        /// </summary>
        private int? _markerIndex;

        public List<MarkerType> MarkerTypes { get; }
        public List<Marker> Markers { get; protected set; }

        public Func<string, int?, int> MarkerAdded { get; set; }
        public Action<string> MarkerRemoved { get; set; }
        public PlayerViewModel Player { get; }
        public int? CaptureId { get; set; }

        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        public BindableCollection<MarkerButtonViewModel> MarkerButtons { get; set; } = new BindableCollection<MarkerButtonViewModel>();
        /// <summary>
        /// Starts as a button that is not in MarkerButtons and has no Label, so CheckMarkers has a
        /// previous marker to compare with from its first call.
        /// </summary>
        private MarkerButtonViewModel _prevActiveMarker = new MarkerButtonViewModel("#00a553");

        public MarkersManagerViewModel(PlayerViewModel mainPlayer) : base(false)
        {
            _mainPlayer = mainPlayer;

            MarkerTypes = MarkersLogic.GetAllMarkerTypes();
            Markers = new List<Marker>();

            // Buttons follow Order among enabled types, and a type without a Color uses the given
            // default; the handler finds a button's type again by Name, so with duplicate names
            // the first matching type wins.
            foreach (var markerType in MarkerTypes.Where(x => x.IsEnabled).OrderBy(x => x.Order))
            {
                var mvm = new MarkerButtonViewModel(markerType.Color ?? "#00a553") { Label = markerType.Name };
                MarkerButtons.Add(mvm);

                mvm.ActivatedToggled += (s, _) =>
                {
                    var btn = s as MarkerButtonViewModel;
                    var type = MarkerTypes.First(x => x.Name == btn.Label);

                    if (btn.IsActivated)
                    {
                        // A null result, or no MarkerAdded at all, leaves the bars and Markers
                        // untouched; during InitCaptureMarkers the marker is already in Markers,
                        // so it is added here only once _isInited is true.
                        var id = MarkerAdded?.Invoke(btn.Label, _markerIndex);

                        if (id.HasValue)
                        {
                            Player.ProgressBar.AddMarkerAtPosition(btn.Label, _markerIndex);
                            _mainPlayer?.ProgressBar.AddMarkerAtPosition(btn.Label, _markerIndex);

                            if (_isInited)
                                Markers.Add(new Marker { FrameIndex = id.Value, MarkerTypeId = type.Id, MarkerType = type, CaptureId = CaptureId ?? 0 });
                        }
                    }
                    else
                    {
                        Player.ProgressBar.DeleteMarker(btn.Label);
                        _mainPlayer?.ProgressBar.DeleteMarker(btn.Label);
                        MarkerRemoved?.Invoke(btn.Label);

                        // Removes every marker of this type, not just one.
                        Markers.RemoveAll(x => x.MarkerTypeId == type.Id);
                    }

                    _updateCaptureMarkers();
                };
            }

            Player = new PlayerViewModel { ShowTimer = false };
            Player.ProgressBar.HasMarkers = true;

            if (_mainPlayer != null)
                _mainPlayer.ProgressBar.HasMarkers = true;
        }

        private void _updateCaptureMarkers()
        {
            if (!CaptureId.HasValue || !_isInited)
                return;

            // Each call cancels the pending save and starts a new 3000 ms wait, so a burst of
            // toggles saves Markers once, 3 s after the last toggle.
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            Task.Run(async () =>
            {
                await Task.Delay(3000, token);
                if (!token.IsCancellationRequested)
                    MarkersLogic.UpdateCaptureMarkers(Markers, CaptureId.Value);
            });
        }

        public void BindKeyDown(KeyEventHandler keyEventHandler)
        {
            // The hook runs when the view is attached, so this must be called before then; each
            // call adds one more key handler.
            base.ViewAttached += (s, e) =>
            {
                _window = Window.GetWindow(GetView() as DependencyObject);
                _window.Focusable = true;
                _window.Focus();
                _window.PreviewKeyDown += keyEventHandler;
            };
        }

        public Action<string> MarkerActivated { get; set; }
        public Action MarkerDeactivated { get; set; }

        public void CheckMarkers(int frame)
        {
            if (!_isInited)
                return;

            // Picks the closest marker within 5 frames: for frame 100 with markers at 97 and 104,
            // distances 3 and 4 select 97, and a marker at 106 is ignored.
            var active = Markers
                    .Where(x => Math.Abs(x.FrameIndex - frame) <= 5)
                    .OrderBy(x => Math.Abs(x.FrameIndex - frame)).FirstOrDefault();

            // The previous highlight is cleared only when the nearest type name changes, including
            // to none; MarkerActivated fires on every call while a marker is in range.
            if (_prevActiveMarker.Label != active?.MarkerType?.Name)
            {
                _prevActiveMarker.IsActive = false;
                Player.ProgressBar.SetMarkerActive(_prevActiveMarker.Label, false);
                _mainPlayer?.ProgressBar.SetMarkerActive(_prevActiveMarker.Label, false);
                MarkerDeactivated?.Invoke();
            }

            if (active != null)
            {
                MarkerActivated?.Invoke(active.MarkerType.Name);

                _prevActiveMarker = MarkerButtons.First(x => x.Label == active.MarkerType.Name);
                Player.ProgressBar.SetMarkerActive(_prevActiveMarker.Label, true);
                _mainPlayer?.ProgressBar.SetMarkerActive(_prevActiveMarker.Label, true);
                _prevActiveMarker.IsActive = true;
            }
        }

        public void AssignPlayerActions(PlayerViewModel playerViewModel)
        {
            // Each sync handler is added before the delegate is copied, so actions started from
            // this Player also set its paused state; later += on the other player's controls
            // creates new delegates that this copy does not see.
            playerViewModel.Controls.OnGoNext += () => Player.Controls.IsPaused = true;
            Player.Controls.OnGoNext = playerViewModel.Controls.OnGoNext;

            playerViewModel.Controls.OnGoPrev += () => Player.Controls.IsPaused = true;
            Player.Controls.OnGoPrev = playerViewModel.Controls.OnGoPrev;

            playerViewModel.Controls.OnPause += () => Player.Controls.IsPaused = true;
            Player.Controls.OnPause = playerViewModel.Controls.OnPause;

            playerViewModel.Controls.OnPlay += () => Player.Controls.IsPaused = false;
            Player.Controls.OnPlay = playerViewModel.Controls.OnPlay;
        }

        public void InitCaptureMarkers(int captureId)
        {
            Markers = MarkersLogic.GetMarkersForCapture(captureId);

            // _isInited stays false in this loop, so replayed activations neither re-add markers
            // nor schedule a save; a second marker of an already active type still raises
            // ActivatedToggled and adds another bar marker at its frame, and a marker whose type
            // has no button makes First throw.
            foreach (var marker in Markers)
            {
                _markerIndex = marker.FrameIndex;
                MarkerButtons.First(x => x.Label == marker.MarkerType.Name).IsActivated = true;
            }

            _isInited = true;
            _markerIndex = null;
        }
    }
}
