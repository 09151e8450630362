/*
 * Ordered list of diagnostics, one for each registered health check.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Monitoring
{
    public class HealthDiagnosis : List<HealthDiagnostic>
    {
    }
}
