/*
 * Pairs a target selector with a club selector under one calibration screen. Only one is active at
 * a time, and IsSelectingTarget tracks which one is showing. The club selector is built with its
 * menu hidden and updating on change, and it falls back to the irons category when no category is
 * selected. Each category command on this class is forwarded to the club selector.
 */
using Caliburn.Micro;
using ValnoDor.ViewModels.Shared.ClubSelector;
using ValnoDor.ViewModels.Shared.Controls;


namespace ValnoDor.ViewModels.Shared
{
    public class SyvatroCalibrationViewModel : CoreViewModel
    {
        public bool IsSelectingTarget
        {
            get { return _isSelectingTarget; }
            set
            {
                _isSelectingTarget = value;
                NotifyOfPropertyChange("IsSelectingTarget");
            }
        }

        public SyvatroTargetSelectorViewModel TargetSelector { get; set; }

        public ClubSelectorViewModel ClubSelector { get; set; }

        /// <summary>
        /// Starts true to match the constructor, which activates the target selector first.
        /// </summary>
        private bool _isSelectingTarget = true;

        public void SelectTarget()
        {
            IsSelectingTarget = true;
            ActivateItem(TargetSelector);
        }

        public void SelectClub()
        {
            IsSelectingTarget = false;
            ActivateItem(ClubSelector);
        }

        public SyvatroCalibrationViewModel()
            : base(subscribe: true)
        {
            TargetSelector = new SyvatroTargetSelectorViewModel();

            ClubSelector = new ClubSelectorViewModel
            {
                HideMenu = true,
                UpdateOnChange = true,
            };

            // When every category flag is false, nothing is chosen yet, so irons becomes the
            // default.
            if (ClubSelector.HybridsSelected == false &&
                ClubSelector.IronsSelected == false &&
                ClubSelector.PuttersSelected == false &&
                ClubSelector.WedgesSelected == false &&
                ClubSelector.WoodsSelected == false)
            {

                IronsCategory();
            }

            ActivateItem(TargetSelector);
        }

        public void IronsCategory()
        {
            ClubSelector.IronsCategory();
        }

        public void WoodsCategory()
        {
            ClubSelector.WoodsCategory();
        }

        public void WedgesCategory()
        {
            ClubSelector.WedgesCategory();
        }

        public void HybridsCategory()
        {
            ClubSelector.HybridsCategory();
        }

        public void PuttersCategory()
        {
            ClubSelector.PuttersCategory();
        }
    }
}
