/*
 * Answers a face device's callback with a pass-or-deny verdict for the person it recognised. The
 * handler reads the JSON body into BackInfo and finds the device's cached configuration by
 * deviceKey. Only event type 5 is judged: strangers and visitors are denied, and known people go
 * through the employee lookup and the KqJiaQinList check, which set the spoken and shown text and
 * whether the relay opens. Each verdict is recorded through MachineYzList.Add. Whatever happens,
 * the finally block copies the result into the EventBackInfo_E8 shape, writes it as JSON with CORS
 * headers and ends the response.
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using Newtonsoft.Json;
using Model.velvaRo;
using BLL;
using BLL.velvaRo;
using Model;

namespace Site_Interface.velvaRo
{
    public class callBackQJE7 : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string ret = "";
            string msg = "";

            BackInfo backInfo = null;
            EventInfo eventInfo = null;

            // Created before the try so that the finally block always has a result to send. When
            // no branch sets its fields, its constructor defaults are what the device receives,
            // for example for an unknown device or any eventType other than 5.
            EventBackInfo eventBackInfo = new EventBackInfo();

            try
            {
                #region 取得推送的信息
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string ev = HttpContext.Current.Request.QueryString["event"];

                // Reads the whole request body into a buffer sized from the stream length, then
                // decodes it as UTF-8 into msg.
                Stream postData = HttpContext.Current.Request.InputStream;
                Byte[] bytes = new Byte[postData.Length];
                postData.Read(bytes, 0, (int)postData.Length);
                msg = System.Text.Encoding.UTF8.GetString(bytes);

                // Malformed JSON throws here, and the catch answers with the red "验证异常" deny. If
                // the body yields no object, reading @event on the next line throws and ends in
                // the same catch.
                backInfo = JsonConvert.DeserializeObject<BackInfo>(msg);
                eventInfo = backInfo.@event;

                #endregion

                // The query-string deviceKey takes priority. The key from the body is used only
                // when the query value is null or empty and the body actually carries one.
                if(string.IsNullOrEmpty(deviceKey) && backInfo != null && !string.IsNullOrEmpty(backInfo.deviceKey))
                {
                    deviceKey = backInfo.deviceKey;
                }
                // Without a cache entry for the key, or without an event, nothing below runs and
                // the default eventBackInfo is returned.
                Model.LTPCache cache = DAL.cache.GetCache(deviceKey);
                if (cache != null && eventInfo != null)
                {
                    #region  可以在此处理自己的逻辑
                    // bllYz records every decision made below, together with the time,
                    // temperature, relay state and captured image.
                    BLL.MachineYzList bllYz = new BLL.MachineYzList(cache, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string personVer_id = "";
                    string personXM_id = "";
                    string personBM_id = "";
                    string personUID_id = "";
                    string uId = "";
                    bool isVip = false;
                    DateTime nowTime = DateTime.Now;
                    // Only event type 5 is judged. Other types leave eventBackInfo at its
                    // defaults.
                    if (eventInfo.eventType == 5)
                    {
                        // A non-null data payload takes the visitor branch further down, which
                        // always denies.
                        if (eventInfo.data == null)
                        {
                            // Both the literal sentinel "STRANGERBABY" and an empty personId count
                            // as strangers. The verdict is red, the relay stays closed and the
                            // record uses the sentinel id.
                            if (eventInfo.personId == "STRANGERBABY" || string.IsNullOrEmpty(eventInfo.personId))
                            {
                                eventBackInfo.displayModColor =
                                        EnumColor.red.ToString();
                                eventBackInfo.ttsModContent = "访客禁止通行";
                                eventBackInfo.displayModContent = "访客禁止通行";
                                eventBackInfo.isOpenRelay = false;
                                bllYz.Add(EnumYzType.人脸E7Back, nowTime,

                                    "STRANGERBABY", "陌生人",
                                    eventInfo.temperature,
                                    eventBackInfo.isOpenRelay, eventInfo.img);
                            }
                            else
                            {
                                // Looks up the employee by personId and fills the person fields
                                // through ref. An empty personVer_id afterwards means no employee
                                // matched, which leads to the illegal-user branch.
                                BLL.EmpInfo.GetEmpByKaoqinhao(cache,eventInfo.personId,
                                    ref personVer_id,
                                    ref personXM_id,ref personBM_id,ref personUID_id,ref isVip);
                                   
                                        if (!string.IsNullOrEmpty(personVer_id))
                                        {
                                    string jq_msg = "", show_msg = "";

                                    bool G = false;

                                    // personVer_id must be numeric, because int.Parse throws
                                    // otherwise and the request ends in the catch. The call
                                    // reports its result through ref: G for allowed, and jq_msg
                                    // and show_msg for the spoken and shown text.
                                    BLL.KqJiaQinList.DealKqJiaQinList(cache, int.Parse(personVer_id),
                                        System.DateTime.Now,
                                        ref jq_msg, ref show_msg,ref G);

                                    // Only when the check allows entry is an attendance record
                                    // uploaded with the photo and temperature, and the relay
                                    // opened.
                                    if(G)
                                    {
                                        BLL.KqJLUpload.AddJL(cache, eventInfo.personId,
                                            eventInfo.img, System.DateTime.Now,
                                            Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature,
                                            ref uId);
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = jq_msg;
                                        eventBackInfo.displayModContent = show_msg;
                                        eventBackInfo.isOpenRelay = true;

                                    }
                                    else if(jq_msg == "")
                                    {
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = "后台验证失败,禁止通行";
                                        eventBackInfo.displayModContent = "后台验证失败,禁止通行";
                                        eventBackInfo.isOpenRelay = false;
                                    }
                                    else
                                    {
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = jq_msg;
                                        eventBackInfo.displayModContent = show_msg;
                                        eventBackInfo.isOpenRelay = false;
                                    }
                                    // Records known employees by personId with an empty name. The
                                    // relay state matches whichever of the three branches above
                                    // ran.
                                    bllYz.Add(EnumYzType.人脸E7Back, nowTime,
                                        eventInfo.personId, "",
                                        eventInfo.temperature,
                                        eventBackInfo.isOpenRelay, eventInfo.img);
                                }
                                else
                                {
                                    // A personId that matches no employee is handled like a
                                    // stranger: red text, relay closed, and a record under the
                                    // sentinel id.
                                    eventBackInfo.displayModColor = EnumColor.red.ToString();
                                    eventBackInfo.ttsModContent = "非法用户,禁止通行";
                                    eventBackInfo.displayModContent = "非法用户,禁止通行";
                                    eventBackInfo.isOpenRelay = false;
                                    bllYz.Add(EnumYzType.人脸E7Back, nowTime,

                                    "STRANGERBABY", "陌生人",
                                    eventInfo.temperature,
                                    eventBackInfo.isOpenRelay, eventInfo.img);
                                }

                            }
                        }
                        else
                        {
                            eventBackInfo.displayModColor =
                                EnumColor.red.ToString();
                            eventBackInfo.ttsModContent = "访客禁止通行";
                            eventBackInfo.displayModContent = "访客禁止通行";
                            eventBackInfo.isOpenRelay = false;
                            bllYz.Add(EnumYzType.人脸E7Back, nowTime,

                                "STRANGERBABY", "陌生人",
                                eventInfo.temperature,
                                eventBackInfo.isOpenRelay, eventInfo.img);
                        }
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                // Any exception from parsing, lookup or the business calls becomes a red "验证异常"
                // deny. The log entry written here holds only a formatted timestamp.
                eventBackInfo.displayModColor = EnumColor.red.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.BackZT.ToString(),
                    DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
                
            }
            finally
            {

                // The E8 shape carries only the text, display time and relay fields. The relay
                // flag is mapped from a boolean to a number: true becomes 1 and false becomes 2,
                // so a denied request sends isOpenRelay 2. displayModColor is not carried over.
                EventBackInfo_E8 toE8 = new EventBackInfo_E8();
                toE8.ttsModContent = eventBackInfo.ttsModContent;
                toE8.displayModContent = eventBackInfo.displayModContent;
                toE8.displayModTime = eventBackInfo.displayModTime;
                toE8.isOpenRelay = eventBackInfo.isOpenRelay ? 1 : 2;

                ret = JsonConvert.SerializeObject(toE8);


                // Clearing the body and headers first discards anything already buffered, so the
                // device receives only this JSON.
                context.Response.Clear();
                context.Response.ClearHeaders();
                // Echoes the caller's Origin, or "*" when there is none. Requested headers are
                // echoed the same way.
                string urlOr = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlOr) ? "*" : urlOr);
                string ahs = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(ahs) ? "*" : ahs);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(ret);

                // Response.End stops all further page processing once the JSON has been written.
                context.Response.End();
            }
        }

        /// <summary>
        /// False, so ASP.NET creates a new handler instance for every request.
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
