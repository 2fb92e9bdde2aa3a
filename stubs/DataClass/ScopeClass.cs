// Stand-in for the outside library DataClass (DataClass.ScopeClass), written from what the program
// calls.
using System;
using System.Data;
using System.Data.Common;
using Lostinet;
using Lostinet.Data;

namespace DataClass
{
    /// <summary>
    /// Database access object over a DbScope that a subclass builds from ConnectionString. The
    /// settings here are handed to the scope by the subclass.
    /// </summary>
    public abstract class ScopeClass : IDisposable
    {
        public abstract string LogKey { get; }

        public string ConnectionString { get; set; }

        /// <summary>The database server's address, for subclasses that put it into the connection string.</summary>
        public string UserHostIP { get; set; }

        /// <summary>When true, every statement is also recorded in the database.</summary>
        public bool ISLogSqlSource { get; set; }

        /// <summary>Seconds.</summary>
        public int DefaultCommandTimeout { get; set; } = 30;

        protected abstract DbScope SqlScope { get; }

        /// <summary>Quote around identifiers, for example ` in MySQL.</summary>
        public abstract string KeyPrefix { get; }

        public abstract string KeySuffix { get; }

        public abstract int ExecuteNonQuery(string SqlStr, params object[] param);

        public abstract DataSet ExecuteDataSet(string SqlStr, params object[] param);

        public abstract DataTable ExecuteDataTable(string SqlStr, params object[] param);

        public abstract DateTime ExecuteDateTime(string SqlStr, params object[] param);

        public abstract decimal ExecuteDecimal(string SqlStr, params object[] param);

        public abstract int ExecuteInt32(string SqlStr, params object[] param);

        public abstract string ExecuteString(string SqlStr, params object[] param);

        public abstract string[] ExecuteStringArray(string SqlStr, params object[] param);

        public abstract DataTable ExecuteString(DataTable table, string SqlStr, params object[] param);

        public abstract DbScope BeginTransaction();

        public abstract DbScope BeginTransaction(IsolationLevel level);

        public abstract void Commit();

        public abstract void Rollback();

        public abstract DbScope EnterQuery();

        public abstract DbScope EnterQuery(EnterQuery_Default def);

        public abstract void LeaveQuery();

        public abstract IDbCommand CreateCommand(string cmdtext, params object[] dbparams);

        public abstract DbDataAdapter CreateAdapter(IDbCommand cmd, params object[] dbparams);

        public abstract DataTable GetSchema(string filter);

        public abstract DataTable GetSchemaTable(string tablename, ref string keyname);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
