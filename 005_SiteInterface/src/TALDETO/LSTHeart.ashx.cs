/*
 * Handles a device heartbeat posted as the form fields device_name, serialno and ipaddr, using the
 * serial number as the camera id. It looks up the device through Mac.GetCache with a default row
 * built from these fields. When a device is returned, it takes any due LED job for that serial
 * number out of the shared ledJfContext or ledContext dictionaries, which other requests fill. The
 * body written back is always a fixed Response_AlarmInfoPlate JSON, unless an exception sends the
 * error root from the catch instead.
 */
using BLL;
using DAL;
using DAL.ElveDorLocal;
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
    /// LSTHeart 的摘要说明
    /// </summary>
    public class LSTHeart : IHttpHandler
    {
        /// <summary>
        /// Everything runs inside one try, and the finally block writes the reply and CORS headers
        /// whatever happens.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string str = string.Empty;
            Model.ElveDorLocal.Gpio_dataItem.Root root = null;
            string postData = string.Empty;
            try
            {
                var ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                // As in LSTApi, ECode keeps its value only when SiteAndAttendance is "3" or "4".
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")
                {
                    if (ECode == "ralsatia") { ECode = "E1001"; }
                }
                else
                {
                    ECode = "";
                }

                var type = context.Request.Form["type"] == null ? "" : context.Request.Form["type"].ToString();

                // The raw body is read only so it can be logged.
                System.IO.Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                postData = Encoding.UTF8.GetString(b);

                Model.ElveDor.tb_iocar_dev dev = new Model.ElveDor.tb_iocar_dev();
                LogManage.WriteLogLST(AccessLog.AllLogType.DataReport.ToString(), "WebApi车辆信息上报body:" + postData);
                string serialno = ""; string ipaddr = ""; string device_name = "";

                device_name = context.Request.Form["device_name"] == null ? "" : context.Request.Form["device_name"].ToString();
                serialno = context.Request.Form["serialno"] == null ? "" : context.Request.Form["serialno"].ToString();
                ipaddr = context.Request.Form["ipaddr"] == null ? "" : context.Request.Form["ipaddr"].ToString();
                var dev1 = new Model.ElveDor.tb_iocar_dev();
                // park_id is left blank and the serial number is used as the camera id. Jobs
                // queued under a cam_id therefore meet this heartbeat only when the two values are
                // equal.
                dev1.park_id = ""; dev1.cam_name = device_name; dev1.cam_id = serialno; dev1.cam_ip = ipaddr;
                dev1.addtime = DateTime.Now;
                dev1.produceType = 0;
                dev1.remark = "自动增加";
               dev = Mac.GetCache(serialno, dev1);
                if (dev != null)
                {
                    // Pending jobs are handled as in LSTApi. A ledJfContext entry is removed at
                    // once, while a ledContext entry is removed only once it is more than 8
                    // seconds old (kept at 5 seconds, removed at 9).
                    if (Mac.TimerTaskLock.ledJfContext.ContainsKey(serialno))
                    {
                        var ledLock = Mac.TimerTaskLock.ledJfContext[serialno];
                        str = ledLock.LedJson;
                        Mac.TimerTaskLock.ledJfContext.Remove(serialno);
                    }
                    else if (Mac.TimerTaskLock.ledContext.ContainsKey(serialno))
                    {
                        var ledLock = Mac.TimerTaskLock.ledContext[serialno];
                        var diffSec = (new TimeSpan(DateTime.Now.Ticks - ledLock.JobTime.Ticks)).TotalSeconds;
                        if (diffSec > 8)
                        {
                            str = ledLock.LedJson;
                            Mac.TimerTaskLock.ledContext.Remove(serialno);
                        }
                    }
                }
                OpenDev.Root root1 = new OpenDev.Root();
                root1.Response_AlarmInfoPlate = new OpenDev.Response_AlarmInfoPlate();
                root1.Response_AlarmInfoPlate.info = "ok";
                root1.Response_AlarmInfoPlate.is_pay = "true";
                root1.Response_AlarmInfoPlate.content = "";
                root1.Response_AlarmInfoPlate.serialData = new List<OpenDev.SerialDataItem>();
                root1.Response_AlarmInfoPlate.serialData.Add(new OpenDev.SerialDataItem() { serialChannel = 0, data = "QUFBQQ==", dataLen = 4 });
                root1.Response_AlarmInfoPlate.serialData.Add(new OpenDev.SerialDataItem() { serialChannel = 1, data = "QUFBQQ==", dataLen = 4 });

                str = JsonConvert.SerializeObject(root1);
                // The reply sent is this literal: info ok plus two serial-channel entries,
                // channels 0 and 1, each carrying a 3-byte payload given as base64.
                str = "{\"Response_AlarmInfoPlate\":{\"info\":\"ok\",\"serialData\":[{\"serialChannel\":0,\"data\":\"5LiA55u055eb\",\"dataLen\":3},{\"serialChannel\":1,\"data\":\"5LiA55u055eb\",\"dataLen\":3}]}}";
            }
            catch (Exception ex)
            {
                // Only an exception leaves root set. The serialized error root (error_num 1) is
                // sent only if str is still blank.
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
                if (string.IsNullOrWhiteSpace(str) && root != null)
                {
                    str = JsonConvert.SerializeObject(root);
                    // Response text is logged only when Global.WriteDebugLog is on, whereas LSTApi
                    // always logs it.
                    if (Global.WriteDebugLog)
                    {
                        LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "ParkApi-responseText0 : " + str);
                    }
                }
                else
                {
                    if (Global.WriteDebugLog)
                    {
                        LogManage.WriteLogLST(Model.AccessLog.AllLogType.UnReg.ToString(), "ParkApi-responseText1 : " + str);
                    }
                }
                context.Response.Clear();
                context.Response.ClearHeaders();
                // Uses the same CORS handling as LSTApi: the Origin and requested headers are
                // echoed back, or * is sent when they are absent.
                var originString = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin",
                    string.IsNullOrEmpty(originString) ? "*" : originString);
                var methodString = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers",
                    string.IsNullOrEmpty(methodString) ? "*" : methodString);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(str);
                context.Response.End();
            }
        }

        /// <summary>
        /// A new handler instance serves each request.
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
