/*
 * Menu item for one friction value that refuses a Total series child. Children whose ItemType is
 * not a Series are never filtered.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Chart
{
    public class Friction : MenuItemViewModel
    {
        public Friction(Models.Chart.Enums.Friction friction):base(friction.GetDescription())
        {            
            ItemType = friction;
        }

        /// <summary>
        /// Throws ArgumentException for a Total series before the base class sees it; any other
        /// series value or non-series child is added normally.
        /// </summary>
        public override void AddChild(IMenuItem child)
        {
            if (child.ItemType is Models.Chart.Enums.Series)
            {
                var series = (Models.Chart.Enums.Series)child.ItemType;
                var totalSeries = Models.Chart.Enums.Series.Total;
                if (series==totalSeries)
                   throw new ArgumentException($"Cannot add series of type {totalSeries} to friction.");
            }
            base.AddChild(child);
        }

        public override void AddChildren(IEnumerable<IMenuItem> children)
        {
            // Deferred filter, evaluated when the base method enumerates it, so Left, Right, Total
            // arrives as Left, Right with no exception.
            base.AddChildren(children.Where(child => {
                if (child.ItemType is Models.Chart.Enums.Series)
                {
                    var series = (Models.Chart.Enums.Series)child.ItemType;
                    var totalSeries = Models.Chart.Enums.Series.Total;
                    return series != totalSeries;
                }
                return true;
            }));
        }
    }
}
