/*
 * Answers a device's clock-in event callback with a verdict on the 打卡次数限制 event. The posted JSON
 * is parsed into BackInfo. The device key comes from the body, or from the request if the body has
 * none, and the device is looked up in a cache. If both the device and the event are present,
 * ValidFaceTimeLimit fills the reply by ref. Otherwise a rejection message is set. The finally
 * block always serializes the reply, logs it, sets CORS headers and ends the response.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Model.velvaRo;
namespace Site_Interface.velvaRoNew
{
    /// <summary>
    /// 打卡次数限制
    /// </summary>
    public class callbackDKLimit : IHttpHandler
    {

        /// <summary>
        /// veri_back is created before the try block, so the catch and finally blocks always have a
        /// reply object to fill and send.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";
            string responseText = "";
            string strbody = "";
            BackInfo back = null;
            EventInfo evt = null;
            // These are fixed values that parse to 0 and 1. They are passed to ValidFaceTimeLimit
            // as the type and time limits.
            string tType = "0";
            string timeVal = "1";
            EventBackInfo_E8 veri_back = new EventBackInfo_E8((int)EnumEventCode.打卡次数限制);
            try
            {
                // The request's deviceKey is used only when the body carries none.
                string deviceKey_ = System.Web.HttpContext.Current.Request["deviceKey"];
                int tType_int = 0;
                int timeVal_int = 0;
                if (!string.IsNullOrWhiteSpace(tType) && !string.IsNullOrWhiteSpace(timeVal))
                {
                    if (int.TryParse(tType, out tType_int) && int.TryParse(timeVal, out timeVal_int))
                    {
                        Stream requestStream = System.Web.HttpContext.Current.Request.InputStream;
                        var bodyBytes = new byte[requestStream.Length];
                        requestStream.Read(bodyBytes, 0, (int)requestStream.Length);
                        strbody = Encoding.UTF8.GetString(bodyBytes);

                        // deviceKey is still empty at this point, so this log line shows only the
                        // body.
                        BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.callback.ToString(), string.Format("打卡次数限制-callbackDKLimit-{0}:{1}", deviceKey, strbody));


                        back = Newtonsoft.Json.JsonConvert.DeserializeObject<BackInfo>(strbody);
                        evt = back.@event;
                        // The body's key is trimmed, and a null key becomes empty before the
                        // fallback check.
                        deviceKey = (back.deviceKey ?? "").Trim();
                        if (string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(deviceKey_))
                        {
                            deviceKey = deviceKey_;
                        }
                        var ltpc = DAL.cache.GetCache(deviceKey);
                        // Both a cached device entry and a non-null event are required. If either
                        // is missing, the reply is a device-not-authorised message.
                        if (ltpc != null && evt != null)
                        {
                            // ValidFaceTimeLimit receives the limits, the event and the raw body,
                            // and writes its verdict into veri_back through ref.
                            BLL.velvaRo.EmpDKLimit.ValidFaceTimeLimit(ltpc, tType_int, timeVal_int, evt, strbody, ref veri_back);
                        }
                        else
                        {
                            // Every rejection path, including the exception path, sets isOpenRelay
                            // to 2 together with a speech text and a display text.
                            veri_back.ttsModContent = string.Format("设备未授权");
                            veri_back.displayModContent = "设备未授权";
                            veri_back.isOpenRelay = 2;
                        }
                    }
                    else
                    {
                        veri_back.ttsModContent = string.Format("参数有误");
                        veri_back.displayModContent = "TType、TimeVal参数有误";
                        veri_back.isOpenRelay = 2;
                    }
                }
                else
                {
                    veri_back.ttsModContent = string.Format("参数不能为空");
                    veri_back.displayModContent = "TType、TimeVal参数不能为空";
                    veri_back.isOpenRelay = 2;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the device key resolved so far, which may still be
                // empty if parsing failed first.
                veri_back.ttsModContent = "验证异常";
                veri_back.displayModContent = "验证异常";
                veri_back.isOpenRelay = 2;
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.callback.ToString(), string.Format("打卡次数限制异常-callbackDKLimit-{0}:{1}", deviceKey, ex.Message + ex.StackTrace));
            }
            finally
            {
                // The verdict is logged with the resolved device key, so each request leaves an
                // entry for both its body and its reply.
                responseText = Newtonsoft.Json.JsonConvert.SerializeObject(veri_back);
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.callback.ToString(), string.Format("打卡次数限制-callbackDKLimit-{0}:{1}", deviceKey, responseText));

                // Output and headers are cleared first, then the request's Origin and requested
                // headers are echoed back, with "*" used when they are absent.
                context.Response.Clear();//清空流中内容 
                context.Response.ClearHeaders();
                var originHeader = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originHeader) ? "*" : originHeader);
                var requestHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(requestHeader) ? "*" : requestHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // The second Clear keeps the headers. End stops the request after the verdict has
                // been written.
                context.Response.Clear();//清空流中内容
                context.Response.Write(responseText);
                context.Response.End();//停止该页的执行
            }
        }
        /// <summary>
        /// Returning false gives each callback its own handler instance.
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
