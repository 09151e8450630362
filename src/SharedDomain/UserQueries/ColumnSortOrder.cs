/*
 * Sort direction for a column: ascending, descending, or none.
 */
namespace Infrastructure.Core.SharedDomain.UserQueries
{
    public enum ColumnSortOrder
    {
        Ascending, Descending, None
    }
}
