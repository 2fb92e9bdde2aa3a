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
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// MainForm's WebSocket jobs, run through its own methods in the order MainForm_Load runs them
    /// (after the sign-in), against the cloud stand-in, MariaDB and the printer stand-in.
    /// </summary>
    [Collection("WinForms")]
    public class MainFormTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-main-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly LoginDataHost.IniFile _ini = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        private MainForm _form;

        public MainFormTests()
        {
            _ini.IniWritevalue("api", "remote_host", "https://127.0.0.1:5443/");
            _ini.IniWritevalue("main", "select_merchant_id", "12");
            _ini.IniWritevalue("ZBS", "SYNC_INIT_START", "1");
            GdcTests.WriteGdcSettings();
            UserConfig.globalSqlite = new GlobalSqlite(_path);
            UserConfig.selectMerchantEntity = null;
        }

        public void Dispose()
        {
            if (_form != null)
            {
                // What the tray's Exit does: the threads stop; the socket is closed too.
                field<bool>("_canCloseForm", true);
                call("MainForm_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
                field<WebSocket4Net.WebSocket>("webSocket").Close();
                _form.Dispose();
            }
            try { File.Delete(_path); } catch { }
        }

        [Fact]
        public void StoreLoadPullsOrdersIntoGdcPrintsAndReprintsThem()
        {
            _form = new MainForm();
            call("loadLocalConfig");
            UserConfig.merchantList = new ApiService().login("demo", "demo123");
            // Added while the program is away: only the timer's pull brings it.
            long pulledId = newServerOrder();
            call("loadMerchantInfo");
            call("loadOnlineList");
            call("loadGDCList");
            call("loadPrintList");
            call("initPrintThread");
            Assert.Equal("Demo Dumpling Bar", UserConfig.selectMerchantEntity.merchantName);
            Assert.NotEqual(0, UserConfig.merchantZhLangId);
            waitFor(() => field<bool>("isWebSocketConnected"));

            // The timer's pull (100): the store's orders come back in a 101 and are stored,
            // written into GDC and acknowledged (105).
            call("sendSyncCmd");
            waitFor(() => localOrder(pulledId) != null && acked("ackedOrderIds", pulledId));
            Assert.False(Convert.IsDBNull(localOrder(pulledId)["gdc_sn"]));

            // An order added on the server is announced (9), asked for (110), stored, and its
            // print tasks (8, 2, 12) are queued, acknowledged (3) and printed.
            long orderId = newServerOrder();
            waitFor(() => localOrder(orderId) != null && acked("ackedOrderIds", orderId));
            waitFor(() => serverTasks(orderId).Length > 0 && serverTasks(orderId).All(t => (bool)t["acked"]));
            waitFor(() => printTasks(orderId).Length == serverTasks(orderId).Length
                && printTasks(orderId).All(t => Convert.ToInt32(t["status"]) == 1));
            Assert.Contains((object[])state()["printLogs"], l => Convert.ToInt64(((Dictionary<string, object>)l)["orderId"]) == orderId);
            EmicroWin.EmiDataGrid grid = field<EmicroWin.EmiDataGrid>("emiDataGrid1");
            Assert.Single(((DataTable)grid.DataSource).Select("order_id = " + orderId));

            // Reprint (toolbar button 2) of an order with no local tasks: the server's schemes and
            // commands are queued as local reprints (score -1) and printed.
            UserConfig.globalSqlite.Query("DELETE FROM zbs_print_task WHERE order_id = @p0", orderId);
            // The newest order is on top, where the grid's cursor stands after a refresh.
            Assert.Equal(orderId, Convert.ToInt64(grid.SelectRow["order_id"]));
            call("emiDataGrid1_TheToolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(field<ToolBarButton>("toolBarButton2")));
            waitFor(() => printTasks(orderId).Length == 2
                && printTasks(orderId).All(t => Convert.ToInt64(t["score"]) == -1 && Convert.ToInt32(t["status"]) == 1));
        }

        private long newServerOrder()
        {
            Dictionary<string, object> meal = new Dictionary<string, object>
            {
                { "mealId", 1 }, { "mealName", "Pork Dumplings" }, { "quantity", 1 }, { "totalAmount", 980 },
                { "mealNameLanguages", new Dictionary<string, object> { { "3", "猪肉饺子" }, { "4", "Pork Dumplings" } } },
                { "mealPrintingSchemeIds", new object[] { 1201, 1202 } }, { "orderModifierInfoVOList", new object[0] }
            };
            Dictionary<string, object> order = new Dictionary<string, object>
            {
                { "merchantId", 12 }, { "orderSn", "SN-MAINFORM" }, { "ticketNum", "B7" }, { "mobile", "5550107" },
                { "createTime", 1736163000000L }, { "orderType", 1 }, { "orderChannel", 1 }, { "payStatus", "2" },
                { "totalAmount", 980 }, { "orderMealInfoVOList", new object[] { meal } }
            };
            Dictionary<string, object> data = (Dictionary<string, object>)new RemoteApiService().post("debug/order", order);
            return Convert.ToInt64(data["orderId"]);
        }

        private static DataRow localOrder(long orderId)
        {
            DataTable t = UserConfig.globalSqlite.getOrderById(orderId).Tables[0];
            return t.Rows.Count > 0 ? t.Rows[0] : null;
        }

        private DataRow[] printTasks(long orderId)
        {
            return UserConfig.globalSqlite.Query("SELECT * FROM zbs_print_task WHERE order_id = @p0", orderId).Select();
        }

        private static Dictionary<string, object>[] serverTasks(long orderId)
        {
            return ((object[])state()["printTasks"]).Cast<Dictionary<string, object>>()
                .Where(t => Convert.ToInt64(t["orderId"]) == orderId).ToArray();
        }

        private static bool acked(string list, long id)
        {
            return ((object[])state()[list]).Any(o => Convert.ToInt64(o) == id);
        }

        private static Dictionary<string, object> state()
        {
            using (WebClient client = new WebClient())
            {
                return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(client.DownloadString("https://127.0.0.1:5443/debug/state"));
            }
        }

        private static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
                Thread.Sleep(200);
            Assert.True(done());
        }

        private void call(string method, params object[] args)
        {
            typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_form, args);
        }

        private T field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);
        }

        private void field<T>(string name, T value)
        {
            typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_form, value);
        }
    }
}
