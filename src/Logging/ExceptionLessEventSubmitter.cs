using System.Collections.Generic;
using Exceptionless;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Hands each event to an Exceptionless client, with its objects as the event data.
    /// </summary>
    public class ExceptionLessEventSubmitter : EventSubmitter
    {
        public ExceptionlessClient Client { get; private set; }

        public ExceptionLessEventSubmitter()
        {
            Client = new ExceptionlessClient();
        }

        public void Submit(VelvotraLogEvent logEvent)
        {
            Client.SubmitEvent(new Event
            {
                Type = logEvent.Level.ToString(),
                Source = logEvent.ScopeName,
                Message = logEvent.Message,
                Data = new Dictionary<string, object>(logEvent.Objects)
            });
        }
    }
}
