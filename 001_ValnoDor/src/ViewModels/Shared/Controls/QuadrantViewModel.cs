/*
 * Builds the panels of a capture view from shared settings. The foot position and 3D force chart
 * both take the plate distance and the reverse flag, and the camera view is sized by width and
 * height and fed by the given imager.
 */
using ValnoDor.Imaging;
using System.Windows;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class QuadrantViewModel : CoreViewModel
    {
        public FootPositionViewModel FootPosition { get; }
        public ForceChart3dViewModel ForceChart3d { get; }
        public SyvatroValuesContainerViewModel Syvatro { get; }
        public CameraViewModel CameraScreen { get; }
        public Imager Imager { get; }

        public QuadrantViewModel(int width, int height, Imager imager, string serialNumber = null, bool? initCamera = null, double distance = 5.0, bool reversePlates = false) : base(true)
        {
            FootPosition = new FootPositionViewModel(distance, reversePlates);
            ForceChart3d = new ForceChart3dViewModel(distance, reversePlates);
            Syvatro = new SyvatroValuesContainerViewModel();
            Imager = imager;
            // Without an explicit initCamera, the camera starts only when the serial number is not
            // null or blank. For example, a serial of spaces means no camera.
            CameraScreen = new CameraViewModel(Imager, initCamera ?? !string.IsNullOrWhiteSpace(serialNumber), serialNumber, width, height);
        }
    }
}
