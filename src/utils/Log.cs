using System;
using System.Globalization;
using System.IO;

namespace Front.utils
{
    /// <summary>
    /// Day log files in the log folder beside Front.exe: yyyy-MM-dd.log, and yyyy-MM-dd_error.log
    /// for errors.
    /// </summary>
    public static class Log
    {
        private static readonly object fileLock = new object();

        // The folder of Front.exe: Application.StartupPath when the program runs, and the
        // output folder (not the test host's) under tests.
        private static string LogDir
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log"); }
        }

        public static void Write_Day(string text)
        {
            write(DateTime.Now.ToString("yyyy-MM-dd") + ".log", text);
        }

        public static void LogError(string text)
        {
            write(DateTime.Now.ToString("yyyy-MM-dd") + "_error.log", text);
        }

        /// <summary>
        /// Deletes the day files dated more than days days before today. Other files stay.
        /// </summary>
        public static void ClearOldLogFile(int days)
        {
            if (!Directory.Exists(LogDir))
            {
                return;
            }
            DateTime oldest = DateTime.Today.AddDays(-days);
            foreach (string file in Directory.GetFiles(LogDir, "*.log"))
            {
                string name = Path.GetFileName(file);
                DateTime day;
                if (name.Length >= 10 && DateTime.TryParseExact(name.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) && day < oldest)
                {
                    File.Delete(file);
                }
            }
        }

        private static void write(string fileName, string text)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(LogDir);
                File.AppendAllText(Path.Combine(LogDir, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }
    }
}
