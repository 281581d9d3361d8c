/*
 * Edits four flags for reversing camera input and video along each axis, loaded from User.Settings
 * on construction. Every setter marks the view model changed, so the constructor clears IsChanged
 * after loading. Save writes all four values through UserSettingsLogic in one call and raises the
 * settings' camera-changed trigger. It then clears the flag before the base Save publishes
 * SaveAll.
 */
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Settings
{
    public class CameraSettingsViewModel : SettingsBaseViewModel
    {
        private bool  _swapCameraX;
        private bool  _swapCameraY;
        private bool _swapVideoX;
        private bool _swapVideoY;

        public CameraSettingsViewModel()
        {
            SwapCameraX = User.Settings.ReverseCameraInputHorizontally;
            SwapCameraY = User.Settings.ReverseCameraInputVertically;
            SwapVideoX = User.Settings.ReverseVideoHorizontally;
            SwapVideoY = User.Settings.ReverseVideoVertically;
            // The four assignments above go through the setters, which set IsChanged even for
            // loaded values; without this reset the screen would open as already changed and Save
            // would be enabled.
            IsChanged = false;
            CanSaveCore = () => IsChanged;
        }

        public bool SwapCameraX
        {
            get => _swapCameraX;
            set
            {
                _swapCameraX = value;
                // Set on every assignment, even when the value is unchanged, so ticking a box off
                // and on again still counts as a change.
                IsChanged = true;
                NotifyOfPropertyChange(nameof(SwapCameraX));
            }
        }

        public bool SwapCameraY
        {
            get => _swapCameraY;
            set
            {
                _swapCameraY = value;
                IsChanged = true;
                NotifyOfPropertyChange(nameof(SwapCameraY));
            }
        }

        public bool SwapVideoX
        {
            get => _swapVideoX;
            set
            {
                _swapVideoX = value;
                IsChanged = true;
                NotifyOfPropertyChange(nameof(SwapVideoX));
            }
        }

        public bool SwapVideoY
        {
            get => _swapVideoY;
            set
            {
                _swapVideoY = value;
                IsChanged = true;
                NotifyOfPropertyChange(nameof(SwapVideoY));
            }
        }

        public override void Save()
        {
            // With nothing changed, only the base Save runs, which publishes SaveAll without
            // writing anything to storage.
            if (!IsChanged)
            {
                base.Save();
                return;
            }

            try
            {
                // A throw here skips the change notification, shows a message and returns, so the
                // flag stays set and SaveAll is not published.
                UserSettingsLogic.UpdateCameraSettings(User.Settings.Id, SwapCameraX, SwapCameraY, SwapVideoX, SwapVideoY);
                User.Settings.TriggerCameraSettingsChanged();
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Saving settings error");
                return;
            }

            IsChanged = false;
            base.Save();
        }
    }
}
