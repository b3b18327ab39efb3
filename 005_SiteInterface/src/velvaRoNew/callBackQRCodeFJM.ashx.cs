/*
 * Handles QR-code scan callbacks from a device. The JSON body is cleaned, logged and parsed into
 * BackInfoYf. The per-device cache is found by the query-string key or, failing that, by the key
 * in the body. Validation itself happens in JKMTools.ValidQRCode_New, which fills the
 * EventBackInfoJKM reply by reference. Unknown devices and any exception both become refusals, and
 * the finally block always returns the serialized reply with CORS headers.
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
using System.Text.RegularExpressions;
using System.Web;
using AccessLog = Model.AccessLog;

namespace Site_Interface.velvaRoNew
{
    /// <summary>
    /// 福建免费健康码二维码接口
    /// </summary>
    public class callBackQRCodeFJM : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";//设备号
            string duijiecuuceesibaogao = "";//返回给客户端的信息
            string data = "";//返回给客户端的信息
            BackInfoYf backInfo = null;
            // Built before the try with the FJHealthFK type, so every path, including the catch,
            // serializes the same reply object.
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
                // Carriage returns, tabs and line feeds are removed everywhere in the body,
                // including inside JSON string values. The log line below therefore stays on one
                // line, and the parser sees the flattened text.
                data = Regex.Replace(data, "\\r", String.Empty);
                data = Regex.Replace(data, "\\t", String.Empty);
                data = Regex.Replace(data, "\\n", String.Empty);
                LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), $"callBackQRCodeFJMNew:{data}");
                backInfo = JsonConvert.DeserializeObject<BackInfoYf>(data);
                // The device key may arrive in the body instead of the query string; the query
                // value wins when both are present.
                if (String.IsNullOrEmpty(deviceKey))
                    deviceKey = backInfo.deviceKey;
                LTPCache Cache = DAL.cache.GetCache(deviceKey);
                if (Cache != null && backInfo != null)
                {
                    LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), $"健康码开始-callBackQRCodeFJM:{backInfo.QRdata}");
                    // ValidQRCode_New owns the whole decision and writes it into eventBackInfo by
                    // ref; this handler adds nothing afterwards.
                    JKMTools.ValidQRCode_New(Cache, Global.interType, Global.HRServerPhotoPath, backInfo, ref eventBackInfo);

                }
                else
                {
                    // With no cache for the key, the device is refused as unauthorised.
                    eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                    eventBackInfo.ttsModContent = String.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;
                }
            }
            catch (Exception)
            {
                // Exceptions are turned into a 验证异常 refusal without being logged here.
                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
            }
            finally
            {
                // Always runs, so the reply is serialized and sent with echoed Origin and request
                // headers (or *) even after an exception.
                data = JsonConvert.SerializeObject(eventBackInfo);
                //输出返回结果
                context.Response.Clear();
                context.Response.ClearHeaders();
                //获取请求头中的Origin，动态设置该请求头
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                //允许的请求头  
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                //允许的请求方法  
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                //输出返回结果  
                context.Response.Clear();
                // The Clear before this only drops body output, so the headers stay and the JSON
                // is the whole body.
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
