/*
 * Connects the scope machinery to MySQL. It creates MySqlConnection, MySqlScope and MySqlCommand
 * objects for DbScopeConnection, narrows the base results to those types, and acts as its own
 * MySqlScopeProvider. CreateCommandInternal builds each command in one of two ways: a stored
 * procedure call, whose parameter list is derived from the server once per name and then cloned,
 * or a text command whose values are named by position. Both paths then merge parameters held by
 * the current scope and its parents, inner scopes first. SetParameter picks a MySqlDbType from
 * each value's kind and size.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using MySql.Data;
using MySql.Data.MySqlClient;
using Lostinet;
using Lostinet.Data;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Front.mysql
{
        public class MySqlScopeConnection : DbScopeConnection,MySqlScopeProvider
        {
                /// <summary>
                /// Maps a lowercased procedure name to a template command holding derived
                /// parameters and no connection. Created on the first procedure call; templates are
                /// only ever handed out as clones.
                /// </summary>
                private Hashtable cachedcmds;

                public MySqlScopeConnection()
                {
                }
                public MySqlScopeConnection(string connstr)
                        : base(connstr)
                {
                }

                /// <summary>
                /// The connection is its own scope provider, so a MySqlScope built from a
                /// connection string gets this object back.
                /// </summary>
                MySqlScopeConnection MySqlScopeProvider.GetScopeConnection()
                {
                        return this;
                }

                #region 属性

                /// <summary>
                /// Shows the nested ConnectionStringEditor in the property grid; the value itself
                /// is stored by the base class.
                /// </summary>
                [Editor(typeof(ConnectionStringEditor), typeof(UITypeEditor))]
                public new string ConnectionString
                {
                        get
                        {
                                return base.ConnectionString;
                        }
                        set
                        {
                                base.ConnectionString = value;
                        }
                }

                /// <summary>
                /// Hidden from the designer and from serialization. The cast matches CreateScope
                /// and CheckScopeValue, which deal only in MySqlScope.
                /// </summary>
                [Browsable(false)]
                [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
                public new MySqlScope CurrentScope
                {
                        get
                        {
                                return (MySqlScope)base.CurrentScope;
                        }
                }

                #endregion


                #region 方法

                public new MySqlConnection GetConnection()
                {
                        return (MySqlConnection)base.GetConnection();
                }

                public new MySqlTransaction GetTransaction()
                {
                        return (MySqlTransaction)base.GetTransaction();
                }

                /// <summary>
                /// Same steps as MySqlScope.EnterQuery(def): enter a query scope, then set the
                /// session isolation level on it. Default sets nothing.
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

                public new MySqlScope BeginTransaction()
                {
                        return (MySqlScope)base.BeginTransaction();
                }

                public new MySqlScope BeginTransaction(System.Data.IsolationLevel isolevel)
                {
                        return (MySqlScope)base.BeginTransaction(isolevel);
                }

                /// <summary>
                /// Marked obsolete with the error flag, so any call that binds to a DbScope
                /// overload fails to compile. A MySqlScope argument binds to the more specific
                /// overloads below instead.
                /// </summary>
                [Obsolete("you should pass MySqlScope", true)]
                public new MySqlScope BeginTransaction(DbScope scope)
                {
                        return (MySqlScope)base.BeginTransaction(scope);
                }

                [Obsolete("you should pass MySqlScope", true)]
                public new MySqlScope BeginTransaction(DbScope scope, System.Data.IsolationLevel isolevel)
                {
                        return (MySqlScope)base.BeginTransaction(scope, isolevel);
                }

                /// <summary>
                /// Casting to DbScope makes the call bind to the base method rather than back to
                /// this overload.
                /// </summary>
                public MySqlScope BeginTransaction(MySqlScope scope)
                {
                        return (MySqlScope)base.BeginTransaction((DbScope)scope);
                }

                public MySqlScope BeginTransaction(MySqlScope scope, System.Data.IsolationLevel isolevel)
                {
                        return (MySqlScope)base.BeginTransaction((DbScope)scope, isolevel);
                }

                #endregion

                /// <summary>
                /// After the base checks, only MySqlScope passes; anything else, null included,
                /// gets ArgumentException.
                /// </summary>
                protected override void CheckScopeValue(DbScope scope)
                {
                        base.CheckScopeValue(scope);

                        if (scope is MySqlScope)
                                return;

                        throw new ArgumentException("not MySqlScope", "scope");
                }

                protected override IDbConnection CreateConnection()
                {
                        // Each call returns a new, unopened MySqlConnection built from the current
                        // connection string.
                        return new MySqlConnection(base.ConnectionString);
                }

                protected override DbScope CreateScope()
                {
                        // Scopes made here use the parameterless constructor, so they own no
                        // connection of their own.
                        return new MySqlScope();
                }

                /// <summary>
                /// cmd must be a MySqlCommand; any other command type fails the cast with
                /// InvalidCastException.
                /// </summary>
                protected override void AddDisposedEventHandler(IDbCommand cmd, EventHandler handler)
                {
                        ((MySqlCommand)cmd).Disposed += handler;
                }

                public new MySqlCommand CreateCommand(string cmdtext, params object[] dbparams)
                {
                        return (MySqlCommand)base.CreateCommand(cmdtext, dbparams);
                }

                protected override IDbDataAdapter CreateAdapterInternal(string cmdtext, params object[] dbparams)
                {
                        // Goes through CreateCommand, so adapter commands get the same text
                        // processing, positional names and scope parameter merge as plain
                        // commands.
                        return new MySqlDataAdapter(this.CreateCommand(cmdtext, dbparams));
                }

                protected override IDbDataAdapter CreateAdapterInternal(IDbCommand cmd, params object[] dbparams)
                {
                        // The values are passed with the caller's own command to SetParameters
                        // before the adapter wraps it, so cmd must be a MySqlCommand.
                        this.SetParameters(cmd, dbparams);
                        return new MySqlDataAdapter((MySqlCommand)cmd);
                }

                /// <summary>
                /// Returns a fresh copy of a procedure command whose parameter list was derived
                /// from the server. The lookup lowercases the name, so calls that differ only in
                /// case share one cache entry.
                /// </summary>
                protected virtual MySqlCommand GetStoredProcedureCommand(string spname)
                {
                        MySqlCommand cmd = null;
                        if (this.cachedcmds != null)
                                cmd = (MySqlCommand)this.cachedcmds[spname.ToLower()];
                        if (cmd == null)
                        {
                                cmd = new MySqlCommand(spname);
                                cmd.CommandType = CommandType.StoredProcedure;

                                // Inside a transaction, derivation uses a separate connection
                                // opened from ConnectionString and closed by the using block,
                                // leaving the transaction's connection untouched. Otherwise the
                                // scope's own connection is opened if needed and used.
                                if (this.InTransaction)
                                {
                                        using (MySqlConnection connection = new MySqlConnection(this.ConnectionString))
                                        {
                                                connection.Open();
                                                cmd.Connection = connection;
                                                MySqlCommandBuilder.DeriveParameters(cmd);
                                        }
                                }
                                else
                                {
                                        this.EnsureOpened();
                                        cmd.Connection = this.GetConnection();
                                        MySqlCommandBuilder.DeriveParameters(cmd);
                                }

                                // Cleared before caching, so the template never holds a
                                // connection, including the one just disposed.
                                cmd.Connection = null;

                                if (this.cachedcmds == null)
                                        this.cachedcmds = new Hashtable();

                                this.cachedcmds[spname.ToLower()] = cmd;
                        }

                        // Callers get a clone, so setting values on it never changes the cached
                        // template.
                        return CloneCommand(cmd);
                }

                /// <summary>
                /// Copies the text, timeout, type, UpdatedRowSource and every parameter, including
                /// its current Value. Connection and Transaction are not copied and stay unset on
                /// the copy. The true argument marks each copied parameter as nullable.
                /// </summary>
                public static MySqlCommand CloneCommand(MySqlCommand cmd)
                {
                        if (cmd == null)
                                throw new ArgumentNullException("cmd");

                        MySqlCommand newCmd = new MySqlCommand(cmd.CommandText);
                        newCmd.CommandTimeout = cmd.CommandTimeout;
                        newCmd.CommandType = cmd.CommandType;
                        newCmd.UpdatedRowSource = cmd.UpdatedRowSource;

                        MySqlParameterCollection newpcoll = newCmd.Parameters;
                        foreach (MySqlParameter p in cmd.Parameters)
                        {
                                newpcoll.Add(new MySqlParameter(p.ParameterName, p.MySqlDbType, p.Size, p.Direction
                                        , true, p.Precision, p.Scale, p.SourceColumn, p.SourceVersion, p.Value));
                        }

                        return newCmd;
                }

                /// <summary>
                /// Adds one parameter named pname, with a type chosen from the value. Null or
                /// DBNull becomes a VarChar(50) holding DBNull. A string longer than 4000
                /// characters becomes Text, and a byte array longer than 8000 bytes becomes Binary.
                /// A MySqlParameter is copied under the new name. Everything else, shorter strings
                /// and arrays included, goes through AddWithValue, which infers the type. So a
                /// 5000-character string is Text, but a 100-character one is inferred.
                /// </summary>
                public override void SetParameter(System.Data.Common.DbParameterCollection pcoll_base, string pname, object obj)
                {
                        if (pcoll_base == null)
                                throw new ArgumentNullException("pcoll");

                        MySqlParameterCollection pcoll = (MySqlParameterCollection)pcoll_base;

                        if (obj == null || Convert.IsDBNull(obj))
                        {
                                MySqlParameter p = pcoll.Add(pname, MySqlDbType.VarChar, 50);
                                p.Value = DBNull.Value;
                        }
                        else
                        {
                                if (obj is string)
                                {
                                        if (obj.ToString().Length > 4000)
                                        {
                                                pcoll.Add(pname, MySqlDbType.Text).Value = obj;
                                                return;
                                        }
                                }
                                else if (obj is byte[])
                                {
                                        byte[] buf = (byte[])obj;
                                        if (buf.Length > 8000)
                                        {
                                                pcoll.Add(pname, MySqlDbType.Binary).Value = buf;
                                                return;
                                        }
                                }
                                else if (obj is MySqlParameter)
                                {
                                        MySqlParameter mysqlparam = (MySqlParameter)obj;
                                        pcoll.Add(new MySqlParameter(pname, mysqlparam.MySqlDbType, mysqlparam.Size, mysqlparam.Direction, true
                                                , mysqlparam.Precision, mysqlparam.Scale, mysqlparam.SourceColumn, mysqlparam.SourceVersion, mysqlparam.Value));
                                        return;
                                }

                                pcoll.AddWithValue(pname, obj);
                        }
                }

                /// <summary>
                /// Borrows the designer editor registered on MySqlConnection.ConnectionString and
                /// forwards every call to it. When none is found, each method falls back to the
                /// UITypeEditor defaults.
                /// </summary>
                public class ConnectionStringEditor : UITypeEditor
                {
                        private bool queryed = false;
                        private UITypeEditor _sqleditor;

                        protected virtual PropertyDescriptor Property
                        {
                                get
                                {
                                        // Virtual, so a subclass can return another property's
                                        // descriptor and borrow that property's editor.
                                        return TypeDescriptor.GetProperties(typeof(MySqlConnection))["ConnectionString"];
                                }
                        }

                        private UITypeEditor InnerEditor
                        {
                                get
                                {
                                        // queryed is set even when the lookup throws. A failed
                                        // lookup is therefore not retried, and the editor stays
                                        // null for this instance.
                                        if (queryed == false)
                                        {
                                                try
                                                {
                                                        _sqleditor = Property.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
                                                }
                                                catch { }
                                                queryed = true;
                                        }
                                        return _sqleditor;
                                }
                        }

                        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
                        {
                                if (InnerEditor != null)
                                        return InnerEditor.EditValue(context, provider, value);

                                return base.EditValue(context, provider, value);
                        }

                        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
                        {
                                if (InnerEditor != null)
                                        return InnerEditor.GetEditStyle(context);

                                return base.GetEditStyle(context);
                        }

                        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
                        {
                                if (InnerEditor != null)
                                        return InnerEditor.GetPaintValueSupported(context);

                                return base.GetPaintValueSupported(context);
                        }

                        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
                        {
                                if (InnerEditor != null)
                                        InnerEditor.PaintValue(e);
                                else
                                        base.PaintValue(e);
                        }

                }

                /// <summary>
                /// Builds the command for CreateCommand under a lock on this connection. A null
                /// cmdtext throws, and a null dbparams counts as no values.
                /// </summary>
                protected override IDbCommand CreateCommandInternal(string cmdtext, params object[] dbparams)
                {
                        if (cmdtext == null)
                                throw new ArgumentNullException("cmdtext");
                        if (dbparams == null)
                                dbparams = new object[0];

                        lock (this)
                        {
                                this.CheckInQuery();

                                MySqlCommand cmd;
                                // The flag covers one command only. It is cleared before
                                // derivation, so even a failed procedure lookup turns it off and
                                // the next command is built as text.
                                if (this.NextIsStoredProcedure)
                                {
                                        this.NextIsStoredProcedure = false;

                                        cmd = this.GetStoredProcedureCommand(cmdtext);
                                        // The clone from the cache has no connection, so the
                                        // current connection and transaction are attached here.
                                        cmd.Connection = this.GetConnection();
                                        cmd.Transaction = this.GetTransaction();

                                        MySqlParameterCollection pcoll = cmd.Parameters;

                                        // Scope parameters fill only names the procedure declares,
                                        // walking from the innermost scope outwards; as for plain
                                        // commands, the inner scope wins for each name.
                                        Hashtable filled = new Hashtable();
                                        for (MySqlScope s = this.CurrentScope; s != null; s = s.ParentScope)
                                        {
                                                if (s.HaveParameters)
                                                {
                                                        foreach (MySqlParameter param in s.Parameters)
                                                                if (pcoll.Contains(param.ParameterName) && !filled.ContainsKey(param.ParameterName))
                                                                {
                                                                        pcoll[param.ParameterName].Value = param.Value;
                                                                        filled[param.ParameterName] = true;
                                                                }
                                                }
                                        }


                                        // A MySqlParameter replaces the derived parameter of the
                                        // same name at the same index, keeping the order the
                                        // procedure expects. The passed object itself is inserted,
                                        // not a copy, and a name the procedure does not declare
                                        // throws ArgumentOutOfRangeException. Because the scope
                                        // loop ran first, explicit arguments overwrite scope
                                        // values for the same parameter.
                                        for (int i = 0; i < dbparams.Length; i++)
                                        {
                                                object obj = dbparams[i];

                                                if (obj is MySqlParameter)
                                                {
                                                        MySqlParameter p = (MySqlParameter)obj;

                                                        int idx = pcoll.IndexOf(p.ParameterName);
                                                        if (idx == -1)
                                                                throw new ArgumentOutOfRangeException("SqlParameter", p.ParameterName, "SqlParameter not found in StoredProcedure");

                                                        pcoll.RemoveAt(idx);
                                                        pcoll.Insert(idx, p);
                                                }
                                                else
                                                {
                                                        // Plain values map by position, after the return
                                                        // value that a function's derived list starts with:
                                                        // dbparams[0] goes to pcoll[1] for a function and to
                                                        // pcoll[0] for a procedure.
                                                        MySqlParameter p = pcoll[i + (pcoll.Count > 0 && pcoll[0].Direction == ParameterDirection.ReturnValue ? 1 : 0)];
                                                        // Null and DBNull set DBNull, and the write is
                                                        // skipped when the value already is DBNull. A plain
                                                        // value at index i still uses i even when earlier
                                                        // entries were MySqlParameter objects, so mixed
                                                        // lists count positions over the whole array.
                                                        if (obj == null || Convert.IsDBNull(obj))
                                                        {
                                                                if (p.Value != DBNull.Value)
                                                                        p.Value = DBNull.Value;
                                                        }
                                                        else
                                                                p.Value = obj;
                                                }


                                        }
                                }
                                else
                                {
                                        // Text commands pass through ReplaceStatements and get the
                                        // current connection and transaction. The value at index i
                                        // is named ParameterName followed by i, so the third
                                        // value's name ends in 2.
                                        cmd = new MySqlCommand((ReplaceStatements(cmdtext)), GetConnection(), GetTransaction());

                                        MySqlParameterCollection pcoll = cmd.Parameters;
                                        for (int i = 0; i < dbparams.Length; i++)
                                                this.SetParameter(pcoll, this.ParameterName + i.ToString(), dbparams[i]);

                                        // Scope parameters are added only for names not already
                                        // present. Positional values therefore win over scope
                                        // values, and an inner scope wins over its parents. Copies
                                        // are added, so the scopes' own parameter objects never
                                        // join the command's collection.
                                        for (MySqlScope s = this.CurrentScope; s != null; s = s.ParentScope)
                                        {
                                                if (s.HaveParameters)
                                                {
                                                        foreach (MySqlParameter param in s.Parameters)
                                                                if (!pcoll.Contains(param.ParameterName))
                                                                {
                                                                        MySqlParameter newp = new MySqlParameter(param.ParameterName, param.MySqlDbType, param.Size, param.Direction
                                                                                , true, param.Precision, param.Scale, param.SourceColumn, param.SourceVersion, param.Value);
                                                                        pcoll.Add(newp);
                                                                }
                                                }
                                        }
                                }

                                return cmd;
                        }
                }
        }
}
