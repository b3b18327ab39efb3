/*
 * Tracks, per device serial number, when the device's connection time was last saved and whether
 * it needs saving again, and writes device details to the Machines table. AddMacTime runs as
 * devices report in and marks an entry for update only once the configured MacTime number of
 * minutes (default 5) has passed since the last save. UpdateConTime later walks dicMac, runs the
 * UPDATE for each marked entry, clears the mark and restarts the interval. UpdateIp writes user
 * count, edition and an optional IP at once, without using the dictionary.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Model;
using System.Configuration;
namespace BLL
{
    /// <summary>
    /// 记录设备最后更新时间的线程
    /// </summary>
    public static class MacTimeLoack
    {
        /// <summary>
        /// 定义锁对象
        /// </summary>
        public static object objLock = new object();
        
        //定义一个执行状态,避免重复执行
        public static bool Processing = false;
    }
    public static class MacTimeAddLoack
    {
        /// <summary>
        /// 定义锁对象
        /// </summary>
        public static object objLock = new object();

        //定义一个执行状态,避免重复执行
        public static bool Processing = false;
    }
    /// <summary>
    /// 记录设备最后更新时间
    /// </summary>
    public static class MacTime
    {
        /// <summary>
        /// 最后更新时间的分钟数间隔
        /// </summary>
        private static int min = System.Configuration.ConfigurationManager.AppSettings["MacTime"]==null?5: int.Parse(System.Configuration.ConfigurationManager.AppSettings["MacTime"].ToString());
        /// <summary>
        /// 设备字典集合，key:机器序列号，日期最后更新时间
        /// </summary>
        public static Dictionary<string, MacTimeInfo> dicMac = new Dictionary<string, MacTimeInfo>();
        public static void AddMacTime(Model.LTPCache _mac)
        {
            AddMacTime(_mac,DateTime.Now);
        }
        /// <summary>
        /// Example with the default 5 minutes: after a save at 10:00, a report at 10:04 clears
        /// update, and a report at 10:06 sets it and stores the newer cache object. dte is not
        /// moved here; only UpdateConTime resets it.
        /// </summary>
        public static void AddMacTime(Model.LTPCache _mac,DateTime dtCon)
        {
            try
            {
                DateTime dt = dtCon;
                if (dicMac.ContainsKey(_mac.machine_sn))//如果包含设备序列号
                {
                    MacTimeInfo macTime = dicMac[_mac.machine_sn];
                    if (macTime.dte.AddMinutes(min) < dt)//如果包含
                    {
                        dicMac[_mac.machine_sn].update = true;
                        dicMac[_mac.machine_sn].mac = _mac;
                    }
                    else
                    {
                        dicMac[_mac.machine_sn].update = false;
                    }
                }
                else
                {
                    // A device seen for the first time is marked at once, so its first save does
                    // not wait for the interval.
                    dicMac.Add(_mac.machine_sn, new MacTimeInfo(_mac, dt, true));
                }
            }
            catch (Exception ee)
            {
                // Failures are only queued in the LogManage buffer; nothing is rethrown.
                LogManage.WriteLog(Model.AccessLog.AllLogType.SYS.ToString(),string.Format("【MacTime】设备：{0}更新设备时间异常", _mac.machine_sn));
            }
        }

        /// <summary>
        /// 最后活动时间，并保存
        /// </summary>
        public static void UpdateConTime()
        {
            string sql = "";
            string SiteAndAttendance = DAL.cache.GetSiteAndAttendance();
            // The loop changes properties of the stored MacTimeInfo objects, not the dictionary
            // itself, so enumerating Keys stays valid.
            foreach (string sn in dicMac.Keys)
            {
                try
                {
                    MacTimeInfo macTime = dicMac[sn];
                    if (macTime.update)
                    {
                        // Modes "3" and "4" qualify the table with the device's database. A ] in
                        // the name is doubled so the bracketed name stays intact; for example, A]B
                        // becomes [A]]B]. Other modes use the connection's default database.
                        string db = SiteAndAttendance == "3" || SiteAndAttendance == "4" ? "[" + (macTime.mac.DBName ?? "").Replace("]", "]]") + "]." : "";
                        sql = "UPDATE " + db + "dbo.Machines SET CNTTimes=GETDATE() WHERE machine_sn=@machine_sn AND Deleted=0";
                        DBUtility.DbHelperSQL.ExecuteSql(sql, new SqlParameter("@machine_sn", macTime.mac.machine_sn ?? ""));
                        // The edition column is written only when the cached edition is not blank
                        // and the mode is not "1".
                        if (!string.IsNullOrWhiteSpace(macTime.mac.edition)&& SiteAndAttendance != "1")
                        {
                            sql = "UPDATE " + db + "dbo.Machines SET edition=@edition WHERE machine_sn=@machine_sn AND Deleted=0";
                            DBUtility.DbHelperSQL.ExecuteSql(sql, new SqlParameter("@edition", macTime.mac.edition), new SqlParameter("@machine_sn", macTime.mac.machine_sn ?? ""));
                        }
                        // Reached only after the UPDATE succeeded. If it throws, update stays true
                        // and the device is tried again on the next pass. Setting dte to the local
                        // clock starts the next interval.
                        dicMac[sn].update = false;
                        dicMac[sn].dte = DateTime.Now;
                    }
                }
                catch (Exception ee)
                {
                    LogManage.WriteLog(Model.AccessLog.AllLogType.SYS.ToString(), string.Format("【UpdateConTime】设备：{0}更新设备时间异常，异常信息如下：{1}",sn ,ee.Message+ee.StackTrace));
                }
            }
        }

        /// <summary>
        /// 最后活动时间，并保存
        /// </summary>
        public static void UpdateIp(Model.LTPCache ma,string personCount, string fireware, string ip)
        {
            try
            {
                // Takes the mode from DBUtility.Util, not from DAL.cache as UpdateConTime does.
                string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
                switch (SiteAndAttendance)
                {
                    // Mode "1" uses no database prefix and matches on Area = DeptID as well as the
                    // serial. Values are formatted into the SQL text and usercount is unquoted, so
                    // personCount has to be numeric text.
                    case "1":
                        {
                            if (!string.IsNullOrWhiteSpace(ip))
                                DBUtility.DbHelperSQL.ExecuteSql(string.Format("UPDATE Machines SET usercount={0},edition='{3}',IP='{4}' WHERE machine_sn='{1}' and Area='{2}'",personCount, ma.machine_sn, ma.DeptID, fireware, ip));
                            else
                                DBUtility.DbHelperSQL.ExecuteSql(string.Format("UPDATE Machines SET usercount={0},edition='{3}' WHERE machine_sn='{1}' and Area='{2}'", personCount, ma.machine_sn, ma.DeptID, fireware));
                            break;
                        }
                    // Every other mode targets the device's own database by DBName and matches on
                    // the serial only.
                    default:
                        {
                            if (!string.IsNullOrWhiteSpace(ip))
                                DBUtility.DbHelperSQL.ExecuteSql(string.Format("UPDATE [{2}].dbo.Machines SET usercount={0},edition='{3}',IP='{4}' WHERE machine_sn='{1}'", personCount, ma.machine_sn, ma.DBName, fireware, ip));
                            else
                                DBUtility.DbHelperSQL.ExecuteSql(string.Format("UPDATE [{2}].dbo.Machines SET usercount={0},edition='{3}' WHERE machine_sn='{1}'", personCount, ma.machine_sn, ma.DBName, fireware));
                            break;
                        }
                }
            }
            catch (Exception ee)
            {
                LogManage.WriteLog(Model.AccessLog.AllLogType.SYS.ToString(), string.Format("【UpdateIp】设备：{0}更新设备IP异常，异常信息如下：{1}", ma.machine_sn, ee.Message + ee.StackTrace));
            }
        }
    }
    /// <summary>
    /// Per-device entry shared through dicMac; AddMacTime and UpdateConTime change its fields in
    /// place.
    /// </summary>
    [Serializable]
    public class MacTimeInfo
    {
        private Model.LTPCache _mac;
        /// <summary>
        /// 最后更新时间
        /// </summary>
        private DateTime _dte =new DateTime(2000, 1, 1);
        /// <summary>
        /// 是否已更新到数据库
        /// </summary>
        private bool _update;

        public MacTimeInfo(Model.LTPCache _mac, DateTime _dte, bool _update)
        {
            this.mac = _mac;
            this.dte = _dte;
            this.update = _update;
        }

        public Model.LTPCache mac
        {
            get
            {
                return _mac;
            }

            set
            {
                _mac = value;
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
