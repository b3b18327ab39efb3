/*
 * Serves devices over a WebSocket endpoint and treats each text frame as an HTTP-style packet: a
 * numeric sequence number, then '&', a request or status line, headers, a blank line and a JSON
 * body. OnMessage classifies each packet as an opening request, a login, a ping or a command
 * result, and answers in the same framing. Pings from a logged-in device periodically run
 * Heartbeat, which picks at most one pending command and registers its number and kind through
 * SetComID. When the device replies with that number, DealComID records the outcome, may send a
 * follow-up and clears the key. This state lives in static MegViiLock dictionaries and DataCache,
 * shared across connections.
 */
using BLL;
using DAL;
using DAL.MegVii;
using DBUtility;
using LTP.Common;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;
using Model.MegVii;

namespace BLL.MegVii
{
    /// <summary>
    /// WebSocketSharp creates one instance of this behavior per session on the path registered in
    /// WSService. No instance fields are kept, so everything that must outlive a single message
    /// goes into the static dictionaries.
    /// </summary>
    public class Echo : WebSocketBehavior
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMessage(MessageEventArgs e)
        {
            // sType selects the switch branch below: 'ping', 'random', 'login', 'result', or empty
            // when nothing matched. Both 'result' and empty fall to the default branch.
            string sType = "";
            string json = "";
            string strBack = "";
            string sn = "";
            // Ping frames reach OnMessage only because WSService sets EmitOnPing. The sType check
            // below keeps them out of packet parsing even if they carry data.
            if (e.IsPing)
            {
                sType = "ping";
            }
            var valJson = e.Data;
            // The device identifies itself by the 'sn' query parameter, and slashes at either end
            // are trimmed. For example, '?sn=ABC123/' yields 'ABC123'.
            if (this.Context.QueryString["sn"] != null)
            {
                sn = this.Context.QueryString["sn"].ToString().Trim('/');
            }

            // Connections without an sn get no reply at all. The same goes for the literal 'test'
            // frame that WSService.ClientListening sends to probe the server.
            if (string.IsNullOrWhiteSpace(sn) || valJson == "test")
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(valJson))
            {
                LogManage.WriteLogKS("旷视-收到设备", valJson);
            }
            Mwebsocket qrcodeinfo = new Mwebsocket();
            if (!string.IsNullOrWhiteSpace(valJson) && sType != "ping")
            {
                // Splitting keeps empty entries, so the blank line between headers and body
                // becomes an empty element that falls through to the last branch of the loop.
                string[] splitjson = valJson.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                string strrecordlist = "";
                string strdetailid = "";
                for (int i = 0; i < splitjson.Length; i++)
                {
                    strrecordlist = splitjson[i];
                    // The first line carries the sequence number before the first '&'. For
                    // example, '123456&POST /api/x HTTP/1.1' gives random 123456, and the whole
                    // line is kept as PostMethod, where DealComID later looks for 'Created' or
                    // '200 OK'. A line without '&', or with a non-numeric prefix, throws here,
                    // outside the try block below.
                    if (i == 0)
                    {
                        // 'random' is only a starting value; a later body line can change it to
                        // 'login' or 'result'.
                        sType = "random";
                        strdetailid = strrecordlist.Substring(0, strrecordlist.IndexOf("&"));
                        qrcodeinfo.random = int.Parse(strdetailid);
                        qrcodeinfo.PostMethod = strrecordlist;
                    }
                    else if (strrecordlist.IndexOf("Content-Type") == 0)
                    {
                        qrcodeinfo.ContentType = strrecordlist;
                    }
                    else if (strrecordlist.IndexOf("Connection") == 0)
                    {
                        qrcodeinfo.Connection = strrecordlist;
                    }
                    else if (strrecordlist.IndexOf("User-Agent") == 0)
                    {
                        qrcodeinfo.UserAgent = strrecordlist;
                    }
                    else if (strrecordlist.IndexOf("Content-Length") == 0)
                    {
                        qrcodeinfo.ContentLength = strrecordlist;
                    }
                    else if (strrecordlist.IndexOf("{") == 0 && strrecordlist.IndexOf("}") > 0)
                    {
                        qrcodeinfo.Body = strrecordlist;
                        if (strrecordlist.IndexOf("password") > 0)
                        {
                            sType = "login";
                        }
                        else if (strrecordlist.IndexOf("errors") > 0)
                        {
                            sType = "result";
                        }
                        else if (qrcodeinfo.random > 0)
                        {
                            string strkey = string.Format("{0}-{1}", sn, qrcodeinfo.random);
                            if (MegViiLock.dicSnComidType.ContainsKey(strkey))
                            {
                                sType = "result";
                            }
                        }
                    }
                    else if (qrcodeinfo.random > 0)
                    {
                        string strkey = string.Format("{0}-{1}", sn, qrcodeinfo.random);
                        if (MegViiLock.dicSnComidType.ContainsKey(strkey))
                        {
                            sType = "result";
                        }
                    }
                }
            }
            
