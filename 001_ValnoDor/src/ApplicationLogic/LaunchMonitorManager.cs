/*
 * Follows shots from an injected monitor object, keyed by shot Guid, and re-raises their progress
 * as its own events. Init subscribes once: state changes go through SetTrackerState and the three
 * data events through SetMeasurement, and both then call CheckStrikeStarted, so TrackStarted waits
 * until a shot has a started state, whether its data or its state arrived first. Concurrent
 * dictionaries hold each shot's latest data, last state and the Stopwatch tick of that state, and
 * a bag remembers shots already announced. Noise, battery and connection reports go to the
 * notifier, and a login pushes the user's saved ball and club settings.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using ValnoDor.ApplicationLogic.Interfaces;
using SelviVel;
using SelviVel.Dictionaries;
using SelviVel.Models;
using SelviVel.Models.Measurement;
using SelviVel.Models.WebSocket;

namespace ValnoDor.ApplicationLogic
{
	[Export(typeof(LaunchMonitorManager))]
	public class LaunchMonitorManager
	{
		protected readonly LaunchMonitor _launchMonitor;
		protected readonly INotifier _notifier;
		/// <summary>
		/// Makes repeated Init calls return early, so the handlers are attached once and each
		/// monitor event is handled once.
		/// </summary>
		private bool _isInited = false;

		public LaunchMonitor LaunchMonitor => _launchMonitor;
		public event EventHandler<Guid> TrackCompleted;
		public event EventHandler<Guid> TrackIdle;
		public event EventHandler<Guid> TrackAborted;
		public event EventHandler<Guid> TrackLost;
		public event EventHandler<Guid> MeasurementUpdated;
		public event EventHandler<Guid> TrackerStateUpdated;
		public event EventHandler<Guid> TrackStarted;
		protected ConcurrentDictionary<Guid, TrackerState> MeasurementStates = new ConcurrentDictionary<Guid, TrackerState>();
		protected ConcurrentDictionary<Guid, LaunchData> Measurements = new ConcurrentDictionary<Guid, LaunchData>();
		/// <summary>
		/// Stopwatch ticks of each shot's last state change, used only to order
		/// GetLatestMeasurement.
		/// </summary>
		protected ConcurrentDictionary<Guid, long> MeasurementTimestamps = new ConcurrentDictionary<Guid, long>();
		/// <summary>
		/// Shots that have already raised TrackStarted; a bag, so Contains scans every entry.
		/// </summary>
		protected ConcurrentBag<Guid> StartedStrikes = new ConcurrentBag<Guid>();

		[ImportingConstructor]
		public LaunchMonitorManager(
			[Import] LaunchMonitor launchMonitor,
			[Import] AuthenticatableUser user,
			[Import] INotifier notifier
		)
		{
			// launchMonitor and user are required, and a null one throws here.
			this._launchMonitor = launchMonitor ?? throw new ArgumentNullException("launchMonitor");
			this.User = user ?? throw new ArgumentNullException("user");
			this._notifier = notifier;
		}

		public void Init()
		{
			if (this._isInited) return;
			this._isInited = true;
			this._launchMonitor.TrackerNoiseReported += (s, e) =>
			{
				this._notifier.Notify("SyvaTro Launch Monitor Alert", "SyvaTro tracker has reported noise. Try to move it in different location.", NotificationLevel.Critical);
			};
			this._launchMonitor.BatteryLevelNotification += (_, batteryInfo) =>
			{
				// A Charged report gives the fully-charged message whatever the percentage;
				// otherwise above 10% is a Warning and 10% or less Critical.
				if (batteryInfo.PowerState != BatteryPowerState.Charged)
					this._notifier.Notify("SyvaTro Launch Monitor Alert", $"SyvaTro's battery is at {batteryInfo.RemainingCapacityPercent}%. Please plug in charger.", batteryInfo.RemainingCapacityPercent > 10 ? NotificationLevel.Warning : NotificationLevel.Critical);
				else
					this._notifier.Notify("SyvaTro Launch Monitor Alert", "SyvaTro's battery is fully charged. You may unplug charger.", NotificationLevel.Message);
			};
			this._launchMonitor.ControlLost += (_, __) => { this._notifier.Notify("SyvaTro Launch Monitor Alert", $"Connection to SyvaTro lost.", NotificationLevel.Critical); };
			// All three data events share one path; ContainsMoreData decides whether the incoming
			// object replaces the stored one.
			this._launchMonitor.LaunchDataReceived += (_, data) => { this.SetMeasurement(data); };
			this._launchMonitor.MeasurementReceived += (_, data) => { this.SetMeasurement(data); };
			this._launchMonitor.FlightDataReceived += (_, data) => { this.SetMeasurement(data); };
			this._launchMonitor.TrackerStateChanged += (_, ts) => { this.SetTrackerState(ts.ParsedId, ts.TrackerState); };
			// Only a login applies settings; a ball or club type the user never set leaves the
			// monitor's current choice unchanged.
			this._launchMonitor.LoggedInChanged += (_, isLoggedIn) => {
				if (isLoggedIn) {
					if (User.Settings.BallType.HasValue) {
						LaunchMonitor.SetBall(User.Settings.BallType.Value);
					}
					if (User.Settings.ClubType.HasValue) {
						LaunchMonitor.SetClub(User.Settings.ClubType.Value);
					}
				}
			};
		}

		protected void SetTrackerState(Guid measurementId, TrackerState trackerState)
		{
			// The timestamp is written before the state, so any key present in MeasurementStates
			// already has the tick that GetLatestMeasurement indexes.
			MeasurementTimestamps[measurementId] = Stopwatch.GetTimestamp();
			MeasurementStates[measurementId] = trackerState;
			// Runs after the state is stored because CheckStrikeStarted reads it from
			// MeasurementStates.
			CheckStrikeStarted(measurementId);
			if (trackerState == TrackerState.TrackComplete)
			{
				// Once set, HasCompleteTrack stays true; Clear leaves it unchanged.
				HasCompleteTrack = true;
				TrackCompleted?.Invoke(this, measurementId);
			}
			else if (trackerState == TrackerState.Idle)
				TrackIdle?.Invoke(this, measurementId);
			else if (trackerState == TrackerState.TrackLost)
				TrackLost?.Invoke(this, measurementId);
			else if (trackerState == TrackerState.TrackAborted)
				TrackAborted?.Invoke(this, measurementId);

			// Raised for every state, after any specific event, including states such as Undefined
			// that have none.
			TrackerStateUpdated?.Invoke(this, measurementId);
		}
		/// <summary>
		/// Raises TrackStarted at most once per shot, the first time its state is other than Idle,
		/// TrackAborted or Undefined. Data that comes before any state of its shot waits for that
		/// state.
		/// </summary>
		protected void CheckStrikeStarted(Guid measurementId)
		{
			// Data with no state yet returns here, and the later SetTrackerState call for that
			// shot repeats the check.
			if (StartedStrikes.Contains(measurementId) || !MeasurementStates.ContainsKey(measurementId)) return;
			if (MeasurementStates[measurementId] == TrackerState.Idle ||
				MeasurementStates[measurementId] == TrackerState.TrackAborted ||
				MeasurementStates[measurementId] == TrackerState.Undefined
			)
				return;
			StartedStrikes.Add(measurementId);
			TrackStarted?.Invoke(this, measurementId);
		}

		protected void SetMeasurement(LaunchData data)
		{
			// First data for a shot is always stored; later data replaces it only when of the same
			// or a derived type. Example: with B derived from A, a stored A is replaced by a B,
			// but a stored B ignores a later A and raises no MeasurementUpdated.
			if (!Measurements.ContainsKey(data.Id) || LaunchMonitorManager.ContainsMoreData(Measurements[data.Id], data))
			{
				Measurements[data.Id] = data;
				MeasurementUpdated?.Invoke(this, data.Id);
			}
			// Called even when the data was not kept, since the state may already allow the start.
			CheckStrikeStarted(data.Id);
		}

		private static bool ContainsMoreData(LaunchData current, LaunchData challenger)
		{
			Type currentType = current.GetType();
			Type challengerType = challenger.GetType();
			// Two sibling types of the same base do not replace each other, so whichever arrived
			// first stays.
			return (challengerType.IsSubclassOf(currentType) || challengerType == currentType);
		}

		public LaunchData GetMeasurement(Guid measurementId)
		{
			if (Measurements.ContainsKey(measurementId))
				return Measurements[measurementId];
			return null;
		}

		public bool IsComplete(Guid measurementId)
		{
			// False unless the shot has both stored data and a TrackComplete state.
			return Measurements.ContainsKey(measurementId) && MeasurementStates.TryGetValue(measurementId, out var state) && state == TrackerState.TrackComplete;
		}

		public LaunchData GetLatestMeasurement()
		{
			// Newest Complete shot with data by last state change, or null when there is none.
			return MeasurementStates
				.Where(state => state.Value == TrackerState.TrackComplete && Measurements.ContainsKey(state.Key))
				.OrderByDescending(state => MeasurementTimestamps[state.Key])
				.Select(state => Measurements[state.Key])
				.FirstOrDefault();
		}

		/// <summary>
		/// Timestamps and StartedStrikes are kept, so a shot id seen again after Clear does not
		/// raise TrackStarted a second time.
		/// </summary>
		public void Clear()
		{
			Measurements.Clear();
			MeasurementStates.Clear();
		}
		public bool HasCompleteTrack { get; protected set; }
		public AuthenticatableUser User { get; }
	}
}
