// Stand-in for the Exceptionless client (not served here; its service is a hosted error-reporting
// server). It keeps each submitted event as one line appended to the file that the setting
// "Exceptionless:EventsFile" names, where a person or a test can read it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Exceptionless
{
    /// <summary>
    /// An event as the client submits it; Data holds the event's named objects.
    /// </summary>
    public class Event
    {
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public IDictionary<string, object> Data { get; set; }
    }

    public class ExceptionlessClient
    {
        private static readonly object FileLock = new object();

        internal string EventsFile { get; set; }

        /// <summary>
        /// Does nothing before Register has read the configuration.
        /// </summary>
        public void SubmitEvent(Event ev)
        {
            if (string.IsNullOrEmpty(EventsFile))
                return;

            var data = string.Join("; ", (ev.Data ?? new Dictionary<string, object>()).Select(d => d.Key + "=" + d.Value));
            lock (FileLock)
                File.AppendAllText(EventsFile, string.Format("{0}|{1}|{2}|{3}{4}", ev.Type, ev.Source, ev.Message, data, Environment.NewLine));
        }
    }

    public static class ExceptionlessClientExtensions
    {
        /// <summary>
        /// Reads the client's settings from the application configuration.
        /// </summary>
        public static void Register(this ExceptionlessClient client)
        {
            client.EventsFile = ConfigurationManager.AppSettings["Exceptionless:EventsFile"];
        }
    }
}
