/*
 * Runs caller code while catching and recording failures, and times code. Failures and explicit
 * log calls go to the Windows Application event log as JSON from the container-resolved
 * JsonSerializer. Each entry opens and disposes its own EventLog, so the methods share no state.
 * Timings are printed to the console instead of logged.
 */
using System;
using Caliburn.Micro;
using System.Diagnostics;
using ValnoDor.ApplicationLogic.Helpers;
using Action = System.Action;

namespace ValnoDor.ApplicationLogic.Helpers
{
    public static class DebugHelpers
    {
        /// <summary>
        /// Swallows every exception from the action after logging it, so the caller gets no signal
        /// that it failed.
        /// </summary>
        public static void TryAndLog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // saved to event log
                using (var eventLog = new EventLog("Application"))
                {
                    // All entries here use event ID 26987; category 2 marks caught exceptions or
                    // TryAndLog results, while the Log overloads write category 3.
                    eventLog.Source = "Application";
                    // Serialize(e, true) selects Formatting.None, giving compact JSON of the
                    // exception rather than indented text.
                    eventLog.WriteEntry(
                        IoC.Get<JsonSerializer>().Serialize(e, true).TakeMax(25000), EventLogEntryType.Error,
                        26987, 2);
                }
            }
        }

        /// <summary>
        /// Serializes any object as compact JSON and writes it with the given entry type, Error by
        /// default.
        /// </summary>
        public static void Log(object obj, EventLogEntryType type = EventLogEntryType.Error)
        {
            // saved to event log
            using (var eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";
                eventLog.WriteEntry(IoC.Get<JsonSerializer>().Serialize(obj, true).TakeMax(25000), type,
                    26987, 3);
            }
        }

        /// <summary>
        /// Writes the message text directly, skipping the serializer used by the object overload.
        /// </summary>
        public static void Log(string msg, EventLogEntryType type = EventLogEntryType.Error)
        {
            // saved to event log
            using (var eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";
                eventLog.WriteEntry(msg.TakeMax(25000), type,
                    26987, 3);
            }
        }

        /// <summary>
        /// Returns the function's result, or default(T) when it throws; either way an entry is
        /// written, Information on success and Error on failure.
        /// </summary>
        public static T TryAndLog<T>(Func<T> func)
        {
            T res = default(T);
            // The local Log captures res, so the success entry shows the returned value and the
            // failure entry shows default(T). With e null the exception part is empty, so a
            // success entry starts with "\n\nres:" followed by indented JSON, because the
            // one-argument Serialize call is used for the result.
            void Log(Exception e, bool info)
            {
                using (var eventLog = new EventLog("Application"))
                {
                    var s = IoC.Get<JsonSerializer>();
                    eventLog.Source = "Application";
                    eventLog.WriteEntry(
                        ((e != null ? s.Serialize(e, true) : "") + "\n\nres:" + s.Serialize(res)).TakeMax(25000),
                        info ? EventLogEntryType.Information : EventLogEntryType.Error,
                        26987, 2);
                }
            }

            try
            {
                res = func.Invoke();
                // Success logging runs inside the try, so an exception from writing the result
                // entry is caught and logged as an Error too.
                Log(null, true);
            }
            catch (Exception e)
            {
                Log(e, false);
            }

            return res;
        }

        /// <summary>
        /// Times one call with Stopwatch and prints it before returning the result; if func throws,
        /// nothing is printed. useTicks prints raw Stopwatch ticks, whose length depends on
        /// Stopwatch.Frequency, instead of whole milliseconds.
        /// </summary>
        public static T MeasureTime<T>(Func<T> func, string name, bool useTicks = false)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            T result = func();
            stopWatch.Stop();

            long measuredTime = useTicks ? stopWatch.ElapsedTicks : stopWatch.ElapsedMilliseconds;
            // {1,-8} left-aligns the number in eight columns, e.g. name "Load" and 42 ms print
            // "Load execution time: 42       ms".
            Console.WriteLine(string.Format("{0} execution time: {1,-8} {2}", name, measuredTime,
                useTicks ? "ticks" : "ms"));

            return result;
        }

        public static T MeasureTime<T>(Func<T> func, bool useTicks = false)
        {
            // A null name formats as empty text, so the printed line starts with " execution
            // time:".
            return MeasureTime(func, null, useTicks);
        }

        /// <summary>
        /// Same timing and output as the generic overload, for actions without a result.
        /// </summary>
        public static void MeasureTime(Action action, string name, bool useTicks = false)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            action();
            stopWatch.Stop();

            var measuredTime = useTicks ? stopWatch.ElapsedTicks : stopWatch.ElapsedMilliseconds;
            Console.WriteLine(string.Format("{0} execution time: {1,-8} {2}", name, measuredTime,
                useTicks ? "ticks" : "ms"));
        }

        public static void MeasureTime(Action action, bool useTicks = false)
        {
            MeasureTime(action, null, useTicks);
        }

        /// <summary>
        /// Times all actions run back to back in array order as one total; because actions is
        /// params, useTicks has to be given first.
        /// </summary>
        public static void MeasureTime(bool useTicks = false, params Action[] actions)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            foreach (var action in actions)
                action();

            stopWatch.Stop();

            var measuredTime = useTicks ? stopWatch.ElapsedTicks : stopWatch.ElapsedMilliseconds;
            Console.WriteLine(string.Format("Execution time: {0,-8} {1}", measuredTime,
                useTicks ? "ticks" : "ms"));
        }
    }
}
