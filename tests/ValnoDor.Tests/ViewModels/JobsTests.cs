/*
 * Tests how CoreViewModel subclasses receive EventEntity messages and decide plate reversal.
 * IoC.GetInstance is rigged to return one session dictionary, one EventAggregator and a user
 * marked logged in through reflection, whose private settings are replaced so each test can set
 * them directly.
 */
using System.Collections.Generic;
using System.Reflection;
using Caliburn.Micro;
using ValnoDor.ApplicationLogic;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels;
using Xunit;

namespace ValnoDor.Tests.ViewModels
{
    public class JobsTests
    {
        private readonly Dictionary<string, object> _session = new Dictionary<string, object>();
        private readonly EventAggregator _events = new EventAggregator();
        private readonly AuthenticatableUser _user = new AuthenticatableUser(null, null);
        private readonly LocalSettings _settings = new LocalSettings();

        public JobsTests()
        {
            typeof(AuthenticatableUser).GetProperty("IsLoggedIn").SetValue(_user, true);
            typeof(AuthenticatableUser).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_user, _settings);
            // "Session" gets the dictionary, IEventAggregator gets the aggregator, and every other
            // request gets the user.
            IoC.GetInstance = (type, key) => key == "Session" ? _session : type == typeof(IEventAggregator) ? (object)_events : _user;
        }

        [Fact]
        public void EventEntity_ReachesEachSubscriberOnce_AndSessionValuesAreReadOnce()
        {
            var live = new ViewModelsTests.Receiver();
            var replay = new ViewModelsTests.Receiver();
            // A value stored through one view model lands in the shared session; the first read
            // returns it and removes it, so a second read yields null.
            live.SetTempData("Note", 5);

            // The entity names the method and its arguments; every subscribed Receiver gets
            // ClubChanged("Iron 7") once.
            _events.PublishOnCurrentThread(new EventEntity { MethodName = "ClubChanged", MethodParameters = new object[] { "Iron 7" } });

            Assert.Equal(new[] { "Iron 7" }, live.Received);
            Assert.Equal(new[] { "Iron 7" }, replay.Received);
            Assert.Equal(5, replay.GetTempData("Note"));
            Assert.Null(live.GetTempData("Note"));
        }

        [Fact]
        public void PlatesReversal_OverrideThenProfileThenDefault()
        {
            var live = new ViewModelsTests.Receiver();
            // Sets the three settings and the profile laterality, then re-runs the check and
            // returns its ReversePlates.
            bool Reversed(bool allow, bool overrideProfile, LeftRight byDefault, LeftRight? profile)
            {
                _settings.AllowSoftwarePlatesReversal = allow;
                _settings.OverrideProfileLaterality = overrideProfile;
                _settings.DefaultLaterality = byDefault;
                live.CurrentProfile = profile == null ? null : new User { GolfLaterality = profile.Value };
                live.CheckPlatesReversal();
                return live.ReversePlates;
            }

            // Traced rows: with override, default Left reverses despite a Right profile; without
            // it, a Left profile reverses; Unknown or no profile falls back to the default; allow
            // false never reverses.
            Assert.True(Reversed(true, true, LeftRight.Left, LeftRight.Right));
            Assert.True(Reversed(true, false, LeftRight.Right, LeftRight.Left));
            Assert.False(Reversed(true, false, LeftRight.Right, LeftRight.Unknown));
            Assert.True(Reversed(true, false, LeftRight.Left, LeftRight.Unknown));
            Assert.True(Reversed(true, false, LeftRight.Left, null));
            Assert.False(Reversed(false, true, LeftRight.Left, LeftRight.Left));
        }
    }
}
