using System;
using System.Collections.Generic;
using System.Net;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// Against the cloud stand-in on https://127.0.0.1:5443/ (account demo/demo123, stores 11
    /// and 12).
    /// </summary>
    public class UtilsApiTests
    {
        public UtilsApiTests()
        {
            RemoteApiService.serverHost = "https://127.0.0.1:5443/";
        }

        [Fact]
        public void LanguagesOfTheStoreAfterSignIn()
        {
            List<MerchantEntity> stores = new ApiService().login("demo", "demo123");
            Assert.Contains(stores, m => m.merchantId == 11);
            Assert.False(string.IsNullOrEmpty(RemoteApiService.token));

            List<LanguageEntity> languages = new ApiService().getLanguageList(11);
            Assert.Contains(languages, l => l.code == "en" && l.id > 0);
            Assert.Contains(languages, l => l.code == "zh-hans" && l.id > 0);
        }

        [Fact]
        public void ErrorAnswerThrowsWithTheServerMessage()
        {
            Exception e = Assert.ThrowsAny<Exception>(() => new ApiService().login("demo", "wrong-password"));
            // A failed request would carry the WebException; an error answer carries only msg.
            Assert.Null(e.InnerException);
            Assert.False(string.IsNullOrEmpty(e.Message));
        }

        [Fact]
        public void UploadedLogsReachTheServer()
        {
            new ApiService().login("demo", "demo123");
            string marker = "utils-upload-" + Guid.NewGuid().ToString("N");
            LogEntity log = new LogEntity();
            log.id = 1;
            log.module = "printerTask";
            log.code = (int)LogType.ERROR;
            log.content = marker;
            log.createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            new ApiService().doUploadLog(new List<LogEntity> { log });

            using (WebClient client = new WebClient())
            {
                Assert.Contains(marker, client.DownloadString(RemoteApiService.serverHost + "debug/state"));
            }
        }
    }
}
