/*
 * Runs the front-desk window that links one selected store to the server over a WebSocket. It
 * keeps that store's orders and print tasks in the shared SQLite store behind
 * UserConfig.globalSqlite. After the login dialog, loadMerchantInfo picks the store, builds the
 * socket URL from the configured API host, opens the socket and starts a one-second timer. The
 * timer sends heartbeats, periodic order pulls and cleanups, and reopens a dropped socket.
 * Incoming messages go through doHandle, which stores orders and print tasks, answers over the
 * socket and wakes the printer thread. Closing the window only hides it until the exit menu sets
 * _canCloseForm, and only then are the background threads stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EmicroWin;

using WebSocket4Net;


using Lostinet.JSON.Serialization;
using LoginDataHost;

namespace Front
{
    using Front.utils;
    using Front.utils.entity;
    using Front.db;
    using Front.print;
    using Front.order;
    using DataClass;

    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Replaced on every store load. Before the old socket is closed, its Closed handler is
        /// detached so that closing it does not mark the new connection as down.
        /// </summary>
        private WebSocket4Net.WebSocket webSocket;
        /// <summary>
        /// Shared parser and writer: incoming text becomes Dictionary&lt;string, object&gt; or
        /// object[] trees, and outgoing command dictionaries are turned into JSON text.
        /// </summary>
        JavaScriptSerializer jsonSerial = new JavaScriptSerializer();
        /// <summary>
        /// INI file next to the executable. It is read for the api host, the ZBS flags and sync
        /// start mode, and the main section's store id and GDC start number; the store id is also
        /// written back.
        /// </summary>
        private LoginDataHost.IniFile _iniFile = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        private ApiService apiService = new ApiService();
        /// <summary>
        /// Set by the Opened and Closed handlers. The timer reads it to choose between the
        /// heartbeat/pull branch and the reconnect branch.
        /// </summary>
        private bool isWebSocketConnected = false;
        /// <summary>
        /// Time of the last heartbeat. It starts at construction time, so the first heartbeat goes
        /// out at least 30 seconds after the form is created.
        /// </summary>
        private DateTime lastSendWebSocket = DateTime.Now;
        /// <summary>
        /// Used for manual re-sync from the toolbar and for the GDC detail lookup on double-click;
        /// the "101" handler builds its own SyncOrder instead.
        /// </summary>
        private SyncOrder syncOrder = new SyncOrder();
        /// <summary>
        /// Counts only connected ticks that did not send a heartbeat. A multiple of 60 sends an
        /// order pull and a multiple of 600 purges old print tasks. The "101" handler can also move
        /// it forward.
        /// </summary>
        decimal _timerTickCount = 0;
        /// <summary>
        /// Cursor sent as "time" in every order pull. It is loaded per store and advanced only when
        /// a pulled batch yields no synced orders and the reply carries a time.
        /// </summary>
        private string _lastSyncTime = "";
        /// <summary>
        /// Stays false during normal use, so FormClosing cancels and hides the window. It is set to
        /// true by the exit menu and by a declined login.
        /// </summary>
        private bool _canCloseForm = false;

        #region Front变量与方法
        /// <summary>
        /// Unlike _timerTickCount, this counts every tick, connected or not. It drives the list
        /// refresh, payment-check wake-up and log cleanup intervals.
        /// </summary>
        long _runTimerTick = 0; //运行定时器次数
        /// <summary>
        /// 自动接收打印任务
        /// </summary>
        bool _isAutoReceivePrint = true;

        /// <summary>
        /// 自动回应打印任务状态
        /// </summary>
        bool _isAutoACKPrinterTask = true;
        /// <summary>
        /// 服务器上次下发的时间戳
        /// </summary>
        long serverLastTimeStamp = 0;

        /// <summary>
        /// Sets up the window score, SQLite, the controls and localized text. It does no network
        /// work, which starts in MainForm_Load.
        /// </summary>
        public MainForm()
        {
            try
            {
                // Any failure while reading the score is swallowed, leaving the library's existing
                // value in place.
                EmicroWin.F._WindowsScoreValue = UserConfig.GetWindowsScoreValue();
            
            }
            catch
            {
            
            }
            // SQLite is initialized before the controls are built, so every later handler can use
            // globalSqlite.
            Front.utils.UserConfig.globalSqlite.InitSqlite();
			
			
            InitializeComponent();
            // Hooked on the inner grid rather than the wrapper, so double-clicking a GDC row
            // reaches emiDataGrid2_DoubleClick.
            emiDataGrid2.thedataGrid.DoubleClick += new System.EventHandler(this.emiDataGrid2_DoubleClick);
			
            // InitializeComponent hides the re-sync button; this line shows it again.
            toolBarButton1.Visible = true;
            this.loadLang();
        }

        /// <summary>
        /// Built lazily by the OnlineQa getter, which also refreshes its store filter on each
        /// access.
        /// </summary>
        QueryAdapter _onlineQa;
        /// <summary>
        /// Built lazily by the GDCQa getter; unlike the online adapter, it carries no store filter.
        /// </summary>
        QueryAdapter _GDCQa;

        /// <summary>
        /// Replaces the designer's literal captions with strings from UserConfig.langRes; the
        /// search button text comes from F._resourceManager. It must run after InitializeComponent
        /// because it writes to the created controls.
        /// </summary>
        private void loadLang()
        {
            emiDataGrid1.TheFilter.SearchButtonText = F._resourceManager.GetString("EmicroWin.SearchText");
            emiDataGrid2.TheFilter.SearchButtonText = F._resourceManager.GetString("EmicroWin.SearchText");

            this.button1.Text = UserConfig.langRes.GetString("MainForm_Switch_Button_Text");
            this.checkBox1.Text = UserConfig.langRes.GetString("MainForm_CheckBox_Auto_Receive_Print");
            this.checkBox2.Text = UserConfig.langRes.GetString("MainForm_CheckBox_Auto_Reply_Print_Job");
            this.groupBox3.Text = UserConfig.langRes.GetString("MainFrom_GDC_List_Group_Text");
            this.groupBox4.Text = UserConfig.langRes.GetString("MainForm_PrintTask_Group_Text");

            this.emiColumnHeader3.Text = UserConfig.langRes.GetString("MainForm_PrintTask_List_Order_Header");
            this.emiColumnHeader1.Text = UserConfig.langRes.GetString("MainForm_PrintTask_List_PrinterId_Header");
            this.emiColumnHeader2.Text = UserConfig.langRes.GetString("MainForm_PrintTask_List_Print_Tag_Header");
            this.emiColumnHeader4.Text = UserConfig.langRes.GetString("MainForm_Print_Task_List_Error_Header");

            this.columnHeader1.Text = UserConfig.langRes.GetString("MainForm_Log_List_Text_Header");
            this.columnHeader2.Text = UserConfig.langRes.GetString("MainForm_Log_List_Time_Header");
            this.emiDataGrid1.GridText = UserConfig.langRes.GetString("MainForm_Online_List_Title");
            this.emiDataGrid2.GridText = UserConfig.langRes.GetString("MainForm_GDC_List_Title");

            this.toolBarButton1.Text = UserConfig.langRes.GetString("MainForm_Online_List_RedoSync_Button_Text");
            this.toolBarButton2.Text = UserConfig.langRes.GetString("MainForm_Online_List_Reprint_Button_Text");

            this.dataGridColoredTextBoxColumn2.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_SN_Text");
            this.dataGridColoredTextBoxColumn7.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_GDC_SN_Text");
            this.dataGridColoredTextBoxColumn1.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_ID_Text");
            this.dataGridColoredTextBoxColumn3.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_Mobile_Text");
            this.dataGridColoredTextBoxColumn4.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_Meal_Text");
            this.dataGridColoredTextBoxColumn5.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_TickNum_Text");
            this.dataGridColoredTextBoxColumn6.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_CreateTime_Text");
            this.dataGridColoredTextBoxColumn13.HeaderText = UserConfig.langRes.GetString("MainForm_Online_List_Order_Total_Text");

            this.dataGridColoredTextBoxColumn11.HeaderText = UserConfig.langRes.GetString("MainForm_GDC_List_Type_Header");
            this.dataGridColoredTextBoxColumn12.HeaderText = UserConfig.langRes.GetString("MainForm_GDC_List_Total_Header");

            this.button2.Text = UserConfig.langRes.GetString("MainForm_Clear_All_Print_Task");
        }
            
        /// <summary>
        /// Marshals itself to the UI thread with a blocking Invoke, because it sets checkbox state.
        /// </summary>
        private void loadLocalConfig()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new onFormLoadHandler(loadLocalConfig));
                return;
            }
            // Sets the static host that loadMerchantInfo later splits to build the socket URL.
            // MainForm_Load therefore runs this before loadMerchantInfo. The third argument is
            // used when the key is missing.
            RemoteApiService.serverHost = _iniFile.IniReadvalue("api", "remote_host", "https://prod.api.zbs.example/");

            // Passed through Convert.ToBoolean, so the stored text must be a form it accepts, such
            // as True or False.
            _isAutoReceivePrint = Convert.ToBoolean(_iniFile.IniReadvalue("ZBS", "AUTORECEIVEPRINT", true));
            _isAutoACKPrinterTask = Convert.ToBoolean(_iniFile.IniReadvalue("ZBS", "AUTOACKPRINTERTASK", true));

            // The boxes only show the loaded values; the flags themselves are read by doHandle and
            // the print-ack handler.
            this.checkBox1.Checked = _isAutoReceivePrint;
            this.checkBox2.Checked = _isAutoACKPrinterTask;
        }

        private void checkBox1_CheckStateChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// 加载上次拉取订单的时间
        /// </summary>
        private void loadLastSyncTime()
        {
            // The key includes the store id, so each store keeps its own cursor. This needs
            // selectMerchantEntity to be set; loadMerchantInfo calls this only after it has
            // confirmed a store.
            string v = UserConfig.globalSqlite.getConfig("ZBS_SYNC_ORDER_WINDOWS_LAST_TIME_" + UserConfig.selectMerchantEntity.merchantId.ToString());
            if (string.IsNullOrEmpty(v))
            {
                // With no stored cursor: if SYNC_INIT_START is "0" or missing, the cursor starts
                // at the current value from Time.ConvertDateTimeInt, so earlier orders are
                // skipped. Any other setting, for example 1, gives "0" and pulls from the start.
                // The value is saved at once so later runs reuse it.
                v = _iniFile.IniReadvalue("ZBS", "SYNC_INIT_START", "0") == "0" ? Front.utils.Time.ConvertDateTimeInt().ToString() : "0";
                this.setLastSyncTime(v);

            }
            this._lastSyncTime = v;
        }

        private void setLastSyncTime(string lastSyncTime)
        {
            // Writes under the same per-store key that loadLastSyncTime reads.
            UserConfig.globalSqlite.setConfig("ZBS_SYNC_ORDER_WINDOWS_LAST_TIME_" + UserConfig.selectMerchantEntity.merchantId.ToString(), lastSyncTime);
        }

        /// <summary>
        /// Startup sequence: config, title, modal login, then store, lists and threads. The timer
        /// started inside loadMerchantInfo ticks on this UI thread, so its first tick cannot run
        /// before this method returns and the threads exist.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            loadLocalConfig();//基础配置加载

            this.Text = this.Text + "==========" + UserConfig.Version;

            using (login.LoginForm frm = new login.LoginForm())
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    this.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    this._canCloseForm = true;
                    // _canCloseForm is set first so that FormClosing lets the close through
                    // instead of hiding the window.
                    base.Close();
                    return;
                }
            }
            

            // Index 1 is the image keyed "NetWork-No.png". It stays until the Opened handler
            // switches to index 0.
            this.pictureBox1.Image = this.imageList1.Images[1];
            // Queued rather than called directly, so the column and panel sizing runs after Load
            // returns and the window has been maximized.
            this.BeginInvoke(new onFormLoadHandler(this.doFormLoadHandler));
            //
            this.loadMerchantInfo();
            //
            this.loadOnlineList();
            this.loadGDCList();

            // Fills the print queue from SQLite before the printer thread starts working on it.
            this.loadPrintList();
            //
            this.initPrintThread();
            // If loadMerchantInfo returned early because no store was found, these threads still
            // start, but the socket and timer do not.
            this.initCheckOrderPayThread();
        }

        /// <summary>
        /// Lays out the controls from the current sizes. The log text column gets the list width
        /// minus the time column minus 30. groupBox2 gets half the form height minus 60, for
        /// example 340 for a form 800 high.
        /// </summary>
        private void doFormLoadHandler()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new onFormLoadHandler(this.doFormLoadHandler));
                return;
            }
            // With columnHeader2 at its designer width of 260 and a list 340 wide, the log column
            // gets 50.
            this.columnHeader1.Width = this.listView1.Width - this.columnHeader2.Width - 30;
            this.groupBox2.Height = this.Height / 2 - 60;
            this.emiColumnHeader1.Width = emiListView1.Width / 2;
            this.emiColumnHeader2.Width = emiListView1.Width / 2;

            this.emiDataGrid1.SearchFileVisable = false;
            this.emiDataGrid2.SearchFileVisable = false;
        }

        /// <summary>
        /// Store switch. It saves the chosen store id and reruns loadMerchantInfo, which reconnects
        /// the socket and reloads that store's cursor. The online grid picks up the new store on
        /// its next refresh, because the OnlineQa getter reapplies the store id on every access.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            using (merchant.SelectMerchant frm = new merchant.SelectMerchant())
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    UserConfig.selectMerchantEntity = frm.SelectMerchantItem;
                    _iniFile.IniWritevalue("main", "select_merchant_id", UserConfig.selectMerchantEntity.merchantId.ToString());

                    this.loadMerchantInfo();
                }
            }
        }

        /// <summary>
        /// 修改当前门店信息
        /// </summary>
        private void loadMerchantInfo()
        {
            try
            {
                // A missing or non-numeric gdc_start_number ends as 0 through the catch.
                UserConfig.gdcStartNumber = Convert.ToInt32(_iniFile.IniReadvalue("main", "gdc_start_number", "0"));

            }
            catch (Exception)
            {
                UserConfig.gdcStartNumber = 0;
            }

            string selectMerchantId = _iniFile.IniReadvalue("main", "select_merchant_id");
            // The INI lookup runs only when no store is selected yet, as at startup; after a
            // switch the chosen entity is kept as is.
            if (UserConfig.selectMerchantEntity == null)
            {
                foreach (MerchantEntity m in UserConfig.merchantList)
                {
                    if (m.merchantId.ToString() == selectMerchantId)
                    {
                        UserConfig.selectMerchantEntity = m;
                        break;
                    }
                }
            }
            // If the saved id matches no store, the first store is used and its id saved. With an
            // empty list the method alerts and returns before any socket or timer work.
            if (UserConfig.selectMerchantEntity == null && UserConfig.merchantList.Count > 0)
            {
                UserConfig.selectMerchantEntity = UserConfig.merchantList[0];
                _iniFile.IniWritevalue("main", "select_merchant_id", UserConfig.selectMerchantEntity.merchantId.ToString());
            }
            else if(UserConfig.selectMerchantEntity == null)
            {
                EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("MainForm_Not_Find_Store_Info"));
                return;
            }
            
            //
            UserConfig.languageList = apiService.getLanguageList(UserConfig.selectMerchantEntity.merchantId);
            // Codes and the en/zh ids are cleared first, so a language the store lacks stays 0.
            // merchantDefaultLangId is not cleared, so an empty list leaves its previous value.
            UserConfig.merchantDefaultLangCode = "";
            UserConfig.merchantZhLangId = 0;
            UserConfig.merchantEnLangId = 0;
            // The first entry becomes the default, and codes are matched case-insensitively. For
            // example, [zh-Hans id 3, en id 5] gives default zh-Hans/3, Zh id 3 and En id 5.
            foreach (LanguageEntity a in UserConfig.languageList)
            {
                if (UserConfig.merchantDefaultLangCode == "")
                {
                    UserConfig.merchantDefaultLangCode = a.code;
                    UserConfig.merchantDefaultLangId = a.id;
                }
                switch (a.code.ToLower())
                {
                    case "en":
                        UserConfig.merchantEnLangId = a.id;
                        break;
                    case "zh-hans":
                        UserConfig.merchantZhLangId = a.id;
                        break;
                }
            }

            label1.Text = UserConfig.selectMerchantEntity.merchantName;
            this.addLog(UserConfig.langRes.GetString("MainForm_Reload_Store_Info"));
            //
            if (webSocket != null)
            {
                // Detached before Close so that the old socket's close does not flip
                // isWebSocketConnected, the icon or the log for the connection about to be made.
                webSocket.Closed -= new EventHandler(WebSocket_Closed);
                webSocket.Close();
            }
            //
            string[] hostParts = System.Text.RegularExpressions.Regex.Split(RemoteApiService.serverHost, ":");
            string wsUrl = "wss";
            for (int i = 1; i < hostParts.Length; i++)
            {
                wsUrl = wsUrl + ":" + hostParts[i];
            }
            // Outer slashes are trimmed from both halves, so exactly one slash joins them. The
            // query carries the store id, client=Windows and the version.
            wsUrl = wsUrl.Trim(new char[] { '/' }) + "/" + apiService.WebSocketUrl.Trim(new char[] { '/' }) + "?merchantId=" + UserConfig.selectMerchantEntity.merchantId.ToString() + "&client=Windows&version=" + UserConfig.Version;

            Console.WriteLine("Websocket:" + wsUrl);
            webSocket = new WebSocket4Net.WebSocket(wsUrl);
            // The URL is always built starting with "wss", so this branch always runs and replaces
            // the first object with one pinned to TLS 1.2.
            if (wsUrl.StartsWith("wss:"))
            {
                webSocket = new WebSocket4Net.WebSocket(wsUrl, "", null, null, "", "", WebSocketVersion.None, null, System.Security.Authentication.SslProtocols.Tls12);
            }
            webSocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(WebSocket_Error);
            webSocket.Opened += new EventHandler(WebSocket_Opened);
            webSocket.Closed += new EventHandler(WebSocket_Closed);
            webSocket.MessageReceived += new EventHandler<WebSocket4Net.MessageReceivedEventArgs>(WebSocket_MessageReceived);
            // The library's own ping is off; liveness is kept by the timer's ImReceiveType 4
            // message every 30 seconds.
            webSocket.EnableAutoSendPing = false;
            webSocket.NoDelay = true;
            // 10485760 bytes is 10 MiB of receive buffer.
            webSocket.ReceiveBufferSize = 10485760;
            webSocket.Open();

            // The timer starts only after a store and socket exist; calling Start again after a
            // store switch keeps it running.
            timer1.Enabled = true;
            timer1.Start();

            // Loaded last, after the store id it depends on is final.
            this.loadLastSyncTime();
        }

        /// <summary>
        /// Only logs the error. It does not change isWebSocketConnected, so reconnecting depends on
        /// the Closed handler.
        /// </summary>
        private void WebSocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + e.ToString());
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "发生错误:" + e.Exception.Message);
            LogMsg l = UserConfig.getBaseLogMsg();
            l.content = "Websocket发生错误:" + e.ToString();
            UserConfig.globalSqlite.addLog("websocket", (int)LogType.ERROR, l);
        }

        /// <summary>
        /// Runs on a library thread. Every UI update doHandle triggers goes through the
        /// Invoke-based helpers.
        /// </summary>
        private void WebSocket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "收到消息:" + e.Message);
            Log.Write_Day("收到IM消息:" + e.Message);
            this.doHandle(e.Message);
        }

        /// <summary>
        /// Clearing the flag makes the next timer tick call Open, as long as the socket is neither
        /// connecting nor open.
        /// </summary>
        private void WebSocket_Closed(object sender, EventArgs e)
        {
            this.isWebSocketConnected = false;
            this.addLog(UserConfig.langRes.GetString("MainForm_WebSocket_Closed"));
            this.setNetwork(1);
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "连接断开");
            LogMsg l = UserConfig.getBaseLogMsg();
            l.content = "webSocket断开连接";
            UserConfig.globalSqlite.addLog("websocket", (int)LogType.ERROR, l);
        }

        /// <summary>
        /// Marks the connection up, shows image 0 and sends ImReceiveType 1 as the first message on
        /// the new connection.
        /// </summary>
        private void WebSocket_Opened(object sender, EventArgs e)
        {
            this.isWebSocketConnected = true;
            this.addLog(UserConfig.langRes.GetString("MainForm_WebSocket_Open_Success"));
            this.setNetwork(0);
            this.sendMsg("{\"ImReceiveType\":1}");
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "连接成功");

            LogMsg l = UserConfig.getBaseLogMsg();
            l.content = "webSocket连接成功";
            UserConfig.globalSqlite.addLog("websocket", (int)LogType.ERROR, l);
        }

        /// <summary>
        /// Locking on the socket object serializes sends from the UI timer and from socket-thread
        /// handlers that use the same socket.
        /// </summary>
        private void sendMsg(string msg)
        {
            lock (webSocket)
            {
                webSocket.Send(msg);
                Log.Write_Day("发送IM消息:" + msg);
            }
        }

        private delegate void setNetworkStatus(int type);
        /// <summary>
        /// Uses BeginInvoke so a socket-thread caller does not wait for the UI. Indexes beyond
        /// imageList1 are ignored.
        /// </summary>
        private void setNetwork(int type)
        {
            if (pictureBox1.InvokeRequired == true)
            {
                pictureBox1.BeginInvoke(new setNetworkStatus(setNetwork), new object[] { type });
            }
            else
            {
                if (type < imageList1.Images.Count)
                    pictureBox1.Image = imageList1.Images[type];
            }
        }

        private delegate void addLogHandler(string msg);
        private delegate void doVoidHandler();
        private delegate void onFormLoadHandler();
        /// <summary>
        /// Uses a blocking Invoke from other threads. New entries go on top, and the oldest are
        /// dropped from the bottom so no more than 1000 remain.
        /// </summary>
        private void addLog(string msg)
        {
            if (this.listView1.InvokeRequired)
            {
                this.listView1.Invoke(new addLogHandler(addLog), new object[] { msg });
            }
            else
            {
                ListViewItem li = new ListViewItem();
                li.Text = msg;
                li.SubItems.Add(DateTime.Now.ToString("MM-dd HH:mm:ss.fff"));

                this.listView1.Items.Insert(0, li);
                while (this.listView1.Items.Count > 1000)
                {
                    this.listView1.Items.RemoveAt(this.listView1.Items.Count - 1);
                }
                li.EnsureVisible();
            }
        }

        /// <summary>
        /// Runs once per second (Interval 1000) on the UI thread. A heartbeat tick does not count.
        /// With a heartbeat every 30 seconds, 60 counted ticks take about 62 seconds, so a pull
        /// goes out about once a minute and a task purge about every ten minutes.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            try
            {
                if (isWebSocketConnected == true)
                {
                    if ((DateTime.Now - this.lastSendWebSocket).TotalSeconds >= 30)
                    {
                        this.sendMsg("{\"ImReceiveType\":4}");
                        this.lastSendWebSocket = DateTime.Now;
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "发送心跳包");
                        // Each heartbeat also wakes the printer thread, so pending tasks are
                        // retried at least every 30 seconds even without new messages.
                        this._printerTaskThread.ResetEvent.Set();
                    }
                    else
                    {
                        _timerTickCount++;
                        if (_timerTickCount % 60 == 0)
                        {
                            this.sendSyncCmd();
                        }
                        if (_timerTickCount % 600 == 0)
                        {
                            try
                            {
                                UserConfig.globalSqlite.delOldPrintTask();
                            }
                            catch (Exception ex)
                            {
                                LogMsg l = UserConfig.getBaseLogMsg();
                                l.content = "清理过期历史任务时出错:" + ex.ToString();
                                UserConfig.globalSqlite.addLog("timer", (int)LogType.ERROR, l);
                            }
                        }
                    }
                }
                else
                {
                    // Open is called only when the socket is neither connecting nor open, so
                    // repeated ticks during a slow connect do not start a second attempt.
                    if (this.webSocket != null && (this.webSocket.State != WebSocketState.Connecting && this.webSocket.State != WebSocketState.Open))
                    {
                        this.webSocket.Open();
                    }
                }
                _runTimerTick++;
                // Every 17 ticks the online, GDC and print lists are reloaded, whatever the
                // connection state.
                if(_runTimerTick % 17 == 0)
                {
                    this.refreshOnlineList();
                    this.refreshGDCList();
                    this.loadPrintList();
                }
                if (_runTimerTick % 5 == 0)
                {
                    // Wakes the payment-check thread every 5 ticks, once it exists.
                    if (this._checkOrderPayThread != null)
                    {
                        this._checkOrderPayThread.ResetEvent.Set();
                    }
                }
                if (_runTimerTick % (60 * 60) == 0)
                {//每小时清理一次老的日志文件
                    Log.ClearOldLogFile(30);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the timer keeps running on the next tick.
                LogMsg l = UserConfig.getBaseLogMsg();
                l.content = "定时器执行出现错误:" + ex.ToString();
                UserConfig.globalSqlite.addLog("timer", (int)LogType.ERROR, l);
            }
        }

        /// <summary>
        /// 发送拉取订单的请求
        /// </summary>
        private void sendSyncCmd()
        {
            // ImReceiveType 100 carries the cursor. Order lists come back through the "101" case,
            // which may move the cursor or speed up the next pull.
            Dictionary<string, object> cmd = new Dictionary<string, object>();
            cmd.Add("ImReceiveType", 100);
            cmd.Add("client", "windows");
            cmd.Add("time", this._lastSyncTime);
            this.sendMsg(jsonSerial.Serialize(cmd));
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "轮询拉取订单");
            this.addLog(UserConfig.langRes.GetString("MainForm_Websocket_Timer_Load_Order"));
        }

        /// <summary>
        /// 处理收到的IM消息
        /// </summary>
        private void doHandle(string message)
        {
            // Text not wrapped in braces is read as a number, for example "1700" sets
            // serverLastTimeStamp to 1700. Text that does not parse, including empty text, is
            // ignored.
            if (!(message.StartsWith("{") && message.EndsWith("}")))
            {
                //不是json,什么都不管
                try
                {
                    this.serverLastTimeStamp = Convert.ToInt64(message);
                }
                catch { }
                return;
            }
            try
            {
                // A top-level JSON array yields null here, and the ContainsKey call then throws
                // into the outer catch.
                Dictionary<string, object> responseData = jsonSerial.DeserializeObject(message) as Dictionary<string, object>;
                if (!responseData.ContainsKey("type"))
                {
                    return;
                }
                // The value is compared as text, so a numeric 6 and a string "6" both match.
                switch(responseData["type"].ToString())
                {
                    case "6":
                        {
                            // 强制下单,将订单入库,通知同步订单[线上订单列表]
                            Dictionary<string, object> orderInfo = null;

                            if (responseData.ContainsKey("orderInfo"))
                            {
                                // orderInfo may come directly as an object, or as JSON text under
                                // data.orderInfo. In the nested form, only a string value is
                                // parsed; an object there is ignored.
                                orderInfo = responseData["orderInfo"] as Dictionary<string, object>;
                            }
                            else if (responseData.ContainsKey("data"))
                            {
                                Dictionary<string, object> tmpData = responseData["data"] as Dictionary<string, object>;
                                if (tmpData != null && tmpData.ContainsKey("orderInfo") && tmpData["orderInfo"].GetType() == typeof(string))
                                {
                                    orderInfo = jsonSerial.DeserializeObject(tmpData["orderInfo"].ToString().Trim()) as Dictionary<string, object>;
                                }
                            }
                            if (orderInfo != null)
                            {
                                // A single-order ImReceiveType 110 request is sent back for this
                                // id; the "101" case is the part that stores order lists.
                                long orderId = Convert.ToInt64(orderInfo["orderId"]);
                                ArrayList orderIdList = new ArrayList();
                                orderIdList.Add(orderId);//单个订单同步
                                Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
                                syncOrderCmd.Add("ImReceiveType", 110);
                                syncOrderCmd.Add("client", "windows");
                                syncOrderCmd.Add("orderIds", orderIdList);
                                this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
                                LogMsg l = UserConfig.getBaseLogMsg();
                                l.content = "[接单]请求立即同步定单:" + jsonSerial.Serialize(syncOrderCmd);
                                UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                            }
                            break;
                        }
                    case "8":
                        // 接收打印任务
                        if (_isAutoReceivePrint && responseData.ContainsKey("printIp")) {
                            Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
                            syncOrderCmd.Add("ImReceiveType", 2);
                            syncOrderCmd.Add("ImUnifiedTicket", 1);
                            
                            this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
                            LogMsg l = UserConfig.getBaseLogMsg();
                            l.content = "请求获取打印任务:" + jsonSerial.Serialize(syncOrderCmd);
                            UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                        }
                        break;
                    case "9":                        
                        if (responseData.ContainsKey("orderVO"))
                        {
                            // If orderVO is not an object, the cast yields null and the index
                            // throws into the outer catch.
                            long orderId = Convert.ToInt64((responseData["orderVO"] as Dictionary<string, object>)["orderId"]);
                            ArrayList orderIdList = new ArrayList();
                            orderIdList.Add(orderId);//单个订单同步
                            Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
                            syncOrderCmd.Add("ImReceiveType", 110);
                            syncOrderCmd.Add("client", "windows");
                            syncOrderCmd.Add("orderIds", orderIdList);
                            this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
                            LogMsg l = UserConfig.getBaseLogMsg();
                            l.content = "请求立即同步定单:" + jsonSerial.Serialize(syncOrderCmd);
                            UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                        }
                        break;
                    case "12":
                        if (responseData.ContainsKey("imBody")) {
                            // imBody is JSON text, and its orderInfo and printInfo are JSON text
                            // again, so each is parsed separately.
                            string imBodyStr = responseData["imBody"].ToString();
                            Dictionary<string, object> responseBody = jsonSerial.DeserializeObject(imBodyStr) as Dictionary<string,Object>;
                            // An orderId of 0 or less returns at once, skipping the list reload
                            // and the printer wake-up.
                            if (Convert.ToInt64(responseBody["orderId"]) > 0)
                            {
                                Dictionary<string, object> orderInfo = jsonSerial.DeserializeObject(responseBody["orderInfo"].ToString()) as Dictionary<string, object>;
                                Dictionary<string, object> printInfo = jsonSerial.DeserializeObject(responseBody["printInfo"].ToString()) as Dictionary<string, object>;
                                if (orderInfo != null && printInfo != null)
                                {
                                    try
                                    {
                                        //新增打印任务
                                        UserConfig.globalSqlite.addPrintTask(
                                               Convert.ToInt64(responseBody["orderId"]),
                                                orderInfo["orderSn"].ToString().Trim(),
                                                printInfo["printerIp"].ToString().Trim(),
                                                printInfo["name"].ToString().Trim(),
                                                Convert.ToInt64(responseBody["score"]),
                                                Convert.ToInt64(responseBody["schemeId"]),
                                                imBodyStr
                                            );
                                        // 需要返回接收到打印任务
                                        if (_isAutoACKPrinterTask)
                                        {
                                            // With auto-ACK on, the score is acknowledged as soon
                                            // as the task is queued. The print-ack handler then
                                            // sends nothing for it.
                                            Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
                                            syncOrderCmd.Add("ImReceiveType", 3);
                                            syncOrderCmd.Add("ImUnifiedTicket", 1);
                                            syncOrderCmd.Add("score", responseBody["score"]);
                                            syncOrderCmd.Add("memo", "WINDOWS端先接收打印任务，放到本地队列");
                                            this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
                                        }
                                        //
                                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "连接成功");
                                        LogMsg l = UserConfig.getBaseLogMsg();
                                        l.content = "WINDOWS端先接收打印任务，放到本地队列:" + responseBody["orderId"].ToString() + ":" + responseBody["score"].ToString();
                                        UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                                        //上报日志
                                        try
                                        {
                                            // The report has its own try, so a failed report is
                                            // logged without undoing the stored task or the
                                            // acknowledgement.
                                            apiService.ticketPrintLogCreate(
                                                Convert.ToInt64(responseBody["orderId"]),
                                                orderInfo["orderSn"].ToString().Trim(),
                                                printInfo["printerIp"].ToString().Trim(),
                                                Convert.ToInt32(orderInfo["orderType"]),
                                                Convert.ToInt32(responseBody["schemeId"]),
                                                printInfo["name"].ToString().Trim(),
                                                Convert.ToInt32(orderInfo["orderChannel"]),
                                                Convert.ToInt64(orderInfo["createTime"])
                                            );
                                        } catch (Exception Ex)
                                        {
                                            LogMsg l2 = UserConfig.getBaseLogMsg();
                                            l2.content = "上报打印日志:" + Ex.ToString();
                                            UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l2);
                                        }
                                    }
                                    catch (Exception Ex2)
                                    {
                                        // If storing the task throws, the acknowledgement and
                                        // report are skipped, but the log line, list reload and
                                        // printer wake-up below still run.
                                        LogMsg l = UserConfig.getBaseLogMsg();
                                        l.content = "接收打印任务时出错:" + Ex2.ToString();
                                        UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                                    }
                                    this.addLog(UserConfig.langRes.GetString("MainForm_Sync_Add_Print_Task") + ":" + printInfo["printerIp"].ToString().Trim());
                                }
                                this.loadPrintList();
                                // Wakes the printer thread so the new task is printed without
                                // waiting for the next heartbeat.
                                this._printerTaskThread.ResetEvent.Set();
                            }
                            else
                            {//orderId小于0 , 不需要处理
                                return;
                            }
                            
                        }
                        break;
                    case "101":
                        //请求拉取订单
                        if (responseData.ContainsKey("list"))
                        {
                            object list = responseData["list"];
                            // A list that is not a JSON array is ignored.
                            if (list is object[])
                            {
                                SyncOrder orderSyncTask = new SyncOrder();
                                ArrayList orderIdList = new ArrayList();
                                object[] orderGroupList = list as object[];
                                for (int idx = 0; idx < orderGroupList.Length; idx++)
                                {
                                    object orderInfo = orderGroupList[idx];
                                    //将订单数据直接存入SQLite
                                    long syncOrderOrderId = UserConfig.globalSqlite.syncOrder(orderInfo as Dictionary<string, object>);
                                    if (syncOrderOrderId > 0)
                                    {
                                        orderIdList.Add(syncOrderOrderId);

                                        decimal LocalId = UserConfig.globalSqlite.getLocalId(syncOrderOrderId);
                                        //执行到订单创建GDC
                                        orderSyncTask.syncOrder((long)LocalId);
                                        this.addLog(UserConfig.langRes.GetString("MainForm_Sync_Order_Success") + ":" + syncOrderOrderId.ToString());
                                    }
                                }
                                if (orderIdList.Count > 0) { 
                                    Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
                                    // ImReceiveType 105 reports back the ids just stored, and only
                                    // when there is at least one.
                                    syncOrderCmd.Add("ImReceiveType", 105);
                                    syncOrderCmd.Add("client", "windows");
                                    syncOrderCmd.Add("orderIds", orderIdList);
                                    this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
                                    LogMsg l = UserConfig.getBaseLogMsg();
                                    l.content = "同步完成回复:" + jsonSerial.Serialize(syncOrderCmd);
                                    UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
                                }                                     
                                //继续拉取下一个批次订单
                                if (orderIdList.Count >= 10)
                                {//继续拉取
                                    // A batch of 10 or more synced orders suggests more are
                                    // waiting. Setting the count to 57, on the UI thread where
                                    // timer1_Tick counts it, makes the next pull fire 3 counted
                                    // ticks later instead of about a minute, and the cursor stays
                                    // where it is.
                                    this.BeginInvoke(new doVoidHandler(delegate { this._timerTickCount = 57; }));
                                }
                                else
                                {
                                    // The cursor moves only on an empty batch that carries "time".
                                    // For example, a batch of 3 orders is stored and reported but
                                    // the cursor stays, so the next normal pull repeats it. When
                                    // that pull returns none with time T, the cursor becomes T and
                                    // is saved.
                                    if (orderIdList.Count == 0 && responseData.ContainsKey("time"))
                                    {
                                        this._lastSyncTime = responseData["time"].ToString();
                                        this.setLastSyncTime(this._lastSyncTime);
                                    }
                                }
                                //
                                this.refreshOnlineList();
                                this.refreshGDCList();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                this.addLog(UserConfig.langRes.GetString("MainForm_Websocket_Handler_Error") + ex.Message);
                LogMsg l = UserConfig.getBaseLogMsg();
                l.content = "处理IM消息错误:" + ex.ToString();
                UserConfig.globalSqlite.addLog("socketHandler", (int)LogType.ERROR, l);
            }
        }
        /// <summary>
        /// 加载线上订单列表
        /// </summary>
        private void loadOnlineList()
        {
            // Marshals to the UI thread with a blocking Invoke, so it is safe to call from the
            // socket thread.
            if (this.emiDataGrid1.InvokeRequired == true)
            {
                this.emiDataGrid1.Invoke(new doVoidHandler(loadOnlineList));
                return;
            }
            
            // Loads page 1 ordered by order_id, then restores the grid's saved filter.
            this.OnlineQa.DoSearch(this.emiDataGrid1, 1, false, "order_id", true, false);
            this.OnlineQa.AutoLoadFilter(this.emiDataGrid1);
        }
        /// <summary>
        /// 刷新线上订单列表
        /// </summary>
        private void refreshOnlineList()
        {
            if (this.emiDataGrid1.InvokeRequired == true)
            {
                this.emiDataGrid1.Invoke(new doVoidHandler(refreshOnlineList));
                return;
            }

            // Reruns the current filter. Going through OnlineQa applies the current store id
            // first.
            this.OnlineQa.LoadFilter(this.emiDataGrid1);
        }

        /// <summary>
        /// The single store condition, merchant_id = KeyWord. The adapter holds this object, so
        /// changing KeyWord changes the next query.
        /// </summary>
        QueryFind onLineOrderMerchant = new QueryFind();
        /// <summary>
        /// The adapter is built once. The store filter keyword is refreshed on every access, so a
        /// store switch changes the query without rebuilding the adapter. With no selected store
        /// it filters on store 0, so the list is empty.
        /// </summary>
        protected QueryAdapter OnlineQa
        {
            get
            {
                if (_onlineQa == null)
                {
                    _onlineQa = new QueryAdapter();
                    _onlineQa.GetPageSize = 100;
                    _onlineQa.GetIsTotal = false;
                    _onlineQa.GetKeyName = "id";
                    _onlineQa.GetTableName = "zbs_online_order";
                    _onlineQa.Columns = "*";
                    // Hooked so every loaded page gets the formatted createTime column that
                    // dataGridColoredTextBoxColumn6 shows.
                    _onlineQa.BeforeSetDataSorce += _onlineQa_BeforeSetDataSorce;
                    onLineOrderMerchant.ColumnName = "merchant_id";
                    onLineOrderMerchant.LJFF1 = "AND";
                    onLineOrderMerchant.Operation = "=";
                    _onlineQa.AddFind(onLineOrderMerchant);
                }
                onLineOrderMerchant.KeyWord = (UserConfig.selectMerchantEntity == null ? 0 : UserConfig.selectMerchantEntity.merchantId).ToString();
                return _onlineQa;

            }
           
        }

        /// <summary>
        /// 预处理
        /// </summary>
        /// <param name="ds"></param>
        private void _onlineQa_BeforeSetDataSorce(DataSet ds)
        {
            if (!ds.Tables["RETURNLIST"].Columns.Contains("createTime"))
                ds.Tables["RETURNLIST"].Columns.Add("createTime", typeof(string));
            foreach (DataRow drRow in ds.Tables["RETURNLIST"].Rows)
            {
                try
                {
                    // Dividing by 1000 turns milliseconds into seconds, for example 1500 gives
                    // "1.5". A row that fails conversion keeps an empty createTime.
                    drRow["createTime"] = Front.utils.Time.GetTime(Convert.ToString(Convert.ToDecimal(drRow["create_time"]) / 1000)).ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Custom searches are ignored; paging and refilter requests are passed on, sorted by
        /// order_id.
        /// </summary>
        private void emiDataGrid1_Query(object sender, EmicroWin.EmiDataGridQueryEventArgs e)
        {
            if (e.S_Type == SearchType.Custom)
                return;
            this.OnlineQa.DoSearch(this.emiDataGrid1, e.PageIndex, e.Refilter, "order_id", false);
        }

        private void emiDataGrid1_RowSelectChanged(object sender, EmicroWin.RowSelectedargs e)
        {
            // Both toolbar actions need a selected row, so they are enabled only while one is
            // selected.
            if (emiDataGrid1.SelectRow == null)
            {
                this.toolBarButton1.Enabled = false;
                this.toolBarButton2.Enabled = false;
            }
            else
            {
                this.toolBarButton1.Enabled = true;
                this.toolBarButton2.Enabled = true;
            }
        }

        private void loadGDCList()
        {
            if (this.emiDataGrid2.InvokeRequired == true)
            {
                this.emiDataGrid2.Invoke(new doVoidHandler(loadGDCList));
                return;
            }
            // When syncGdcDb returns false, the GDC grid is left as it is.
            if (!UserConfig.syncGdcDb())
            {
                return;
            }
            this.GDCQa.DoSearch(this.emiDataGrid2, 1, false, "RID", true, false);
            this.GDCQa.AutoLoadFilter(this.emiDataGrid2);
        }

        private void refreshGDCList()
        {
            if (this.emiDataGrid2.InvokeRequired == true)
            {
                this.emiDataGrid2.Invoke(new doVoidHandler(refreshGDCList));
                return;
            }
            if (!UserConfig.syncGdcDb())
            {
                return;
            }
            this.GDCQa.LoadFilter(this.emiDataGrid2);
        }

        /// <summary>
        /// Built once and pointed at the invoice table through MySqlQueryService. It has no store
        /// filter and no key name.
        /// </summary>
        protected QueryAdapter GDCQa
        {
            get
            {
                if (_GDCQa == null)
                {
                    this._GDCQa = new QueryAdapter();
                    this._GDCQa.GetPageSize = 100;
                    this._GDCQa.GetIsTotal = false;
                    this._GDCQa.GetTableName = "invoice";
                    this._GDCQa.Columns = "*";
                    this._GDCQa.QueryHandler = new Front.db.MySqlQueryService();
                }
                return _GDCQa;

            }
        }

        /// <summary>
        /// Same syncGdcDb check as the load and refresh paths, sorted by RID.
        /// </summary>
        private void emiDataGrid2_Query(object sender, EmicroWin.EmiDataGridQueryEventArgs e)
        {
            if (e.S_Type == SearchType.Custom)
                return;
            if (!UserConfig.syncGdcDb())
            {
                return;
            }
            this.GDCQa.DoSearch(this.emiDataGrid2, e.PageIndex, e.Refilter, "RID", false);
        }

        /// <summary>
        /// Handles the two online-grid actions. Re-sync uses the row's local "id", while reprint
        /// uses the server "order_id".
        /// </summary>
        private void emiDataGrid1_TheToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button == toolBarButton1)
            {
                //重新同步GDC单
                if (emiDataGrid1.SelectRow != null)
                {
                    try
                    {
                        syncOrder.syncOrder(Convert.ToInt64(emiDataGrid1.SelectRow["id"]));
                        EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("MainFrom_Toolbar_Sync_Success"), EmicroBobForm.Tip.ShowDock.Center);
                        // Only the GDC grid is reloaded after a successful re-sync; a failure
                        // shows the exception message instead.
                        this.refreshGDCList();
                    }
                    catch (Exception ex)
                    {
                        EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("MainForm_Toolbar_Sync_Error") + ":\r\n" + ex.Message, "Tips", EmicroBobForm.Tip.ShowDock.Center);
                    }
                }
            }
            else if (e.Button == toolBarButton2)
            {
                //重新打印
                if (emiDataGrid1.SelectRow != null)
                {
                    // When reDoPrint reports at least one task, nothing is fetched and the printer
                    // thread is only woken. Below 1, new tasks are built from the server's print
                    // schemes.
                    if (UserConfig.globalSqlite.reDoPrint(Convert.ToInt64(emiDataGrid1.SelectRow["order_id"])) < 1)
                    {
                        try
                        {
                            LogMsg l0 = UserConfig.getBaseLogMsg();
                            l0.content = "单击了重新打印:" + Convert.ToString(emiDataGrid1.SelectRow["order_id"]);
                            UserConfig.globalSqlite.addLog("rePrint", (int)LogType.ERROR, l0);

                            object[] reprintTaskList = apiService.getReprintTask(Convert.ToInt64(emiDataGrid1.SelectRow["order_id"]));
                                                       
                            if (reprintTaskList != null && reprintTaskList.Length > 0)
                            {

                                List<long> orderSchemeIdList = new List<long>();
                                Dictionary<string, Dictionary<string, object>> schemeIdObject = new Dictionary<string, Dictionary<string, object>>();
                                foreach (object printScheme in reprintTaskList)
                                {
                                    Dictionary<string, object> schemeEntity = printScheme as Dictionary<string, object>;
                                    // Only schemes with a non-blank printerIp are kept. A
                                    // duplicate id would throw on Add and end in the catch.
                                    if (schemeEntity != null && schemeEntity.ContainsKey("printerIp") && schemeEntity["printerIp"] != null && schemeEntity["printerIp"].ToString().Trim().Length > 0)
                                    {
                                        orderSchemeIdList.Add(Convert.ToInt64(schemeEntity["id"]));
                                        schemeIdObject.Add(Convert.ToString(schemeEntity["id"]), schemeEntity);
                                    }
                                }
                                object[] reprintCommandList = apiService.getReprintCommand(Convert.ToInt64(emiDataGrid1.SelectRow["order_id"]), orderSchemeIdList.ToArray());
                                DataSet orderDataSet = UserConfig.globalSqlite.getOrderById(Convert.ToInt64(emiDataGrid1.SelectRow["order_id"]));
                                // No task is added, and no tip shown, when the local order or the
                                // command list is empty.
                                if (orderDataSet.Tables.Count > 0 && orderDataSet.Tables[0].Rows.Count > 0 && reprintCommandList != null && reprintCommandList.Length > 0)
                                {
                                    Dictionary<string, object> orderInfo = jsonSerial.DeserializeObject(orderDataSet.Tables[0].Rows[0]["order_info_json"].ToString()) as Dictionary<string, object>;
                                    foreach (object schemeInfo in reprintCommandList)
                                    {
                                        if (schemeInfo is Dictionary<string, object>)
                                        {
                                            Dictionary<string, object> orderSchemCommand = schemeInfo as Dictionary<string, object>;
                                            // Each command is matched to its scheme by schemeId. A
                                            // command with no matching scheme throws into the
                                            // catch, and tasks added before it remain.
                                            Dictionary<string, object> schemeObject = schemeIdObject[Convert.ToString(orderSchemCommand["schemeId"])];
                                            //创建打印任务
                                            Dictionary<string, object> responseBody = new Dictionary<string, object>();
                                            // A score of -1 makes the print-ack handler skip the
                                            // server acknowledgement for these tasks.
                                            responseBody.Add("score", -1);
                                            responseBody.Add("orderId", emiDataGrid1.SelectRow["order_id"]);
                                            responseBody.Add("isLast", true);
                                            responseBody.Add("schemeId", schemeObject["id"]);
                                            responseBody.Add("type", 0);
                                            responseBody.Add("orderInfo", orderInfo);
                                            responseBody.Add("printInfo", schemeObject);
                                            responseBody.Add("orderTicketPrinterCommand", orderSchemCommand);
                                            //
                                            UserConfig.globalSqlite.addPrintTask(
                                                Convert.ToInt64(emiDataGrid1.SelectRow["order_id"]),
                                                orderDataSet.Tables[0].Rows[0]["order_sn"].ToString(),
                                                schemeObject["printerIp"].ToString(),
                                                schemeObject["name"].ToString(),
                                                -1,
                                                0,
                                                jsonSerial.Serialize(responseBody)
                                            );
                                        }
                                    }
                                    EmicroBobForm.Tip.Alter.Show("Reprint Success", 3);
                                }
                            }
                            else
                            {
                                // An empty or missing scheme list also ends with this tip, without
                                // adding a task.
                                EmicroBobForm.Tip.Alter.Show("Reprint Success", 3);
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            EmicroBobForm.Tip.Alter.Show("Reprint Error:" + ex.Message, 3);
                            LogMsg l = UserConfig.getBaseLogMsg();
                            l.content = "Reprint Error:" + ex.ToString();
                            UserConfig.globalSqlite.addLog("rePrint", (int)LogType.ERROR, l);
                        }
                    }
                    // The printer thread is woken whichever branch ran, including after an error.
                    this._printerTaskThread.ResetEvent.Set();
                }
            }
        }
        /// <summary>
        /// 加载打印任务列表
        /// </summary>
        private void loadPrintList()
        {
            if (this.emiListView1.InvokeRequired == true)
            {
                this.emiListView1.Invoke(new doVoidHandler(loadPrintList));
                return;
            }

            // Reloads the pending tasks from SQLite; the first table is bound to the list.
            DataSet ds = UserConfig.globalSqlite.getNeedPrintTask();

            this.emiListView1.DataSource = ds.Tables[0].DefaultView;
            this.emiColumnHeader3.Width = -2;
        }
        /// <summary>
        /// 初始化打印任务处理线程
        /// </summary>
        private void initPrintThread()
        {
            // Each thread is created once. The ack handler is attached before StartTask, so acks
            // from the first run reach it.
            if (this._printerTaskThread == null)
            {
                this._printerTaskThread = new Front.print.PrinterTaskThread();
                this._printerTaskThread.PrintAckEvent += new print.PrinterTaskThread.PrintAckHandler(this._printerTaskThread_PrintAckEvent);
                this._printerTaskThread.StartTask();

            }
            if (this._logUploadThread == null)
            {
                this._logUploadThread = new Front.print.LogUploadThread();
                this._logUploadThread.StartTask();
            }
        }

        /// <summary>
        /// Reloads the queue after each print. It sends ImReceiveType 3 only when auto-ACK is off
        /// and the score is above 0. For example, score 42 with auto-ACK off sends score 42; a
        /// reprint task's -1 sends nothing.
        /// </summary>
        private void _printerTaskThread_PrintAckEvent(Front.print.PrintAccessEvent e)
        {
            this.loadPrintList();
            if (this._isAutoACKPrinterTask || e.Score <= 0)
            {
                return;
            }
            Dictionary<string, object> syncOrderCmd = new Dictionary<string, object>();
            syncOrderCmd.Add("ImReceiveType", 3);
            syncOrderCmd.Add("ImUnifiedTicket", 1);
            syncOrderCmd.Add("score", e.Score);
            syncOrderCmd.Add("memo", "Windows端已完成打印");
            this.sendMsg(jsonSerial.Serialize(syncOrderCmd));
        }

        private PrinterTaskThread _printerTaskThread;
        private LogUploadThread _logUploadThread;

        private void button2_Click(object sender, EventArgs e)
        {
            // Clears the unprinted tasks in SQLite, then reloads the list so it shows the empty
            // queue.
            UserConfig.globalSqlite.clearPrint();
            this.loadPrintList();

            LogMsg l = UserConfig.getBaseLogMsg();
            l.content = "用户单击了清除未打印任务";
            UserConfig.globalSqlite.addLog("mainForm", (int)LogType.ERROR, l);
        }

        /// <summary>
        /// Shows each detail row of the selected GDC invoice, with Name0 and Name1 raw and as
        /// re-read from ISO-8859-1 and from Big5 into UTF-8, side by side. Any error is swallowed,
        /// and the text box stays hidden until the first success.
        /// </summary>
        private void emiDataGrid2_DoubleClick(object sender, EventArgs e)
        {
            if (emiDataGrid2.SelectRow != null)
            {
                try
                {
                    DataSet ds = syncOrder.getOrderDetail(Convert.ToInt64(emiDataGrid2.SelectRow["invNo"]));
                    richTextBox1.Visible = true;
                    richTextBox1.Text = "";
                    richTextBox1.AppendText("行数:" + ds.Tables[0].Rows.Count.ToString() + "\r\n");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        richTextBox1.AppendText(dr["OrderSeq"].ToString() +
                            "\tName0:" + dr["Name0"].ToString() + "\t[" +
                            StringUtil.ConvertISO88591ToEncoding(dr["Name0"].ToString(), Encoding.UTF8) +
                            "]\tBig5:\t[" + StringUtil.ConvertBig5ToEncoding(dr["Name0"].ToString(), Encoding.UTF8) + "]" +
                            "\tName1:" + dr["Name1"].ToString() + "\t[" +
                            StringUtil.ConvertISO88591ToEncoding(dr["Name1"].ToString(), Encoding.UTF8) +
                            "]\tBig5:\t[" + StringUtil.ConvertBig5ToEncoding(dr["Name1"].ToString(), Encoding.UTF8) + "]\t" +
                            "\r\n");
                    }
                }
                catch { }
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless an exit was requested, the close is cancelled and the window hidden. The
            // socket, timer and threads keep running, and the tray icon can show the window again.
            if (!this._canCloseForm)
            {
                e.Cancel = true;
                this.Hide();
                return;
            }
            //关闭线程
            if (this._printerTaskThread != null)
            {
                // The threads are stopped only on a real close.
                this._printerTaskThread.StopTask();
            }
            if (this._checkOrderPayThread != null)
            {
                this._checkOrderPayThread.StopTask();
            }
            if (this._logUploadThread != null)
            {
                this._logUploadThread.StopTask();
            }
        }

        /// <summary>
        /// Woken by the timer every 5 ticks; stopped in FormClosing.
        /// </summary>
        CheckOrderPayThread _checkOrderPayThread; //订单检查线程

        private void initCheckOrderPayThread()
        {
            // Created once, so later calls do nothing.
            if (this._checkOrderPayThread == null)
            {
                this._checkOrderPayThread = new CheckOrderPayThread();
                this._checkOrderPayThread.StartTask();
            }

        }

        #endregion

        /// <summary>
        /// 退出程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag must be set before Close, so FormClosing stops the threads instead of
            // hiding the window.
            this._canCloseForm = true;
            this.Close();
        }

        /// <summary>
        /// 显示界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reached from the tray menu and from a double-click on the tray icon; it shows the
            // window hidden by FormClosing.
            this.Show();
        }

        private void emiDataGrid2_TheToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {

        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which holds the timer, image lists, tray icon and
            // context menu.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. timer1 gets a 1000 ms interval but is started only by loadMerchantInfo.
        /// Both checkboxes and the re-sync button start hidden. imageList1 keys index 0 as
        /// "NetWork-Yes.png" and 1 as "NetWork-No.png", the two indexes setNetwork uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.emiListView1 = new EmicroWin.EmiListView();
            this.emiColumnHeader3 = new EmicroWin.EmiColumnHeader();
            this.emiColumnHeader1 = new EmicroWin.EmiColumnHeader();
            this.emiColumnHeader2 = new EmicroWin.EmiColumnHeader();
            this.emiColumnHeader4 = new EmicroWin.EmiColumnHeader();
            this.panel7 = new System.Windows.Forms.Panel();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.emiDataGrid2 = new EmicroWin.EmiDataGrid();
            this.dataGridColoredTextBoxColumn11 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn8 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn9 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn10 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn12 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.collapsibleSplitter1 = new NJFLib.Controls.CollapsibleSplitter();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.emiDataGrid1 = new EmicroWin.EmiDataGrid();
            this.dataGridColoredTextBoxColumn2 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn7 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn1 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn3 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn4 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn5 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn6 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.dataGridColoredTextBoxColumn13 = new EmicroWin.DataGridColoredTextBoxColumn();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.panel5 = new System.Windows.Forms.Panel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel5.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox4);
            this.groupBox1.Controls.Add(this.panel7);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(204, 729);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.button2);
            this.groupBox4.Controls.Add(this.emiListView1);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Location = new System.Drawing.Point(2, 219);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox4.Size = new System.Drawing.Size(200, 411);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "打印队列";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(140, 4);
            this.button2.Margin = new System.Windows.Forms.Padding(2);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(58, 22);
            this.button2.TabIndex = 1;
            this.button2.Text = "Clear";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // emiListView1
            // 
            this.emiListView1.AddHeight = 2;
            this.emiListView1.DataSource = null;
            this.emiListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.emiListView1.IsDefaultDrawTitle = false;
            this.emiListView1.IsOwerDrawItem = false;
            this.emiListView1.IsOwerDrawTitle = false;
            this.emiListView1.IsUseNewEvent = false;
            this.emiListView1.Location = new System.Drawing.Point(2, 16);
            this.emiListView1.Margin = new System.Windows.Forms.Padding(2);
            this.emiListView1.Name = "emiListView1";
            this.emiListView1.Size = new System.Drawing.Size(196, 393);
            this.emiListView1.TabIndex = 0;
            this.emiListView1.TheColumns.AddRange(new EmicroWin.EmiColumnHeader[] {
            this.emiColumnHeader3,
            this.emiColumnHeader1,
            this.emiColumnHeader2,
            this.emiColumnHeader4});
            this.emiListView1.TitleColor1 = System.Drawing.Color.FromArgb(150, 150, 200);
            this.emiListView1.TitleColor2 = System.Drawing.Color.FromArgb(192, 192, 255);
            this.emiListView1.UseCompatibleStateImageBehavior = false;
            // 
            // emiColumnHeader3
            // 
            this.emiColumnHeader3.ColumnFormat = null;
            this.emiColumnHeader3.DataField = "order_id";
            this.emiColumnHeader3.DataFormatColumns = null;
            this.emiColumnHeader3.DisplayIndex = 0;
            this.emiColumnHeader3.Text = "订单";
            this.emiColumnHeader3.TotalType = EmicroWin.TotalType.None;
            // 
            // emiColumnHeader1
            // 
            this.emiColumnHeader1.ColumnFormat = null;
            this.emiColumnHeader1.DataField = "printer_ip";
            this.emiColumnHeader1.DataFormatColumns = null;
            this.emiColumnHeader1.DisplayIndex = 1;
            this.emiColumnHeader1.Text = "打印机IP";
            this.emiColumnHeader1.TotalType = EmicroWin.TotalType.None;
            // 
            // emiColumnHeader2
            // 
            this.emiColumnHeader2.ColumnFormat = null;
            this.emiColumnHeader2.DataField = "name";
            this.emiColumnHeader2.DataFormatColumns = null;
            this.emiColumnHeader2.DisplayIndex = 2;
            this.emiColumnHeader2.Text = "标签名称";
            this.emiColumnHeader2.TotalType = EmicroWin.TotalType.None;
            // 
            // emiColumnHeader4
            // 
            this.emiColumnHeader4.ColumnFormat = null;
            this.emiColumnHeader4.DataField = "printer_last_error";
            this.emiColumnHeader4.DataFormatColumns = null;
            this.emiColumnHeader4.DisplayIndex = 3;
            this.emiColumnHeader4.Text = "错误信息";
            this.emiColumnHeader4.TotalType = EmicroWin.TotalType.None;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.checkBox2);
            this.panel7.Controls.Add(this.checkBox1);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(2, 103);
            this.panel7.Margin = new System.Windows.Forms.Padding(2);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(200, 116);
            this.panel7.TabIndex = 2;
            // 
            // checkBox2
            // 
            this.checkBox2.Location = new System.Drawing.Point(20, 44);
            this.checkBox2.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(168, 24);
            this.checkBox2.TabIndex = 1;
            this.checkBox2.Text = "立即完成打印方案";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.Visible = false;
            this.checkBox2.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(20, 11);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(168, 24);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "自动接收打印任务";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            this.checkBox1.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(2, 630);
            this.panel3.Margin = new System.Windows.Forms.Padding(2);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(200, 97);
            this.panel3.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(56, 8);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(85, 86);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(2, 16);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(200, 87);
            this.panel2.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Arial Narrow", 16F);
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 59);
            this.label1.TabIndex = 0;
            this.label1.Text = "当前店铺";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.button1);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel4.Location = new System.Drawing.Point(0, 59);
            this.panel4.Margin = new System.Windows.Forms.Padding(2);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(200, 28);
            this.panel4.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(129, 4);
            this.button1.Margin = new System.Windows.Forms.Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(65, 19);
            this.button1.TabIndex = 0;
            this.button1.Text = "切换";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel6);
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(204, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(804, 729);
            this.panel1.TabIndex = 1;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.groupBox3);
            this.panel6.Controls.Add(this.collapsibleSplitter1);
            this.panel6.Controls.Add(this.groupBox2);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Margin = new System.Windows.Forms.Padding(2);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(464, 729);
            this.panel6.TabIndex = 1;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.emiDataGrid2);
            this.groupBox3.Controls.Add(this.richTextBox1);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(0, 266);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox3.Size = new System.Drawing.Size(464, 463);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "GDC订单";
            // 
            // emiDataGrid2
            // 
            this.emiDataGrid2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.emiDataGrid2.CanAdd = false;
            this.emiDataGrid2.CanDelete = false;
            this.emiDataGrid2.CanEdit = false;
            this.emiDataGrid2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.emiDataGrid2.GridText = "GDC订单列表";
            this.emiDataGrid2.GridTextVisable = true;
            this.emiDataGrid2.IsCanMoreSelect = false;
            this.emiDataGrid2.Location = new System.Drawing.Point(2, 16);
            this.emiDataGrid2.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid2.Name = "emiDataGrid2";
            this.emiDataGrid2.OtherFindsxml = "";
            this.emiDataGrid2.Size = new System.Drawing.Size(460, 349);
            this.emiDataGrid2.TabIndex = 0;
            this.emiDataGrid2.TheCounter.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
            this.emiDataGrid2.TheCounter.Dock = System.Windows.Forms.DockStyle.Left;
            this.emiDataGrid2.TheCounter.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid2.TheCounter.Location = new System.Drawing.Point(2, 1);
            this.emiDataGrid2.TheCounter.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid2.TheCounter.Name = "thecounter";
            this.emiDataGrid2.TheCounter.TabIndex = 300;
            this.emiDataGrid2.TheFilter.AllowAdvancedSearch = false;
            this.emiDataGrid2.TheFilter.ANDORX = false;
            this.emiDataGrid2.TheFilter.combo1 = 0;
            this.emiDataGrid2.TheFilter.comboop = 1;
            this.emiDataGrid2.TheFilter.comboop2 = 0;
            this.emiDataGrid2.TheFilter.Dock = System.Windows.Forms.DockStyle.Right;
            this.emiDataGrid2.TheFilter.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid2.TheFilter.LJFFCX = true;
            this.emiDataGrid2.TheFilter.Location = new System.Drawing.Point(-838, 1);
            this.emiDataGrid2.TheFilter.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid2.TheFilter.myRefilter = false;
            this.emiDataGrid2.TheFilter.Name = "thefilter";
            this.emiDataGrid2.TheFilter.SearchButtonText = "查询";
            this.emiDataGrid2.TheFilter.SearchColumnDropWidth = 150;
            this.emiDataGrid2.TheFilter.SearchKeyWordDropWidth = 150;
            this.emiDataGrid2.TheFilter.ShowAdvanceType = EmicroWin.AdvanceShowType.Default;
            this.emiDataGrid2.TheFilter.TabIndex = 100;
            this.emiDataGrid2.ThePager.Dock = System.Windows.Forms.DockStyle.Left;
            this.emiDataGrid2.ThePager.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid2.ThePager.HideNoPage = true;
            this.emiDataGrid2.ThePager.Location = new System.Drawing.Point(11, 0);
            this.emiDataGrid2.ThePager.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid2.ThePager.Name = "thepager";
            this.emiDataGrid2.ThePager.TabIndex = 200;
            this.emiDataGrid2.ThePanelSize = new System.Drawing.Size(460, 26);
            this.emiDataGrid2.TheTableStyle.AllowSorting = false;
            this.emiDataGrid2.TheTableStyle.AlternatingBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.emiDataGrid2.TheTableStyle.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.emiDataGrid2.TheTableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridColoredTextBoxColumn11,
            this.dataGridColoredTextBoxColumn8,
            this.dataGridColoredTextBoxColumn9,
            this.dataGridColoredTextBoxColumn10,
            this.dataGridColoredTextBoxColumn12});
            this.emiDataGrid2.TheTableStyle.GridLineColor = System.Drawing.Color.Gray;
            this.emiDataGrid2.TheTableStyle.HeaderBackColor = System.Drawing.Color.FromArgb(255, 192, 255);
            this.emiDataGrid2.TheTableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.emiDataGrid2.TheTableStyle.MappingName = "TableName";
            this.emiDataGrid2.TheTableStyle.PreferredRowHeight = 20;
            this.emiDataGrid2.TheTableStyle.RowHeaderWidth = 20;
            this.emiDataGrid2.TheToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.emiDataGrid2.TheToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButton3});
            this.emiDataGrid2.TheToolBar.ButtonSize = new System.Drawing.Size(31, 35);
            this.emiDataGrid2.TheToolBar.Divider = false;
            this.emiDataGrid2.TheToolBar.DropDownArrows = true;
            this.emiDataGrid2.TheToolBar.Location = new System.Drawing.Point(0, 0);
            this.emiDataGrid2.TheToolBar.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid2.TheToolBar.Name = "gToolBar1";
            this.emiDataGrid2.TheToolBar.ShowToolTips = true;
            this.emiDataGrid2.TheToolBar.Size = new System.Drawing.Size(460, 39);
            this.emiDataGrid2.TheToolBar.TabIndex = 200;
            this.emiDataGrid2.TheToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.emiDataGrid2_TheToolBar_ButtonClick);
            this.emiDataGrid2.ToolBarVisable = false;
            this.emiDataGrid2.TopBackColor = System.Drawing.Color.LightSteelBlue;
            this.emiDataGrid2.TopPanelFont = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid2.TopVisable = true;
            this.emiDataGrid2.Query += new EmicroWin.EmiDataGridQueryHeader(this.emiDataGrid2_Query);
            // 
            // dataGridColoredTextBoxColumn11
            // 
            this.dataGridColoredTextBoxColumn11.CanMerage = false;
            this.dataGridColoredTextBoxColumn11.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn11.Format = "";
            this.dataGridColoredTextBoxColumn11.FormatInfo = null;
            this.dataGridColoredTextBoxColumn11.HeaderText = "类型";
            this.dataGridColoredTextBoxColumn11.MappingName = "TypeName0";
            this.dataGridColoredTextBoxColumn11.NullText = "";
            this.dataGridColoredTextBoxColumn11.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn11.Width = 75;
            // 
            // dataGridColoredTextBoxColumn8
            // 
            this.dataGridColoredTextBoxColumn8.CanMerage = false;
            this.dataGridColoredTextBoxColumn8.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn8.Format = "";
            this.dataGridColoredTextBoxColumn8.FormatInfo = null;
            this.dataGridColoredTextBoxColumn8.HeaderText = "invno";
            this.dataGridColoredTextBoxColumn8.MappingName = "invno";
            this.dataGridColoredTextBoxColumn8.NullText = "";
            this.dataGridColoredTextBoxColumn8.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn8.Width = 75;
            // 
            // dataGridColoredTextBoxColumn9
            // 
            this.dataGridColoredTextBoxColumn9.CanMerage = false;
            this.dataGridColoredTextBoxColumn9.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn9.Format = "";
            this.dataGridColoredTextBoxColumn9.FormatInfo = null;
            this.dataGridColoredTextBoxColumn9.HeaderText = "invDate";
            this.dataGridColoredTextBoxColumn9.MappingName = "invDate";
            this.dataGridColoredTextBoxColumn9.NullText = "";
            this.dataGridColoredTextBoxColumn9.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn9.Width = 75;
            // 
            // dataGridColoredTextBoxColumn10
            // 
            this.dataGridColoredTextBoxColumn10.CanMerage = false;
            this.dataGridColoredTextBoxColumn10.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn10.Format = "";
            this.dataGridColoredTextBoxColumn10.FormatInfo = null;
            this.dataGridColoredTextBoxColumn10.HeaderText = "invTime";
            this.dataGridColoredTextBoxColumn10.MappingName = "invTime";
            this.dataGridColoredTextBoxColumn10.NullText = "";
            this.dataGridColoredTextBoxColumn10.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn10.Width = 75;
            // 
            // dataGridColoredTextBoxColumn12
            // 
            this.dataGridColoredTextBoxColumn12.CanMerage = false;
            this.dataGridColoredTextBoxColumn12.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn12.Format = "";
            this.dataGridColoredTextBoxColumn12.FormatInfo = null;
            this.dataGridColoredTextBoxColumn12.HeaderText = "总金额";
            this.dataGridColoredTextBoxColumn12.MappingName = "InvTotal";
            this.dataGridColoredTextBoxColumn12.NullText = "";
            this.dataGridColoredTextBoxColumn12.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn12.Width = 75;
            // 
            // collapsibleSplitter1
            // 
            this.collapsibleSplitter1.AnimationDelay = 20;
            this.collapsibleSplitter1.AnimationStep = 20;
            this.collapsibleSplitter1.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.collapsibleSplitter1.ControlToHide = this.groupBox2;
            this.collapsibleSplitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.collapsibleSplitter1.ExpandParentForm = false;
            this.collapsibleSplitter1.Location = new System.Drawing.Point(0, 258);
            this.collapsibleSplitter1.Margin = new System.Windows.Forms.Padding(2);
            this.collapsibleSplitter1.Name = "collapsibleSplitter1";
            this.collapsibleSplitter1.TabIndex = 2;
            this.collapsibleSplitter1.TabStop = false;
            this.collapsibleSplitter1.UseAnimations = false;
            this.collapsibleSplitter1.VisualStyle = NJFLib.Controls.VisualStyles.Mozilla;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.emiDataGrid1);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(464, 258);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            // 
            // emiDataGrid1
            // 
            this.emiDataGrid1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.emiDataGrid1.CanAdd = false;
            this.emiDataGrid1.CanDelete = false;
            this.emiDataGrid1.CanEdit = false;
            this.emiDataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.emiDataGrid1.GridText = "线上订单";
            this.emiDataGrid1.GridTextVisable = true;
            this.emiDataGrid1.IsCanMoreSelect = false;
            this.emiDataGrid1.Location = new System.Drawing.Point(2, 16);
            this.emiDataGrid1.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid1.Name = "emiDataGrid1";
            this.emiDataGrid1.OtherFindsxml = "";
            this.emiDataGrid1.Size = new System.Drawing.Size(460, 240);
            this.emiDataGrid1.TabIndex = 0;
            this.emiDataGrid1.TheCounter.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
            this.emiDataGrid1.TheCounter.Dock = System.Windows.Forms.DockStyle.Left;
            this.emiDataGrid1.TheCounter.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid1.TheCounter.Location = new System.Drawing.Point(2, 1);
            this.emiDataGrid1.TheCounter.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid1.TheCounter.Name = "thecounter";
            this.emiDataGrid1.TheCounter.TabIndex = 300;
            this.emiDataGrid1.TheFilter.AllowAdvancedSearch = false;
            this.emiDataGrid1.TheFilter.ANDORX = false;
            this.emiDataGrid1.TheFilter.combo1 = 0;
            this.emiDataGrid1.TheFilter.comboop = 1;
            this.emiDataGrid1.TheFilter.comboop2 = 0;
            this.emiDataGrid1.TheFilter.Dock = System.Windows.Forms.DockStyle.Right;
            this.emiDataGrid1.TheFilter.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid1.TheFilter.LJFFCX = true;
            this.emiDataGrid1.TheFilter.Location = new System.Drawing.Point(-838, 1);
            this.emiDataGrid1.TheFilter.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid1.TheFilter.myRefilter = false;
            this.emiDataGrid1.TheFilter.Name = "thefilter";
            this.emiDataGrid1.TheFilter.SearchButtonText = "查询";
            this.emiDataGrid1.TheFilter.SearchColumnDropWidth = 150;
            this.emiDataGrid1.TheFilter.SearchKeyWordDropWidth = 150;
            this.emiDataGrid1.TheFilter.ShowAdvanceType = EmicroWin.AdvanceShowType.Default;
            this.emiDataGrid1.TheFilter.TabIndex = 100;
            this.emiDataGrid1.ThePager.Dock = System.Windows.Forms.DockStyle.Left;
            this.emiDataGrid1.ThePager.Font = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid1.ThePager.HideNoPage = true;
            this.emiDataGrid1.ThePager.Location = new System.Drawing.Point(11, 0);
            this.emiDataGrid1.ThePager.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid1.ThePager.Name = "thepager";
            this.emiDataGrid1.ThePager.TabIndex = 200;
            this.emiDataGrid1.ThePanelSize = new System.Drawing.Size(460, 26);
            this.emiDataGrid1.TheTableStyle.AllowSorting = false;
            this.emiDataGrid1.TheTableStyle.AlternatingBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.emiDataGrid1.TheTableStyle.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.emiDataGrid1.TheTableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridColoredTextBoxColumn2,
            this.dataGridColoredTextBoxColumn7,
            this.dataGridColoredTextBoxColumn1,
            this.dataGridColoredTextBoxColumn3,
            this.dataGridColoredTextBoxColumn4,
            this.dataGridColoredTextBoxColumn5,
            this.dataGridColoredTextBoxColumn6,
            this.dataGridColoredTextBoxColumn13});
            this.emiDataGrid1.TheTableStyle.GridLineColor = System.Drawing.Color.Gray;
            this.emiDataGrid1.TheTableStyle.HeaderBackColor = System.Drawing.Color.FromArgb(255, 192, 255);
            this.emiDataGrid1.TheTableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.emiDataGrid1.TheTableStyle.MappingName = "TableName";
            this.emiDataGrid1.TheTableStyle.PreferredRowHeight = 20;
            this.emiDataGrid1.TheTableStyle.RowHeaderWidth = 20;
            this.emiDataGrid1.TheToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.emiDataGrid1.TheToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButton1,
            this.toolBarButton2});
            this.emiDataGrid1.TheToolBar.ButtonSize = new System.Drawing.Size(71, 83);
            this.emiDataGrid1.TheToolBar.Divider = false;
            this.emiDataGrid1.TheToolBar.DropDownArrows = true;
            this.emiDataGrid1.TheToolBar.ImageList = this.imageList2;
            this.emiDataGrid1.TheToolBar.Location = new System.Drawing.Point(0, 0);
            this.emiDataGrid1.TheToolBar.Margin = new System.Windows.Forms.Padding(2);
            this.emiDataGrid1.TheToolBar.Name = "gToolBar1";
            this.emiDataGrid1.TheToolBar.ShowToolTips = true;
            this.emiDataGrid1.TheToolBar.Size = new System.Drawing.Size(460, 87);
            this.emiDataGrid1.TheToolBar.TabIndex = 200;
            this.emiDataGrid1.TheToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.emiDataGrid1_TheToolBar_ButtonClick);
            this.emiDataGrid1.ToolBarVisable = true;
            this.emiDataGrid1.TopBackColor = System.Drawing.Color.LightSteelBlue;
            this.emiDataGrid1.TopPanelFont = new System.Drawing.Font("Arial Narrow", 9F);
            this.emiDataGrid1.TopVisable = true;
            this.emiDataGrid1.Query += new EmicroWin.EmiDataGridQueryHeader(this.emiDataGrid1_Query);
            this.emiDataGrid1.RowSelectChanged += new EmicroWin.DataGridRowSelected(this.emiDataGrid1_RowSelectChanged);
            // 
            // dataGridColoredTextBoxColumn2
            // 
            this.dataGridColoredTextBoxColumn2.CanMerage = false;
            this.dataGridColoredTextBoxColumn2.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn2.Format = "";
            this.dataGridColoredTextBoxColumn2.FormatInfo = null;
            this.dataGridColoredTextBoxColumn2.HeaderText = "订单序号";
            this.dataGridColoredTextBoxColumn2.MappingName = "order_sn";
            this.dataGridColoredTextBoxColumn2.NullText = "";
            this.dataGridColoredTextBoxColumn2.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn2.Width = 75;
            // 
            // dataGridColoredTextBoxColumn7
            // 
            this.dataGridColoredTextBoxColumn7.CanMerage = false;
            this.dataGridColoredTextBoxColumn7.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn7.Format = "";
            this.dataGridColoredTextBoxColumn7.FormatInfo = null;
            this.dataGridColoredTextBoxColumn7.HeaderText = "GDC单号";
            this.dataGridColoredTextBoxColumn7.MappingName = "gdc_sn";
            this.dataGridColoredTextBoxColumn7.NullText = "";
            this.dataGridColoredTextBoxColumn7.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn7.Width = 75;
            // 
            // dataGridColoredTextBoxColumn1
            // 
            this.dataGridColoredTextBoxColumn1.CanMerage = false;
            this.dataGridColoredTextBoxColumn1.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn1.Format = "";
            this.dataGridColoredTextBoxColumn1.FormatInfo = null;
            this.dataGridColoredTextBoxColumn1.HeaderText = "订单ID";
            this.dataGridColoredTextBoxColumn1.MappingName = "order_id";
            this.dataGridColoredTextBoxColumn1.NullText = "";
            this.dataGridColoredTextBoxColumn1.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn1.Width = 75;
            // 
            // dataGridColoredTextBoxColumn3
            // 
            this.dataGridColoredTextBoxColumn3.CanMerage = false;
            this.dataGridColoredTextBoxColumn3.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn3.Format = "";
            this.dataGridColoredTextBoxColumn3.FormatInfo = null;
            this.dataGridColoredTextBoxColumn3.HeaderText = "手机号";
            this.dataGridColoredTextBoxColumn3.MappingName = "mobile";
            this.dataGridColoredTextBoxColumn3.NullText = "";
            this.dataGridColoredTextBoxColumn3.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn3.Width = 75;
            // 
            // dataGridColoredTextBoxColumn4
            // 
            this.dataGridColoredTextBoxColumn4.CanMerage = false;
            this.dataGridColoredTextBoxColumn4.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn4.Format = "";
            this.dataGridColoredTextBoxColumn4.FormatInfo = null;
            this.dataGridColoredTextBoxColumn4.HeaderText = "菜品";
            this.dataGridColoredTextBoxColumn4.MappingName = "meal_name";
            this.dataGridColoredTextBoxColumn4.NullText = "";
            this.dataGridColoredTextBoxColumn4.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn4.Width = 75;
            // 
            // dataGridColoredTextBoxColumn5
            // 
            this.dataGridColoredTextBoxColumn5.CanMerage = false;
            this.dataGridColoredTextBoxColumn5.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn5.Format = "";
            this.dataGridColoredTextBoxColumn5.FormatInfo = null;
            this.dataGridColoredTextBoxColumn5.HeaderText = "单号";
            this.dataGridColoredTextBoxColumn5.MappingName = "ticket_num";
            this.dataGridColoredTextBoxColumn5.NullText = "";
            this.dataGridColoredTextBoxColumn5.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn5.Width = 75;
            // 
            // dataGridColoredTextBoxColumn6
            // 
            this.dataGridColoredTextBoxColumn6.CanMerage = false;
            this.dataGridColoredTextBoxColumn6.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn6.Format = "";
            this.dataGridColoredTextBoxColumn6.FormatInfo = null;
            this.dataGridColoredTextBoxColumn6.HeaderText = "创建时间";
            this.dataGridColoredTextBoxColumn6.MappingName = "createTime";
            this.dataGridColoredTextBoxColumn6.NullText = "";
            this.dataGridColoredTextBoxColumn6.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn6.Width = 75;
            // 
            // dataGridColoredTextBoxColumn13
            // 
            this.dataGridColoredTextBoxColumn13.CanMerage = false;
            this.dataGridColoredTextBoxColumn13.DrawLineType = System.Drawing.StringAlignment.Near;
            this.dataGridColoredTextBoxColumn13.Format = "";
            this.dataGridColoredTextBoxColumn13.FormatInfo = null;
            this.dataGridColoredTextBoxColumn13.HeaderText = "总金额";
            this.dataGridColoredTextBoxColumn13.MappingName = "total_amount";
            this.dataGridColoredTextBoxColumn13.NullText = "";
            this.dataGridColoredTextBoxColumn13.TotalType = EmicroWin.TotalType.None;
            this.dataGridColoredTextBoxColumn13.Width = 75;
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.ImageIndex = 0;
            this.toolBarButton1.Name = "toolBarButton1";
            this.toolBarButton1.Text = "同步GDC";
            this.toolBarButton1.Visible = false;
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.ImageIndex = 1;
            this.toolBarButton2.Name = "toolBarButton2";
            this.toolBarButton2.Text = "重新打印";
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "Order-Sync.png");
            this.imageList2.Images.SetKeyName(1, "Order-Print.png");
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.listView1);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel5.Location = new System.Drawing.Point(464, 0);
            this.panel5.Margin = new System.Windows.Forms.Padding(2);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(340, 729);
            this.panel5.TabIndex = 0;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Margin = new System.Windows.Forms.Padding(2);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(340, 729);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "日志";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "时间";
            this.columnHeader2.Width = 260;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "NetWork-Yes.png");
            this.imageList1.Images.SetKeyName(1, "NetWork-No.png");
            this.imageList1.Images.SetKeyName(2, "Order-Sync.png");
            this.imageList1.Images.SetKeyName(3, "Order-Print.png");
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipText = "Front-GDC Linked";
            this.notifyIcon1.BalloonTipTitle = "Front-GDC Linked";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Front-GDC Linked";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.showToolStripMenuItem_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(108, 48);
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.showToolStripMenuItem.Text = "Show";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.showToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.richTextBox1.Location = new System.Drawing.Point(2, 365);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(460, 96);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            this.richTextBox1.Visible = false;
            // 
            // toolBarButton3
            // 
            this.toolBarButton3.Name = "toolBarButton3";
            this.toolBarButton3.Text = "查看";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Talsatix";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Indexes 0 and 1 are the connected and disconnected icons chosen by setNetwork and
        /// MainForm_Load.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        /// <summary>
        /// One-second UI timer that drives heartbeats, pulls, reconnects and refreshes.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private NJFLib.Controls.CollapsibleSplitter collapsibleSplitter1;
        private EmicroWin.EmiDataGrid emiDataGrid1;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn1;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn2;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn3;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn4;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn5;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn6;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn7;
        private EmicroWin.EmiDataGrid emiDataGrid2;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn8;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn9;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn10;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn11;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn12;
        /// <summary>
        /// Re-sync button; the designer hides it and the constructor shows it again.
        /// </summary>
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.ToolBarButton toolBarButton2;
        private EmicroWin.DataGridColoredTextBoxColumn dataGridColoredTextBoxColumn13;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.GroupBox groupBox4;
        private EmicroWin.EmiListView emiListView1;
        private EmicroWin.EmiColumnHeader emiColumnHeader1;
        private EmicroWin.EmiColumnHeader emiColumnHeader2;
        private EmicroWin.EmiColumnHeader emiColumnHeader3;
        private EmicroWin.EmiColumnHeader emiColumnHeader4;
        private System.Windows.Forms.Button button2;
        
        /// <summary>
        /// Tray icon that stays visible while the window is hidden; its menu offers Show and Exit.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;
        /// <summary>
        /// Hidden until a GDC row is double-clicked; it then shows that invoice's detail rows.
        /// </summary>
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ToolBarButton toolBarButton3;
        #endregion

    }
}
