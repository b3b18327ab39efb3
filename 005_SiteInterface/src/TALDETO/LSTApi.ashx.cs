/*
 * Receives camera reports posted as form fields and answers each with a JSON body that the camera
 * acts on. The form field type selects the path: heartbeat polls for queued LED jobs and then for
 * pending device commands, online handles an entry capture, and offline handles an exit capture.
 * Entry and exit build a tb_iocar_history record, store its picture and save the record to the
 * database named by the cached device. LED jobs are shared between requests through the
 * dictionaries on Mac.TimerTaskLock: an entry queues one in ledContext under the camera id, and a
 * later heartbeat from that camera delivers it. Whatever path runs, the finally block writes str,
 * or the serialized root when str is blank, with CORS headers.
 */
using BLL;
using DAL;
using DAL.ElveDorLocal;
using DBUtility.LED;
using Model;
using Model.ElveDor;
using Model.ElveDorLocal;
using Model.TALDETO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;

namespace Site_Interface.TALDETO
{
    /// <summary>
    /// API 的摘要说明
    /// </summary>
    public class LSTApi : IHttpHandler
    {
        /// <summary>
        /// Runs every report inside one try. Any exception, including a missing or non-numeric
        /// start_time, becomes an error reply with error_num 1 in the catch, and the finally block
        /// always writes the response.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // str holds the reply body. A non-blank value set anywhere below wins over root in the
            // finally block.
            string str = string.Empty;
            string postData = string.Empty;
            // root is set only by the offline path and the catch, so on the other paths an empty
            // str gives an empty body.
            Model.ElveDorLocal.Gpio_dataItem.Root root = null;
            try
            {
                // ECode is passed by ref to the command builders, which may change it. It keeps
                // its value only when SiteAndAttendance is "3" or "4" and is blanked otherwise.
                var ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")
                {
                    LogManage.WriteLogLST(AccessLog.AllLogType.DataReport.ToString(), "ParkApi车辆信息上报eCode:" + ECode);
                    if (ECode == "ralsatia") { ECode = "E1001"; }
                }
                else
                {
                    ECode = "";
                }
                var type = context.Request.Form["type"] == null ? "" : context.Request.Form["type"].ToString();

                // Reads the raw body in a single Read call. postData is used only for logging; the
                // fields themselves come from Request.Form.
                System.IO.Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                postData = Encoding.UTF8.GetString(b);

                Model.ElveDor.tb_iocar_dev dev = new Model.ElveDor.tb_iocar_dev();
                LogManage.WriteLogLST(AccessLog.AllLogType.DataReport.ToString(), "WebApi车辆信息上报body:" + postData);
                string park_id = "";
                string cam_id = "";
                string cam_ip = "";
                string cur_status = "";
                string plate_color = "";
                string platenum = "";
                string car_color = ""; //该车身颜色：0 - 未知；1 - 白；2 - 灰；3 - 黄；4 - 粉；5 - 红；6 - 紫；7 - 绿；8 - 蓝；9 - 棕；10 - 黑
                string islist = "";
                string trigertype = ""; string picture = "";
                string ECodeName = "";
                long timestampMS = 0;
                switch (type)
                {
                    // A heartbeat replies with at most one instruction, in this order: a job from
                    // ledJfContext, then a ledContext job at least 8 seconds old, then the first
                    // non-blank device command.
                    case "heartbeat":
                        park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                        cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        cur_status = context.Request.Form["cur_status"] == null ? "" : context.Request.Form["cur_status"].ToString();
                        var dev1 = new Model.ElveDor.tb_iocar_dev();
                        dev1.park_id = park_id; dev1.cam_id = cam_id; dev1.cam_ip = cam_ip;
                        dev1.addtime = DateTime.Now;
                        dev1.produceType = 0;
                        dev1.remark = "自动增加";
                        // dev1 is handed to Mac.GetCache together with the camera id. When the
                        // call returns null, the heartbeat sends nothing.
                        dev = Mac.GetCache(cam_id,dev1);
                        if (dev != null)
                        {
                            // A ledJfContext entry is sent on the next heartbeat with no delay. It
                            // is removed here so it is delivered only once.
                            if (Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id))
                            {
                                var ledLock = Mac.TimerTaskLock.ledJfContext[cam_id];
                                str = ledLock.LedJson;
                                Mac.TimerTaskLock.ledJfContext.Remove(cam_id);
                            }
                            else if (Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                            {
                                var ledLock = Mac.TimerTaskLock.ledContext[cam_id];
                                // Worked example: a job queued at 10:00:00 is held on a heartbeat
                                // at 10:00:05 (5 seconds). It is sent and removed on a heartbeat
                                // at 10:00:09 (9 seconds).
                                var diffSec = (new TimeSpan(DateTime.Now.Ticks - ledLock.JobTime.Ticks)).TotalSeconds;
                                if (diffSec > 8)
                                {
                                    str = ledLock.LedJson;
                                    Mac.TimerTaskLock.ledContext.Remove(cam_id);
                                }
                            }
                            if (str == "")
                            {
                                // The GetCmd calls are tried in a fixed order: door, RS485,
                                // removing all plates, removing one plate, adding, then updating.
                                // The first call that returns non-blank text becomes the reply, so
                                // only one command goes out per heartbeat.
                                GetCmd getCmd = new GetCmd(dev);
                                /// 执行道闸操作
                                   str = getCmd.OpenDoor(ref ECode);
                              
                                if (string.IsNullOrWhiteSpace(str))
                                {
                                    str = getCmd.RS485(ref ECode);
                                    if (string.IsNullOrWhiteSpace(str))
                                    {
                                        //白名单
                                        str = getCmd.DeleteAllChepai(ref ECode);
                                        if (string.IsNullOrWhiteSpace(str))
                                        {
                                            str = getCmd.DeleteChepai(ref ECode);
                                            if (string.IsNullOrWhiteSpace(str))
                                            {
                                                str = getCmd.AddChepai(ref ECode);
                                                if (string.IsNullOrWhiteSpace(str))
                                                {
                                                    str = getCmd.UpdateChepai(ref ECode);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // When nothing was sent, Update is called on the device table only in
                            // the first 10 seconds of every fifth minute. For example, it runs at
                            // 10:15:04 but not at 10:15:12 or 10:16:03, so most heartbeats skip
                            // this database call.
                            if (str == "" && DateTime.Now.Minute % 5 == 0 && DateTime.Now.Second < 10)
                            {
                                new DAL.ElveDor.tb_iocar_dev(dev.DBName).Update("", cam_id, dev.DBName);
                            }
                        }
                        break;
                    case "online": //车辆进场
                        park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();

                        platenum = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        // Unlike the other fields, start_time is parsed directly. A missing or
                        // non-numeric value throws, and the request ends with the catch's error
                        // reply.
                        timestampMS = long.Parse(context.Request.Form["start_time"].ToString());
                        var vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                        cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                        platenum = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        picture = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                        var closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                        var ioTime = DBUtility.DateTimeUtil.TimeStampToDateTime(timestampMS);
                        var vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                        islist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                        trigertype = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();
                        dev = Mac.GetCache(cam_id);
                        // ledjson is filled with the default LED content. It is queued for this
                        // camera at the end of the case whether or not the device was found.
                        string ledjson = "";
                        OpenRight.GetGDQXDeafultJson(ref ledjson);
                        Model.tb_iocar_history his = new Model.tb_iocar_history();
                        string ImgUrl = "";
                        string weburl = "";
                        if (dev != null)
                        {
                            his.ioTime = ioTime;
                            his.plate_color = plate_color;
                            // 2 is the starting value. The offline path sets 1 for 白名单 plates and
                            // 0 for 黑名单 plates.
                            his.is_whitelist = 2;
                            his.nodeaddr = cam_ip;
                            his.car_color = car_color;
                            his.CarPlate = platenum;
                            his.nodeName = dev.cam_name;
                            his.nodeaddr = dev.cam_name;
                            his.isOnline = true;
                            var diffMin = (new TimeSpan(DateTime.Now.Ticks - his.ioTime.Ticks)).TotalMinutes;
                            // The inout value read from the cached device row becomes the history
                            // record's nodeflag.
                            var dev2 = new DAL.ElveDor.tb_iocar_dev(dev.DBName).GetModelByCache(dev.id, dev.DBName);
                            his.nodeflag = dev2.inout.ToString();
                            //判断是否有在场信息
                            var emp = DAL.tb_iocar_emp.GetModel(platenum, dev.DBName);
                            // A plate with no tb_iocar_emp row is only logged as unregistered, and
                            // processing continues with emp null.
                            if (emp == null)
                            {
                                LogManage.WriteLogLST(AccessLog.AllLogType.UnReg.ToString(), "陌生车牌 : " + platenum);
                            }
                            var d = islist == "true";
                            if (trigertype == "video")
                            {
                                var isOpen = false;
                                var openType = 0;
                                // GetRight receives the plate's record and both device rows. It
                                // fills the history record, the reply text and the two open flags
                                // by ref.
                                OpenRight.GetRight(emp, dev, dev2, ref his, ref str, ref isOpen, ref openType);

                                // The record is saved in every case except isOpen true with
                                // openType -1. isOpen false, or any openType other than -1, leads
                                // to saving.
                                if (openType != -1 || !isOpen)
                                {
                                    if (picture != "")
                                    {
                                        // Converts the URL-safe base64 alphabet back to standard
                                        // base64 ('-' to '+', '_' to '/', '.' to '=') before the
                                        // picture is decoded and saved.
                                        picture = picture.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                    }
                                    // SaveBase64Pic returns the stored picture's web URL by ref,
                                    // and the record keeps that URL as ImgUrl. The picture is
                                    // therefore saved before AddByWebSerId so the URL is already
                                    // present.
                                    BLL.tb_iocar_history.Instance.SaveBase64Pic(his.WebSerId, park_id, dev.id, picture, dev.CustomCode, ref weburl, ref ImgUrl);
                                    his.ImgUrl = weburl;
                                    new DAL.ElveDor.tb_iocar_history(dev.DBName).AddByWebSerId(his);
                                }
                            }
                            else if (trigertype == "swtriger" || trigertype == "hwtriger")
                            {
                                // Software and hardware triggers save no history. They answer with
                                // three LED/voice payloads for the plate and an io1 "on" action,
                                // which GetJson combines into str.
                                string ledJson1 = ""; string ledJson2 = ""; string ledJson3 = "";
                                ledJson1 = LedData.SendStrLS((byte)27, (byte)1, 10, his.CarPlate, his.CarPlate);
                                ledJson2 = LedData.SendStrLS((byte)27, (byte)2, 11, "欢迎光临", his.CarPlate);
                                ledJson3 = LedData.SendVoicStrLS((byte)22, (byte)12, his.CarPlate, "欢迎光临");
                                var gpio = new Gpio_dataItem.Gpio_dataItem1()
                                {
                                    action = "on",
                                    ionum = "io1"
                                };
                                OpenRight.GetJson(ref str, ledJson1, ledJson2, ledJson3, gpio);
                            }
                        }
                        else
                        {
                            // When no device is cached for the camera id, OpenRight.NoDev supplies
                            // the reply text.
                            OpenRight.NoDev(ref str);
                        }
                        //接口完成正常逻辑 2
                        if (!Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                        {
                            // The ContainsKey check keeps Add from throwing on a duplicate key.
                            // Either way the newest job replaces any earlier one, so only the last
                            // job per camera waits for delivery on a heartbeat after 8 seconds.
                            Mac.TimerTaskLock.ledContext.Add(cam_id, (new Model.ElveDorLocal.DecLedJob(ledjson, cam_id)));
                        }
                        else
                        {
                            Mac.TimerTaskLock.ledContext[cam_id] = new Model.ElveDorLocal.DecLedJob(ledjson, cam_id);
                        }

                        break;
                    case "offline"://车辆出场
                        park_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();

                        platenum = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        // As on the entry path, start_time is parsed without a null check, and a
                        // bad value sends the request to the catch.
                        timestampMS = long.Parse(context.Request.Form["start_time"].ToString());
                        var vehicle_type1 = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                        cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                        platenum = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        picture = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                        var closeup_pic1 = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                        var ioTime1 = DBUtility.DateTimeUtil.TimeStampToDateTime(timestampMS);
                        var vdc_type1 = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                        islist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                        trigertype = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();
                        dev = Mac.GetCache(cam_id);
                        Model.tb_iocar_history his1 = new Model.tb_iocar_history();
                        string ImgUrl1 = "";
                        string weburl1 = "";
                        if (dev != null)
                        {
                            his1.ioTime = ioTime1;
                            his1.plate_color = plate_color;
                            // Exit records are always saved when the device is found. is_whitelist
                            // stays 2 unless the plate's record says 白名单 (1) or 黑名单 (0).
                            his1.is_whitelist = 2;
                            his1.nodeaddr = cam_ip;
                            his1.car_color = car_color;
                            his1.CarPlate = platenum;
                            his1.nodeName = dev.cam_name;
                            his1.nodeaddr = dev.cam_name;
                            his1.isOnline = false;
                            var diffMin = (new TimeSpan(DateTime.Now.Ticks - his1.ioTime.Ticks)).TotalMinutes;
                            var dev2 = new DAL.ElveDor.tb_iocar_dev(dev.DBName).GetModelByCache(dev.id, dev.DBName);
                            his1.nodeflag = dev2.inout.ToString();
                            //判断是否有在场信息
                            var emp = DAL.tb_iocar_emp.GetModel(platenum, dev.DBName);
                            if (emp == null)
                            {
                                LogManage.WriteLogLST(AccessLog.AllLogType.UnReg.ToString(), "陌生车牌 : " + platenum);
                            }
                            {
                                // Next(100, 1000) always yields three digits, so the random part
                                // of the id has a fixed width.
                                int ran1 = new Random().Next(100, 1000);
                                long webid = 0;
                                if (emp != null)
                                {
                                    his1.EmpID = emp.EmpID;
                                    his1.Name = emp.Name;
                                    his1.Gonghao = emp.Gonghao;
                                    if (emp.chepaitype == "白名单")
                                    {
                                        his1.is_whitelist = 1;
                                    }
                                    else if (emp.chepaitype == "黑名单")
                                    {
                                        his1.is_whitelist = 0;
                                    }
                                   // WebSerId joins the ioTime timestamp, the random digits and
                                   // EmpID. For example, timestamp 12345, random 482 and EmpID 7
                                   // give 123454827. A result beyond the range of long makes
                                   // long.Parse throw into the catch.
                                   webid = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(his1.ioTime).ToString() + ran1.ToString() + emp.EmpID.ToString());
                                    his1.WebSerId = webid.ToString();
                                }
                                else
                                {
                                    // Unknown plates are stored with EmpID -99, and their id
                                    // leaves out the EmpID part.
                                    his1.EmpID = -99;
                                    his1.Name = "陌生人";
                                    his1.Gonghao = "Stranger";
                                    webid = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(his1.ioTime).ToString() + ran1.ToString());
                                    his1.WebSerId = webid.ToString();
                                }
                                if (picture != "")
                                {
                                    // Applies the same URL-safe to standard base64 mapping as the
                                    // entry path.
                                    picture = picture.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                }
                                BLL.tb_iocar_history.Instance.SaveBase64Pic(his1.WebSerId, park_id, dev.id, picture, dev.CustomCode, ref weburl1, ref ImgUrl1);
                                his1.ImgUrl = weburl1;
                                new DAL.ElveDor.tb_iocar_history(dev.DBName).AddByWebSerId(his1);
                            }
                        }
                        // The offline path never sets str. This empty success reply (error_num 0,
                        // no gpio or rs485 actions) is what the finally block serializes.
                        root = new Gpio_dataItem.Root();
                        root.error_str = "";
                        root.error_num = 0;
                        root.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                        root.rs485_data = new List<Gpio_dataItem.rs485_data1>();

                        break;
                }
            }
            catch (Exception ex)
            {
                // The error reply has the same shape as the offline reply but with error_num 1. It
                // is sent only if str is still blank.
                root = new Gpio_dataItem.Root();
                root.error_str = "处理异常";
                root.error_num = 1;
                root.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                root.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "ParkApi车辆信息上报" + postData);
            }
            finally
            {
                // str wins when it is non-blank. Otherwise root is serialized, and if both are
                // empty the body written is empty.
                if (string.IsNullOrWhiteSpace(str) && root != null)
                {
                    str = JsonConvert.SerializeObject(root);
                    LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "ParkApi-responseText0 : " + str);
                }
                else
                {
                    LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "ParkApi-responseText1 : " + str);
                }
                context.Response.Clear();
                context.Response.ClearHeaders();
                // Echoes the caller's Origin and requested headers back, or sends * when the
                // request carried none.
                var originString = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin",
                    string.IsNullOrEmpty(originString) ? "*" : originString);
                var methodString = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers",
                    string.IsNullOrEmpty(methodString) ? "*" : methodString);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                // This second Clear drops any buffered output before the body is written.
                // Response.End then stops further processing of the request.
                context.Response.Clear();
                context.Response.Write(str);
                context.Response.End();
            }
        }

        /// <summary>
        /// false makes ASP.NET create a new handler for each request. The handler keeps no state of
        /// its own; all sharing between requests goes through Mac.TimerTaskLock.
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
