/*
 * Checks that a site-relative file exists and otherwise throws a HealthStatusException tagged
 * FileUnreachable with the path attached; Diagnose wraps the run in HealthDiagnosticRegister.
 */
using System.Web;

namespace Infrastructure.Core.Monitoring
{
    public class FileAccessForSiteHealthCheck : HealthCheck
    {
        private readonly string filePath;

        public FileAccessForSiteHealthCheck(string filePath)
        {
            this.filePath = filePath;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            // MapPath resolves the path against the current request, so Execute needs
            // HttpContext.Current to be set.
            if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(filePath)))
            {
                return;
            }

            var exception = new HealthStatusException(HealthStatus.FileUnreachable);

            exception.AddData("File", filePath);
            throw exception;
        }
    }
}
