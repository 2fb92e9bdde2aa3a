using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Front.utils.entity;

namespace Front.utils
{
    /// <summary>
    /// Program-wide state: the local store, the language strings, the signed-in account's stores
    /// and the selected store with its languages.
    /// </summary>
    public static class UserConfig
    {
        public static Front.db.GlobalSqlite globalSqlite = new Front.db.GlobalSqlite();
        public static System.Resources.ResourceManager langRes = Front.res.lang_zh.ResourceManager;
        public static string Version = typeof(UserConfig).Assembly.GetName().Version.ToString();
        public static MerchantEntity selectMerchantEntity;
        public static List<MerchantEntity> merchantList = new List<MerchantEntity>();
        public static List<LanguageEntity> languageList = new List<LanguageEntity>();
        public static string merchantDefaultLangCode = "";
        public static long merchantDefaultLangId;
        public static long merchantZhLangId;
        public static long merchantEnLangId;
        public static int gdcStartNumber;

        /// <summary>
        /// The Windows experience score (WinSPR/SystemScore) of the newest formal WinSAT
        /// assessment. Throws where there is none.
        /// </summary>
        public static double GetWindowsScoreValue()
        {
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            if (string.IsNullOrEmpty(windir))
            {
                throw new Exception("WINDIR is not set");
            }
            string[] files = Directory.GetFiles(Path.Combine(windir, "Performance", "WinSAT", "DataStore"), "*Formal.Assessment*.WinSAT.xml");
            if (files.Length == 0)
            {
                throw new Exception("No WinSAT assessment found");
            }
            // The file names start with the assessment's date and time, so the last one is the
            // newest.
            Array.Sort(files, StringComparer.Ordinal);
            XmlDocument doc = new XmlDocument();
            doc.Load(files[files.Length - 1]);
            XmlNode node = doc.SelectSingleNode("/WinSAT/WinSPR/SystemScore");
            if (node == null)
            {
                throw new Exception("No SystemScore in " + files[files.Length - 1]);
            }
            return double.Parse(node.InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The point-of-sale (GDC) database; made by syncGdcDb.
        /// </summary>
        public static Front.mysql.MySqlScopeClass gdcDb;

        // Whether the failure that lasts now is already logged.
        private static bool gdcFailureLogged;

        /// <summary>
        /// Makes gdcDb from program_set.ini [GDC] (CONNECTION_STRING, encrypted; SERVER_IP for
        /// @SERVER_IP@) on first use, and answers whether the database answers. Not set or not
        /// reachable answers false; it is logged once while it lasts.
        /// </summary>
        public static bool syncGdcDb()
        {
            try
            {
                if (gdcDb == null)
                {
                    LoginDataHost.IniFile ini = new LoginDataHost.IniFile(System.Windows.Forms.Application.StartupPath + "/program_set.ini");
                    string connection = ini.IniReadvalue("GDC", "CONNECTION_STRING");
                    if (string.IsNullOrEmpty(connection))
                    {
                        logGdcFailure("GDC: program_set.ini has no [GDC] CONNECTION_STRING");
                        return false;
                    }
                    Front.mysql.MySqlScopeClass db = new Front.mysql.MySqlScopeClass(connection);
                    db.UserHostIP = ini.IniReadvalue("GDC", "SERVER_IP");
                    gdcDb = db;
                }
                lock (gdcDb)
                {
                    gdcDb.ExecuteInt32("SELECT 1");
                }
                gdcFailureLogged = false;
                return true;
            }
            catch (Exception ex)
            {
                logGdcFailure("GDC: " + ex.Message);
                return false;
            }
        }

        private static void logGdcFailure(string message)
        {
            if (!gdcFailureLogged)
            {
                Log.LogError(message);
                gdcFailureLogged = true;
            }
        }

        /// <summary>
        /// A new message with the selected store (0 when none), the version and the time set.
        /// </summary>
        public static LogMsg getBaseLogMsg()
        {
            LogMsg msg = new LogMsg();
            msg.merchantId = selectMerchantEntity == null ? 0 : selectMerchantEntity.merchantId;
            msg.version = Version;
            msg.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return msg;
        }
    }
}
