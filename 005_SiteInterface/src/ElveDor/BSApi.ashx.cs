/*
 * Receives posts from parking-lane cameras and picks one of three paths from the form field
 * "type". A heartbeat returns either a queued LED job, the first pending camera command, or a
 * default permission JSON. An online plate report runs the access check, stores the picture and a
 * history row, then queues a default LED job in Mac.TimerTaskLock.ledContext; a later heartbeat
 * from the same camera sends that job back. An offline report stores history and, for a known
 * plate at an entry lane, an entry record. The finally block always writes responseText, or the
 * serialized re when responseText is blank, with CORS headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Model;
using Model.ElveDor;
using Model.ElveDorLocal;
using BLL;
using DAL;
using DBUtility;
using DAL.ElveDorLocal;
using AccessLog = Model.AccessLog;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// BSApi 的摘要说明
    /// </summary>
    public class BSApi : IHttpHandler
    {
        /// <summary>
        /// Only "offline" and the catch block set re, and any other type leaves responseText blank
        /// with re null, so the camera gets an empty body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string responseText = string.Empty;
            string sourceText = string.Empty;
            // Built only by the offline branch and the catch block; the heartbeat and online
            // branches answer through responseText alone.
            Gpio_dataItem.Root re = null;

            try
            {
                // The HttpRequest indexer looks in the query string, form, cookies and server
                // variables. The code is kept only when SiteAndAttendance is "3" or "4" and is
                // cleared in every other mode. Only the offline branch uses it, to choose the
                // database for t_carInOutBefore.
                string ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")
                {
                    // This one alias is rewritten to E1001; every other code passes through
                    // unchanged.
                    if (ECode == "ralsatia")
                    {
                        ECode = "E1001";
                    }
                }
                else
                {
                    ECode = "";//默认主库
                }
                // The type is read from the posted form only, while ECode, sn and fk use the
                // combined request indexer.
                string type = context.Request.Form["type"] == null ? "" : context.Request.Form["type"].ToString();
                // The sn value is a fallback serial that the online branch uses when cam_id is
                // empty or not found in the device cache.
                string springId = HttpContext.Current.Request["sn"] == null ? "" : HttpContext.Current.Request["sn"].ToString();
                // The flag is false when absent, and text other than "true"/"false" throws into
                // the catch block. It is only passed on to OpenRightBS.GetRight.
                bool fk =
                    HttpContext.Current.Request["fk"] != null && bool.Parse(HttpContext.Current.Request["fk"].ToString());
                Stream stm = HttpContext.Current.Request.InputStream;

                // The raw body is decoded as UTF-8 into sourceText, which only feeds log lines
                // (unknown device, empty serial, exceptions).
                byte[] arrbyte = new byte[stm.Length];

                stm.Read(arrbyte, 0, (int)(stm.Length));

                sourceText = System.Text.Encoding.UTF8.GetString(arrbyte);

                // Only the heartbeat branch uses this, and it rebuilds it before use.
                tb_iocar_dev dev_new = new tb_iocar_dev();
                string park_id = "";
                string cam_id = "";
                string cam_ip = "";
                string cur_status = "";
                string vehicle_type = "";
                string plate_color = "";
                string plate_num = "";
                string car_color = "";
                string picture = "";
                string closeup_pic = "";
                string vdc_type = "";
                string is_whitelist = "";
                string triger_type = "";
                // Holds a Unix-style timestamp produced by DateTimeUtil; it is converted to and
                // from intime.
                long start_time = 0;
                switch (type)
                {
                    #region 车场通信心跳

                    // A heartbeat answers with at most one payload. Checks run in order: a queued
                    // ledJfContext job, a ledContext job older than 8 seconds, a GetCmd command,
                    // and finally the permission JSON. Each later check runs only while
                    // responseText is still empty.
                    case "heartbeat":
                        {
                            park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                            cur_status = context.Request.Form["cur_status"] == null ? "" : context.Request.Form["cur_status"].ToString();

                            dev_new = new tb_iocar_dev()
                            {
                                park_id = park_id,
                                cam_id = cam_id,
                                cam_ip = cam_ip,
                                addtime = DateTime.Now,
                                produceType = 0,
                                remark = "自动增加"
                            };
                            // The freshly built device goes to Mac.GetCache as a second argument.
                            // A null result skips all heartbeat work and leaves the response
                            // empty.
                            tb_iocar_dev temp_dev = Mac.GetCache(cam_id, dev_new);

                            if (temp_dev != null)
                            {
                                // Passed by ref to every GetCmd method but not read afterwards in
                                // this handler.
                                string hbText = "";
                                //优先级1，有发送进出场LED攻略显示内容
                                if (Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id))
                                {
                                    // A ledJfContext job is sent on the first heartbeat after it
                                    // is queued and removed at once, so it is delivered only once.
                                    DecLedJob ledJob = Mac.TimerTaskLock.ledJfContext[cam_id];
                                    responseText = ledJob.LedJson;
                                    Mac.TimerTaskLock.ledJfContext.Remove(cam_id);
                                }
                                else if (Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                                {
                                    DecLedJob ledJob = Mac.TimerTaskLock.ledContext[cam_id];
                                    // Ticks are 100 ns, so dividing by 10,000,000 gives seconds.
                                    // For example, a job queued at 12:00:00 stays queued on a
                                    // heartbeat at 12:00:05 (t=5). It is sent and removed at
                                    // 12:00:09 (t=9).
                                    double t = (DateTime.Now.Ticks - ledJob.JobTime.Ticks) / 10000000.0;
                                    if (t > 8)
                                    {
                                        responseText = ledJob.LedJson;
                                        Mac.TimerTaskLock.ledContext.Remove(cam_id);
                                    }
                                }

                                if (responseText == "")
                                {
                                    // Each command is tried only while the previous ones returned
                                    // blank. At most one command goes out per heartbeat, with
                                    // priority open gate, 485 passthrough, clear all plates,
                                    // delete, add, then update.
                                    GetCmd gc = new GetCmd(temp_dev);
                                    responseText = gc.OpenDoor(ref hbText);//继电器打开栅栏
                                    if (string.IsNullOrWhiteSpace(responseText)) responseText = gc.RS485(ref hbText);//透传485
                                    if (string.IsNullOrWhiteSpace(responseText)) responseText = gc.DeleteAllChepai(ref hbText);//清空摄像头内所有车牌
                                    if (string.IsNullOrWhiteSpace(responseText)) responseText = gc.DeleteChepai(ref hbText);//删除车牌
                                    if (string.IsNullOrWhiteSpace(responseText)) responseText = gc.AddChepai(ref hbText);//增加车牌
                                    if (string.IsNullOrWhiteSpace(responseText)) responseText = gc.UpdateChepai(ref hbText);//更新车牌信息
                                }

                                if (responseText == "" && temp_dev != null)
                                {
                                    // The device is re-read through the DAL cache to get its lane
                                    // direction (inout) and park data, which the cached temp_dev
                                    // is not relied on for.
                                    tb_iocar_dev dev_NO = new DAL.ElveDor.tb_iocar_dev(temp_dev.DBName).GetModelByCache(temp_dev.id, temp_dev.DBName);
                                    // The permission JSON is built only when inout is 0 or the
                                    // time is 07:00–07:29, and only if ParkCarDetail.HasChange
                                    // reports a change for this park and device.
                                    if (dev_NO.inout == 0 || (DateTime.Now.Hour == 7 && DateTime.Now.Minute < 30))
                                    {
                                        if (ParkCarDetail.HasChange(temp_dev.park_id, temp_dev.id))
                                        {
                                            string hbJson = "";
                                            OpenRightBS.GetGDQXDeafultJson111(ref hbJson, dev_NO);
                                            responseText = hbJson;
                                        }
                                    }

                                    // Throttles the device update to heartbeats in the first 10
                                    // seconds of every fifth minute. For example, 10:05:03 and
                                    // 10:10:09 qualify, but 10:05:12 and 10:06:03 do not.
                                    if (DateTime.Now.Minute % 5 == 0 && DateTime.Now.Second < 10)
                                    {
                                        DAL.ElveDor.tb_iocar_dev devDal = new DAL.ElveDor.tb_iocar_dev(temp_dev.DBName);
                                        devDal.Update("", cam_id, temp_dev.DBName);
                                    }
                                }

                            }
                            break;
                        }

                    #endregion

                    #region 上传在线车辆信息

                    // Online reports are live passes. With triger_type "video" they go through the
                    // access check; a software or hardware trigger opens the gate directly. Both
                    // end by queueing the default LED job.
                    case "online":
                        {
                            park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                            // The start_time field is required, and a missing field throws into
                            // the catch block. A value containing '-' is parsed as a date string,
                            // with 'T' replaced by a space. Any other value is parsed as a numeric
                            // timestamp. Both paths fill intime and start_time.
                            string timeStr = context.Request.Form["start_time"].ToString();
                            DateTime intime = default(DateTime);

                            if (timeStr.IndexOf('-') >= 0)
                            {
                                intime = DateTime.Parse(timeStr.Replace("T", " "));
                                start_time = DBUtility.DateTimeUtil.DateTimeToTimeStamp(intime);
                            }
                            else
                            {
                                start_time = long.Parse(context.Request.Form["start_time"].ToString());
                                intime = DateTimeUtil.TimeStampToDateTime(start_time);
                            }

                            vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                            plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                            plate_num = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                            picture = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                            closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                            vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                            is_whitelist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                            triger_type = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();

                            // When the camera sends no cam_id but the URL has sn, sn becomes the
                            // device key and the body is logged.
                            if (!string.IsNullOrWhiteSpace(springId) && string.IsNullOrWhiteSpace(cam_id))
                            {
                                cam_id = springId;
                                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "设备序列号为空，打印body:" + sourceText);
                            }

                            // If cam_id is not cached, the body is logged and the lookup is
                            // retried with sn when one was given. Otherwise temp_dev stays null
                            // and NoDev answers.
                            tb_iocar_dev temp_dev = Mac.GetCache(cam_id);
                            if (temp_dev == null)
                            {
                                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "设备序列号不存在，打印body:" + sourceText);
                                if (!string.IsNullOrWhiteSpace(springId))
                                {
                                    cam_id = springId;
                                    temp_dev = Mac.GetCache(cam_id);
                                }

                            }

                            string jsonText = "";
                            Model.tb_iocar_history historyModel = new Model.tb_iocar_history();
                            string imgName = "";
                            string imgUrl = "";
                            if (temp_dev != null)
                            {
                                historyModel.DevID = temp_dev.id;
                                historyModel.ioTime = intime;
                                historyModel.plate_color = plate_color;
                                // The value 2 is the neither-list default; GetRight receives
                                // historyModel by ref and may change it.
                                historyModel.is_whitelist = 2;
                                historyModel.nodeaddr = cam_ip;
                                historyModel.car_color = car_color;
                                historyModel.CarPlate = plate_num;
                                historyModel.nodeName = temp_dev.cam_name;
                                historyModel.nodeaddr = temp_dev.cam_name;
                                historyModel.isOnline = true;
                                // A 32-hex-digit GUID keys both the saved picture and the history
                                // row inserted by AddByWebSerId.
                                historyModel.WebSerId = Guid.NewGuid().ToString("N");
                                double inTimeDiffer = (DateTime.Now.Ticks - historyModel.ioTime.Ticks) / 600000000.0;//过车时间差

                                tb_iocar_dev dev_NO =
                                        new DAL.ElveDor.tb_iocar_dev(temp_dev.DBName).GetModelByCache(temp_dev.id, temp_dev.DBName);

                                // The direction goes into nodeflag as text. Elsewhere inout 0
                                // counts as entry (+1 in SetPark) and any other value as exit
                                // (-1).
                                historyModel.nodeflag = dev_NO.inout.ToString();

                                // An unknown plate is only logged; emp stays null and is still
                                // passed to GetRight.
                                Model.tb_iocar_emp emp = DAL.tb_iocar_emp.GetModel(plate_num, temp_dev.DBName);
                                if (emp == null)
                                {
                                    BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "陌生车牌 : " + plate_num);
                                }

                                if (triger_type == "video")
                                {
                                    bool hasRight = false;
                                    int rightResult = 0;
                                    // GetRight fills responseText, hasRight, rightResult and
                                    // historyModel through ref parameters.
                                    OpenRightBS.GetRight(emp, fk, temp_dev, dev_NO, ref historyModel, ref responseText, ref hasRight, ref rightResult);
                                    // A history row is written in every case except hasRight true
                                    // together with rightResult -1.
                                    if (rightResult != -1 || !hasRight)
                                    {
                                        if (picture != "")
                                        {
                                            // Pictures arrive in a URL-safe Base64 form. This
                                            // reverses the substitutions so SaveBase64Pic gets
                                            // standard Base64; for example "ab-_." becomes
                                            // "ab+/=".
                                            picture = picture.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                        }
                                        BLL.tb_iocar_history.Instance.SaveBase64Pic(historyModel.WebSerId, park_id, temp_dev.id, picture, temp_dev.CustomCode, ref imgUrl, ref imgName);
                                        historyModel.ImgUrl = imgUrl;
                                        // This is a substring test, not a JSON parse: both
                                        // "action" and "on" must occur after position 0. On a
                                        // match the pass counts as opened (HasIn 1) and park
                                        // occupancy moves by +1 for inout 0, -1 otherwise. Any
                                        // other response records HasIn 2.
                                        if (responseText.IndexOf("action") > 0 && responseText.IndexOf("on") > 0)
                                        {
                                            historyModel.HasIn = 1;
                                            ParkCarDetail.SetPark(temp_dev.DBName, dev_NO.park_id, historyModel.CarPlate, intime, dev_NO.inout == 0 ? 1 : -1);
                                        }
                                        else
                                        {
                                            DBUtility.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "GetRight-车牌22 : " + historyModel.CarPlate);
                                            historyModel.HasIn = 2;
                                        }
                                        new DAL.ElveDor.tb_iocar_history(temp_dev.DBName).AddByWebSerId(historyModel);
                                    }
                                }
                                else if (triger_type == "swtriger" || triger_type == "hwtriger")
                                {
                                    string ledText1 = "";
                                    string ledText2 = "";
                                    string voiceStr = "";
                                    // Builds the LED lines and voice text from the plate number
                                    // and a welcome phrase. GetJson merges them with an io1 "on"
                                    // relay item into one response, without any permission check.
                                    ledText1 = DBUtility.LED.LedData.SendStrLS(27, 1, 10, historyModel.CarPlate, historyModel.CarPlate);
                                    ledText2 = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "欢迎光临", historyModel.CarPlate);
                                    voiceStr = DBUtility.LED.LedData.SendVoicStrLS(22, 12, historyModel.CarPlate, "欢迎光临");
                                    Gpio_dataItem.Gpio_dataItem1 item = new Gpio_dataItem.Gpio_dataItem1()
                                    {
                                        action = "on",
                                        ionum = "io1"
                                    };
                                    OpenRightBS.GetJson(ref responseText, ledText1, ledText2, voiceStr, item);
                                }
                            }
                            else
                            {
                                // NoDev writes the reply for a camera that matched neither cam_id
                                // nor sn.
                                OpenRightBS.NoDev(ref responseText);
                            }

                            #region 获取心跳数据[ledJson]
                            // Runs whether or not the device was found, keyed by cam_id even if it
                            // is empty. Any earlier job for the camera is replaced, so only the
                            // latest default JSON waits for the heartbeat's 8-second rule.
                            OpenRightBS.GetGDQXDeafultJson(ref jsonText);
                            if (!DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                            {
                                DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.Add(cam_id, new Model.ElveDorLocal.DecLedJob(jsonText, cam_id));
                            }
                            else
                            {
                                DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext[cam_id] = new Model.ElveDorLocal.DecLedJob(jsonText, cam_id);
                            }
                            #endregion

                            break;
                        }

                    #endregion

                    #region 上传离线车辆信息

                    // Offline reports are passes buffered by the camera and uploaded later. They
                    // never return a gate command, only an empty success result.
                    case "offline":
                        {
                            park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                            // Unlike the online branch, start_time must be numeric here; a date
                            // string or a missing field throws into the catch block.
                            start_time = long.Parse(context.Request.Form["start_time"].ToString());
                            vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                            plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                            plate_num = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                            picture = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                            closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                            DateTime intime = DBUtility.DateTimeUtil.TimeStampToDateTime(start_time);
                            vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                            is_whitelist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                            triger_type = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();

                            // If the camera is not cached, nothing is stored, but the success
                            // result below is still returned.
                            tb_iocar_dev dev = Mac.GetCache(cam_id);
                            Model.tb_iocar_history historyModel = new Model.tb_iocar_history();
                            string imgName = "";
                            string imgUrl = "";

                            if (dev != null)
                            {
                                historyModel.DevID = dev.id;
                                historyModel.ioTime = intime;
                                historyModel.plate_color = plate_color;
                                historyModel.is_whitelist = 2;
                                historyModel.nodeaddr = cam_ip;
                                historyModel.car_color = car_color;
                                historyModel.CarPlate = plate_num;
                                historyModel.nodeName = dev.cam_name;
                                historyModel.nodeaddr = dev.cam_name;
                                // Marks the row as an uploaded offline pass, as opposed to the
                                // online branch's true.
                                historyModel.isOnline = false;

                                historyModel.WebSerId = Guid.NewGuid().ToString("N");
                                //過車時間差
                                double inTimeDiffer = (DateTime.Now.Ticks - historyModel.ioTime.Ticks) / 600000000.0;

                                tb_iocar_dev dev_NO =
                                    new DAL.ElveDor.tb_iocar_dev(dev.DBName).GetModelByCache(dev.id, dev.DBName);

                                historyModel.nodeflag = dev_NO.inout.ToString();

                                Model.tb_iocar_emp model = DAL.tb_iocar_emp.GetModel(plate_num, dev.DBName);
                                // Three random digits (100–999) keep the generated record id apart
                                // when passes share a timestamp.
                                int rand = new Random().Next(100, 1000);
                                long cid = 0;
                                if (model != null)
                                {
                                    historyModel.EmpID = model.EmpID;
                                    historyModel.Name = model.Name;
                                    historyModel.Gonghao = model.Gonghao;
                                    // The plate type maps to is_whitelist: 白名单 gives 1, 黑名单 gives
                                    // 0, and any other type keeps 2.
                                    if (model.chepaitype == "白名单")
                                    {
                                        historyModel.is_whitelist = 1;
                                    }
                                    else if (model.chepaitype == "黑名单")
                                    {
                                        historyModel.is_whitelist = 0;
                                    }
                                    //同一进出场记录id取值 时间戳+随机数+EmpID

                                    cid = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(historyModel.ioTime).ToString() + rand + model.EmpID);
                                    // The id is built by joining decimal strings, timestamp + rand
                                    // + EmpID. For example, timestamp 1000, rand 123 and EmpID 45
                                    // give 100012345. An id longer than a long can hold makes
                                    // long.Parse throw into the outer catch, so no history row is
                                    // saved.
                                    historyModel.WebSerId = cid.ToString();
                                    try
                                    {
                                        double inTimeDiffer1 = (DateTime.Now.Ticks - historyModel.ioTime.Ticks) / 36000000000.0;//过车时间差

                                        //登入
                                        if (dev_NO.inout == 0)
                                        {
                                            // Only entry lanes (inout 0) create a t_carInOutBefore
                                            // record here, in the database chosen by ECode.
                                            DAL.t_carInOutBefore bll = new DAL.t_carInOutBefore(ECode);

                                            Model.ElveDor.t_carInOutBefore lastModel = bll.GetLastModel(plate_num);

                                            // A new entry record is added when the plate has none.
                                            // It is also added when the last record's inTime
                                            // passes the year check in the code and is earlier
                                            // than this pass. Failing that, with no inTime, the
                                            // same test is applied to outTime. A pass that is
                                            // older than or equal to the latest record adds
                                            // nothing, so a repeated upload does not duplicate the
                                            // entry.
                                            if (lastModel == null || ((lastModel.inTime != null && lastModel.inTime.Value.Year >= 2023 && historyModel.ioTime > lastModel.inTime) || (lastModel.inTime == null && lastModel.outTime != null && lastModel.outTime.Value.Year >= 2023 && historyModel.ioTime > lastModel.outTime)))
                                            {
                                                lastModel = new Model.ElveDor.t_carInOutBefore();
                                                lastModel.EmpID = model.EmpID;
                                                lastModel.Name = model.Name;
                                                lastModel.Gonghao = model.Gonghao;
                                                lastModel.inID = cid;
                                                lastModel.inIDStr = cid.ToString();
                                                lastModel.inTime = historyModel.ioTime;
                                                lastModel.inLaneId = dev_NO.lane_code;
                                                lastModel.parkingId = dev_NO.park_code;
                                                lastModel.plateNumber = plate_num;
                                                lastModel.cam_id_in = cam_id;
                                                lastModel.token = dev.token;
                                                lastModel.addtime1 = DateTime.Now;
                                                lastModel.ledVoicAfterJson = "";
                                                bll.Add(lastModel);
                                            }

                                        }
                                    }
                                    catch (Exception ge)
                                    {
                                        // Failures while writing the entry record are logged and
                                        // swallowed, so the history row and occupancy update below
                                        // still happen.
                                        BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), plate_num + "离线记录写入进出场缴费明细表异常:" + ge.Message + ge.StackTrace);

                                    }
                                    // Every known plate counts as a pass, whether whitelisted,
                                    // blacklisted or neither. Occupancy changes by +1 at entry
                                    // lanes and -1 otherwise.
                                    historyModel.HasIn = 1;

                                    ParkCarDetail.SetPark(dev.DBName, dev_NO.park_id, historyModel.CarPlate, intime, dev_NO.inout == 0 ? 1 : -1);
                                }
                                else
                                {
                                    // A stranger gets EmpID -99 and an id of timestamp plus random
                                    // digits only. HasIn is 0 and occupancy is left unchanged.
                                    historyModel.EmpID = -99;
                                    historyModel.Name = "陌生人";
                                    historyModel.Gonghao = "Stranger";
                                    cid = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(historyModel.ioTime).ToString() + rand);
                                    historyModel.WebSerId = cid.ToString();
                                    historyModel.HasIn = 0;
                                }

                                if (picture != "")
                                {
                                    picture = picture.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                }
                                // The picture is saved under WebSerId; for known plates and
                                // strangers that is the generated numeric id, not a GUID.
                                BLL.tb_iocar_history.Instance.SaveBase64Pic(historyModel.WebSerId, park_id, dev.id, picture, dev.CustomCode, ref imgUrl, ref imgName);
                                historyModel.ImgUrl = imgUrl;
                                new DAL.ElveDor.tb_iocar_history(dev.DBName).AddByWebSerId(historyModel);
                            }
                            //对象初始化
                            re = new Gpio_dataItem.Root();
                            // The offline reply always reports error_num 0 with empty gpio and
                            // rs485 lists, including when the device is unknown.
                            re.error_str = "";
                            re.error_num = 0;
                            //gpio_data
                            re.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                            //rs485_data
                            re.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                            break;
                        }

                    #endregion

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error result is sent only if responseText is still blank; text set before
                // the exception is sent instead.
                re = new Gpio_dataItem.Root();
                re.error_str = "处理异常";
                re.error_num = 1;
                //gpio_data
                re.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                //rs485_data
                re.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi车辆信息上报" + sourceText);
            }
            finally
            {
                // Answers with responseText when it holds text and falls back to the serialized
                // re. Response logging depends on Global.WriteDebugLog.
                if (string.IsNullOrWhiteSpace(responseText) && re != null)
                {
                    responseText = JsonConvert.SerializeObject(re);
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi-responseText0 : " + responseText);
                    }
                }
                else
                {
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi-responseText1 : " + responseText);
                    }
                }

                // Headers are cleared before the CORS headers are added. Allow-Origin echoes the
                // caller's Origin, or "*" when it is absent; Allow-Headers echoes the requested
                // headers in the same way.
                context.Response.Clear();
                context.Response.ClearHeaders();

                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);

                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();

                context.Response.Write(responseText);

                // End stops the request right after the body is written.
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
