using System.Data;

namespace Front.db
{
    /// <summary>
    /// Runs a query for QueryAdapter: the local store or the GDC database. values are bound
    /// positionally as @p0, @p1, ...
    /// </summary>
    public interface IQueryHandler
    {
        DataTable Query(string sql, params object[] values);
    }
}
