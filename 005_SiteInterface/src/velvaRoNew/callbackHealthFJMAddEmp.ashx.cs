/*
 * Answers a device's face-recognition callback with a 健康码 verdict in the same way as
 * callbackHealthFJM, except that ValidFace_New is called with its flag set to true. The device key
 * comes from the query string, or from the JSON body when the query string has none, and the
 * cached device and the parsed BackInfo decide the reply. The reply's idCard and name are passed
 * through ReplaceWithSpecialChar before sending. Exceptions are logged, but the reply itself is
 * not. The finally block always sends CORS headers and the JSON, then ends the response.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Model.velvaRo;
namespace Site_Interface.velvaRoNew
{
    /// <summary>
    /// 健康码check
    /// </summary>
    public class callbackHealthFJMAddEmp : IHttpHandler
    {

        /// <summary>
        /// veri_back is created before the try block, so the error path and the finally block
        /// always serialize the same reply type.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";
            string responseText = "";
            string strbody = "";
            BackInfo back = null;
            EventInfo evt = null;
            EventBackInfoJKM veri_back = new EventBackInfoJKM((int)EnumEventCode.人脸识别事件);
            try
            {
                deviceKey = System.Web.HttpContext.Current.Request.QueryString["deviceKey"];
                string time = System.Web.HttpContext.Current.Request.QueryString["time"];
                string ip = System.Web.HttpContext.Current.Request.QueryString["ip"];
                string events = System.Web.HttpContext.Current.Request.QueryString["event"];

                // The body is read in full and decoded as UTF-8. Invalid JSON throws and produces
                // the red error reply.
                Stream requestStream = System.Web.HttpContext.Current.Request.InputStream;
                var bodyBytes = new byte[requestStream.Length];
                requestStream.Read(bodyBytes, 0, (int)requestStream.Length);
                strbody = Encoding.UTF8.GetString(bodyBytes);

                back = Newtonsoft.Json.JsonConvert.DeserializeObject<BackInfo>(strbody);
                evt = back.@event;
                // The query-string deviceKey takes priority, and the body's key is used only when
                // the query string has none.
                if (string.IsNullOrEmpty(deviceKey))
                {
                    deviceKey = back.deviceKey;
                }

                var ltpc = DAL.cache.GetCache(deviceKey);
                // A missing cache entry or a null event gives a red device-not-authorised reply
                // with isOpenRelay false.
                if (ltpc != null && evt != null)
                {
                    // Passing true here is what separates this endpoint from callbackHealthFJM,
                    // which passes false. Everything else in the call is the same.
                    BLL.velvaRo.JKMTools.ValidFace_New(ltpc, Global.interType, Global.HRServerPhotoPath, back,true, ref veri_back);
                }
                else
                {
                    veri_back.displayModColor = EnumColor.red.ToString();
                    veri_back.ttsModContent = string.Format("设备未授权");
                    veri_back.displayModContent = "设备未授权";
                    veri_back.isOpenRelay = false;
                }
                // An idCard of at least 15 characters goes through ReplaceWithSpecialChar with 3,
                // 3 and "x". Shorter values pass unchanged.
                if (!string.IsNullOrEmpty(veri_back.idCard) && veri_back.idCard.Length >= 15)
                {
                    veri_back.idCard = DBUtility.Util.ReplaceWithSpecialChar(veri_back.idCard, 3, 3, "x");
                }
                // Every name except an empty one or the stranger label goes through
                // ReplaceWithSpecialChar with 1, 0 and "x".
                if (!string.IsNullOrEmpty(veri_back.name) && veri_back.name != "陌生人")
                {
                    veri_back.name = DBUtility.Util.ReplaceWithSpecialChar(veri_back.name, 1, 0, "x");
                }
            }
            catch (Exception ex)
            {
                // The exception path sets the same red reply fields as the unauthorised path, but
                // uses an error message.
                veri_back.displayModColor = EnumColor.red.ToString();
                veri_back.ttsModContent = "验证异常";
                veri_back.displayModContent = "验证异常";
                veri_back.isOpenRelay = false;
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.callback.ToString(), (ex.Message + ex.StackTrace));
            }
            finally
            {
                // Unlike callbackHealthFJM, the reply is serialized without a log entry, so only
                // exceptions reach the log.
                responseText = Newtonsoft.Json.JsonConvert.SerializeObject(veri_back);

                // Output and headers are cleared first, then the request's Origin and requested
                // headers are echoed back, with "*" used when they are absent.
                context.Response.Clear();//清空流中内容 
                context.Response.ClearHeaders();
                var originHeader = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originHeader) ? "*" : originHeader);
                var requestHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(requestHeader) ? "*" : requestHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // The second Clear keeps the headers. End stops the request after the JSON has
                // been written.
                context.Response.Clear();//清空流中内容
                context.Response.Write(responseText);
                context.Response.End();//停止该页的执行
            }
        }
        /// <summary>
        /// Returning false makes ASP.NET use a new handler for every request.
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
