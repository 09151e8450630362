/*
 * Turns an exception or a timed call into a VelvotraLogEvent, wraps it in an EventBuilder that
 * loads its submitters with LoadSubmittersFromConfig, and submits it. Exception submits at once,
 * while PrepareException returns the builder so the caller can add objects before calling Submit.
 */
using System;
using System.Diagnostics;

namespace Infrastructure.Core.Logging.Insights
{
    /// <summary>
    /// Sends exceptions and timings to the submitters named by the "LogTo:..." settings.
    /// </summary>
    public static class Tracker
    {
        private const string MeasuredTimeKey = "MeasuredTimeInMilliseconds";

        public static void Exception(Exception exception)
        {
            PrepareException(exception).Submit();
        }

        public static EventBuilder PrepareException(Exception exception)
        {
            return Prepare(new VelvotraLogEvent
            {
                Level = VelvotraLogEventLevel.Error,
                ScopeName = exception.GetType().Name,
                Message = exception.Message
            });
        }

        /// <summary>
        /// Nothing is sent when the function throws; the exception reaches the caller.
        /// </summary>
        public static T LogExecutionTimeOf<T>(string info, Func<T> function)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = function();
            stopwatch.Stop();

            // The timing event is built only after the function returns, with the elapsed time
            // stored under MeasuredTimeKey. For example, a 250 ms call sends an Info event with
            // scope "ExecutionTime", the info as message and 250 under that key.
            Prepare(new VelvotraLogEvent { Level = VelvotraLogEventLevel.Info, ScopeName = "ExecutionTime", Message = info })
                .AddObject(MeasuredTimeKey, stopwatch.ElapsedMilliseconds)
                .Submit();

            return result;
        }

        private static EventBuilder Prepare(VelvotraLogEvent logEvent)
        {
            var eventBuilder = new EventBuilder(logEvent);
            eventBuilder.LoadSubmittersFromConfig();
            return eventBuilder;
        }
    }
}
