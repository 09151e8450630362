/*
 * Runs one health check, times it, and turns its outcome into a HealthDiagnostic. The status is Ok
 * when Execute returns. When Execute throws a HealthStatusException, the status comes from that
 * exception, which is also submitted to Insights.Tracker with its data and inner exception. Other
 * exception types are not caught.
 */
using System.Diagnostics;
using Infrastructure.Core.Logging;
using Insights = Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.Monitoring
{
    public static class HealthDiagnosticRegister
    {
        public static HealthDiagnostic Register(HealthCheck healthCheck)
        {
            var diagnostic = new HealthDiagnostic(healthCheck.GetType().Name);

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                healthCheck.Execute();
                diagnostic.SetStatus(HealthStatus.Ok);
                return diagnostic;
            }
            catch (HealthStatusException e)
            {
                diagnostic.SetStatus(e.HealthStatus);
                var trace = Insights.Tracker.PrepareException(e);
                foreach (object key in e.Data.Keys)
                {
                    trace.AddObject(key.ToString(), e.Data[key]);
                }
                trace.AddObject("InnerException", e.InnerException);
                trace.Submit();
                return diagnostic;
            }
            finally
            {
                // The finally block runs after either return, so each diagnostic returned here
                // carries its elapsed milliseconds.
                stopWatch.Stop();
                diagnostic.AddDiagnostic("Elapsed time (ms)", stopWatch.ElapsedMilliseconds);
            }
        }
    }
}
