// Stand-in for the outside library Lostinet (Lostinet.Data.DbScopeConnection), written from what
// the program calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Lostinet.Data
{
    /// <summary>
    /// Owns one ADO.NET connection and the stack of scopes entered on it. The connection is opened
    /// when the first scope is entered and closed when the last one is left. A transaction scope
    /// holds an IDbTransaction that commands created inside it join.
    /// </summary>
    public abstract class DbScopeConnection : IDbScopeProvider, IDisposable
    {
        private readonly List<DbScope> scopes = new List<DbScope>();
        private IDbConnection connection;

        protected DbScopeConnection()
        {
        }

        protected DbScopeConnection(string connstr)
        {
            ConnectionString = connstr;
        }

        DbScopeConnection IDbScopeProvider.GetDbScopeConnection()
        {
            return this;
        }

        public string ConnectionString { get; set; }

        /// <summary>Seconds; set on every command and adapter this connection makes.</summary>
        public int DefaultCommandTimeout { get; set; } = 30;

        /// <summary>Positional values are bound as ParameterName + index: @p0, @p1, ...</summary>
        public virtual string ParameterName
        {
            get { return "@p"; }
        }

        /// <summary>One-shot flag read by CreateCommandInternal: the next command is a procedure call.</summary>
        public bool NextIsStoredProcedure { get; set; }

        /// <summary>The innermost entered scope, or null outside any scope.</summary>
        public DbScope CurrentScope
        {
            get { return scopes.Count == 0 ? null : scopes[scopes.Count - 1]; }
        }

        public bool InTransaction
        {
            get { return GetTransaction() != null; }
        }

        protected abstract IDbConnection CreateConnection();

        protected abstract DbScope CreateScope();

        protected abstract IDbCommand CreateCommandInternal(string cmdtext, params object[] dbparams);

        protected abstract IDbDataAdapter CreateAdapterInternal(string cmdtext, params object[] dbparams);

        protected abstract IDbDataAdapter CreateAdapterInternal(IDbCommand cmd, params object[] dbparams);

        protected abstract void AddDisposedEventHandler(IDbCommand cmd, EventHandler handler);

        public abstract void SetParameter(DbParameterCollection pcoll, string pname, object obj);

        public IDbConnection GetConnection()
        {
            if (connection == null)
                connection = CreateConnection();
            return connection;
        }

        /// <summary>The transaction of the innermost transaction scope, or null.</summary>
        public IDbTransaction GetTransaction()
        {
            DbScope scope = InnermostTransactionScope();
            return scope == null ? null : scope.transaction;
        }

        public void EnsureOpened()
        {
            if (GetConnection().State != ConnectionState.Open)
                connection.Open();
        }

        public void CheckInQuery()
        {
            if (CurrentScope == null)
                throw new InvalidOperationException("Not in a query scope; call EnterQuery or BeginTransaction first.");
        }

        /// <summary>Rewrites the command text before it runs; the text is kept as it is.</summary>
        protected virtual string ReplaceStatements(string cmdtext)
        {
            return cmdtext;
        }

        protected void SetParameters(IDbCommand cmd, params object[] dbparams)
        {
            if (dbparams == null)
                return;
            for (int i = 0; i < dbparams.Length; i++)
                SetParameter((DbParameterCollection)cmd.Parameters, ParameterName + i.ToString(), dbparams[i]);
        }

        protected virtual void CheckScopeValue(DbScope scope)
        {
            if (scope == null)
                throw new ArgumentNullException("scope");
            if (scope.enteredIn != null)
                throw new InvalidOperationException("The scope is already entered.");
        }

        public DbScope EnterQuery()
        {
            return Enter(CreateScope(), false, null);
        }

        public DbScope BeginTransaction()
        {
            return Enter(CreateScope(), true, null);
        }

        public DbScope BeginTransaction(IsolationLevel isolevel)
        {
            return Enter(CreateScope(), true, isolevel);
        }

        public DbScope BeginTransaction(DbScope scope)
        {
            return Enter(scope, true, null);
        }

        public DbScope BeginTransaction(DbScope scope, IsolationLevel isolevel)
        {
            return Enter(scope, true, isolevel);
        }

        /// <summary>
        /// Outside any scope the command gets a query scope of its own, left when the command is
        /// disposed.
        /// </summary>
        public IDbCommand CreateCommand(string cmdtext, params object[] dbparams)
        {
            DbScope own = CurrentScope == null ? EnterQuery() : null;
            try
            {
                IDbCommand cmd = CreateCommandInternal(cmdtext, dbparams);
                cmd.CommandTimeout = DefaultCommandTimeout;
                if (own != null)
                    AddDisposedEventHandler(cmd, delegate { own.Dispose(); });
                return cmd;
            }
            catch
            {
                if (own != null)
                    own.Dispose();
                throw;
            }
        }

        public IDbDataAdapter CreateAdapter(string cmdtext, params object[] dbparams)
        {
            return SetTimeout(CreateAdapterInternal(cmdtext, dbparams));
        }

        public IDbDataAdapter CreateAdapter(IDbCommand cmd, params object[] dbparams)
        {
            return SetTimeout(CreateAdapterInternal(cmd, dbparams));
        }

        private IDbDataAdapter SetTimeout(IDbDataAdapter adapter)
        {
            if (adapter.SelectCommand != null)
                adapter.SelectCommand.CommandTimeout = DefaultCommandTimeout;
            return adapter;
        }

        private DbScope InnermostTransactionScope()
        {
            for (int i = scopes.Count - 1; i >= 0; i--)
                if (scopes[i].transaction != null)
                    return scopes[i];
            return null;
        }

        /// <summary>
        /// Pushes the scope, opening the connection first; a transaction scope starts its own
        /// transaction (nesting one inside another is left to the provider, which MySQL refuses).
        /// </summary>
        private DbScope Enter(DbScope scope, bool transaction, IsolationLevel? isolevel)
        {
            CheckScopeValue(scope);
            if (scope.ScopeProvider == null)
                scope.ScopeProvider = this;
            EnsureOpened();
            try
            {
                if (transaction)
                    scope.transaction = isolevel.HasValue ? connection.BeginTransaction(isolevel.Value) : connection.BeginTransaction();
            }
            catch
            {
                if (scopes.Count == 0)
                    connection.Close();
                throw;
            }
            scope.parent = CurrentScope;
            scope.enteredIn = this;
            scopes.Add(scope);
            return scope;
        }

        /// <summary>
        /// Removes the scope, rolling back a transaction it still holds, and closes the connection
        /// after the last scope unless close is false (a data reader then closes it).
        /// </summary>
        internal void Leave(DbScope scope, bool close)
        {
            if (!scopes.Remove(scope))
                return;
            scope.enteredIn = null;
            IDbTransaction tran = scope.transaction;
            scope.transaction = null;
            try
            {
                if (tran != null)
                {
                    tran.Rollback();
                    tran.Dispose();
                }
            }
            finally
            {
                if (close && scopes.Count == 0)
                    connection.Close();
            }
        }

        /// <summary>
        /// Ends the transaction of the given scope when it is an entered transaction scope, or
        /// else of the innermost one, and leaves that scope.
        /// </summary>
        internal void EndTransaction(DbScope scope, bool commit)
        {
            DbScope target = scope.enteredIn == this && scope.transaction != null ? scope : InnermostTransactionScope();
            if (target == null)
                throw new InvalidOperationException("Not in a transaction.");

            IDbTransaction tran = target.transaction;
            target.transaction = null;
            try
            {
                if (commit)
                    tran.Commit();
                else
                    tran.Rollback();
            }
            finally
            {
                tran.Dispose();
                Leave(target, true);
            }
        }

        public void Dispose()
        {
            while (scopes.Count != 0)
                Leave(scopes[scopes.Count - 1], true);
            if (connection != null)
                connection.Dispose();
            connection = null;
        }
    }
}
