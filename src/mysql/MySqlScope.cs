/*
 * Narrows the general DbScope to MySQL: each wrapper calls the DbScope member of the same name and
 * casts the result to the MySql client type or to MySqlScope. A scope built from a connection
 * string creates and owns a MySqlScopeConnection, installs it as its provider and disposes it
 * along with itself. Each scope can hold a lazily made parameter collection, which
 * MySqlScopeConnection merges into the commands it builds. Filling a DataTable first logs the
 * command text and arguments to a Sql_Table table when ISLogSqlSource is on. EnterQuery with an
 * EnterQuery_Default also sets the session isolation level.
 */
using System;
using System.ComponentModel;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using Lostinet.Data;
using Lostinet;

namespace Front.mysql
{
        public class MySqlScope : DbScope
        {
                /// <summary>
                /// Set only by the string constructor. Scopes made with the parameterless
                /// constructor, as MySqlScopeConnection.CreateScope makes them, leave it null, and
                /// Dispose then has nothing of its own to release.
                /// </summary>
                private MySqlScopeConnection providerconnection;

                public MySqlScope()
                {
                }
                public MySqlScope(string connectionstring)
                {
                        // The connection is kept here so Dispose can release it. The same object
                        // also becomes the provider, since MySqlScopeConnection implements
                        // MySqlScopeProvider.
                        providerconnection = new MySqlScopeConnection(connectionstring);
                        ScopeProvider = providerconnection;
                }

                /// <summary>
                /// Base disposal runs inside try, so the owned connection is disposed even when
                /// base.Dispose throws. That exception still propagates after the finally block.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        try
                        {
                                base.Dispose(disposing);
                        }
                        finally
                        {
                                if (providerconnection != null)
                                        providerconnection.Dispose();
                        }
                }

