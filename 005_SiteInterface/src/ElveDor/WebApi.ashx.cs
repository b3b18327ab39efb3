/*
 * Answers HTTP posts from parking-lane plate-recognition cameras and decides what each device
 * should do next, based on the form field "type". A heartbeat looks up the device through
 * Mac.GetCache and returns, in priority order: a queued LED job from the shared dictionaries in
 * Mac.TimerTaskLock, then the first command from the GetCmd chain, then a periodic permission
 * refresh. An "online" event records a live passage, gets the open decision from OpenRight, saves
 * the picture and history row, and queues a default LED job that a later heartbeat for the same
 * camera picks up. An "offline" event stores passages the camera captured while disconnected and
 * always gets an empty success reply. Every path ends in the finally block, which writes the reply
 * with CORS headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using DAL.ElveDorLocal;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Data;
using System.Timers;
using Model.ElveDorLocal;
using Enums;
using Model;
using DBUtility;
using BLL;
using static Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// WebApi 的摘要说明
    /// </summary>
    public class WebApi : IHttpHandler
    {

        /// <summary>
        /// Builds responseText as the reply body. When a branch leaves it blank, the Root object in
        /// root is serialized instead. Any exception becomes an error Root with error_num 1.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Stays empty when there is nothing to send. The finally block then falls back to
            // root, or writes an empty body if root is still null.
            string responseText = "";
            // Declared outside the try so the catch block can log the raw body of a failed
            // request.
            string toStr1 = "";
            // Set only by the offline branch or the catch. Heartbeats with no pending work,
            // unknown types and online events that produce no text all leave it null.
            Model.ElveDorLocal.Gpio_dataItem.Root root = null;
            try
            {
                #region 初始化
                // The HttpRequest indexer searches query string, form, cookies and server
                // variables, so ECode may arrive by any of them. A missing value becomes an empty
                // string.
                string ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                // ECode survives only when SiteAndAttendance is "3" or "4". In every other mode it
                // is cleared, so the offline branch's t_carInOutBefore access is built with an
                // empty code.
                if (Util.SiteAndAttendance == "3" || Util.SiteAndAttendance == "4")
                {
                    // Only this one exact value is rewritten to E1001. Any other non-empty code
                    // passes through unchanged.
                    if (ECode == "ralsatia")
                    {
                        ECode = "E1001";
                    }
                }
                else
                {
                    ECode = "";
                }

                #endregion

                #region 获取参数



                // Read from the posted form only. A missing type falls to the default case, which
                // does nothing, so the reply is an empty body.
                string eventType = context.Request.Form["type"] == null ? "" : context.Request.Form["type"].ToString();
                // Device serial number. It replaces cam_id in every branch whenever the form omits
                // cam_id.
                string serialno = HttpContext.Current.Request["sn"] == null ? "" : HttpContext.Current.Request["sn"].ToString();

                // The whole body is read into toStr1 only so it can be written to the logs when
                // something is missing or fails.
                Stream stream = HttpContext.Current.Request.InputStream;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                toStr1 = System.Text.Encoding.UTF8.GetString(buffer);

                #endregion

                #region 取仓储节点
                Model.ElveDor.tb_iocar_dev devModel2 = new Model.ElveDor.tb_iocar_dev();
                // Receives the secondary output of the GetCmd calls. In the online branch it
                // receives the default LED JSON that gets queued for the device.
                string responseText2 = "";


                #endregion

                #region 多个事件处理
                switch (eventType)
                {
                    case "heartbeat":
                        #region 心跳数据上报
                        // Heartbeat fields. An absent form field becomes an empty string rather
                        // than null.
                        string parkcode = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                        string cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        // Uses the serial number as the camera id when cam_id is blank but sn was
                        // sent, and logs the body for tracing.
                        if (!string.IsNullOrWhiteSpace(serialno) && string.IsNullOrWhiteSpace(cam_id))
                        {
                            cam_id = serialno;
                            LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "设备序列号为空，打印heartbeat-body:" + toStr1);
                        }
                        string cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        string cur_status = context.Request.Form["cur_status"] == null ? "" : context.Request.Form["cur_status"].ToString();


                        // Describes the device as it reported itself: park, camera id, IP, the
                        // current time and produceType 0. It is handed to Mac.GetCache as its
                        // second argument.
                        Model.ElveDor.tb_iocar_dev devModel1 = new Model.ElveDor.tb_iocar_dev();
                        devModel1.park_id = parkcode;
                        devModel1.cam_id = cam_id;
                        devModel1.cam_ip = cam_ip;
                        devModel1.addtime = DateTime.Now;
                        devModel1.produceType = 0;
                        devModel1.remark = "自动增加";

                        // May return null. All heartbeat work below requires a device, otherwise
                        // the reply stays empty.
                        devModel2 = Mac.GetCache(cam_id, devModel1);



                        if (devModel2 != null)
                        {
                            #region run时若有可用LED数据，返回可用的LED数据
                            DecLedJob decLedJob;
                            // A job in ledJfContext is returned at once and removed, so it is
                            // delivered exactly once and takes precedence over ledContext.
                            if (Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id))
                            {
                                decLedJob = Mac.TimerTaskLock.ledJfContext[cam_id];
                                responseText = decLedJob.LedJson;
                                Mac.TimerTaskLock.ledJfContext.Remove(cam_id);
                            }
                            else if (Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                            {
                                // A job in ledContext is held back until more than 8 seconds have
                                // passed since its JobTime. For example, with a job queued at
                                // 10:00:00, a heartbeat at 10:00:05 (5 s) leaves it in place and
                                // the command chain runs instead. A heartbeat at 10:00:09 (9 s)
                                // returns and removes it.
                                decLedJob = Mac.TimerTaskLock.ledContext[cam_id];
                                DateTime d1 = DateTime.Now;
                                double sl_time = (double)(new TimeSpan(d1.Ticks - decLedJob.JobTime.Ticks)).TotalSeconds;
                                if (sl_time > 8)
                                {
                                    responseText = decLedJob.LedJson;
                                    Mac.TimerTaskLock.ledContext.Remove(cam_id);
                                }
                            }
                            #endregion

                            // Device commands are fetched only when no LED job was delivered on
                            // this heartbeat.
                            if (responseText == "")
                            {

                                GetCmd getCmd = new GetCmd(devModel2);

                                #region 优先发开闸命令
                                // Each later stage runs only while the reply is still blank, so at
                                // most one command goes out per heartbeat. The priority is open
                                // gate, delete all plates, delete plate, add plate, update plate.
                                // Remaining work waits for the following heartbeats.
                                responseText = getCmd.OpenDoor(ref responseText2);

                            #endregion

                            #region 删除所有车牌
                            if (string.IsNullOrWhiteSpace(responseText))
                            {
                                responseText = getCmd.DeleteAllChepai(ref responseText2);

                                #region 删除车牌
                                if (string.IsNullOrWhiteSpace(responseText))
                                {
                                    responseText = getCmd.DeleteChepai(ref responseText2);

                                    #region 添加车牌
                                    if (string.IsNullOrWhiteSpace(responseText))
                                    {
                                        //添加新的会员
                                        responseText = getCmd.AddChepai(ref responseText2);

                                        #region 修改车牌
                                        if (string.IsNullOrWhiteSpace(responseText))
                                        {
                                            responseText = getCmd.UpdateChepai(ref responseText2);
                                        }
                                        #endregion
                                    }
                                    #endregion
                                }
                                #endregion

                            }
                            #endregion
                        }

                            // Runs only when neither an LED job nor a command was produced. It
                            // reloads the device row to read its current inout value.
                            if(responseText == "" && devModel2!=null) 
                            {
                                string responseTextNew = "";
                                var devModelOld = new DAL.ElveDor.tb_iocar_dev(devModel2.DBName).GetModelByCache(devModel2.id, devModel2.DBName);
                                // Refreshes when the device's inout is the entry value of
                                // InOutEnum, or at minute 3 of every hour divisible by 4. For
                                // example, 08:03 passes for any device because 8 % 4 = 0, while
                                // 09:03 does not. Every heartbeat within that minute qualifies.
                                if (devModelOld.inout == (int)InOutEnum.入场 || ((DateTime.Now.Hour % 4) == 0 && DateTime.Now.Minute == 3))
                                {//4小时自动刷新，避免错乱
                                    // The permission JSON is rebuilt only when ParkCarDetail
                                    // reports a change for this park and device.
                                    if (DAL.ElveDorLocal.ParkCarDetail.HasChange(devModel2.park_id, devModel2.id))
                                    {
                                        OpenRight.GetGDQXDeafultJson111(ref responseTextNew, devModelOld);
                                        responseText = responseTextNew;
                                    }
                                    // When inout equals 1 and no change was detected, the same
                                    // JSON is built anyway. Such devices get the full list on
                                    // every heartbeat that passes the check above.
                                    if (devModelOld.inout == 1 && responseTextNew == "")
                                    {
                                        OpenRight.GetGDQXDeafultJson111(ref responseTextNew, devModelOld);
                                        responseText = responseTextNew;
                                    }
                                }
                                // Fires during the first 10 seconds of every minute divisible by
                                // 5. For example, 10:15:07 passes, while 10:15:12 and 10:16:03 do
                                // not. Several heartbeats inside that window each repeat the work.
                                if (DateTime.Now.Minute % 5 == 0 && DateTime.Now.Second < 10)//5分钟上报一次
                                {
                                    var tb_parkCarDetailIn = DAL.ElveDorLocal.ParkCarDetail.GetPark(devModel2.DBName, devModel2.park_id.ToString());
                                    DAL.ElveDor.tb_iocar_dev DAL1 = new DAL.ElveDor.tb_iocar_dev(devModel2.DBName);
                                    DAL1.Update("", cam_id, devModel2.DBName);
                                    // Only within 01:00 to 01:19, and combined with the 5-minute
                                    // window, DeleteLast runs at minutes 0, 5, 10 and 15 on the
                                    // device's database.
                                    if (DateTime.Now.Hour == 1 && DateTime.Now.Minute < 20)
                                    {//将上一小时开始的多余的记录删除,内存中才有数据
                                        DAL.ElveDorLocal.ParkCarDetail.DeleteLast(DAL1.ThisDBName);
                                    }
                                }
                            }
                        }
                        #endregion
                        // A heartbeat never sets root, so without a command its reply body is
                        // empty.
                        break;
                    case "online":
                        #region 上线和开始、开车数据
                        string parkcode1 = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                        string cam_id1 = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        string cam_ip1 = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        // start_time is read directly from the form. The next lines accept it
                        // either as date text or as a numeric timestamp.
                        string start_time = context.Request.Form["start_time"].ToString();


                        DateTime UploadTime = DateTime.Now;
                        long startTime1 = 0;
                        // A value containing '-' is treated as date text, with 'T' replaced by a
                        // space so "yyyy-MM-ddTHH:mm:ss" parses, and then converted to a
                        // timestamp. Anything else must be a numeric timestamp, and long.Parse
                        // throws on other text, which sends the request to the catch.
                        if (start_time.IndexOf('-') >= 0)
                        {
                            UploadTime = DateTime.Parse(start_time.Replace("T", " "));
                            startTime1 = DBUtility.DateTimeUtil.DateTimeToTimeStamp(UploadTime);
                        }
                        else
                        {
                            startTime1 = long.Parse(context.Request.Form["start_time"].ToString());
                            UploadTime = DBUtility.DateTimeUtil.TimeStampToDateTime(startTime1);
                        }
                        string vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();

                        string plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                        string plate_num = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        string picture = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                        string closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                        string vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                        string is_whitelist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                        string triger_type = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();


                        if (!string.IsNullOrWhiteSpace(serialno) && string.IsNullOrWhiteSpace(cam_id1))
                        {
                            cam_id1 = serialno;
                            LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "设备序列号为空，打印body:" + toStr1);
                        }

                        // Looks up the device by camera id. If that fails and sn was sent, it is
                        // tried again with the serial number, which covers a cam_id that was
                        // present but unknown.
                        devModel2 = DAL.ElveDorLocal.Mac.GetCache(cam_id1);

                        if (devModel2 == null)
                        {
                            LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "设备序列号不存在，打印body:" + toStr1);
                            if (!string.IsNullOrWhiteSpace(serialno))
                            {
                                cam_id1 = serialno;
                                devModel2 = DAL.ElveDorLocal.Mac.GetCache(cam_id1);
                            }
                        }
                        string resultSaveBase64Pic = "";
                        string imgUrl = "";
                        Model.tb_iocar_history vlm = new Model.tb_iocar_history();

                        if (devModel2 != null)
                        {
                            vlm.DevID = devModel2.id;
                            vlm.ioTime = UploadTime;
                            vlm.plate_color = plate_color;
                            // Defaults to 2 and is left for OpenRight.GetRight to adjust. nodeaddr
                            // ends up holding the camera name, since it is assigned twice.
                            vlm.is_whitelist = 2;
                            vlm.nodeaddr = cam_ip1;
                            vlm.car_color = "";

                            vlm.CarPlate = plate_num;
                            vlm.nodeName = devModel2.cam_name;
                            vlm.nodeaddr = devModel2.cam_name;
                            vlm.isOnline = true;
                            double sl = (double)(new TimeSpan(DateTime.Now.Ticks - vlm.ioTime.Ticks)).TotalMinutes;

                            // Fresh device row from the DAL cache. It supplies inout for nodeflag,
                            // the park id and the entry/exit direction below.
                            Model.ElveDor.tb_iocar_dev devModel22 = new DAL.ElveDor.tb_iocar_dev(devModel2.DBName).GetModelByCache(devModel2.id, devModel2.DBName);
                            vlm.nodeflag = devModel22.inout.ToString();

                            // Null for an unregistered plate. The case is logged, and the null is
                            // still passed to GetRight, which decides the reply.
                            Model.tb_iocar_emp empModel = DAL.tb_iocar_emp.GetModel(plate_num, devModel2.DBName);//取当前卡号的信息,在插入到出入记录表中
                            if (empModel == null)
                            {
                                LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "陌生车牌 : " + plate_num);
                            }


                            if (triger_type == "video")
                            {
                                bool isXuhao = false;
                                int ifopen2 = 0;
                                // GetRight fills the history record and the reply text, and
                                // reports isXuhao and ifopen2 through ref parameters.
                                OpenRight.GetRight(empModel, devModel2, devModel22, ref vlm, ref responseText, ref isXuhao, ref ifopen2);

                                // The passage is saved unless ifopen2 is -1 and isXuhao is true at
                                // the same time.
                                if (ifopen2 != -1 || !isXuhao)
                                {
                                    if (picture != "")
                                    {
                                        // Converts the URL-safe base64 variant back to standard
                                        // base64 ('-' to '+', '_' to '/', '.' to '=') before
                                        // decoding.
                                        picture = picture.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                    }
                                    // Stores the picture under vlm.WebSerId, the value GetRight
                                    // left in the record, and returns the resulting URL through
                                    // imgUrl.
                                    BLL.tb_iocar_history.Instance.SaveBase64Pic(vlm.WebSerId, parkcode1, devModel2.id, picture, devModel2.CustomCode, ref imgUrl, ref resultSaveBase64Pic);

                                    vlm.ImgUrl = imgUrl;
                                    //其他信息
                                    if (responseText.IndexOf("action") > 0 && responseText.IndexOf("on") > 0)
                                    {
                                        vlm.HasIn = 1;
                                        DAL.ElveDorLocal.ParkCarDetail.SetPark(devModel2.DBName, devModel22.park_id, vlm.CarPlate, UploadTime, devModel22.inout == (int)InOutEnum.入场 ? 1 : -1);
                                    }
                                    else
                                    {
                                        vlm.HasIn = 2;
                                    }
                                    // Inserts the history row keyed by its WebSerId.
                                    DAL.ElveDor.tb_iocar_history historyDal = new DAL.ElveDor.tb_iocar_history(devModel2.DBName);
                                    historyDal.AddByWebSerId(vlm);
                                }
                            }
                            else if (triger_type == "swtriger" || triger_type == "hwtriger")
                            {
                                string jsonledbroadcast = "";
                                string jsonledscreen = "";
                                string jsonledvoic = "";

                                jsonledbroadcast = DBUtility.LED.LedData.SendStrLS(27, 1, 10, vlm.CarPlate, vlm.CarPlate);

                                jsonledscreen = DBUtility.LED.LedData.SendStrLS(27, 2, 11, "欢迎光临", vlm.CarPlate);
                                jsonledvoic = DBUtility.LED.LedData.SendVoicStrLS(22, 12, vlm.CarPlate, "欢迎光临");
                                Gpio_dataItem.Gpio_dataItem1 ItemGpio = new Gpio_dataItem.Gpio_dataItem1() { action = "on", ionum = "io1" };

                                OpenRight.GetJson(ref responseText, jsonledbroadcast, jsonledscreen, jsonledvoic, ItemGpio);
                            }
                        }
                        else
                        {
                            // Unknown device: NoDev writes the reply text for that case.
                            OpenRight.NoDev(ref responseText);
                        }


                        // After every online event, whether or not the device was found, the
                        // default JSON is queued in ledContext for this camera id. Any earlier job
                        // is replaced. The camera's heartbeat delivers it once more than 8 seconds
                        // have passed.
                        OpenRight.GetGDQXDeafultJson(ref responseText2);
                        if (!Mac.TimerTaskLock.ledContext.ContainsKey(cam_id1))
                        {
                            Mac.TimerTaskLock.ledContext.Add(cam_id1, new DecLedJob(responseText2, cam_id1));
                        }
                        else
                        {
                            Mac.TimerTaskLock.ledContext[cam_id1] = new DecLedJob(responseText2, cam_id1);
                        }

                        #endregion
                        break;
                    case "offline":
                        #region 3.1.24 车辆离线数据
                        //cam_id 设备通道 ID 
                        //cam_ip 设备 IP
                        //startTime 时间戳
                        //vehicleType 车辆类型
                        //plateColor 车牌颜色，仅车牌识别相机上报
                        //plateNum 车牌识别摄像机。车牌号要上报utf8编码的，不能是gbk的，否则识别会乱码 
                        //picture 车辆大图 base64 编码(直接将 base64 加入请求体中，不用在前面添加 data:image/jpeg;base64,xxxx 的方式) 
                        //closeupPic 车辆特写图 base64 编码(直接将 base64 加入请求体中，不用在前面添加 data:image/jpeg;base64,xxxx 的方式)
                        //vdcType 1:请求图片 2:是不请求图片
                        //isWhitelist 是否白名单，1:是 0:不是
                        //trigerType 触发类型 chepai(普通车牌机触发)，swtri(语音软触发)，hwtrig(硬触发)，se
                        #region 判断离线时的车牌记录
                        string parkcode2 = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                        string cam_id2 = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                        if (!string.IsNullOrWhiteSpace(serialno) && string.IsNullOrWhiteSpace(cam_id2))
                        {
                            cam_id2 = serialno;
                            LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "设备序列号为空，打印offline-body:" + toStr1);
                        }
                        string cam_ip2 = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                        // Unlike the online branch, start_time here must be a numeric timestamp.
                        // Date text makes long.Parse throw and the request gets the error reply.
                        long startTime2 = long.Parse(context.Request.Form["start_time"].ToString());
                        string vehicle_type1 = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();

                        string plate_color1 = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                        string plate_num1 = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                        string picture1 = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                        string closeup_pic1 = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                        DateTime UploadTime2 = DBUtility.DateTimeUtil.TimeStampToDateTime(startTime2);
                        string vdc_type1 = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                        string is_whitelist1 = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                        string triger_type1 = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();

                        // Single lookup by camera id with no serial-number retry. An unknown
                        // device stores nothing but still gets the success reply below.
                        devModel2 = Mac.GetCache(cam_id2);
                        Model.tb_iocar_history vlm1 = new Model.tb_iocar_history();

                        string resultSaveBase64Pic2 = "";
                        string imgUrl2 = "";
                        if (devModel2 != null)
                        {
                            vlm1.DevID = devModel2.id;
                            vlm1.ioTime = UploadTime2;
                            vlm1.plate_color = plate_color1;
                            vlm1.is_whitelist = 2;
                            vlm1.nodeaddr = cam_ip2;
                            vlm1.car_color = "";

                            vlm1.CarPlate = plate_num1;
                            vlm1.nodeName = devModel2.cam_name;
                            vlm1.nodeaddr = devModel2.cam_name;
                            vlm1.isOnline = false;
                            double sl = (double)(new TimeSpan(DateTime.Now.Ticks - vlm1.ioTime.Ticks)).TotalMinutes;

                            Model.ElveDor.tb_iocar_dev devModel22 = new DAL.ElveDor.tb_iocar_dev(devModel2.DBName).GetModelByCache(devModel2.id, devModel2.DBName);
                            vlm1.nodeflag = devModel22.inout.ToString();

                            Model.tb_iocar_emp model = DAL.tb_iocar_emp.GetModel(plate_num1, devModel2.DBName);//取当前卡号的信息,在插入到出入记录表中

                            //离线记录，对stranger记录
                            var ramuuid1 = new Random();
                            // Next(100, 1000) returns 100 to 999, so this part of the id is always
                            // exactly three digits.
                            int ramuuid2 = ramuuid1.Next(100, 1000);//中间有100-1000的数字
                            long tsstr1 = 0; //时间戳

                            #region 离线记录，识别记录
                            if (model != null)
                            {
                                vlm1.EmpID = model.EmpID;
                                vlm1.Name = model.Name;
                                vlm1.Gonghao = model.Gonghao;
                                // Only these two exact category values change the whitelist flag
                                // (1 and 0). Any other category keeps the default 2.
                                if (model.chepaitype == "白名单")
                                {
                                    vlm1.is_whitelist = 1;
                                }
                                else if (model.chepaitype == "黑名单")
                                {
                                    vlm1.is_whitelist = 0;
                                }
                                // The id is the decimal concatenation of timestamp, random digits
                                // and EmpID, parsed back to a long. For example, timestamp 123456,
                                // random 457 and EmpID 12 give 12345645712. A concatenation longer
                                // than long.MaxValue makes long.Parse throw an OverflowException,
                                // and the request gets the error reply.
                                tsstr1 = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(vlm1.ioTime).ToString() + ramuuid2.ToString() + model.EmpID.ToString());
                                vlm1.WebSerId = tsstr1.ToString();


                                #region 将离线记录添加到特殊表，供需要用出入缴费使用 20230320
                                // Has its own try, so a failure here is only logged. The history
                                // record below is still written.
                                try
                                {
                                    double sl11 = (double)(new TimeSpan(DateTime.Now.Ticks - vlm1.ioTime.Ticks)).TotalHours;
                                    // inout 0 is handled as an entry lane. Only entries create a
                                    // row in t_carInOutBefore.
                                    if (devModel22.inout == 0)
                                    {//进
                                        var dal = new DAL.t_carInOutBefore(ECode);
                                        var modelR = dal.GetLastModel(plate_num1);
                                        // A new entry row is added when the plate has no earlier
                                        // row, or its inTime is in 2023 or later and earlier than
                                        // this event. The same applies when inTime is null but
                                        // outTime meets that test. A null date makes its
                                        // comparison false, so older or out-of-order offline
                                        // events add nothing.
                                        if (modelR == null || (modelR.inTime?.Year >= 2023 && vlm1.ioTime > modelR.inTime) || ((modelR.inTime == null) && modelR.outTime?.Year >= 2023 && vlm1.ioTime > modelR.outTime))
                                        {
                                            modelR = new Model.ElveDor.t_carInOutBefore();
                                            modelR.EmpID = model.EmpID;
                                            modelR.Name = model.Name;
                                            modelR.Gonghao = model.Gonghao;
                                            modelR.inID = tsstr1;
                                            modelR.inIDStr = tsstr1.ToString();
                                            modelR.inTime = vlm1.ioTime;
                                            modelR.inLaneId = devModel22.lane_code;
                                            modelR.parkingId = devModel22.park_code;
                                            modelR.plateNumber = plate_num1;
                                            modelR.cam_id_in = cam_id2;
                                            modelR.token = devModel2.token;
                                            modelR.addtime1 = DateTime.Now;
                                            modelR.ledVoicAfterJson = "";
                                            dal.Add(modelR);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), plate_num1 + "离线记录写入进出场缴费明细表异常:" + ex.Message + ex.StackTrace);
                                }
                                #endregion


                                // A known plate counts as passed and adjusts the park occupancy:
                                // +1 on an entry device, -1 otherwise.
                                vlm1.HasIn = 1;
                                DAL.ElveDorLocal.ParkCarDetail.SetPark(devModel2.DBName, devModel22.park_id, vlm1.CarPlate, UploadTime2, devModel22.inout == (int)InOutEnum.入场 ? 1 : -1);
                            }
                            else
                            {
                                // An unknown plate is stored as a stranger with EmpID -99 and a
                                // WebSerId without the EmpID suffix. HasIn is 0 and the occupancy
                                // count is left unchanged.
                                vlm1.EmpID = -99;
                                vlm1.Name = "陌生人";
                                vlm1.Gonghao = "Stranger";
                                tsstr1 = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(vlm1.ioTime).ToString() + ramuuid2.ToString());
                                vlm1.WebSerId = tsstr1.ToString();
                                vlm1.HasIn = 0;
                            }
                            if (picture1 != "")
                            {
                                picture1 = picture1.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                            }
                            // The picture is saved under the WebSerId built above, so the image
                            // and the history row share one key.
                            BLL.tb_iocar_history.Instance.SaveBase64Pic(vlm1.WebSerId, parkcode2, devModel2.id, picture1, devModel2.CustomCode, ref imgUrl2, ref resultSaveBase64Pic2);
                            vlm1.ImgUrl = imgUrl2;

                            DAL.ElveDor.tb_iocar_history DAL1 = new DAL.ElveDor.tb_iocar_history(devModel2.DBName);
                            DAL1.AddByWebSerId(vlm1);


                            #endregion
                        }

                        // The offline reply is always an empty success Root with empty gpio and
                        // rs485 lists, whether or not a device or plate was found.
                        root = new Model.ElveDorLocal.Gpio_dataItem.Root();
                        root.error_str = "";
                        root.error_num = 0;
                        root.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
                        root.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();

                        #endregion

                        #endregion
                        break;
                    default:
                        break;
                }
                #endregion

            }

            catch (Exception ex)
            {

                // Any failure in any branch ends here. The reply becomes a Root with error_num 1,
                // and both the exception and the raw body are logged.
                root = new Model.ElveDorLocal.Gpio_dataItem.Root();
                root.error_str = "处理异常";
                root.error_num = 1;
                root.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
                root.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
                LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "处理异常:" + ex.Message + ex.StackTrace);

                LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "ParkApi车辆信息上报" + toStr1);

            }
            finally
            {
                // Falls back to serializing root only when no text reply was produced. If root is
                // null as well, an empty body is sent.
                if (string.IsNullOrWhiteSpace(responseText) && root != null)
                {
                    responseText = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    if (Global.WriteDebugLog) LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "ParkApi-responseText0 : " + responseText);
                }
                else
                {
                    if (Global.WriteDebugLog) LogManage.WriteLogMitenix(AllLogType.ParkApi.ToString(), "ParkApi-responseText1 : " + responseText);
                }
                // Existing output and headers are discarded first, so only the CORS headers below
                // and the reply text reach the device.
                context.Response.Clear();
                context.Response.ClearHeaders();
                var origin = context.Request.Headers["Origin"];
                // Echoes the caller's Origin, or "*" when none was sent.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                var headers = context.Request.Headers["Access-Control-Request-Headers"];
                // Echoes the requested headers, or "*" when none were requested.
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                // The second Clear removes buffered body content only. The headers appended above
                // are kept.
                context.Response.Clear();
                context.Response.Write(responseText);
                // Ends the response after writing, so nothing else is added to the output.
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request rather than
        /// reuse one.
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
