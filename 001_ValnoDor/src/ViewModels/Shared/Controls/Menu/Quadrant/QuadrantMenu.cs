/*
 * Builds the quadrant menu under Main with Cameras and Charts groups, each allowing one active
 * child, plus a Syvatro item whose enabled state comes from the flag. Cameras holds camerasNumber
 * identical Camera entries: 3 gives three, and zero or a negative count gives none. Charts holds a
 * feet position entry and a 3D overview entry.
 */
using static ValnoDor.Models.Chart.Enums;
using System.Collections.Generic;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant
{
    public class QuadrantMenu : MenuViewModel
    {
        public QuadrantMenu(int camerasNumber,bool enableSyvatro=false) : base("Main")
        {
            //first level items
            var cameras = new MenuItemViewModel("Cameras") { AllowSingleChildActive = true };
            var charts = new MenuItemViewModel("Charts") { AllowSingleChildActive = true };
            AddChild(cameras);
            AddChild(charts);
            // The Syvatro item is always added; enableSyvatro only sets IsEnabled.
            SyvatroMenuItem syvatro = new SyvatroMenuItem { IsEnabled = enableSyvatro };
            AddChild(syvatro);

            //second level
            GetChild("Cameras").AddChildren(_getCameras(camerasNumber));            
            GetChild("Charts").AddChildren(_getForcePlatesOverview());                       
        }

        private List<MenuItemViewModel> _getCameras(int camerasNumber)
        {
            var cameras = new List<MenuItemViewModel>();
            // Every camera entry is built the same way, so entries differ only by position in the
            // list.
            for(int i = 0; i < camerasNumber; i++)
                cameras.Add(new PlatesOverview(QuadrantTypes.Camera));            
            return cameras;
        }

        private List<MenuItemViewModel> _getForcePlatesOverview()
        {
            return new List<MenuItemViewModel>
            {
                new PlatesOverview(QuadrantTypes.FeetPosition),
                new PlatesOverview(QuadrantTypes.Overview3D)
            };
        }

    }
}
