/*
 * Tests several view models under one IoC setup: a session dictionary, an EventAggregator, a
 * LaunchMonitor, fresh PhoneCodes and a logged-in user, plus user and settings logic filled by
 * tests that need them. Tests use real Repository instances, so saved settings are read back
 * through a new repository to prove they were stored. A module initializer runs CoreViewModel's
 * static constructor before any test. The attribute declared at the end lets the compiler
 * recognize ModuleInitializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Caliburn.Micro;
using Nelibur.ObjectMapper;
using SelviVel;
using SelviVel.Dictionaries;
using ValnoDor.ApplicationLogic;
using ValnoDor.ApplicationLogic.Interfaces;
using ValnoDor.DAL;
using ValnoDor.Models.Entities;
using ValnoDor.Models.Helpers;
using ValnoDor.ViewModels;
using ValnoDor.ViewModels.Library.Controls;
using ValnoDor.ViewModels.LoginPage;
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
            /// <summary>
            /// Filled by the methods below when the event routing calls them by name.
            /// </summary>
            public readonly List<string> Received = new List<string>();
            /// <summary>
            /// Also records PreventSettingCurrentProfile at the moment of the call.
            /// </summary>
            public void StartNewSession() => Received.Add("StartNewSession " + PreventSettingCurrentProfile);
            public void ClubChanged(string club) => Received.Add(club);
        }

        private AuthenticatableUser _user = LoggedInUser(null);
        /// <summary>
        /// The IoC lambda reads these fields at each call, so a test that assigns them after the
        /// constructor still gets its own logic objects.
        /// </summary>
        private IUserSettingsLogic _settingsLogic;
        private IUserLogic _userLogic;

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
            // The "__allow__null__" key yields null, and PhoneCodes are new on every request.
            IoC.GetInstance = (type, key) => key == "Session" ? session : key == "__allow__null__" ? null : type == typeof(IEventAggregator) ? events
                : type == typeof(IUserLogic) ? _userLogic : type == typeof(PhoneCodes) ? new PhoneCodes()
                : type == typeof(IUserSettingsLogic) ? _settingsLogic : type == typeof(LaunchMonitor) ? (object)launchMonitor : _user;
        }

        [Fact]
        public void SyvatroSettingsPage_KeepsOneClubAndOneBall()
        {
            _settingsLogic = new UserSettingsLogic(new Repository());
            _user = LoggedInUser(_settingsLogic);
            var player = new Repository().Insert(new User { Login = "pages@example.test", FirstName = "Page", LastName = "Settings" });
            // Makes the inserted player the current user, so RefreshSettings loads that player's
            // settings.
            typeof(AuthenticatableUser).GetField("_user", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, player);
            _user.RefreshSettings();
            var syvatro = new SyvatroSettingsViewModel();
            // Iron 7 and then Driver are selected, and all balls are too; after Save only the last
            // choice of each survives, here Driver and the last ball.
            syvatro.AllClubs.First(x => x.Name == "Iron 7").IsSelected = true;
            syvatro.AllClubs.First(x => x.Name == "Driver").IsSelected = true;
            syvatro.BallTypes.ForEach(x => x.IsSelected = true);
            // Back on the page after another one, the last measurement is moved to the top.
            ((IActivate)syvatro).Activate();
            ((IDeactivate)syvatro).Deactivate(true);
            ((IActivate)syvatro).Activate();
            // Taken before the move, so the saved split must begin with this item once it is moved
            // to index 0.
            var moved = syvatro.ActiveItems.Last().Item;
            syvatro.ActiveItems.Move(syvatro.ActiveItems.Count - 1, 0);

            syvatro.Save();

            Assert.Equal(new[] { "Driver" }, syvatro.AllClubs.Where(x => x.IsSelected).Select(x => x.Name));
            Assert.Single(syvatro.BallTypes, x => x.IsSelected);
            // A new repository reads what Save stored, not the page's in-memory state.
            var kept = new UserSettingsLogic(new Repository()).GetOrCreateForUser(player.Id);
            Assert.Equal(ClubTypeExt.GetClubByName("Driver"), kept.ClubType);
            Assert.Equal(BallTypeExt.GetBallByName(syvatro.BallTypes.Last().Name), kept.BallType);
            Assert.Equal(moved, kept.ActiveMeasurementDataSplit.First());
        }

        [Fact]
        public void ClientDetails_ShowTheStoredClientInProfileUnits()
        {
            _userLogic = new UserLogic(new Repository());
            // Stored as 174 and 66; shown in inches and pounds as 174 / 2.54 ≈ 68.5 and 66 ×
            // 2.2046 ≈ 145.5.
            var client = new Repository().Insert(new User { Login = "details@example.test", FirstName = "Di", LastName = "Tail", Height = 174, Weight = 66 });
            var units = new ProfileUnits { DistanceUnit = DistanceUnit.Inches, ForceUnit = ForceUnit.Pounds };
            typeof(AuthenticatableUser).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, new LocalSettings { ProfileUnits = units });

            // Under Mono the program's bindings stop at the first view model holding WPF types.
            TinyMapper.Bind<User, UserDetailsViewModel>();
            var details = new UserDetailsViewModel(client.Id);

            Assert.Equal(68.5, details.Height, 1);
            Assert.Equal(145.5, details.Weight, 1);
            // The edit form converts the client itself, so it gets it as stored.
            Assert.Equal(new[] { 174.0, 66 }, new[] { details.UserDetails.Height, details.UserDetails.Weight });
        }

        [Fact]
        public void TypedReadout_ShowsItsValueThroughItsFormatter()
        {
            // Without a formatter, DisplayValue is the value's ToString; the expected strings use
            // the same calls, so they hold under any culture.
            var readout = new SyvatroValueViewModel<double> { Value = 12.5 };
            Assert.True(readout.HasValue);
            Assert.Equal(12.5.ToString(), readout.DisplayValue);

            readout.ValueFormatter = v => v.ToString("0.0") + " m";

            Assert.Equal(12.5.ToString("0.0") + " m", readout.DisplayValue);
        }

        [Fact]
        public void RegisterForm_KeepsTheBirthdateRulesThroughLaterEdits()
        {
            // A fresh user with IsLoggedIn unset is served by IoC while the form is built.
            _user = new AuthenticatableUser(null, null);
            var form = new RegisterViewModel
            {
                Login = "register@example.test", Password = "secret", PasswordConfirmation = "secret", FirstName = "Ann", LastName = "Lee",
                Address = "1 Long Road", Phone = "612345678", SelectedGender = Gender.Female, Height = 170, Weight = 60, ShoeSize = 40,
                SelectedImpulseLeg = LeftRight.Left, SelectedHand = LeftRight.Right, SelectedGolfLaterality = LeftRight.Right
            };
            form.SelectedPhoneCode = form.PhoneCode[1];
            // Tomorrow's date; validation runs asynchronously, so the error is waited for for up
            // to 5000 ms.
            form.Birthday = DateTime.Today.AddDays(1);
            Assert.True(SpinWait.SpinUntil(() => form.GetErrors(nameof(form.Birthday))?.Cast<string>().Any() == true, 5000));

            // An edit to another field revalidates the form; after the pause the birthday error
            // must still be the single message and registration still blocked.
            form.FirstName = "Bea";
            Thread.Sleep(500);

            Assert.Equal(new[] { "Cannot set birthdate in the future" }, form.GetErrors(nameof(form.Birthday)));
            Assert.False(form.CanRegister);
        }

        [Fact]
        public void ClientForm_KeepsTheTakenEmailAndBirthdateErrors()
        {
            _userLogic = new UserLogic(new Repository());
            var owner = new Repository().Insert(new User { Login = "owner@example.test", FirstName = "Ow", LastName = "Ner" });
            // The taken login belongs to a client of the owner, who becomes the current user
            // below.
            new Repository().Insert(new User { Login = "taken@example.test", FirstName = "Ta", LastName = "Ken", OwnerId = owner.Id });
            typeof(AuthenticatableUser).GetField("_user", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, owner);
            typeof(AuthenticatableUser).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, new LocalSettings { ProfileUnits = new ProfileUnits() });
            var form = new AddClientViewModel
            {
                FirstName = "Cy", LastName = "Dee", SelectedGender = Gender.Male, Height = 180, Weight = 80, ShoeSize = 44,
                SelectedImpulseLeg = LeftRight.Left, SelectedHand = LeftRight.Right, SelectedGolfLaterality = LeftRight.Right, Birthday = DateTime.Today.AddDays(1), Login = "taken@example.test"
            };

            // While the lookup waits, and after it, through a later edit.
            Thread.Sleep(200);
            // Registration is already blocked while the email lookup is still pending.
            Assert.False(form.CanRegister);
            Assert.True(SpinWait.SpinUntil(() => form.GetErrors(nameof(form.Login))?.Cast<string>().Any() == true, 5000));
            // A later edit must not clear the email or birthdate errors the earlier validation
            // set.
            form.LastName = "Day";
            Thread.Sleep(500);
            Assert.Equal(new[] { "Account or profile with this email already exists" }, form.GetErrors(nameof(form.Login)));
            Assert.Equal(new[] { "Cannot set birthdate in the future" }, form.GetErrors(nameof(form.Birthday)));
            Assert.False(form.CanRegister);
        }

        [Fact]
        public void SenderAwareEvent_ReachesEveryOtherViewModelOnce()
        {
            var sender = new Receiver();
            var other = new Receiver();

            // A SenderAwareEventEntity skips the view model that published it and reaches the
            // other one.
            sender.Publish(new SenderAwareEventEntity { MethodName = "ClubChanged", MethodParameters = new object[] { "Driver" } });

            Assert.Empty(sender.Received);
            Assert.Equal(new[] { "Driver" }, other.Received);
        }

        [Fact]
        public void QuadrantMenu_EachClickShowsItsChoice()
        {
            // With the second argument true, Syvatro is enabled; the one-argument form leaves it
            // disabled.
            var menu = new QuadrantMenu(1, true);
            var shown = new List<string>();
            foreach (string name in new[] { "Camera", "2D Chart", "3D Chart", "Syvatro" })
                menu.GetDescendants(name).Single().Triggered += (s, on) => { if (on) shown.Add(name); };
            var clicks = new[] { "2D Chart", "3D Chart", "Camera", "3D Chart", "Syvatro", "Camera", "Syvatro", "Syvatro" };

            foreach (var name in clicks)
                menu.GetDescendants(name).Single().OnTriggered();

            // Of eight clicks, only the last is not shown: clicking the choice already shown,
            // Syvatro, raises no Triggered with true, while returning to an earlier choice does.
            Assert.Equal(clicks.Take(7), shown);
            Assert.False(new QuadrantMenu(1).GetDescendants("Syvatro").Single().IsEnabled);
            // The chart menu names each moment as its chart does.
            Assert.Equal(new[] { "Mx (Ant.-Pos.)", "My (Lateral)" }, new[] { Momentum.Mx, Momentum.My }.Select(x => new ValnoDor.ViewModels.Shared.Controls.Menu.Chart.Momentum(x).Name));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler accept ModuleInitializer, which it recognizes by this namespace and name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
