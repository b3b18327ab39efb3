/*
 * Keeps the local SQL Server device and staff tables in step with the WO platform over HTTP, and
 * runs the device commands queued in MachineOperComm against it. Each batch method first calls
 * CreateUPCol, which adds the UP_*_WO tracking columns its SQL reads. It then selects the rows
 * those columns mark as pending or changed, calls the platform through PostData or GetData with
 * the shared token field, and writes the outcome back, so the next pass picks up only what is
 * still pending. Command handling reads each device's pending commands, runs them on a per-device
 * thread and records every outcome through Updata.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DBUtility;
using Model;
using Newtonsoft.Json;
using LTP.Common;
using System.Net;
using System.Linq;
using System.Text;

namespace BLL.WO
{
    using AccessLog = Model.AccessLog;
    /// <summary>
    /// WO平台 设备与人员同步
    /// </summary>
    public class WOBLL
    {
        /// <summary>
        /// App key and secret go into the auth request. GenSign joins key, timestamp and secret in
        /// that order to build the signature, so both must match the app id below.
        /// </summary>
        private String yf_AppKey;
        private String yf_AppSecret;
        /// <summary>
        /// First path segment of every platform URL built in this class, including auth, device,
        /// person, face and webhook calls.
        /// </summary>
        private String yf_AppId;
        /// <summary>
        /// Root folder for photo files in mode "1". PushEmpPhoto joins it with the relative
        /// EmpPhotoNow path read from EmpInfo.
        /// </summary>
        private String photoPath;
        /// <summary>
        /// Picks the SQL variant. "1" reads dbo tables, takes photos from files and only takes
        /// staff whose department is some device's Area. Other values read dbName-prefixed tables
        /// and take photo bytes from RsEmpPhoto. GetAllMac also has separate device queries for
        /// "2", "3" and "4".
        /// </summary>
        private String SiteAndAttendance;
        /// <summary>
        /// Set by GetAllCommand to the device whose commands it is reading. Only that same call
        /// reads it, so each call overwrites the value left by the previous one.
        /// </summary>
        private Model.LTPCache LTPCacheInfo;
        /// <summary>
        /// Token sent in the token header of every platform call. Batch methods replace it in place
        /// when a reply mentions the token, so later rows in the same loop use the new value.
        /// </summary>
        public string token = "";
        /// <summary>
        /// Either empty, so SQL targets the connection's own database, or "[name].dbo.". It is
        /// placed directly before table names in every formatted statement.
        /// </summary>
        private string dbName = "";
        /// <summary>
        /// Bare database name, used in log calls and cache keys. It is empty whenever dbName is
        /// empty.
        /// </summary>
        private string dbNameDesc = "";
        /// <summary>
        /// Table names handed to CreateUPCol, so the tracking columns are added to Machines and
        /// EmpInfo.
        /// </summary>
        private string Machines = "Machines";
        private string EmpInfo = "EmpInfo";

        #region 创建设备 创建人员 https://www.showdoc.cc/uniubi?page_id=4543416336995

        /// <summary>
        /// 创建设备 创建人员
        /// </summary>
        /// <param name="_yf_AppKey">WO_YfAppKey</param>
        /// <param name="_yf_AppSecret">WO_YfAppSecret</param>
        /// <param name="_yf_AppId">WO_YfAppId</param>
        /// <param name="_photoPath">PhotoPath 照片路径</param>
        /// <param name="SiteAndAttendance">SiteAndAttendance 门店考勤 门店考勤1门店2工地考勤系统3</param>
        public WOBLL(String _yf_AppKey, String _yf_AppSecret, String _yf_AppId, String _photoPath, String _SiteAndAttendance)
        {
            this.yf_AppKey = _yf_AppKey;
            this.yf_AppSecret = _yf_AppSecret;
            this.yf_AppId = _yf_AppId;
            this.photoPath = _photoPath;
            this.SiteAndAttendance = _SiteAndAttendance;
            // Takes the cached token or fetches a new one. If that fails the result is an empty
            // string, and every batch method then throws at its token check and logs instead of
            // calling the platform.
            token = GenToken(false);
        }

        /// <summary>
        /// 创建设备 创建人员
        /// </summary>
        /// <param name="_yf_AppKey">WO_YfAppKey</param>
        /// <param name="_yf_AppSecret">WO_YfAppSecret</param>
        /// <param name="_yf_AppId">WO_YfAppId</param>
        /// <param name="_photoPath">PhotoPath 照片路径</param>
        /// <param name="SiteAndAttendance">SiteAndAttendance 门店考勤 门店考勤1门店2工地考勤系统3</param>
        public WOBLL(String _yf_AppKey, String _yf_AppSecret, String _yf_AppId, String _photoPath, String _SiteAndAttendance, String _dbName, string _token)
        {
            this.yf_AppKey = _yf_AppKey;
            this.yf_AppSecret = _yf_AppSecret;
            this.yf_AppId = _yf_AppId;
            this.photoPath = _photoPath;
            this.SiteAndAttendance = _SiteAndAttendance;
            // An empty name leaves dbName and dbNameDesc empty. For example "S1" gives
            // "[S1].dbo.", so "{4}Machines" in the statements becomes "[S1].dbo.Machines".
            if (_dbName != "")
            {
                dbName = string.Format("[{0}].dbo.", _dbName);
                dbNameDesc = _dbName;
            }
            // The token is taken as given and no auth request is made here. An empty string makes
            // every batch method stop at its token check.
            this.token = _token;
            
        }

        #region 要用到的变量
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example, O'Brien becomes O''Brien. Null becomes an empty string rather than the text
            // "null".
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 修改数据状态
        /// </summary>
        /// <param name="rID">ID</param>
        /// <param name="succes">1成功-1失败</param>
        /// <param name="col_status">字段名</param>
        /// <param name="col_updatetime">字段名</param>
        private void PushDevicStausUpdate(string rID, int succes, string col_status, string col_updatetime)
        {
            // Writes the sync status and stamps UP_Time_WO with the server clock. The batch
            // queries compare ModifyTime against this stamp, so after this write a row is picked
            // again only once ModifyTime moves past it. rID is the id read by the caller, and the
            // column names come from CreateUPCol.
            string strSql = string.Format(@" update {4}Machines set {0}={1},{2}=getdate() where ID={3} ",
                col_status,
                succes,
                col_updatetime, rID, dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }

        /// <summary>
        /// 修改数据状态
        /// </summary>
        /// <param name="rID">ID</param>
        /// <param name="succes">1成功-1失败</param>
        /// <param name="col_status">字段名</param>
        /// <param name="col_updatetime">字段名</param>
        private void PushDevicStausUpdateAndTime(string rID, int succes, string col_status, string col_updatetime)
        {
            // Same as PushDevicStausUpdate, but ModifyTime is also set one hour past now.
            // ModifyTime > UP_Time_WO then still holds, so the row qualifies again on the next
            // pass. With status 0 it lands in the update query; with status -1 it lands in the add
            // query.
            string strSql = string.Format(@" update {4}Machines set {0}={1},{2}=getdate(),ModifyTime=DATEADD(HOUR,1,getdate()) where ID={3} ",
                col_status,
                succes,
                col_updatetime, rID, dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }

        /// <summary>
        /// 最后连接时间
        /// </summary>
        /// <param name="rSn">Machines ID</param>
        private void PushCNTTimes(string rSn)
        {
            // Rows are matched by serial, not by id, so every Machines row sharing this machine_sn
            // gets the same last-connection stamp.
            string strSql = string.Format(@" update {1}Machines set CNTTimes=getdate() where machine_sn='{0}' ", SqlText(rSn), dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }

        #endregion

        #region 设置设备

        /// <summary>
        /// 添加设备
        /// </summary>
        public void PushDevicAdd()
        {
            // Pushes new devices: rows with status -1, or status 2 that changed after the last
            // sync. Status -1 needs no time test, because a new row has no UP_Time_WO and a
            // comparison with NULL never holds. Success writes status 0.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                // Must run before the query, because it adds UP_Status_WO (default -1), UP_Time_WO
                // and ModifyTime when missing and returns the column names used in the SQL.
                CreateUPCol(Machines, dbName, ref col_updatetime, ref col_status);
                // Only devices that are not deleted, have devType '110' and have a serial longer
                // than ten characters are sent. The serial becomes the platform device key and the
                // alias becomes its tag.
                string sql = string.Format(@"SELECT id, machine_sn AS name,MachineAlias AS tag FROM {2}Machines 
            WHERE  Deleted=0 AND devType='110' AND LEN(machine_sn)>10  AND ({0}=-1 or ({0}=2 and ModifyTime>{1}))", col_status, col_updatetime, dbName);
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                // The check comes after the query, so the tracking columns are still created on a
                // run without a token.
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string rID = dt.Rows[i]["id"].ToString();
                    string name = dt.Rows[i]["name"].ToString();
                    string tag = dt.Rows[i]["tag"].ToString();
                    // The serial is the device key in the path, and recType 1 is fixed in the path
                    // for every device added here.
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/recType/1", yf_AppId, name);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();
                        _StrData.Append(@"{""name"":""" + name + @""",""tag"":""" + tag + @"""}");

                        string str = PostData(apiurl, "POST", _StrData.ToString(), token);
                        ReturnObjInfo<MacData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                        // A WO_EXP-103 reply is handled like success: the device is logged as
                        // added and then enabled just like a fresh one.
                        if (ret.result == 1 || ret.code == "WO_EXP-103")
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}", name, (ret.code + ret.msg)), dbNameDesc);
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}成功", name, tag), dbNameDesc);
                            // Status 0 and the connection stamp are written only when enabling
                            // works. If enabling fails after result 1, the status stays as it was
                            // read, so the add pass tries the row again next time.
                            if (PushDevicEnable(name, tag))
                            {
                                PushDevicStausUpdate(rID, 0, col_status, col_updatetime);
                                PushCNTTimes(name);
                                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}后启用设备成功", name, tag), dbNameDesc);
                            }
                            else
                            {
                                //启用设备失败 设备已经存在
                                if (ret.code == "WO_EXP-103")
                                {
                                    // Status 0 with ModifyTime pushed ahead moves this row to the
                                    // update pass, which sends PUT and tries the enable call
                                    // again.
                                    PushDevicStausUpdateAndTime(rID, 0, col_status, col_updatetime);
                                }
                            }
                        }
                        else
                        {
                            // A msg that mentions the token forces a new one. The current row is
                            // not retried now and stays pending for the next pass; later rows in
                            // this loop use the new token.
                            if (ret.msg.IndexOf("token") >= 0)
                            {
                                token = GenToken(true);
                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}失败，信息如下:{2}", name, tag, (ret.code + ret.msg)), dbNameDesc);
                        }
                    }
                    catch (Exception EX)
                    {
                        // A failure on one device is logged and the loop carries on with the next
                        // row. The row's status is untouched, so it stays eligible.
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 修改设备
        /// </summary>
        public void PushDevicUpdate()
        {
            // Resends devices already pushed (status 0 or 1) whose ModifyTime is later than
            // UP_Time_WO. Success writes status 1 with a fresh UP_Time_WO, which ends the match
            // until the next local edit.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                CreateUPCol(Machines, dbName, ref col_updatetime, ref col_status);

                string sql = string.Format(@"SELECT id, machine_sn AS name,MachineAlias AS tag FROM {2}Machines 
            WHERE  Deleted=0 AND devType='110' AND LEN(machine_sn)>10  AND ({0}=0 or {0}=1 ) and ModifyTime>{1} ", col_status, col_updatetime, dbName);
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string rID = dt.Rows[i]["id"].ToString();
                    string name = dt.Rows[i]["name"].ToString();
                    string tag = dt.Rows[i]["tag"].ToString();
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}", yf_AppId, name);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();
                        _StrData.Append(@"{""name"":""" + name + @""",""recType"":""1"",""tag"":""" + tag + @"""}");

                        // The PUT on the device path replaces name, recType and tag on the
                        // platform. The device key itself cannot change here, because it is the
                        // serial in the path.
                        string str = PostData(apiurl, "PUT", _StrData.ToString(), token);
                        ReturnObjInfo<MacData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                        if (ret.result == 1)
                        {
                            // If enabling fails nothing is written, so the row still matches the
                            // update query and is sent again on the next pass.
                            if (PushDevicEnable(name, tag))
                            {
                                PushDevicStausUpdate(rID, 1, col_status, col_updatetime);
                                PushCNTTimes(name);
                                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改设备{0}-{1}成功", name, tag), dbNameDesc);
                            }
                        }
                        else
                        {
                            if (ret.msg.IndexOf("token") >= 0)
                            {
                                token = GenToken(true);
                            }
                            // WO_EXP-100 sends the row back to status -1 with ModifyTime pushed
                            // ahead, so the add pass creates the device again. Any other failure
                            // leaves the row as read, for a retry next pass.
                            if (ret.code == "WO_EXP-100")
                            {
                                PushDevicStausUpdateAndTime(rID, -1, col_status, col_updatetime);
                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改设备{0}-{1}失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);
                        }
                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改设备{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改设备异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        public void PushDevicDelete()
        {
            // Removes devices flagged Deleted=1 that were pushed: status 0 rows always, status 1
            // rows only when changed after the last sync. Status 2 marks a finished delete and is
            // not selected again.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                CreateUPCol(Machines, dbName, ref col_updatetime, ref col_status);

                string sql = string.Format(@"SELECT id, machine_sn AS name,MachineAlias AS tag FROM {2}Machines 
            WHERE  Deleted=1 AND devType='110' AND LEN(machine_sn)>10  AND ({0}=0 or ({0}=1 and ModifyTime>{1}))", col_status, col_updatetime, dbName);
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string rID = dt.Rows[i]["id"].ToString();
                    string name = dt.Rows[i]["name"].ToString();
                    string tag = dt.Rows[i]["tag"].ToString();
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}", yf_AppId, name);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();

                        // DELETE carries an empty body. PostData still sets ContentLength 0 and
                        // writes a zero-length stream.
                        string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                        ReturnObjInfo<MacData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                        if (ret.result == 1)
                        {
                            // After the delete the device is also disabled. Status 2 is written
                            // only when both calls succeed; otherwise the row stays as read and
                            // the delete is tried again next pass.
                            if (PushDevicDisable(name, tag))
                            {
                                PushDevicStausUpdate(rID, 2, col_status, col_updatetime);
                                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除设备{0}-{1}成功", name, tag), dbNameDesc);
                            }
                        }
                        else
                        {
                            // On WO_EXP-100 the status becomes -1. Neither the delete query
                            // (status 0 or 1) nor the add query (Deleted=0) selects that, so the
                            // row leaves device sync.
                            if (ret.code == "WO_EXP-100")
                            {
                                PushDevicStausUpdate(rID, -1, col_status, col_updatetime);
                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除设备{0}-{1}失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);
                        }
                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除设备{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除设备异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 查询在线设备
        /// </summary>
        public void GetDevicOnline()
        {
            // Asks about each pushed, active devType 110 device with one request per device.
            // CNTTimes is stamped only when the platform reports the device online, so offline
            // devices keep their last stamp.
            try
            {
                if (token == "") throw new Exception("令牌获取失败");

                // UP_Status_WO>=0 limits the check to devices the add pass has already created on
                // the platform.
                string sql = string.Format(@"
                SELECT ID,machine_sn
                FROM   {0}Machines AS t
                WHERE   t.devType='110' and t.Deleted=0  AND t.UP_Status_WO>=0 ", dbName);
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                string ret = "";
                string deviceKeys = "";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    deviceKeys = dt.Rows[i]["machine_sn"].ToString();
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/onlineState?deviceKeys={1}", yf_AppId, deviceKeys.ToString());
                    try
                    {
                        // Only the first element of data is read, because each request names a
                        // single device key.
                        ret = GetData(apiurl, token);
                        ReturnObjInfoList<MacOnline> result = JsonConvert.DeserializeObject<ReturnObjInfoList<MacOnline>>(ret);
                        //更新最后连接时间
                        if (result.result == 1 && result.data != null && result.data[0].online == true)
                        {
                            PushCNTTimes(deviceKeys);
                        }
                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("更新设备{0}连接时间异常，信息如下:{1}", deviceKeys, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("更新设备连接时间异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 设备启用接口
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool PushDevicEnable(string name, string tag)
        {
            // Returns true when the enable call succeeds or answers WO_EXP-105. Any other reply,
            // or an exception, returns false after logging, and the callers then skip their status
            // write.
            bool isSucces = false;
            try
            {
                // PUT with an empty body; the state change is carried by the path alone.
                string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/enable", yf_AppId, name);
                string _StrData = "";
                string str = PostData(apiurl, "PUT", _StrData, token);
                ReturnObjInfo<MacData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                if (ret.result == 1 || ret.code == "WO_EXP-105")
                {
                    isSucces = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}启用成功", name, tag), dbNameDesc);
                }
                else
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}启用失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}启用异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
            }
            return isSucces;
        }
        /// <summary>
        /// 设备禁用接口
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool PushDevicDisable(string name, string tag)
        {
            // Same shape as PushDevicEnable, but only result 1 counts as success, so
            // PushDevicDelete writes status 2 only after a clean disable.
            bool isSucces = false;
            try
            {
                string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/disable", yf_AppId, name);
                string _StrData = "";
                string str = PostData(apiurl, "PUT", _StrData, token);
                ReturnObjInfo<MacData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                if (ret.result == 1)
                {
                    isSucces = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}禁用成功", name, tag), dbNameDesc);
                }
                else
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}禁用失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}禁用异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
            }
            return isSucces;
        }
        #endregion

        #region token

        /// <summary>
        /// 获取签名
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="timestamp"></param>
        public void GenSign(ref string sign, ref string timestamp)
        {
            //JS的ticks起始1970-01-01 00:00:00.000
            DateTime dtb = new DateTime(1970, 1, 1);
            //标准时间 Ticks除以10000，即是标准时间时间戳      
            timestamp = ((DateTime.Now.ToUniversalTime().Ticks - dtb.Ticks) / 10000).ToString();
            // timestamp is milliseconds since the Unix epoch in UTC. Ticks are 100 ns each, so
            // dividing the tick difference by 10000 gives ms; for example, 10,000,000 ticks (one
            // second) gives 1000. sign is Util.YFEncode of appKey, timestamp and secret joined in
            // that order, then lower-cased. GenToken sends both values together, so they must come
            // from the same call.
            sign = Util.YFEncode(this.yf_AppKey + timestamp.ToString() + this.yf_AppSecret).ToLower();//转小写
        }

        /// <summary>
        /// 获取一个令牌
        /// 正常情况 6小时更换一次令牌 
        /// </summary>
        /// <returns></returns>
        public string GenToken(bool force)
        {
            // Returns the cached token unless force is true. Otherwise it signs a GET to the auth
            // path and caches the returned data string. The cache key YFToken is shared by every
            // instance in the process, whatever app id that instance uses.
            string retString = "";
            //读取缓存推送数据 6小时获取一次新的认证令牌
            string strcachekey = "YFToken";
            object objModel = LTP.Common.DataCache.GetCache(strcachekey);
            //有缓存,并且有值,直接返回
            if (objModel != null && force == false)
            {
                // A cached value is returned without asking the platform. Callers that receive a
                // token error pass force to get past it.
                retString = (string)objModel;
            }
            else
            {
                string ret = "";
                try
                {
                    string sign = "";
                    string timestamp = "";
                    GenSign(ref sign, ref timestamp);
                    //拼接url顺序  地址+密钥，时间戳和加密后的sign

                    string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/auth", yf_AppId);
                    //添加参数
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiurl);
                    // The auth call carries appKey, timestamp and sign as headers, not in the
                    // query string.
                    request.Method = "GET";
                    request.Headers.Add("appKey", this.yf_AppKey);
                    request.Headers.Add("timestamp", timestamp.ToString());
                    request.Headers.Add("sign", sign);
                    request.Accept = "text/html, application/xhtml+xml, */*";
                    request.ContentType = "application/json";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        ret = sr.ReadToEnd();
                    }

                    ReturnObj _ReturnObj = JsonConvert.DeserializeObject<ReturnObj>(ret);
                    // Only result 1 with a non-empty data string counts. Anything else returns an
                    // empty string and leaves the cache as it was, so a failed forced refresh does
                    // not overwrite the old token.
                    if (_ReturnObj != null && _ReturnObj.result == 1 && !string.IsNullOrEmpty(_ReturnObj.data))
                    {
                        retString = _ReturnObj.data;
                        // Absolute expiry six hours from now with no sliding window, so without
                        // force a new token is requested at most every six hours.
                        LTP.Common.DataCache.SetCache(strcachekey, _ReturnObj.data, DateTime.Now.AddHours(6), TimeSpan.Zero);
                    }
                    //{"result":1,"code":"ok","msg":"成功","data":""} 
                }
                catch (Exception EX)
                {
                    ret = "{\"result\":-99,\"code\":\"failure\",\"msg\":\"" + EX.Message + "\",\"data\":\"\"}";
                }
            }
            // Empty on any failure, including the exceptions caught above, which are not logged.
            return retString;
        }
        #endregion

        #region 请求及返回
        /// <summary>
        /// 请求接口
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="_body"></param>
        /// <param name="_token"></param>
        /// <returns></returns>
        public string PostData(string url, string method, string _body, string _token)
        {
            // Returns the raw reply text. Any exception becomes a JSON reply with result -99, code
            // failure and the exception text in msg, so callers can always read result and msg the
            // same way. This includes the WebException that HttpWebRequest throws for non-success
            // HTTP statuses.
            string ret = "";
            try
            {
                string sign = "";
                string timestamp = "";
                GenSign(ref sign, ref timestamp);
                //编码
                Encoding encode = Encoding.UTF8;
                //添加参数
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // method is used as given (POST, PUT or DELETE). GET requests go through GetData,
                // because HttpWebRequest rejects a request body on GET.
                request.Method = method;
                request.Headers.Add("token", _token);
                request.Accept = "text/html, application/xhtml+xml, */*";
                request.ContentType = "application/json";
                // The body is UTF-8, and ContentLength is set before the stream is written. An
                // empty body writes zero bytes.
                byte[] buffer = encode.GetBytes(_body);
                request.ContentLength = buffer.Length;
                request.GetRequestStream().Write(buffer, 0, buffer.Length);
                //返回信息
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    ret = sr.ReadToEnd();
                }
                //{"result":1,"code":"ok","msg":"成功","data":""} 
            }
            catch (Exception EX)
            {
                ret = "{\"result\":-99,\"code\":\"failure\",\"msg\":\"" + EX.Message + "\",\"data\":null}";
            }
            return ret;
        }

        /// <summary>
        /// 请求接口
        /// </summary>
        /// <param name="url"></param>
        /// <param name="_token"></param>
        /// <returns></returns>
        public string GetData(string url, string _token)
        {
            // Same reply handling as PostData, including the result -99 reply on exceptions, but
            // no body is sent. Used for GET lookups: the person query, online state and
            // authorization pages.
            string ret = "";
            try
            {
                string sign = "";
                string timestamp = "";
                GenSign(ref sign, ref timestamp);
                //添加参数
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Headers.Add("token", _token);
                request.Accept = "text/html, application/xhtml+xml, */*";
                request.ContentType = "application/json";
                //返回信息
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    ret = sr.ReadToEnd();
                }
                //{"result":1,"code":"ok","msg":"成功","data":""} 
            }
            catch (Exception EX)
            {
                ret = "{\"result\":-99,\"code\":\"failure\",\"msg\":\"" + EX.Message + "\",\"data\":null}";
            }
            return ret;
        }
        /// <summary>
        /// Reply envelope whose data is a string. The auth call reads the token from data;
        /// GetDownjl reads only result and msg.
        /// </summary>
        public class ReturnObj
        {
            public int result { get; set; }
            public string code { get; set; }
            public string msg { get; set; }
            //data在Token时为String
            public string data { get; set; }
        }
        /// <summary>
        /// Device record carried in data by device replies. The callers here read only result, code
        /// and msg of these replies, including the face upload reply.
        /// </summary>
        public class MacData
        {
            public string appId { get; set; }
            public string deviceKey { get; set; }
            public string tag { get; set; }
            public string name { get; set; }
            public int state { get; set; }
            public int onlineState { get; set; }
            public string versionNo { get; set; }
            public string lastActiveTime { get; set; }
            public string createTime { get; set; }
            public int type { get; set; }
            public int recType { get; set; }

        }
        /// <summary>
        /// One element of the online-state reply; GetDevicOnline reads only online.
        /// </summary>
        public class MacOnline
        {
            public string deviceKey { get; set; }
            public bool online { get; set; }
        }
        /// <summary>
        /// Paged form of online-state data with a total and a content list.
        /// </summary>
        public class DataMacOnline
        {
            public int total { get; set; }
            public List<MacOnline> content { get; set; }
        }
        /// <summary>
        /// Person record from person replies. PushEmpAdd stores guid from it in UP_GuID_WO, which
        /// later update, delete and command calls put in their paths.
        /// </summary>
        public class EmpData
        {
            public string appId { get; set; }
            public string cardNo { get; set; }
            public string idCardNo { get; set; }
            public string createTime { get; set; }
            public string guid { get; set; }
            public string name { get; set; }
            public string phone { get; set; }
            public string tag { get; set; }
        }
        /// <summary>
        /// Generic envelope where data is one object. Every branch in this class treats result 1 as
        /// success.
        /// </summary>
        public class ReturnObjInfo<T>
        {
            public int result { get; set; }
            public string code { get; set; }
            public string msg { get; set; }
            public T data { get; set; }
        }
        /// <summary>
        /// Envelope where data is a JSON array, so data[0] is the first element.
        /// </summary>
        public class ReturnObjInfoList<T>
        {
            public int result { get; set; }
            public string code { get; set; }
            public string msg { get; set; }
            public List<T> data { get; set; }
        }
        #endregion

        #endregion

        #region 人员管理 批量操作 https://www.showdoc.cc/uniubi?page_id=4543453245452100

        #region DevEmpInfo
        /// <summary>
        /// 设备授权人员信息
        /// </summary>
        public class DevEmpInfo
        {
            /// <summary>
            /// Face model entry of an authorization record. GetDevEmps counts only the entries
            /// whose state is 2.
            /// </summary>
            public class FaceOutputsItem
            {
                //人员guid
                public string personGuid { get; set; }
                //人脸模型guid
                public string faceGuid { get; set; }
                //人脸模型url
                public string faceUrl { get; set; }
                //人脸模型状态: 1-处理中，2-成功，3-失败
                public int state { get; set; }
                //人脸模型消息
                public string msg { get; set; }
            }
            /// <summary>
            /// 人员信息
            /// </summary>
            public class ContentItem
            {
                //人员名字
                public string personName { get; set; }
                //人员guid
                public string personGuid { get; set; }
                //设备名称
                public string deviceName { get; set; }
                //设备key
                public string deviceKey { get; set; }
                //设备型号
                public int deviceType { get; set; }
                //识别类型,1-1:N，2-1:1
                public int recType { get; set; }
                //创建时间(2022-04-01T04:20:49.0+0000)
                public string createTime { get; set; }
                //授权场景
                //1-同步授权，2-一次性授权
                public int type { get; set; }
                //授权状态：  0 - 待处理（权限未创建/下发），1 - 生效中，2 - 已到期，3 - 已失效，
                public int state { get; set; }
                //过期时间(type=2时才存在)
                public string passTime { get; set; }
                //授权完成时间(如果是处理中状态则为空,不为空表示设备已生效)
                public string permissionTime { get; set; }
                //是否允许脸模识别 0-否 1-是
                public int facePermission { get; set; }
                //是否允许卡片识别 0-否 1-是
                public int idCardPermission { get; set; }
                //1:N时有参数，是否允许脸模加卡片识别 0-否 1-是
                public int faceAndCardPermission { get; set; }
                //1:N时有参数，是否允许脸模或卡片识别 0-否 1-是
                public int idCardFacePermission { get; set; }
                //人脸模型列表
                public List<FaceOutputsItem> faceOutputs { get; set; }


            }
            /// <summary>
            /// 授权人员分页数据
            /// </summary>
            public class Data
            {
                //查询总数
                public int total { get; set; }
                //人员信息
                public List<ContentItem> content { get; set; }
                //页数
                public int index { get; set; }
                //长度
                public int length { get; set; }
                //当前页大小
                public int size { get; set; }
            }
            /// <summary>
            /// Envelope of the authorization page reply that GetDevEmps deserializes. result 1 with
            /// non-null data is the success test there.
            /// </summary>
            public class Root
            {
                //结果: 1（成功）、-1（失败）
                public int result { get; set; }
                //返回的codes, 具体错误可以参考附录2
                public string code { get; set; }
                //返回的code的描述文案
                public string msg { get; set; }
                // 获取到的响应数据，具体见下
                public Data data { get; set; }
            }
        }
        #endregion
        #region EmpQueryObj 生成解析HTTP返回的json字符串
        /// <summary>
        /// Shape of the person lookup reply read by PushEmpQuery. Its faces list drives the
        /// delete-and-replace of photos in PushEmpUpdate and the photo check in GetAddempsItem.
        /// </summary>
        public class EmpQueryObj
        {
            public class FacesItem
            {
                /// <summary>
                /// 人脸模型guid
                /// </summary>
                public string guid { get; set; }

                /// <summary>
                /// appId
                /// </summary>
                public string appId { get; set; }

                /// <summary>
                /// 用途 0-监控图片 1-比对图片
                /// </summary>
                public int type { get; set; }

                /// <summary>
                /// 人脸模型文件url (minio地址)
                /// </summary>
                public string faceUrl { get; set; }

                /// <summary>
                /// 人员guid
                /// </summary>
                public string personGuid { get; set; }

                /// <summary>
                /// 创建时间(2022-04-01T04:20:49.0+0000)
                /// </summary>
                public string createTime { get; set; }
            }

            /// <summary>
            /// faces holds the face guids that PushEmpPhotoDelete1 deletes and the faceUrl that
            /// GetAddempsItem checks.
            /// </summary>
            public class Data
            {
                /// <summary>
                /// 人员guid
                /// </summary>
                public string guid { get; set; }

                /// <summary>
                /// appId
                /// </summary>
                public string appId { get; set; }

                /// <summary>
                /// 名称 
                /// </summary>
                public string name { get; set; }

                /// <summary>
                /// 韦根卡号
                /// </summary>
                public string cardNo { get; set; }

                /// <summary>
                /// 证件卡号
                /// </summary>
                public string idCardNo { get; set; }

                /// <summary>
                /// 手机号N/A
                /// </summary>
                public string phone { get; set; }

                /// <summary>
                /// 标签 
                /// </summary>
                public string tag { get; set; }

                /// <summary>
                /// 创建时间(2022-04-01T04:20:49.0+0000)
                /// </summary>
                public string createTime { get; set; }

                /// <summary>
                ///人脸模型列表
                /// </summary>
                public List<FacesItem> faces { get; set; }
            }

            /// <summary>
            /// Callers treat code WO_SUS1000 with non-null data as success, rather than result.
            /// </summary>
            public class Root
            {
                /// <summary>
                /// 结果: 1（成功）、-1（失败）
                /// </summary>
                public int result { get; set; }

                /// <summary>
                /// 返回的codes, 具体错误可以参考附录2
                /// </summary>
                public string code { get; set; }

                /// <summary>
                /// 返回的code的描述文案
                /// </summary>
                public string msg { get; set; }

                /// <summary>
                /// 获取到的响应数据，具体见下
                /// </summary>
                public Data data { get; set; }
            }
        }
        #endregion

        #region 创建人员

        /// <summary>
        /// 批量添加人员
        /// 创建人员
        /// </summary>
        public void PushEmpAdd()
        {
            // Creates platform persons for staff rows that have no UP_GuID_WO yet and whose status
            // is -1, or 2 and changed since the last sync. It uploads the photo and records the
            // returned guid. The failure counter UP_Times_WO limits retries, as set out on the
            // queries.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                string col_wo_guid = "";
                string col_errortimes = "";
                string col_wo_error = "";
                // This overload adds the status, time, guid, counter and error columns when they
                // are missing. EmpInfo.ModifyTime is read below but is only created by the
                // four-argument overload.
                CreateUPCol(EmpInfo, dbName, ref col_updatetime, ref col_status, ref col_wo_error, ref col_wo_guid, ref col_errortimes);
                string sql = "";
                // Mode "1" also requires the department to be the Area of some active devType 110
                // device. A row with fewer than three failures is sent at once; with three or more
                // it is retried once a day. Three failures with the last at 09:00 make it eligible
                // again after 09:00 the next day.
                if (SiteAndAttendance == "1")
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.EmpPhotoNow as face
                FROM dbo.EmpInfo  a
                INNER JOIN dbo.DeptInfo c ON a.DeptID=c.DeptID
                left JOIN dbo.MachineUser b ON a.EmpId=b.EmpId
                WHERE  c.Deleted=0 AND a.Status=1  AND ISNULL(A.{2},'')=''   AND a.DeptID in(SELECT cast(Area as int) Area  FROM dbo.Machines 
                WHERE  Deleted=0 AND devType='110')  AND (a.{0}=-1 or (a.{0}=2 and a.ModifyTime>a.{1})) AND  ((A.{3}<3 AND A.ModifyTime<=GETDATE()) OR (A.{3}>=3 AND DATEADD(DAY,1,A.{1})<GETDATE()))", col_status, col_updatetime, col_wo_guid, col_errortimes);
                }
                else
                {
                    // Other modes also send staff with FK=1 unless M19 is '到期删除', take the photo
                    // bytes from RsEmpPhoto, and stop at three failures with no daily retry. A
                    // success resets the counter, which lets the row through again.
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,p.ByteData as face
                FROM {3}EmpInfo  a
                INNER JOIN {3}DeptInfo c ON a.DeptID=c.DeptID
                left JOIN {3}MachineUser b ON a.EmpId=b.EmpId
                left JOIN {3}RsEmpPhoto p ON a.EmpId=p.EmpId
                WHERE  c.Deleted=0 AND (a.Status=1 or (a.FK=1 and a.M19 !='到期删除')) AND ISNULL(A.{2},'')='' AND (a.{0}=-1 or (a.{0}=2 and a.ModifyTime>a.{1}))  AND A.{4}<3", col_status, col_updatetime, col_wo_guid, dbName, col_errortimes);
                }
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var rID = dt.Rows[i]["EmpId"].ToString();
                    var name = dt.Rows[i]["name"].ToString().Trim();
                    var phone = dt.Rows[i]["phone"].ToString();
                    phone = "";
                    var idCardNo = dt.Rows[i]["idCardNo"].ToString().Trim();
                    var cardNo = dt.Rows[i]["cardNo"].ToString().Trim();
                    var tag = dt.Rows[i]["tag"].ToString();
                    string _face = "";
                    byte[] _faceData = new byte[0];
                    // Mode "1" keeps the photo as a relative file path; other modes keep raw
                    // bytes. A NULL ByteData is DBNull, whose ToString is empty, so the cast to
                    // byte[] runs only when data exists.
                    if (SiteAndAttendance == "1")
                    {
                        _face = dt.Rows[i]["face"].ToString().Trim();
                    }
                    else
                    {
                        _face = "";
                        _faceData = new byte[0];
                        string _face1 = dt.Rows[i]["face"].ToString();
                        if (_face1 != "")
                        {
                            _faceData = (byte[])dt.Rows[i]["face"];
                        }
                    }
                    // POST to the person collection creates a new person and returns its guid in
                    // data.
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person", yf_AppId);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();
                        _StrData.Append(@"{");
                        _StrData.Append(@"""cardNo"":""" + cardNo + @""",");
                        //姓名不能为空
                        _StrData.Append(@"""name"":""" + name + @""",");
                        _StrData.Append(@"""phone"":""" + phone + @""",");
                        //idCardNo身份证一样需要查重存在则不能保存
                        _StrData.Append(@"""tag"":""" + tag + @""",");
                        _StrData.Append(@"""idCardNo"":""" + idCardNo + @"""");
                        _StrData.Append(@"}");
                        var imageerror = "";
                        var str = PostData(apiurl, "POST", _StrData.ToString(), token);
                        ReturnObjInfo<EmpData> retc = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                        // Once result is 1 the guid is always stored, even when the photo fails.
                        // The row then leaves the add query, which needs an empty guid, and later
                        // changes go through PushEmpUpdate.
                        if (retc.result == 1)
                        { 
                            //创建人员成功后上传照片
                            if (!string.IsNullOrEmpty(_face) || _faceData.Length > 0)
                            {
                                // On a photo failure the guid is kept and the status is set to -1
                                // with the upload error. Because the guid is kept, the photo is
                                // sent again only when the update pass picks the row up after a
                                // later change.
                                if (!PushEmpPhoto(name, tag, retc.data.guid, _face, _faceData, ref imageerror))
                                {
                                    //人员已经新增，照片失败时修改本地数据库；WO生成人员GUID,提示影响比对的错误信息；;WO平台已经存在人员,无完成人员创建中状态，提示影响比对的错误信息
                                    PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, retc.data.guid, col_wo_error, imageerror, col_errortimes);
                                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员{0}-{1}成功,照片失败：{2}", name, tag, imageerror), dbNameDesc);
                                }
                                else
                                {
                                    //人员已经新增 上传照片成功时修改本地数据库；WO生成人员GUID;WO平台已经存在人员 无完成人员创建中状态，且无失败信息
                                    PushEmpStausUpdate(rID, 0, col_status, col_updatetime, col_wo_guid, retc.data.guid, col_errortimes);
                                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员{0}-{1}成功", name, tag), dbNameDesc);
                                }
                            }
                            else
                            {
                                //无照片时修改本地数据库；WO生成人员GUID;WO平台已经存在人员,未完成人员创建中状态，无失败信息
                                PushEmpStausUpdate(rID, 0, col_status, col_updatetime, col_wo_guid, retc.data.guid, col_errortimes);
                                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员{0}-{1}成功", name, tag), dbNameDesc);
                            }
                        }
                        else
                        {
                            // Only a msg containing both token and illegal forces a new token.
                            // This row is still recorded as failed, with an empty guid and the
                            // counter raised, and waits for the next pass.
                            if (retc.msg.IndexOf("token") >= 0 && retc.msg.IndexOf("illegal") >= 0)
                            {
                                token = GenToken(true);
                            }
                            //新增人员失败且提示影响比对的错误信息；WO未生成人员GUID；;P平台提示比对影响的错误信息，无完成人员创建中状态
                            PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, "", col_wo_error, retc.msg, col_errortimes);
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员{0}-{1}失败，信息如下:{2}", name, tag, retc.msg), dbNameDesc);
                        }

                    }
                    catch (Exception EX)
                    {
                        //WO平台无人员；；未完成人员创建中状态，且无失败信息
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }

            }
            catch (Exception EX)
            {
                //IBMS上传服务异常（大概率是sql操作异常）
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// Deletes one platform person by guid through the personGuids query parameter. Returns
        /// true only on result 1; failures and exceptions are logged with the given name and tag
        /// and return false.
        /// </summary>
        public bool DeleteOne(string name, string tag, string guid)
        {
            bool isSucces = false;
            string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person?personGuids={1}", yf_AppId, guid);
            try
            {
                string _StrData = "";
                string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                ReturnObjInfo<EmpData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                if (ret.result == 1) isSucces = true;
                else
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员但是照片失败时删除人员{0}-{1}失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);

                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增人员但是照片失败时删除人员{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
            }
            return isSucces;
        }

        /// <summary>
        /// Reads guids from column guidd of table aaar and deletes each platform person in turn.
        /// Returns true once any delete has succeeded. An exception ends the loop, is not logged,
        /// and returns what was reached so far.
        /// </summary>
        public bool DeleteAll()
        {
            bool isSucces = false;
            try
            {
                string sql = @"select guidd from aaar";
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var guid = dt.Rows[i]["guidd"].ToString();
                    string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person?personGuids={1}", yf_AppId, guid);
                    string _StrData = "";
                    string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                    ReturnObjInfo<EmpData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                    if (ret.result == 1) isSucces = true;
                }

            }
            catch (Exception)
            {
            }
            return isSucces;
        }

        #endregion

        #region 修改人员

        /// <summary>
        /// 批量修改人员
        /// </summary>
        public void PushEmpUpdate()
        {
            // Resends persons that already have a guid and changed since UP_Time_WO, replacing
            // their photos when one is present. Success writes status 1 with an empty error. A
            // photo failure or WO_EXP-400 writes -1 with the error text and raises the counter.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                string col_wo_guid = "";
                string col_errortimes = "";
                string col_wo_error = "";
                //输入参数说明：col_updatetime,col_status表明已经推送成功或失败'-1',0,1，col_wo_guid WO平台返回的唯一ID
                CreateUPCol(EmpInfo, dbName, ref col_updatetime, ref col_status, ref col_wo_error, ref col_wo_guid, ref col_errortimes);
                string sql = "";
                // Mode "1" also catches card changes through MachineUser.ModifyTime; other modes
                // check RsEmpPhoto.ModifyTime, so a new photo alone triggers a resend. Status -1
                // is included so that a failed update is retried once the row changes again. The
                // counter rules match the add query.
                if (SiteAndAttendance == "1")
                {

                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid,a.EmpPhotoNow as face
                FROM dbo.EmpInfo  a
                INNER JOIN dbo.DeptInfo c ON a.DeptID=c.DeptID
                left JOIN dbo.MachineUser b ON a.EmpId=b.EmpId
                WHERE  c.Deleted=0 AND a.Status=1 AND a.DeptID in(SELECT cast(Area as int) Area  FROM dbo.Machines 
                WHERE  Deleted=0 AND devType='110')   AND  ISNULL(a.{2},'')<>''   AND ({0}=0 or {0}=1  or {0}=-1) and  (a.ModifyTime>{1} OR b.ModifyTime>{1}) 
                AND  ((A.{3}<3 AND A.ModifyTime<=GETDATE()) OR (A.{3}>=3 AND DATEADD(DAY,1,A.{1})<GETDATE())) ", col_status, col_updatetime, col_wo_guid, col_errortimes);
                }
                else
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid,p.ByteData as face
                FROM {3}EmpInfo  a
                INNER JOIN {3}DeptInfo c ON a.DeptID=c.DeptID
                left JOIN {3}MachineUser b ON a.EmpId=b.EmpId
                left JOIN {3}RsEmpPhoto p ON a.EmpId=p.EmpId
                  WHERE  c.Deleted=0 AND (a.Status=1 or (a.FK=1  and a.M19 !='到期删除'))  AND  ISNULL(a.{2},'')<>'' AND ({0}=0 or {0}=1  or {0}=-1) and (a.ModifyTime>{1} or p.ModifyTime>{1})  and a.{4}<3", col_status, col_updatetime, col_wo_guid, dbName, col_errortimes);

                }
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var rID = dt.Rows[i]["EmpId"].ToString();
                    var name = dt.Rows[i]["name"].ToString().Trim();
                    var phone = dt.Rows[i]["phone"].ToString().Trim();
                    phone = "";
                    var idCardNo = dt.Rows[i]["idCardNo"].ToString().Trim();
                    var cardNo = dt.Rows[i]["cardNo"].ToString().Trim();
                    var tag = dt.Rows[i]["tag"].ToString();
                    string _face = "";
                    byte[] _faceData = new byte[0];
                    if (SiteAndAttendance == "1")
                    {
                        _face = dt.Rows[i]["face"].ToString().Trim();
                    }
                    else
                    {
                        _face = "";
                        _faceData = new byte[0];
                        string _face1 = dt.Rows[i]["face"].ToString();
                        if (_face1 != "")
                        {
                            _faceData = (byte[])dt.Rows[i]["face"];
                        }
                    }
                    var DevEmpGUID = dt.Rows[i]["guid"].ToString();
                    // The PUT on the person guid replaces the person fields. The guid stays the
                    // same, so device authorizations keyed on it are unaffected.
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person/{1}", yf_AppId, DevEmpGUID);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();
                        _StrData.Append(@"{");
                        _StrData.Append(@"""cardNo"":""" + cardNo + @""",");
                        //姓名不能为空
                        _StrData.Append(@"""name"":""" + name + @""",");
                        _StrData.Append(@"""phone"":""" + phone + @""",");
                        //idCardNo身份证一样需要查重存在则不能保存
                        _StrData.Append(@"""tag"":""" + tag + @""",");
                        _StrData.Append(@"""idCardNo"":""" + idCardNo + @"""");
                        _StrData.Append(@"}");
                        var imageerror = "";
                        var str = PostData(apiurl, "PUT", _StrData.ToString(), token);
                        ReturnObjInfo<EmpData> retc = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                        // The person fields are written first; photo work follows only when that
                        // write succeeded.
                        if (retc.result == 1)
                        {
                            if (!string.IsNullOrEmpty(_face) || _faceData.Length > 0)
                            {
                                //删除人员照片
                                EmpQueryObj.Root retg = PushEmpQueryCache(name, DevEmpGUID);
                                // The face list may come from the five-minute cache. PushEmpPhoto
                                // clears that entry after each upload reply, so the next lookup
                                // sees the new face.
                                if (retg != null && retg.code == "WO_SUS1000" && retg.data != null)
                                {
                                    //删除所有照片，重新上传照片
                                    if (retg.data.faces != null && retg.data.faces.Count > 0)
                                    {
                                        //倒着删除
                                        if (retg.data.faces.Count >= 1)
                                        {
                                            // Each listed face is deleted by guid and the return
                                            // value is not checked. PushEmpPhotoDelete1 already
                                            // treats a face that no longer exists as done.
                                            for (int j = retg.data.faces.Count - 1; j >= 0; j--)
                                            {
                                                PushEmpPhotoDelete1(retg.data.faces[j].guid, DevEmpGUID, name);
                                            }
                                        }
                                        // The upload runs after the old faces are deleted.
                                        // PushEmpPhoto also returns true for the too-many-faces
                                        // reply, so that case is recorded as status 1.
                                        if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                        {
                                            //人员修改成功并删除照片成功，上传照片失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                            PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                        }
                                        else
                                        {
                                            //人员修改成功并删除和上传照片成功，修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                            PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                        }
                                    }
                                    else
                                    {
                                        if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                        {
                                            //人员修改成功,原本没照片，上传照片失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                            PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                        }
                                        else
                                        {
                                            //人员修改成功,原本没照片，现在有传照片上去,上传照片成功时修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                            PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                        }
                                    }
                                }
                                else
                                {
                                    // When the lookup failed or returned no data, the upload is
                                    // tried without deleting any existing face.
                                    if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                    {
                                        //人员修改成功,照片信息查询失败，照片上传失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                        PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                    }
                                    else
                                    {
                                        //人员修改成功,照片查询失败上传照片成功时修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                        PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                    }
                                }
                            }
                            else
                            {
                                //人员修改成功，修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                            }
                            // The success log is written whenever the person PUT worked, whatever
                            // the photo outcome recorded above.
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员{0}-{1}成功", name, tag), dbNameDesc);
                        }
                        else
                        {
                            // Only WO_EXP-400 is written back, as -1 with the counter raised.
                            // Other failures leave the row as read, so it matches again on the
                            // next pass.
                            if (retc.code == "WO_EXP-400")
                            {
                                //WO平台无人员；；未完成人员修改中状态，提示影响比对的错误信息
                                PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, retc.msg, col_errortimes);

                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员{0}-{1}失败，信息如下:{2}", name, tag, retc.msg), dbNameDesc);

                        }

                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                //IBMS上传服务异常（大概率是sql操作异常）
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 修改指定人员信息
        /// </summary>
        /// <param name="EmpID">指定人员ID</param>
        public void PushEmpUpdate(int EmpID)
        {
            // Resends one staff member by EmpID regardless of status, counter or timestamps. It
            // needs only a stored guid and the same active-staff filters as the batch version. The
            // person, photo and status flow is the same, and the cached lookup is also cleared
            // after the replace path succeeds.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                string col_wo_guid = "";
                string col_errortimes = "";
                string col_wo_error = "";
                CreateUPCol(EmpInfo, dbName, ref col_updatetime, ref col_status, ref col_wo_error, ref col_wo_guid, ref col_errortimes);
                string sql = "";
                if (SiteAndAttendance == "1")
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid,a.EmpPhotoNow as face
                FROM dbo.EmpInfo  a
                INNER JOIN dbo.DeptInfo c ON a.DeptID=c.DeptID
                left JOIN dbo.MachineUser b ON a.EmpId=b.EmpId
                WHERE  c.Deleted=0 AND a.Status=1 AND a.DeptID in(SELECT cast(Area as int) Area  FROM dbo.Machines 
                WHERE  Deleted=0 AND devType='110')  AND  ISNULL(a.{0},'')<>''   AND a.EmpID={1}", col_wo_guid, EmpID);
                }
                else
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid,p.ByteData as face
                FROM {2}EmpInfo  a
                INNER JOIN {2}DeptInfo c ON a.DeptID=c.DeptID
                left JOIN {2}MachineUser b ON a.EmpId=b.EmpId
                left JOIN {2}RsEmpPhoto p ON a.EmpId=p.EmpId
                  WHERE  c.Deleted=0 AND (a.Status=1 or (a.FK=1 and a.M19 !='到期删除'))  AND   ISNULL(a.{0},'')<>''   AND a.EmpID={1}", col_wo_guid, EmpID, dbName);
                }
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var rID = dt.Rows[i]["EmpId"].ToString();
                    var name = dt.Rows[i]["name"].ToString();
                    var phone = dt.Rows[i]["phone"].ToString();
                    phone = "";
                    var idCardNo = dt.Rows[i]["idCardNo"].ToString().Trim();
                    var cardNo = dt.Rows[i]["cardNo"].ToString().Trim();
                    var tag = dt.Rows[i]["tag"].ToString();
                    var DevEmpGUID = dt.Rows[i]["guid"].ToString();
                    string _face = "";
                    byte[] _faceData = new byte[0];
                    if (SiteAndAttendance == "1")
                    {
                        _face = dt.Rows[i]["face"].ToString().Trim();
                    }
                    else
                    {
                        _face = "";
                        _faceData = new byte[0];
                        string _face1 = dt.Rows[i]["face"].ToString();
                        if (_face1 != "")
                        {
                            _faceData = (byte[])dt.Rows[i]["face"];
                        }
                    }
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person/{1}", yf_AppId, DevEmpGUID);
                    try
                    {
                        StringBuilder _StrData = new StringBuilder();
                        _StrData.Append(@"{");
                        _StrData.Append(@"""cardNo"":""" + cardNo + @""",");
                        //姓名不能为空
                        _StrData.Append(@"""name"":""" + name + @""",");
                        _StrData.Append(@"""phone"":""" + phone + @""",");
                        //idCardNo身份证一样需要查重存在则不能保存
                        _StrData.Append(@"""tag"":""" + tag + @""",");
                        _StrData.Append(@"""idCardNo"":""" + idCardNo + @"""");
                        _StrData.Append(@"}");
                        var imageerror = "";
                        var str = PostData(apiurl, "PUT", _StrData.ToString(), token);
                        ReturnObjInfo<EmpData> retc = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                        if (retc.result == 1)
                        {
                            if (!string.IsNullOrEmpty(_face) || _faceData.Length > 0)
                            {
                                //删除人员照片
                                EmpQueryObj.Root retg = PushEmpQueryCache(name, DevEmpGUID);
                                if (retg != null && retg.code == "WO_SUS1000" && retg.data != null)
                                {
                                    //删除所有照片，重新上传照片
                                    if (retg.data.faces != null && retg.data.faces.Count > 0)
                                    {
                                        //倒着删除
                                        if (retg.data.faces.Count >= 1)
                                        {
                                            for (int j = retg.data.faces.Count - 1; j >= 0; j--)
                                            {
                                                PushEmpPhotoDelete1(retg.data.faces[j].guid, DevEmpGUID, name);
                                            }
                                        }
                                        if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                        {
                                            //人员修改成功并删除照片成功，上传照片失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                            PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                        }
                                        else
                                        {
                                            RemoveEmpQueryCache(name, DevEmpGUID);
                                            //人员修改成功并删除和上传照片成功，修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                            PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                        }
                                    }
                                    else
                                    {
                                        if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                        {
                                            //人员修改成功,原本没照片，上传照片失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                            PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                        }
                                        else
                                        {
                                            //人员修改成功,原本没照片，现在有传照片上去,上传照片成功时修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                            PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!PushEmpPhoto(name, tag, DevEmpGUID, _face, _faceData, ref imageerror))
                                    {
                                        //人员修改成功,照片信息查询失败，照片上传失败时修改本地数据库为失败,提示错误信息；WO生成人员GUID；WO平台存在唯一人员,未完成人员修改中状态，提示影响比对的错误信息
                                        PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, imageerror, col_errortimes);
                                    }
                                    else
                                    {
                                        //人员修改成功,照片查询失败上传照片成功时修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                        PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                                    }
                                }
                            }
                            else
                            {
                                //人员修改成功，修改本地数据库为成功；WO生成人员GUID；WO平台存在唯一人员,不需要人员修改中状态，不需要提示失败信息
                                PushEmpStausUpdate(rID, 1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, "", col_errortimes);
                            }
                            // The success log here includes the platform msg, unlike the batch
                            // version.
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("上传网点用户时修改人员{0}-{1}成功，信息如下:{2}", name, tag, retc.msg), dbNameDesc);
                        }
                        else
                        {
                            if (retc.code == "WO_EXP-400")
                            {
                                //WO平台无人员；；未完成人员修改中状态，提示影响比对的错误信息
                                PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_wo_guid, DevEmpGUID, col_wo_error, retc.msg, col_errortimes);
                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员{0}-{1}失败，信息如下:{2}", name, tag, retc.msg), dbNameDesc);
                        }

                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                //IBMS上传服务异常（大概率是sql操作异常）
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }

        #endregion

        #region 删除 人员照片 接口

        /// <summary>
        /// 批量删除人员
        /// </summary>
        public void PushEmpDelete()
        {
            // Deletes platform persons for staff who left (Status 0 or -1) and, outside modes "1"
            // and "3", for FK=1 staff marked '到期删除'. Only rows with a guid, status 0 or 1 and a
            // change after UP_Time_WO are taken.
            try
            {
                string col_updatetime = "";
                string col_status = "";
                string col_wo_guid = "";
                string col_errortimes = "";
                // The six-argument overload is used, because no error text is written on delete.
                CreateUPCol(EmpInfo, dbName, ref col_updatetime, ref col_status, ref col_wo_guid, ref col_errortimes);
                string sql = "";
                if (SiteAndAttendance == "1")
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid
                FROM dbo.EmpInfo  a
                INNER JOIN dbo.DeptInfo c ON a.DeptID=c.DeptID
                left JOIN dbo.MachineUser b ON a.EmpId=b.EmpId
                WHERE  c.Deleted=0 AND a.EmpID>0 AND (a.Status=0 or a.Status=-1) AND a.DeptID  in(SELECT cast(Area as int) Area  FROM dbo.Machines 
                WHERE  Deleted=0 AND devType='110')  AND  ISNULL(a.{2},'')<>''   AND ({0}=0 or {0}=1 ) and a.ModifyTime>{1}", col_status, col_updatetime, col_wo_guid);
                }
                else if (SiteAndAttendance == "3")
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid
                FROM {3}EmpInfo  a
                INNER JOIN {3}DeptInfo c ON a.DeptID=c.DeptID
                left JOIN {3}MachineUser b ON a.EmpId=b.EmpId  
                 WHERE  c.Deleted=0 AND a.EmpID>0 AND (a.Status=0 or a.Status=-1)  AND  ISNULL(a.{2},'')<>''   AND ({0}=0 or {0}=1 ) and a.ModifyTime>{1}", col_status, col_updatetime, col_wo_guid, dbName);
                }
                else
                {
                    sql = string.Format(@"SELECT a.EmpId, b.EmpCard AS cardNo,a.name,a.ShoujiHaoma AS phone,c.DeptName AS tag,a.Shenfenzheng AS idCardNo,a.UP_GuID_WO AS guid
                FROM {3}EmpInfo  a
                INNER JOIN {3}DeptInfo c ON a.DeptID=c.DeptID
                left JOIN {3}MachineUser b ON a.EmpId=b.EmpId  
                 WHERE  c.Deleted=0 AND a.EmpID>0 AND (( a.FK=0 AND (a.Status=0 or a.Status=-1)) or ( a.FK=1 and a.M19='到期删除'))  AND  ISNULL(a.{2},'')<>''   AND ({0}=0 or {0}=1 ) and a.ModifyTime>{1}", col_status, col_updatetime, col_wo_guid, dbName);
                }
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                string apiurl = "";
                if (token == "") throw new Exception("令牌获取失败");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var rID = dt.Rows[i]["EmpId"].ToString();
                    var name = dt.Rows[i]["name"].ToString();
                    var phone = dt.Rows[i]["phone"].ToString();
                    var idCardNo = dt.Rows[i]["idCardNo"].ToString();
                    var cardNo = dt.Rows[i]["cardNo"].ToString();
                    var tag = dt.Rows[i]["tag"].ToString();
                    var DevEmpGUID = dt.Rows[i]["guid"].ToString();
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person?personGuids={1}", yf_AppId, DevEmpGUID);
                    try
                    {
                        string _StrData = "";
                        string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                        ReturnObjInfo<EmpData> ret = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                        if (ret.result == 1)
                        {
                            //修改状态成功并清理成功GUID
                            PushEmpStausUpdate(rID, 2, col_status, col_updatetime, col_errortimes);
                            // Status 2 with counter 0 is written first, then the guid and counter
                            // are cleared. With an empty guid and status 2, a later reactivation
                            // goes through the add query's status-2 branch and gets a new guid.
                            PushEmpEmptyWOID(rID, col_wo_guid, col_errortimes);
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}-{1}成功", name, tag), dbNameDesc);
                        }
                        else
                        {
                            // WO_EXP-400 sets status -1 and raises the counter. -1 is outside the
                            // delete query, so the row is not selected for deletion again.
                            if (ret.code == "WO_EXP-400")
                            {
                                PushEmpStausUpdate(rID, -1, col_status, col_updatetime, col_errortimes);
                            }
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}-{1}失败，信息如下:{2}", name, tag, ret.msg), dbNameDesc);
                        }
                    }
                    catch (Exception EX)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}-{1}异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员异常，信息如下:{0}", EX.Message), dbNameDesc);
            }
        }
        #endregion

        /// <summary>
        /// 查询并修改人员照片 防止频繁调用平台
        /// </summary>
        /// <param name="name"></param>
        /// <param name="personGuid"></param>
        /// <returns></returns>
        public EmpQueryObj.Root PushEmpQueryCache(string name, string personGuid)
        {
            // Returns the person lookup from the cache when present. Otherwise it queries and
            // caches any non-null reply for five minutes, including failed ones, so a failure is
            // reused until expiry or until RemoveEmpQueryCache runs.
            EmpQueryObj.Root result = null;
            //读取缓存照片数据
            string strcachekey = "PushEmpQueryCache_" + personGuid;
            object objModel = LTP.Common.DataCache.GetCache(strcachekey);
            if (objModel != null)
            {
                result = (EmpQueryObj.Root)objModel;
            }
            else
            {
                result = PushEmpQuery(name, personGuid);
                //此缓存主要是为了请求新增人员照片5分钟没有变化 不然频繁请求服务器
                if (result != null)
                {
                    LTP.Common.DataCache.SetCache(strcachekey, result, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
            }
            return result;
        }
        /// <summary>
        /// 清理人员照片信息缓存
        /// </summary>
        /// <param name="personGuid"></param>
        /// <returns></returns>
        public void RemoveEmpQueryCache(string name, string personGuid)
        {
            try
            {
                // Replaces the cached lookup with null and an expiry of now. The key is built the
                // same way as in PushEmpQueryCache, so only this person's entry is affected.
                EmpQueryObj.Root result = null;
                //读取缓存照片数据
                string strcachekey = "PushEmpQueryCache_" + personGuid;
                LTP.Common.DataCache.SetCache(strcachekey, result, DateTime.Now, TimeSpan.Zero);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("清除人员-{0}-{1}信息缓存异常，信息如下:{2}", name, personGuid, EX.Message), dbNameDesc);
            }
        }


        /// <summary>
        /// 查询人员照片
        /// </summary>
        /// <param name="name"></param>
        /// <param name="personGuid"></param>
        /// <returns></returns>
        public EmpQueryObj.Root PushEmpQuery(string name, string personGuid)
        {
            // Returns null only when parsing throws or yields nothing. A failed platform reply is
            // still returned, so callers check code and data themselves.
            EmpQueryObj.Root result = null;
            string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person/{1}", yf_AppId, personGuid);
            try
            {
                string ret = GetData(apiurl, token);
                result = JsonConvert.DeserializeObject<EmpQueryObj.Root>(ret);
                if (result.result == 1)
                {

                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("查询人员{0}成功", name), dbNameDesc);
                }
                else
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("查询人员{0}失败，信息如下:{1}", name, result.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("查询人员{0}异常，信息如下:{1}", name, EX.Message), dbNameDesc);
            }
            return result;
        }

        /// <summary>
        /// 上传照片 每个人最多三张
        /// </summary>
        /// <param name="personGuid"></param>
        /// <param name="face"></param>
        public bool PushEmpPhoto(string name, string tag, string personGuid, string face, byte[] faceData,ref string imageerror)
        {
            // Returns true when the platform stores the face, or answers that the person already
            // has the maximum number of faces. On false, imageerror carries the reason. A photo
            // missing locally returns false before any request is made.
            bool ret = false;
            imageerror = "";
            try
            {
                string _Base64 = "";
                var _photoPath = "";
                if (SiteAndAttendance == "1")
                {//"\PhotoPath\200280\2019\10\13网点库图片\200280.jpg"
                    // Example: photoPath D:\Photos and face /200280/a.jpg give
                    // D:\Photos\200280\a.jpg. Leading slashes are dropped first, so the relative
                    // part does not become a rooted path.
                    _photoPath = string.Format("{0}\\{1}", photoPath, face.TrimStart('/').Replace("/", "\\"));
                    // A missing file, or one that Util.GetImageIsDefault flags, stops here with
                    // imageerror '无实时照' and no request.
                    if (File.Exists(_photoPath))
                    {
                        //DefalutPhoto为无的判断
                        if (!Util.GetImageIsDefault(_photoPath))
                        {
                            _Base64 = DBUtility.Util.GetBase64FromImage(_photoPath);
                        }
                        else
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("{0}-{1}实时照异常，可能是为'无'的照片，请完善好照片后在上传；", name, tag), dbNameDesc);
                            imageerror = "无实时照";
                            return ret;
                        }
                    }
                    else
                    {
                        imageerror = "无实时照";
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("{0}-{1}无实时照，请完善好后在上传；", name, tag), dbNameDesc);
                        return ret;
                    }

                }
                else
                {
                    if (faceData.Length > 0)
                    {
                        // Other modes send the RsEmpPhoto bytes as base64. An empty array is
                        // turned away the same way as a missing file.
                        _Base64 = System.Convert.ToBase64String(faceData);
                    }
                    else
                    {
                        imageerror = "无实时照";
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("{0}-{1}实时照异常，可能是为'无'的照片，请完善好照片后在上传；", name, tag), dbNameDesc);
                        return ret;
                    }
                }
                //拼装参数
                string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/face", yf_AppId);
                // The doubled braces in the format string produce literal braces. url is always
                // sent empty, and the image travels as base64.
                string _StrData = string.Format(@"{{""base64"":""{0}"",""personGuid"":""{1}"",""url"":""{2}""}}", _Base64, personGuid, "");

                // From here on, every platform reply, success or not, ends with this person's
                // cached lookup being cleared. The early returns above and exceptions skip that
                // step.
                string str = PostData(apiurl, "POST", _StrData.ToString(), token);
                ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(str);
                if (ret1.result == 1)
                {
                    ret = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("上传{0}-{1}实时照成功", name, tag), dbNameDesc);
                }
                else if (ret1.code == "PP_EXP-3029" || ret1.msg == "more than 3 face for a admit")
                {
                    // PP_EXP-3029 or the three-face message counts as success. Callers that get
                    // true write an empty or no error column, so this text reaches only the log.
                    imageerror = "照片已上传WO平台";
                    ret = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("上传{0}-{1} 照片已上传WO平台，{2}:{3}", name, tag, ret1.code, ret1.msg), dbNameDesc);
                }
                else
                {
                    //WO_EXP-3002 上传照片存在异常情况：图片不符合要求（支持jpg/jpeg/bmp格式，大小小于1M）
                    //WO_EXP-3010 人脸检测无人脸
                    imageerror = ret1.msg;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("上传{0}-{1}实时照失败，信息如下:{2}", name, tag, ret1.msg), dbNameDesc);

                }
                //无论上传行动成功还是失败都要重新清理缓存
                RemoveEmpQueryCache(name, personGuid);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("上传{0}-{1}实时照异常，信息如下:{2}", name, tag, EX.Message), dbNameDesc);
            }
            return ret;
        }

        /// <summary>
        /// 删除所有照片
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ret"></param>
        /// <returns></returns>
        public bool PushEmpPhotoDeleteAll(string name, EmpQueryObj.Root ret)
        {
            // Deletes faces in list order, using the person guid from the lookup itself. Returns
            // true even when single deletes fail, and false only when something throws, for
            // example when ret is null.
            bool succes = false;
            try
            {
                if (ret.code == "WO_SUS1000" && ret.data != null)
                {
                    //删除所有照片
                    if (ret.data.faces != null && ret.data.faces.Count > 0)
                    {
                        for (int i = 0; i < ret.data.faces.Count; i++)
                        {
                            PushEmpPhotoDelete(ret.data.faces[i].guid, ret.data.guid, name);
                        }
                    }
                }
                succes = true;
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("修改人员时删除全部人员照片{0}异常，信息如下:{1}", name, EX.Message), dbNameDesc);

            }
            return succes;
        }


        /// <summary>
        /// 删除照片
        /// </summary>
        /// <param name="faceGuid"></param>
        /// <param name="personGuid"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool PushEmpPhotoDelete(string faceGuid, string personGuid, string name)
        {
            // A reply whose msg contains face, not and exist also counts as success, so deleting a
            // face that is already gone does not count as a failure.
            bool ret = false;
            try
            {
                // The face guid is in the path and the person guid in the query string.
                string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/face/{1}?personGuid={2}", yf_AppId, faceGuid, personGuid);

                string _StrData = "";
                string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                ReturnObjInfo<EmpData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                if (ret1.result == 1)
                {
                    ret = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}照片成功", name), dbNameDesc);
                }
                else
                {
                    if (ret1.msg.IndexOf("face") >= 0 && ret1.msg.IndexOf("not") >= 0 && ret1.msg.IndexOf("exist") >= 0)
                    {
                        ret = true;
                    }
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}照片失败，信息如下:{1}", name, ret1.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("删除人员{0}照片异常，信息如下:{1}", name, EX.Message), dbNameDesc);
            }
            return ret;
        }
        /// <summary>
        /// 删除其中一张照片
        /// </summary>
        /// <param name="faceGuid"></param>
        /// <param name="personGuid"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool PushEmpPhotoDelete1(string faceGuid, string personGuid, string name)
        {
            // Same request and success rules as PushEmpPhotoDelete; only the log wording differs.
            bool ret = false;
            try
            {
                string apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/face/{1}?personGuid={2}", yf_AppId, faceGuid, personGuid);

                string _StrData = "";
                string str = PostData(apiurl, "DELETE", _StrData.ToString(), token);
                ReturnObjInfo<EmpData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                if (ret1.result == 1)
                {
                    ret = true;
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("人员{0}超过3张照片，删除其中一张照片成功", name), dbNameDesc);
                }
                else
                {
                    if (ret1.msg.IndexOf("face") >= 0 && ret1.msg.IndexOf("not") >= 0 && ret1.msg.IndexOf("exist") >= 0)
                    {
                        ret = true;
                    }
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("人员{0}超过3张照片，删除其中一张照片失败，信息如下:{1}", name, ret1.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("人员{0}超过3张照片，删除其中一张照片异常，信息如下:{1}", name, EX.Message), dbNameDesc);
            }
            return ret;
        }

        #endregion


        #region 指令

        /// <summary>
        /// 循环发送指令
        /// </summary>
        public void SendMacCommand()
        {
            // Uses the cached device list, so a device added within the last five minutes may wait
            // for the cache to expire.
            List<LTPCache> devices = this.GetAllMac(false);
            LTPCache deviceOne = null;
            DataTable ms_GetData = new DataTable();
            for (int k = 0; k < devices.Count; k++)
            {
                deviceOne = devices[k];
                try
                {
                    // Each device's pending commands are read on the calling thread, then handed
                    // to a new thread. The threads share this instance and its token and are not
                    // joined, so this method returns while they still run.
                    ms_GetData = this.GetAllCommand(deviceOne);
                    //根据设备采用多线程分开发送数据
                    System.Threading.Thread CurrentThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SendMacCommand));
                    CurrentThread.Start(ms_GetData);
                }
                catch (Exception EX)
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}执行指令异常，信息如下:{2}", deviceOne.machine_sn, deviceOne.MachineAlias, EX.Message), dbNameDesc);
                }
            }
        }

        public void SendMacCommand(object obj)
        {
            // Runs one device's commands in query order. Each row has its own try, so one bad row
            // does not stop the rest.
            DataTable macinfo = (DataTable)obj;

            string sn = ""; //设备编号
            string name = ""; //设备名称
            string error = ""; //设备错误信息
            string personGuid = ""; //人员卡号          
            int CommandNum = 0;
            int comid = 0;
            int EmpID = 0;
            int UP_Status_WO = 0;
            DataRow dr = null;
            for (int i = 0; i < macinfo.Rows.Count; i++)
            {
                try
                {
                    dr = macinfo.Rows[i];
                    sn = dr["machine_sn"].ToString();
                    name = dr["MachineAlias"].ToString();
                    error = dr["UP_Error_WO"].ToString();
                    // TryParse leaves 0 when the column is empty or NULL.
                    int.TryParse(dr["UP_Status_WO"].ToString(), out UP_Status_WO);
                    personGuid = dr["EmpCard"].ToString();
                    // A parse failure here throws before any Updata call, so the command stays at
                    // OperSing 0 and is read again on the next pass.
                    CommandNum = int.Parse(dr["CommandNum"].ToString());
                    comid = int.Parse(dr["comid"].ToString()); //获取指令流水号 根据此号更新信息
                    // 105 authorizes a person on the device and 106 removes one. 107 removes all
                    // persons, 114 restarts the device, and 133 reads the device's persons into
                    // MachineEmp. 101, 102 and 203 ask for records to be collected again.
                    switch (CommandNum)
                    {
                        case 105:
                            EmpID = int.Parse(dr["EmpID"].ToString());
                            GetAddempsItem(sn, name, personGuid, EmpID, error, UP_Status_WO, dr);
                            break;
                        case 106:
                            EmpID = int.Parse(dr["EmpID"].ToString());
                            GetDeleteempsItem(sn, name, EmpID, error, dr);
                            break;
                        case 107:
                            GetDeleteallemps(sn, name, dr);
                            break;
                        case 114:
                            GetStartdev(sn, name, dr);
                            break;
                        case 133:
                            GetDevEmps(sn, name, dr);
                            break;
                        case 101:
                        case 102:
                        case 203:
                            // The windows are: 101 from the first of the month six months back,
                            // 102 from the first of the month two months back, 203 from three days
                            // back, all ending today at 23:59:59. If today is the 15th, 102 runs
                            // from the 1st two months earlier through today. The +0000 suffix is
                            // appended to the local date unchanged.
                            if (CommandNum == 101)
                            {
                                dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01") + "T00:00:00+0000";
                                dr["endtime"] = DateTime.Today.ToString("yyyy-MM-dd") + "T23:59:59+0000";
                            }
                            else if (CommandNum == 102)
                            {
                                dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01") + "T00:00:00+0000";
                                dr["endtime"] = DateTime.Today.ToString("yyyy-MM-dd") + "T23:59:59+0000";
                            }
                            else if (CommandNum == 203)
                            {
                                dr["start"] = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "T00:00:00+0000";
                                dr["endtime"] = DateTime.Today.ToString("yyyy-MM-dd") + "T23:59:59+0000";
                            }
                            GetDownjl(sn, name, dr);
                            break;
                      default:
                            // Any other command number is closed with -100 and is never retried.
                            Updata(-100, comid, "WO平台不支持此指令");
                            break;
                    }
                }
                catch (Exception EX)
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}执行指令ID为{2}异常，信息如下:{3}", sn, name, comid, EX.Message), dbNameDesc);
                }
            }
        }

        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <param name="bol">是否强制刷新缓存</param>
        /// <returns></returns>
        public List<LTPCache> GetAllMac(bool bol)
        {
            // The key includes dbNameDesc, so instances on different databases keep separate
            // lists.
            string strcachekey = "LTPCacheName_MacHS";
            if (dbNameDesc != "")
            {
                strcachekey = "LTPCacheName_MacHS_" + dbNameDesc;
            }
            List<LTPCache> LTPCacheInfo = new List<LTPCache>();
            //读取缓存设备数据
            object objModel = LTP.Common.DataCache.GetCache(strcachekey);
            // Passing bol as true skips the cache and reloads the list from the database.
            if (objModel != null && bol == false)
            {
                LTPCacheInfo = (List<LTPCache>)objModel;
            }
            else
            {
                try
                {
                    string sql = "";
                    // Each mode selects active devType 110 devices with the same column set, so
                    // the copy loop below can read any of them. Mode "3" reads the vv_machines
                    // view and skips rows whose db_name is S1000.
                    switch (this.SiteAndAttendance)
                    {
                        case "1"://网点
                            sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,'' AS QyNO,
                    m.MachineAlias,m.Id,'' AS PZNO,'machines'AS FromTable
                    FROM  machines  AS m  WHERE m.ID>0  and m.Deleted=0  AND m.devType=110 ";
                            break;
                        case "2"://工地
                            sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0 AS inout,0 AS InSchool,m.machine_sn,c.QyNO,
                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable
                    FROM  machines  AS m left  JOIN cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0  AND m.devType=110";
                            break;
                        case "3":
                            //多库 门禁考勤
                            sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,inout,InSchool,m.machine_sn,'' asQyNO,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable
                    from vv_machines m where [db_name] !='S1000'  AND  m.devType=110 and m.Deleted=0 ";
                            break;
                        case "4"://指定库 门禁考勤
                            sql = string.Format(@"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0 AS inout,0 AS InSchool,m.machine_sn,c.QyNO,
                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable
                    FROM  {0}machines  AS m left  JOIN {0}cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0  AND m.devType=110", dbName);
                            break;
                    }


                    // If the query or the parsing of a row throws, nothing is cached and the rows
                    // copied so far are returned.
                    DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                    //数据复制
                    DataRow dr = null;
                    // An empty result is still cached, so a device added later shows up only after
                    // five minutes or a forced reload.
                    if (dt.Rows.Count > 0)
                    {
                        LTPCache info = new Model.LTPCache();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            dr = dt.Rows[i];
                            info = new Model.LTPCache();
                            info.Area = dr["Area"].ToString();
                            info.AreaName = dr["AreaName"].ToString();
                            if (this.SiteAndAttendance.Equals("1"))
                            {
                                // Mode "1" requires Area to be numeric. GetAllCommand then filters
                                // commands on this DeptID.
                                info.DeptID = int.Parse(info.Area);
                            }
                            info.devType = int.Parse(dr["devType"].ToString());
                            info.devTypeUse = dr["devTypeUse"].ToString();
                            if (!this.SiteAndAttendance.Equals("2"))
                            {
                                info.inout = int.Parse(dr["inout"].ToString());
                                if (info.devTypeUse.Equals("5"))
                                {
                                    info.wz = dr["PZNO"].ToString();
                                }
                            }
                            info.inout = int.Parse(dr["inout"].ToString());
                            info.machine_sn = dr["machine_sn"].ToString();
                            info.MachineAlias = dr["MachineAlias"].ToString();
                            info.PZNO = dr["PZNO"].ToString();
                            info.ID = int.Parse(dr["ID"].ToString());
                            info.InSchool = int.Parse(dr["InSchool"].ToString());
                            info.FromTable = dr["FromTable"].ToString();
                            info.DBName = dbNameDesc;
                            if (Util.IsYuFan(info.machine_sn))
                            {
                                info.MachinesProduct = EnuMachinesProduct.YuFan.ToString();
                            }
                            LTPCacheInfo.Add(info);
                        }
                    }
                    //设备列表缓存5分钟
                    LTP.Common.DataCache.SetCache(strcachekey, LTPCacheInfo, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                catch (Exception EX)
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("获取设备信息异常，信息如下:{0}", EX.Message), dbNameDesc);
                }
            }

            return LTPCacheInfo;
        }


        /// <summary>
        /// 获取待执行的指令信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllCommand(Model.LTPCache _LTPCacheInfo)
        {

            // Reads the OperSing=0 commands for one device, leaving out 201, which GetOpenDoor
            // handles on its own.
            this.LTPCacheInfo = _LTPCacheInfo;
            DataTable dt = new DataTable();
            if (SiteAndAttendance == "1")
            {
                // Mode "1" matches the device by serial, type and Area, and holds back commands
                // whose person has not been synced since its last change. A person row passes only
                // with a guid and a ModifyTime no later than UP_Time_WO; commands with no person
                // always pass.
                string ywhere = string.Format(@"SELECT  mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpID,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.MachineAlias,mc.Area,'' as start,'' as endtime,
                mp.kaoqinhao AS user_id,EF.Shenfenzheng AS id_card,ef.UP_GuID_WO AS personGuid,ef.EmpPhotoNow,ef.UP_Error_WO,ma.EmpCard,ef.UP_Status_WO
                FROM MachineOperComm mp 
                INNER JOIN Machines mc ON mp.MachineID=mc.ID
                left JOIN EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={1} AND mc.Area='{2}' and mp.CommandNum !=201  
                AND ( ISNULL(ef.empid,0)=0  or ( ISNULL(ef.UP_GuID_WO,'')<>'' and (ef.ModifyTime<=ef.UP_Time_WO OR ef.ModifyTime<=ef.UP_Time_WO) and ef.empid >0))
                order by  mp.ID", SqlText(_LTPCacheInfo.machine_sn), _LTPCacheInfo.devType, this.LTPCacheInfo.DeptID);
                dt = DbHelperSQL.Query(ywhere).Tables[0];
            }
            else
            {
                // Other modes add the card number, face template and the time windows from
                // wmAcTime, formatted HH:mm:ss by style 108. Persons with FK=1 are listed first.
                string ywhere = string.Format(@" SELECT   mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpID,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.MachineAlias,ef.UP_GuID_WO AS personGuid,
                mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,'' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.UP_Error_WO,ma.EmpCard,ef.UP_Status_WO
                FROM {1}MachineOperComm mp 
                INNER JOIN {1}Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2}  and mp.CommandNum !=201 
                order by  ef.FK desc, mp.ID", SqlText(_LTPCacheInfo.machine_sn), dbName, _LTPCacheInfo.devType);
                dt = DbHelperSQL.Query(ywhere).Tables[0];
            }

            return dt;
        }

        /// <summary>
        /// 获取待执行的开门指令信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetOpenDoorCommand()
        {
            // Returns every pending 201 command for devType 110 across all devices, oldest first.
            // CreaterTime is included for the 60-second check in GetOpenDoor.
            DataTable dt = new DataTable();
            if (SiteAndAttendance == "1")
            {
                string ywhere = string.Format(@"SELECT  mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.MachineAlias,mc.Area,'' as start,'' as endtime,mp.CreaterTime
                FROM MachineOperComm mp 
                INNER JOIN Machines mc ON mp.MachineID=mc.ID
                WHERE mp.CommandNum=201 AND mc.devType=110 and mp.OperSing=0 
                order by  mp.ID");
                dt = DbHelperSQL.Query(ywhere).Tables[0];
            }
            else
            {
                string ywhere = string.Format(@"SELECT  mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.MachineAlias,mc.Area,'' as start,'' as endtime,mp.CreaterTime
                FROM {0}MachineOperComm mp 
                INNER JOIN {0}Machines mc ON mp.MachineID=mc.ID
                WHERE mp.CommandNum=201 AND mc.devType=110 and mp.OperSing=0  
                order by  mp.ID", dbName);
                dt = DbHelperSQL.Query(ywhere).Tables[0];
            }
            return dt;
        }
        /// <summary>
        /// 从表中截取Top条数据
        /// </summary>
        /// <param name="TopItem">获得前几条</param>
        /// <param name="CommandNum">获得指令</param>
        /// <param name="oDT">原datatable</param>
        /// <returns></returns>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            //DataTable结构
            DataTable D = null;
            // Returns a table with oDT's columns, holding up to TopItem rows with the given
            // CommandNum and only the columns that command uses. For example, TopItem 5 with three
            // matching rows gives three rows; a null oDT gives an empty table with no columns.
            if (oDT == null)
            {
                D = new DataTable();
                return D;
            }
            // Clone copies only the schema; ImportRow below copies the values.
            D = oDT.Clone();
            if (oDT.Rows.Count == 0)
            {
                return D;
            }
            //获取所有以此开头的Rows
            DataRow[] dr = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
            int l = dr.Length;
            DataRow d = null;
            //取所有的Rows的前TOP条数据
            for (int i = 0; i < TopItem; i++)
            {
                if (i <= l - 1)
                {
                    // The date fields are set on the source rows before import, so oDT changes
                    // too. 203 is also relabelled comtype 102 and given a ten-day date-only
                    // window, unlike SendMacCommand, which uses three days with time suffixes.
                    d = dr[i];
                    if (CommandNum == 101)
                    {
                        d["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                        d["endtime"] = DateTime.Today.ToString("yyyy-MM-dd");
                    }
                    else if (CommandNum == 102)
                    {
                        d["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                        d["endtime"] = DateTime.Today.ToString("yyyy-MM-dd");
                    }
                    else if (CommandNum == 203)
                    {
                        d["start"] = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
                        d["endtime"] = DateTime.Today.ToString("yyyy-MM-dd");
                        dr[i]["comtype"] = 102;
                    }
                    D.ImportRow(dr[i]);
                }
            }
            List<string> colList = new List<string>();

            #region 根据商业规则过滤用不到的数据
            // Commands not named in any branch keep every column, because an empty list skips the
            // removal step.
            if (CommandNum == 107 || CommandNum == 100 || CommandNum == 114 || CommandNum == 119 || CommandNum == 133 || CommandNum == 117)
            {
                colList.Add("comid");
                colList.Add("comtype");
            }
            else if (CommandNum == 106 || CommandNum == 103)
            {
                colList.Add("comid");
                colList.Add("comtype");
                colList.Add("name");
                colList.Add("user_id");
            }
            else if (CommandNum == 102 || CommandNum == 101)
            {
                colList.Add("comid");
                colList.Add("comtype");
                colList.Add("start");
                colList.Add("endtime");
            }
            else if (CommandNum == 105)
            {
                colList.Add("comid");
                colList.Add("comtype");
                colList.Add("name");
                colList.Add("user_id");
                colList.Add("ic");
                colList.Add("id_card");
                colList.Add("enroll_type");
                colList.Add("face_template");
                colList.Add("finger_template");
                colList.Add("EmpPhotoNow");
                //TimeID只有在后台会有
                if (oDT.Columns.Contains("TimeID"))
                {
                    colList.Add("TimeID");
                    colList.Add("bTime1");
                    colList.Add("bTime2");
                    colList.Add("bTime3");
                    colList.Add("eTime1");
                    colList.Add("eTime2");
                    colList.Add("eTime3");
                }
            }
            #endregion
            if (colList.Count > 0)
            {
                string colname = "";
                //删掉不用的字段
                for (int k = D.Columns.Count - 1; k >= 0; k--)
                {
                    // Columns are walked from the end, so removing one does not shift the columns
                    // still to be checked.
                    colname = D.Columns[k].ColumnName;
                    if (!colList.Contains(colname))
                    {
                        D.Columns.Remove(colname);
                    }
                }
            }
            return D;
        }
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            // Pads src to len by adding addC at the end (isAppend) or at the front; ("7", 3, "0",
            // false) gives "007". Longer input comes back unchanged. A multi-character addC is
            // added whole each time, so ("7", 3, "ab", true) gives "7abab".
            if (src == null || src == "") src = "";
            string result = src;
            int result_len = len - result.Length;
            for (int i = 0; i < result_len; i++)
            {
                if (isAppend) result += addC;
                else result = addC + result;
            }
            return result;
        }

        /// <summary>
        /// 新增、修改指定用户
        /// </summary>
        public void GetAddempsItem(string sn, string name, string iccard, int EmpID, string error, int UP_Status_WO, DataRow dr)
        {
            // Authorizes a synced person on a device. The person must already exist on the
            // platform, so the command waits or fails while PushEmpAdd has not stored a guid.
            var personGuid = "";
            var login_name = "";
            var apiurl = "";
            var jsonItem = "";
            var ret = "";
            int comid = int.Parse(dr["comid"].ToString()); //指令ID comid,comtype,name,user_id,ic,id_card,enroll_type,face_template,finger_template,face_url,start,endtime
            login_name = dr["name"].ToString();
            personGuid = dr["personGuid"].ToString().Trim();
            // The person guid and recType 1 are both in the path, and the PUT body is empty.
            apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/person/{2}/type/{3}", yf_AppId, sn, personGuid, "1");
            try
            {
                //人员未上传且错误不为空时，提交不成功
                if (personGuid == "" && error != "" && UP_Status_WO != 1)
                {
                    // No guid but a stored add error: the command is closed with -100, and the add
                    // error is copied into its remark.
                    Updata(-100, comid, "人员未新增到WO平台" + (error == "" ? "" : ",人员新增错误:" + error));
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}上传指定用户{2}失败，原因如下:人员未新增到WO平台", sn, name, login_name), dbNameDesc);
                    return;
                }
                //人员未上传且错误为空时等待一次循环
                if (personGuid == "" && error == "" && UP_Status_WO != 1)
                {
                    // No guid and no error yet: OperSing stays 0, so the command is read again on
                    // a later pass, after PushEmpAdd has had a chance to create the person.
                    Updata(0, comid, "人员未新增到WO平台");
                    return;
                }

                //先查询人员照片
                EmpQueryObj.Root retg = PushEmpQueryCache(login_name, personGuid);
                bool shoes = false;
                // The face check only chooses the remark text; the authorization runs either way.
                if (retg != null && retg.code == "WO_SUS1000" && retg.data != null && retg.data.faces != null && retg.data.faces.Count > 0 && !string.IsNullOrWhiteSpace(retg.data.faces[0].faceUrl))
                {
                    shoes = true;
                }
                //人员授权到指定设备
                ret = PostData(apiurl, "PUT", jsonItem, token);
                ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(ret);
                if (ret1.result == 1)
                {
                    if (shoes)
                    {
                        Updata(1, comid, "人员注册成功，照片注册成功");
                    }
                    else
                    {
                        Updata(1, comid, "人员注册成功，但是WO平台无照片");
                    }
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}上传指定用户{2}成功", sn, name, login_name), dbNameDesc);
                }
                else
                {
                    // A person-not-exist reply resets the staff row (status -1, counter 0, guid
                    // empty) so that PushEmpAdd creates it again. The command stays pending so it
                    // runs after that.
                    if (ret1.msg.IndexOf("person") >= 0 && ret1.msg.IndexOf("not") >= 0 && ret1.msg.IndexOf("exist") >= 0)
                    {
                        //人员在平台不存在时 修改人员记录中的标记为-1
                        Updata(0, comid, "人员未新增到WO平台");
                        IniEmpUpStatusAdnGUID(EmpID);
                    }
                    else
                    {
                        Updata(-100, comid, ret1.msg + (error == "" ? "" : ",人员新增错误:" + error));
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}上传指定用户{2}失败，URL:{3},错误信息如下:{4}", sn, name, login_name, apiurl, ret1.msg), dbNameDesc);
                    }
                }
            }
            catch (Exception EX)
            {
                Updata(-100, comid, "指令执行异常");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}上传指定用户{2}异常，URL:{3},错误信息如下:{4}", sn, name, login_name, apiurl, EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 重采指定考勤记录
        /// </summary>
        /// <returns></returns>
        public void GetDownjl(string sn, string error, DataRow dr)
        {
            // Asks the platform to collect one device's recognition records again between the
            // start and endtime set on the row. A success only records that the request was
            // accepted.
            var apiurl = "";
            int comid = int.Parse(dr["comid"].ToString()); //指令ID 
            apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/recognition/retry", yf_AppId);
            try
            {
                // recognitionType is fixed at 1, and the row's start and endtime are copied into
                // the body unchanged.
                string jstring = string.Format(@"{{""deviceKey"":""{0}"",""recognitionType"":""{1}"",""startTime"":""{2}"",""endTime"":""{3}""}}", sn, 1, dr["start"].ToString(), dr["endtime"].ToString());
                string ret = PostData(apiurl, "POST", jstring, token);
                ReturnObj ret1 = JsonConvert.DeserializeObject<ReturnObj>(ret);
                // The URL and body are written to the separate WriteLog11 log on every call,
                // before the result is checked.
                LogManage.WriteLog11(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0} \r\n URL:{1}  \r\n JSON: {2}", sn, apiurl, jstring));
                if (ret1.result == 1)
                {
                    Updata(1, comid, "重采记录指令已通知WO平台");
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-重采记录指令已通知WO平台", sn), dbNameDesc);
                }
                else
                {
                    Updata(-100, comid, ret1.msg);
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-重采记录指令通知WO平台失败，URL:{1},错误信息如下:{2}", sn, apiurl, ret1.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                Updata(-100, comid, "指令执行异常");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-重采记录指令通知WO平台异常，URL:{1},错误信息如下:{2}", sn, apiurl, EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 删除指定用户
        /// </summary>
        public void GetDeleteempsItem(string sn, string name, int EmpID, string error, DataRow dr)
        {
            // Removes a person's authorization from one device by guid. Unlike GetAddempsItem
            // there is no wait case: a missing guid together with a stored add error fails at once
            // with -100.
            var DevEmpGUID = "";
            var login_name = "";
            var apiurl = "";
            var jsonItem = "";
            var ret = "";

            int comid = int.Parse(dr["comid"].ToString()); //指令ID comid,comtype,name,user_id,ic,id_card,enroll_type,face_template,finger_template,face_url,start,endtime

            login_name = dr["name"].ToString();
            DevEmpGUID = dr["personGuid"].ToString();
            //提交平台删除wo平台是根据GUID进行删除的无需提交名称
            apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/person/{2}/type/{3}", yf_AppId, sn, DevEmpGUID, "1");
            try
            {
                //人员未上传且错误不为空时，提交不成功
                if (DevEmpGUID == "" && error != "")
                {
                    Updata(-100, comid, "人员未新增到WO平台" + (error == "" ? "" : ",人员新增错误:" + error));
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除指定用户{2}失败，原因如下:人员未新增到WO平台", sn, name, login_name), dbNameDesc);
                    return;
                }
                ret = PostData(apiurl, "DELETE", jsonItem, token);

                ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(ret);
                if (ret1.result == 1)
                {
                    Updata(1, comid, "指令执行成功");
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}删除指定用户{2}成功, {3}", sn, name, login_name, apiurl), dbNameDesc);
                }
                else
                {
                    //删除人员失败将指令状态改为-100
                    Updata(-100, comid, ret1.msg + (error == "" ? "" : ",人员新增错误:" + error));
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除指定用户{2}失败，信息如下:{3}, {4}", sn, name, login_name, ret1.msg, apiurl), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                Updata(-100, comid, "指令执行异常");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除指定用户{2}异常，信息如下:{3}", sn, name, login_name, EX.Message), dbNameDesc);

            }

        }
        /// <summary>
        /// 删除全部用户
        /// </summary>
        public void GetDeleteallemps(string sn, string name, DataRow dr)
        {
            // Removes every recType 1 authorization from the device with a single DELETE.
            var apiurl = "";
            var jsonItem = "";
            var ret = "";
            int comid = int.Parse(dr["comid"].ToString()); //指令ID comid,comtype,sn,user_id,ic,id_card,enroll_type,face_template,finger_template,face_url,start,endtime
            apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/person/type/{2}", yf_AppId, sn, "1");
            try
            {
                ret = PostData(apiurl, "DELETE", jsonItem, token);
                ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(ret);
                if (ret1.result == 1)
                {
                    Updata(1, comid, "指令执行成功");
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}删除全部用户成功", sn, name), dbNameDesc);
                }
                else
                {
                    Updata(-100, comid, ret1.msg);
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除全部用户失败，信息如下:{2}", sn, name, ret1.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                Updata(-100, comid, "指令执行异常");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除全部用户异常，信息如下:{2}", sn, name, EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 获取设备所有用户
        /// </summary>
        public void GetDevEmps(string sn, string name, DataRow dr)
        {
            // Rebuilds MachineEmp for one device from the platform's authorization list. Existing
            // rows for the serial are deleted first, then pages of 30 are read and each person
            // inserted. The command ends as 1 only if no page failed.
            var apiurl = "";
            int id = 0;
            var Kaoqinhao = "";
            var ssql = "";
            var Idcard = "";
            var hasface = "";
            int pageLength = 30;
            int comid = int.Parse(dr["comid"].ToString()); //指令ID comid,comtype,name,user_id,ic,id_card,enroll_type,face_template,finger_template,face_url,start,endtime
            Boolean isSucceedUser = true;
            string succedMsg = "";
            //全部删除本次设备保存的全部人员
            GetDevsUser sitem = new GetDevsUser();
            var dept_id = 0;
            // Mode "1" rows carry the device's Area as DeptID, so Area must be numeric here too.
            if (this.SiteAndAttendance.Equals("1"))
            {
                dept_id = int.Parse(dr["Area"].ToString());
                ssql = string.Format(@"delete dbo.MachineEmp where machine_sn='{0}' ", SqlText(sn));
                DbHelperSQL.ExecuteSql(ssql);
            }
            else
            {
                ssql = string.Format(@"delete {1}MachineEmp where machine_sn='{0}' ", SqlText(sn), dbName);
                DbHelperSQL.ExecuteSql(ssql);
            }
            string personGuid = "";
            int TotalCount = 0;
            // At most 199 pages are read, which is 5970 persons at 30 per page.
            for (var i = 1; i < 200; i++)
            {
                try
                {
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/person/authorization?deviceKey={1}&index={2}&length={3}", yf_AppId, sn, i, pageLength);
                    string str = GetData(apiurl, token);
                    DevEmpInfo.Root ret = JsonConvert.DeserializeObject<DevEmpInfo.Root>(str);
                    if (ret.result == 1 && ret.data != null)
                    {
                        if (ret.data.total > 0 && ret.data.content.Count > 0)
                        {
                            // Stops once the running count has reached total. With total 45, page
                            // 1 adds 30 and page 2 adds 15; page 3 then breaks here, or on an
                            // empty content list.
                            if (TotalCount >= ret.data.total)
                            {
                                break;
                            }
                            TotalCount = TotalCount + ret.data.content.Count;
                            for (var j = 0; j < ret.data.content.Count; j++)
                            {
                                Kaoqinhao = "";
                                Idcard = "";
                                hasface = "";
                                id = 0;

                                //根据人员personGuid标识获取人员相关信息
                                DevEmpInfo.ContentItem baseItem = ret.data.content[j];
                                personGuid = baseItem.personGuid;
                                List<DevEmpInfo.FaceOutputsItem> face_url = baseItem.faceOutputs;
                                sitem = new GetDevsUser();
                                sitem.comid = comid.ToString();
                                sitem.name = baseItem.personName;
                                sitem.sn = sn;
                                //通过返回guid与卡号对应关系获取信息
                                if (this.SiteAndAttendance.Equals("1"))
                                {
                                    // DAL.cache lookups receive id, Idcard, hasface and Kaoqinhao
                                    // by ref. An empty hasface afterwards means no local match,
                                    // and the platform guid is then stored as the user id.
                                    DAL.cache.GetGongDiEmpWO(dept_id, personGuid, ref id, ref Idcard, ref hasface, ref Kaoqinhao);
                                }
                                else
                                {
                                    DAL.cache.GetBSEmpWO(dbName, personGuid, ref Idcard, ref hasface, ref Kaoqinhao);
                                }
                                //如果查询不到返回原始的，认为是第三方的（后台查询）
                                if (hasface == "")
                                {
                                    sitem.user_id = personGuid;
                                }
                                else
                                {
                                    sitem.user_id = Kaoqinhao;

                                }
                                if (face_url != null && face_url.Count > 0)
                                {
                                    // Only face models with state 2 are counted. The count is
                                    // stored as text, "0" when there are none.
                                    var face_urls = face_url.Where(c => c.state == 2).ToList();
                                    //存在照片
                                    if (face_urls.Count > 0)
                                    {
                                        sitem.hasface = face_urls.Count.ToString();
                                    }
                                    else
                                    {
                                        sitem.hasface = "0";
                                    }
                                }
                                else
                                {
                                    //不存在照片
                                    sitem.hasface = "0";
                                }

                                sitem.Idcard = Idcard;
                                if (this.SiteAndAttendance.Equals("1"))
                                {
                                    ssql = string.Format(@"INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')", SqlText(sitem.sn), SqlText(sitem.user_id), SqlText(sitem.name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(sitem.ic), SqlText(sitem.Idcard), dept_id, SqlText(sitem.hasface));
                                    DbHelperSQL.ExecuteSql(ssql);
                                }
                                else
                                {
                                    ssql = string.Format(@"INSERT INTO {7}MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}')", SqlText(sitem.sn), SqlText(sitem.user_id), SqlText(sitem.name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(sitem.ic), SqlText(sitem.Idcard), SqlText(sitem.hasface), dbName);
                                    DbHelperSQL.ExecuteSql(ssql);
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("获取设备{0}-{1}授权用户成功", sn, name), dbNameDesc);
                    }
                    else
                    {
                        // A failed page marks the command as failed, but the loop goes on to the
                        // next page; only an exception stops it.
                        isSucceedUser = false;
                        succedMsg = ret.msg;
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("获取设备{0}-{1}授权用户失败，信息如下:{2}", sn, name, ret.msg), dbNameDesc);
                    }
                }
                catch (Exception EX)
                {
                    isSucceedUser = false;
                    succedMsg = "指令执行异常";
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("获取设备{0}-{1}授权用户异常，信息如下:{2}", sn, name, EX.Message), dbNameDesc);
                    break;
                }
            }

            if (isSucceedUser)
            {
                Updata(1, comid, "指令执行成功");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("获取设备{0}-{1}授权用户成功", sn, name), dbNameDesc);
            }
            else
            {
                Updata(-100, comid, succedMsg);
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}删除全部用户失败，信息如下:{2}", sn, name, succedMsg), dbNameDesc);
            }
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        public void GetStartdev(string sn, string name, DataRow dr)
        {
            // Sends the restart request for one device; the command ends as 1 or -100 depending on
            // the reply.
            var apiurl = "";
            var jsonItem = "";
            var ret = "";
            int comid = int.Parse(dr["comid"].ToString()); //指令ID comid,comtype,sn,user_id,ic,id_card,enroll_type,face_template,finger_template,face_url,start,endtime
            apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/restart", yf_AppId, sn);
            try
            {
                ret = PostData(apiurl, "PUT", jsonItem, token);
                ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(ret);
                if (ret1.result == 1)
                {
                    Updata(1, comid, "指令执行成功");
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}重启成功", sn, name), dbNameDesc);
                }
                else
                {
                    Updata(-100, comid, ret1.msg);
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}重启失败，信息如下:{2}", sn, name, ret1.msg), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                Updata(-100, comid, "指令执行异常");
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}重启异常，信息如下:{2}", sn, name, EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 远程开门
        /// </summary>
        public void GetOpenDoor()
        {
            {
                // Runs every pending open-door command, first checking its age. Each command is
                // closed as 1 or -100, so none is read twice.
                DataTable dt = GetOpenDoorCommand();
                string sn = "";
                string name = "";
                int comid = 0;//指令ID
                DateTime NowTime, CreaterTime;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sn = dt.Rows[i]["machine_sn"].ToString();
                    name = dt.Rows[i]["MachineAlias"].ToString();
                    comid = int.Parse(dt.Rows[i]["comid"].ToString());
                    var apiurl = "";
                    // The body is the same for every device; only the device key in the path
                    // changes.
                    var jsonbody = @"{""type"":1}";
                    var ret = "";
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/device/{1}/interactive", yf_AppId, sn);
                    try
                    {
                        //当前时间上传指令时间=60秒的不执行
                        NowTime = DateTime.Now.AddSeconds(-60);
                        CreaterTime = DateTime.Parse(dt.Rows[i]["CreaterTime"].ToString());
                        if (CreaterTime < NowTime)
                        {
                            Updata(-100, comid, "开门指令已超时60秒");
                            continue;
                        }
                        ret = PostData(apiurl, "POST", jsonbody, token);
                        ReturnObjInfo<MacData> ret1 = JsonConvert.DeserializeObject<ReturnObjInfo<MacData>>(ret);
                        if (ret1.result == 1)
                        {
                            Updata(1, comid, "指令执行成功");
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设备{0}-{1}远程开门成功", sn, name), dbNameDesc);
                        }
                        else
                        {
                            Updata(-100, comid, ret1.msg);
                            LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}远程开门失败，信息如下:{2}", sn, name, ret1.msg), dbNameDesc);
                        }
                    }
                    catch (Exception EX)
                    {
                        Updata(-100, comid, "指令执行异常");
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("新增设备{0}-{1}远程开门异常，信息如下:{2}", sn, name, EX.Message), dbNameDesc);
                    }
                }
            }
        }

        public int Updata(int newOperSing, int comid, string mge)
        {
            // Records a command outcome on its MachineOperComm row: OperSing 1 for success, -100
            // for failure, 0 to keep it pending. Single quotes are removed from the remark rather
            // than escaped, so O'Brien is stored as OBrien.
            if (mge == null)
            {
                mge = "";
            }
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                // OperTime comes from this process's local clock, not from the database server.
                sql = string.Format(@"UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{3}' WHERE  ID={2}", newOperSing, mge.Replace("'", ""), comid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                sql = string.Format("UPDATE  {3}MachineOperComm SET OperSing={0},remark='{1}',OperTime='{4}' WHERE ID={2}", newOperSing, mge.Replace("'", ""), comid, dbName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return DbHelperSQL.ExecuteSql(sql);
        }
        /// <summary>
        /// 修改指定人员的REC同步状态和GUID状态，必须配合WO重新获取新的GUID,参考人员修改PushEmpUpdate
        /// 这个是在指定设备中删除时，平台出现无人员的情况，删除设备中人员时修改指定人员本地数据库状态
        /// </summary>
        /// <returns></returns>
        public int IniEmpUpStatus(int EmpID)
        {
            // Marks a person for resending without dropping the guid: status -1 and counter 0.
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format(@"UPDATE dbo.EmpInfo SET UP_Status_WO=-1, UP_Times_WO=0 WHERE EmpID={0} ", EmpID);
            }
            else
            {
                sql = string.Format("UPDATE  {0}EmpInfo SET UP_Status_WO=-1, UP_Times_WO=0 WHERE EmpID={1} ", dbName, EmpID);
            }
            return DbHelperSQL.ExecuteSql(sql);
        }

        public int IniEmpUpStatusAdnGUID(int EmpID)
        {
            // Also clears the guid, which puts the row back into PushEmpAdd's query (empty guid,
            // status -1, counter under three).
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format(@"UPDATE dbo.EmpInfo SET UP_Status_WO=-1, UP_Times_WO=0, UP_GuID_WO='' WHERE EmpID={0} ", EmpID);
            }
            else
            {
                sql = string.Format("UPDATE  {0}EmpInfo SET UP_Status_WO=-1, UP_Times_WO=0, UP_GuID_WO=''  WHERE EmpID={1} ", dbName, EmpID);
            }
            return DbHelperSQL.ExecuteSql(sql);
        }

        /// <summary>
        /// 创建回采字段
        /// </summary>
        public void CreateHSUpload(string dbName)
        {
            // Inserts the Mac_HSUpload switch, set off ('0'), only when it is absent. The
            // parameter is a bare database name that this method wraps as [name].dbo., unlike the
            // dbName field, which is already wrapped.
            string sql = string.Format(@"IF NOT EXISTS (select * from {0}[SysParam] where SysType=5 and paraname= 'Mac_HSUpload' )
            begin
	            INSERT {0}[SysParam] ([SysType],[ParaName],[ParaValue]) VALUES ( 5,'Mac_HSUpload','0')
            end", dbName == "" ? "" : "[" + dbName + "]" + ".dbo.");
            DbHelperSQL.ExecuteSql(sql);
        }

        /// <summary>
        /// 回采是否开启
        /// </summary>
        /// <returns></returns>
        public bool HSUploadOpen(string dbName)
        {
            // The cache key follows the dbNameDesc field while the query follows the parameter, so
            // a cached value is returned whatever parameter is passed.
            string strcachekey = "HSUploadOpen_MacHS";
            if (dbNameDesc != "")
            {
                strcachekey = "HSUploadOpen_MacHS" + dbNameDesc;
            }
            bool result = false;
            //读取缓存参数
            object objModel = LTP.Common.DataCache.GetCache(strcachekey);
            if (objModel != null)
            {
                result = (bool)objModel;
            }
            else
            {
                try
                {
                    string sql = string.Format(@"select [ParaValue] from {0}[SysParam] where SysType=5 and paraname= 'Mac_HSUpload'", dbName == "" ? "" : "[" + dbName + "]" + ".dbo.");
                    object val = DbHelperSQL.GetSingle(sql);
                    if (val == null)
                    {
                        result = false;
                    }
                    else
                    {
                        // Only the text 1 means on; a missing row or any other value means off. An
                        // exception leaves false and caches nothing, so the next call queries
                        // again.
                        result = val.ToString() == "1" ? true : false;
                    }
                    //参数缓存5分钟
                    LTP.Common.DataCache.SetCache(strcachekey, result, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 创建人员WO上传列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="col_updatetime"></param>
        /// <param name="col_status"></param>
        public void CreateUPCol(string tableName, string dbName, ref string col_updatetime, ref string col_status)
        {
            // Column names are fixed as UP_Status_WO and UP_Time_WO and returned through the ref
            // parameters. The SQL adds only what syscolumns does not list for the table, so
            // repeated calls change nothing.
            string _type = "WO";
            col_status = string.Format("UP_Status_{0}", _type);
            col_updatetime = string.Format("UP_Time_{0}", _type);
            string columnName = "";
            columnName = col_status;
            // The status column is added NOT NULL with default -1, so when it is first created
            // every existing row starts as pending add.
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1)
            end ", tableName, columnName, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime
            end ", tableName, col_updatetime, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            //创建EmpInfo和Machines的修改时间只有没有创建字段才开启
            strSql = string.Format(@"IF NOT EXISTS (select * from {1}syscolumns where id=(select id from {1}sysobjects where name='{0}') and name= 'ModifyTime' )
            begin
                alter table {1}{0} add ModifyTime datetime not null default(getdate())
            end", tableName, dbName);
            // ModifyTime defaults to getdate() when it is added, so existing rows get the time it
            // was created. The sync queries compare it with UP_Time_WO.
            DbHelperSQL.ExecuteSql(strSql);
        }
        /// <summary>
        /// 创建人员WO上传列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="col_updatetime"></param>
        /// <param name="col_status"></param>
        /// <param name="wo_guid"></param>
        public void CreateUPCol(string tableName, string dbName, ref string col_updatetime, ref string col_status, ref string wo_guid)
        {
            // Adds the guid column, varchar(36), on top of the status and time columns; ModifyTime
            // is not touched here.
            string _type = "WO";
            col_status = string.Format("UP_Status_{0}", _type);
            col_updatetime = string.Format("UP_Time_{0}", _type);
            wo_guid = string.Format("UP_GuID_{0}", _type);
            string columnName = "";
            columnName = col_status;
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1) 
            end", tableName, columnName, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime
            end", tableName, col_updatetime, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} varchar(36)
            end", tableName, wo_guid, dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }
        /// <summary>
        /// 创建人员WO上传列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="col_updatetime"></param>
        /// <param name="col_status"></param>
        /// <param name="wo_guid"></param>
        public void CreateUPCol(string tableName, string dbName, ref string col_updatetime, ref string col_status, ref string wo_guid, ref string errortimes)
        {
            // Also adds UP_Times_WO, the failure counter, as NOT NULL with default 0.
            string _type = "WO";
            col_status = string.Format("UP_Status_{0}", _type);
            col_updatetime = string.Format("UP_Time_{0}", _type);
            wo_guid = string.Format("UP_GuID_{0}", _type);
            errortimes = string.Format("UP_Times_{0}", _type);
            string columnName = "";
            columnName = col_status;
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1) 
            end", tableName, columnName, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime
            end", tableName, col_updatetime, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} varchar(36)
            end", tableName, wo_guid, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(0) 
            end", tableName, errortimes, dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }
        /// <summary>
        /// 创建人员WO上传列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="col_updatetime"></param>
        /// <param name="col_status"></param>
        /// <param name="wo_guid"></param>
        public void CreateUPCol(string tableName, string dbName, ref string col_updatetime, ref string col_status, ref string wo_error, ref string wo_guid, ref string errortimes)
        {
            // Also adds UP_Error_WO, varchar(150), which holds the last failure text written by
            // PushEmpStausUpdate.
            string _type = "WO";
            col_status = string.Format("UP_Status_{0}", _type);
            col_updatetime = string.Format("UP_Time_{0}", _type);
            wo_guid = string.Format("UP_GuID_{0}", _type);
            errortimes = string.Format("UP_Times_{0}", _type);
            wo_error = string.Format("UP_Error_{0}", _type);
            string columnName = "";
            columnName = col_status;
            string strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(-1) 
            end", tableName, columnName, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} datetime
            end", tableName, col_updatetime, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} varchar(36)
            end", tableName, wo_guid, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} int not null default(0) 
            end", tableName, errortimes, dbName);
            DbHelperSQL.ExecuteSql(strSql);
            strSql = string.Format(@"IF NOT EXISTS (select * from {2}syscolumns where id=(select id from {2}sysobjects where name='{0}') and name= '{1}' )
            begin
             alter table {2}{0} add {1} varchar(150)
            end", tableName, wo_error, dbName);
            DbHelperSQL.ExecuteSql(strSql);
        }

        /// <summary>
        /// 修改人员推送状态 失败时错误加1
        /// </summary>
        /// <param name="rID">ID</param>
        /// <param name="succes">1成功-1失败</param>
        /// <param name="col_status">字段名</param>
        /// <param name="col_updatetime">字段名</param>
        private void PushEmpStausUpdate(string rID, int succes, string col_status, string col_updatetime, string errortimes)
        {
            // Status -1 raises the counter by one; any other status, including 0, 1 and 2, resets
            // it to 0. For example, counter 2 plus a failure gives 3, which holds the row back
            // under the three-failure rule in the add and update queries.
            string strSql = "";
            try
            {
                strSql = string.Format(@" update {4}EmpInfo set {0}={1},{2}=getdate(),{5}=0 where EmpId={3} ",
                col_status,
                succes,
                col_updatetime, rID, dbName, errortimes);
                if (succes == -1)
                {
                    strSql = string.Format(@" update {4}EmpInfo set {0}={1},{2}=getdate(),{5}={5}+1 where EmpId={3} ",
                col_status,
                succes,
                col_updatetime, rID, dbName, errortimes);
                }
                DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("PushEmpStausUpdate1 异常，Sql:{0}信息如下:{1}", strSql, EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 修改WOGUID为空
        /// </summary>
        /// <param name="rID"></param>
        /// <param name="wo_guid"></param>
        private void PushEmpEmptyWOID(string rID, string wo_guid, string errortimes)
        {
            // Clears the guid and the counter. Callers write the status beforehand, so status 2
            // and an empty guid mark a finished delete.
            string strSql = "";
            try
            {
                strSql = string.Format(@" update {3}EmpInfo set {1}='',{2}=0 where EmpId={0} ", rID, wo_guid, errortimes, dbName);
                DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("PushEmpStausUpdate1 异常，Sql:{0}信息如下:{1}", strSql, EX.Message), dbNameDesc);
            }
        }

        /// <summary>
        /// 修改人员回馈信息和时间（成功或者失败），错误加1
        /// </summary>
        /// <param name="rID">ID</param>
        /// <param name="succes">1成功-1失败</param>
        /// <param name="col_status">字段名</param>
        /// <param name="col_updatetime">字段名</param>
        private void PushEmpStausUpdate(string rID, int succes, string col_status, string col_updatetime, string wo_guid, string wo_guid_value, string errortimes)
        {
            // Same counter rule, also storing the guid; SqlText quotes the guid value.
            string strSql = "";
            try
            {
                strSql = string.Format(@" update {6}EmpInfo set {0}={1},{2}=getdate(),{3}='{4}',{7}=0 where EmpId={5} ",
                col_status,
                succes,
                col_updatetime, wo_guid, SqlText(wo_guid_value), rID, dbName, errortimes);
                if (succes == -1)
                {
                    strSql = string.Format(@" update {6}EmpInfo set {0}={1},{2}=getdate(),{3}='{4}',{7}={7}+1 where EmpId={5} ",
                col_status,
                succes,
                col_updatetime, wo_guid, SqlText(wo_guid_value), rID, dbName, errortimes);
                }
                DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("PushEmpStausUpdate2 异常，Sql:{0}信息如下:{1}", strSql, EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 修改人员回馈信息和时间（成功或者失败），错误加1
        /// </summary>
        /// <param name="rID">ID</param>
        /// <param name="succes">1成功-1失败</param>
        /// <param name="col_status">字段名</param>
        /// <param name="col_updatetime">字段名</param>
        private void PushEmpStausUpdate(string rID, int succes, string col_status, string col_updatetime, string wo_guid, string wo_guid_value, string wo_error, string wo_error_value, string errortimes)
        {
            // Same counter rule, also storing the guid and error text. A success passes an empty
            // error, which clears the previous one.
            string strSql = "";
            try
            {
                strSql = string.Format(@" update {6}EmpInfo set {0}={1},{2}=getdate(),{3}='{4}',{7}=0,{8}='{9}' where EmpId={5} ",
                col_status,
                succes,
                col_updatetime, wo_guid, SqlText(wo_guid_value), rID, dbName, errortimes,
                wo_error, SqlText(wo_error_value));
                if (succes == -1)
                {
                    strSql = string.Format(@" update {6}EmpInfo set {0}={1},{2}=getdate(),{3}='{4}',{7}={7}+1,{8}='{9}' where EmpId={5} ",
                        col_status,
                        succes,
                        col_updatetime, wo_guid, SqlText(wo_guid_value), rID, dbName, errortimes,
                wo_error, SqlText(wo_error_value));
                }
                DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("PushEmpStausUpdate3 异常，Sql:{0}信息如下:{1}", strSql, EX.Message), dbNameDesc);
            }
        }
        /// <summary>
        /// 根据人员EmpId累加连续异常次数
        /// </summary>
        /// <param name="rID"></param>
        /// <param name="errortimes"></param>
        private void PushEmpStausUpdate(string rID, string errortimes)
        {
            // Only raises the counter; status and time are left alone.
            string strSql = "";
            try
            {
                strSql = string.Format(@" update {0}EmpInfo set {1}={1}+1 where EmpId={2} ", dbName, errortimes, rID);
                DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("PushEmpStausUpdate4 异常，Sql:{0}信息如下:{1}", strSql, EX.Message), dbNameDesc);
            }
        }
        #endregion

        #region 推送网站授权回调
        /// <summary>
        /// 设置网站授权回调
        /// </summary>
        public void PushUrl(int type,string urlBack)
        {
            // Registers urlBack as the webhook target for the given type with a PUT. The outer
            // catch handles the token check and the inner one the request, and both log the
            // outcome.
            try
            {
                string apiurl = "";
                string _StrData = "";
                string str = "";
                if (token == "") throw new Exception("令牌获取失败");
                try
                {
                    apiurl = string.Format(@"http://wo-api.uni-ubi.com/v1/{0}/webhook/{1}", yf_AppId,type);
                    _StrData = string.Format(@"{{""url"":""{0}""}}", urlBack);

                    str = PostData(apiurl, "PUT", _StrData.ToString(), token);
                    var ret = JsonConvert.DeserializeObject<ReturnObjInfo<EmpData>>(str);
                    if (ret.result == 1)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), "设置回调成功"+urlBack, dbNameDesc);
                    }
                    else
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设置回调{1}失败，信息如下:{0}", ret.msg,urlBack), dbNameDesc);
                    }
                }
                catch (Exception EX)
                {
                    LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设置回调{1}异常，信息如下:{0}", EX.Message,urlBack), dbNameDesc);
                }
            }
            catch (Exception EX)
            {
                LogManage.WriteLog(AccessLog.AllLogType.ConSync.ToString(), string.Format("设置回调异常，信息如下:{0}", EX.Message));
            }
        }
        #endregion
    }
}
