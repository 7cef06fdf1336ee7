namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Garnotix.DiagnosticReport.ObjectModel.Properties;

    /// <summary>
    /// Implements a task that writes the entries of an event log to a text file.
    /// </summary>
    public class EventLog : Task
    {
        public EventLog()
        {
            // A negative value writes every entry.
            DaysOfInterest = -1;
        }

        /// <summary>
        /// The name of the event log, e.g. Application.
        /// </summary>
        public string LogName { get; set; }

        /// <summary>
        /// Only the entries of the last days are written, counted from midnight today.
        /// </summary>
        public int DaysOfInterest { get; set; }

        protected override bool CollectCore()
        {
            DateTime since = DateTime.Today.AddDays(-DaysOfInterest);
            using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog(LogName))
            using (StreamWriter writer = new StreamWriter(GetTempFile(TaskName + ".txt"), false, Encoding.Unicode))
            {
                writer.WriteLine(DaysOfInterest < 0 ? Resources.EventLogEntries :
                    string.Format(CultureInfo.CurrentCulture, Resources.EventLogEntriesSince, since));
                foreach (EventLogEntry entry in log.Entries)
                {
                    if (DaysOfInterest < 0 || entry.TimeWritten > since)
                    {
                        writer.WriteLine("{0}\t{1}\t{2}\t{3}", entry.TimeWritten, entry.EntryType, entry.Source, entry.Message);
                    }
                }
            }

            return true;
        }
    }
}