                /// <summary>
                /// Stays null until Parameters is first read. HaveParameters tests this field
                /// directly, so checking for parameters never creates a collection.
                /// </summary>
                private MySqlParameterCollection parameters;
                [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
                public MySqlParameterCollection Parameters
                {
                        get
                        {
                                if (parameters == null)
                                {
                                        // The collection is taken from a throwaway MySqlCommand;
                                        // only its Parameters collection is kept.
                                        parameters = new MySqlCommand().Parameters;
                                }
                                return parameters;
                        }
                }

                public bool HaveParameters
                {
                        get
                        {
                                // False both when Parameters was never read and when it is empty.
                                // The command builder in MySqlScopeConnection skips such scopes.
                                return parameters == null ? false : parameters.Count != 0;
                        }
                }

                /// <summary>
                /// Re-types the base provider. The getter's cast throws InvalidCastException if the
                /// base holds a provider of another type; CheckScopeProviderValue rejects such
                /// providers.
                /// </summary>
                private MySqlScopeProvider ScopeProvider
                {
                        get
                        {
                                return (MySqlScopeProvider)base.ScopeProvider;
                        }
                        set
                        {
                                base.ScopeProvider = value;
                        }
                }
                /// <summary>
                /// Base checks run first. After them only MySqlScopeProvider instances pass, and
                /// any other value, null included, ends in ArgumentException.
                /// </summary>
                protected override void CheckScopeProviderValue(IDbScopeProvider provider)
                {
                        base.CheckScopeProviderValue(provider);

                        if (provider is MySqlScopeProvider)
                                return;

                        throw new ArgumentException("not ISqlScopeProvider", "provider");
                }

                public new MySqlScopeConnection ScopeConnection
                {
                        get
                        {
                                return (MySqlScopeConnection)base.ScopeConnection;
                        }
                }

                public new MySqlScope ParentScope
                {
                        get
                        {
                                return (MySqlScope)base.ParentScope;
                        }
                }

                #region 命令操作

                /// <summary>
                /// These wrappers add no logic. The casts hold because MySqlScopeConnection builds
                /// MySqlCommand and MySqlDataAdapter objects.
                /// </summary>
                public new MySqlCommand CreateCommand(string cmdtext, params object[] dbparams)
                {
                        return (MySqlCommand)base.CreateCommand(cmdtext, dbparams);
                }

                public new MySqlDataAdapter CreateAdapter(string cmdtext, params object[] dbparams)
                {
                        return (MySqlDataAdapter)base.CreateAdapter(cmdtext, dbparams);
                }

                public new MySqlDataAdapter CreateAdapter(IDbCommand cmd, params object[] dbparams)
                {
                        return (MySqlDataAdapter)base.CreateAdapter(cmd, dbparams);
                }

                public new MySqlDataReader ExecuteReader(string cmdtext, params object[] dbparams)
                {
                        return (MySqlDataReader)base.ExecuteReader(cmdtext, dbparams);
                }

                #endregion

                #region 数据操作

                /// <summary>
                /// The null check comes before any database work, so no log row is written for a
                /// rejected call. Logging and filling share one query scope, which the using block
                /// leaves even when Fill throws. The passed table itself is returned, filled.
                /// </summary>
                public override DataTable FillDataTable(DataTable table, string cmdtext, params object[] dbparams)
                {
                        if (table == null)
                                throw new ArgumentNullException("table");

                        using (this.EnterQuery())
                        {
                                this.InsertIntoSqlTable(cmdtext, dbparams);

                                this.CreateAdapter(cmdtext, dbparams).Fill(table);
                        }
                        return table;
                }

                public override DataTable FillDataTable(DataTable table, System.Data.IDbCommand cmd, params object[] dbparams)
                {
                        if (table == null)
                                throw new ArgumentNullException("table");

                        using (this.EnterQuery())
                        {
                                // Only the command's text is logged, with dbparams as the values;
                                // parameters already on cmd do not appear in the log row.
                                this.InsertIntoSqlTable(cmd.CommandText, dbparams);
                                this.CreateAdapter(cmd, dbparams).Fill(table);
                        }
                        return table;
                }

                #endregion

                #region 查询作用域

                /// <summary>
                /// SET SESSION changes the isolation level for the rest of the MySQL session, not
                /// just this scope. Later statements on the same connection keep that level after
                /// the scope is left.
                /// </summary>
                public new MySqlScope EnterQuery(EnterQuery_Default def)
                {
                        MySqlScope me = (MySqlScope)base.EnterQuery();
                        // When the SET fails, the scope just entered is disposed, so it does not stay open.
                        try
                        {
                                switch (def)
                                {
                                        case EnterQuery_Default.ReadUncommitted:
                                                me.ExecuteNonQuery("SET SESSION tx_isolation = 'READ-UNCOMMITTED'");
                                                break;
                                        case EnterQuery_Default.ReadCommitted:
                                                me.ExecuteNonQuery("SET SESSION tx_isolation = 'READ-COMMITTED'");
                                                break;
                                        case EnterQuery_Default.RepeatableRead:
                                                me.ExecuteNonQuery("SET SESSION tx_isolation = 'REPEATABLE-READ'");
                                                break;
                                        case EnterQuery_Default.Serializable:
                                                me.ExecuteNonQuery("SET SESSION tx_isolation = 'SERIALIZABLE'");
                                                break;
                                        // Default, and any enum value not listed, runs no
                                        // statement and keeps the session's current level.
                                        case EnterQuery_Default.Default:
                                                break;
                                }
                        }
                        catch
                        {
                                me.Dispose();
                                throw;
                        }


                        return me;
                }

                public new MySqlScope EnterQuery()
                {
                        return (MySqlScope)base.EnterQuery();
                }

                #endregion

                #region 事务作用域

                /// <summary>
                /// Each overload returns the transaction scope from the base class, cast to
                /// MySqlScope.
                /// </summary>
                public new MySqlScope BeginTransaction()
                {
                        return (MySqlScope)base.BeginTransaction();
                }

                public new MySqlScope BeginTransaction(string tranname)
                {
                        return (MySqlScope)base.BeginTransaction(tranname);
                }

                public new MySqlScope BeginTransaction(IsolationLevel level)
                {
                        return (MySqlScope)base.BeginTransaction(level);
                }

                public new MySqlScope BeginTransaction(IsolationLevel isolevel, string tranname)
                {
                        return (MySqlScope)base.BeginTransaction(isolevel, tranname);
                }

                #endregion

                #region 记录操作日志
                /// <summary>
                /// Writes one row to Sql_Table per call, creating the table first when it is
                /// missing, and returns at once when ISLogSqlSource is false. Whether the table
                /// exists is checked again on every call.
                /// </summary>
                protected override void InsertIntoSqlTable(string sqlcmdstr, params object[] sqlparams)
                {
                        if (ISLogSqlSource == false)
                                return;

                        // Becomes true only outside a transaction, and only when the schema lookup
                        // and any CREATE TABLE succeed; in every other case the show tables check
                        // below runs.
                        bool usescope = false;
                        try
                        {
                                if (SafeScopeConnection.GetTransaction() == null)
                                {
                                        // Uses the ADO.NET GetSchema("Tables") collection of the
                                        // scope's connection, filtered to rows whose TABLE_NAME is
                                        // Sql_Table.
                                        if (((System.Data.Common.DbConnection)SafeScopeConnection.GetConnection()).GetSchema("Tables").Select("TABLE_NAME='Sql_Table'").Length == 0)
                                        {
                                                using (IDbCommand cmd = this.CreateCommand(
                                                    " CREATE TABLE `Sql_Table` ("
                                                    + "   `SQLID` bigint AUTO_INCREMENT PRIMARY KEY,"
                                                    + "   `OpUserID` int NULL DEFAULT(0),"
                                                    + "   `SQLDate` datetime NULL  DEFAULT (now()),"
                                                    + "   `SqlSoure` text  NULL   "
                                                    + "   )   "
                                                    ))
                                                {
                                                        cmd.ExecuteNonQuery();
                                                }
                                        }
                                        usescope = true;
                                }
                        }
                        catch
                        {
                                // Any failure above, including a failed CREATE TABLE, is swallowed
                                // and sends control to the fallback check.
                                usescope = false;
                        }

                        // Fallback path, also taken inside a transaction. The "show tables" fill
                        // uses the adapter directly, so it is not logged through this method again.
                        if (!usescope)
                        {
                                DataSet ds = new DataSet();
                                ds.Tables.Add();
                                this.CreateAdapter("show tables").Fill(ds.Tables[0]);
                                bool HaveTable = false;
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                        // The first column of each show tables row is the table
                                        // name. Comparing in lower case also finds the table when
                                        // the server reports it in another case.
                                        if (dr[0].ToString().ToLower() == "sql_table")
                                        {
                                                HaveTable = true;
                                                break;
                                        }
                                }
                                if(!HaveTable)
                                {
                                                using (IDbCommand cmd = this.CreateCommand(
                                                    " CREATE TABLE `Sql_Table` ("
                                                    + "   `SQLID` bigint AUTO_INCREMENT PRIMARY KEY,"
                                                    + "   `OpUserID` int NULL DEFAULT(0),"
                                                    + "   `SQLDate` datetime NULL  DEFAULT (now()),"
                                                    + "   `SqlSoure` text  NULL   "
                                                    + "   )   "
                                                    ))
                                                {
                                                        cmd.ExecuteNonQuery();
                                                }
                                }
                        }
                        // Arguments are appended inside braces, each after a comma, with null and
                        // DBNull written as empty text. Command text q with arguments 5 and null
                        // gives q{,5,}, and with no arguments gives q{}.
                        sqlcmdstr += "{";
                        if (sqlparams != null)
                        {
                                for (int i = 0; i < sqlparams.Length; i++)
                                {
                                        sqlcmdstr += "," + (sqlparams[i] == null || Convert.IsDBNull(sqlparams[i]) ? "" : sqlparams[i].ToString());
                                }
                        }
                        sqlcmdstr += "}";

                        // OpUserID and the built text go in as positional values, so the insert
                        // relies on CreateCommand naming them to match @p0 and @p1.
                        using (IDbCommand cmd = this.CreateCommand("Insert Into Sql_Table(OpUserID,SqlSoure)Values(@p0,@p1)", base.OpUserID, sqlcmdstr))
                        {
                                cmd.ExecuteNonQuery();
                        }

                }
                #endregion

        }
}
