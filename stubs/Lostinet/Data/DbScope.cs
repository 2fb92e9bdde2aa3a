// Stand-in for the outside library Lostinet (Lostinet.Data.DbScope), written from what the
// program calls.
using System;
using System.Data;

namespace Lostinet.Data
{
    /// <summary>
    /// A handle on a DbScopeConnection, and also the type of the query and transaction scopes
    /// entered on it. Each Execute method runs in a query scope of its own, nested in whatever scope
    /// is current, and logs the statement through InsertIntoSqlTable first. Disposing an entered
    /// scope leaves it (rolling back a transaction it has not ended).
    /// </summary>
    public class DbScope : IDisposable
    {
        private IDbScopeProvider scopeProvider;
        internal DbScope parent;
        internal DbScopeConnection enteredIn;
        internal IDbTransaction transaction;

        public IDbScopeProvider ScopeProvider
        {
            get { return scopeProvider; }
            set
            {
                CheckScopeProviderValue(value);
                scopeProvider = value;
            }
        }

        public DbScopeConnection ScopeConnection
        {
            get { return scopeProvider == null ? null : scopeProvider.GetDbScopeConnection(); }
        }

        /// <summary>ScopeConnection, throwing when the scope has no provider.</summary>
        protected DbScopeConnection SafeScopeConnection
        {
            get
            {
                DbScopeConnection conn = ScopeConnection;
                if (conn == null)
                    throw new InvalidOperationException("The scope has no ScopeProvider.");
                return conn;
            }
        }

        /// <summary>The scope that was current when this one was entered.</summary>
        public DbScope ParentScope
        {
            get { return parent; }
        }

        /// <summary>When true, InsertIntoSqlTable records each statement.</summary>
        public bool ISLogSqlSource { get; set; }

        /// <summary>The user id stored with logged statements.</summary>
        public int OpUserID { get; set; }

        protected virtual void CheckScopeProviderValue(IDbScopeProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
        }

        /// <summary>Records a statement before it runs; the base records nothing.</summary>
        protected virtual void InsertIntoSqlTable(string sqlcmdstr, params object[] sqlparams)
        {
        }

        #region scopes

        public DbScope EnterQuery()
        {
            return SafeScopeConnection.EnterQuery();
        }

        /// <summary>Leaves this scope when it is entered, or else the connection's current scope.</summary>
        public void LeaveQuery()
        {
            DbScopeConnection conn = SafeScopeConnection;
            DbScope scope = enteredIn != null ? this : conn.CurrentScope;
            if (scope != null)
                conn.Leave(scope, true);
        }

        public DbScope BeginTransaction()
        {
            return SafeScopeConnection.BeginTransaction();
        }

        /// <summary>The name is not used: ADO.NET transactions have none.</summary>
        public DbScope BeginTransaction(string tranname)
        {
            return SafeScopeConnection.BeginTransaction();
        }

        public DbScope BeginTransaction(IsolationLevel level)
        {
            return SafeScopeConnection.BeginTransaction(level);
        }

        public DbScope BeginTransaction(IsolationLevel isolevel, string tranname)
        {
            return SafeScopeConnection.BeginTransaction(isolevel);
        }

        /// <summary>
        /// Commits this scope's transaction when it is an entered transaction scope, or else the
        /// innermost transaction of the connection, and leaves that scope.
        /// </summary>
        public void Commit()
        {
            SafeScopeConnection.EndTransaction(this, true);
        }

