/*
 * Keeps the program's local state in one SQLite file and gives the rest of the program one small
 * method per table operation. Every public method goes through Query, execute or scalar. Each of
 * these takes the instance lock, opens a fresh connection, binds values by position as @p0, @p1
 * and so on through command, and closes the connection before returning. Rows come back as
 * DataTables typed by columnType, wrapped by toDataSet for callers that expect a DataSet.
 * InitSqlite must run before the first table operation, and open initialises the native SQLite
 * provider once per process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Lostinet.JSON.Serialization;
using Microsoft.Data.Sqlite;
using Front.utils;
using Front.utils.entity;

namespace Front.db
{
    /// <summary>
    /// The program's local SQLite store (front.db beside Front.exe): config values, the log queue,
    /// synced online orders, the need-pay list and the print queue. It is used from the UI, print,
    /// pay-check and log threads, so every call opens its own connection under one lock.
    /// </summary>
    public class GlobalSqlite : IQueryHandler
    {
        // Print task status: waiting in the queue, or printed.
        private const int PRINT_WAIT = 0;
        private const int PRINT_DONE = 1;

        // Finished print tasks older than this are removed by delOldPrintTask.
        private const int PRINT_KEEP_DAYS = 7;

        /// <summary>
        /// Static, so the native provider set-up in open runs once per process however many
        /// instances exist.
        /// </summary>
        private static readonly object initLock = new object();
        /// <summary>
        /// Set only under initLock, after Batteries_V2.Init has returned.
        /// </summary>
        private static bool sqliteReady;

        /// <summary>
        /// Serialises every statement made through this instance. Monitor locks are re-entrant, so
        /// syncOrder can hold it around its own scalar and execute calls, which take it again on
        /// the same thread.
        /// </summary>
        private readonly object dbLock = new object();
        private readonly string connectionString;
        /// <summary>
        /// Turns LogMsg values and order dictionaries into the JSON text stored in content and
        /// order_info_json.
        /// </summary>
        private readonly JavaScriptSerializer jsonSerial = new JavaScriptSerializer();

        /// <summary>
        /// Uses front.db in the program's start-up folder.
        /// </summary>
        public GlobalSqlite() : this(Application.StartupPath + "/front.db")
        {
        }

        public GlobalSqlite(string path)
        {
            // Only the data source is set, so the provider's defaults apply to every other
            // connection option.
            SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder();
            sb.DataSource = path;
            connectionString = sb.ToString();
        }

        /// <summary>
        /// Creates the file and the tables that are missing.
        /// </summary>
        public void InitSqlite()
        {
            // Every statement uses IF NOT EXISTS, so running this on each start leaves existing
            // tables, their columns and their rows as they are.
            execute("CREATE TABLE IF NOT EXISTS zbs_config (config_key TEXT PRIMARY KEY, config_value TEXT)");
            execute("CREATE TABLE IF NOT EXISTS zbs_log (id INTEGER PRIMARY KEY AUTOINCREMENT, module TEXT, code INTEGER, content TEXT, create_time TEXT)");
            // order_id is UNIQUE, so there is one row per server order; syncOrder updates that row
            // rather than inserting a second one.
            execute("CREATE TABLE IF NOT EXISTS zbs_online_order (id INTEGER PRIMARY KEY AUTOINCREMENT, order_id INTEGER UNIQUE, order_sn TEXT, gdc_sn INTEGER, mobile TEXT, meal_name TEXT, ticket_num TEXT, create_time INTEGER, total_amount REAL, merchant_id INTEGER, order_info_json TEXT)");
            // order_id is the key, so an order is listed at most once and addNeedPay replaces its
            // gdc_sn.
            execute("CREATE TABLE IF NOT EXISTS zbs_need_pay (order_id INTEGER PRIMARY KEY, gdc_sn INTEGER)");
            // status holds PRINT_WAIT or PRINT_DONE; create_time and update_time use the text
            // format of now().
            execute("CREATE TABLE IF NOT EXISTS zbs_print_task (id INTEGER PRIMARY KEY AUTOINCREMENT, order_id INTEGER, order_sn TEXT, printer_ip TEXT, name TEXT, score INTEGER, scheme_id INTEGER, merchant_id INTEGER, print_task_json TEXT, status INTEGER, printer_last_error TEXT, create_time TEXT, update_time TEXT)");
        }

        public string getConfig(string key)
        {
            // ExecuteScalar gives null when the key has no row and DBNull when the stored value is
            // NULL; both become an empty string.
            object v = scalar("SELECT config_value FROM zbs_config WHERE config_key = @p0", key);
            return v == null || v is DBNull ? "" : v.ToString();
        }

        public void setConfig(string key, string value)
        {
            // config_key is the primary key, so setting the same key twice leaves one row holding
            // the last value.
            execute("INSERT OR REPLACE INTO zbs_config (config_key, config_value) VALUES (@p0, @p1)", key, value);
        }

        /// <summary>
        /// Queues a log entry for upload; msg is kept as JSON text.
        /// </summary>
        public void addLog(string module, int code, LogMsg msg)
        {
            // Values bind in order as @p0 to @p3; create_time is the local time from now().
            execute("INSERT INTO zbs_log (module, code, content, create_time) VALUES (@p0, @p1, @p2, @p3)",
                module, code, jsonSerial.Serialize(msg), now());
        }

        /// <summary>
        /// At most count queued log entries, oldest first.
        /// </summary>
        public List<LogEntity> getLogList(int count)
        {
            // id is AUTOINCREMENT, so ordering by it is insertion order. A count of 0 returns an
            // empty list; in SQLite a negative LIMIT puts no upper bound on the rows.
            DataTable table = Query("SELECT id, module, code, content, create_time FROM zbs_log ORDER BY id LIMIT @p0", count);
            List<LogEntity> list = new List<LogEntity>();
            foreach (DataRow dr in table.Rows)
            {
                LogEntity le = new LogEntity();
                // The typed columns come back as long and string; code is narrowed to int.
                le.id = Convert.ToInt64(dr["id"]);
                le.module = Convert.ToString(dr["module"]);
                le.code = Convert.ToInt32(dr["code"]);
                le.content = Convert.ToString(dr["content"]);
                le.createTime = Convert.ToString(dr["create_time"]);
                list.Add(le);
            }
            return list;
        }

        public void removeLogIdList(List<string> ids)
        {
            // Null or empty input does nothing, so an empty IN () statement is never built.
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            // Builds one placeholder per id. For ids "5" and "9" the text ends IN (@p0, @p1), with
            // values 5 and 9. An id that is not a whole number makes Convert.ToInt64 throw before
            // any row is deleted.
            StringBuilder sql = new StringBuilder("DELETE FROM zbs_log WHERE id IN (");
            object[] values = new object[ids.Count];
            for (int i = 0; i < ids.Count; i++)
            {
                sql.Append(i == 0 ? "@p" : ", @p").Append(i);
                values[i] = Convert.ToInt64(ids[i]);
            }
            sql.Append(")");
            execute(sql.ToString(), values);
        }

        /// <summary>
        /// Stores an order pulled from the server: a new row, or the row with the same orderId
        /// updated (its gdc_sn kept); totalAmount (in cents) as total_amount in the invoice's unit.
        /// Returns the orderId, or 0 when the data has none.
        /// </summary>
        public long syncOrder(Dictionary<string, object> orderInfo)
        {
            object idValue = get(orderInfo, "orderId");
            if (idValue == null)
            {
                return 0;
            }
            // Convert throws when orderId is present but not numeric; a zero or negative id is
            // treated like a missing one.
            long orderId = Convert.ToInt64(idValue, CultureInfo.InvariantCulture);
            if (orderId <= 0)
            {
                return 0;
            }
            // A missing createTime or totalAmount is stored as NULL. A missing merchantId falls
            // back to the selected store's id, which is 0 when none is selected.
            object merchantId = get(orderInfo, "merchantId");
            object createTime = get(orderInfo, "createTime");
            // Divided by 100 below: 1250 is stored as 12.5.
            object totalAmount = get(orderInfo, "totalAmount");
            // Each value's position is its placeholder number, and the INSERT and UPDATE below
            // share this array. Both statements must therefore list the same columns in this
            // order, from @p0 order_id up to @p8 order_info_json.
            object[] values = new object[]
            {
                orderId,
                text(get(orderInfo, "orderSn")),
                text(get(orderInfo, "mobile")),
                mealNames(get(orderInfo, "orderMealInfoVOList") as object[]),
                text(get(orderInfo, "ticketNum")),
                createTime == null ? (object)DBNull.Value : Convert.ToInt64(createTime, CultureInfo.InvariantCulture),
                totalAmount == null ? (object)DBNull.Value : Convert.ToDouble(totalAmount, CultureInfo.InvariantCulture) / 100,
                merchantId != null ? Convert.ToInt64(merchantId, CultureInfo.InvariantCulture) : selectedMerchantId(),
                jsonSerial.Serialize(orderInfo)
            };
            // Holding the lock across the lookup and the write keeps another thread of this
            // instance from inserting the same order in between, which would hit the UNIQUE
            // constraint.
            lock (dbLock)
            {
                if (scalar("SELECT id FROM zbs_online_order WHERE order_id = @p0", orderId) == null)
                {
                    // gdc_sn is not in the column list, so a new row has it NULL until setGdcSn
                    // runs.
                    execute("INSERT INTO zbs_online_order (order_id, order_sn, mobile, meal_name, ticket_num, create_time, total_amount, merchant_id, order_info_json) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", values);
                }
                else
                {
                    // gdc_sn is left out of the SET list, so the value written by setGdcSn
                    // survives a re-sync.
                    execute("UPDATE zbs_online_order SET order_sn = @p1, mobile = @p2, meal_name = @p3, ticket_num = @p4, create_time = @p5, total_amount = @p6, merchant_id = @p7, order_info_json = @p8 WHERE order_id = @p0", values);
                }
            }
            return orderId;
        }

        /// <summary>
        /// The local id of the order's row, 0 when it is not stored.
        /// </summary>
        public decimal getLocalId(long orderId)
        {
            // id is never NULL, so only the no-row null needs handling.
            object v = scalar("SELECT id FROM zbs_online_order WHERE order_id = @p0", orderId);
            return v == null ? 0 : Convert.ToDecimal(v);
        }

        public DataSet getOrderById(long orderId)
        {
            // SELECT * returns every column, with gdc_sn NULL until setGdcSn has run.
            return toDataSet(Query("SELECT * FROM zbs_online_order WHERE order_id = @p0", orderId));
        }

        public DataSet getOrderByLocalId(long localId)
        {
            return toDataSet(Query("SELECT * FROM zbs_online_order WHERE id = @p0", localId));
        }

        public void setGdcSn(long localId, long gdcSn)
        {
            // Keyed by the local id from getLocalId, not by the server order id.
            execute("UPDATE zbs_online_order SET gdc_sn = @p0 WHERE id = @p1", gdcSn, localId);
        }

        /// <summary>
        /// Adds an order to the need-pay list; a later GDC invoice for it replaces the earlier one.
        /// </summary>
        public void addNeedPay(long orderId, long gdcSn)
        {
            execute("INSERT OR REPLACE INTO zbs_need_pay (order_id, gdc_sn) VALUES (@p0, @p1)", orderId, gdcSn);
        }

        public DataSet getNeedPayList()
        {
            // One row per order, in order_id order.
            return toDataSet(Query("SELECT order_id, gdc_sn FROM zbs_need_pay ORDER BY order_id"));
        }

        public void removeNeedPay(long orderId, long invno)
        {
            // Both values must match. If addNeedPay has since replaced the gdc_sn, removing with
            // the older invno leaves the row in place.
            execute("DELETE FROM zbs_need_pay WHERE order_id = @p0 AND gdc_sn = @p1", orderId, invno);
        }

        /// <summary>
        /// Queues a print task for the selected store.
        /// </summary>
        public void addPrintTask(long orderId, string orderSn, string printerIp, string name, long score, long schemeId, string json)
        {
            // @p9 is used twice, so one now() value fills both create_time and update_time and the
            // array holds ten values. The store recorded is the one selected when the task is
            // queued, or 0 if none is.
            execute("INSERT INTO zbs_print_task (order_id, order_sn, printer_ip, name, score, scheme_id, merchant_id, print_task_json, status, create_time, update_time) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p9)",
                orderId, orderSn, printerIp, name, score, schemeId, selectedMerchantId(), json, PRINT_WAIT, now());
        }

        /// <summary>
        /// The tasks still to print, oldest first.
        /// </summary>
        public DataSet getNeedPrintTask()
        {
            // Ordered by id, so tasks come back in the order they were queued.
            return toDataSet(Query("SELECT id, order_id, order_sn, printer_ip, name, score, scheme_id, merchant_id, print_task_json, printer_last_error FROM zbs_print_task WHERE status = @p0 ORDER BY id", PRINT_WAIT));
        }

        public void setPrintSuccess(long id)
        {
            // Setting update_time here starts the PRINT_KEEP_DAYS count used by delOldPrintTask.
            execute("UPDATE zbs_print_task SET status = @p0, update_time = @p1 WHERE id = @p2", PRINT_DONE, now(), id);
        }

        /// <summary>
        /// Keeps message as the task's last error; the task stays in the queue and is tried again
        /// next round.
        /// </summary>
        public void setPrintError(long id, string message, bool retry)
        {
            execute("UPDATE zbs_print_task SET printer_last_error = @p0, update_time = @p1 WHERE id = @p2",
                message, now(), id);
        }

        /// <summary>
        /// Queues the order's printed tasks again and returns how many there were.
        /// </summary>
        public int reDoPrint(long orderId)
        {
            // ExecuteNonQuery returns the affected row count, so 0 means the order has no printed
            // task. Tasks still waiting are not touched, and the last error is cleared.
            return execute("UPDATE zbs_print_task SET status = @p0, printer_last_error = NULL, update_time = @p1 WHERE order_id = @p2 AND status = @p3",
                PRINT_WAIT, now(), orderId, PRINT_DONE);
        }

        /// <summary>
        /// Removes every task still waiting to print.
        /// </summary>
        public void clearPrint()
        {
            // Printed tasks stay until delOldPrintTask removes them.
            execute("DELETE FROM zbs_print_task WHERE status = @p0", PRINT_WAIT);
        }

        /// <summary>
        /// Removes printed tasks not touched for PRINT_KEEP_DAYS days.
        /// </summary>
        public void delOldPrintTask()
        {
            // The fixed-width yyyy-MM-dd HH:mm:ss.fff text sorts like the time it holds. A string
            // comparison against a cutoff seven days before now therefore finds the older rows.
            execute("DELETE FROM zbs_print_task WHERE status <> @p0 AND update_time < @p1",
                PRINT_WAIT, DateTime.Now.AddDays(-PRINT_KEEP_DAYS).ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        public DataTable Query(string sql, params object[] values)
        {
            // The DataTable is filled completely before the reader and connection close, so
            // callers never hold a live reader.
            lock (dbLock)
            {
                using (SqliteConnection conn = open())
                using (SqliteCommand cmd = command(conn, sql, values))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns are typed from the declared type, for example INTEGER to long;
                        // an expression or a column with no declared type becomes object.
                        table.Columns.Add(reader.GetName(i), columnType(reader.GetDataTypeName(i)));
                    }
                    // One buffer is reused because Rows.Add copies its values into a new row each
                    // time. NULL values arrive as DBNull.
                    object[] row = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    return table;
                }
            }
        }

        private int execute(string sql, params object[] values)
        {
            lock (dbLock)
            {
                using (SqliteConnection conn = open())
                using (SqliteCommand cmd = command(conn, sql, values))
                {
                    // Returns the number of rows changed, which reDoPrint passes on.
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The first column of the first row, null when there is no row.
        /// </summary>
        private object scalar(string sql, params object[] values)
        {
            lock (dbLock)
            {
                using (SqliteConnection conn = open())
                using (SqliteCommand cmd = command(conn, sql, values))
                {
                    // Null when the query yields no row; DBNull when the first value is NULL.
                    return cmd.ExecuteScalar();
                }
            }
        }

        private SqliteConnection open()
        {
            // Checked and set under the static lock, so two threads opening their first connection
            // at once still initialise only once.
            lock (initLock)
            {
                if (!sqliteReady)
                {
                    SQLitePCL.Batteries_V2.Init();
                    sqliteReady = true;
                }
            }
            // A new connection per call, closed by the caller's using block; nothing stays open
            // between calls.
            SqliteConnection conn = new SqliteConnection(connectionString);
            conn.Open();
            return conn;
        }

        private static SqliteCommand command(SqliteConnection conn, string sql, object[] values)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Values bind by position, so values[i] becomes @p followed by i. A null becomes
            // DBNull.Value, so it is stored as SQL NULL.
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        private static Type columnType(string declared)
        {
            // Matched case-insensitively; a null declared type is read as an empty string and
            // falls through to object.
            switch ((declared ?? "").ToUpperInvariant())
            {
                case "INTEGER":
                    return typeof(long);
                case "REAL":
                    return typeof(double);
                case "TEXT":
                    return typeof(string);
                default:
                    return typeof(object);
            }
        }

        private static DataSet toDataSet(DataTable table)
        {
            DataSet ds = new DataSet();
            // The DataSet holds just this one table, at index 0.
            ds.Tables.Add(table);
            return ds;
        }

        private static object get(Dictionary<string, object> d, string key)
        {
            object v;
            // Gives null for a null dictionary or a missing key, so callers cannot tell a missing
            // key from a stored null.
            return d != null && d.TryGetValue(key, out v) ? v : null;
        }

        private static object text(object v)
        {
            // Null becomes DBNull.Value. Anything else is formatted with the invariant culture, so
            // numbers do not pick up the local decimal separator.
            return v == null ? (object)DBNull.Value : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "name*quantity" of each meal, comma separated.
        /// </summary>
        private static string mealNames(object[] meals)
        {
            List<string> names = new List<string>();
            if (meals != null)
            {
                foreach (object m in meals)
                {
                    // Entries that are not dictionaries are skipped. A missing key gives an empty
                    // part, since Convert.ToString(null) is empty. Meals {mealName Rice, quantity
                    // 2} and {mealName Tea, quantity 1} give "Rice*2,Tea*1", and null or no meals
                    // give "".
                    Dictionary<string, object> meal = m as Dictionary<string, object>;
                    if (meal != null)
                    {
                        names.Add(Convert.ToString(get(meal, "mealName")) + "*" + Convert.ToString(get(meal, "quantity")));
                    }
                }
            }
            return string.Join(",", names);
        }

        private static long selectedMerchantId()
        {
            // 0 when no store is selected.
            return UserConfig.selectMerchantEntity == null ? 0 : UserConfig.selectMerchantEntity.merchantId;
        }

        private static string now()
        {
            // Local time with milliseconds in a fixed width, which keeps the text comparison in
            // delOldPrintTask valid.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
