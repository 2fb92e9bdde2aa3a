/*
 * Runs a background loop that prints queued tasks read from UserConfig.globalSqlite. Each pass
 * loads the pending rows and parses each row's print_task_json. A task holding
 * orderTicketPrinterCommand is sent as Base64-decoded raw bytes to its own printer IP; otherwise
 * its nested JSON strings are parsed in place and PrintTaskJob.Print renders it to the row's
 * printer_ip. Printers opened during a pass are cached by IP in tmpPrinterList and closed when the
 * pass ends. Each handled row is marked success or error in the store, and success raises
 * PrintAckEvent with the row's score.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lostinet.JSON;
using Lostinet.JSON.Serialization;
using DataClass;
using LoginDataHost;
using Front.utils;
using Front.utils.entity;
using MySql.Data.MySqlClient;

namespace Front.print {
    public class PrinterTaskThread : ThreadClassBase {
        public override string LogKey {
            get {
                return "EVRADOR_PRINT_TASK";
            }
        }
        /// <summary>
        /// Shared by every pass for parsing task JSON and the nested strings inside it.
        /// </summary>
        private JavaScriptSerializer jsonSerial = new JavaScriptSerializer();
        public override string ThreadName {
            get {
                return "ZBS打印任务线程";
            }
        }
        /// <summary>
        /// Read for the PRINTER/TOIMAGE setting, which lets rendering go ahead when a printer
        /// cannot be reached.
        /// </summary>
        private IniFile _iniFile = new IniFile(System.Windows.Forms.Application.StartupPath + "/program_set.ini");

        public override void ExcuteTask() {
            while (this.StopThread == false) {
                if (this.StopThread) {
                    break;
                }
                ResetEvent.Reset();
                // Per-pass counters, reported only in the closing log lines.
                int printSuccessCnt = 0;
                int printErrCnt = 0;
                // Printers opened this pass, keyed by IP string, so consecutive rows for one
                // printer reuse a single connection; the finally block closes and clears them.
                Dictionary<string, Printer> tmpPrinterList = new Dictionary<string, Printer>();
                try {
                    //准备打印
                    DataSet ds = UserConfig.globalSqlite.getNeedPrintTask();
                    LogMsg lm = UserConfig.getBaseLogMsg();
                    lm.content = "开始打印任务线程，待处理行数:" + ds.Tables[0].Rows.Count;
                    UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                    //新增连接失败次数为1的打印机IP暂存队列防止连续尝试连接不同打印机处理打印任务无法become of connect timeout
                    Dictionary<String, int> failedPrinterIps = new Dictionary<string, int>();
                    // Each row has its own try, so a failing row is marked as an error and the
                    // loop moves on to the next row.
                    foreach (DataRow dr in ds.Tables[0].Rows) {
                        try {
                            lm = UserConfig.getBaseLogMsg();
                            lm.content = "开始处理打印任务:" + dr["id"].ToString();
                            UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                            // A JSON value that is not an object yields null here and takes the
                            // else branch below.
                            Dictionary<String, Object> taskJson = jsonSerial.DeserializeObject(dr["print_task_json"].ToString()) as Dictionary<String, Object>;
                            if (taskJson != null) {

                                bool isSended = false;
                               
                                //如果是服务器指令,直接获取字节流
                                if (taskJson.ContainsKey("orderTicketPrinterCommand")) {
                                    Dictionary<String,Object> printerCommand = taskJson["orderTicketPrinterCommand"] as Dictionary<String,Object>;
                                    if (printerCommand != null) {
                                        string printerIpCommand = "";
                                        if (printerCommand.ContainsKey("printerIp") && printerCommand.ContainsKey("commandByteStrList"))
                                        {
                                               // The IP is trimmed here, so it matches the cache
                                               // key only when printer_ip on the other path is
                                               // written the same way.
                                               printerIpCommand = printerCommand["printerIp"].ToString().Trim();
                                               if (failedPrinterIps.ContainsKey(printerIpCommand))
                                               {
                                                   lm = UserConfig.getBaseLogMsg();
                                                   lm.content = "打印机IP之前的过程中连接失败，直接跳过:" + printerIpCommand;
                                                   UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                                   // A skipped row is counted as an error but is
                                                   // neither printed nor marked in the store by this
                                                   // branch.
                                                   printErrCnt++;
                                                   continue;
                                               }
                                               Object[] byteCommandStrList = printerCommand["commandByteStrList"] as Object[];
                                            // If the IP is empty or the list is missing or empty,
                                            // isSended stays false and the task falls through to
                                            // the PrintTaskJob path below.
                                            if (printerIpCommand.Length > 0 && byteCommandStrList != null && byteCommandStrList.Length > 0)
                                            {
                                                 //用于扩充声音打印插件判断任务是否已执行完成
                                                new PrintTaskJob(taskJson);
                                                if (!tmpPrinterList.ContainsKey(printerIpCommand))
                                                {
                                                    // Port 9100, width 80, and a 3 second connect
                                                    // timeout, against 10 seconds on the PrintTaskJob
                                                    // path.
                                                    Printer printerObject = new Printer(printerIpCommand, 9100, 80, 3);
                                                    //无法连接打印机，直接设置为错误退出操作，不去打印
                                                    if (!printerObject.Open())
                                                    {
                                                        // Recorded before the throw so later rows for the
                                                        // same IP in this pass skip the connect wait; the
                                                        // throw reaches the row catch, which marks this row
                                                        // as an error.
                                                        failedPrinterIps.Add(printerIpCommand, 1);
                                                        throw new Exception("打印机连接失败[" + printerIpCommand + "]");
                                                    }
                                                    else
                                                    {
                                                        tmpPrinterList.Add(printerIpCommand, printerObject);
                                                    }

                                                }

                                                Printer printer = tmpPrinterList[printerIpCommand];

                                                // Buffering makes all decoded commands go out
                                                // through one send loop at EndWrite.
                                                printer.StartWrite();

                                                if (byteCommandStrList.Length > 0)
                                                {
                                                    for (int k = 0; k < byteCommandStrList.Length; k++)
                                                    {
                                                        // Convert.FromBase64String throws FormatException on
                                                        // invalid text, which makes the row an error through
                                                        // the row catch.
                                                        printer.Write(Convert.FromBase64String(byteCommandStrList[k].ToString().Trim()));
                                                    }
                                                }
                                                printer.EndWrite();
                                                isSended = true;
                                                lm = UserConfig.getBaseLogMsg();
                                                lm.content = "通过服务端指令打印成功:" + printerIpCommand;
                                                UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                                // Only server-command prints increment
                                                // printSuccessCnt; the PrintTaskJob path does not.
                                                printSuccessCnt++;
                                            }
                                        }
                                    }
                                }
                                if (isSended == false)
                                {
                                    // An orderInfo string is replaced by its parsed object; if the
                                    // parse does not give an object, null is stored in its place.
                                    if (taskJson.ContainsKey("orderInfo") && taskJson["orderInfo"] is string)
                                    {
                                        string orderInfo = taskJson["orderInfo"].ToString().Trim();
                                        Dictionary<String, Object> orderInfoParam = jsonSerial.DeserializeObject(orderInfo) as Dictionary<String, Object>;
                                        if (orderInfoParam != null)
                                        {
                                            lm = UserConfig.getBaseLogMsg();
                                            lm.content = "将orderInfo转换为Json" + dr["id"].ToString();
                                            UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                        }
                                        taskJson["orderInfo"] = orderInfoParam;
                                    }
                                    if (taskJson.ContainsKey("printInfo"))
                                    {
                                        Dictionary<String, Object> printInfo = null;
                                        // A string printInfo is parsed and written back; an object
                                        // is used as is, and any other value leaves printInfo null
                                        // so the nested steps are skipped.
                                        if (taskJson["printInfo"] is string)
                                        {
                                            string printInfoStr = taskJson["printInfo"].ToString().Trim();
                                            printInfo = jsonSerial.DeserializeObject(printInfoStr) as Dictionary<String, Object>;
                                            if (printInfo != null)
                                            {
                                                lm = UserConfig.getBaseLogMsg();
                                                lm.content = "将printInfo转换为Json" + dr["id"].ToString();
                                                UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                            }
                                            taskJson["printInfo"] = printInfo;
                                        }
                                        else
                                        {
                                            printInfo = taskJson["printInfo"] as Dictionary<String, Object>;
                                        }

                                        if (printInfo != null)
                                        {
                                            // Each of these nested fields is parsed in place when
                                            // it is still a string, so PrintTaskJob, built further
                                            // down, receives objects.
                                            if (printInfo.ContainsKey("dingStyleIds") && printInfo["dingStyleIds"] is string)
                                            {
                                                printInfo["dingStyleIds"] = jsonSerial.DeserializeObject(printInfo["dingStyleIds"].ToString());
                                            }
                                            if (printInfo.ContainsKey("extendJson") && printInfo["extendJson"] is string)
                                            {
                                                printInfo["extendJson"] = jsonSerial.DeserializeObject(printInfo["extendJson"].ToString());
                                            }
                                            if (printInfo.ContainsKey("languageIds") && printInfo["languageIds"] is string)
                                            {
                                                printInfo["languageIds"] = jsonSerial.DeserializeObject(printInfo["languageIds"].ToString());
                                            }
                                            if (printInfo.ContainsKey("ticketConfig") && printInfo["ticketConfig"] is string)
                                            {
                                                printInfo["ticketConfig"] = jsonSerial.DeserializeObject(printInfo["ticketConfig"].ToString());
                                            }
                                            Dictionary<String, Object> extendJson = null;
                                            if (printInfo.ContainsKey("extendJson"))
                                            {
                                                extendJson = printInfo["extendJson"] as Dictionary<String, Object>;
                                            }

                                            // A type "1" order whose extendJson has
                                            // orderOnlinePrinter false is marked printed and
                                            // acknowledged with no printer opened;
                                            // Convert.ToBoolean throws on a value it cannot
                                            // convert, making the row an error.
                                            if (printInfo.ContainsKey("type") && printInfo["type"].ToString() == "1" && extendJson != null && extendJson.ContainsKey("orderOnlinePrinter") && Convert.ToBoolean(extendJson["orderOnlinePrinter"]) == false)
                                            {
                                                lm = UserConfig.getBaseLogMsg();
                                                lm.content = "根据配置逻辑，该定单不需要打印:" + dr["id"].ToString() + ":" + dr["score"].ToString();
                                                UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                                UserConfig.globalSqlite.setPrintSuccess(Convert.ToInt64(dr["id"]));
                                                OnPrintAckHandler(new PrintAccessEvent(Convert.ToInt64(dr["score"])));
                                                continue;
                                            }
                                        }

                                        

                                    }

                                    string printerIp = dr["printer_ip"].ToString();
                                     //用于扩充声音打印插件判断任务是否已执行完成
                                    PrintTaskJob job = new PrintTaskJob(taskJson);
                                    // Failed IPs are not recorded on this path, so each row for an
                                    // unreachable IP waits up to 10 seconds again.
                                    if (!tmpPrinterList.ContainsKey(printerIp))
                                    {
                                        Printer printerObject = new Printer(printerIp, 9100, 80, 10);
                                        if (!printerObject.Open())
                                        {
                                            // With TOIMAGE set to "TRUE" the unconnected Printer
                                            // is still cached and passed to Print; any Write on it
                                            // outside StartWrite mode would throw from
                                            // checkConnect.
                                            if (_iniFile.IniReadvalue("PRINTER", "TOIMAGE", "FALSE") != "TRUE")
                                            {
                                                throw new Exception("打印机连接失败[" + printerIp + "]");
                                            }
                                        }
                                        tmpPrinterList.Add(printerIp, printerObject);
                                    }

                                    Printer printer = tmpPrinterList[printerIp];

                                    //这里需要传递门店ID过去，只有获取扩充
                                    long merchantId = Convert.ToInt64(dr["merchant_id"]);
                                    // Receives merchant_id and the row's score together with the
                                    // cached printer.
                                    job.Print(merchantId, printer, Convert.ToInt64(dr["score"]));
                                }

                                // Reached by both paths once printing returns without an
                                // exception, and also by rows whose server command was sent.
                                UserConfig.globalSqlite.setPrintSuccess(Convert.ToInt64(dr["id"]));
                                OnPrintAckHandler(new PrintAccessEvent(Convert.ToInt64(dr["score"])));

                                lm = UserConfig.getBaseLogMsg();
                                lm.content = "订单打印任务已完成打印:" + dr["id"].ToString() + ":" + dr["score"].ToString();
                                UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                                
                            }
                            else {
                                //打印内容不存在
                                UserConfig.globalSqlite.setPrintSuccess(Convert.ToInt64(dr["id"]));

                                lm = UserConfig.getBaseLogMsg();
                                lm.content = "打印任务无打印数据，直接标记为完成:" + dr["id"].ToString() + ":" + dr["score"].ToString();
                                UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                            }
                        }
                        catch (Exception ex) {
                            printErrCnt++;
                            lm = UserConfig.getBaseLogMsg();
                            lm.content = "打印任务过程中出现错误:" + ex.ToString();
                            UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);

                            // The error message of the exception is stored with the row; the third
                            // argument is always true here.
                            UserConfig.globalSqlite.setPrintError(Convert.ToInt64(dr["id"]), ex.Message, true);
                        }
                    }

                    lm = UserConfig.getBaseLogMsg();
                    lm.content = "打印线程正常执行完成:success:" + printSuccessCnt.ToString() + " error:" + printErrCnt.ToString();
                    UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lm);
                } catch (Exception ex) {
                    LogMsg lmt = UserConfig.getBaseLogMsg();
                    lmt.content = "处理打印队列任务出时错:" + ex.ToString() + printSuccessCnt.ToString() + " error:" + printErrCnt.ToString();
                    UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, lmt);
                } finally {
                    foreach (string tmpPrinterIp in tmpPrinterList.Keys) {
                        try
                        {
                            // Each Close has its own catch so one failing printer does not stop
                            // the others from being closed.
                            tmpPrinterList[tmpPrinterIp].Close();
                        }
                        catch { }
                    }
                    tmpPrinterList.Clear();
                }
                // No timeout: the loop sleeps until something sets ResetEvent, then starts a new
                // pass.
                this.ResetEvent.WaitOne();
            }
        }
        /// <summary>
        /// Raised on the thread running ExcuteTask once a row is marked printed, carrying that
        /// row's score.
        /// </summary>
        public event PrintAckHandler PrintAckEvent;
        public delegate void PrintAckHandler(PrintAccessEvent e);
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnPrintAckHandler(PrintAccessEvent e)
        {
            if (PrintAckEvent != null)
            {
                PrintAckEvent(e);
            }
        }
    }

    /// <summary>
    /// Carries the score of a printed task row to PrintAckEvent handlers; the value is fixed when
    /// the object is constructed.
    /// </summary>
    public class PrintAccessEvent : EventArgs
    {
        private long _score;
        public long Score {
            get {
                return _score;
            }
        }

        public PrintAccessEvent(long score)
        {
            _score = score;
        }

    }
}
