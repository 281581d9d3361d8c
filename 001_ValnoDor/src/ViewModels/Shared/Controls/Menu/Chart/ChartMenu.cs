/*
 * Builds the chart menu tree under a root named Main, with five or six first-level items and one
 * item per enum value under each chart category. Series leaves hang under every one of those
 * items. Forces, Torque and Center of Pressure items get every series including Total; Momentum
 * and Friction items get every series except Total, which their own classes reject. Each helper
 * creates new series instances per item, so selections under different items are independent.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using static ValnoDor.Models.Chart.Enums;
using System;
using System.Collections.Generic;

namespace ValnoDor.ViewModels.Shared.Controls.Menu.Chart
{
    public class ChartMenu:MenuViewModel
    {
        public ChartMenu(bool hideCoP=false, bool enableSyvatro=false) : base("Main")
        {
            //first level items
            AddChild(new MenuItemViewModel("Forces"));
            AddChild(new MenuItemViewModel("Torque"));
            AddChild(new MenuItemViewModel("Momentum"));
            AddChild(new MenuItemViewModel("Friction"));
            if(!hideCoP)
                AddChild(new MenuItemViewModel("Center of Pressure"));
            // The Syvatro item is always added; enableSyvatro only sets whether it is enabled.
            AddChild(new SyvatroMenuItem { IsEnabled=enableSyvatro } );

            //force and torque children
            GetChild("Forces").AddChildren(_getForces());
            // Children are looked up by the display names added above, so the strings must match
            // exactly.
            GetChild("Torque").AddChildren(_getTorques());

            //momentum and friction series are not available as total
            GetChild("Momentum").AddChildren(_getMomentum());
            GetChild("Friction").AddChildren(_getFriction());

            // Guarded by the same flag as the item itself, since no Center of Pressure child
            // exists when hideCoP is true.
            if (!hideCoP)
                GetChild("Center of Pressure").AddChildren(_getCoP());            
        }

        /// <summary>
        /// One Series item per enum value, in the enum's value order. With includeTotal false,
        /// Total is skipped and every other value kept. Each call returns new instances.
        /// </summary>
        private List<MenuItemViewModel> _getSeries(bool includeTotal=true)
        {
            var series = new List<MenuItemViewModel>();
            foreach (Models.Chart.Enums.Series seriesType in Enum.GetValues(typeof(Models.Chart.Enums.Series)))
                if (includeTotal || seriesType!=Models.Chart.Enums.Series.Total)
                    series.Add(new Series(seriesType));
            return series;
        }        

        /// <summary>
        /// Each force value gets its own item with a full series list, Total included; torques
        /// below follow the same pattern.
        /// </summary>
        private List<MenuItemViewModel> _getForces()
        {
            var forces = new List<MenuItemViewModel>();
            foreach (Forces f in Enum.GetValues(typeof(Forces)))
            {
                var force = new Force(f);
                force.AddChildren(_getSeries());
                forces.Add(force);
            }
            return forces;
        }

        private List<MenuItemViewModel> _getTorques()
        {
            var torques = new List<MenuItemViewModel>();
            foreach (Torques t in Enum.GetValues(typeof(Torques)))
            {
                var torque = new Torque(t);
                torque.AddChildren(_getSeries());
                torques.Add(torque);
            }
            return torques;
        }

        /// <summary>
        /// Momentum and friction items get series lists without Total, because
        /// Series.AssignToParent rejects a Total series under a Momentum or Friction parent.
        /// </summary>
        private List<MenuItemViewModel> _getMomentum()
        {
            var momentums = new List<MenuItemViewModel>();
            foreach (Models.Chart.Enums.Momentum m in Enum.GetValues(typeof(Models.Chart.Enums.Momentum)))
            {
                var momentum = new Momentum(m);
                momentum.AddChildren(_getSeries(false));
                momentums.Add(momentum);
            }
            return momentums;
        }

        private List<MenuItemViewModel> _getFriction()
        {
            var frictions = new List<MenuItemViewModel>();
            foreach (Models.Chart.Enums.Friction f in Enum.GetValues(typeof(Models.Chart.Enums.Friction)))
            {
                var friction = new Friction(f);
                friction.AddChildren(_getSeries(false));
                frictions.Add(friction);
            }
            return frictions;
        }

        /// <summary>
        /// Center of pressure items take every series, Total included.
        /// </summary>
        private List<MenuItemViewModel> _getCoP()
        {
            var coPs = new List<MenuItemViewModel>();
            foreach (Models.Chart.Enums.CenterOfPressure c in Enum.GetValues(typeof(Models.Chart.Enums.CenterOfPressure)))
            {
                var coP = new CenterOfPressure(c);
                coP.AddChildren(_getSeries(true));
                coPs.Add(coP);
            }
            return coPs;
        }

    }
}
