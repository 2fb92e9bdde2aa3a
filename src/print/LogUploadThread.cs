/*
 * Runs a background loop that moves stored log entries out of the local store. Each pass fetches a
 * batch from UserConfig.globalSqlite, hands it to ApiService.doUploadLog, deletes exactly the
 * uploaded ids, and then waits before the next pass.
 */
using System;
using System.Collections.Generic;
using Lostinet.JSON;
using Lostinet.JSON.Serialization;
using DataClass;
using LoginDataHost;
using Front.utils;
using Front.utils.entity;


namespace Front.print
{
    public class LogUploadThread: ThreadClassBase
    {
        public override string LogKey
        {
            get
            {
                return "EVRADOR_LOG_UPLOAD_TASK";
            }
        }
        private JavaScriptSerializer jsonSerial = new JavaScriptSerializer();

        public override string ThreadName
        {
            get
            {
                return "ZBS日志上传线程";
            }
        }
        private IniFile _iniFile = new IniFile(System.Windows.Forms.Application.StartupPath + "/program_set.ini");

        public override void ExcuteTask()
        {
            ApiService api = new ApiService();
            while (this.StopThread == false)
            {
                if (this.StopThread)
                {
                    break;
                }
                ResetEvent.Reset();

                // 30 is passed as the batch size; an empty list skips the upload and goes straight
                // to the wait.
                List<LogEntity> lists = UserConfig.globalSqlite.getLogList(30);
                if (lists.Count>0)
                {
                    try
                    {
                        api.doUploadLog(lists);
                        List<string> ids = new List<string>();
                        foreach(LogEntity le in lists)
                        {
                            ids.Add(le.id.ToString());
                        }
                        // Removal runs only after doUploadLog returns; if it throws, the catch
                        // logs the error and the entries stay in the store for a later pass.
                        UserConfig.globalSqlite.removeLogIdList(ids);
                    }
                    catch (Exception e)
                    {
                        Log.LogError("Do Upload Log Error:" + e.ToString());
                    }
                    
                }

               
                // Returns after 5000 ms, or earlier when ResetEvent is set, so setting the event
                // wakes the loop without waiting out the interval.
                this.ResetEvent.WaitOne(5000);
            }
        }
    }
}
