/*
 * Builds the live screen: four chart segments and two quadrants, one showing a camera and one
 * showing a 3D force chart. It wires the data provider so that, once it starts, each camera grabs
 * images and its timer pushes raw frames into the camera view model. Series visibility is restored
 * from the user's saved live layout, matched chart by chart by position. All handlers are attached
 * before the provider is started.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using HelixToolkit.Wpf;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DataProvider;
using ValnoDor.Models.Entities;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Chart;
using SelviVel;
using System.Windows.Media.Media3D;
using ValnoDor.Models.Chart;
using static ValnoDor.ViewModels.LiveViewModel;

namespace ValnoDor.ViewModels
{
    public class LiveViewModel : LiveCore
    {
        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart1 { get; }

        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart2 { get; }

        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart3 { get; }

        public LayoutSegmentViewModel<ChartSeriesViewModel> Chart4 { get; }

        public LayoutSegmentViewModel<QuadrantViewModel> Quadrant1 { get; }

        public LayoutSegmentViewModel<QuadrantViewModel> Quadrant2 { get; }

        public LiveViewModel()
        {
            Chart1 = AddChartSegment();
            Chart2 = AddChartSegment();
            Chart3 = AddChartSegment();
            Chart4 = AddChartSegment();

            InitSeries();

            InitQuadrants(2);

            Quadrant1 = Quadrants.First();
            Quadrant2 = Quadrants.Last();

            Init3d();

            InitFootPos();

            // The first quadrant shows the camera and the second shows the 3D force chart. Both
            // are also recorded under their quadrant type.
            Quadrant1.Content.ActivateItem(Quadrant1.Content.CameraScreen);
            Quadrant2.Content.ActivateItem(Quadrant2.Content.ForceChart3d);

            Cameras.Add(Quadrant1.Content.CameraScreen);

            QuadrantTypes[ValnoDor.Models.Chart.Enums.QuadrantTypes.Camera].Add(Quadrant1);
            QuadrantTypes[ValnoDor.Models.Chart.Enums.QuadrantTypes.Overview3D].Add(Quadrant2);

            Cameras.ForEach(viewModel =>
            {
                // The Camera property is used without a null check, so each camera view model
                // listed here must have been created with a camera provider.
                viewModel.Camera.ImageGrabbed += _cameraHandler;
            });


            // Every series type is added to every chart first; the layout loop below only switches
            // visibility on.
            Charts.ForEach(chart =>
            {
                foreach (AllTypes type in Enum.GetValues(typeof(AllTypes)))
                {
                    chart.Content.AddSeries(_allSeries[chart.Id][type].Values);
                }
            });

            var profileCharts = User.Settings.LiveLayout.Charts;

            // Saved layout charts are matched to Charts by index, so the layout needs at least
            // Charts.Count entries. Series types that a chart does not have are skipped.
            for (var i = 0; i < Charts.Count; i++)
            {
                foreach (var chartSeries in profileCharts[i].ChartSeries)
                {
                    if (!_allSeries[Charts[i].Id].ContainsKey(chartSeries.Type))
                        continue;

                    _allSeries[Charts[i].Id][chartSeries.Type][chartSeries.Series].IsVisible = true;
                }
            }

            BindMenu();

            _dp.NewData += _kistlerReadoutsHandler;
            // On start, each camera begins grabbing and its Synchronizer passes each frame to
            // SetRawPixels on the owning camera view model.
            _dp.Started += () =>
            {
                Cameras.ForEach(viewModel =>
                {
                    viewModel.Camera.Start();
                    viewModel.Synchronizer.Callback = (pixels, owner) =>
                    {
                        owner.SetRawPixels(pixels);
                    };

                    viewModel.Synchronizer.StartTimer();
                });
            };


            // Init runs after the NewData and Started handlers are attached and before Start.
            _dp.Init(1800);

            _dp.Start();
        }
    }
}
