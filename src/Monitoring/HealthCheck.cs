/*
 * Contract for a check that can be run and then report a diagnostic.
 */
namespace Infrastructure.Core.Monitoring
{
    public interface HealthCheck
    {
        void Execute();
        HealthDiagnostic Diagnose();
    }
}
