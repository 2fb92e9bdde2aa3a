/*
 * Serves the ScopeClass data operations against MySQL by forwarding each one to a single
 * MySqlScope built on first use. Before building it, the stored connection string is decrypted
 * twice and its @SERVER_IP@ marker is replaced with UserHostIP. Every later read of SqlScope
 * copies ISLogSqlSource and DefaultCommandTimeout onto the scope. Identifiers are quoted with
 * backticks, GetSchemaTable reads a table's columns with describe, and both Dispose and the
 * finalizer release the cached scope.
 */
using System;
using System.Data;
using DataClass;
using MySql.Data.MySqlClient;
using Lostinet.Data;
using Lostinet;

namespace Front.mysql
{
        public class MySqlScopeClass :ScopeClass
        {
                /// <summary>
                /// Cached scope. Once built it is reused, so a ConnectionString set afterwards has
                /// no effect until Dispose clears this field.
                /// </summary>
                private MySqlScope _ss;



                public override string LogKey
                {
                    get
                    {
                        return "MYSQLCOPE";
                    }
                }

                public MySqlScopeClass()
                { }
                public MySqlScopeClass(string connection)
                {
                    this.ConnectionString = connection;
                }
                protected override Lostinet.Data.DbScope SqlScope
                {
                        get
                        {
                                if (_ss == null)
                                {
                                        // The outer Decrypt undoes the inner layer. The marker is
                                        // replaced only after both, so it must appear in the
                                        // decrypted connection string.
                                        _ss = new MySqlScope(DES.Decrypt( DES.Decrypt(this.ConnectionString,"DES_KEY_PLACEHOLDER_1",new byte[]{0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00})  , "DES_KEY_PLACEHOLDER_2", new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 } ).Replace("@SERVER_IP@" ,this.UserHostIP));
                                }

                                // Copied on every access rather than once, so changes to these
                                // settings after the scope exists still reach it.
                                this._ss.ISLogSqlSource = this.ISLogSqlSource;
                                _ss.ScopeConnection.DefaultCommandTimeout=this.DefaultCommandTimeout;
                                return _ss;
                        }
                }

                /// <summary>
                /// Exceptions are swallowed because one escaping a finalizer terminates the
                /// process.
                /// </summary>
                ~MySqlScopeClass()
                {
                        try
                        {
                                if (_ss != null)
                                        _ss.Dispose();
                        }
                        catch { }
                        _ss = null;
                }


                /// <summary>
                /// The scope is released only on explicit disposal; base.Dispose runs in both
                /// cases.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        if (disposing)
                        {
                                try
                                {
                                        if (_ss != null)
                                                _ss.Dispose();
                                }
                                catch { }
                                _ss = null;
                        }
                        base.Dispose(disposing);
                }


                #region ========下面语句时专门对应MySql数据库的=========

                /// <summary>
                /// Backticks quote MySQL identifiers, and GetSchemaTable uses this pair to build
                /// its describe statement.
                /// </summary>
                public override string KeyPrefix
                {
                        get
                        {
                                return "`";
                        }
                }

                public override string KeySuffix
                {
                        get
                        {
                                return "`";
                        }
                }

                /// <summary>
                /// Each forwarder reads SqlScope anew, so the settings its getter copies apply to
                /// every call.
                /// </summary>
                public override int ExecuteNonQuery(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteNonQuery(SqlStr, param);
                }

                public override DataSet ExecuteDataSet(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteDataSet(SqlStr, param);
                }

                public override DataTable ExecuteDataTable(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteDataTable(SqlStr, param);
                }

                public override DateTime ExecuteDateTime(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteDateTime(SqlStr, param);
                }

                public override decimal ExecuteDecimal(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteDecimal(SqlStr, param);
                }

                public override int ExecuteInt32(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteInt32(SqlStr, param);
                }

                public override string ExecuteString(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteString(SqlStr, param);
                }

                public override string[] ExecuteStringArray(string SqlStr, params object[] param)
                {
                        return SqlScope.ExecuteStringArray(SqlStr, param);
                }

                /// <summary>
                /// This overload fills the given table through FillDataTable, which also writes a
                /// Sql_Table log row when logging is on.
                /// </summary>
                public override DataTable ExecuteString(DataTable table, string SqlStr, params object[] param)
                {
                        return SqlScope.FillDataTable(table, SqlStr, param);
                }

                public override DbScope BeginTransaction()
                {
                        return SqlScope.BeginTransaction();
                }

                public override DbScope BeginTransaction(System.Data.IsolationLevel level)
                {
                        return SqlScope.BeginTransaction(level);
                }

                public override void Commit()
                {
                        SqlScope.Commit();
                }

                public override void Rollback()
                {
                        SqlScope.Rollback();
                }

                public override DbScope EnterQuery()
                {
                        return SqlScope.EnterQuery();
                }

                /// <summary>
                /// The cast is needed because SqlScope is typed as DbScope, and only MySqlScope
                /// offers the isolation-level overload.
                /// </summary>
                public override DbScope EnterQuery(Lostinet.EnterQuery_Default def)
                {
                        return ((MySqlScope)this.SqlScope).EnterQuery(def);
                }

                public override void LeaveQuery()
                {
                        SqlScope.LeaveQuery();
                }

                public override IDbCommand CreateCommand(string cmdtext, params object[] dbparams)
                {
                        return SqlScope.CreateCommand(cmdtext, dbparams);
                }

                public override System.Data.Common.DbDataAdapter CreateAdapter(IDbCommand cmd, params object[] dbparams)
                {
                        return (System.Data.Common.DbDataAdapter)SqlScope.CreateAdapter(cmd, dbparams);
                }

                public override System.Data.DataTable GetSchema(string filter)
                {
                        // A null or empty filter returns the connection's list of schema
                        // collections; any other value names one collection.
                        if (filter == null || filter == "")
                                return ((System.Data.Common.DbConnection)SqlScope.ScopeConnection.GetConnection()).GetSchema();
                        return ((System.Data.Common.DbConnection)SqlScope.ScopeConnection.GetConnection()).GetSchema(filter);
                }




                #endregion

                public override DataTable GetSchemaTable(string tablename, ref string keyname)
                {
                        // The name is wrapped in backticks with inner backticks doubled, so a`b
                        // becomes `a``b`. A null name becomes an empty identifier.
                        DataTable table = SqlScope.ExecuteDataTable("describe " + this.KeyPrefix + (tablename ?? "").Replace("`", "``") + this.KeySuffix);
                        if (table.Rows.Count <= 0)
                                throw new Exception("没有找到表或视图:" + tablename);
                        // The first PRI row gives the key, so for a composite key only its first
                        // listed column is returned. A table without a primary key reports its
                        // first column instead.
                        DataRow[] rows = table.Select("Key='PRI'");
                        if (rows.Length != 0)
                        {
                                keyname = rows[0]["Field"].ToString();
                        }
                        else
                        {
                                keyname = table.Rows[0]["Field"].ToString();
                        }
                        return table;
                }

        }
}
