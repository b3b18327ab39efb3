/*
 * Handles a recognition callback from a device by forwarding a fixed-amount meal charge to a
 * separate HTTP service and relaying that service's verdict. Only event type 5 without ID-card
 * data is charged. The handler looks up the employee by personId, posts a PostInfo as JSON through
 * GenHttpJson, parses the reply as HttpResult, and turns result 0 into an open-relay reply. All
 * other cases are denied. The finally block logs the EventBackInfoJKM and writes it as JSON with
 * CORS headers.
 */
using BLL;
using DBUtility;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.velvaRo
{

    /// <summary>
    /// callBackCyHQ 的摘要说明
    /// </summary>
    public class callBackCyHQ : IHttpHandler
    {

        /// <summary>
        /// Status codes of the remote service; the failure reply GenHttpJson builds itself carries
        /// 3, the value named 调用异常 here.
        /// </summary>
        public enum LedStatuEnu
        {
            成功 = 0,
            缺少调用参数 = 1,
            令牌校验失败 = 2,
            调用异常 = 3,
            参数错误 = 4

        }
        /// <summary>
        /// Shape of the remote reply that ProcessRequest deserializes; a result of 0 is the only
        /// value treated as a successful charge.
        /// </summary>
        public class HttpResult
        {
            public HttpResult(int _result, string _Msg, string _Content)
            {
                result = _result;
                Msg = _Msg;
                Content = _Content;
            }
            public int result { get; set; }

            public string Content { get; set; }

            public string Msg { get; set; }

        }

        /// <summary>
        /// Request body posted to the remote service; the constructor sets defaults, and Fee,
        /// MacID, JyrqStr and MacStream keep their type defaults until set.
        /// </summary>
        public class PostInfo
        {
            public PostInfo()
            {
                EmpID = 0;
                CardName = "";
                Kaoqinhao = "";
                Online = 1;
            }
            public int EmpID { get; set; }

            public string CardName { get; set; }

            public string Kaoqinhao { get; set; }

            public decimal Fee { get; set; }

            public string MacID { get; set; }
            public string JyrqStr { get; set; }
            public int Online { get; set; }

            public int MacStream { get; set; }

        }

        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";
            string backInfo = "";
            string sfzInfo = "";

            BackInfo bkInfo = null;
            EventInfo evInfo = null;
            // The constructor argument is passed as it stands; any field not assigned below, as
            // when no employee matches, keeps the value the constructor gave it.
            EventBackInfoJKM retInfo = new EventBackInfoJKM(3);
            try
            {
                // Unlike the local variable, deviceKey is declared outside the try so the finally
                // block can include it in the log.
                deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string eventType = HttpContext.Current.Request.QueryString["event"];

                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                sfzInfo = Encoding.UTF8.GetString(buffer);

                bkInfo = JsonConvert.DeserializeObject<BackInfo>(sfzInfo);
                evInfo = bkInfo.@event;
                if (String.IsNullOrEmpty(deviceKey))
                    deviceKey = bkInfo.deviceKey;

                var mac = DAL.cache.GetCache(deviceKey);
                if (mac != null && evInfo != null)
                {
                    // Only type 5 events without ID-card data reach charging; a type 5 event with
                    // data, or any other type, gets the "人脸识别失败" reply.
                    if (evInfo.eventType == 5)
                    {
                        if (evInfo.data == null)
                        {
                            // The stranger marker or an empty personId is refused as a visitor
                            // without any lookup.
                            if (evInfo.personId == "STRANGERBABY" || String.IsNullOrEmpty(evInfo.personId))
                            {
                                retInfo.displayModColor = EnumColor.Red.ToString();
                                retInfo.ttsModContent = "访客禁止通行";
                                retInfo.displayModContent = "访客禁止通行";
                                retInfo.isOpenRelay = false;                                
                            }
                            else
                            {
                                string gh = "", name = "", ggh = "", ggroup = "";
                                string KaoqinNo = "";
                                bool isBaby = false;
                                KaoqinNo = evInfo.personId;
                                // The sixth ref argument here receives the name used in the spoken
                                // and displayed reply.
                                BLL.EmpInfo.GetEmpByKaoqinhao(mac, KaoqinNo, ref gh, ref ggh, ref ggroup, ref name, ref isBaby);
                                // With no matching employee no reply field is set, so the response
                                // keeps the values from the constructor call above.
                                if (!String.IsNullOrEmpty(gh))
                                {
                                    PostInfo info = new PostInfo();
                                    info.EmpID = int.Parse(gh);
                                    info.CardName = "";
                                    info.Kaoqinhao = "";
                                    // The amount is fixed at 0.1 and the time comes from the
                                    // server clock rather than the event; CardName and Kaoqinhao
                                    // are sent empty, leaving EmpID as the only identity.
                                    info.Fee = 0.1M;
                                    info.MacID = mac.machine_sn;
                                    info.JyrqStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    info.MacStream = 0;
                                    info.Online = 1;
                                   
                                    // Address of the remote bill-writing service; its reply must
                                    // deserialize into HttpResult.
                                    string url = "http://cy-server.example:8080/Api/CyManage/cyBillWrite.ashx?apikey=YOUR_API_KEY&ecode=";
                                    var scueess = false;
                                    var paramData = JsonConvert.SerializeObject(info);
                                    var httpRet = "";
                                    // GenHttpJson does not throw: on failure httpRet holds its own
                                    // JSON with result 3, so the parse below still succeeds and
                                    // success is read only from ret.result.
                                    GenHttpJson(url, paramData, ref httpRet, ref scueess);

                                    // A reply that is not JSON makes this throw, and an empty
                                    // reply yields null so ret.result throws; both end in the
                                    // catch.
                                    HttpResult ret = JsonConvert.DeserializeObject<HttpResult>(httpRet);
                                    LogManage.WriteLog11(AccessLog.AllLogType.light.ToString(), "callBackCyHQ:" + httpRet);
                                    if (ret.result == 0)
                                    {
                                        retInfo.displayModColor = EnumColor.Green.ToString();
                                        retInfo.ttsModContent = name + "消费成功";
                                        retInfo.displayModContent = name + "消费成功";
                                        retInfo.isOpenRelay = true;
                                      
                                    }
                                    else
                                        {
                                        // The remote Msg is shown and spoken as it arrives, and
                                        // the relay stays closed.
                                        retInfo.displayModColor = EnumColor.Green.ToString();
                                        retInfo.ttsModContent = ret.Msg;
                                        retInfo.displayModContent = ret.Msg;
                                        retInfo.isOpenRelay = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            retInfo.displayModColor = EnumColor.Red.ToString();
                            retInfo.ttsModContent = string.Format("人脸识别失败");
                            retInfo.displayModContent = "人脸识别失败";
                            retInfo.isOpenRelay = false;
                        }
                    }
                    else
                    {
                        retInfo.displayModColor = EnumColor.Red.ToString();
                        retInfo.ttsModContent = string.Format("人脸识别失败");
                        retInfo.displayModContent = "人脸识别失败";
                        retInfo.isOpenRelay = false;
                    }
                }
                else
                {
                    retInfo.displayModColor = EnumColor.Red.ToString();
                    retInfo.ttsModContent = string.Format("设备未授权");
                    retInfo.displayModContent = "设备未授权";
                    retInfo.isOpenRelay = false;
                }

            }
            catch (Exception ex)
            {
                retInfo.displayModColor = EnumColor.Red.ToString();
                retInfo.ttsModContent = "验证异常";
                retInfo.displayModContent = "验证异常";
                retInfo.isOpenRelay = false;
                LogManage.WriteLog11(AccessLog.AllLogType.light.ToString(), ex.Message + ex.StackTrace);
            }
            finally
            {
                backInfo = JsonConvert.SerializeObject(retInfo);
                // Every reply is logged with the device key before it is written, whichever path
                // produced it.
                LogManage.WriteLog11(AccessLog.AllLogType.light.ToString(), string.Format("健康码-callbackHealthFJM-{0}:{1}", deviceKey, backInfo));
                context.Response.Clear();
                context.Response.ClearHeaders();
                var url = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", String.IsNullOrEmpty(url) ? "*" : url);
                var header = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", String.IsNullOrEmpty(header) ? "*" : header);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(backInfo);
                context.Response.End();
            }
        }

        /// <summary>
        /// Posts paramData as UTF-8 bytes with content type text/plain and an explicit length, then
        /// reads the whole response as UTF-8. Any exception, including the WebException that
        /// GetResponse raises for an error status, is replaced by a fixed failure JSON. The return
        /// value is the same string as ret.
        /// </summary>
        private string GenHttpJson(string url, string paramData, ref string ret, ref bool scueess)
        {
            ret = string.Empty;
            scueess = false;
            try
            {
                byte[] bs = Encoding.UTF8.GetBytes(paramData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                req.Method = "POST";
                req.ContentType = "text/plain";
                req.ContentLength = bs.Length;

                Stream reqStream = req.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                ret = sr.ReadToEnd();
                sr.Close();
                response.Close();
                scueess = true;
            }
            catch (Exception ex)
            {
                // result is written as the string "3"; Json.NET converts a numeric string to the
                // int property when the caller deserializes it into HttpResult.
                ret = string.Format("{{\"result\": \"3\",\"Msg\": \"请求异常\",\"Content\":\"\"}}");
            }
            return ret;
        }
        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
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
