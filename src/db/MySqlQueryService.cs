using System.Data;
using Front.utils;

namespace Front.db
{
    /// <summary>
    /// QueryAdapter handler for lists read from the point-of-sale (GDC) database.
    /// </summary>
    public class MySqlQueryService : IQueryHandler
    {
        public DataTable Query(string sql, params object[] values)
        {
            lock (UserConfig.gdcDb)
            {
                return UserConfig.gdcDb.ExecuteDataTable(sql, values);
            }
        }
    }
}