            ///是否为监听
            if (this.State != global::WebSocketSharp.WebSocketState.Open)
            {
                return;
            }
            string strSession_id = "";
            
            try
            {
                int comid = 0;
                // Every reply goes out through Send on this session. An exception in any branch is
                // only logged, and nothing further is sent for that packet.
                switch (sType)
                {
                    case "random":
                        {
                            // Answers the opening request by echoing its number. For example,
                            // random 123456 gives the 17-character body {"random":123456}, which
                            // GetRetStr wraps in a 200 OK packet.
                            json = string.Format("{{\"random\":{0}}}", qrcodeinfo.random);
                            GetRetStr(json, qrcodeinfo, ref strBack);
                            Send(strBack);
                            // The body is parsed only after the reply is sent, so a missing or
                            // non-JSON body is just logged by the catch. The number is stored
                            // under the body's serial_no so the login reply can reuse it.
                            var optd = JsonConvert.DeserializeObject<Login>(qrcodeinfo.Body);
                            GetRandom(optd.serial_no, qrcodeinfo.random);
                        }
                        break;
                    case "login":
                        {
                            // The reply prefix becomes the number GetRandom last stored for this
                            // connection's sn, or 0 if none was stored. It replaces the number
                            // parsed from this packet, so serial_no in the opening request must
                            // match the sn query value.
                            comid = GetRandom(sn, 0);
                            qrcodeinfo.random = comid;
                            var optd = JsonConvert.DeserializeObject<Login>(qrcodeinfo.Body);
                            // The session id is derived from serial_no alone through
                            // GetMD5LowerCode. It is stored in dicSeion_Sn keyed by serial_no,
                            // overwriting any earlier id.
                            strSession_id = DBUtility.Util.GetMD5LowerCode(optd.serial_no);
                            json = string.Format("{{\"status\":{0},\"session_id\":\"{1}\"}}", 200, strSession_id);
                            GetRetStr(json, qrcodeinfo, ref strBack);
                            Send(strBack);
                            // Pings are served only for sn values present in dicSeion_Sn.
                            // Heartbeats therefore start only if serial_no in the login body
                            // equals the connection's sn query value.
                            if (!MegViiLock.dicSeion_Sn.ContainsKey(optd.serial_no))
                            {
                                MegViiLock.dicSeion_Sn.Add(optd.serial_no, strSession_id);
                            }
                            else
                            {
                                MegViiLock.dicSeion_Sn[optd.serial_no] = strSession_id;
                            }
                        }
                        break;
                    case "ping":
                        {
                            bool sendLog = false;
                            strBack = "";
                            // The first ping after login only records the time. Later pings run
                            // Heartbeat when more than 10 s have passed since the last run. For
                            // pings at 0, 5 and 12 s, the first records, the second (5 s) is
                            // skipped, and the third (12 s) runs Heartbeat and resets the clock.
                            if (!string.IsNullOrWhiteSpace(sn) && MegViiLock.dicSeion_Sn.ContainsKey(sn))
                            {
                                if (!MegViiLock.dicSn_PingPong.ContainsKey(sn))
                                {
                                    sendLog = false;
                                    MegViiLock.dicSn_PingPong.Add(sn, DateTime.Now);
                                }
                                else
                                {
                                    var pindtime = MegViiLock.dicSn_PingPong[sn];
                                    var totalSenconds =
                                        (new TimeSpan(DateTime.Now.Ticks - pindtime.Ticks)).TotalSeconds;
                                    if (totalSenconds > 10)
                                    {
                                        sendLog = true;
                                        MegViiLock.dicSn_PingPong[sn] = DateTime.Now;
                                    }
                                }
                                if (sendLog)
                                {
                                    Heartbeat(valJson, qrcodeinfo, sn, ref strBack);
                                }
                                // With no command to deliver, the server answers with the four
                                // bytes of the integer 10, in machine byte order, as a binary
                                // frame. Otherwise the command packet is sent as UTF-8 bytes in
                                // its place, so each ping gets exactly one reply.
                                if (string.IsNullOrWhiteSpace(strBack))
                                {
                                    int num = Convert.ToInt32("A", 16);
                                    Byte[] b = BitConverter.GetBytes(num);
                                    Send(b);
                                    if (DBUtility.Util.WriteDebugLog)
                                    {
                                        LogManage.WriteLogKS("旷视-ping", "设备-" + sn + "ping，返回客户端pong :" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                }
                                else
                                {
                                    Byte[] b = Encoding.UTF8.GetBytes(strBack);
                                    Send(b);
                                    if (DBUtility.Util.WriteDebugLog)
                                    {
                                        LogManage.WriteLogKS("旷视-ping", "设备-" + sn + " webApi请求 :" + strBack);
                                    }
                                }

                            }
                            else
                            {
                                // Devices that have not logged in get the same four-byte answer.
                                // Each such ping is logged whatever WriteDebugLog says.
                                int num = Convert.ToInt32("A", 16);
                                Byte[] b = BitConverter.GetBytes(num);
                                Send(b);
                                LogManage.WriteLogKS("旷视-ping", "设备-" + sn + "不存在，设备ping，返回客户端pong :" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                        break;
                    default:
                        {
                            // Result packets, and packets that matched no type, go to DealComID. A
                            // non-empty strBack is a follow-up command (an update or the next page
                            // of records), sent as a binary UTF-8 frame.
                            strBack = "";
                            DealComID(sn, qrcodeinfo, ref strBack);
                            if (strBack != "")
                            {
                                Byte[] buffBlock = Encoding.UTF8.GetBytes(strBack);
                                Send(buffBlock);
                                if (DBUtility.Util.WriteDebugLog)
                                {
                                    LogManage.WriteLogKS("旷视-ping", "设备-" + sn + " webApi请求 :" + strBack);
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception exp)
            {
                // Logs the raw packet text together with the exception message and stack trace.
                LogManage.WriteLogKS("旷视-ping", "设备-" + sn + " 请求异常 :" + exp.Message + exp.StackTrace + "  JSON:" + valJson);
            }
        }
       
        /// <summary>
        /// Matches a device reply to the command registered under 'sn-random' and reports it
        /// through GetRequest.Updata. It passes 1 with a success text, -100 with a failure text or
        /// the device's first error detail, or 100 when an add is resent as an update. The key is
        /// removed once the command is finished. It stays when a follow-up reusing the same number
        /// is put in strBack, so the next answer lands here again. Nothing happens unless the sn
        /// has a dicSnComid entry and random is positive.
        /// </summary>
        public void DealComID(string sn, Model.MegVii.Mwebsocket info, ref string strBack)
        {
            try
            {
                if (MegViiLock.dicSnComid.ContainsKey(sn) && info.random > 0)
                {
                    // Reads the sn that Heartbeat cached for this number when it sent a person
                    // upload; passing an empty sn only reads. If a different sn is found, it
                    // replaces the connection's sn for both the cache lookup and the key.
                    string snComSn = GetCommid_sn(info.random.ToString(), "");
                    if (snComSn != "" && snComSn != sn)
                    {
                        sn = snComSn;
                    }

                    LTPCache mac = DAL.cache.GetCache(sn);
                    DAL.MegVii.GetRequest getRequest = new DAL.MegVii.GetRequest(mac, false);
                    //处理指令执行结果
                    string strkey = string.Format("{0}-{1}", sn, info.random);
                    if (MegViiLock.dicSnComidType.ContainsKey(strkey))
                    {
                        // The registered value is the EnuCommandNum name stored by SetComID,
                        // compared as a string.
                        if (MegViiLock.dicSnComidType[strkey] == Model.EnuCommandNum.addempsItem.ToString())
                        {
                            //成功
                            if (info.PostMethod.IndexOf("Created") >= 0)
                            {
                                getRequest.Updata(1, info.random, "执行成功");
                                MegViiLock.dicSnComidType.Remove(strkey);
                            }
                            else
                            {
                                try
                                {
                                    var result = JsonConvert.DeserializeObject<Model.MegVii.persons_result.Root>(info.Body);
                                    // Only the first error in the list is examined.
                                    if (result.errors != null && result.errors.Count >= 1)
                                    {
                                        //{"msg":"Created","code":0,"id":7,"version":1,"errors":[{"error_code":34,"detail":"person id already exist"}]}
                                        var err = result.errors[0];
                                        // Error codes 34, 33 or 35 cause the person to be sent
                                        // again as an update. SetGetUserJosn returns an id and a
                                        // body joined by '*|*': 'abc*|*{...}' gives id 'abc' and
                                        // body '{...}', sent as a PUT to /api/persons/item/abc
                                        // with the same number. A value without the separator
                                        // makes Substring throw, and the catch records a failure.
                                        if (err.error_code == 34 || err.error_code == 33 || err.error_code == 35)
                                        {
                                            //PUT /api/persons/item/{id} HTTP/1.1
                                            string bodyJson = getRequest.SetGetUserJosn(sn, info.random, "");
                                            if (!string.IsNullOrWhiteSpace(bodyJson))
                                            {
                                                int rindex = bodyJson.IndexOf("*|*");
                                                string picGUid = bodyJson.Substring(0, rindex);
                                                bodyJson = bodyJson.Substring(rindex + 3);
                                                strBack = GetRetStr(info.random + string.Format("&PUT /api/persons/item/{0} HTTP/1.1\r\n", picGUid), bodyJson);
                                                // Status 100 and the kept key let the device's
                                                // answer to the PUT come back through this same
                                                // branch. There, 'Created' or a body listing
                                                // group_list closes the command.
                                                getRequest.Updata(100, info.random, "人员存在做修改");
                                                LogManage.WriteLogKS("旷视-人员存在做修改", "人员存在做修改:" + info.random + string.Format("&PUT /api/persons/item/{0} HTTP/1.1\r\n", picGUid) + "  bodyJson:" + bodyJson);
                                            }
                                            else
                                            {
                                                getRequest.Updata(-100, info.random, "执行失败");
                                                MegViiLock.dicSnComidType.Remove(strkey);
                                            }
                                        }
                                        else
                                        {
                                            getRequest.Updata(-100, info.random, err.detail);
                                            MegViiLock.dicSnComidType.Remove(strkey);
                                        }
                                    }
                                    else
                                    {
                                        //{"msg":"OK","code":0,"version":1,"group_list":[{"id":3}],"create_time":1533272763}
                                        if (!string.IsNullOrWhiteSpace(info.Body) && info.Body.IndexOf("group_list") >= 0)
                                        {
                                            getRequest.Updata(1, info.random, "执行成功");
                                        }
                                        else
                                        {
                                            getRequest.Updata(-100, info.random, "执行失败");
                                        }
                                        MegViiLock.dicSnComidType.Remove(strkey);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    getRequest.Updata(-100, info.random, "执行失败");
                                    MegViiLock.dicSnComidType.Remove(strkey);
                                    LogManage.WriteLogKS("旷视-上传指定用户", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
                                }
                            }
                        }
                        else if (MegViiLock.dicSnComidType[strkey] == Model.EnuCommandNum.Devs_Inform.ToString())
                        {
                            //成功
                            if (info.PostMethod.IndexOf("Created") >= 0)
                            {
                                getRequest.Updata(1, info.random, "执行成功");
                            }
                            else
                            {
                                try
                                {
                                    var result = JsonConvert.DeserializeObject<Model.MegVii.persons_result.Root>(info.Body);
                                    // A body without an errors array makes this line throw, and
                                    // the catch records the generic failure text.
                                    if (result.errors.Count >= 1)
                                    {
                                        var err = result.errors[0];
                                        getRequest.Updata(-100, info.random, err.detail);
                                    }
                                    else
                                    {
                                        getRequest.Updata(-100, info.random, "执行失败");
                                    }
                                }
                                catch (Exception exp)
                                {
                                    getRequest.Updata(-100, info.random, "执行失败");
                                    LogManage.WriteLogKS("旷视-获取设备信息", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
                                }
                            }
                            // Device-information commands are removed whatever the outcome, so
                            // this branch never keeps them pending.
                            MegViiLock.dicSnComidType.Remove(strkey);
                        }
                        else if (MegViiLock.dicSnComidType[strkey] == Model.EnuCommandNum.Deleteemps.ToString())
                        {
                            //成功
                            if (info.PostMethod.IndexOf("Created") >= 0 || info.PostMethod.IndexOf("204") >= 0)
                            {
                                getRequest.Updata(1, info.random, "执行成功");
                            }
                            else
                            {
                                try
                                {
                                    var result = JsonConvert.DeserializeObject<Model.MegVii.persons_result.Root>(info.Body);
                                    if (result.errors.Count >= 1)
                                    {
                                        var err = result.errors[0];
                                        getRequest.Updata(-100, info.random, err.detail);
                                    }
                                    else
                                    {
                                        getRequest.Updata(-100, info.random, "执行失败");
                                    }
                                }
                                catch (Exception exp)
                                {
                                    getRequest.Updata(-100, info.random, "执行失败");
                                    LogManage.WriteLogKS("旷视-删除指定用户", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
                                }
                            }
                            MegViiLock.dicSnComidType.Remove(strkey);
                        }
                        else if (MegViiLock.dicSnComidType[strkey] == Model.EnuCommandNum.Downuser.ToString())
                        {
                            //成功
                            if (info.PostMethod.IndexOf("200 OK") >= 0)
                            {
                                // A '200 OK' reply is marked successful first. Its person_id_list
                                // then replaces the stored person list for this machine through
                                // SaveMachineEmp, tagged with the command number.
                                getRequest.Updata(1, info.random, "执行成功");
                                var result = JsonConvert.DeserializeObject<Model.MegVii.persons_listRoot>(info.Body);
                                SaveMachineEmp(result.person_id_list, mac, info.random);
                            }
                            else
                            {
                                try
                                {
                                    var result = JsonConvert.DeserializeObject<Model.MegVii.persons_result.Root>(info.Body);
                                    if (result.errors.Count >= 1)
                                    {
                                        var err = result.errors[0];
                                        getRequest.Updata(-100, info.random, err.detail);
                                    }
                                    else
                                    {
                                        getRequest.Updata(-100, info.random, "执行失败");
                                    }
                                }
                                catch (Exception exp)
                                {
                                    getRequest.Updata(-100, info.random, "执行失败");
                                    LogManage.WriteLogKS("旷视-下载设备用户", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
                                }
                            }
                            MegViiLock.dicSnComidType.Remove(strkey);
                        }
                        else if (MegViiLock.dicSnComidType[strkey] == Model.EnuCommandNum.Downjl.ToString())
                        {
                            //成功
                            if (info.PostMethod.IndexOf("200 OK") >= 0)
                            {
                                // Record downloads are paged. GetJLFomrat returns the current
                                // task, whose JsonFormat holds an '@offset@' placeholder, and
                                // SaveMachineJL stores this page. If another page remains, the
                                // next POST /api/passes/query goes out with the new offset and the
                                // key is kept; otherwise the command closes as successful.
                                var result = JsonConvert.DeserializeObject<Model.MegVii.SubscribePush_Down.Root>(info.Body);
                                // downJL is passed to GetJLFomrat by value, so it is still null
                                // there. Only the ref call to SaveMachineJL can set it.
                                Model.MegVii.SubscribePush_Down.DownJLTask downJL = null;
                                var nowdowntask = getRequest.GetJLFomrat(sn, info.random, downJL);
                                SaveMachineJL(result, mac, info.random, ref downJL);
                                if (downJL != null && nowdowntask != null)
                                {
                                    string bodyJson = nowdowntask.JsonFormat.Replace("@offset@", downJL.offset.ToString());
                                    strBack = GetRetStr(info.random + string.Format("&POST /api/passes/query HTTP/1.1\r\n"), bodyJson);
                                }
                                else
                                {
                                    getRequest.Updata(1, info.random, "执行成功");
                                    MegViiLock.dicSnComidType.Remove(strkey);
                                }
                            }
                            else
                            {
                                try
                                {
                                    var result = JsonConvert.DeserializeObject<Model.MegVii.persons_result.Root>(info.Body);
                                    if (result.errors.Count >= 1)
                                    {
                                        var err = result.errors[0];
                                        getRequest.Updata(-100, info.random, err.detail);
                                    }
                                    else
                                    {
                                        getRequest.Updata(-100, info.random, "执行失败");
                                    }
                                }
                                catch (Exception exp)
                                {
                                    getRequest.Updata(-100, info.random, "执行失败");
                                    LogManage.WriteLogKS("旷视-下载记录", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
                                }

                                // The key is removed inside this failure branch, because the
                                // success branch decides on its own whether paging continues.
                                MegViiLock.dicSnComidType.Remove(strkey);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions not handled by the inner blocks are only logged. Any key not yet
                // removed stays registered.
                LogManage.WriteLogKS("旷视-处理指令执行结果异常", "序列号错误结果JSON异常:" + exp.Message + exp.StackTrace);
            }
        }
        /// <summary>
        /// 请求成功保存设备下载人员数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="mac"></param>
        /// <param name="commid"></param>
        public static void SaveMachineEmp(List<Model.MegVii.person_id> list, LTPCache mac, int commid)
        {
            string sql = "";
            // A null list changes nothing. An empty list clears the machine's stored persons and
            // sets usercount to 0. Otherwise the first iteration clears them and sets usercount to
            // list.Count, then each id is inserted.
            if (list != null)
            {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        try
                        {
                            // Clearing runs inside the first iteration's try. If it fails, the
                            // error is logged and the inserts still run.
                            if (i == 0)
                            {
                                //清除原有设备下人员数据
                                if (DBUtility.Util.SiteAndAttendance == "1")
                                {
                                    // When SiteAndAttendance is '1', rows are also scoped by
                                    // DeptID, and Machines is matched on Area equal to DeptID
                                    // without the DBNameStr prefix. Otherwise tables are prefixed
                                    // with mac.DBNameStr and matched by machine_sn only.
                                    sql = string.Format("DELETE {2}MachineEmp WHERE machine_sn='{0}' AND DeptID={1}  ",
                                        mac.machine_sn, mac.DeptID, mac.DBNameStr);
                                    DbHelperSQL.ExecuteSql(sql);
                                    sql = string.Format("UPDATE Machines SET usercount='{0}' WHERE machine_sn='{1}' and Area='{2}'", list.Count, mac.machine_sn, mac.DeptID);
                                    DbHelperSQL.ExecuteSql(sql);
                                }
                                else
                                {
                                    sql = string.Format("DELETE {1}MachineEmp WHERE machine_sn='{0}'  ", mac.machine_sn, mac.DBNameStr);
                                    DbHelperSQL.ExecuteSql(sql);
                                    sql = string.Format("UPDATE {0}Machines SET usercount='{1}' WHERE machine_sn='{2}'", mac.DBNameStr, list.Count, mac.machine_sn);
                                    DbHelperSQL.ExecuteSql(sql);
                                }
                            }
                            // Single quotes are doubled because the id is written into a SQL
                            // string literal; for example, O'Neil becomes O''Neil.
                            string empId = Convert.ToString(list[i].id).Replace("'", "''");
                            if (DBUtility.Util.SiteAndAttendance == "1")
                            {
                                // Only the device person id is known here. The name is left empty,
                                // IC and IdCard get placeholder text, hasface is -1, and comid
                                // records which command produced the row.
                                sql = string.Format(@"INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})",
                                    mac.machine_sn, empId, "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "未知", "未知", mac.DeptID, -1, commid);
                                DbHelperSQL.ExecuteSql(sql);
                            }
                            else
                            {
                                sql = string.Format(@" INSERT INTO {6}MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{7}',{8},'{9}')",
                                       mac.machine_sn, empId, "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "未知", "未知", mac.DBNameStr, -1, commid, "");
                                DbHelperSQL.ExecuteSql(sql);
                            }
                        }
                        catch (Exception exp)
                        {
                            // Each id has its own try, so one failing insert is logged and the
                            // rest continue.
                            LogManage.WriteLogKS("DevRequest SaveMachineEmp 设备人员信息处理异常1 ", exp.Message + exp.StackTrace);
                        }
                    }
                }
                else
                {
                    try
                    {
                        //清除原有设备下人员数据
                        if (DBUtility.Util.SiteAndAttendance == "1")
                        {
                            sql = string.Format("DELETE {2}MachineEmp WHERE machine_sn='{0}' AND DeptID={1}  ",
                                mac.machine_sn, mac.DeptID, mac.DBNameStr);
                            DbHelperSQL.ExecuteSql(sql);
                            sql = string.Format("UPDATE Machines SET usercount='{0}' WHERE machine_sn='{1}' and Area='{2}'", 0, mac.machine_sn, mac.DeptID);
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        else
                        {
                            sql = string.Format("DELETE {1}MachineEmp WHERE machine_sn='{0}'  ", mac.machine_sn, mac.DBNameStr);
                            DbHelperSQL.ExecuteSql(sql);
                            sql = string.Format("UPDATE {0}Machines SET usercount='{1}' WHERE machine_sn='{2}'", mac.DBNameStr, 0, mac.machine_sn);
                            DbHelperSQL.ExecuteSql(sql);
                        }
                    }
                    catch (Exception exp)
                    {
                        LogManage.WriteLogKS("DevRequest SaveMachineEmp 设备人员信息处理异常2 ", exp.Message + exp.StackTrace);
                    }
                }
            }
        }
        /// <summary>
        /// 请求成功保存设备下载通行记录
        /// </summary>
        /// <param name="listJL"></param>
        /// <param name="mac"></param>
        /// <param name="commid"></param>
        /// <param name="downTask"></param>
        public static void SaveMachineJL(Model.MegVii.SubscribePush_Down.Root listJL, LTPCache mac, int commid, ref Model.MegVii.SubscribePush_Down.DownJLTask downTask)
        {
            // Nothing is saved unless both data and paging are present.
            if (listJL != null && listJL.data != null && listJL.paging != null && listJL.paging != null)
            {
                // Another page is due when offset plus this page's count does not exceed total and
                // the page is not empty. Offset 0 with 50 records of 120 gives next offset 50.
                // Offset 100 with 20 records gives 120, and the empty page that follows leaves
                // downTask null, which ends the download.
                if (listJL.paging.offset + listJL.data.Count <= listJL.paging.total && listJL.data.Count > 0)
                {
                    //要下载下一条
                    downTask = new Model.MegVii.SubscribePush_Down.DownJLTask();
                    downTask.offset = listJL.paging.offset + listJL.data.Count;
                }
                if (listJL.data.Count > 0)
                {
                    string sql = "";
                    var downJLs = listJL.data;
                    for (int i = 0; i < downJLs.Count; i++)
                    {
                        try
                        {
                            sql = "";
                            // DateTime.Parse uses the current culture. A timestamp it cannot read
                            // throws, and the per-record try logs it and moves on.
                            DateTime time = DateTime.Parse(downJLs[i].timestamp);
                            // Each record goes to KqJLUpload.AddJL with only the person name, code
                            // and time filled in; sql is reset before each call.
                            KqJLUpload.AddJL(mac, 0, "", downJLs[i].person_name, downJLs[i].person_code, "", time,
                                 DBUtility.Util.SiteAndAttendance,
                                 DBUtility.Util.HRServerPhotoPath, "", ref sql);
                        }
                        catch (Exception exp)
                        {
                            LogManage.WriteLogKS("旷视 SaveMachineJL 设备人员信息处理异常1 ", exp.Message + exp.StackTrace);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 心跳获取指令
        /// </summary>
        /// <param name="json"></param>
        /// <param name="info"></param>
        /// <param name="sn"></param>
        /// <param name="retJson"></param>
        public void Heartbeat(string json, Mwebsocket info, string sn, ref string retJson)
        {
            try
            {
                // A machine with a dicSnComid entry is polled at most once per 15 s of its
                // dealTime, which SetComID also refreshes when a command is issued. A machine
                // without an entry is polled on every call. For example, a dealTime 12 s ago skips
                // the poll, while 16 s ago polls and resets the time.
                bool getJson = false;
                if (MegViiLock.dicSnComid.ContainsKey(sn))
                {
                    var rtime = MegViiLock.dicSnComid[sn].dealTime;
                    var totalSenconds = (new TimeSpan(DateTime.Now.Ticks - rtime.Ticks)).TotalSeconds;
                    if (totalSenconds > 15)
                    {
                        getJson = true;
                        MegViiLock.dicSnComid[sn].dealTime = DateTime.Now;
                    }
                }
                else
                {
                    getJson = true;
                }
                if (!getJson)
                {
                    return;
                }
                // An sn unknown to the cache is only logged, and retJson stays empty, so OnMessage
                // replies with the plain four-byte answer.
                Model.LTPCache mac = DAL.cache.GetCache(sn);
                int comid = 0;
                if (mac != null)
                {
                    comid = 0;
                    // Both time-recording calls run on every poll that reaches a known machine,
                    // before any command lookup.
                    MacTime.AddMacTime(mac);
                    KqJLDeal.AddDBTime(mac);
                    DAL.MegVii.GetRequest getRequest = new DAL.MegVii.GetRequest(mac);
                    // Commands are tried in a fixed priority order, and the first non-blank packet
                    // wins, so at most one command is sent per heartbeat. Each later step runs
                    // only while retJson is still blank.
                    retJson = getRequest.GetStartdev(mac.machine_sn);
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetdevTime(mac.machine_sn);
                    }
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetDeleteAll(mac.machine_sn);
                    }

                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetDeleteallemps(mac.machine_sn);
                    }

                    //删除指定人员
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        // comid is shared by ref across the steps. A positive value after a step
                        // registers that step's command kind under 'sn-comid', so DealComID can
                        // recognise the reply.
                        retJson = getRequest.GetDeleteempsItem(mac.machine_sn, ref comid);
                        if (comid > 0)
                        {
                            SetComID(mac, comid, Model.EnuCommandNum.Deleteemps);
                        }
                    }
                    //上传人员
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        LogManage.WriteLogKS("旷视-上传人员信息", "设备-" + sn + "上传人员信息");
                        retJson = getRequest.GetAddempsItem(mac.machine_sn, ref comid);
                        if (comid > 0)
                        {
                            LogManage.WriteLogKS("旷视-上传人员信息", "设备-" + sn + "上传人员信息：" + retJson);
                            SetComID(mac, comid, Model.EnuCommandNum.addempsItem);
                            // Person uploads also cache the sn under the command number for three
                            // minutes. DealComID reads it back when the reply arrives under a
                            // different sn.
                            GetCommid_sn(comid.ToString(), mac.machine_sn);
                        }
                    }
                    //下载人员
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetDevsUser(mac.machine_sn, ref comid);
                        if (comid > 0)
                        {
                            SetComID(mac, comid, Model.EnuCommandNum.Downuser);
                        }
                    }
                    //下载通行记录
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetDownjl(mac.machine_sn, ref comid);
                        if (comid > 0)
                        {
                            SetComID(mac, comid, Model.EnuCommandNum.Downjl);
                        }
                    }
                    //设备开门指定
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetOpenDoor(mac.machine_sn);
                    }
                    //获取设备信息
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        retJson = getRequest.GetDevsInform(mac.machine_sn, ref comid);
                        if (comid > 0)
                        {
                            SetComID(mac, comid, Model.EnuCommandNum.Devs_Inform);
                        }
                    }
                    //清除设备记录
                    if (string.IsNullOrWhiteSpace(retJson))
                    {
                        // DeleteAll is asked again as the last step, after every other step came
                        // back blank.
                        retJson = getRequest.GetDeleteAll(mac.machine_sn);
                    }
                }
                else
                {
                    LogManage.WriteLogKS("旷视-返回设备", string.Format("{0}-设备不存在", sn));
                }
            }
            catch (Exception exp)
            {
                LogManage.WriteLogKS("旷视-心跳获取指令异常", string.Format("{0}-异常：{1}", sn, exp.Message) + exp.StackTrace);
            }
        }
        /// <summary>
        /// 设置请求标志
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="comid"></param>
        /// <param name="enu"></param>
        private void SetComID(Model.LTPCache mac, int comid, Model.EnuCommandNum enu)
        {
            // The first command for a machine creates its SnComid entry. Later commands only
            // refresh dealTime, which also restarts Heartbeat's 15 s wait.
            if (!MegViiLock.dicSnComid.ContainsKey(mac.machine_sn))
            {
                MegViiLock.dicSnComid.Add(mac.machine_sn, new Model.MegVii.SnComid(mac.machine_sn, comid));
            }
            else
            {
                MegViiLock.dicSnComid[mac.machine_sn].dealTime = DateTime.Now;
            }
            string strkey = string.Format("{0}-{1}", mac.machine_sn, comid);
            // A key that is already registered keeps its first command kind; a new kind is not
            // written over it.
            if (!MegViiLock.dicSnComidType.ContainsKey(strkey))
            {
                MegViiLock.dicSnComidType.Add(strkey, enu.ToString());
            }
        }
        #region 获取发送包流水号random
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serial_no"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public int GetRandom(string serial_no, int random)
        {
            // A positive random is stored for serial_no, overwriting any earlier value, and
            // returned. Zero or negative reads the last stored value and gives 0 when none exists.
            // OnMessage stores on the opening request and reads on login.
            int comid = 0;
            try
            {
                if (random > 0)
                {
                    if (MegViiLock.dicRandom.ContainsKey(serial_no))
                    {
                        MegViiLock.dicRandom[serial_no] = random;
                    }
                    else
                    {
                        MegViiLock.dicRandom.Add(serial_no, random);
                    }
                    comid = random;
                }
                else
                {
                    if (MegViiLock.dicRandom.ContainsKey(serial_no))
                    {
                        comid = MegViiLock.dicRandom[serial_no];
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return comid;
        }
        #endregion

        #region 拼接返回第一包数据
        private string GetRetStr(string retJson, Mwebsocket info, ref string retStr)
        {
            retStr = "";
            // Builds a response packet: 'random&', a 200 OK status, a Date line, a Content-Length
            // counted in string characters, then the JSON body after the blank line. For random
            // 123456 and {"random":123456} it writes Content-Length:17. The result is both
            // returned and assigned to retStr.
            retStr = info.random + "&HTTP/1.1 200 OK\r\nDate:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nContent-Length:" + retJson.Length + "\r\nContent-Type:application/json;charset=UTF-8\r\n\r\n" + retJson;
            return retStr;
        }
        /// <summary>
        /// Builds a request packet for the device, where retUrl already holds 'random&amp;METHOD
        /// path HTTP/1.1\r\n'. Content-Length counts the body's UTF-8 bytes, so a two-byte
        /// character counts twice; an empty body gives 0 on either branch.
        /// </summary>
        private string GetRetStr(string retUrl, string retJson)
        {
            string retStr = "";
            if (retJson != "")
            {
                Byte[] buffBlock = Encoding.UTF8.GetBytes(retJson);
                retStr = retUrl + "Host:localhost\r\nContent-Length:" + buffBlock.Length + "\r\nContent-Type:application/json\r\n\r\n" + retJson;
            }
            else
            {
                retStr = retUrl + "Host:localhost\r\nContent-Length:" + retJson.Length + "\r\nContent-Type:application/json\r\n\r\n" + retJson;
            }
            return retStr;
        }
        #endregion

        #region 获取Cache指定数据
        /// <summary>
        /// 获取Cache数据
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public string GetCacheSession_id(string sn, string val)
        {
            // Returns the cached value for this sn. On a miss, a non-blank val is cached for five
            // minutes with no sliding renewal and returned, while a blank val gives an empty
            // string. Cache errors are ignored.
            string key = string.Format("MegViiGetCacheSession_id_{0}", sn);
            var content = DataCache.GetCache(key);
            string bakContent = "";
            if (content != null)
            {
                bakContent = (string)content;
            }
            else
            {
                try
                {
                    if (content == null && !string.IsNullOrWhiteSpace(val))
                    {
                        bakContent = val;
                        DataCache.SetCache(key, val, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                    }
                }
                catch (Exception)
                {
                }
            }
            return bakContent;
        }
        public string GetCommid_sn(string comid, string sn)
        {
            // Reads the sn cached for a command number. On a miss with a non-empty sn it stores
            // that sn for three minutes but still returns an empty string. So the writing call in
            // Heartbeat gets nothing back, and DealComID, passing an empty sn, only reads.
            string key = string.Format("MegViiGetCommid_sn_{0}", comid);
            var content = DataCache.GetCache(key);
            string snBack = "";
            if (content != null)
            {
                snBack = (string)content;
            }
            else
            {
                try
                {
                    if (sn != "")
                    {
                        DataCache.SetCache(key, sn, DateTime.Now.AddMinutes(3), TimeSpan.Zero);
                    }
                }
                catch (Exception)
                {
                }
            }
            return snBack;
        }
        #endregion
    }
}
