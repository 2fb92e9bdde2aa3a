/*
 * Drives MainForm end to end through reflection: Call invokes its private methods and handlers,
 * Field reads or sets private fields, and WaitFor polls until background threads and the websocket
 * have done their part. Before any form exists, each test writes program_set.ini (remote host,
 * chosen store, first-pull start, GDC settings) and points UserConfig at a fresh SQLite file.
 * start then replays MainForm_Load's steps with a sign-in, while startOffline only prepares the
 * store and builds the form. Orders are created on the server through its debug endpoint, and the
 * results are read back from the local store, GDC, the printer output and the server's debug
 * state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Front.db;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// MainForm's jobs, run through its own methods and handlers as the program calls them (after
    /// the sign-in, in the order MainForm_Load runs them), against the cloud stand-in, MariaDB and
    /// the printer stand-in.
    /// </summary>
    [Collection("WinForms")]
    public class MainFormTests : IDisposable
    {
        // Long before any test runs: a cursor taken now leaves such an order out of a pull.
        private const long OldTime = 1736163000000L;
        /// <summary>
        /// A GUID in the name keeps every test on its own database file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-main-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// The same file the program reads from its startup folder; the constructor rewrites it
        /// before every test.
        /// </summary>
        private readonly LoginDataHost.IniFile _ini = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        /// <summary>
        /// Taken at construction so that printer output from earlier tests can be ignored.
        /// </summary>
        private readonly DateTime _started = DateTime.Now;
        /// <summary>
        /// Null until start or startOffline runs; Dispose only tears down a form that exists.
        /// </summary>
        private MainForm _form;

        public MainFormTests()
        {
            _ini.IniWritevalue("api", "remote_host", "https://127.0.0.1:5443/");
            // Store 12 is the default choice; tests that want another store rewrite this before
            // start.
            _ini.IniWritevalue("main", "select_merchant_id", "12");
            // As bash stubs/start writes it: a store's first pull starts from the beginning.
            _ini.IniWritevalue("ZBS", "SYNC_INIT_START", "1");
            GdcTests.WriteGdcSettings();
            // Not initialised here; startOffline calls InitSqlite itself.
            UserConfig.globalSqlite = new GlobalSqlite(_path);
            // Cleared so that a store chosen by an earlier test cannot reach loadMerchantInfo.
            UserConfig.selectMerchantEntity = null;
        }

        public void Dispose()
        {
            if (_form != null)
            {
                // What the tray's Exit does: the threads stop; the socket is closed too.
                Field(_form, "_canCloseForm", true);
                Call(_form, "MainForm_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
                WebSocket4Net.WebSocket socket = Field<WebSocket4Net.WebSocket>(_form, "webSocket");
                if (socket != null)
                {
                    // A closing socket still hands messages to the form: wait, so none reach the next test.
                    socket.Close();
                    // None counts too, for a socket that never opened.
                    WaitFor(() => socket.State == WebSocket4Net.WebSocketState.Closed || socket.State == WebSocket4Net.WebSocketState.None);
                }
                _form.Dispose();
            }
            try { File.Delete(_path); } catch { }
        }

        /// <summary>What MainForm_Load runs once the sign-in gave the account's stores.</summary>
        private void start()
        {
            _form = new MainForm();
            Call(_form, "loadLocalConfig");
            // loadMerchantInfo chooses the store from this sign-in's merchant list.
            UserConfig.merchantList = new ApiService().login("demo", "demo123");
            Call(_form, "loadMerchantInfo");
            Call(_form, "loadOnlineList");
            Call(_form, "loadGDCList");
            Call(_form, "loadPrintList");
            Call(_form, "initPrintThread");
            Call(_form, "initCheckOrderPayThread");
            // The socket opens asynchronously, so the tests go on only once it is up.
            WaitFor(() => Field<bool>(_form, "isWebSocketConnected"));
        }

        /// <summary>A form with the store chosen and no sign-in or socket, for the jobs that need none.</summary>
        private void startOffline(long merchantId)
        {
            UserConfig.globalSqlite.InitSqlite();
            UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = merchantId };
            _form = new MainForm();
        }

        [Fact]
        public void StoreLoadShowsTheSavedStoreAndOpensItsSocket()
        {
            start();

            Assert.Equal("Demo Dumpling Bar", Field<Label>(_form, "label1").Text);
            // select_merchant_id 12 from the ini picks store 12 out of the signed-in list.
            Assert.Equal(12, UserConfig.selectMerchantEntity.merchantId);
            // Loading a store also sets its two language ids.
            Assert.NotEqual(0, UserConfig.merchantZhLangId);
            Assert.NotEqual(0, UserConfig.merchantEnLangId);
        }

        [Fact]
        public void AccountWithoutStoresOpensNoSocketAndListsNoOrders()
        {
            _form = new MainForm();
            UserConfig.merchantList = new List<MerchantEntity>();

            Call(_form, "loadMerchantInfo");
            // MainForm_Load goes on to the order list.
            Call(_form, "loadOnlineList");

            Assert.Null(Field<WebSocket4Net.WebSocket>(_form, "webSocket"));
            Assert.Empty(grid().DataSource.Rows);
        }

        [Fact]
        public void StoreSwitchOpensTheNewStoresSocketAndListsItsOrders()
        {
            _ini.IniWritevalue("main", "select_merchant_id", "11");
            start();
            // Created for store 12 with an old time while store 11 is chosen, so only a pull after
            // the switch can bring it.
            long orderId = newServerOrder(12, OldTime);

            WebSocket4Net.WebSocket store11 = Field<WebSocket4Net.WebSocket>(_form, "webSocket");

            // What button1_Click does once store 12 is chosen.
            UserConfig.selectMerchantEntity = UserConfig.merchantList.Single(m => m.merchantId == 12);
            Call(_form, "loadMerchantInfo");
            // sendSyncCmd goes out over the new socket, which must be open first.
            WaitFor(() => Field<WebSocket4Net.WebSocket>(_form, "webSocket").State == WebSocket4Net.WebSocketState.Open);
            Call(_form, "sendSyncCmd");

            WaitFor(() => orderIds().Contains(orderId));
            // Once the list is reloaded, every row belongs to store 12.
            Assert.All(grid().DataSource.Rows.Cast<DataRow>(), r => Assert.Equal(12L, Convert.ToInt64(r["merchant_id"])));
            Assert.Equal("Demo Dumpling Bar", Field<Label>(_form, "label1").Text);
            // Store 11's socket, once closed, leaves the new one counted as connected.
            WaitFor(() => store11.State == WebSocket4Net.WebSocketState.Closed);
            // A short pause so that any late close event of the old socket arrives before the flag
            // is read.
            Thread.Sleep(200);
            Assert.True(Field<bool>(_form, "isWebSocketConnected"));
        }

        [Fact]
        public void TimerSendsTheHeartbeatAndOpensAClosedSocketAgain()
        {
            start();
            // Pushes the last send more than 30 s into the past so that this tick sends a
            // heartbeat.
            Field(_form, "lastSendWebSocket", DateTime.Now.AddSeconds(-31));
            Call(_form, "timer1_Tick", null, EventArgs.Empty);
            // The server answers the heartbeat with its time.
            WaitFor(() => Field<long>(_form, "serverLastTimeStamp") > 0);

            Field<WebSocket4Net.WebSocket>(_form, "webSocket").Close();
            WaitFor(() => !Field<bool>(_form, "isWebSocketConnected"));
            // The timer ticks on until the socket is open again.
            WaitFor(() =>
            {
                // Each tick tries again; WaitFor stops calling it once the flag is true.
                Call(_form, "timer1_Tick", null, EventArgs.Empty);
                return Field<bool>(_form, "isWebSocketConnected");
            });
        }

        [Fact]
        public void PullStoresTheOrdersWritesThemIntoGdcAndAcknowledgesThem()
        {
            // Added while the program is away: only a pull brings it.
            long orderId = newServerOrder(12, OldTime);
            start();
            // SYNC_INIT_START 1 makes the store's first cursor "0", so the pull covers every
            // order.
            Assert.Equal("0", Field<string>(_form, "_lastSyncTime"));

            Call(_form, "sendSyncCmd");

            // Done only when the order is stored locally and the server has recorded its
            // acknowledgement.
            WaitFor(() => localOrder(orderId) != null && acked("ackedOrderIds", orderId));
            DataRow order = localOrder(orderId);
            // The server's 980 becomes 9.8 locally, and the GDC invoice total matches.
            Assert.Equal(9.8, Convert.ToDouble(order["total_amount"]));
            Assert.Equal(9.8m, UserConfig.gdcDb.ExecuteDecimal("SELECT InvTotal FROM invoice WHERE invno = @p0", Convert.ToInt64(order["gdc_sn"])));
        }

        [Fact]
        public void FirstPullStartsNowAndAnEmptyBatchMovesTheCursor()
        {
            // SYNC_INIT_START 0 sets the first cursor to now, so an order created at OldTime falls
            // outside the pull.
            _ini.IniWritevalue("ZBS", "SYNC_INIT_START", "0");
            _ini.IniWritevalue("main", "select_merchant_id", "11");
            long oldId = newServerOrder(11, OldTime);
            start();
            string cursor = Field<string>(_form, "_lastSyncTime");
            // The cursor is in seconds and lies within 10 s before Time.ConvertDateTimeInt's
            // current value.
            Assert.InRange(long.Parse(cursor), Time.ConvertDateTimeInt() - 10, Time.ConvertDateTimeInt());

            // The server's time has moved on when it answers.
            Thread.Sleep(1100);
            Call(_form, "sendSyncCmd");

            // The cursor is saved per store under a key ending in the merchant id; even an empty
            // batch moves it on to the server's time.
            WaitFor(() => UserConfig.globalSqlite.getConfig("ZBS_SYNC_ORDER_WINDOWS_LAST_TIME_11") != cursor);
            Assert.True(long.Parse(Field<string>(_form, "_lastSyncTime")) > long.Parse(cursor));
            Assert.Null(localOrder(oldId));
        }

        [Fact]
        public void AnnouncedOrderIsAskedForStoredAndAcknowledged()
        {
            start();

            // Created while the socket is already up and with no sendSyncCmd, so only the server's
            // announcement can bring it.
            long orderId = newServerOrder(12, OldTime);

            WaitFor(() => localOrder(orderId) != null && acked("ackedOrderIds", orderId));
        }

        [Fact]
        public void PrintTasksAreQueuedAcknowledgedLoggedAndPrinted()
        {
            start();

            long orderId = newServerOrder(12, OldTime);

            // The server records every print task it sent and whether the program acknowledged it.
            WaitFor(() => serverTasks(orderId).Length > 0 && serverTasks(orderId).All(t => (bool)t["acked"]));
            int tasks = serverTasks(orderId).Length;
            // Each server task gets a local row, with status 1 once printed.
            WaitFor(() => printTasks(orderId).Length == tasks && printTasks(orderId).All(t => Convert.ToInt32(t["status"]) == 1));
            Assert.Contains((object[])state()["printLogs"], l => Convert.ToInt64(((Dictionary<string, object>)l)["orderId"]) == orderId);
            // Store 12's schemes are drawn here and reach the printer as raster blocks, then two line feeds and the cut.
            WaitFor(() => PrintTests.Printed(_started).Any(b => PrintTests.IsRaster(b) && PrintTests.Contains(b, new byte[] { 0x0A, 0x0A, 0x1D, 0x56, 0x00 })));
        }

        [Fact]
        public void ReprintOfAnOrderWithoutLocalTasksPrintsTheServersSchemes()
        {
            start();
            long orderId = newServerOrder(12, OldTime);
            // Both of the order's schemes (1201, 1202) printed as the server sent them.
            WaitFor(() => printTasks(orderId).Length == 2 && printTasks(orderId).All(t => Convert.ToInt32(t["status"]) == 1));
            // Removing the local tasks forces the reprint to take the schemes from the server.
            UserConfig.globalSqlite.Query("DELETE FROM zbs_print_task WHERE order_id = @p0", orderId);
            // Printer output after this moment belongs to the reprint.
            DateTime clicked = DateTime.Now;

            // The newest order is on top, where the grid's cursor stands after a refresh.
            Assert.Equal(orderId, Convert.ToInt64(grid().SelectRow["order_id"]));
            // toolBarButton2 is the reprint button.
            Call(_form, "emiDataGrid1_TheToolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(Field<ToolBarButton>(_form, "toolBarButton2")));

            // Tasks made by the reprint carry score -1.
            WaitFor(() => printTasks(orderId).Length == 2
                && printTasks(orderId).All(t => Convert.ToInt64(t["score"]) == -1 && Convert.ToInt32(t["status"]) == 1));
            WaitFor(() => PrintTests.Printed(clicked).Any(PrintTests.IsRaster));
        }

        [Fact]
        public void ResyncWritesAnInvoiceDeletedInGdcAgain()
        {
            startOffline(11);
            long orderId = GdcTests.NewOrderId();
            // payStatus "2" marks an order that is already paid.
            UserConfig.globalSqlite.syncOrder(GdcTests.NewOrder(orderId, "2"));
            Call(_form, "loadOnlineList");
            ToolBarButtonClickEventArgs resync = new ToolBarButtonClickEventArgs(Field<ToolBarButton>(_form, "toolBarButton1"));
            // toolBarButton1 writes the selected order into GDC, which gives it an invoice number.
            Call(_form, "emiDataGrid1_TheToolBar_ButtonClick", null, resync);
            long first = Convert.ToInt64(localOrder(orderId)["gdc_sn"]);
            // The invoice is deleted only in GDC; the local row still has its number.
            UserConfig.gdcDb.ExecuteNonQuery("DELETE FROM invoice WHERE invno = @p0", first);

            Call(_form, "emiDataGrid1_TheToolBar_ButtonClick", null, resync);

            long again = Convert.ToInt64(localOrder(orderId)["gdc_sn"]);
            // After the second resync, the number now stored on the local row exists in GDC.
            Assert.Equal(1, UserConfig.gdcDb.ExecuteInt32("SELECT COUNT(*) FROM invoice WHERE invno = @p0", again));
        }

        [Fact]
        public void ClearEmptiesThePrintQueueAndItsList()
        {
            startOffline(12);
            // Two waiting tasks for the same printer address.
            UserConfig.globalSqlite.addPrintTask(1, "SN1", "127.0.0.2", "Kitchen", 1, 1, "{}");
            UserConfig.globalSqlite.addPrintTask(2, "SN2", "127.0.0.2", "Bar", 2, 1, "{}");
            Call(_form, "loadPrintList");
            EmicroWin.EmiListView list = Field<EmicroWin.EmiListView>(_form, "emiListView1");
            Assert.Equal(2, list.Items.Count);

            // button2_Click clears the queue and empties the list.
            Call(_form, "button2_Click", null, EventArgs.Empty);

            Assert.Empty(list.Items);
            Assert.Empty(UserConfig.globalSqlite.getNeedPrintTask().Tables[0].Rows);
        }

        [Fact]
        public void ClosingHidesTheFormAndTheTraysExitStopsTheThreads()
        {
            startOffline(12);
            Call(_form, "initPrintThread");
            Call(_form, "initCheckOrderPayThread");
            // The three worker threads, read before closing so their stop flags can be checked
            // afterwards.
            DataClass.ThreadClassBase[] threads =
            {
                Field<DataClass.ThreadClassBase>(_form, "_printerTaskThread"),
                Field<DataClass.ThreadClassBase>(_form, "_checkOrderPayThread"),
                Field<DataClass.ThreadClassBase>(_form, "_logUploadThread")
            };
            // The window exists, as under Application.Run.
            Assert.NotEqual(IntPtr.Zero, _form.Handle);
            FormClosingEventArgs close = new FormClosingEventArgs(CloseReason.UserClosing, false);

            Call(_form, "MainForm_FormClosing", null, close);

            // A user close is cancelled and the form is hidden, while the threads keep running.
            Assert.True(close.Cancel);
            Assert.False(_form.Visible);
            Assert.All(threads, t => Assert.False(t.StopThread));

            Call(_form, "exitToolStripMenuItem_Click", null, EventArgs.Empty);

            // Exit sets every thread's stop flag.
            Assert.All(threads, t => Assert.True(t.StopThread));
        }

        private long newServerOrder(long merchantId, long createTime)
        {
            // One meal of 980 with names under language ids 3 and 4 and two print schemes, 1201
            // and 1202.
            Dictionary<string, object> meal = new Dictionary<string, object>
            {
                { "mealId", 1 }, { "mealName", "Pork Dumplings" }, { "quantity", 1 }, { "totalAmount", 980 },
                { "mealNameLanguages", new Dictionary<string, object> { { "3", "猪肉饺子" }, { "4", "Pork Dumplings" } } },
                { "mealPrintingSchemeIds", new object[] { 1201, 1202 } }, { "orderModifierInfoVOList", new object[0] }
            };
            Dictionary<string, object> order = new Dictionary<string, object>
            {
                { "merchantId", merchantId }, { "orderSn", "SN-MAINFORM" }, { "ticketNum", "B7" }, { "mobile", "5550107" },
                { "createTime", createTime }, { "orderType", 1 }, { "orderChannel", 1 }, { "payStatus", "2" },
                { "totalAmount", 980 }, { "orderMealInfoVOList", new object[] { meal } }
            };
            // The server assigns the order id and returns it in the response.
            Dictionary<string, object> data = (Dictionary<string, object>)new RemoteApiService().post("debug/order", order);
            return Convert.ToInt64(data["orderId"]);
        }

        private EmicroWin.EmiDataGrid grid()
        {
            return Field<EmicroWin.EmiDataGrid>(_form, "emiDataGrid1");
        }

        private long[] orderIds()
        {
            DataTable rows = grid().DataSource;
            // A DataSource that is still null counts as no orders.
            return rows == null ? new long[0] : rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["order_id"])).ToArray();
        }

        private static DataRow localOrder(long orderId)
        {
            DataTable t = UserConfig.globalSqlite.getOrderById(orderId).Tables[0];
            return t.Rows.Count > 0 ? t.Rows[0] : null;
        }

        private static DataRow[] printTasks(long orderId)
        {
            // Query binds its extra arguments in order as @p0, @p1 and so on.
            return UserConfig.globalSqlite.Query("SELECT * FROM zbs_print_task WHERE order_id = @p0", orderId).Select();
        }

        private static Dictionary<string, object>[] serverTasks(long orderId)
        {
            return ((object[])state()["printTasks"]).Cast<Dictionary<string, object>>()
                .Where(t => Convert.ToInt64(t["orderId"]) == orderId).ToArray();
        }

        private static bool acked(string list, long id)
        {
            // list names an array in the server's debug state, such as ackedOrderIds.
            return ((object[])state()[list]).Any(o => Convert.ToInt64(o) == id);
        }

        private static Dictionary<string, object> state()
        {
            using (WebClient client = new WebClient())
            {
                // A new request on every call, so polling always sees the current state.
                return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(client.DownloadString("https://127.0.0.1:5443/debug/state"));
            }
        }

        internal static void WaitFor(Func<bool> done)
        {
            // Up to 150 tries 200 ms apart, about 30 s; the final Assert turns a timeout into a
            // test failure.
            for (int i = 0; i < 150 && !done(); i++)
                Thread.Sleep(200);
            Assert.True(done());
        }

        internal static void Call(MainForm form, string method, params object[] args)
        {
            // Finds private instance methods only; an exception thrown by the method arrives
            // wrapped in a TargetInvocationException.
            typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        internal static T Field<T>(MainForm form, string name)
        {
            // T must match the field's type, since a boxed value type only unboxes to its exact
            // type.
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void Field<T>(MainForm form, string name, T value)
        {
            typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }
    }
}
