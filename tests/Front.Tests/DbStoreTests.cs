/*
 * Checks the GlobalSqlite calls that the print, sync, pay and log jobs use. Each test runs on a
 * new temporary database that the constructor builds with InitSqlite and Dispose deletes. The
 * constructor also sets UserConfig.globalSqlite and selects store 11, because print tasks get
 * merchant_id 11 even though no argument carries it. Order builds the dictionary shape syncOrder
 * reads and is shared with DbQueryAdapterTests. Queue reads the first table of getNeedPrintTask,
 * which the assertions treat as the tasks still to print, in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Front.db;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// The local store's rules the jobs rest on, each on a fresh file.
    /// </summary>
    [Collection("UserConfig")]
    public class DbStoreTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-db-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// xUnit builds a new instance for every test, so every test gets its own empty store.
        /// </summary>
        private readonly GlobalSqlite _store;

        public DbStoreTests()
        {
            _store = new GlobalSqlite(_path);
            _store.InitSqlite();
            UserConfig.globalSqlite = _store;
            UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = 11, merchantName = "Store 11" };
        }

        public void Dispose()
        {
            try { File.Delete(_path); } catch { }
        }

        /// <summary>
        /// Builds the smallest order dictionary syncOrder reads: one meal of two burgers, a
        /// totalAmount of 1250 that the store keeps as 12.5, and the given ids, phone and time.
        /// </summary>
        internal static Dictionary<string, object> Order(long orderId, long merchantId, string mobile, long createTime)
        {
            Dictionary<string, object> meal = new Dictionary<string, object>();
            meal.Add("mealName", "Burger");
            meal.Add("quantity", 2);
            Dictionary<string, object> o = new Dictionary<string, object>();
            o.Add("orderId", orderId);
            o.Add("orderSn", "SN" + orderId);
            o.Add("merchantId", merchantId);
            o.Add("ticketNum", "A" + orderId);
            o.Add("mobile", mobile);
            o.Add("createTime", createTime);
            o.Add("totalAmount", 1250);
            o.Add("orderMealInfoVOList", new object[] { meal });
            return o;
        }

        private DataTable Queue()
        {
            return _store.getNeedPrintTask().Tables[0];
        }

        [Fact]
        public void PrintTaskLifeCycle()
        {
            // Two tasks of the same order for two printers; the trailing JSON is stored verbatim
            // in print_task_json.
            _store.addPrintTask(1, "SN1", "127.0.0.1", "Kitchen", 7, 3, "{\"score\":7}");
            _store.addPrintTask(1, "SN1", "127.0.0.2", "Bar", 8, 4, "{}");
            DataTable queue = Queue();
            Assert.Equal(2, queue.Rows.Count);
            Assert.Equal(11L, Convert.ToInt64(queue.Rows[0]["merchant_id"]));
            Assert.Equal("{\"score\":7}", queue.Rows[0]["print_task_json"]);
            // Rows come back in insertion order, so row 0 is the kitchen task and row 1 the bar
            // task.
            long kitchen = Convert.ToInt64(queue.Rows[0]["id"]);
            long bar = Convert.ToInt64(queue.Rows[1]["id"]);

            // A failed print stays queued and shows its error.
            _store.setPrintError(kitchen, "打印机连接失败[127.0.0.1]", true);
            queue = Queue();
            Assert.Equal(2, queue.Rows.Count);
            Assert.Equal("打印机连接失败[127.0.0.1]", queue.Rows[0]["printer_last_error"]);

            // A successful print takes the task out of the queue, leaving only the bar task.
            _store.setPrintSuccess(kitchen);
            Assert.Equal(bar, Convert.ToInt64(Queue().Rows.Cast<DataRow>().Single()["id"]));

            // Only printed tasks are queued again.
            Assert.Equal(1, _store.reDoPrint(1));
            Assert.Equal(2, Queue().Rows.Count);
            Assert.Equal(0, _store.reDoPrint(2));

            // clearPrint drops every task, printed or waiting, so afterwards neither the queue nor
            // reDoPrint finds any.
            _store.clearPrint();
            Assert.Equal(0, Queue().Rows.Count);
            Assert.Equal(0, _store.reDoPrint(1));
        }

        [Fact]
        public void DelOldPrintTaskRemovesOnlyOldFinishedTasks()
        {
            _store.addPrintTask(5, "SN5", "127.0.0.1", "Old", 1, 1, "{}");
            _store.addPrintTask(6, "SN6", "127.0.0.1", "Recent", 2, 1, "{}");
            _store.addPrintTask(7, "SN7", "127.0.0.1", "Waiting", 3, 1, "{}");
            DataTable queue = Queue();
            // Orders 5 and 6 are marked printed; order 7 stays waiting.
            _store.setPrintSuccess(Convert.ToInt64(queue.Rows[0]["id"]));
            _store.setPrintSuccess(Convert.ToInt64(queue.Rows[1]["id"]));
            // Backdates orders 5 and 7, giving three cases: 5 is old and printed, 6 is printed but
            // recent, 7 is old but still waiting.
            _store.Query("UPDATE zbs_print_task SET update_time = '2000-01-01 00:00:00.000' WHERE order_id IN (5, 7)");

            _store.delOldPrintTask();

            // Only order 5's task was deleted. Order 6 can still be queued again, and the queue
            // then holds 6's task plus the waiting 7.
            Assert.Equal(0, _store.reDoPrint(5));
            Assert.Equal(1, _store.reDoPrint(6));
            Assert.Equal(2, Queue().Rows.Count);
        }

        [Fact]
        public void SyncOrderInsertsThenUpdatesTheSameRow()
        {
            // syncOrder returns the order id it stored; getLocalId gives the local row's id as a
            // decimal.
            Assert.Equal(1001L, _store.syncOrder(Order(1001, 11, "555-0100", 1700000000123)));
            decimal localId = _store.getLocalId(1001);
            Assert.True(localId > 0);
            // An invoice number set between the two syncs, to show that a later update keeps it.
            _store.setGdcSn((long)localId, 77);

            // Syncing the same order id again updates the row in place: same local id, new mobile,
            // gdc_sn kept.
            Assert.Equal(1001L, _store.syncOrder(Order(1001, 11, "555-0199", 1700000000123)));
            Assert.Equal(localId, _store.getLocalId(1001));
            DataTable rows = _store.getOrderById(1001).Tables[0];
            Assert.Equal(1, rows.Rows.Count);
            DataRow row = rows.Rows[0];
            Assert.Equal("555-0199", row["mobile"]);
            Assert.Equal(77L, Convert.ToInt64(row["gdc_sn"]));
            Assert.Equal("SN1001", row["order_sn"]);
            // meal_name is built from the meal list as name*quantity.
            Assert.Equal("Burger*2", row["meal_name"]);
            Assert.Equal(1700000000123L, Convert.ToInt64(row["create_time"]));
            // A totalAmount of 1250 is stored as 12.5, divided by 100.
            Assert.Equal(12.5m, Convert.ToDecimal(row["total_amount"]));
            // order_info_json keeps the whole order dictionary as JSON.
            Dictionary<string, object> json = new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(row["order_info_json"].ToString()) as Dictionary<string, object>;
            Assert.Equal(1001L, Convert.ToInt64(json["orderId"]));
            Assert.Equal(1001L, Convert.ToInt64(_store.getOrderByLocalId((long)localId).Tables[0].Rows[0]["order_id"]));

            Dictionary<string, object> noId = Order(1, 11, "", 0);
            noId.Remove("orderId");
            // Without orderId nothing is stored and 0 is returned; getLocalId answers 0 for an
            // unknown order.
            Assert.Equal(0L, _store.syncOrder(noId));
            Assert.Equal(0m, _store.getLocalId(1));
        }

        [Fact]
        public void NeedPayIsRemovedOnlyForItsInvoice()
        {
            _store.addNeedPay(1001, 55);
            _store.addNeedPay(1002, 56);
            // Wrong invoice number for order 1001, so nothing is removed.
            _store.removeNeedPay(1001, 99);
            Assert.Equal(2, _store.getNeedPayList().Tables[0].Rows.Count);

            // Removal needs both the order id and its gdc_sn to match.
            _store.removeNeedPay(1001, 55);
            DataTable list = _store.getNeedPayList().Tables[0];
            Assert.Equal(1, list.Rows.Count);
            Assert.Equal(1002L, Convert.ToInt64(list.Rows[0]["order_id"]));
            // Compared as text so the assertion does not depend on the column's stored type.
            Assert.Equal("56", list.Rows[0]["gdc_sn"].ToString());
        }

        [Fact]
        public void LogsAreTakenOldestFirstAndRemovedById()
        {
            foreach (string text in new[] { "first", "second", "third" })
            {
                // getBaseLogMsg supplies the rest of the message; only content differs per entry.
                LogMsg msg = UserConfig.getBaseLogMsg();
                msg.content = text;
                _store.addLog("printerTask", (int)LogType.ERROR, msg);
            }

            // A limit of 2 takes the two oldest entries, oldest first.
            List<LogEntity> taken = _store.getLogList(2);
            Assert.Equal(2, taken.Count);
            Assert.Contains("first", taken[0].content);
            Assert.Contains("second", taken[1].content);
            Assert.Equal("printerTask", taken[0].module);
            // LogType.ERROR is stored as code 4.
            Assert.Equal(4, taken[0].code);

            // Ids are passed as strings; once these two are removed, even a limit of 30 returns
            // only "third".
            _store.removeLogIdList(new List<string> { taken[0].id.ToString(), taken[1].id.ToString() });
            List<LogEntity> left = _store.getLogList(30);
            Assert.Single(left);
            Assert.Contains("third", left[0].content);
        }
    }
}
