/*
 * Leaf quadrant menu item for one view type, such as a camera, feet position or 3D overview. It
 * starts unselected and throws on any attempt to add children.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Helpers;
using System;
using System.Collections.Generic;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant
{
    public class PlatesOverview : MenuItemViewModel
    {
        public PlatesOverview(QuadrantTypes itemType):base(itemType.GetDescription())
        {
            ItemType = itemType;
            IsSelected = false;
        }

        public override void AddChild(IMenuItem child)
        {
            throw new Exception("Cannot add children");
        }

        public override void AddChildren(IEnumerable<IMenuItem> children)
        {
            throw new Exception("Cannot add children");
        }

        /// <summary>
        /// Calls ToggleSelected(true) on its grandparent when it has both a parent and a
        /// grandparent. It then reports its own selection, counting null as false.
        /// </summary>
        protected override bool SynchronizePlatesSelect()
        {
            if (HasParent && Parent.HasParent)
            {                
                Parent.Parent.ToggleSelected(true);
            }
            return IsSelected ?? false;
        }
    }
}
