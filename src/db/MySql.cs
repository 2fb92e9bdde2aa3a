using System;
using System.Data;
using Front.utils;

namespace Front
{
    /// <summary>
    /// Reads from the point-of-sale (GDC) database through UserConfig.gdcDb.
    /// </summary>
    public class MySql
    {
        /// <summary>
        /// invno and Void of the invoices among the comma-separated numbers that have a payment
        /// taken at the till.
        /// </summary>
        public DataSet getPaymentByInvnoList(string numbers)
        {
            string[] list = numbers.Split(',');
            string[] names = new string[list.Length];
            object[] values = new object[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                names[i] = "@p" + i;
                values[i] = Convert.ToInt64(list[i].Trim());
            }
            DataSet ds = new DataSet();
            lock (UserConfig.gdcDb)
            {
                ds.Tables.Add(UserConfig.gdcDb.ExecuteDataTable(
                    "SELECT i.invno, i.Void FROM invoice i WHERE i.invno IN (" + string.Join(",", names) + ")"
                    + " AND EXISTS (SELECT 1 FROM invoice_payment p WHERE p.invno = i.invno)", values));
            }
            return ds;
        }
    }
}
