/*
 * Receives a device's pass-event callback and resolves the device from the query string or the
 * JSON body. The check itself is left to JKMTools.ValidFace with the HealthZT type, which fills
 * the reply through ref. An unknown device or a missing event gets a red '设备未授权' reply. Afterwards
 * the ID number and name are masked, and the finally block logs and writes the serialized reply
 * with CORS headers, so the device always receives a JSON decision.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using BLL.velvaRo;
using Model;
using Model.velvaRo;
using BLL;
using DBUtility;
using static Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// callback 的摘要说明
    /// </summary>
    public class callbackHealthZT : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string result = "";
            // Declared outside the try so the final log line can name the device even after an
            // exception.
            string deviceKey = "";
            string requestString = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            EventBackInfoJKM eventBackInfo = new EventBackInfoJKM(3);
            try
            {
                deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备编号
                string time = HttpContext.Current.Request.QueryString["time"];//本次推送时间（精确到毫秒）
                string ip = HttpContext.Current.Request.QueryString["ip"]; //设备IP 或外网推送地址
                string _event = HttpContext.Current.Request.QueryString["event"];//事件 如验证、呼叫、消防等
                using (Stream stream = HttpContext.Current.Request.InputStream)
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    requestString = System.Text.Encoding.UTF8.GetString(bytes);
                    // The raw body is logged before parsing, so malformed requests are still
                    // recorded; at this point deviceKey holds only the query-string value.
                    LogManage.WriteLog11(AllLogType.Jkm.ToString(),string.Format("健康码开始-callbackHealthFJM-{0}:{1}", deviceKey, requestString));
                    backInfo = JsonConvert.DeserializeObject<BackInfo>(requestString);
                    eventInfo = backInfo.@event;
                    if (string.IsNullOrEmpty(deviceKey))
                    {
                        deviceKey = backInfo.deviceKey;
                    }
                }
                LTPCache model = DAL.cache.GetCache(deviceKey);
                if (model != null && eventInfo != null)
                {
                    #region 成功处理

            
                    // ValidFace receives the device, check type, interface type, photo path and
                    // both parsed objects, and writes its decision into eventBackInfo by ref.
                    BLL.velvaRo.JKMTools.ValidFace(model, BLL.velvaRo.JKMType.HealthZT, Global.interType ,Global.HRServerPhotoPath, backInfo, eventInfo, ref eventBackInfo);
                 
                    #endregion
                }
                else
                {
                    eventBackInfo.displayModColor = EnumColor.红色.ToString();
                    eventBackInfo.ttsModContent = string.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;
                }
                // ID numbers of 15 or more characters are masked, and names other than 陌生人 are
                // masked; shorter IDs pass through unchanged.
                if (!string.IsNullOrEmpty(eventBackInfo.idCard) && eventBackInfo.idCard.Length >= 15)
                {
                    eventBackInfo.idCard = Util.ReplaceWithSpecialChar(eventBackInfo.idCard, 3, 3, "x");
                }
                if (!string.IsNullOrEmpty(eventBackInfo.name) && eventBackInfo.name != "陌生人")
                {
                    eventBackInfo.name = Util.ReplaceWithSpecialChar(eventBackInfo.name, 1, 0, "x");
                }

            }
            catch (Exception ex)
            {
                #region 异常信息
                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                // The exception message and stack trace go to the Jkm log, and the device gets a
                // red '验证异常' reply with the relay shut.
                BLL.LogManage.WriteLog11(AllLogType.Jkm.ToString(), ex.Message + ex.StackTrace);
                #endregion
            }
            finally
            {
                result = JsonConvert.SerializeObject(eventBackInfo);
                // The serialized reply is logged with the device key before it is written.
                BLL.LogManage.WriteLog11(AllLogType.Jkm.ToString(), string.Format("健康码-callbackHealthFJM-{0}:{1}", deviceKey, result));
                context.Response.Clear();
                context.Response.ClearHeaders();
                var origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);

                var headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                context.Response.Write(result);
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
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
