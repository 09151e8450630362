/*
 * Holds the level, scope, message and named objects of one event, which EventBuilder fills and the
 * submitters read.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// One event for the submitters.
    /// </summary>
    public class VelvotraLogEvent
    {
        public VelvotraLogEventLevel Level { get; set; }
        public string ScopeName { get; set; }
        public string Message { get; set; }
        public IDictionary<string, object> Objects { get; private set; }

        public VelvotraLogEvent()
        {
            // Objects starts empty and cannot be replaced, so only its contents change.
            Objects = new Dictionary<string, object>();
        }
    }
}
