using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant;
using Xunit;
using static ValnoDor.Models.Chart.Enums;

namespace ValnoDor.Tests.ViewModels
{
    public class ViewModelsTests
    {
        /// <summary>A subscribed view model that records the events routed to it.</summary>
        public class Receiver : CoreViewModel
        {
            public readonly List<string> Received = new List<string>();
            public void StartNewSession() => Received.Add("StartNewSession " + PreventSettingCurrentProfile);
            public void ClubChanged(string club) => Received.Add(club);
        }

        public ViewModelsTests()
        {
            var user = new AuthenticatableUser(null, null);
            typeof(AuthenticatableUser).GetProperty("IsLoggedIn").SetValue(user, true);
            var session = new Dictionary<string, object>();
            var events = new EventAggregator();
            IoC.GetInstance = (type, key) => key == "Session" ? session : type == typeof(IEventAggregator) ? (object)events : user;
        }

        [Fact]
        public void TopMenuCaptureMode_LeavesTheChosenClientToTheShell()
        {
            var shell = new Receiver();
            var topMenu = new TopMenuViewModel { CurrentProfile = new User(), PreventSettingCurrentProfile = true };

            topMenu.CaptureMode();

            Assert.Equal(new[] { "StartNewSession True" }, shell.Received);
        }

        [Fact]
        public void SenderAwareEvent_ReachesEveryOtherViewModelOnce()
        {
            var sender = new Receiver();
            var other = new Receiver();

            sender.Publish(new SenderAwareEventEntity { MethodName = "ClubChanged", MethodParameters = new object[] { "Driver" } });

            Assert.Empty(sender.Received);
            Assert.Equal(new[] { "Driver" }, other.Received);
        }

        [Fact]
        public void QuadrantMenu_KeepsOneChartChoiceActive()
        {
            var menu = new QuadrantMenu(1, true);
            var seen = new List<string>();
            foreach (string name in new[] { "Camera", "2D Chart", "3D Chart", "Syvatro" })
                menu.GetDescendants(name).Single().Triggered += (s, on) => seen.Add(name + " " + on);
            var chart2d = menu.GetDescendants(QuadrantTypes.FeetPosition).Single();
            var chart3d = menu.GetDescendants(QuadrantTypes.Overview3D).Single();

            chart2d.OnTriggered();
            chart3d.OnTriggered();
            chart3d.OnTriggered();
            menu.GetDescendants("Syvatro").Single().OnTriggered();

            Assert.Equal(new[] { "2D Chart True", "3D Chart True", "Syvatro True" }, seen);
            Assert.False(chart2d.IsSelected);
            Assert.False(new QuadrantMenu(1).GetDescendants("Syvatro").Single().IsEnabled);
        }
    }
}
