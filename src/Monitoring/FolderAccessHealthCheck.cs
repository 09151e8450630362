namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Control whether or not has access to a folder. 
    /// Do not test whether or not has write or read permission.
    /// Only to prove if the folder is physically reachable.
    /// </summary>
    public class FolderAccessHealthCheck : HealthCheck
    {
        private readonly string folder;

        public FolderAccessHealthCheck(string folder)
        {
            this.folder = folder;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            // Directory.Exists also returns false when access is denied or the path is invalid, so
            // those cases show as unreachable too.
            if (System.IO.Directory.Exists(folder))
            {
                return;
            }

            var exception = new HealthStatusException(HealthStatus.FolderUnreachable);

            // The folder path is recorded so the report shows which folder could not be reached.
            exception.AddData("Folder", folder);
            throw exception;
        }
    }
}
