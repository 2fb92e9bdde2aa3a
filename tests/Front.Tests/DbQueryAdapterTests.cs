using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EmicroWin;
using Front.db;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// The online order list as MainForm builds it (OnlineQa, emiDataGrid1) on a local store.
    /// </summary>
    [Collection("UserConfig")]
    public class DbQueryAdapterTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-qa-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            try { File.Delete(_path); } catch { }
        }

        private static EmiDataGrid Grid()
        {
            EmiDataGrid grid = new EmiDataGrid();
            grid.TheTableStyle.MappingName = "TableName";
            foreach (string field in new[] { "order_id", "mobile", "createTime" })
            {
                DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                column.MappingName = field;
                column.HeaderText = field;
                grid.TheTableStyle.GridColumnStyles.Add(column);
            }
            return grid;
        }

        private static long[] OrderIds(EmiDataGrid grid)
        {
            return grid.DataSource.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["order_id"])).ToArray();
        }

        [Fact]
        public void OnlineOrderListPagesTheSelectedStoresOrders()
        {
            GlobalSqlite store = new GlobalSqlite(_path);
            store.InitSqlite();
            UserConfig.globalSqlite = store;
            UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = 11 };
            store.syncOrder(DbStoreTests.Order(1001, 11, "555-0101", 1700000000123));
            store.syncOrder(DbStoreTests.Order(1002, 11, "555-0199", 1700000060000));
            store.syncOrder(DbStoreTests.Order(1003, 11, "555-0103", 1700000120000));
            store.syncOrder(DbStoreTests.Order(2001, 12, "555-0199", 1700000180000));

            // Built as MainForm.OnlineQa, with its createTime handler, two rows a page.
            QueryFind merchant = new QueryFind { ColumnName = "merchant_id", LJFF1 = "AND", Operation = "=" };
            QueryAdapter qa = new QueryAdapter { GetPageSize = 2, GetIsTotal = false, GetKeyName = "id", GetTableName = "zbs_online_order", Columns = "*" };
            qa.BeforeSetDataSorce += ds =>
            {
                if (!ds.Tables["RETURNLIST"].Columns.Contains("createTime"))
                    ds.Tables["RETURNLIST"].Columns.Add("createTime", typeof(string));
                foreach (DataRow dr in ds.Tables["RETURNLIST"].Rows)
                    dr["createTime"] = Time.GetTime(Convert.ToString(Convert.ToDecimal(dr["create_time"]) / 1000)).ToString("yyyy-MM-dd HH:mm:ss");
            };
            qa.AddFind(merchant);
            merchant.KeyWord = "11";
            EmiDataGrid grid = Grid();

            qa.DoSearch(grid, 1, false, "order_id", true, false);
            qa.AutoLoadFilter(grid);
            Assert.Equal(new long[] { 1003, 1002 }, OrderIds(grid));
            Assert.True(grid.ThePager.HasNextPage);
            Assert.Equal("当前页:1  序号:1-2", grid.TheCounter.Text);
            // createTime is not a column of the table, so the filter does not offer it.
            ComboBox columns = grid.TheFilter.Controls.OfType<ComboBox>().Single();
            Assert.Equal(2, columns.Items.Count);

            // The pager's next page.
            qa.DoSearch(grid, 2, false, "order_id", false);
            Assert.Equal(new long[] { 1001 }, OrderIds(grid));
            Assert.Equal(2, grid.ThePager.PageIndex);
            Assert.False(grid.ThePager.HasNextPage);
            Assert.Equal("当前页:2  序号:3-3", grid.TheCounter.Text);
            string expected = new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Equal(expected, grid.DataSource.Rows[0]["createTime"]);

            // A refresh runs the same page again and sees a new order.
            store.syncOrder(DbStoreTests.Order(1004, 11, "555-0104", 1700000240000));
            qa.LoadFilter(grid);
            Assert.Equal(new long[] { 1002, 1001 }, OrderIds(grid));

            // The grid filter's column and keyword, kept while the list refreshes.
            columns.SelectedIndex = 1;
            grid.TheFilter.Controls.OfType<TextBox>().Single().Text = "0199";
            qa.DoSearch(grid, 1, true, "order_id", false);
            qa.LoadFilter(grid);
            Assert.Equal(new long[] { 1002 }, OrderIds(grid));

            // A store switch changes the find's keyword; a fresh load drops the filter.
            merchant.KeyWord = "12";
            qa.DoSearch(grid, 1, false, "order_id", true, false);
            Assert.Equal(new long[] { 2001 }, OrderIds(grid));
        }

        [Fact]
        public void QueryErrorShowsInTheCounter()
        {
            GlobalSqlite store = new GlobalSqlite(_path);
            store.InitSqlite();
            QueryAdapter qa = new QueryAdapter { GetPageSize = 100, GetTableName = "no_such_table", Columns = "*", QueryHandler = store };
            EmiDataGrid grid = Grid();

            qa.DoSearch(grid, 1, false, "id", true);

            Assert.StartsWith("Sql查询出现错误:", grid.TheCounter.Text);
            Assert.Contains("no_such_table", grid.TheCounter.Text);
        }
    }
}
