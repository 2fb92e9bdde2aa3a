using System;
using System.IO;
using System.Windows.Forms;
using Front.utils;

namespace Front
{
    static class Program
    {
        /// <summary>
        /// Only one instance runs at a time: the first start holds a lock on a file beside
        /// Front.exe until it ends, and a second start that cannot take it shows
        /// Application_Running_Now and ends. (A file lock, because Mono's named mutexes are not
        /// seen by other processes.)
        /// </summary>
        [STAThread]
        static void Main()
        {
            FileStream instanceLock;
            try
            {
                instanceLock = new FileStream(Application.StartupPath + "/Front.lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                instanceLock.Lock(0, 1);
            }
            catch (IOException)
            {
                MessageBox.Show(UserConfig.langRes.GetString("Application_Running_Now"));
                return;
            }
            using (instanceLock)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }
    }
}
