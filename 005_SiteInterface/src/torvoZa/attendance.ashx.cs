/*
 * Accepts a device's attendance report, stores a record for recognised people and always answers
 * with a JSON attendanceRet. The device is found in DAL.cache by the deviceKey query string. The
 * raw body is logged and parsed once as attendanceType to read model. Unless model is 2, the body
 * is parsed again as attendanceInfo, and its personId, base64 image and temperature go to
 * KqJLUpload.AddJL with the current server time. Unknown devices, model 2, and stranger or empty
 * personIds are acknowledged without a record, and the finally block writes the reply and CORS
 * headers on every path.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Model;
using static Model.AccessLog;
using BLL;
using System.IO;
using Model.torvoZa;

namespace Site_Interface.torvoZa
{
    /// <summary>
    /// attendance 的摘要说明
    /// </summary>
    public class attendance : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";
            #region 老接口
            string inputContent = "";
            attendanceRet attendanceRet = new attendanceRet();
            attendanceType attendanceType = new attendanceType();
            attendanceInfo attendanceInfo = new attendanceInfo();
            try

            {
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备唯一标识
                string time = HttpContext.Current.Request.QueryString["time"];//上报时间
                string ip = HttpContext.Current.Request.QueryString["ip"];//设备IP
                // int.Parse throws when the event parameter is missing or not a number, which
                // sends control to the catch before the body is read.
                int eventType = int.Parse(HttpContext.Current.Request.QueryString["event"]);//事件类型

                Stream inputStream = HttpContext.Current.Request.InputStream;
                // The whole body is read into a buffer sized by the stream length and decoded as
                // UTF-8, so the same text can be logged and deserialized twice.
                byte[] buffer = new byte[inputStream.Length];
                inputStream.Read(buffer, 0, (int)inputStream.Length);
                inputContent = System.Text.Encoding.UTF8.GetString(buffer);
                LogManage.WriteLog11("yf任务接口-attendance", inputContent);
                attendanceType = JsonConvert.DeserializeObject<attendanceType>(inputContent);
                //判断是否有效
                var machineCache = DAL.cache.GetCache(deviceKey);
                if (machineCache != null && attendanceInfo != null)
                {
                    DateTime nowtime = DateTime.Now;
                    string errorMsg = "";
                    if (attendanceType.model != 2)
                    {
                        attendanceInfo = JsonConvert.DeserializeObject<attendanceInfo>(inputContent);
                        // STRANGERBABY is the same sentinel personId the event handler treats as a
                        // stranger; such reports, like ones with no personId, are acknowledged but
                        // not stored.
                        if (attendanceInfo.personId != "STRANGERBABY" && !string.IsNullOrEmpty(attendanceInfo.personId))
                        {
                            KqJLUpload.AddJL(machineCache, attendanceInfo.personId,
                                attendanceInfo.base64, System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, attendanceInfo.temperature,
                                ref errorMsg);
                        }
                    }
                }
                // result and success are set only when the try block runs to the end, so after an
                // exception the reply carries attendanceRet's default values.
                attendanceRet.result = 1;
                attendanceRet.success = true;

            }
            catch (Exception ex)
            {
                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Concat(DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm")));
            }
            finally
            {
                responseData = JsonConvert.SerializeObject(attendanceRet);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var allowOrigin = context.Request.Headers["Origin"];
                // The request's Origin is echoed back, or "*" when none is sent, and the requested
                // headers are allowed in the same way.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(allowOrigin) ? "*" : allowOrigin);
                var allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseData);
                context.Response.End();
            }
            #endregion
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
