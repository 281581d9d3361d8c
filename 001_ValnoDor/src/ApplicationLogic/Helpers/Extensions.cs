/*
 * Small helpers for strings, timestamps, application settings, shot-measurement conversion and
 * point conversion. SetAppSetting writes to the executable's configuration file, and the
 * AsSyvatroMeasurement overloads depend on the bindings that MapperBindings.RegisterBindings sets
 * up.
 */
using System;
using System.Configuration;
using System.Windows;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Entities;
using SelviVel.Models;
using SelviVel.Models.Measurement;

namespace ValnoDor.ApplicationLogic.Helpers
{
    public static class Extensions
    {
        public static string TakeMax(this string text, int max)
        {
            // Null, empty and whitespace-only text all give "", so "   " with max 5 returns ""
            // rather than the spaces.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Text no longer than max comes back whole. For "abcdef" with max 4 the result is
                // "abcd".
                return text.Length < max ? text.Substring(0, text.Length) : text.Substring(0, max);
            }

            return "";
        }

        public static DateTime Trim(this DateTime dateTime)
        {
            // Keeps the date, hour, minute, second and Kind but drops the fractional second, so
            // 12:00:00.750 becomes 12:00:00.
            var trimedDateTime =  new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
            return trimedDateTime;
        }

        /// <summary>
        /// AppSettings is read-only at run time, so the value goes to the configuration file and
        /// the section is reloaded for the next AppSettings read.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// All three overloads map through ExtendedMapper with the LaunchData to SyvatroMeasurement
        /// pair, whose binding ignores Id.
        /// </summary>
        public static SyvatroMeasurement AsSyvatroMeasurement(this LaunchData launchData)
        {
            return ExtendedMapper.Map<LaunchData, SyvatroMeasurement>(launchData);
        }

        public static SyvatroMeasurement AsSyvatroMeasurement(this FlightData launchData)
        {
            return ExtendedMapper.Map<LaunchData, SyvatroMeasurement>(launchData);
        }

        public static SyvatroMeasurement AsSyvatroMeasurement(this FullMeasurement launchData)
        {
            return ExtendedMapper.Map<LaunchData, SyvatroMeasurement>(launchData);
        }

        public static Point ToPoint(this Vector2d vector2D)
        {
            // A null X or Y becomes 0, so (null, 3) gives Point(0, 3).
            return new Point(vector2D.X ?? 0, vector2D.Y ?? 0);
        }

        public static Point ToPoint(this Vector2d vector2D, double coeffitient)
        {
            // A null component makes the product null and falls back to 0. X=2 with coefficient
            // 1.5 gives 3.
            return new Point(vector2D.X * coeffitient ?? 0, vector2D.Y * coeffitient ?? 0);
        }
    }
}
