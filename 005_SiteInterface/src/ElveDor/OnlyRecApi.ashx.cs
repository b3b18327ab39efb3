/*
 * Receives form posts from plate-recognition cameras and branches on the type field: heartbeat,
 * online and offline. A heartbeat looks up the camera's device record through Mac.GetCache. It
 * answers with at most one pending command, taken first from the LED jobs kept in
 * Mac.TimerTaskLock and then from the GetCmd checks. An online or offline report builds a
 * tb_iocar_history record, matches the plate to an employee, saves the picture and stores the
 * record in the device's database. Online reports also adjust parking occupancy and queue an LED
 * job that a later heartbeat from the same camera returns. The finally block always writes either
 * the collected command text or a serialized Gpio_dataItem.Root.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Model;
using static Model.AccessLog;
using BLL;
using Model.ElveDor;
using Model.ElveDorLocal;
using DAL.ElveDorLocal;
using DAL;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using DBUtility;
using System.Web.SessionState;
using DAL.ElveDor;
using GetCmd = DAL.ElveDorLocal.GetCmd;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// OnlyRecApi 的摘要说明
    /// </summary>
    public class OnlyRecApi : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseText = "";
            string readbody = "";

            // Heartbeat and online requests leave this null, so their reply is whatever
            // responseText holds, possibly empty. Only offline and the error path fill it.
            Gpio_dataItem.Root wsresult = null;
            try
            {
                #region 处理

                string ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();

                if (Util.SiteAndAttendance == "3" | Util.SiteAndAttendance == "4")
                {
                    if (ECode == "ralsatia")
                    {
                        ECode = "E1001";
                    }
                }
                else
                {
                    ECode = "";
                }

                // A missing or unknown type falls through to the default branch and gets an empty
                // reply.
                string type = context.Request.Form["type"] == null ? "" : context.Request.Form["type"].ToString();

                // The raw body is kept only so the catch block can log what was received.
                Stream str = HttpContext.Current.Request.InputStream;
                byte[] read = new byte[str.Length];
                str.Read(read, 0, (int)str.Length);
                readbody = Encoding.UTF8.GetString(read);

                Model.ElveDor.tb_iocar_dev devmodel = new Model.ElveDor.tb_iocar_dev();
                string dev_id = "";
                string cam_id = "";
                string cam_ip = "";
                string cmdBody = "";
                string plate_color = "";
                string plate_num = "";
                string base64pic = "";
                string car_color = "";

                long start_time = 0;

                switch (type)
                {
                    case "heartbeat":
                        {
                            // Heartbeats identify the camera by cam_id. park_id and cam_ip only
                            // fill the template record below.
                            dev_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();

                            string cur_status = context.Request.Form["cur_status"] == null ? "" : context.Request.Form["cur_status"].ToString();
                            // The template holds the form's park_id, cam_id and cam_ip, the
                            // current time, produceType 0 and a fixed remark.
                            Model.ElveDor.tb_iocar_dev devM = new Model.ElveDor.tb_iocar_dev()
                            {
                                park_id = dev_id,
                                cam_id = cam_id,
                                cam_ip = cam_ip,
                                addtime = DateTime.Now,
                                produceType = 0,
                                remark = "自动增加",
                            };

                            // GetCache is asked for the device by cam_id together with that
                            // template. A null result skips all command handling, and the
                            // heartbeat gets an empty reply.
                            devmodel = DAL.ElveDorLocal.Mac.GetCache(cam_id, devM);

                            if (devmodel != null)
                            {
                                #region 发指令

                                // A job in ledJfContext is returned on the very next heartbeat and
                                // removed, so it is sent once. It takes precedence over
                                // ledContext.
                                if (DAL.ElveDorLocal.Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id))
                                {
                                    DecLedJob offJob = DAL.ElveDorLocal.Mac.TimerTaskLock.ledJfContext[cam_id];
                                    responseText = offJob.LedJson;
                                    DAL.ElveDorLocal.Mac.TimerTaskLock.ledJfContext.Remove(cam_id);
                                }
                                else if (DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                                {

                                    DecLedJob offJob = DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext[cam_id];
                                    // Jobs in ledContext are held back until more than 8 seconds
                                    // have passed since JobTime. For a job queued at second 10, a
                                    // heartbeat at second 18.5 releases and removes it, but one at
                                    // second 17 leaves it queued.
                                    double times = (new TimeSpan((DateTime.Now.Ticks - offJob.JobTime.Ticks))).TotalSeconds;
                                    if (times > 8)
                                    {
                                        responseText = offJob.LedJson;
                                        DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.Remove(cam_id);
                                    }
                                }

                                // Device commands are asked for only when no LED job was released,
                                // in a fixed order: open door, delete all plates, delete plate,
                                // add plate, update plate. The first call that returns non-blank
                                // text ends the chain, so one heartbeat carries at most one
                                // command and later kinds wait for following heartbeats.
                                if (responseText == "")
                                {

                                    // cmdBody is passed by reference through every call, so each
                                    // GetCmd method can write into it.
                                    GetCmd getcmd = new GetCmd(devmodel);
                                    responseText = getcmd.OpenDoor(ref cmdBody);
                                    if (string.IsNullOrWhiteSpace(responseText))
                                    {
                                        responseText = getcmd.DeleteAllChepai(ref cmdBody);
                                        if (string.IsNullOrWhiteSpace(responseText))
                                        {
                                            responseText = getcmd.DeleteChepai(ref cmdBody);
                                            if (string.IsNullOrWhiteSpace(responseText))
                                            {
                                                responseText = getcmd.AddChepai(ref cmdBody);
                                                if (string.IsNullOrWhiteSpace(responseText))
                                                {
                                                    responseText = getcmd.UpdateChepai(ref cmdBody);

                                                    string.IsNullOrWhiteSpace(responseText);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (responseText != "")
                                {

                                }
                                else
                                {
                                    // With no command to send, the device record is updated only
                                    // in the first ten seconds of every fifth minute. A heartbeat
                                    // at minute 15, second 7 qualifies; one at minute 16, or at
                                    // minute 15, second 12, does not. Server time is used, so
                                    // whether it fires depends on a heartbeat arriving inside that
                                    // window.
                                    if (DateTime.Now.Minute % 5 == 0 && DateTime.Now.Second < 10)
                                    {
                                        DAL.ElveDor.tb_iocar_dev devBLL = new DAL.ElveDor.tb_iocar_dev(devmodel.DBName);
                                        devBLL.Update("", cam_id, devmodel.DBName);
                                    }
                                }
                                #endregion
                            }
                            break;
                        }
                    case "online":
                        {
                            dev_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                            // start_time is required. A missing or non-numeric value throws, and
                            // the request is answered through the catch block with error_num 1.
                            start_time = long.Parse(context.Request.Form["start_time"].ToString());
                            string vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                            plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                            plate_num = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                            // picture may be absent. The empty string is still handed to
                            // SaveBase64Pic below.
                            base64pic = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                            string closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                            // The camera's timestamp is converted with TimeStampToDateTime and
                            // becomes the record's ioTime.
                            DateTime dtVehicle = DateTimeUtil.TimeStampToDateTime(start_time);
                            string vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                            string is_whitelist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                            string triger_type = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();

                            // Unlike heartbeat, this lookup passes no template. When it returns
                            // null, the report is answered through OpenRight.NoDev and no record
                            // is stored.
                            devmodel = DAL.ElveDorLocal.Mac.GetCache(cam_id);
                            string PlateGuidFront = "";

                            Model.tb_iocar_history ioM = new Model.tb_iocar_history();
                            string ImgName = "";
                            string ImgUrl = "";
                            if (devmodel != null)
                            {

                                ioM.DevID = devmodel.id;
                                ioM.ioTime = dtVehicle;
                                ioM.plate_color = plate_color;
                                ioM.is_whitelist = 2;// 未知
                                       ioM.nodeaddr = cam_ip;
                                ioM.car_color = car_color;

                                ioM.CarPlate = plate_num;
                                ioM.nodeName = devmodel.cam_name;

                                ioM.nodeaddr = devmodel.cam_name;
                                ioM.isOnline = true;

                                double times = (new TimeSpan((DateTime.Now.Ticks - ioM.ioTime.Ticks))).TotalMinutes;
                                {
                                    // The device is fetched again through GetModelByCache on its
                                    // own database. Its inout value becomes nodeflag and also sets
                                    // the direction of the occupancy change below.
                                    Model.ElveDor.tb_iocar_dev devModel2 = new DAL.ElveDor.tb_iocar_dev(devmodel.DBName).GetModelByCache(devmodel.id, devmodel.DBName);
                                    ioM.nodeflag = devModel2.inout.ToString();

                                    #region 判断车牌及卡号
                                    // The plate number is the lookup key for tb_iocar_emp. Without
                                    // a match, the record is filed as a stranger with EmpID -99.
                                    Model.tb_iocar_emp card = DAL.tb_iocar_emp.GetModel(plate_num, devmodel.DBName);
                                    if (card != null)
                                    {
                                        ioM.EmpID = card.EmpID;
                                        ioM.Name = card.Name;
                                        ioM.Gonghao = card.Gonghao;
                                    }
                                    else
                                    {
                                        ioM.EmpID = -99;
                                        ioM.Name = "陌生人";
                                        ioM.Gonghao = "Stranger";
                                    }
                                    #endregion

                                    int randnum = new Random().Next(100, 1000);

                                    // WebSerId is the timestamp of ioTime followed by a random
                                    // number from 100 to 999. For example, timestamp 1000 with 456
                                    // gives 1000456.
                                    long thisnewid = long.Parse(DateTimeUtil.DateTimeToTimeStamp(ioM.ioTime) + randnum.ToString());

                                    ioM.WebSerId = thisnewid.ToString();

                                    if (base64pic != "")
                                    {
                                        // The picture arrives in a URL-safe Base64 form. '-', '_'
                                        // and '.' are mapped back to '+', '/' and '=', so "ab-_.."
                                        // becomes "ab+/==".
                                        base64pic = base64pic.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                    }

                                    // SaveBase64Pic is given WebSerId, the form's park_id, the
                                    // device id and CustomCode, and fills ImgUrl and ImgName
                                    // through the ref arguments. Only ImgUrl is copied onto the
                                    // record.
                                    BLL.tb_iocar_history.Instance.SaveBase64Pic(ioM.WebSerId, dev_id
                                        , devmodel.id, base64pic
                                        , devmodel.CustomCode
                                        , ref ImgUrl
                                        , ref ImgName);

                                    ioM.ImgUrl = ImgUrl;
                                    DAL.ElveDor.tb_iocar_history ioBLL = new DAL.ElveDor.tb_iocar_history(devmodel.DBName);
                                    // The record is written through a history instance bound to
                                    // the device's own DBName.
                                    ioBLL.AddByWebSerId(ioM);

                                    // Lot occupancy is then adjusted for this plate and time.
                                    // inout 0 passes +1, and any other inout passes -1.
                                    DAL.ElveDorLocal.ParkCarDetail.SetPark(devmodel.DBName
                                        , devModel2.park_id
                                        , ioM.CarPlate
                                        , ioM.ioTime
                                        , devModel2.inout == 0 ? 1 : -1
                                        );
                                }
                            }
                            else
                            {
                                OpenRight.NoDev(ref responseText);
                            }

                            #region  指令发送

                            // The LED job for this camera is recorded even when the device was
                            // unknown, replacing any older job. A heartbeat releases it once it is
                            // more than 8 seconds old.
                            if (DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.ContainsKey(cam_id))
                            {
                                DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext[cam_id] = new DecLedJob(PlateGuidFront, cam_id);
                            }
                            else
                            {
                                DAL.ElveDorLocal.Mac.TimerTaskLock.ledContext.Add(cam_id, new DecLedJob(PlateGuidFront, cam_id));
                            }
                            #endregion
                            break;
                        }
                    case "offline":
                        {

                            dev_id = context.Request.Form["park_id"] == null ? "" : context.Request.Form["park_id"].ToString();
                            cam_id = context.Request.Form["cam_id"] == null ? "" : context.Request.Form["cam_id"].ToString();
                            cam_ip = context.Request.Form["cam_ip"] == null ? "" : context.Request.Form["cam_ip"].ToString();
                            // As in online, start_time must be present and numeric, or the request
                            // falls into the catch path.
                            start_time = long.Parse(context.Request.Form["start_time"].ToString());
                            string vehicle_type = context.Request.Form["vehicle_type"] == null ? "" : context.Request.Form["vehicle_type"].ToString();
                            plate_color = context.Request.Form["plate_color"] == null ? "" : context.Request.Form["plate_color"].ToString();
                            plate_num = context.Request.Form["plate_num"] == null ? "" : context.Request.Form["plate_num"].ToString();
                            base64pic = context.Request.Form["picture"] == null ? "" : context.Request.Form["picture"].ToString();
                            string closeup_pic = context.Request.Form["closeup_pic"] == null ? "" : context.Request.Form["closeup_pic"].ToString();
                            DateTime dtVehicle = DateTimeUtil.TimeStampToDateTime(start_time);
                            string vdc_type = context.Request.Form["vdc_type"] == null ? "" : context.Request.Form["vdc_type"].ToString();
                            string is_whitelist = context.Request.Form["is_whitelist"] == null ? "" : context.Request.Form["is_whitelist"].ToString();
                            string triger_type = context.Request.Form["triger_type"] == null ? "" : context.Request.Form["triger_type"].ToString();

                            devmodel = DAL.ElveDorLocal.Mac.GetCache(cam_id);

                            Model.tb_iocar_history ioM = new Model.tb_iocar_history();
                            string ImgName = "";
                            string ImgUrl = "";
                            if (devmodel != null)
                            {
                                ioM.DevID = devmodel.id;
                                ioM.ioTime = dtVehicle;
                                ioM.plate_color = plate_color;
                                ioM.is_whitelist = 2;// 未知
                                ioM.nodeaddr = cam_ip;
                                ioM.car_color = car_color;

                                ioM.CarPlate = plate_num;
                                ioM.nodeName = devmodel.cam_name;

                                ioM.nodeaddr = devmodel.cam_name;
                                // Offline reports are stored with isOnline false. Unlike online
                                // ones, they do not touch parking occupancy or the LED jobs.
                                ioM.isOnline = false;

                                double times = (new TimeSpan((DateTime.Now.Ticks - ioM.ioTime.Ticks))).TotalMinutes;
                                {
                                    Model.ElveDor.tb_iocar_dev devModel2 = new DAL.ElveDor.tb_iocar_dev(devmodel.DBName).GetModelByCache(devmodel.id, devmodel.DBName);
                                    ioM.nodeflag = devModel2.inout.ToString();

                                    int randnum = new Random().Next(100, 1000);
                                    long thisnewid = 0;
                                    #region 判断车牌及卡号
                                    // This is the same plate lookup as online, but here the match
                                    // also decides is_whitelist and the shape of WebSerId.
                                    Model.tb_iocar_emp card = DAL.tb_iocar_emp.GetModel(plate_num, devmodel.DBName);
                                    if (card != null)
                                    {
                                        ioM.EmpID = card.EmpID;
                                        ioM.Name = card.Name;
                                        ioM.Gonghao = card.Gonghao;
                                        // The employee's chepaitype sets is_whitelist: "白名单" gives
                                        // 1, "黑名单" gives 0, and any other value keeps the 2 set
                                        // above.
                                        if (card.chepaitype == "白名单")
                                        {
                                            ioM.is_whitelist = 1;
                                        }
                                        else if (card.chepaitype == "黑名单")
                                        {
                                            ioM.is_whitelist = 0;
                                        }

                                        // For a matched employee, the EmpID is appended as well.
                                        // Timestamp 1000, random 456 and EmpID 7 give 10004567.
                                        // Strangers get only the timestamp plus the random number.
                                        thisnewid = long.Parse(DateTimeUtil.DateTimeToTimeStamp(ioM.ioTime) + randnum.ToString() + card.EmpID.ToString());

                                        ioM.WebSerId = thisnewid.ToString();

                                    }
                                    else
                                    {
                                        ioM.EmpID = -99;
                                        ioM.Name = "陌生人";
                                        ioM.Gonghao = "Stranger";

                                        thisnewid = long.Parse(DateTimeUtil.DateTimeToTimeStamp(ioM.ioTime) + randnum.ToString());

                                        ioM.WebSerId = thisnewid.ToString();

                                    }
                                    #endregion
                                    if (base64pic != "")
                                    {
                                        base64pic = base64pic.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                                    }
                                    // Picture handling is the same as for online reports, and the
                                    // stored record carries the returned ImgUrl.
                                    BLL.tb_iocar_history.Instance.SaveBase64Pic(ioM.WebSerId
                                        , dev_id
                                        , devmodel.id, base64pic
                                        , devmodel.CustomCode
                                        , ref ImgUrl
                                        , ref ImgName);

                                    ioM.ImgUrl = ImgUrl;
                                    DAL.ElveDor.tb_iocar_history ioBLL = new DAL.ElveDor.tb_iocar_history(devmodel.DBName);
                                    ioBLL.AddByWebSerId(ioM);
                                }
                            }
                            // Offline always answers with error_num 0 and empty gpio_data and
                            // rs485_data lists, whether or not the device was known.
                            wsresult = new Gpio_dataItem.Root();
                            wsresult.error_str = "";
                            wsresult.error_num = 0;
                            wsresult.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                            wsresult.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including a bad start_time, replaces the reply with error_num 1.
                // The exception and the raw body are both logged.
                wsresult = new Gpio_dataItem.Root();
                wsresult.error_str = "处理异常";
                wsresult.error_num = 1;
                wsresult.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                wsresult.rs485_data = new List<Gpio_dataItem.rs485_data1>();

                BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi车辆信息上报" + readbody);
            }
            finally
            {

                // Text already produced by a branch wins; serialized wsresult is used only when
                // nothing was written. As a result, a heartbeat with nothing pending and an online
                // report for a known device both reply with an empty body.
                if (string.IsNullOrWhiteSpace(responseText) && wsresult != null)
                {
                    responseText = JsonConvert.SerializeObject(wsresult);
                    if (Global.WriteDebugLog) BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi-responseText0 : " + responseText);
                }
                else if (Global.WriteDebugLog)
                {
                    BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi-responseText1 : " + responseText);
                }

                // Headers are rebuilt with the caller's Origin and requested headers echoed back,
                // or * when absent, before the text is written and the response ended.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string Origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(Origin) ? "*" : Origin);
                string Headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(Headers) ? "*" : Headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseText);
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
