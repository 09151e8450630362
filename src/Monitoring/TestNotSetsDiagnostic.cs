/*
 * Diagnostic returned when no checks are registered, already set to TestsNotSet.
 */
namespace Infrastructure.Core.Monitoring
{
    public class TestNotSetsDiagnostic : HealthDiagnostic
    {
        public TestNotSetsDiagnostic() : base(typeof (TestNotSetsDiagnostic).Name)
        {
            SetStatus(HealthStatus.TestsNotSet);
        }
    }
}
