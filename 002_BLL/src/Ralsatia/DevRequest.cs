/*
 * Handles the JSON messages that devices send over the WebSocket link. DevHeart parses the
 * envelope, reads its method and passes the same raw text to a handler, which deserializes it into
 * its own model. Every handler first resolves params.DeviceId to an LTPCache entry through
 * DAL.cache.GetCache. Requests the device starts itself (registration, heartbeat, record upload)
 * get a JSON reply in retJson. Answers to server commands (the push* methods and loadPersonInfo)
 * only update the command row in MachineOperComm, keyed by the req_id the device echoes back.
 * DBUtility.Util.SiteAndAttendance picks the SQL shape: "1" filters shared tables by Area or
 * DeptID, and any other value prefixes table names with the device's DBNameStr.
 */
using Model;
using Model.Ralsatia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace BLL.Ralsatia
{
    /// <summary>
    /// 旷世设备请求处理
    /// </summary>
    public class DevRequest
    {
        /// <summary>
        /// 心跳
        /// </summary>
        /// <param name="userMsg"></param>
        /// <param name="retJson"></param>
        public static void DevHeart(string userMsg, ref string retJson)
        {
            string method = "";
            // retJson is cleared first, so a method with no matching case, or a handler that never
            // assigns it, leaves an empty reply.
            retJson = "";

            MitenixCmd Cmd = new MitenixCmd();
            try
            {
                Cmd = JsonConvert.DeserializeObject<MitenixCmd>(userMsg);
            }
            catch (Exception ex)
            {
                // After a parse failure, only text containing "uploadRecords" after position 0
                // gets a second attempt. Any other failure, or a failed second attempt, is
                // rethrown to the caller.
                if (userMsg.IndexOf("uploadRecords") > 0)
                {
                    // The appended text closes a string, then an object, an array and two outer
                    // objects, in that order. The extended userMsg is what gets logged below and
                    // passed on to uploadRecords.
                    userMsg += "\"}]}}";

                    try
                    {
                        Cmd = JsonConvert.DeserializeObject<MitenixCmd>(userMsg);
                    }
                    catch (Exception ex1)
                    {
                        throw ex1;
                    }
                }
                else
                {
                    throw ex;
                }
            }

            method = Cmd.method;
            // Logging happens only after a successful parse, so a message that fails to parse is
            // never written here.
            DBUtility.LogManage.WriteLog11("websocket 接收的JSON", userMsg);
            // Each handler gets the raw text, not Cmd, and deserializes its own model. "test" only
            // writes a log line and leaves retJson empty.
            switch (method)
            {
                case "test":
                    DBUtility.LogManage.WriteLog11("websocket数据接收", "websocket运行正常");
                    break;
                case "registerDevice"://设备注册
                    DevRegist(userMsg, ref retJson);
                    break;
                case "heartBeat":
                    Heartbeat(userMsg, ref retJson);
                    break;
                case "pushChangePersons":
                    pushChangePersons(userMsg, ref retJson);
                    break;
                case "pushPerson":
                    pushPerson(userMsg, ref retJson);
                    break;
                case "pushGetAllPersonID":
                    pushGetAllPersonID(userMsg, ref retJson);
                    break;
                case "pushRebootDevice":
                    pushRebootDevice(userMsg, ref retJson);
                    break;
                case "uploadRecords":
                    uploadRecords(userMsg, ref retJson);
                    break;

            }
        }

        /// <summary>
        /// 22.6	 上传识别记录
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void uploadRecords(string json, ref string retJson)
        {
            // Acknowledges an upload of recognition records and stores each record through
            // KqJLUpload.AddJL.
            Model.Ralsatia.uploadRecords.Root jsonObj = JsonConvert.DeserializeObject<Model.Ralsatia.uploadRecords.Root>(json);
            uploadRecords_back backJson = new uploadRecords_back();
            backJson.req_id = jsonObj.req_id;
            backJson.method = jsonObj.method;

            // A null cache entry means the DeviceId is not a known device. Every handler below
            // keys its lookup the same way.
            LTPCache mac = DAL.cache.GetCache(jsonObj.@params.DeviceId);
            if (mac != null)//找到设备
            {
                // Each record runs in its own try, so a record whose time fails to convert or
                // whose insert throws is logged and skipped, and the remaining records are still
                // stored.
                if (jsonObj.@params != null && jsonObj.@params.Records != null && jsonObj.@params.Records.Count > 0)
                {
                    Model.Ralsatia.uploadRecords.Records item = null;
                    string mge = "";
                    for (int i = 0; i < jsonObj.@params.Records.Count; i++)
                    {
                        try
                        {
                            // mge is reset for every record because AddJL writes its message into
                            // it by reference.
                            mge = "";
                            item = jsonObj.@params.Records[i];

                            DateTime time = DBUtility.Util.GetTime(item.RecordTime);
                            // AddJL receives the cached device, the record's name, person ID,
                            // picture and converted time, plus the SiteAndAttendance mode and
                            // HRServerPhotoPath from DBUtility.Util.
                            KqJLUpload.AddJL(mac, 0, "", item.PersonName, item.PersonID,
                                item.RecordPicture, time, DBUtility.Util.SiteAndAttendance, DBUtility.Util.HRServerPhotoPath, "", ref mge);
                        }
                        catch (Exception ex)
                        {
                            DBUtility.LogManage.WriteLog11("识别记录写入异常 ", ex.Message + ex.StackTrace);
                        }
                    }
                }

                // Both branches reply Success with result 0. The device gets the same
                // acknowledgement whether or not it was found and whether or not any record was
                // stored.
                backJson.errMsg = "Success";
                backJson.result = 0;

                retJson = JsonConvert.SerializeObject(backJson);
            }
            else
            {
                backJson.errMsg = "Success";
                backJson.result = 0;
                retJson = JsonConvert.SerializeObject(backJson);
            }
        }

        /// <summary>
        /// 设备注册
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void DevRegist(string json, ref string retJson)
        {
            // For a known device, registration calls the same two tracking methods as a heartbeat,
            // replies with the current server timestamp and saves the firmware edition to
            // Machines.
            registerDevice.Root jsonObj = JsonConvert.DeserializeObject<registerDevice.Root>(json);
            registerDevice_Back.Root backJson = new registerDevice_Back.Root();
            backJson.req_id = jsonObj.req_id;
            backJson.method = jsonObj.method;

            LTPCache mac = DAL.cache.GetCache(jsonObj.@params.DeviceId);
            if (mac != null)//找到设备
            {
                // Heartbeat makes the same two calls with the same LTPCache entry, so registration
                // and every heartbeat refresh the same per-device state.
                MacTime.AddMacTime(mac);
                KqJLDeal.AddDBTime(mac);

                backJson.errMsg = "Success";
                backJson.result = 0;
                backJson.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now);

                // The reply is serialized before the database write. If the UPDATE fails, the
                // failure is only logged and the device still gets its answer.
                retJson = JsonConvert.SerializeObject(backJson);
                #region 写入设备信息
                try
                {
                    string sql = "";
                    // edition joins ProdType, ProdName, DeviceVersion and DeviceVerDate with dots,
                    // after removing dashes from the last one. For example, A, B, 1.2 and "x-y"
                    // give "A.B.1.2.xy".
                    string edition = string.Format("{0}.{1}.{2}.{3}", jsonObj.@params.ProdType, jsonObj.@params.ProdName,
                        jsonObj.@params.DeviceVersion, jsonObj.@params.DeviceVerDate.Replace("-", ""));
                    if (DBUtility.Util.SiteAndAttendance == "1")
                    {
                        // In this mode the shared Machines table is matched by serial and by Area
                        // equal to the device's DeptID. Only edition passes through SqlText.
                        sql = string.Format("UPDATE Machines SET edition='{0}',CNTTimes=getdate() WHERE machine_sn='{1}' and Area='{2}'",
                            SqlText(edition), mac.machine_sn, mac.DeptID);
                        DBUtility.DbHelperSQL.ExecuteSql(sql);
                    }
                    else
                    {
                        // Otherwise the table name is prefixed with DBNameStr, so the row is found
                        // in that database's Machines table by serial alone.
                        sql = string.Format("UPDATE {0}Machines SET edition='{1}',CNTTimes=getdate() WHERE machine_sn='{2}'",
                            mac.DBNameStr, SqlText(edition), mac.machine_sn);
                        DBUtility.DbHelperSQL.ExecuteSql(sql);
                    }

                }
                catch (Exception ex)
                {
                    DBUtility.LogManage.WriteLog11("DevRequest DevRegist 设备注册写入设备信息处理异常1 ", ex.Message + ex.StackTrace);
                }
                #endregion
            }
            else
            {
                // Unknown devices still get a Success reply with a timestamp, and nothing is
                // written.
                backJson.errMsg = "Success";
                backJson.result = 0;
                backJson.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now);

                retJson = JsonConvert.SerializeObject(backJson);
            }
        }
        public static void Heartbeat(string json, ref string retJson)
        {
            // Besides acknowledging the device, the heartbeat is where pending server commands
            // reach it, at most one per heartbeat.
            Model.Ralsatia.Heartbeat.Root jsonObj = JsonConvert.DeserializeObject<Model.Ralsatia.Heartbeat.Root>(json);

            Heartbeat_back.Root backJson = new Heartbeat_back.Root();
            backJson.req_id = jsonObj.req_id;
            backJson.method = jsonObj.method;

            LTPCache mac = DAL.cache.GetCache(jsonObj.@params.DeviceId);
            if (mac != null)//找到设备
            {
                MacTime.AddMacTime(mac);
                KqJLDeal.AddDBTime(mac);
                // A GetRequest is built for this device on every heartbeat. Each Get* call below
                // receives the serial and returns text that becomes the reply, or blank when it
                // has nothing.
                DAL.Ralsatia.GetRequest getRequest = new DAL.Ralsatia.GetRequest(mac); 

                // The chain is a priority order. Each later getter is called only while retJson is
                // still blank, so the first non-blank result is sent and everything after it waits
                // for a later heartbeat. Reordering the blocks changes which command wins when
                // several are pending.
                retJson = getRequest.GetStartdev(mac.machine_sn);//设备重启
                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetdevTime(mac.machine_sn);//设置设备时间
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDeleteAll(mac.machine_sn);//清除识别记录
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDeleteallemps(mac.machine_sn);//删除设备所有存储人员
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDeleteempsItem(mac.machine_sn);//删除 指定设备的指定人员
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetAddempsItemNew(mac.machine_sn);//同步当日考勤
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDevsUser(mac.machine_sn);//同步人员
                }


                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDownjl(mac.machine_sn);//下载识别记录
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetOpenDoor(mac.machine_sn);//开门
                }

                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDevsInform(mac.machine_sn);//消息通知
                }


                if (string.IsNullOrWhiteSpace(retJson))
                {
                    retJson = getRequest.GetDeleteAll(mac.machine_sn);//清除识别记录
                }

                // A result shorter than five characters counts as no command and is replaced by
                // the plain acknowledgement. For example, a getter returning "{}" (2 characters)
                // yields the Success reply with a timestamp.
                if (string.IsNullOrWhiteSpace(retJson) || retJson.Length < 5)
                {
                    backJson.errMsg = "Success";
                    backJson.result = 0;
                    backJson.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now);

                    retJson = JsonConvert.SerializeObject(backJson);
                }
            }
            else
            {
                // An unknown device still gets the plain acknowledgement, and no getter is
                // consulted.
                backJson.errMsg = "Success";
                backJson.result = 0;
                backJson.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now);

                retJson = JsonConvert.SerializeObject(backJson);
            }
        }

        #region 设备人员处理
        /// <summary>
        /// 查询设备上的全部人员
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void pushGetAllPersonID(string json, ref string retJson)
        {
            // Handles the device's answer to a list-all-persons command. On result 0, this
            // device's MachineEmp rows are replaced by the returned IDs, Machines.usercount is set
            // to PersonIDCount, and then the command row is marked.
            pushGetAllPersonID_Back.Root backJson = JsonConvert.DeserializeObject<pushGetAllPersonID_Back.Root>(json);

            LTPCache mac = DAL.cache.GetCache(backJson.@params.DeviceId);
            if (mac != null) //找到设备
            {
                // req_id is the ID of the MachineOperComm row that issued the command. It is
                // passed to Updata and stored as comid on every inserted row.
                int comid = backJson.req_id;

                if (backJson.result == 0)
                {
                    string sql = "";
                    if (backJson.@params != null)
                    {
                        // The loop needs both a positive count and a non-null list; otherwise the
                        // else branch clears the device's rows and sets usercount to 0. A positive
                        // count with an empty list runs neither the loop nor the clear.
                        if (backJson.@params.PersonIDCount > 0 && backJson.@params.PersonIDs != null)
                        {
                            for (int i = 0; i < backJson.@params.PersonIDs.Count; i++)
                            {
                                // Each ID has its own try. An exception is logged and skips only
                                // that iteration, so later IDs are still inserted.
                                try
                                {
                                    // The delete and the usercount update run once, before the
                                    // first insert, so the table is cleared once per response and
                                    // then refilled. usercount comes from PersonIDCount, not from
                                    // the list length.
                                    if (i == 0)
                                    {
                                        if (DBUtility.Util.SiteAndAttendance == "1")
                                        {
                                            sql = string.Format("DELETE {2}MachineEmp WHERE machine_sn='{0}' AND DeptID={1}  ",
                                                mac.machine_sn, mac.DeptID, mac.DBNameStr);
                                            DBUtility.DbHelperSQL.ExecuteSql(sql);

                                            sql = string.Format("UPDATE Machines SET usercount='{0}' WHERE machine_sn='{1}' and Area='{2}'",
                                                backJson.@params.PersonIDCount, mac.machine_sn, mac.DeptID);
                                            DBUtility.DbHelperSQL.ExecuteSql(sql);
                                        }
                                        else
                                        {
                                            sql = string.Format("DELETE {1}MachineEmp WHERE machine_sn='{0}'  ", mac.machine_sn, mac.DBNameStr);
                                            DBUtility.DbHelperSQL.ExecuteSql(sql);

                                            sql = string.Format("UPDATE {0}Machines SET usercount='{1}' WHERE machine_sn='{2}'", mac.DBNameStr, backJson.@params.PersonIDCount,
                                                mac.machine_sn);
                                            DBUtility.DbHelperSQL.ExecuteSql(sql);
                                        }
                                    }

                                    if (DBUtility.Util.SiteAndAttendance == "1")
                                    {
                                        // Rows hold only the serial, the person ID (quotes doubled
                                        // by SqlText) and the insert time. The other columns get
                                        // placeholders: an empty name, 未知 for IC and IdCard, and
                                        // hasface -1.
                                        sql = string.Format("INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid) VALUES" +
                                             "('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})", mac.machine_sn, SqlText(backJson.@params.PersonIDs[i]),
                                                 "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "未知", "未知", mac.DeptID, -1, backJson.req_id);
                                        DBUtility.DbHelperSQL.ExecuteSql(sql);
                                    }
                                    else
                                    {
                                        // This is the same row for the per-database table, with an
                                        // empty face_template and no DeptID column.
                                        sql = string.Format(" INSERT INTO {6}MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template) VALUES" +
                                            "('{0}','{1}','{2}','{3}','{4}','{5}','{7}',{8},'{9}')", mac.machine_sn, SqlText(backJson.@params.PersonIDs[i]),
                    "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "未知", "未知", mac.DBNameStr, -1, backJson.req_id, "");
                                        DBUtility.DbHelperSQL.ExecuteSql(sql);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DBUtility.LogManage.WriteLog11("DevRequest pushGetAllPersonID 设备人员信息处理异常1 ", ex.Message + ex.StackTrace);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                if (DBUtility.Util.SiteAndAttendance == "1")
                                {
                                    sql = string.Format("DELETE {2}MachineEmp WHERE machine_sn='{0}' AND DeptID={1}  ",
                                        mac.machine_sn, mac.DeptID, mac.DBNameStr);
                                    DBUtility.DbHelperSQL.ExecuteSql(sql);

                                    sql = string.Format("UPDATE Machines SET usercount='{0}' WHERE machine_sn='{1}' and Area='{2}'", 0,
                                         mac.machine_sn, mac.DeptID);
                                    DBUtility.DbHelperSQL.ExecuteSql(sql);
                                }
                                else
                                {
                                    sql = string.Format("DELETE {1}MachineEmp WHERE machine_sn='{0}'  ", mac.machine_sn, mac.DBNameStr);
                                    DBUtility.DbHelperSQL.ExecuteSql(sql);

                                    sql = string.Format("UPDATE {0}Machines SET usercount='{1}' WHERE machine_sn='{2}'", mac.DBNameStr, 0,
                                        mac.machine_sn);
                                    DBUtility.DbHelperSQL.ExecuteSql(sql);
                                }
                            }
                            catch (Exception ex)
                            {
                                DBUtility.LogManage.WriteLog11("DevRequest pushGetAllPersonID 设备人员信息处理异常2 ", ex.Message + ex.StackTrace);
                            }
                        }

                    }
                   
                    // The command is marked successful even if some inserts failed, because those
                    // failures are only logged.
                    Updata(1, comid, "执行成功", mac);
                }
                else
                {
                    // A non-zero result marks the command -100, with the device's errMsg as the
                    // remark.
                    Updata(-100, comid, backJson.errMsg, mac);
                }

            }
            else
            {
                // For an unknown device the message is only logged. retJson is left unchanged and
                // no command row is touched, because the row's database name comes from the
                // LTPCache entry.
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                    string.Format("DevRequest-pushGetAllPersonID-设备[{0}]人员变更处理失败:设备不存在,Json:{1} ", backJson.@params.DeviceId, json));
            }
        }

        /// <summary>
        /// 批量人员变更
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void pushChangePersons(string json, ref string retJson)
        {
            // Handles progress reports for a batch person push. The whole body sits in one try, so
            // a parse failure is logged with dev still empty.
            Model.Ralsatia.Heartbeat.Root_pushChangePersons backJson = null;
            string dev = "";
            try
            {
                backJson = JsonConvert.DeserializeObject<Model.Ralsatia.Heartbeat.Root_pushChangePersons>(json);
                dev = backJson.@params.DeviceId;

                LTPCache mac = DAL.cache.GetCache(dev);
                if (mac != null) //找到设备
                {
                    int comid = backJson.req_id;
                    if (backJson.result == 0)
                    {
                        // OperSing becomes 100 with 上传中请稍后 while Progress is below 100, and 1 once
                        // Progress reaches 100. Each later report overwrites the earlier state on
                        // the same row.
                        if (backJson.@params.Progress == 100)//批量下发完成
                        {
                            Updata(1, comid, "执行成功", mac);

                            #region 移除下发人员缓存信息
                            // The batch's cached person data is keyed by database name and command
                            // ID; for example, DBName X and comid 42 give "X|42". The entry is
                            // dropped only on the completing report.
                            string key = string.Format("{0}|{1}", mac.DBName, comid);
                            DAL.Ralsatia.EmpInfoList.dicEmp.Remove(key);
                            #endregion
                        }
                        else
                        {
                            Updata(100, comid, "上传中请稍后", mac);
                        }
                    }
                    else
                    {
                        // A failed batch marks the row -100 with the device's errMsg, and the raw
                        // JSON is logged.
                        Updata(-100, comid, backJson.errMsg, mac);
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                         string.Format("DevRequest-pushChangePersons-设备[{0}]人员变更处理失败,Json:{1} ", dev, json));
                    }
                }
                else
                {
                    DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                        string.Format("DevRequest-pushChangePersons-设备[{0}]人员变更处理失败:设备不存在,Json:{1} ", dev, json));
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                 string.Format("DevRequest-pushChangePersons-设备[{0}]人员变更处理异常:{1},Json:{2} ", dev, ex.Message + ex.StackTrace, json));
            }
        }


        /// <summary>
        /// 人员变更
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void pushPerson(string json, ref string retJson)
        {
            // Handles the result of a single-person push. Result 0 marks the command row 1; any
            // other result marks it -100 with the device's errMsg and logs the JSON.
            Model.Ralsatia.Heartbeat.Root_Back backJson = null;
            string dev = "";
            try
            {
                backJson = JsonConvert.DeserializeObject<Model.Ralsatia.Heartbeat.Root_Back>(json);
                // dev is set right after parsing so the logs below can name the device. A failure
                // before this point logs an empty device name.
                dev = backJson.@params.DeviceId;

                LTPCache mac = DAL.cache.GetCache(dev);
                if (mac != null) //找到设备
                {
                    int comid = backJson.req_id;
                    if (backJson.result == 0)
                    {
                        Updata(1, comid, "执行成功", mac);
                    }
                    else
                    {
                        Updata(-100, comid, backJson.errMsg, mac);
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                          string.Format("DevRequest-pushRebootDevice-设备[{0}]下发人员处理失败,Json:{1} ", dev, json));
                    }
                }
                else
                {
                    DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                 string.Format("DevRequest-pushRebootDevice-设备[{0}]下发人员处理失败:设备不存在,Json:{1} ", dev, json));
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                 string.Format("DevRequest-pushRebootDevice-设备[{0}]下发人员处理异常:{1},Json:{2} ", dev, ex.Message + ex.StackTrace, json));
            }
        }
        #endregion

        /// <summary>
        /// 处理设备重启结果
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void pushRebootDevice(string json, ref string retJson)
        {
            // Handles the reboot command's result the same way as pushPerson: 1 on result 0,
            // otherwise -100 with errMsg.
            Model.Ralsatia.Heartbeat.Root_Back backJson = null;
            string dev = "";
            try
            {
                backJson = JsonConvert.DeserializeObject<Model.Ralsatia.Heartbeat.Root_Back>(json);
                dev = backJson.@params.DeviceId;

                LTPCache mac = DAL.cache.GetCache(dev);
                if (mac != null) //找到设备
                {
                    int comid = backJson.req_id;
                    if (backJson.result == 0)
                    {
                        Updata(1, comid, "执行成功", mac);
                    }
                    else
                    {
                        Updata(-100, comid, backJson.errMsg, mac);
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                          string.Format("DevRequest-pushRebootDevice-设备[{0}]重启命令处理失败,Json:{1} ", dev, json));
                    }
                }
                else
                {
                    DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                 string.Format("DevRequest-pushRebootDevice-设备[{0}]重启命令处理失败:设备不存在,Json:{1} ", dev, json));
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                 string.Format("DevRequest-pushRebootDevice-设备[{0}]重启命令处理异常:{1},Json:{2} ", dev, ex.Message + ex.StackTrace, json));
            }
        }

        /// <summary>
        /// Writes a command's outcome into the MachineOperComm row whose ID is comid, in the
        /// device's database: OperSing, the remark and the current time. Single quotes are removed
        /// from the remark rather than doubled, so "it's" is stored as "its", and a null remark
        /// becomes empty. Errors are logged and never thrown, so callers carry on regardless.
        /// </summary>
        public static void Updata(int newOperSing, int comid, string mge, LTPCache mac)
        {
            try
            {
                if (mge == null)
                {
                    mge = "";
                }
                //更新此指令状态
                string sqlUpdate = string.Format("UPDATE  {4}MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}",
                    newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, mac.DBNameStr);
                DBUtility.DbHelperSQL.ExecuteSql(sqlUpdate);
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11("DevRequest Updata更新指令状态异常 ", ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// 按人员ID获取人员信息
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void getPersonsById(string json, ref string retJson)
        {
            // Answers a device asking for one person's data from the server-side person cache. The
            // reply carries result 0 on success, 97 when no person is cached, 98 for an empty
            // Persons list and 99 for an unknown device.
            string sDev = "";
            try
            {
                Model.Ralsatia.getPersonsById.Root jsonRoot = JsonConvert.DeserializeObject<Model.Ralsatia.getPersonsById.Root>(json);

                getPersonsById_back.Root backRoot = new getPersonsById_back.Root();
                backRoot.req_id = jsonRoot.req_id;
                backRoot.method = jsonRoot.method;

                sDev = jsonRoot.@params.DeviceId;
                LTPCache mac = DAL.cache.GetCache(jsonRoot.@params.DeviceId);
                if (mac != null) //找到设备
                {
                    // A null Persons list throws here and ends in the outer catch, with no reply.
                    if (jsonRoot.@params.Persons.Count > 0)
                    {
                        // Only the first entry of Persons is looked up, even if the device sends
                        // several.
                        Model.Ralsatia.getPersonsById.Persons per = jsonRoot.@params.Persons[0];
                        backRoot.@params = new getPersonsById_back.Params();

                        // The key pairs the device's database name with the person ID. It has the
                        // same "DBName|..." shape as the batch cache, which uses a command ID
                        // instead.
                        string cacheKey = string.Format("{0}|{1}", mac.DBName, per.PersonID);
                        BasePersons cacheInfo = DAL.cache.GetCacheEmp(cacheKey, null);
                        if (cacheInfo != null)
                        {
                            backRoot.req_id = jsonRoot.req_id;
                            backRoot.@params.PersonCount = 1;
                            backRoot.@params.Persons = new List<BasePersons>();
                            backRoot.@params.Persons.Add(cacheInfo);
                            backRoot.errMsg = "Success";
                            backRoot.result = 0;
                        }
                        else
                        {
                            backRoot.errMsg = "无有效人员信息";
                            backRoot.result = 97;
                            DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                                  string.Format("DevRequest-getPersonsById-设备[{0}]按照人员ID获取人员信息处理失败:无有效人员信息,Json:{1} ", sDev, json));
                        }
                    }
                    else
                    {
                        backRoot.errMsg = "无有效人员ID";
                        backRoot.result = 98;
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                              string.Format("DevRequest-getPersonsById-设备[{0}]按照人员ID获取人员信息处理失败:无有效人员ID,Json:{1} ", sDev, json));
                    }
                }
                else
                {
                    backRoot.errMsg = "无此设备";
                    backRoot.result = 99;
                    DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                              string.Format("DevRequest-getPersonsById-设备[{0}]按照人员ID获取人员信息处理失败:无此设备,Json:{1} ", sDev, json));
                }
                // retJson is set only here. If anything above throws, the handler logs the error
                // and leaves retJson as the caller had it.
                retJson = JsonConvert.SerializeObject(backRoot);
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                  string.Format("DevRequest-getPersonsById-设备[{0}]按照人员ID获取人员信息异常:{1},Json:{2} ", sDev, ex.Message + ex.StackTrace, json));
            }
        }

        /// <summary>
        /// 查看人员信息
        /// </summary>
        /// <param name="json"></param>
        /// <param name="retJson"></param>
        public static void loadPersonInfo(string json, ref string retJson)
        {
            // Handles the device's answer to a person lookup. It writes the outcome into the
            // command row's remark, leaving OperSing untouched, and updates the person's cached
            // status through DAL.cache.GetCacheEmpStatus: 2 when the device reports the person, 1
            // otherwise.
            string sDev = "";
            try
            {
                loadPersonInfo_Back.Root Pi = JsonConvert.DeserializeObject<loadPersonInfo_Back.Root>(json);
                sDev = Pi.@params.DeviceId;
                LTPCache mac = DAL.cache.GetCache(Pi.@params.DeviceId);
                if (mac != null) //找到设备
                {
                    if (Pi.result == 0 && Pi.@params.Person != null && !string.IsNullOrWhiteSpace(Pi.@params.Person.PersonID))
                    {
                        // Result 0 with a non-blank PersonID is the only case that records 人员已存在
                        // and status 2.
                        Updata(Pi.req_id, "人员已存在", mac);

                        DAL.cache.GetCacheEmpStatus(Pi.@params.DeviceId, Pi.@params.Person.PersonID, 2);
                    }
                    else if (Pi.result == 200 && Pi.errMsg == "人员不存在")
                    {
                        Updata(Pi.req_id, "人员不存在", mac);

                        // When the device reports 人员不存在, the person ID is recovered from the cache
                        // by the command ID req_id. A blank result skips the status update.
                        string personid = DAL.cache.GetCacheEmpComid(sDev,Pi.req_id, "");
                        if (!string.IsNullOrWhiteSpace(personid))
                        {
                            DAL.cache.GetCacheEmpStatus(sDev, personid, 1);
                        }

                        Pi.errMsg = "无有效人员";
                        Pi.result = 98;
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                              string.Format("DevRequest-loadPersonInfo-设备[{0}]按照人员ID获取人员信息处理失败:无有效人员ID,Json:{1} ", sDev, json));
                    }
                    else
                    {
                        // Any other outcome takes the PersonID from the reply itself and records
                        // status 1.
                        Updata(Pi.req_id, "人员不存在", mac);

                        DAL.cache.GetCacheEmpStatus(Pi.@params.DeviceId, Pi.@params.Person.PersonID, 1);

                        Pi.errMsg = "无有效人员";
                        Pi.result = 98;
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                              string.Format("DevRequest-loadPersonInfo-设备[{0}]按照人员ID获取人员信息处理失败:无有效人员ID,Json:{1} ", sDev, json));
                    }
                }
                else
                {
                    // For an unknown device nothing is written, and only the log records the
                    // failure.
                    Pi.errMsg = "无此设备";
                    Pi.result = 99;
                    DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                              string.Format("DevRequest-loadPersonInfo-设备[{0}]按照人员ID获取人员信息处理失败:无此设备,Json:{1} ", sDev, json));
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.WebSocket.ToString(),
                  string.Format("DevRequest-loadPersonInfo-设备[{0}]按照人员ID获取人员信息异常:{1},Json:{2} ", sDev, ex.Message + ex.StackTrace, json));
            }
        }
        /// <summary>
        /// This overload is used by loadPersonInfo. It updates only remark and OperTime of the
        /// command row and leaves OperSing as it was. Quote stripping, null handling and error
        /// logging work as in the four-argument Updata.
        /// </summary>
        public static void Updata(int comid,string mge, LTPCache mac)
        {
            try
            {
                if (mge == null)
                {
                    mge = "";
                }
                //更新此指令状态
                string sqlUpdate = string.Format("UPDATE  {3}MachineOperComm SET remark='{0}',OperTime='{1}' WHERE  ID={2}",
                     mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, mac.DBNameStr);
                DBUtility.DbHelperSQL.ExecuteSql(sqlUpdate);
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11("DevRequest Updata人员设备状态异常 ", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so a'b becomes a''b.
        /// Convert.ToString turns null into an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
