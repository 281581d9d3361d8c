/*
 * Menu item for one center-of-pressure value, labelled with its enum description and typed by that
 * value.
 */
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Helpers;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Chart
{
    public class CenterOfPressure : MenuItemViewModel
    {
        public CenterOfPressure(Models.Chart.Enums.CenterOfPressure centerOfPressure) : base(centerOfPressure.GetDescription())
        {
            ItemType = centerOfPressure;
        }
    }
}
