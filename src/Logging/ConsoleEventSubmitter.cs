/*
 * Writes each log event to the console as one line containing the local time, the level name, the
 * scope and the message.
 */
using System;

namespace Infrastructure.Core.Logging
{
    public class ConsoleEventSubmitter : EventSubmitter
    {
        public void Submit(VelvotraLogEvent logEvent)
        {
            var logMessage = BuildMessage(logEvent);
            Console.WriteLine(logMessage);
        }

        private string BuildMessage(VelvotraLogEvent logEvent)
        {
            // The value must be a boxed long. It is printed in seconds, so 1500 shows as 1.5.
            if (logEvent.Objects.ContainsKey("MeasuredTimeInMilliseconds"))
            {
                return string.Format("[{0}][{1}][{2}] - {3} -> {4}", DateTime.Now.ToString("HH:mm:ss.fff"), Enum.GetName(typeof (VelvotraLogEventLevel), logEvent.Level),
                logEvent.ScopeName, logEvent.Message, ((long)logEvent.Objects["MeasuredTimeInMilliseconds"])/1000.0);
            }
            return string.Format("[{0}][{1}][{2}] - {3}", DateTime.Now.ToString("HH:mm:ss.fff"), Enum.GetName(typeof(VelvotraLogEventLevel), logEvent.Level),
                logEvent.ScopeName, logEvent.Message);
        }
    }
}
