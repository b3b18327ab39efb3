/*
 * Answers a device's HTTP callback with a JSON verdict, using JKMTools.ValidFaceFK for the check.
 * The body is parsed into BackInfo, and the device key comes from the query string or else from
 * the body. A known device with an event gets its reply from ValidFaceFK; otherwise a red 设备未授权
 * reply is built. The ID number and name are passed through ReplaceWithSpecialChar. The finally
 * block serializes the reply, adds CORS headers and ends the response; only exceptions are logged.
 */
using BLL;
using BLL.velvaRo;
using DAL;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
using AllLogType = Model.AccessLog.AllLogType;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// 对接烽火台健康码-router
    /// </summary>
    public class callbackHealthFJMFK : IHttpHandler
    {

        /// <summary>
        /// Every exit goes through the finally block, which writes ebi as JSON.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";
            string backResult = "";
            string postStr = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            // Allocated before the try so the catch and finally blocks can always use it.
            EventBackInfoJKM ebi = new EventBackInfoJKM();
            try
            {
                #region 参数获取
                //设备唯一标识
                deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                //时间
                string time = HttpContext.Current.Request.QueryString["time"];
                //ip地址
                string ip = HttpContext.Current.Request.QueryString["ip"];
                //事件结构体
                string eventstr = HttpContext.Current.Request.QueryString["event"];
                //事件结构体
                Stream stream = HttpContext.Current.Request.InputStream;
                // The buffer is sized to the full body length and filled in a single read.
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);
                postStr = Encoding.UTF8.GetString(postBytes);
                // An empty body yields null and makes the next line throw, and invalid JSON throws
                // here; both paths produce the 验证异常 reply.
                backInfo = JsonConvert.DeserializeObject<BackInfo>(postStr);
                eventInfo = backInfo.@event;
                // A query-string deviceKey takes precedence, and the body value is only a
                // fallback.
                if (string.IsNullOrEmpty(deviceKey))
                    deviceKey = backInfo.deviceKey;
                #endregion 参数获取

                // A null entry means the device is not registered and leads to 设备未授权.
                LTPCache cache = DAL.cache.GetCache(deviceKey);
                if (cache != null && eventInfo != null)
                    JKMTools.ValidFaceFK(cache, JKMType.Cookie, Global.interType, Global.HRServerPhotoPath, backInfo, eventInfo, ref ebi);
                else
                {
                    ebi.displayModColor = EnumColor.red.ToString();
                    ebi.ttsModContent = $"设备未授权";
                    ebi.displayModContent = $"设备未授权";
                    ebi.isOpenRelay = false;
                }
                // Only ID values of 15 or more characters are passed through
                // ReplaceWithSpecialChar with 3, 3 and "x".
                if (!string.IsNullOrEmpty(ebi.idCard) && ebi.idCard.Length >= 15)
                {
                    ebi.idCard = DBUtility.Util.ReplaceWithSpecialChar(ebi.idCard, 3, 3, "x");
                }
                // The 陌生人 name is left alone, and other non-empty names go through
                // ReplaceWithSpecialChar with 1, 0 and "x".
                if (!string.IsNullOrEmpty(ebi.name) && ebi.name != "陌生人")
                {
                    ebi.name = DBUtility.Util.ReplaceWithSpecialChar(ebi.name, 1, 0, "x");
                }
            }
            catch (Exception ex)
            {
                // Any failure forces a red reply with isOpenRelay false, while other fields
                // already placed on ebi remain.
                ebi.displayModColor = EnumColor.red.ToString();
                ebi.ttsModContent = $"验证异常";
                ebi.displayModContent = $"验证异常";
                ebi.isOpenRelay = false;
                // This is the only log this handler writes.
                LogManage.WriteLog11(AllLogType.TimeAccessLog.ToString(), ex.Message + ex.StackTrace);
            }
            finally
            {
                //共用
                backResult = JsonConvert.SerializeObject(ebi);

                // Clearing removes earlier output and headers before the CORS headers and JSON are
                // written.
                context.Response.Clear();
                context.Response.ClearHeaders();
                // The caller's Origin and requested headers are echoed back, or * when absent, so
                // a browser on any origin can read the reply.
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin",
                    string.IsNullOrEmpty(origin) ? "*" : origin);
                string allowheaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers",
                    string.IsNullOrEmpty(allowheaders) ? "*" : allowheaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(backResult);
                // End sends the buffered JSON and halts further processing.
                context.Response.End();
            }
        }



        /// <summary>
        /// Returning false means a fresh handler instance serves each request.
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
