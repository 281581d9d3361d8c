/*
 * Menu item for one force value, labelled with its enum description and typed by it.
 */
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Helpers;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Chart
{
    public class Force:MenuItemViewModel
    {
        public Force(Forces force) : base(force.GetDescription())
        {
            ItemType = force;            
        }
    }
}
