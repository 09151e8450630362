/*
 * Static entry point that holds one shared HealthChecksLauncher. Initialize must run first, and
 * each call to it replaces the launcher with an empty one.
 */
namespace Infrastructure.Core.Monitoring
{
    public static class HealthChecker
    {
        private static HealthChecksLauncher healthChecksLauncher;

        public static HealthChecksLauncher Initialize()
        {
            healthChecksLauncher = new HealthChecksLauncher();
            return healthChecksLauncher;
        }

        public static HealthStatus Execute()
        {
            return healthChecksLauncher.Check();
        }

        public static HealthDiagnosis Diagnose()
        {
            return healthChecksLauncher.Diagnose();
        }
    }
}
