/*
 * Leaf menu item for one chart series, carrying a default color and starting unselected. It throws
 * on any attempt to add children. A Total series also refuses a Friction or Momentum parent, and
 * that check fails before the base link is made.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using static ValnoDor.Models.Chart.Enums;
using ValnoDor.Models.Helpers;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Chart
{
    public class Series : MenuItemViewModel
    {
        public Color Color { get; }
        public Series(Models.Chart.Enums.Series series):base(series.GetDescription())
        {
            ItemType = series;

            //default color
            if (series == Models.Chart.Enums.Series.Left)
                Color = ColorShades.Blue[0];
            else if (series == Models.Chart.Enums.Series.Right)
                Color = ColorShades.Red[0];
            else if (series == Models.Chart.Enums.Series.Total)
                Color = ColorShades.Yellow[0];

            IsSelected = false;
        }

        public override void AddChild(IMenuItem child)
        {
            throw new Exception("Cannot add children to series");
        }

        public override void AddChildren(IEnumerable<IMenuItem> children)
        {
            throw new Exception("Cannot add children to series");
        }

        /// <summary>
        /// ItemType is the Series value set in the constructor, so the cast holds; series other
        /// than Total go straight to the base.
        /// </summary>
        public override void AssignToParent(IMenuItem parent)
        {
            var series = (Models.Chart.Enums.Series)ItemType;
            if (series == Models.Chart.Enums.Series.Total)
            {
                if ( (parent.ItemType is Models.Chart.Enums.Friction) || (parent.ItemType is Models.Chart.Enums.Momentum))
                    throw new ArgumentException($"Series of type {ItemType} cannot have parent of type {parent.ItemType}");
            }
            base.AssignToParent(parent);
        }
    }
}
