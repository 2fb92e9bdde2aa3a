using System;
using System.Collections.Generic;
using System.Data;
using Lostinet.JSON.Serialization;
using Front.mysql;
using Front.utils;

namespace Front.db
{
    /// <summary>
    /// Writes synced online orders into the point-of-sale (GDC) database as invoices and reads
    /// their items back.
    /// </summary>
    public class SyncOrder
    {
        private JavaScriptSerializer jsonSerial = new JavaScriptSerializer();

        /// <summary>
        /// Writes the local order as a GDC invoice with its items, numbered after the highest
        /// invoice and UserConfig.gdcStartNumber, and saves the number as the order's gdc_sn. An
        /// order whose gdc_sn invoice exists is left alone. An order not paid online goes on the
        /// need-pay list. Throws when the order or the database is missing.
        /// </summary>
        public void syncOrder(long localId)
        {
            DataTable orders = UserConfig.globalSqlite.getOrderByLocalId(localId).Tables[0];
            if (orders.Rows.Count == 0)
                throw new Exception("No local order " + localId);
            if (!UserConfig.syncGdcDb())
                throw new Exception("The GDC database is not available");
            DataRow order = orders.Rows[0];
            Dictionary<string, object> info = (Dictionary<string, object>)jsonSerial.DeserializeObject(order["order_info_json"].ToString());
            DateTime created = Time.GetTime(Convert.ToString(Convert.ToInt64(info["createTime"]) / 1000));

            long invno;
            MySqlScopeClass db = UserConfig.gdcDb;
            lock (db)
            {
                if (!Convert.IsDBNull(order["gdc_sn"])
                    && db.ExecuteInt32("SELECT COUNT(*) FROM invoice WHERE invno = @p0", Convert.ToInt64(order["gdc_sn"])) > 0)
                    return;

                db.BeginTransaction();
                try
                {
                    invno = (long)Math.Max(db.ExecuteDecimal("SELECT IFNULL(MAX(invno), 0) FROM invoice"), UserConfig.gdcStartNumber) + 1;
                    db.ExecuteNonQuery("INSERT INTO invoice (invno, invDate, invTime, TypeName0, InvTotal) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        invno, created.Date, created.TimeOfDay, typeName(info), Convert.ToDecimal(info["totalAmount"]) / 100);
                    object[] meals = (object[])info["orderMealInfoVOList"];
                    for (int i = 0; i < meals.Length; i++)
                    {
                        Dictionary<string, object> meal = (Dictionary<string, object>)meals[i];
                        db.ExecuteNonQuery("INSERT INTO invoice_item (invno, OrderSeq, Name0, Name1, Qty, Amount) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                            invno, i + 1, mealName(meal, UserConfig.merchantZhLangId), mealName(meal, UserConfig.merchantEnLangId),
                            Convert.ToInt32(meal["quantity"]), Convert.ToDecimal(meal["totalAmount"]) / 100);
                    }
                    db.Commit();
                }
                catch
                {
                    db.Rollback();
                    throw;
                }
            }
            UserConfig.globalSqlite.setGdcSn(localId, invno);
            if (Convert.ToString(info["payStatus"]) != "2")
                UserConfig.globalSqlite.addNeedPay(Convert.ToInt64(order["order_id"]), invno);
        }

        /// <summary>
        /// The items of invoice invNo in order: OrderSeq, Name0, Name1, Qty, Amount.
        /// </summary>
        public DataSet getOrderDetail(long invNo)
        {
            lock (UserConfig.gdcDb)
            {
                return UserConfig.gdcDb.ExecuteDataSet("SELECT OrderSeq, Name0, Name1, Qty, Amount FROM invoice_item WHERE invno = @p0 ORDER BY OrderSeq", invNo);
            }
        }

        /// <summary>
        /// The meal's name in the given language, else its default name.
        /// </summary>
        private static string mealName(Dictionary<string, object> meal, long languageId)
        {
            object names;
            if (meal.TryGetValue("mealNameLanguages", out names) && names is Dictionary<string, object>
                && ((Dictionary<string, object>)names).ContainsKey(languageId.ToString()))
                return Convert.ToString(((Dictionary<string, object>)names)[languageId.ToString()]);
            return Convert.ToString(meal["mealName"]);
        }

        /// <summary>
        /// The order type's Chinese name (1 dine in, 2 delivery, 3 pick up, 4 curbside).
        /// </summary>
        private static string typeName(Dictionary<string, object> info)
        {
            switch (Convert.ToString(info["orderType"]))
            {
                case "1": return "堂食";
                case "2": return "外卖";
                case "3": return "自提";
                case "4": return "车道自提";
                default: return "";
            }
        }
    }
}
