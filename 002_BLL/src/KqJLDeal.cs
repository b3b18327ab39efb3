/*
 * Tracks which databases have received attendance records, then runs the database-side procedures
 * that move those records into the formal tables. AddDBTime is called with a device's cache entry
 * and records that device's database name in the shared static dicDB under a lock. DealKqJl walks
 * every name in dicDB and runs P_KqJLDeal and P_KqPhotoesDeal for each one. Each lock class pairs
 * a lock object with a Processing flag.
 */
using DAL;
using DBUtility;
using LTP.Common;
using Model;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace BLL
{
    /// <summary>
    /// This lock object and busy flag are shared by all threads; the flag lets a caller see that
    /// work is in progress without waiting on the lock.
    /// </summary>
    public static class KqJLDealLoack
    {
        public static object objLock = new object();
        // 是否正在处理
        public static bool Processing = false;
    }

    public static class KqJLDealAddLoack
    {
        public static object objLock = new object();
        // 是否正在处理
        public static bool Processing = false;
    }


    public static class KqJLDeal
    {
        /// <summary>
        /// Minutes come from KqJLDealTime, with a default of 5; a non-numeric setting makes
        /// int.Parse throw when the class is first used.
        /// </summary>
        private static int min = ConfigurationManager.AppSettings["KqJLDealTime"] == null ? 5 : int.Parse(ConfigurationManager.AppSettings["KqJLDealTime"].ToString());
        /// <summary>
        /// The mode is read once at first use; a value of 3 or 4 makes DealKqJl address each
        /// database by name.
        /// </summary>
        private static string SiteAndAttendance = cache.GetSiteAndAttendance();

        /// <summary>
        /// 影响生成考勤明细表的记录
        /// </summary>
        public static Dictionary<string, DBTimeInfo> dicDB = new Dictionary<string, DBTimeInfo>();

        /// <summary>
        /// 更新数据库记录处理时间
        /// </summary>
        public static void AddDBTime(LTPCache _mac)
        {
            // If another call has set Processing, this call returns at once and records nothing
            // rather than waiting.
            if (!KqJLDealAddLoack.Processing)
            {

                lock (KqJLDealAddLoack.objLock)
                {
                    try
                    {
                        KqJLDealAddLoack.Processing = true;


                        DateTime dtetmp = DateTime.Now;
                        if (dicDB.ContainsKey(_mac.DBName))
                        {
                            DBTimeInfo dbInfo = dicDB[_mac.DBName];
                            // An entry older than min minutes is flagged for update. With min 5
                            // and dte 10:00, a call at 10:06 sets update to true and a call at
                            // 10:04 sets it to false.
                            if (dbInfo.dte.AddMinutes(min) < dtetmp)
                            {
                                dicDB[_mac.DBName].update = true;
                            }
                            else
                            {
                                dicDB[_mac.DBName].update = false;
                            }
                        }
                        else
                        {
                            // The first time a database is seen, it is stored with the current
                            // time and update set to true.
                            dicDB.Add(_mac.DBName, new DBTimeInfo(_mac.DBName, dtetmp, true));
                        }

                        // Processing is cleared on both the normal path and the exception path, so
                        // later calls are not skipped.
                        KqJLDealAddLoack.Processing = false;
                    }
                    catch (Exception proc)
                    {
                        LogManage.WriteLog(Model.AccessLog.AllLogType.ALog.ToString(), string.Format("【KqJLDeal】设备：{0}更新设备记录处理时间异常", _mac.machine_sn));
                        KqJLDealAddLoack.Processing = false;
                    }
                }
            }
        }

        /// <summary>
        /// 处理考勤记录
        /// </summary>
        public static void DealKqJl()
        {
            string strSql = "";
            string strSql1 = "";

            // Every known database is processed on each run, each inside its own try, so one
            // failing database does not stop the rest.
            foreach (string db in dicDB.Keys)
            {
                try
                {
                    DBTimeInfo dbInfo = dicDB[db];
                    if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                    {
                        // Closing brackets are doubled so the name stays a single bracketed
                        // identifier: a]b becomes [a]]b].
                        string safeDb = db.Replace("]", "]]");
                        strSql = string.Format(" exec [{0}].dbo.P_KqJLDeal", safeDb);
                        strSql1 = string.Format(" exec [{0}].dbo.P_KqPhotoesDeal", safeDb);
                        DbHelperSQL.ExecuteSql(strSql);
                        DbHelperSQL.ExecuteSql(strSql1);
                    }
                    else
                    {
                        // Other modes run the procedures in the connection's default database,
                        // once for each entry in dicDB.
                        strSql = " exec dbo.P_KqJLDeal";
                        strSql1 = " exec dbo.P_KqPhotoesDeal";
                        DbHelperSQL.ExecuteSql(strSql);
                        DbHelperSQL.ExecuteSql(strSql1);
                    }

                    LogManage.WriteLog(Model.AccessLog.AllLogType.ALog.ToString(), string.Format("【DealKqJl】数据库{0}处理考勤记录到正式表成功", db), db);

                }
                catch (Exception proc)
                {
                    LogManage.WriteLog(Model.AccessLog.AllLogType.ALog.ToString(), string.Format("【DealKqJl】数据库{0}处理考勤记录到正式表异常，异常信息如下：{1}", db, proc.Message + proc.StackTrace), db);
                }

            }

        }

    }

    /// <summary>
    /// Per-database entry in dicDB: the database name, a time and the update flag set by AddDBTime.
    /// </summary>
    [Serializable]
    public class DBTimeInfo
    {
        private string _db;
        private DateTime _dte = new DateTime(2000, 1, 1);
        private bool _update;

        public DBTimeInfo(string _db, DateTime _dte, bool _update)
        {
            this.db = _db;
            this.dte = _dte;
            this.update = _update;
        }

        public string db
        {
            get
            {
                return _db;
            }
            set
            {
                _db = value;
            }

        }

        public DateTime dte
        {
            get
            {
                return _dte;
            }
            set
            {
                _dte = value;
            }

        }

        public bool update
        {
            get
            {
                return _update;
            }
            set
            {
                _update = value;
            }

        }
    }
}
