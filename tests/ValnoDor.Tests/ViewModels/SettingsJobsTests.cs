/*
 * Checks that Save on a settings page reaches the settings window's SaveAll exactly once. It does
 * so with IoC serving one session, aggregator, LaunchMonitor and logged-in user, and with no
 * reference passed between the page and the window.
 */
using System.Collections.Generic;
using System.Reflection;
using Caliburn.Micro;
using SelviVel;
using ValnoDor.ApplicationLogic;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels;
using ValnoDor.ViewModels.Settings;
using Xunit;

namespace ValnoDor.Tests.ViewModels
{
    public class SettingsJobsTests
    {
        /// <summary>Stands where the settings window takes "SaveAll".</summary>
        public class SettingsWindow : CoreViewModel
        {
            /// <summary>
            /// Counts SaveAll calls so the test can see how many times the page reached the window.
            /// </summary>
            public int SaveAllCalls;
            public void SaveAll() => SaveAllCalls++;
        }

        [Fact]
        public void SettingsPage_SaveOnAnUnchangedPageSavesTheChangedOnes()
        {
            var user = new AuthenticatableUser(null, null);
            typeof(AuthenticatableUser).GetProperty("IsLoggedIn").SetValue(user, true);
            typeof(AuthenticatableUser).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(user, new LocalSettings());
            var session = new Dictionary<string, object>();
            var events = new EventAggregator();
            var launchMonitor = new LaunchMonitor();
            // Session by key, then aggregator and LaunchMonitor by type; every other request gets
            // the user.
            IoC.GetInstance = (type, key) => key == "Session" ? session : type == typeof(IEventAggregator) ? events : type == typeof(LaunchMonitor) ? launchMonitor : (object)user;
            var window = new SettingsWindow();

            // The page is built after the window exists, and saving it must trigger one SaveAll.
            new SyvatroSettingsViewModel().Save();

            Assert.Equal(1, window.SaveAllCalls);
        }
    }
}
