/*
 * Fills a temporary SQLite store with orders, points UserConfig at it, and drives MainForm's
 * online-list methods by reflection through MainFormTests.Call and Field. It then reads the grid's
 * DataSource, pager, counter and toolbar to check paging, filtering, store scoping and selection.
 * A second test gives a QueryAdapter a table that does not exist and checks that the query error
 * ends up in the counter text instead of being thrown. Each instance has its own file path, which
 * is deleted on Dispose. The "WinForms" collection makes xUnit run this class one test at a time
 * with the other classes in that collection.
 */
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
    /// The online order list as MainForm shows it (OnlineQa in emiDataGrid1) from a local store.
    /// </summary>
    [Collection("WinForms")]
    public class DbQueryAdapterTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own database file, so no two runs share
        /// rows.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-qa-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            // A failure to delete the file is swallowed so that it cannot fail the test.
            try { File.Delete(_path); } catch { }
        }

        private static long[] OrderIds(EmiDataGrid grid)
        {
            // Reads order_id from every row the grid holds; Convert.ToInt64 accepts whatever
            // numeric type the store returns.
            return grid.DataSource.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["order_id"])).ToArray();
        }

        [Fact]
        public void OnlineListPagesFiltersAndSelectsTheStoresOrders()
        {
            GlobalSqlite store = new GlobalSqlite(_path);
            store.InitSqlite();
            UserConfig.globalSqlite = store;
            UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = 11 };
            // 101 orders of store 11 (one more than a page) and one of store 12.
            for (long id = 1001; id <= 1101; id++)
                store.syncOrder(DbStoreTests.Order(id, 11, id == 1050 ? "555-0199" : "555-0100", 1700000000123 + id));
            // An order of another store, newer than all of store 11's orders, so it would head the
            // list if the store filter were missing.
            store.syncOrder(DbStoreTests.Order(2001, 12, "555-0199", 1700000180000));

            using (MainForm form = new MainForm())
            {
                MainFormTests.Call(form, "loadOnlineList");
                EmiDataGrid grid = MainFormTests.Field<EmiDataGrid>(form, "emiDataGrid1");
                long[] ids = OrderIds(grid);
                // 101 rows at a page size of 100: the first page holds 100 rows with the newest
                // create_time first, so 1101 leads and the pager reports a next page.
                Assert.Equal(100, ids.Length);
                Assert.Equal(1101L, ids[0]);
                Assert.DoesNotContain(2001L, ids);
                Assert.True(grid.ThePager.HasNextPage);
                // create_time (ms) is shown as local time.
                string expected = new DateTime(2023, 11, 14, 22, 13, 21, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                // Row 1101 has create_time 1700000000123 + 1101 = 1700000001224 ms; the grid shows
                // the whole seconds, 1700000001, converted to local time.
                Assert.Equal(expected, grid.SelectRow["createTime"]);
                // The button is enabled because the load left a row selected.
                Assert.True(MainFormTests.Field<ToolBarButton>(form, "toolBarButton2").Enabled);

                // The pager's next page.
                MainFormTests.Call(form, "emiDataGrid1_Query", grid, new EmiDataGridQueryEventArgs(2, false, SearchType.Default));
                // Page 2 holds only the 101st row, the oldest order 1001, so the counter shows
                // page 2 and serial range 101-101.
                Assert.Equal(new long[] { 1001 }, OrderIds(grid));
                Assert.False(grid.ThePager.HasNextPage);
                Assert.Equal("当前页:2  序号:101-101", grid.TheCounter.Text);

                // A filter search on the phone number, kept when the timer refreshes the list.
                ComboBox columns = grid.TheFilter.Controls.OfType<ComboBox>().Single();
                // The column is found by its localized caption, so the test follows whatever
                // language resource UserConfig has loaded.
                columns.SelectedIndex = columns.FindStringExact(UserConfig.langRes.GetString("MainForm_Online_List_Order_Mobile_Text"));
                grid.TheFilter.Controls.OfType<TextBox>().Single().Text = "0199";
                // Page 1 with the flag set runs the filtered search; the refresh after it must
                // keep the filter, leaving 1050, the only store 11 order with mobile 555-0199.
                MainFormTests.Call(form, "emiDataGrid1_Query", grid, new EmiDataGridQueryEventArgs(1, true, SearchType.Default));
                MainFormTests.Call(form, "refreshOnlineList");
                Assert.Equal(new long[] { 1050 }, OrderIds(grid));

                // A store without orders: nothing is selected, so the toolbar is off.
                UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = 13 };
                MainFormTests.Call(form, "loadOnlineList");
                Assert.Empty(OrderIds(grid));
                Assert.False(MainFormTests.Field<ToolBarButton>(form, "toolBarButton2").Enabled);
            }
        }

        [Fact]
        public void QueryErrorShowsInTheCounter()
        {
            GlobalSqlite store = new GlobalSqlite(_path);
            store.InitSqlite();
            // QueryHandler is the store, so DoSearch runs its SQL against a table InitSqlite never
            // created.
            QueryAdapter qa = new QueryAdapter { GetPageSize = 100, GetTableName = "no_such_table", Columns = "*", QueryHandler = store };
            EmiDataGrid grid = new EmiDataGrid();

            qa.DoSearch(grid, 1, false, "id", true);

            // The error arrives as counter text rather than an exception, and the message names
            // the table.
            Assert.StartsWith("Sql查询出现错误:", grid.TheCounter.Text);
            Assert.Contains("no_such_table", grid.TheCounter.Text);
        }
    }
}
