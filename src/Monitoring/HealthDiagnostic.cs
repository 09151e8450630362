/*
 * Result of one health check run: the check's type name, its status, and named report values such
 * as the elapsed time.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Monitoring
{
    public class HealthDiagnostic
    {
        public string HealthCheckType { get; private set; }

        public HealthStatus Status { get; private set; }

        public Dictionary<string, object> Reports { get; private set; }

        public HealthDiagnostic(string healthCheckType)
        {
            HealthCheckType = healthCheckType;
            Reports = new Dictionary<string, object>();
        }

        public void AddDiagnostic(string key, object value)
        {
            // Dictionary.Add throws on a duplicate key, so each report name can be added only
            // once.
            Reports.Add(key, value);
        }

        public void SetStatus(HealthStatus status)
        {
            Status = status;
        }
    }
}
