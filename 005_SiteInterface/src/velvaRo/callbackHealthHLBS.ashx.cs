/*
 * Answers a device's HTTP callback with a JSON verdict from JKMTools.ValidFaceFKHL_BS, which also
 * receives the raw body text. The body is parsed into BackInfo, with the trimmed body deviceKey
 * preferred over the query string. Only the color, TTS text, display text and relay flag are
 * copied from the internal EventBackInfoJKM into the EventBackInfo that is serialized. An unknown
 * device or missing event gives a red 设备未授权 reply and logs the body. The finally block logs the
 * reply, adds CORS headers and ends the response.
 */
using DAL;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
using BLL.velvaRo;
using BLL;
using DBUtility;
using LogManage = BLL.LogManage;
using AllLogType = Model.AccessLog.AllLogType;
namespace Site_Interface.velvaRo
{
    /// <summary>
    /// 对接烽火台健康码-router
    /// </summary>
    public class callbackHealthHLBS : IHttpHandler
    {
        /// <summary>
        /// ebi holds the full validation result, while ebi1 is the reduced object returned to the
        /// device on every path.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";
            string backResult = "";
            string postStr = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            EventBackInfoJKM ebi = new EventBackInfoJKM();
            // Allocated before the try so the catch and finally blocks can always use it.
            EventBackInfo ebi1 = new EventBackInfo();
            try
            {
                #region 参数获取
                //设备唯一标识
                string ghisdeviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                //时间
                string time = HttpContext.Current.Request.QueryString["time"];
                //ip地址
                string ip = HttpContext.Current.Request.QueryString["ip"];
                //事件结构体
                string eventstr = HttpContext.Current.Request.QueryString["event"];
                //事件结构体
                Stream stream = HttpContext.Current.Request.InputStream;
                // A single read fills a buffer sized to the whole body.
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);
                postStr = Encoding.UTF8.GetString(postBytes);
                // A null result from an empty body makes the next line throw, and bad JSON throws
                // here; both paths end in 验证异常.
                backInfo = JsonConvert.DeserializeObject<BackInfo>(postStr);
                eventInfo = backInfo.@event;
                // The trimmed body key wins, and ?. yields null instead of throwing when the body
                // has no key.
                deviceKey = backInfo.deviceKey?.Trim();
                if (string.IsNullOrEmpty(deviceKey))
                {
                    // The query string supplies the key only when the body lacks one.
                    if (!string.IsNullOrEmpty(ghisdeviceKey))
                        deviceKey = ghisdeviceKey;
                }
                #endregion 参数获取

                // A missing entry sends the request to the 设备未授权 branch.
                LTPCache cache = DAL.cache.GetCache(deviceKey);
                if (cache != null && eventInfo != null)
                { 
                    // The raw body text is passed alongside the parsed objects, and the result
                    // lands in ebi through ref.
                    JKMTools.ValidFaceFKHL_BS(cache, JKMType.Cookie, Global.interType, Global.HRServerPhotoPath, backInfo, eventInfo, postStr, ref ebi);
                    // Copying only these four fields keeps any other data on ebi out of the reply.
                    ebi1.displayModColor = ebi.displayModColor;
                    ebi1.ttsModContent = ebi.ttsModContent;
                    ebi1.displayModContent = ebi.displayModContent;
                    ebi1.isOpenRelay = ebi.isOpenRelay;
                }
                else
                {
                    ebi1.displayModColor = EnumColor.red.ToString();
                    ebi1.ttsModContent = $"设备未授权";
                    ebi1.displayModContent = $"设备未授权";
                    ebi1.isOpenRelay = false;
                    // The request body is logged only for unauthorized devices or bodies without
                    // an event.
                    LogManage.WriteLog11(AllLogType.TimeAccessLog.ToString(), $"健康码开始-callbackHealthHLBS-{deviceKey}:{postStr}");
                }
            }
            catch (Exception ex)
            {
                // An exception after partial validation still leaves ebi1 with the red 验证异常
                // values.
                ebi1.displayModColor = EnumColor.red.ToString();
                ebi1.ttsModContent = $"验证异常";
                ebi1.displayModContent = $"验证异常";
                ebi1.isOpenRelay = false;
                LogManage.WriteLog11(AllLogType.TimeAccessLog.ToString(), ex.Message + ex.StackTrace);
            }
            finally
            {
                //共用
                backResult = JsonConvert.SerializeObject(ebi1);

                // The serialized reply is logged for every call.
                LogManage.WriteLog11(AllLogType.TimeAccessLog.ToString(), $"健康码-callbackHealthHLBS-{deviceKey}:{backResult}");

                // Clearing first leaves only the headers and JSON written below.
                context.Response.Clear();
                context.Response.ClearHeaders();
                // The caller's Origin and requested headers are echoed back, or * when absent, so
                // browser callers from any origin can read the reply.
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin",
                    string.IsNullOrEmpty(origin) ? "*" : origin);
                string allowheaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers",
                    string.IsNullOrEmpty(allowheaders) ? "*" : allowheaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(backResult);
                // End sends the JSON and terminates request processing.
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false means no handler instance is reused across requests.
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
