/*
 * Status codes a health diagnostic can report: success, tests not set, or which kind of resource
 * failed.
 */
namespace Infrastructure.Core.Monitoring
{
    public enum HealthStatus
    {
        Ok,
        TestsNotSet,
        DbConnectionFailed,
        FolderUnreachable,
        EndPointConnectionFailed,
        FileUnreachable,
        CompanyDatabaseFromSalesNetworkUnreachable,
        UnableToCreateSalesNetwork
    }
}