        public void Rollback()
        {
            SafeScopeConnection.EndTransaction(this, false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (enteredIn != null)
                enteredIn.Leave(this, true);
        }

        #endregion

        #region commands

        public IDbCommand CreateCommand(string cmdtext, params object[] dbparams)
        {
            return SafeScopeConnection.CreateCommand(cmdtext, dbparams);
        }

        public IDbDataAdapter CreateAdapter(string cmdtext, params object[] dbparams)
        {
            return SafeScopeConnection.CreateAdapter(cmdtext, dbparams);
        }

        public IDbDataAdapter CreateAdapter(IDbCommand cmd, params object[] dbparams)
        {
            return SafeScopeConnection.CreateAdapter(cmd, dbparams);
        }

        /// <summary>
        /// When no scope was open, the reader closes the connection when it is closed.
        /// </summary>
        public IDataReader ExecuteReader(string cmdtext, params object[] dbparams)
        {
            DbScope scope = EnterQuery();
            try
            {
                InsertIntoSqlTable(cmdtext, dbparams);
                IDbCommand cmd = CreateCommand(cmdtext, dbparams);
                if (scope.ParentScope != null)
                    return cmd.ExecuteReader();
                IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                scope.enteredIn.Leave(scope, false);
                return reader;
            }
            finally
            {
                scope.Dispose();
            }
        }

        public int ExecuteNonQuery(string cmdtext, params object[] dbparams)
        {
            using (EnterQuery())
            {
                InsertIntoSqlTable(cmdtext, dbparams);
                using (IDbCommand cmd = CreateCommand(cmdtext, dbparams))
                    return cmd.ExecuteNonQuery();
            }
        }

        private object ExecuteScalar(string cmdtext, object[] dbparams)
        {
            using (EnterQuery())
            {
                InsertIntoSqlTable(cmdtext, dbparams);
                using (IDbCommand cmd = CreateCommand(cmdtext, dbparams))
                {
                    object value = cmd.ExecuteScalar();
                    return Convert.IsDBNull(value) ? null : value;
                }
            }
        }

        /// <summary>The first column of the first row; 0 when there is no row or it is NULL.</summary>
        public int ExecuteInt32(string cmdtext, params object[] dbparams)
        {
            return Convert.ToInt32(ExecuteScalar(cmdtext, dbparams));
        }

        public decimal ExecuteDecimal(string cmdtext, params object[] dbparams)
        {
            return Convert.ToDecimal(ExecuteScalar(cmdtext, dbparams));
        }

        /// <summary>DateTime.MinValue when there is no row or it is NULL.</summary>
        public DateTime ExecuteDateTime(string cmdtext, params object[] dbparams)
        {
            return Convert.ToDateTime(ExecuteScalar(cmdtext, dbparams));
        }

        /// <summary>null when there is no row or it is NULL.</summary>
        public string ExecuteString(string cmdtext, params object[] dbparams)
        {
            object value = ExecuteScalar(cmdtext, dbparams);
            return value == null ? null : value.ToString();
        }

        /// <summary>The first column of every row, NULL as null.</summary>
        public string[] ExecuteStringArray(string cmdtext, params object[] dbparams)
        {
            DataTable table = ExecuteDataTable(cmdtext, dbparams);
            string[] result = new string[table.Rows.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.IsDBNull(table.Rows[i][0]) ? null : table.Rows[i][0].ToString();
            return result;
        }

        public DataSet ExecuteDataSet(string cmdtext, params object[] dbparams)
        {
            DataSet ds = new DataSet();
            using (EnterQuery())
            {
                InsertIntoSqlTable(cmdtext, dbparams);
                CreateAdapter(cmdtext, dbparams).Fill(ds);
            }
            return ds;
        }

        public DataTable ExecuteDataTable(string cmdtext, params object[] dbparams)
        {
            return FillDataTable(new DataTable(), cmdtext, dbparams);
        }

        public virtual DataTable FillDataTable(DataTable table, string cmdtext, params object[] dbparams)
        {
            using (EnterQuery())
            {
                InsertIntoSqlTable(cmdtext, dbparams);
                ((System.Data.Common.DbDataAdapter)CreateAdapter(cmdtext, dbparams)).Fill(table);
            }
            return table;
        }

        public virtual DataTable FillDataTable(DataTable table, IDbCommand cmd, params object[] dbparams)
        {
            using (EnterQuery())
            {
                InsertIntoSqlTable(cmd.CommandText, dbparams);
                ((System.Data.Common.DbDataAdapter)CreateAdapter(cmd, dbparams)).Fill(table);
            }
            return table;
        }

        #endregion
    }
}
