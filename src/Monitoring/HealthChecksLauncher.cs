/*
 * Collects health checks through the chainable Adding and runs them in insertion order, either
 * failing fast or gathering one diagnostic per check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.Monitoring
{
    public class HealthChecksLauncher
    {
        private readonly List<HealthCheck> checkers = new List<HealthCheck>();

        public HealthChecksLauncher Adding(HealthCheck healthCheck)
        {
            checkers.Add(healthCheck);
            return this;
        }

        public HealthStatus Check()
        {
            if (!checkers.Any()) return HealthStatus.TestsNotSet;

            // The first check that throws stops the run and its exception reaches the caller, so
            // Ok means every check passed.
            checkers.ToList().ForEach(check => check.Execute());

            return HealthStatus.Ok;
        }

        public HealthDiagnosis Diagnose()
        {
            var diagnosis = new HealthDiagnosis();
            if (!checkers.Any())
            {
                diagnosis.Add(new TestNotSetsDiagnostic());
            }

            checkers.ToList().ForEach(check => diagnosis.Add(check.Diagnose()));

            return diagnosis;
        }
    }
}
