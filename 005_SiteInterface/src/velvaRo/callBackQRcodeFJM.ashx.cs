/*
 * Receives a device's QR-code callback and delegates the verdict to JKMTools.ValidQRCode using
 * JKMType.FJ. The body is read as UTF-8, stripped of CR, tab and LF characters, logged and
 * deserialized into BackInfoYf. The device configuration comes from DAL.cache by deviceKey, taken
 * from the query string or, failing that, from the body. Unknown devices and exceptions produce
 * red deny messages. The finally block serializes the EventBackInfoJKM result and writes it with
 * CORS headers before ending the response.
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using Newtonsoft.Json;
using Model.velvaRo;
using BLL;
using Model;

namespace Site_Interface.velvaRo
{
    public class callBackQRCodeFJM : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string ret = "";
            string msg = "";

            BackInfoYf backNFC = null;
            

            // Exists before parsing so that the finally block can always serialize a reply.
            EventBackInfoJKM eventBackInfo = new EventBackInfoJKM(3);

            try
            {
                #region 取得推送的信息
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string ev = HttpContext.Current.Request.QueryString["event"];

                Stream postData = HttpContext.Current.Request.InputStream;
                Byte[] bytes = new Byte[postData.Length];
                postData.Read(bytes, 0, (int)postData.Length);
                msg = System.Text.Encoding.UTF8.GetString(bytes);

                // The three replacements strip control characters anywhere in the text, so a
                // pretty-printed JSON body collapses onto one line before it is logged and parsed.
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\r", string.Empty);
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\t", string.Empty);
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\n", string.Empty);


                // Logging happens before deserialization, so even a body that cannot be parsed is
                // recorded.
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.BackZT.ToString(), "callBackQRCodeFJM:"+msg);

                backNFC = JsonConvert.DeserializeObject<BackInfoYf>(msg);

                #endregion

                // When the query string has no deviceKey, the key is read from the parsed body. A
                // body that deserialized to null throws at this point and is answered by the
                // catch.
                if (string.IsNullOrEmpty(deviceKey) )
                {
                    deviceKey = backNFC.deviceKey;
                }
                Model.LTPCache cache = DAL.cache.GetCache(deviceKey);
                if (cache != null && backNFC != null )
                {
                    #region  可以在此处理自己的逻辑
                    // Logs the raw QR payload just before validation starts.
                    BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.BackZT.ToString(),
                        string.Format("健康码开始-callBackQRCodeFJM:{0}",backNFC.QRdata));
                    // ValidQRCode writes the colour, texts, relay flag and other reply fields
                    // straight into eventBackInfo through ref.
                    BLL.velvaRo.JKMTools.ValidQRCode(cache, BLL.velvaRo.JKMType.FJ, Global.interType,  Global.HRServerPhotoPath, backNFC,ref eventBackInfo);
                    #endregion
                }
                else
                {
                    // Covers both an unregistered device key and an empty parse result. The relay
                    // stays closed.
                    eventBackInfo.displayModColor = EnumColor.red.ToString();
                    eventBackInfo.ttsModContent = string.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;

                }

            }
            catch (Exception ex)
            {
                // Any failure in reading, parsing or validating ends here as a red "验证异常" deny,
                // with nothing logged.
                eventBackInfo.displayModColor = EnumColor.red.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;

            }
            finally
            {

                // Whatever ValidQRCode or the fallback branches set is serialized unchanged.
                ret = JsonConvert.SerializeObject(eventBackInfo);

                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlOr = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlOr) ? "*" : urlOr);
                string ahs = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(ahs) ? "*" : ahs);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(ret);

                // Response.End halts further page processing after the JSON is written.
                context.Response.End();
            }
        }

        /// <summary>
        /// False, so ASP.NET never shares an instance between requests.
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
