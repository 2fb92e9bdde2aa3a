/*
 * Runs as a worker thread that, each time the base class event wakes it, reads orders awaiting
 * payment from the local SQLite store and looks up their gdc_sn values as invoice numbers in
 * MySQL. For each matching invoice it calls the API to mark the order paid, then removes the order
 * from the local pending list. A pass is skipped while UserConfig.syncGdcDb() returns false.
 * Errors go to the local log instead of ending the loop, which stops only when StopThread is set.
 */
using DataClass;
using Front.db;
using Front.utils;
using Front.utils.entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Front.order
{
    public class CheckOrderPayThread : ThreadClassBase
    {        
        private MySql _mysql = new MySql();
        private ApiService apiService = new ApiService();
        public override string LogKey
        {
            get { return "ZBS_ORDER_CHECK_PAY_TASK"; }
        }
        public override string ThreadName
        {
            get { return "ZBS订单支付检查"; }
        }
        public override void ExcuteTask()
        {
            while (!base.StopThread)
            { 
                if (base.StopThread)
                    break;
                // Clearing the event before the pass means the WaitOne at the end blocks until a
                // signal is raised after this point.
                base.ResetEvent.Reset();
                try
                {
                    // With sync off, nothing is queried and the thread just waits for the next
                    // signal.
                    if (!UserConfig.syncGdcDb())
                    {
                        base.ResetEvent.WaitOne();
                        continue;
                    }
                    DataSet ds = UserConfig.globalSqlite.getNeedPayList();
                    string invnoStr = "";
                    //获得gdc_sn对应的订单信息
                    Dictionary<string, DataRow> gdcOrder = new Dictionary<string, DataRow>();
                    // Rows with a null, DBNull or blank gdc_sn are skipped. A repeated gdc_sn
                    // keeps its first row in the map but is appended again, so rows "A", " B ",
                    // "A" give "A,B,A," and a map holding A and B.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (!Convert.IsDBNull(row["gdc_sn"])
                            && row["gdc_sn"] != null
                            && row["gdc_sn"].ToString().Trim().Length > 0)
                        {
                            invnoStr += row["gdc_sn"].ToString().Trim() + ",";
                            if (!gdcOrder.ContainsKey(row["gdc_sn"].ToString().Trim()))
                            {
                                gdcOrder.Add(row["gdc_sn"].ToString().Trim(), row);                                
                            }
                        }
                    }
                    // Drops the trailing comma, so "A,B," becomes "A,B" for the MySQL lookup.
                    while (invnoStr.EndsWith(","))
                    {
                            invnoStr = invnoStr.Substring(0, invnoStr.Length - 1);                        
                    }


                    // An empty list means no pending order has a gdc_sn, so MySQL is not queried.
                    if (invnoStr.Length > 0)
                    {
                        DataSet invoiceSet = _mysql.getPaymentByInvnoList(invnoStr);
                        foreach (DataRow invoiceRow in invoiceSet.Tables[0].Rows)
                        {
                            if (gdcOrder.ContainsKey(invoiceRow["invno"].ToString().Trim()))
                            {
								//已作废的订单不设置为已支付，避免在接口端设置已支付时报错
                                try
                                {
                                    // Invoices whose Void value is 9 are skipped. If the column is
                                    // missing or its value can't be converted, the row goes on to
                                    // be paid.
                                    if (invoiceSet.Tables[0].Columns.Contains("Void") 
                                        && Convert.ToInt32(invoiceRow["Void"])== 9)
                                            continue;
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // Paying comes before removal, so if orderDoPay throws, the
                                    // order stays pending and is tried again on a later pass. For
                                    // the removal, invno must parse as a 64-bit integer; if it
                                    // doesn't, the call fails after the order was already paid and
                                    // is only logged.
                                    apiService.orderDoPay(Convert.ToInt64(gdcOrder[invoiceRow["invno"].ToString()]["order_id"]));
                                    UserConfig.globalSqlite.removeNeedPay(Convert.ToInt64(gdcOrder[invoiceRow["invno"].ToString()]["order_id"]), Convert.ToInt64(invoiceRow["invno"]));
                                   
                                    LogMsg lm = UserConfig.getBaseLogMsg();
                                    lm.content = "订单ID:" + gdcOrder[invoiceRow["invno"].ToString()]["order_id"].ToString() + "已监听到被支付";
                                    UserConfig.globalSqlite.addLog("checkPay", (int)LogType.ERROR, lm);
                                }
                                catch (Exception ed)
                                {
                                    LogMsg lm = UserConfig.getBaseLogMsg();                                    
                                    lm.content = "订单设置为已支付发生错误:" + ed.ToString();                                    
                                    UserConfig.globalSqlite.addLog("checkPay", (int)LogType.ERROR, lm);
                                }
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    LogMsg lm = UserConfig.getBaseLogMsg();                                    
                        lm.content = "检测支付状态出错:" + ee.ToString();
                    UserConfig.globalSqlite.addLog("checkPay", (int)LogType.ERROR, lm);
                }
                base.ResetEvent.WaitOne();
            }
        }
    }
}
