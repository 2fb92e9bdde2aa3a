/*
 * Runs the print job and the log upload job end to end against a temporary SQLite database that
 * each test instance creates. Each test queues rows through GlobalSqlite and runs a job on its own
 * thread via RunOnce. The job stops once a polled condition holds, checked against the queue, the
 * printer output folder or the log table. The test then checks the queue, the acknowledged scores
 * and what was printed, saved as an image or uploaded. The constructor repoints the shared
 * UserConfig.globalSqlite for every test, and xUnit runs the tests of one class one after another,
 * so tests never share a live database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using DataClass;
using Front.db;
using Front.print;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// The print job against the printer stand-in on 127.0.0.1:9100 (127.0.0.2 refuses at once), and
    /// the log upload job against the cloud stand-in on https://127.0.0.1:5443/.
    /// </summary>
    public class PrintTests : IDisposable
    {
        /// <summary>
        /// Printer address given to tasks that must fail to connect.
        /// </summary>
        private const string Unreachable = "127.0.0.2";
        /// <summary>
        /// xUnit builds a new PrintTests for every test, so each test gets a fresh database file,
        /// which Dispose deletes.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "front-print-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// Scores reported by PrintAckEvent on the job's thread, hence the lock when adding.
        /// </summary>
        private readonly List<long> _acks = new List<long>();

        public PrintTests()
        {
            // The shared global is pointed at this test's file before any job starts, and
            // InitSqlite follows so the tables exist before tasks are added.
            UserConfig.globalSqlite = new GlobalSqlite(_path);
            UserConfig.globalSqlite.InitSqlite();
            // Store 11 matches the merchantId in the queued orders and the Print(11, ...) call in
            // Drawn.
            UserConfig.selectMerchantEntity = new MerchantEntity { merchantId = 11, merchantName = "Demo Noodle House", address = "100 Main Street", concatMobile = "5551234567", logo = "" };
        }

        public void Dispose()
        {
            // Any deletion error is swallowed so cleanup cannot fail a test.
            try { File.Delete(_path); } catch { }
        }

        private static DataRow[] Queue()
        {
            // Rows still waiting to print; a task leaves this set only once the job removes it.
            return UserConfig.globalSqlite.getNeedPrintTask().Tables[0].Rows.Cast<DataRow>().ToArray();
        }

        /// <summary>One round of the job: started on a thread of its own, stopped once done() holds.</summary>
        private static void RunOnce(ThreadClassBase task, Func<bool> done)
        {
            Thread thread = new Thread(task.ExcuteTask);
            thread.Start();
            // Polls every 200 ms up to 150 times, so a round gets at most about 30 seconds; if
            // done() never held, the job is stopped anyway and the asserts fail.
            for (int i = 0; i < 150 && !done(); i++)
                Thread.Sleep(200);
            // StopTask signals the loop and Join waits for the thread, so the job no longer
            // touches the database or _acks while the asserts run.
            task.StopTask();
            thread.Join();
        }

        private void RunPrinter(Func<bool> done)
        {
            PrinterTaskThread task = new PrinterTaskThread();
            // The handler runs on the job's thread, so each addition is locked.
            task.PrintAckEvent += e => { lock (_acks) _acks.Add(e.Score); };
            RunOnce(task, done);
        }

        /// <summary>
        /// What the printer stand-in received since the given time, one connection a file (tests/run
        /// gives its folder in PRINTER_OUT).
        /// </summary>
        internal static byte[][] Printed(DateTime since)
        {
            // Keeps only files written at or after since, so output from earlier tests in the same
            // folder is ignored.
            return Directory.GetFiles(Environment.GetEnvironmentVariable("PRINTER_OUT"), "*.bin")
                .Where(f => File.GetLastWriteTime(f) >= since).Select(File.ReadAllBytes).ToArray();
        }

        /// <summary>Whether the bytes hold a raster block (GS v 0), as a drawn ticket is sent.</summary>
        internal static bool IsRaster(byte[] data)
        {
            return Contains(data, new byte[] { 0x1D, 0x76, 0x30 });
        }

        internal static bool Contains(byte[] data, byte[] part)
        {
            // Compares dash-separated hex strings, for example 1D-76-30; every byte takes three
            // characters, so a match always lines up on byte boundaries.
            return BitConverter.ToString(data).Contains(BitConverter.ToString(part));
        }

        /// <summary>
        /// Builds a task in the pre-rendered command form, whose entry the test later expects to
        /// find as raw bytes in the printer output.
        /// </summary>
        private static string Command(string ip)
        {
            // ESC @ then "Hi\n".
            return "{\"orderId\":901,\"orderTicketPrinterCommand\":{\"printerIp\":\"" + ip + "\",\"commandByteStrList\":[\"G0BIaQo=\"]}}";
        }

        [Fact]
        public void ServerCommandIsPrintedAndAcked()
        {
            // Taken before queuing so that Printed(started) includes the connection made in this
            // run.
            DateTime started = DateTime.Now;
            // 41 is the score the acknowledgement is expected to report.
            UserConfig.globalSqlite.addPrintTask(901, "SN901", "127.0.0.1", "Kitchen", 41, 1101, Command("127.0.0.1"));

            // Waits for both an empty queue and a printed file, so the job is not stopped before
            // the printer output has been written.
            RunPrinter(() => Queue().Length == 0 && Printed(started).Length > 0);

            Assert.Empty(Queue());
            Assert.Equal(new List<long> { 41 }, _acks);
            // Looks for the exact command bytes, so the command must reach the printer unchanged.
            Assert.Contains(Printed(started), b => Contains(b, new byte[] { 0x1B, 0x40, (byte)'H', (byte)'i', 0x0A }));
        }

        [Fact]
        public void TicketRenderedLocallyIsSavedAsImageWithToImage()
        {
            // Reads the ini beside the executable and keeps the old value for the finally block.
            LoginDataHost.IniFile ini = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
            string old = ini.IniReadvalue("PRINTER", "TOIMAGE", "FALSE");
            // The expected name joins order id 902, scheme id 1102 and 42, the score given to
            // addPrintTask.
            string image = Path.Combine(Application.StartupPath, "printer_image", "902-1102-42.jpg");
            try
            {
                ini.IniWritevalue("PRINTER", "TOIMAGE", "TRUE");
                // Removes any leftover so that the length check proves this run wrote the image.
                File.Delete(image);
                // Scheme 1102 (Receipt) of store 11 as the cloud sends it, cut down; no printer listens.
                string order = "{'orderId':902,'orderSn':'SN902','merchantId':11,'ticketNum':'A7','username':'Ann','createTime':1700000000000,"
                    + "'orderType':3,'orderChannel':1,'payStatus':'2','totalAmount':1250,'subTotal':1250,'orderMealInfoVOList':[{'mealId':1,"
                    + "'mealName':'Noodles','mealNameLanguages':{'1':'Noodles','2':'面'},'quantity':2,'totalAmount':1250,"
                    + "'mealPrintingSchemeIds':[1102],'orderModifierInfoVOList':[]}]}";
                string scheme = "{'id':1102,'name':'Receipt','printerIp':'" + Unreachable + "','type':1,'languageIds':[1,2],"
                    + "'languageCodeByIdMap':{'1':'en','2':'zh_hans'},'extendJson':{'copies':{'value':1},'printMethod':1,'orderOnlinePrinter':true},"
                    + "'ticketConfig':{'merchant':{'showPart':true,'name':true},'order':{'showPart':true,'ticketNum':true},"
                    + "'meal':{'showPart':true,'quantity':true,'mealName':true,'mealPrice':true},'expense':{'subTotal':true},"
                    + "'pay':{'showPart':true,'payStatus':true},'footer':{'printerName':true}}}";
                // Written with single quotes for readability, then turned into JSON; any
                // apostrophe in the data would be swapped too.
                string json = ("{'orderId':902,'orderInfo':" + order + ",'printInfo':" + scheme + "}").Replace('\'', '"');
                UserConfig.globalSqlite.addPrintTask(902, "SN902", Unreachable, "Receipt", 42, 1102, json);

                // Only the queue is awaited because nothing reaches a printer; the test expects
                // the task removed and acked even though its printer cannot be reached.
                RunPrinter(() => Queue().Length == 0);

                Assert.Empty(Queue());
                Assert.Equal(new List<long> { 42 }, _acks);
                // FileInfo.Length throws when the file is missing, so an unsaved image also fails
                // here.
                Assert.True(new FileInfo(image).Length > 0);
            }
            finally
            {
                // Restores the previous value even after a failed assertion, because the ini
                // outlives this test.
                ini.IniWritevalue("PRINTER", "TOIMAGE", old);
                try { File.Delete(image); } catch { }
            }
        }

        /// <summary>
        /// A kitchen ticket of one noodle dish, in the given languages (1 en, 2 zh_hans), drawn by the
        /// job with no printer, so saved as printer_image/ORDERID-1103-1.jpg; that file's bytes.
        /// </summary>
        private static byte[] Drawn(string order, string languageIds)
        {
            // The meals list goes after the order's fields and supplies the closing brace of the
            // order object.
            string meals = ",'orderMealInfoVOList':[{'mealId':1,'mealName':'Noodles','quantity':1,'totalAmount':800,"
                + "'mealPrintingSchemeIds':[1103],'orderModifierInfoVOList':[]}]}";
            string scheme = "{'id':1103,'name':'Kitchen','type':2,'languageIds':" + languageIds + ",'languageCodeByIdMap':{'1':'en','2':'zh_hans'},"
                + "'extendJson':{'copies':{'value':1},'printMethod':1},'ticketConfig':{}}";
            // Substring drops the order's final brace so the meals fragment continues the same
            // object; the caller's order string must end in exactly that brace.
            string json = ("{'orderId':1,'orderInfo':" + order.Substring(0, order.Length - 1) + meals + ",'printInfo':" + scheme + "}").Replace('\'', '"');
            Dictionary<string, object> job = (Dictionary<string, object>)new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(json);
            // Drawn directly, with no thread and no queue; with no printer given, the ticket is
            // expected as an image file.
            new PrintTaskJob(job).Print(11, null, 1);
            // The order id is read from the parsed job, so orders such as 906 and 907 give
            // different file names.
            string image = Path.Combine(Application.StartupPath, "printer_image", ((Dictionary<string, object>)job["orderInfo"])["orderId"] + "-1103-1.jpg");
            byte[] data = File.ReadAllBytes(image);
            // Deleted after reading so that a later call with the same order id cannot pick up an
            // old image.
            File.Delete(image);
            return data;
        }

        /// <summary>
        /// Passes only if drawing completes and writes a non-empty image.
        /// </summary>
        [Fact]
        public void TicketIsDrawnInTheLanguagesItsSchemeCanName()
        {
            // Language 7 has no code in the scheme's map.
            Assert.NotEmpty(Drawn("{'orderId':905,'orderChannelLanguages':{'1':'Online'}}", "[1,7]"));
        }

        [Fact]
        public void ThirdPartyOrderEndsWithItsOrderTypeInTheDefaultLanguage()
        {
            // A third party's delivery ends as an own order does whose channel is called "Delivery".
            byte[] own = Drawn("{'orderId':906,'orderType':2,'orderChannelLanguages':{'1':'Delivery'}}", "[1,2]");
            // Compared byte for byte, so nothing that differs between the two orders, including
            // the order id and the third-party name, may appear in the drawing.
            Assert.Equal(own, Drawn("{'orderId':907,'orderType':2,'thirdChannelName':'UberEats'}", "[1,2]"));
        }

        [Fact]
        public void UnreachablePrinterKeepsTasksAndSkipsItForTheRound()
        {
            // Two tasks for the same unreachable printer; the second shows whether the job skips
            // that printer for the rest of the round after one failure.
            UserConfig.globalSqlite.addPrintTask(903, "SN903", Unreachable, "Kitchen", 43, 1101, Command(Unreachable));
            UserConfig.globalSqlite.addPrintTask(904, "SN904", Unreachable, "Kitchen", 44, 1101, Command(Unreachable));

            // Stops as soon as any row records an error, which is after the first failed attempt.
            RunPrinter(() => Queue().Any(r => r["printer_last_error"].ToString() != ""));

            DataRow[] queue = Queue();
            // A failed connection removes neither task from the queue.
            Assert.Equal(2, queue.Length);
            Assert.Equal("打印机连接失败[" + Unreachable + "]", queue.Single(r => Convert.ToInt64(r["order_id"]) == 903)["printer_last_error"]);
            // The second task was not tried: no error of its own.
            Assert.Equal("", queue.Single(r => Convert.ToInt64(r["order_id"]) == 904)["printer_last_error"].ToString());
            // No acknowledgement for tasks that did not print.
            Assert.Empty(_acks);
        }

        [Fact]
        public void StoredLogsAreUploadedAndRemoved()
        {
            // Points the API at the local HTTPS endpoint and logs in before the upload job runs.
            RemoteApiService.serverHost = "https://127.0.0.1:5443/";
            new ApiService().login("demo", "demo123");
            // A unique marker lets both the local log table and the server's state be searched for
            // this one entry.
            string marker = "print-upload-" + Guid.NewGuid().ToString("N");
            LogMsg msg = UserConfig.getBaseLogMsg();
            msg.content = marker;
            UserConfig.globalSqlite.addLog("printerTask", (int)LogType.ERROR, msg);

            // Done once no entry returned by getLogList(30) holds the marker.
            RunOnce(new LogUploadThread(), () => !UserConfig.globalSqlite.getLogList(30).Any(l => l.content.Contains(marker)));

            Assert.DoesNotContain(UserConfig.globalSqlite.getLogList(30), l => l.content.Contains(marker));
            using (WebClient client = new WebClient())
            {
                // Reads back what the server received, proving the entry was uploaded and not only
                // deleted.
                Assert.Contains(marker, client.DownloadString(RemoteApiService.serverHost + "debug/state"));
            }
        }
    }
}
