/*
 * Builds a replay screen for a recorded capture of per-frame force-plate readouts (Singulars). The
 * constructor precomputes chart series from every frame, fills four chart segments and sets up two
 * quadrants (camera and 3D overview). It then installs a frame handler that the player calls for
 * each frame. The call order matters: CheckReversal must set the plate reversal before AddValues
 * reads YReversal2d, and series must be filled before they are attached to charts and made
 * visible. CoP traces and quadrants must exist before the first frame is handled. On deactivation
 * the player is stopped, its frame callback cleared, and the capture and charts are disposed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using ValnoDor.Models;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.ViewModels.Shared;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Chart;
using ValnoDor.Views.Replay;

#endregion

namespace ValnoDor.ViewModels.Replay
{
    /// <summary>
    /// Members such as Singulars, Player, Capture, Charts, Quadrants, QuadrantTypes, _allSeries and
    /// the reversal factors are inherited from ReplayCore; this class fills and wires them.
    /// </summary>
    public class ReplayViewModel : ReplayCore
    {
        /// <summary>
        /// Set when the view attaches and null until then, so the handler's Dispatcher call is
        /// skipped through the null-conditional operator before that.
        /// </summary>
        private ReplayView _view;
        /// <summary>
        /// One total-torque value per frame, in frame order, filled by AddValues; FrameHandler
        /// reads it by frame index, so it must be complete before the first frame is handled.
        /// </summary>
        private List<double> _totalTorque;
        /// <summary>
        /// Frame count taken once in the constructor and used as the starting capacity of
        /// _totalTorque.
        /// </summary>
        private readonly int _numberOfSingulars;

        /// <summary>
        /// Four chart segments created in this order by AddChartSegment; Dispose sets them back to
        /// null.
        /// </summary>
        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart1 { get; private set; }
        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart2 { get; private set; }
        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart3 { get; private set; }
        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart4 { get; private set; }

        /// <summary>
        /// First and last of the two quadrants made by InitQuadrants(2); SetupQuadrants turns them
        /// into the camera view and the 3D overview.
        /// </summary>
        public LayoutSegmentViewModel<QuadrantViewModel> Quadrant1 { get; }
        public LayoutSegmentViewModel<QuadrantViewModel> Quadrant2 { get; }
        public ReplayViewModel(IPlayable<SingleScanReadouts> capture, Guid? syvatroMeasurementId = null) :
            base(capture, syvatroMeasurementId)
        {
			// The view does not exist while the constructor runs, so it is looked up when
			// ViewAttached fires.
			ViewAttached += (s, e) => { _view = GetView() as ReplayView; };
			// Playback is stopped and OnNewFrame set to null, which drops every subscriber, before
			// the capture is disposed; then the event subscription and charts are released.
			Deactivated += (s, e) =>
			{
				Session["FromArchive"] = null;

				Player.Stop();
				Player.OnNewFrame = null;
				Capture.Dispose();
				_events.Unsubscribe(this);
				Dispose();
			};

            Chart1 = AddChartSegment();
            Chart2 = AddChartSegment();
            Chart3 = AddChartSegment();
            Chart4 = AddChartSegment();

            // With no capture, markers are initialised for id -1.
            MarkersManager.InitCaptureMarkers(Capture?.CaptureId ?? -1);

            // Order matters: series containers exist before values are added, CheckReversal flips
            // YReversal2d before AddValues reads it, and values are present before
            // AddSeriesToCharts keeps only non-empty series.
            InitSeries();
            _numberOfSingulars = Singulars.Count();
            // First() throws on an empty capture, so a replay needs at least one frame; this frame
            // supplies the reversal flag and the initial quadrant state.
            var firstFrame = Singulars.First();
            CheckReversal(firstFrame);
            AddValues();
            AddSeriesToCharts();
            SetSeriesVisibility();

            // Quadrant1 and Quadrant2 are read from the result of this call by First and Last.
            InitQuadrants(2);
            BindMenu();

            Quadrant1 = Quadrants.First();
            Quadrant2 = Quadrants.Last();

            // CoP traces must be built before FrameHandler runs, since it slices them by index.
            GetCopTraces();

            SetupQuadrants(firstFrame);

            // Converts a frame index to a percentage: with 200 frames each index adds 0.5, so
            // index 100 shows 50% and the last index, 199, shows 99.5%.
            var percentageCoefficient = 100.0 / Player.TotalFrameCount;
            FrameHandler = (frame, index) =>
            {
               
                // Camera images come from Frames when the capture stores images and has one for
                // this index; otherwise ByteFrames is indexed directly as raw pixels.
                if (Capture.HasVideo)
                {
                    if (Capture.IsVideoImage && Capture.Frames.Count > index)
                        foreach (var quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera])
                        {
                            quadrant.Content.CameraScreen.SetImage(Capture.Frames[index]);
                        }
                    else
                    {
                        foreach (var quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera])
                        {
                            quadrant.Content.CameraScreen.SetPixels(Capture.ByteFrames[index]);
                        }
                    }
                }

                MarkersManager.CheckMarkers(index);
               

                // Raw values of the current frame; only the two torques are scaled, by
                // _torqueCoefficient.
                var fx1 = frame.Fx1;
                var fx2 = frame.Fx2;
                var fy1 = frame.Fy1;
                var fy2 = frame.Fy2;
                var fz1 = frame.Fz1;
                var fz2 = frame.Fz2;
                var leftX = frame.LeftCoPXCoordinate;
                var leftY = frame.LeftCoPYCoordinate;
                var rightX = frame.RightCoPXCoordinate;
                var rightY = frame.RightCoPYCoordinate;
                var tz1 = frame.Tz1 * _torqueCoefficient;
                var tz2 = frame.Tz2 * _torqueCoefficient;

                foreach (var quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition])
                {
                    var footPositionViewModel = quadrant.Content.FootPosition;
                    // Each foot's share of total vertical force: fz1 = 300 and fz2 = 100 gives 75%
                    // left and 25% right.
                    footPositionViewModel.LeftPressure.Percentage = 100f * fz1 / (fz1 + fz2);
                    footPositionViewModel.RightPressure.Percentage = 100f * fz2 / (fz1 + fz2);
                    // With SwapXY3d the axes turn a quarter: new x = -old y and new y = old x, so
                    // (2, 5) becomes (-5, 2); the same mapping is used for forces, the 3D view and
                    // every trace.
                    footPositionViewModel.SetLeft(SwapXY3d ? -leftY : leftX, SwapXY3d ? leftX : leftY);
                    footPositionViewModel.SetRight(SwapXY3d ? -rightY : rightX, SwapXY3d ? rightX : rightY);
                }

                foreach (var quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D])
                {
                    var forceChart3dViewModel = quadrant.Content.ForceChart3d;
                    // Vertical force is scaled by _zCoefficient; horizontal forces pass through
                    // unchanged apart from the swap.
                    forceChart3dViewModel.SetLeft(SwapXY3d ? -fy1 : fx1, SwapXY3d ? fx1 : fy1, fz1 * _zCoefficient, tz1, SwapXY3d ? -leftY : leftX, SwapXY3d ? leftX : leftY);
                    forceChart3dViewModel.SetRight(SwapXY3d ? -fy2 : fx2, SwapXY3d ? fx2 : fy2, fz2 * _zCoefficient, tz2, SwapXY3d ? -rightY : rightX, SwapXY3d ? rightX : rightY);
                    // Total torque comes from the list precomputed in AddValues, multiplied by 3
                    // for display.
                    forceChart3dViewModel.UpdateTotalVector((float) _totalTorque[index] * 3);
                }

                try
                {
                    // Trace and chart updates run synchronously on the view's UI thread; a
                    // NullReferenceException raised inside is caught and ignored.
                    _view?.Dispatcher.Invoke(() =>
                    {
                        foreach (var quadrant in QuadrantTypes[Models.Chart.Enums.QuadrantTypes.FeetPosition])
                        {
                            var footPositionViewModel =
                                quadrant.Content.FootPosition;
                            // Traces are rebuilt each frame from index 0 through the current index
                            // (index + 1 points), so seeking backwards shortens them.
                            footPositionViewModel.CoPTraceLeft = new PointCollection(SwapXY3d ? CopTraceLeft.GetRange(0, index + 1).Select(p => new Point(-p.Y, p.X)) : CopTraceLeft.GetRange(0, index + 1));
                            footPositionViewModel.CoPTraceRight = new PointCollection(SwapXY3d ? CopTraceRight.GetRange(0, index + 1).Select(p => new Point(-p.Y, p.X)) : CopTraceRight.GetRange(0, index + 1));
                            // The combined trace is the Fz-weighted average of both CoPs; with the
                            // swap, a copy of the readouts with rotated CoP coordinates and the
                            // same Fz values goes through the same formulas.
                            footPositionViewModel.CoPTrace = new PointCollection(SwapXY3d ? 
                                Singulars.Take(index + 1).Select(x =>
                                {
                                    var swap = new SingleScanReadouts()
                                    {
                                        LeftCoPXCoordinate = -x.LeftCoPYCoordinate,
                                        LeftCoPYCoordinate = x.LeftCoPXCoordinate,
                                        RightCoPXCoordinate = -x.RightCoPYCoordinate,
                                        RightCoPYCoordinate = x.RightCoPXCoordinate,
                                        Fz1 = x.Fz1,
                                        Fz2 = x.Fz2
                                    };
                                    return new Point(_calcCopTraceTotalX(swap, footPositionViewModel), _calcCopTraceTotalY(swap));
                                })
                                :
                                Singulars.Take(index + 1).Select(x => new Point(_calcCopTraceTotalX(x, footPositionViewModel), _calcCopTraceTotalY(x))));

                            footPositionViewModel.UpdateTotal();
                        }

                        // Each chart advances its series to the current frame index.
                        foreach (var chart in Charts)
                            chart.Content.UpdateSeries(index);
                    });
                }
                catch (NullReferenceException)
                {
                    
                }

                // Both the player's and the marker manager's progress bars show the same
                // percentage.
                var percent = index * percentageCoefficient;
                PlayerView.ProgressBar.Percentage = percent;
                MarkersManager.Player.ProgressBar.Percentage = percent;
                PlayerView.Timer.Frames = (index + 1).ToString();
                PlayerView.Timer.Time = $"00:0{(4 + 4 * index) / Player.TotalFrameCount}";
            };

            // The handler is registered and also called at once for frame 0, so the screen shows
            // the first frame before playback starts.
            Player.OnNewFrame += FrameHandler;
            FrameHandler(firstFrame, 0);

            UpdateSyvatroValues();
        }

        /// <summary>
        /// Fixes each quadrant's content and registers it under its type, so FrameHandler's
        /// QuadrantTypes lookups find it; Init3d and InitFootPos then receive the first frame.
        /// </summary>
        private void SetupQuadrants(SingleScanReadouts firstFrame)
        {
            Quadrant1.Content.ActivateItem(Quadrant1.Content.CameraScreen);
            
            Quadrant2.Content.ActivateItem(Quadrant2.Content.ForceChart3d);
            
            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Camera].Add(Quadrant1);
            QuadrantTypes[Models.Chart.Enums.QuadrantTypes.Overview3D].Add(Quadrant2);
            
            Init3d(firstFrame);
            InitFootPos(firstFrame);
        }

        /// <summary>
        /// Per-frame left and right CoP points in frame order, which FrameHandler reads through
        /// GetRange(0, index + 1).
        /// </summary>
        private void GetCopTraces()
        {
            CopTraceLeft = Singulars.Select(x => new Point(x.LeftCoPXCoordinate, x.LeftCoPYCoordinate)).ToList();
            CopTraceRight = Singulars.Select(x => new Point(x.RightCoPXCoordinate, x.RightCoPYCoordinate)).ToList();
        }

        /// <summary>
        /// Reads the saved replay layout sorted by Order and marks its series visible on the chart
        /// at the same position, so the i-th layout entry maps to Charts[i]. Series types not
        /// present for that chart are skipped, and the layout needs at least as many entries as
        /// there are charts.
        /// </summary>
        private void SetSeriesVisibility()
        {
            var chartModels = User.Settings.ReplayLayout.Charts.OrderBy(x=>x.Order).ToList();
            for (var i = 0; i < Charts.Count; i++)
            {
                foreach (var serie in chartModels[i].ChartSeries)
                {
                    if (_allSeries[Charts[i].Id].ContainsKey(serie.Type))
                        _allSeries[Charts[i].Id][serie.Type][serie.Series].IsVisible = true;
                }
            }
        }

        /// <summary>
        /// A type's series group is added to a chart only when at least one series of that type
        /// holds values.
        /// </summary>
        private void AddSeriesToCharts()
        {
            foreach (var chart in Charts)
            {
                foreach (AllTypes type in Enum.GetValues(typeof(AllTypes)))
                {
                    if (_allSeries[chart.Id][type].Any(x => x.Value.Values.Count > 0))
                        chart.Content.AddSeries(_allSeries[chart.Id][type].Values);
                }
            }
        }

        /// <summary>
        /// Hides the base AddValues; each call passes left, right and total sequences for one
        /// series type. When SwapXY2d is set, X data is stored under the Y type and Y data under
        /// the X type. Moment and centre-of-force types get an empty total.
        /// </summary>
        private new void AddValues()
        {
            // The totals zip plate 2 with plate 1, and the sum is the same in either order.
            AddValues(Singulars.Select(ReversedFx1), Singulars.Select(ReversedFx2), Singulars.Select(x => x.Fx2).Zip(Singulars.Select(x => x.Fx1), ReversedFxSum), SwapXY2d ? AllTypes.Fy : AllTypes.Fx);
            AddValues(Singulars.Select(ReversedFy1), Singulars.Select(ReversedFy2), Singulars.Select(x => x.Fy2).Zip(Singulars.Select(x => x.Fy1), ReversedFySum), SwapXY2d ? AllTypes.Fx : AllTypes.Fy);
            AddValues(Singulars.Select(x => (double) x.Fz1), Singulars.Select(x => (double) x.Fz2), Singulars.Select(x => x.Fz2).Zip(Singulars.Select(x => x.Fz1), (x1, x2) => (double) (x1 + x2)), AllTypes.Fz);
            AddValues(Singulars.Select(x => (double) x.Mz1), Singulars.Select(x => (double) x.Mz2), Enumerable.Empty<double>(), AllTypes.Mz);
            AddValues(Singulars.Select(ReversedMx1), Singulars.Select(ReversedMx2), Enumerable.Empty<double>(), AllTypes.Mx);
            AddValues(Singulars.Select(ReversedMy1), Singulars.Select(ReversedMy2), Enumerable.Empty<double>(), AllTypes.My);
            AddValues(Singulars.Select(ReversedCoFx1), Singulars.Select(ReversedCoFx2), Enumerable.Empty<double>(), SwapXY2d ? AllTypes.CoFY : AllTypes.CoFX);
            AddValues(Singulars.Select(ReversedCoFy1), Singulars.Select(ReversedCoFy2), Enumerable.Empty<double>(), SwapXY2d ? AllTypes.CoFX : AllTypes.CoFY);
            AddValues(Singulars.Select(ReversedCoFxy1), Singulars.Select(ReversedCoFxy2), Enumerable.Empty<double>(), AllTypes.CoFXY);
            
            AddValues(Singulars.Select(ReversedAx1), Singulars.Select(ReversedAx2), Singulars.Select(ReversedAxTotal), SwapXY2d ? AllTypes.VelocityY : AllTypes.VelocityX);
            AddValues(Singulars.Select(ReversedAy1), Singulars.Select(ReversedAy2), Singulars.Select(ReversedAyTotal), SwapXY2d ? AllTypes.VelocityX : AllTypes.VelocityY);
            AddValues(Singulars.Select(x => (double) x.Axy1), Singulars.Select(x => (double) x.Axy2), Singulars.Select(x => (double) x.AxyTotal), AllTypes.VelocityXY);
            AddValues(Singulars.Select(ReversedAx1Der), Singulars.Select(ReversedAx2Der), Singulars.Select(ReversedAxDerTotal), SwapXY2d ? AllTypes.AccelerationY : AllTypes.AccelerationX);
            AddValues(Singulars.Select(ReversedAy1Der), Singulars.Select(ReversedAy2Der), Singulars.Select(ReversedAyDerTotal), SwapXY2d ? AllTypes.AccelerationX : AllTypes.AccelerationY);
            AddValues(Singulars.Select(x => (double) x.Axy1_der), Singulars.Select(x => (double) x.Axy2_der), Singulars.Select(x => (double) x.Axy_derTotal), AllTypes.AccelerationXY);

            _totalTorque = new List<double>(_numberOfSingulars);

            // Sensor spacing gives the symmetric plate offsets of minus and plus half the spacing
            // passed to CalculateTotalTorque; for the Kistler9260AA3 plate the collect spacing is
            // used instead.
            ForcePlateTypeHelper.GetSensorSpacing(User.Settings.ForcePlateType, out double sensorSpacing, out double collectSpacing);
            if (User.Settings.ForcePlateType == ForcePlateType.Kistler9260AA3)
                sensorSpacing = collectSpacing;

            foreach (var singular in Singulars)
            {
                // With SwapXY3d, coordinates and forces are rotated as in FrameHandler before the
                // total torque is computed. The result is scaled by _torqueCoefficient to match
                // the Tz1 and Tz2 series added below.
                _totalTorque.Add((double)(singular.CalculateTotalTorque(SwapXY3d ? -singular.Ay1 : singular.Ax1,
                               SwapXY3d ? -singular.Ay2 : singular.Ax2,
                               SwapXY3d ? singular.Ax1 : singular.Ay1,
                               SwapXY3d ? singular.Ax2 : singular.Ay2,
                               SwapXY3d ? -singular.Fy1 : singular.Fx1,
                               SwapXY3d ? -singular.Fy2 : singular.Fx2,
                               SwapXY3d ? singular.Fx1 : singular.Fy1,
                               SwapXY3d ? singular.Fx2 : singular.Fy2,
                               singular.Fz1,
                               singular.Fz2,
                               (float)Distance,
                               (float)-sensorSpacing / 2,
                               (float)sensorSpacing / 2) * _torqueCoefficient));
            }
            AddValues(Singulars.Select(x => (double) (x.Tz1 * _torqueCoefficient)), Singulars.Select(x => (double) (x.Tz2 * _torqueCoefficient)), _totalTorque, AllTypes.Tz);
        }

        /// <summary>
        /// Copies the first frame's ReversePlates flag and negates YReversal2d when it is set,
        /// which flips every Y-based series built afterwards; a second call would negate it again
        /// and restore the original sign.
        /// </summary>
        private void CheckReversal(SingleScanReadouts firstFrame)
        {
            ReversePlates = firstFrame.ReversePlates;
            if (firstFrame.ReversePlates)
                YReversal2d *= -1;
        }

        /// <summary>
        /// Fz-weighted mean of left and right CoP y: y values 10 and 20 with Fz 300 and 100 give
        /// (3000 + 2000) / 400 = 12.5.
        /// </summary>
        private static float _calcCopTraceTotalY(SingleScanReadouts x)
        {
            return (x.LeftCoPYCoordinate * x.Fz1 +
                            x.RightCoPYCoordinate * x.Fz2) / (x.Fz1 + x.Fz2);
        }

        /// <summary>
        /// Same weighting for x, with each side shifted by its foot offset; TotalXMax is added to
        /// the numerator, so it is also divided by the total Fz.
        /// </summary>
        private static double _calcCopTraceTotalX(SingleScanReadouts x, FootPositionViewModel footPosition)
        {
            return (footPosition.TotalXMax +
                            (x.LeftCoPXCoordinate + footPosition.LeftOffset) * x.Fz1 +
                            (x.RightCoPXCoordinate + footPosition.RightOffset) * x.Fz2) / (x.Fz1 + x.Fz2);
        }

        /// <summary>
        /// Disposes each chart's content, then clears the list and nulls the chart properties
        /// before the base Dispose; afterwards Charts is null.
        /// </summary>
        public void Dispose()
        {
            Charts.ForEach(x=>x.Content.Dispose());
            Charts.Clear();
            Charts = null;
            Chart1 = null;
            Chart2 = null;
            Chart3 = null;
            Chart4 = null;
            base.Dispose();
        }

        // Pour l'axe mediolaterale double TDS valeurs en 'Fx' a inverser les deux plates formes
        private double ReversedFx1(SingleScanReadouts x)
        {
            // Each helper below multiplies one readout by XReversal2d or YReversal2d, so a negated
            // factor flips the sign of that axis's series.
            return XReversal2d * x.Fx1;
        }

        private double ReversedFx2(SingleScanReadouts x)
        {
            return XReversal2d * x.Fx2;
        }

        private double ReversedFxSum(float x1, float x2)
        {
            return XReversal2d * (x1 + x2);
        }

        // Pour l'axe antero-posterieur simple TDS valeurs en 'Fy' a inverser les deux plates formes
        private double ReversedFy1(SingleScanReadouts x)
        {
            return YReversal2d * x.Fy1;
        }

        private double ReversedFy2(SingleScanReadouts x)
        {
            return YReversal2d * x.Fy2;
        }

        private double ReversedFySum(float x1, float x2)
        {
            return YReversal2d * (x1 + x2);
        }

        // Pour l'axe mediolaterale simple TDS valeurs en 'Mx' a inverser les deux plates formes
        private double ReversedMx1(SingleScanReadouts x)
        {
            return XReversal2d * x.Mx1;
        }

        private double ReversedMx2(SingleScanReadouts x)
        {
            return XReversal2d * x.Mx2;
        }

        // Pour l'axe antero-posterieur simple TDS valeurs en 'My' a inverser les deux plates formes
        private double ReversedMy1(SingleScanReadouts x)
        {
            return YReversal2d * x.My1;
        }

        private double ReversedMy2(SingleScanReadouts x)
        {
            return YReversal2d * x.My2;
        }

        // Pour l'axe mediolaterale Cop simple TDS valeurs en 'CoFx' a inverser les deux plates formes
        private double ReversedCoFx1(SingleScanReadouts x)
        {
            return XReversal2d * x.CoFx1;
        }

        private double ReversedCoFx2(SingleScanReadouts x)
        {
            return XReversal2d * x.CoFx2;
        }

        private double ReversedCoFy1(SingleScanReadouts x)
        {
            return YReversal2d * x.CoFy1;
        }

        private double ReversedCoFy2(SingleScanReadouts x)
        {
            return YReversal2d * x.CoFy2;
        }

        private double ReversedCoFxy1(SingleScanReadouts x)
        {
            // The combined CoFxy values use the X factor.
            return XReversal2d * x.CoFxy1;
        }

        private double ReversedCoFxy2(SingleScanReadouts x)
        {
            return XReversal2d * x.CoFxy2;
        }

        // A PAS TOUCHER
        private double ReversedAx1(SingleScanReadouts x)
        {
            // The Ax and Ay values feed the velocity series and follow the same X and Y factors as
            // the forces.
            return XReversal2d * x.Ax1;
        }

        private double ReversedAx2(SingleScanReadouts x)
        {
            return XReversal2d * x.Ax2;
        }

        private double ReversedAxTotal(SingleScanReadouts x)
        {
            return XReversal2d * x.AxTotal;
        }

        private double ReversedAy1(SingleScanReadouts x)
        {
            return YReversal2d * x.Ay1;
        }

        private double ReversedAy2(SingleScanReadouts x)
        {
            return YReversal2d * x.Ay2;
        }

        private double ReversedAyTotal(SingleScanReadouts x)
        {
            return YReversal2d * x.AyTotal;
        }

        /// <summary>
        /// The derivative values feed the acceleration series, with the same factors per axis.
        /// </summary>
        private double ReversedAx1Der(SingleScanReadouts x)
        {
            return XReversal2d * x.Ax1_der;
        }

        private double ReversedAx2Der(SingleScanReadouts x)
        {
            return XReversal2d * x.Ax2_der;
        }

        private double ReversedAxDerTotal(SingleScanReadouts x)
        {
            return XReversal2d * x.Ax_derTotal;
        }

        private double ReversedAy1Der(SingleScanReadouts x)
        {
            return YReversal2d * x.Ay1_der;
        }

        private double ReversedAy2Der(SingleScanReadouts x)
        {
            return YReversal2d * x.Ay2_der;
        }

        private double ReversedAyDerTotal(SingleScanReadouts x)
        {
            return YReversal2d * x.Ay_derTotal;
        }
    }
}
