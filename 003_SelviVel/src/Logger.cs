using System;
using System.Diagnostics;

namespace SelviVel
{
    internal static class Logger
    {
        /// <summary>
        /// Writes to the Windows Application event log, elsewhere to Trace. Nulls are skipped.
        /// </summary>
        public static void Log(object obj, EventLogEntryType type = EventLogEntryType.Error)
        {
            if (obj == null)
                return;

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Trace.WriteLine(obj, type.ToString());
                return;
            }

            using (var eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";
                eventLog.WriteEntry(obj.ToString(), type);
            }
        }
    }
}
