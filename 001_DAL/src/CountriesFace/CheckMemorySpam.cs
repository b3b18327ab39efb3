/*
 * Loads pending command rows from the database into shared static lists. It also tracks when each
 * device was last seen and writes that time back to the Device table no more often than a set
 * interval. GetDBUserCmdData reads UserRecord rows with State 0, and GetDBExecutionData reads
 * DevicRecord rows with State 0, both oldest first. Each appends its rows to a static list on
 * PulicResultData. AddMacTime records device contacts in the static dicMac map and flags a device
 * once its last write is older than the MacTime setting. UpdateConTime then writes AccessTime for
 * flagged devices and clears their flags.
 */
using DBUtility;
using static DBUtility.Util;
using LTP.Common;
using Model.CountriesFace;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL.CountriesFace
{
    public  class CheckMemorySpam
    {
        //读取待下发的用户指令
        public void GetDBUserCmdData()
        {
            // Nothing here changes State or clears the target list before adding, so repeated
            // calls append each still-pending row again.
            string sqlstr = "select *  from  UserRecord where State =0 order by AddTime ";
            DataTable dtdata = DbHelperSQL.Query(sqlstr).Tables[0];
            DataRow row = null;
            if (dtdata.Rows.Count > 0)
            {
           
                UserDataList userData = null;
                for (int i = 0; i < dtdata.Rows.Count; i++)
                {
                   
                    // Each row is parsed in its own try. A row with a non-numeric State or
                    // CmdType, or an AddTime that cannot be converted, is logged and skipped, and
                    // the remaining rows still load.
                    try
                    {
                        row = dtdata.Rows[i];
                        userData = new UserDataList();
                        userData.TaskID = row["TaskID"].ToString();
                      userData.State = int.Parse(row["State"].ToString());
                        userData.JsonText = row["JsonText"].ToString();
                        userData.DeviceNumbe = row["DeviceNumber"].ToString();
                        userData.CmdType = int.Parse(row["CmdType"].ToString());
                        userData.AddTime = Convert.ToDateTime(row["AddTime"].ToString());

                        // Account is read only for UserRecord rows; the DevicRecord loop leaves it
                        // unset.
                        userData.Account = row["Account"].ToString();

                        PulicResultData.UserDataList.Add(userData);

                    }
                    catch (Exception es)
                    {
                        // The log title is today's date in yyyyMMdd form followed by a fixed
                        // description, and the exception message is the body.
                        new PulicResultData().AddLgoToTXT(DateTime.Now.ToString("yyyyMMdd") + "获取数据库中用户下发指令数据", es.Message);
                        continue;
                    }
 
                }

            }
        }
        //检查指令执行情况
        public void GetDBExecutionData()
        {
            // Same row-by-row loading as above, but from DevicRecord into
            // PulicResultData.ExecutionResult.
            string sqlstr = "select   *  from  DevicRecord where State=0 order by AddTime";
            DataTable dtdata = DbHelperSQL.Query(sqlstr).Tables[0];
            DataRow row = null;
            if (dtdata.Rows.Count > 0)
            {
                UserDataList userData = new UserDataList();
                for (int i = 0; i < dtdata.Rows.Count; i++)
                {

                    try
                    {
                        row = dtdata.Rows[i];
                        userData = new UserDataList();
                        userData.TaskID = row["TaskID"].ToString();
                        userData.State = int.Parse(row["State"].ToString());
                        userData.JsonText = row["JsonText"].ToString();
                        userData.DeviceNumbe = row["DeviceNumber"].ToString();
                        userData.CmdType = int.Parse(row["CmdType"].ToString());
                        userData.AddTime = Convert.ToDateTime(row["AddTime"].ToString());
                      
                        PulicResultData.ExecutionResult.Add(userData);
                        
                    }
                    catch (Exception es)
                    {
                        new PulicResultData().AddLgoToTXT(DateTime.Now.ToString("yyyyMMdd") + "获取数据库种设备执行的数据", es.Message);
                        continue;
                    }

                }

            }
        }

        /// <summary>
        /// Read once when the class is first used. It is the number of minutes that must pass after
        /// the last AccessTime write before a device is flagged again, and it is 5 when MacTime is
        /// absent. A MacTime value that is not an integer makes int.Parse throw during type
        /// initialization.
        /// </summary>
        static int min = System.Configuration.ConfigurationManager.AppSettings["MacTime"] == null ? 5 : int.Parse(System.Configuration.ConfigurationManager.AppSettings["MacTime"].ToString());
       
        /// <summary>
        /// Static and shared by every instance across the process, keyed by DeviceNumber.
        /// </summary>
        public static Dictionary<string, MacTimeInfo> dicMac = new Dictionary<string, MacTimeInfo>();
        //添加设备时间
        public  void AddMacTime(Device device)
        {
            DateTime dateTime = System.DateTime.Now;
            //如何有添加,如果没有直接添加进去
            if (dicMac.ContainsKey(device.DeviceNumber))
            {
                MacTimeInfo macTimeInfo = dicMac[device.DeviceNumber];
                //如何大于了更新时间，就去修改
                if (macTimeInfo.dte.AddMinutes(min) < dateTime)
                {
                    dicMac[device.DeviceNumber].update = true;
                    dicMac[device.DeviceNumber].device = device;
                }
                else
                {
                    dicMac[device.DeviceNumber].update = false;
                }
            }
            else
            {
                // A device seen for the first time is flagged at once with dte set to now, so the
                // next UpdateConTime writes it even though dte is recent.
                dicMac.Add(device.DeviceNumber, new MacTimeInfo(device, dateTime, true));
            }
        }
        
        //更新链接时间
        public  void UpdateConTime()
        {
            MacTimeInfo _m;
            string _sql;
            // Changes go through the stored MacTimeInfo objects and no dictionary entry is
            // reassigned, so updating while iterating Keys does not alter the dictionary.
            foreach (string key in dicMac.Keys)
            {
                _m = dicMac[key];
                if (_m.update)
                {
                    // Only rows with DeleteState=1 receive the database server's current time. dte
                    // takes the application's clock, so the next window is measured from this
                    // moment.
                    _sql = "update Device set AccessTime=GETDATE() where DeviceNumber=@DeviceNumber and DeleteState=1 ";
                    DbHelperSQL.ExecuteSql(_sql, new SqlParameter("@DeviceNumber", _m.device.DeviceNumber));
                    _m.update = false;
                    _m.dte = DateTime.Now;
                }

            }
        }

        

    }
        /// <summary>
        /// Entry in dicMac for one device. update marks a pending AccessTime write, dte is the time
        /// of the last write or of the first sighting, and device is the latest Device seen.
        /// </summary>
        public class MacTimeInfo
        {
            public MacTimeInfo(Device device, DateTime dte, bool update)
            {
                this.update = update;
                this.dte = dte;
                this.device = device;
            }
            public bool update { get; set; }
            public DateTime dte { get; set; }
            public Device device { get; set; }
        }
        
    
}
