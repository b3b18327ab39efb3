/*
 * Handles face-check callbacks. It logs the raw body with the device key and parses it into
 * BackInfo. It then resolves the per-device cache (query key first, then the key in the body) and
 * lets JKMTools.ValidFaceFK_New fill the EventBackInfoJKM reply by reference. Before the reply
 * leaves, the idCard and name fields are rewritten through Util.ReplaceWithSpecialChar, so both
 * the finally log line and the response carry the rewritten values. Unknown devices and exceptions
 * become refusals, and the finally block always logs and returns the serialized reply with CORS
 * headers.
 */
using BLL;
using BLL.velvaRo;
using DAL;
using DBUtility;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.velvaRoNew
{
    /// <summary>
    /// 福建免费健康码接口
    /// </summary>
    public class callbackHealthFJMFK : IHttpHandler
    {

        public void ProcessRequest (HttpContext context)
        {
            string deviceKey = "";//设备号
            string duijiecuuceesibaogao = "";//返回给客户端的信息
            string data = "";//返回给客户端的信息
            BackInfo backInfo = null;
            EventInfo eventInfo = null;//事件信息
            // Created before the try so the catch and finally blocks always have a reply to fill
            // and serialize.
            EventBackInfoJKM eventBackInfo = new EventBackInfoJKM((int)JKMType.FJHealthFK);//
            try
            {
                deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string _event = HttpContext.Current.Request.QueryString["event"];
                Stream stream = HttpContext.Current.Request.InputStream;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                data = Encoding.UTF8.GetString(buffer);
                // The raw body is logged before parsing, so a body that fails to parse still
                // leaves a log line.
                LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), $"健康码开始-callbackHealthFJMNew-{deviceKey}:{data}");

                backInfo = JsonConvert.DeserializeObject<BackInfo>(data);
                // Read before the device key fallback, so a body that deserializes to null throws
                // here and ends in the catch block.
                eventInfo = backInfo.@event;
                if (String.IsNullOrEmpty(deviceKey))
                    deviceKey = backInfo.deviceKey;
                LTPCache Cache = DAL.cache.GetCache(deviceKey);
                if (Cache != null && eventInfo != null)
                {
                    // All validation happens in ValidFaceFK_New, which writes the decision and the
                    // person fields into eventBackInfo by ref.
                    JKMTools.ValidFaceFK_New(Cache, Global.interType, Global.HRServerPhotoPath, backInfo, eventInfo, ref eventBackInfo);
                }
                else
                {
                    eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                    eventBackInfo.ttsModContent = String.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;
                }
                //二代身份证读卡
                if (!String.IsNullOrEmpty(eventBackInfo.idCard) && eventBackInfo.idCard.Length >= 15)
                    eventBackInfo.idCard = Util.ReplaceWithSpecialChar(eventBackInfo.idCard,3,3,"x");
                // Both rewrites run after validation and only when the try completes. idCard
                // values shorter than 15 characters are left as they are. ReplaceWithSpecialChar
                // gets 3, 3 for the card and 1, 0 for the name, with x as the filler. The 陌生人
                // label is skipped, so it is returned unchanged.
                if(!String.IsNullOrEmpty(eventBackInfo.name) && eventBackInfo.name != "陌生人")
                    eventBackInfo.name = Util.ReplaceWithSpecialChar(eventBackInfo.name, 1, 0, "x");
            }
            catch (Exception ex)
            {
                // An exception becomes a 验证异常 refusal, and its message and stack trace are logged.
                // The field rewrites above are skipped on this path.
                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), ex.Message + ex.StackTrace);
            }
            finally
            {
                // The outgoing JSON is logged with the device key before being sent, so each reply
                // leaves a log line.
                data = JsonConvert.SerializeObject(eventBackInfo);
                LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), $"健康码-callbackHealthFJMNew-{deviceKey}:{data}");
                context.Response.Clear();
                context.Response.ClearHeaders();
                //获取请求头中的Origin，动态设置该请求头
                string origin = context.Request.Headers["Origin"];
                // Origin and the requested headers are echoed back, or * when they are absent.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                //允许的请求头  
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                //允许的请求方法  
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                //输出返回结果  
                context.Response.Clear();
                // The preceding Clear removes only body output, so the headers survive and the
                // JSON is the whole body.
                context.Response.Write(data);
                context.Response.End();
            }
        }
        /// <summary>
        /// False makes ASP.NET create a new handler instance per request.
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
