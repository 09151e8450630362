using System.Collections.Generic;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Collects the objects of one event and sends it to every submitter added.
    /// </summary>
    public class EventBuilder
    {
        private readonly VelvotraLogEvent logEvent;
        private readonly List<EventSubmitter> submitters = new List<EventSubmitter>();

        public EventBuilder(VelvotraLogEvent logEvent)
        {
            this.logEvent = logEvent;
        }

        /// <summary>
        /// A key added twice keeps the last value.
        /// </summary>
        public EventBuilder AddObject(string key, object value)
        {
            logEvent.Objects[key] = value;
            return this;
        }

        public void AddSubmitter(EventSubmitter submitter)
        {
            submitters.Add(submitter);
        }

        public void Submit()
        {
            submitters.ForEach(submitter => submitter.Submit(logEvent));
        }
    }
}
