/*
 * Runs the GDC side of order sync against a local MariaDB and, for the pay check, against the
 * remote API the program is pointed at. The constructor writes the encrypted [GDC] settings, gives
 * UserConfig a fresh local SQLite store and the two language ids, and then requires syncGdcDb to
 * connect, so every test starts with UserConfig.gdcDb usable. Orders enter the local store through
 * StoreOrder, SyncOrder writes them to GDC as invoices, and the tests read the invoice number back
 * from gdc_sn and from the need-pay list. Two tests use MySqlScope directly, to check statement
 * logging inside transactions and parameter handling for stored procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Front.db;
using Front.mysql;
using Front.order;
using Front.utils;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// Against MariaDB (database gdc_test, user gdc/gdc on 127.0.0.1, stubs/gdc/schema.sql) and, for the
    /// pay check, the cloud stand-in on https://127.0.0.1:5443/.
    /// </summary>
    public class GdcTests
    {
        /// <summary>
        /// Language ids the meal names are keyed by: the ZhLangId name becomes Name0 and the
        /// EnLangId name Name1.
        /// </summary>
        private const long ZhLangId = 2;
        private const long EnLangId = 1;
        /// <summary>
        /// Unencrypted connection for tests that build their own MySqlScope; UserConfig reads its
        /// own connection from program_set.ini.
        /// </summary>
        private const string Connection = "Server=127.0.0.1;Port=3306;Database=gdc_test;Uid=gdc;Pwd=gdc;CharSet=utf8mb4";

        public GdcTests()
        {
            WriteGdcSettings();
            // A store of their own: other tests leave UserConfig.globalSqlite on a deleted file.
            UserConfig.globalSqlite = new GlobalSqlite(Application.StartupPath + "/gdc-tests.db");
            UserConfig.globalSqlite.InitSqlite();
            UserConfig.merchantZhLangId = ZhLangId;
            UserConfig.merchantEnLangId = EnLangId;
            // If GDC cannot be reached, the test fails here during construction rather than in
            // each assertion.
            Assert.True(UserConfig.syncGdcDb());
        }

        [Fact]
        public void OrderSyncedTwiceGivesOneInvoiceWithItems()
        {
            long orderId = NewOrderId();
            long localId = StoreOrder(orderId, "1");
            // Counting first makes the later check independent of invoices that other runs left
            // behind.
            int before = UserConfig.gdcDb.ExecuteInt32("SELECT COUNT(*) FROM invoice");
            // The start number is set 100 above the current maximum, so the new invoice number is
            // predictable: start + 1.
            UserConfig.gdcStartNumber = UserConfig.gdcDb.ExecuteInt32("SELECT IFNULL(MAX(invno), 0) FROM invoice") + 100;

            new SyncOrder().syncOrder(localId);
            // A second sync of the same order must reuse its invoice rather than add another.
            new SyncOrder().syncOrder(localId);

            long invno = GdcSn(localId);
            Assert.Equal(UserConfig.gdcStartNumber + 1, invno);
            Assert.Equal(before + 1, UserConfig.gdcDb.ExecuteInt32("SELECT COUNT(*) FROM invoice"));
            DataTable items = new SyncOrder().getOrderDetail(invno).Tables[0];
            Assert.Equal(2, items.Rows.Count);
            // OrderSeq numbers the items from 1 in the order's meal order.
            Assert.Equal("1", items.Rows[0]["OrderSeq"].ToString());
            Assert.Equal("汉堡", items.Rows[0]["Name0"]);
            Assert.Equal("Burger", items.Rows[0]["Name1"]);
            // A meal without names per language keeps its own name.
            Assert.Equal("Cola", items.Rows[1]["Name0"]);
            // payStatus "1" puts the order on the need-pay list together with its invoice number.
            Assert.Contains(NeedPay(), r => Convert.ToInt64(r["order_id"]) == orderId && Convert.ToInt64(r["gdc_sn"]) == invno);
        }

        [Fact]
        public void InvoiceListShowsTheNewestFirstAndADoubleClickItsItems()
        {
            long localId = StoreOrder(NewOrderId(), "2");
            new SyncOrder().syncOrder(localId);
            long invno = GdcSn(localId);

            using (MainForm form = new MainForm())
            {
                // loadGDCList selects the newest invoice, which is the one just written.
                MainFormTests.Call(form, "loadGDCList");
                EmicroWin.EmiDataGrid grid = MainFormTests.Field<EmicroWin.EmiDataGrid>(form, "emiDataGrid2");
                Assert.Equal(invno, Convert.ToInt64(grid.SelectRow["invNo"]));
                // The invoice total is the order's 1250 divided by 100.
                Assert.Equal(12.5m, Convert.ToDecimal(grid.SelectRow["InvTotal"]));

                // The inner data grid is passed as sender, the same sender the grid's DoubleClick
                // would pass.
                MainFormTests.Call(form, "emiDataGrid2_DoubleClick", grid.thedataGrid, EventArgs.Empty);

                string items = MainFormTests.Field<RichTextBox>(form, "richTextBox1").Text;
                // The text starts with the row count, then lists each column as name:value.
                Assert.StartsWith("行数:2", items);
                Assert.Contains("Name0:汉堡", items);
                Assert.Contains("Name1:Burger", items);
            }
        }

        [Fact]
        public void OrderPaidOnlineIsNotWaitedFor()
        {
            long orderId = NewOrderId();
            // payStatus "2" means already paid, so the sync adds no need-pay entry.
            new SyncOrder().syncOrder(StoreOrder(orderId, "2"));

            Assert.DoesNotContain(NeedPay(), r => Convert.ToInt64(r["order_id"]) == orderId);
        }

        [Fact]
        public void UnreachableDatabaseAnswersFalseAndIsLoggedOnceWhileItLasts()
        {
            // The working connection is kept so finally can put it back and later tests still
            // reach GDC.
            Front.mysql.MySqlScopeClass db = UserConfig.gdcDb;
            int before = ErrorLines();
            try
            {
                UserConfig.gdcDb = Unreachable();
                Assert.False(UserConfig.syncGdcDb());
                Assert.False(UserConfig.syncGdcDb());
                // Two failures in a row add only one error line, because the error is logged once
                // while the outage lasts.
                Assert.Equal(before + 1, ErrorLines());

                UserConfig.gdcDb = db;
                // A success ends the outage, so the next failure is logged again.
                Assert.True(UserConfig.syncGdcDb());
                UserConfig.gdcDb = Unreachable();
                Assert.False(UserConfig.syncGdcDb());
                Assert.Equal(before + 2, ErrorLines());
            }
            finally
            {
                UserConfig.gdcDb = db;
            }
        }

        [Fact]
        public void PayCheckPaysInvoicesPaidAtTheTillButNotVoidOnes()
        {
            // serverHost is static, so every later RemoteApiService call in this process uses it.
            RemoteApiService.serverHost = "https://127.0.0.1:5443/";
            new ApiService().login("demo", "demo123");
            long paidId = NewOrderId();
            long voidId = NewOrderId();
            long paidLocal = StoreOrder(paidId, "1");
            long voidLocal = StoreOrder(voidId, "1");
            // The cloud pays only orders it knows.
            new RemoteApiService().post("debug/order", NewOrder(paidId, "1"));
            new RemoteApiService().post("debug/order", NewOrder(voidId, "1"));
            new SyncOrder().syncOrder(paidLocal);
            new SyncOrder().syncOrder(voidLocal);
            long paidInv = GdcSn(paidLocal);
            long voidInv = GdcSn(voidLocal);
            // Both invoices get a till payment of the full 12.5; only voidInv is then marked void.
            UserConfig.gdcDb.ExecuteNonQuery("INSERT INTO invoice_payment (invno, Amount) VALUES (@p0, 12.5), (@p1, 12.5)", paidInv, voidInv);
            UserConfig.gdcDb.ExecuteNonQuery("UPDATE invoice SET Void = 9 WHERE invno = @p0", voidInv);

            // A pass that finds GDC unreachable waits for its wake-up, as every pass does.
            Front.mysql.MySqlScopeClass db = UserConfig.gdcDb;
            // Swapped out before the thread starts, so the thread's first pass fails.
            UserConfig.gdcDb = Unreachable();
            CheckOrderPayThread task = new CheckOrderPayThread();
            Thread thread = new Thread(task.ExcuteTask);
            thread.Start();
            Thread.Sleep(1000);
            // The connection comes back after about 1 s, and 1.5 s later the paid order is still
            // listed, so the thread did not retry by itself.
            UserConfig.gdcDb = db;
            Thread.Sleep(1500);
            Assert.Contains(NeedPay(), r => Convert.ToInt64(r["order_id"]) == paidId);

            // Woken, as timer1_Tick does every 5 ticks; the loop ends at its wait once StopTask has been called.
            task.ResetEvent.Set();
            // WaitFor polls for up to about 30 s.
            MainFormTests.WaitFor(() => !NeedPay().Any(r => Convert.ToInt64(r["order_id"]) == paidId));
            task.StopTask();
            thread.Join();

            Assert.DoesNotContain(NeedPay(), r => Convert.ToInt64(r["order_id"]) == paidId);
            // A void invoice keeps its order on the need-pay list.
            Assert.Contains(NeedPay(), r => Convert.ToInt64(r["order_id"]) == voidId);
            object[] paid;
            using (WebClient client = new WebClient())
            {
                Dictionary<string, object> state = (Dictionary<string, object>)new JavaScriptSerializer()
                    .DeserializeObject(client.DownloadString(RemoteApiService.serverHost + "debug/state"));
                // The server's list of orders it was told are paid.
                paid = (object[])state["paidOrderIds"];
            }
            Assert.Contains(paid, id => Convert.ToInt64(id) == paidId);
            Assert.DoesNotContain(paid, id => Convert.ToInt64(id) == voidId);
        }

        [Fact]
        public void StatementsRunInATransactionAreLogged()
        {
            // A unique SELECT, so this statement's log row can be told apart from any earlier one.
            string marker = "SELECT '" + Guid.NewGuid().ToString("N") + "'";
            // ISLogSqlSource makes the scope write each statement it runs to Sql_Table.
            using (MySqlScope scope = new MySqlScope(Connection) { ISLogSqlSource = true })
            {
                // Outside a transaction the log table is made when it is missing.
                scope.ExecuteInt32("SELECT 1");
                using (MySqlScope transaction = scope.BeginTransaction())
                {
                    // Run on the outer scope while its transaction is open.
                    Assert.Single(scope.FillDataTable(new DataTable(), marker).Rows);
                    transaction.Commit();
                }
                // The logged text starts with the statement followed by a brace, hence the LIKE
                // pattern; a count of exactly one means the statement was logged once.
                Assert.Equal(1, scope.ExecuteInt32("SELECT COUNT(*) FROM Sql_Table WHERE SqlSoure LIKE @p0", marker + "{%"));
            }
        }

        [Fact]
        public void ProcedureCalledInATransactionTakesItsValuesAndTheInnerScopesOnes()
        {
            // front_minus returns a - b, so the result shows which value went to which parameter.
            UserConfig.gdcDb.ExecuteNonQuery("CREATE OR REPLACE PROCEDURE front_minus(IN a INT, IN b INT) SELECT a - b");
            using (MySqlScope scope = new MySqlScope(Connection))
            using (MySqlScope outer = scope.BeginTransaction())
            {
                // Its parameters are first looked up here, inside the transaction.
                scope.ScopeConnection.NextIsStoredProcedure = true;
                // The values given to CreateCommand fill the procedure's parameters in order: 10 -
                // 3 = 7.
                using (MySqlCommand cmd = scope.CreateCommand("front_minus", 10, 3))
                {
                    Assert.Equal(7L, Convert.ToInt64(cmd.ExecuteScalar()));
                }
                // Values set on the outer transaction scope; the inner scope sets only @a.
                outer.Parameters.AddWithValue("@a", 1);
                outer.Parameters.AddWithValue("@b", 1);
                using (MySqlScope inner = scope.EnterQuery())
                {
                    inner.Parameters.AddWithValue("@a", 5);
                    scope.ScopeConnection.NextIsStoredProcedure = true;
                    using (MySqlCommand cmd = scope.CreateCommand("front_minus"))
                    {
                        // 4 = 5 - 1: @a comes from the inner scope over the outer 1, and @b falls
                        // back to the outer scope's 1.
                        Assert.Equal(4L, Convert.ToInt64(cmd.ExecuteScalar()));
                    }
                }
            }
        }

        /// <summary>
        /// The [GDC] settings of program_set.ini beside the test host, as the start script writes them.
        /// </summary>
        internal static void WriteGdcSettings()
        {
            // Written beside the test host, which is the StartupPath where the program looks for
            // program_set.ini.
            LoginDataHost.IniFile ini = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
            // Encrypted twice; the @SERVER_IP@ token stays in the stored string, and SERVER_IP is
            // written as its own key.
            ini.IniWritevalue("GDC", "CONNECTION_STRING",
                Encrypt(Encrypt("Server=@SERVER_IP@;Port=3306;Database=gdc_test;Uid=gdc;Pwd=gdc;CharSet=utf8mb4")));
            ini.IniWritevalue("GDC", "SERVER_IP", "127.0.0.1");
        }

        /// <summary>A GDC database that refuses at once.</summary>
        private static Front.mysql.MySqlScopeClass Unreachable()
        {
            // Port 1 on the local host, so connecting fails at once; the string is encrypted
            // twice, like the real setting.
            return new Front.mysql.MySqlScopeClass(Encrypt(Encrypt("Server=127.0.0.1;Port=1;Database=gdc_test;Uid=gdc;Pwd=gdc")));
        }

        /// <summary>The GDC lines of today's error log beside Front.exe.</summary>
        private static int ErrorLines()
        {
            // Today's file in the log folder beside the assembly that defines Log.
            string log = Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log", DateTime.Now.ToString("yyyy-MM-dd") + "_error.log");
            // Counts the lines containing " GDC: "; a missing file counts as zero.
            return File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Contains(" GDC: ")) : 0;
        }

        internal static long NewOrderId()
        {
            // Masking keeps the hash non-negative, so ids fall between 7000000000000 and
            // 7000000000000 + 2147483647 and are unlikely to repeat across runs.
            return 7000000000000L + (Guid.NewGuid().GetHashCode() & 0x7fffffff);
        }

        private static long StoreOrder(long orderId, string payStatus)
        {
            UserConfig.globalSqlite.syncOrder(NewOrder(orderId, payStatus));
            // Returns the local row id that SyncOrder and GdcSn use as their key.
            return (long)UserConfig.globalSqlite.getLocalId(orderId);
        }

        /// <summary>
        /// An order of store 11 for 12.50: a burger named per language and a cola.
        /// </summary>
        internal static Dictionary<string, object> NewOrder(long orderId, string payStatus)
        {
            Dictionary<string, object> burger = new Dictionary<string, object>
            {
                { "mealId", 1 }, { "mealName", "Burger" }, { "quantity", 2 }, { "totalAmount", 1000 },
                { "mealNameLanguages", new Dictionary<string, object> { { ZhLangId.ToString(), "汉堡" }, { EnLangId.ToString(), "Burger" } } },
                { "mealPrintingSchemeIds", new object[0] }, { "orderModifierInfoVOList", new object[0] }
            };
            Dictionary<string, object> cola = new Dictionary<string, object>
            {
                { "mealId", 2 }, { "mealName", "Cola" }, { "quantity", 1 }, { "totalAmount", 250 },
                { "mealPrintingSchemeIds", new object[0] }, { "orderModifierInfoVOList", new object[0] }
            };
            Dictionary<string, object> order = new Dictionary<string, object>
            {
                { "orderId", orderId }, { "orderSn", "SN" + orderId }, { "merchantId", 11 }, { "ticketNum", "A1" },
                { "mobile", "5550100" }, { "createTime", 1700000000000L }, { "orderType", 3 }, { "payStatus", payStatus },
                { "totalAmount", 1250 }, { "orderMealInfoVOList", new object[] { burger, cola } }
            };
            return order;
        }

        private static long GdcSn(long localId)
        {
            // Reads gdc_sn, the invoice number that the sync stored on the local row.
            return Convert.ToInt64(UserConfig.globalSqlite.getOrderByLocalId(localId).Tables[0].Rows[0]["gdc_sn"]);
        }

        private static IEnumerable<DataRow> NeedPay()
        {
            return UserConfig.globalSqlite.getNeedPayList().Tables[0].Rows.Cast<DataRow>();
        }

        /// <summary>
        /// One layer of the connection string's encryption: Base64 of DES-CBC with key "DES_KEY_"
        /// and a zero IV.
        /// </summary>
        private static string Encrypt(string text)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Encoding.ASCII.GetBytes("DES_KEY_"), new byte[8]))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // TransformFinalBlock pads the UTF-8 bytes to whole 8-byte blocks before they are
                // Base64-encoded.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
