using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using SelviVel;
using SelviVel.Dictionaries;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels;
using ValnoDor.ViewModels.Settings;
using ValnoDor.ViewModels.Shared.Controls;
using ValnoDor.ViewModels.Shared.Controls.Menu.Quadrant;
using Xunit;
using static ValnoDor.Models.Chart.Enums;

namespace ValnoDor.Tests.ViewModels
{
    public class ViewModelsTests
    {
        /// <summary>
        /// CoreViewModel's type list names view models with WPF fields. Under Mono such a type
        /// fails to load once EF has scanned the assembly, so the list is built first.
        /// </summary>
        [ModuleInitializer]
        internal static void BuildCoreViewModelTypeList() => RuntimeHelpers.RunClassConstructor(typeof(CoreViewModel).TypeHandle);

        /// <summary>A subscribed view model that records the events routed to it.</summary>
        public class Receiver : CoreViewModel
        {
            public readonly List<string> Received = new List<string>();
            public void StartNewSession() => Received.Add("StartNewSession " + PreventSettingCurrentProfile);
            public void ClubChanged(string club) => Received.Add(club);
        }

        private AuthenticatableUser _user = LoggedInUser(null);
        private IUserSettingsLogic _settingsLogic;

        private static AuthenticatableUser LoggedInUser(IUserSettingsLogic settingsLogic)
        {
            var user = new AuthenticatableUser(null, settingsLogic);
            typeof(AuthenticatableUser).GetProperty("IsLoggedIn").SetValue(user, true);
            return user;
        }

        public ViewModelsTests()
        {
            var session = new Dictionary<string, object>();
            var events = new EventAggregator();
            var launchMonitor = new LaunchMonitor();
            IoC.GetInstance = (type, key) => key == "Session" ? session : type == typeof(IEventAggregator) ? events
                : type == typeof(IUserSettingsLogic) ? _settingsLogic : type == typeof(LaunchMonitor) ? (object)launchMonitor : _user;
        }

        [Fact]
        public void SyvatroSettingsPage_KeepsOneClubAndOneBall()
        {
            _settingsLogic = new UserSettingsLogic(new Repository());
            _user = LoggedInUser(_settingsLogic);
            var player = new Repository().Insert(new User { Login = "pages@example.test", FirstName = "Page", LastName = "Settings" });
            typeof(AuthenticatableUser).GetField("_user", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, player);
            _user.RefreshSettings();
            var syvatro = new SyvatroSettingsViewModel();
            syvatro.AllClubs.First(x => x.Name == "Iron 7").IsSelected = true;
            syvatro.AllClubs.First(x => x.Name == "Driver").IsSelected = true;
            syvatro.BallTypes.ForEach(x => x.IsSelected = true);

            syvatro.Save();

            Assert.Equal(new[] { "Driver" }, syvatro.AllClubs.Where(x => x.IsSelected).Select(x => x.Name));
            Assert.Single(syvatro.BallTypes, x => x.IsSelected);
            var kept = new UserSettingsLogic(new Repository()).GetOrCreateForUser(player.Id);
            Assert.Equal(ClubTypeExt.GetClubByName("Driver"), kept.ClubType);
            Assert.Equal(BallTypeExt.GetBallByName(syvatro.BallTypes.Last().Name), kept.BallType);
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

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
