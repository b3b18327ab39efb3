/*
 * Handles a device's push callback for a pass attempt and replies with a JSON display, voice and
 * relay decision. The device key comes from the query string, or from the JSON body as a fallback,
 * and DAL.cache.GetCache maps it to an LTPCache; only a known device with an event goes further.
 * For eventType 5 without face data, the personId is resolved to an employee, checked by
 * KqJiaQinList.DealKqJiaQinList, stored by KqJLUpload.AddJL and recorded through MachineYzList.
 * Face events and strangers are refused. In every case the finally block serializes eventBackInfo
 * and writes it with CORS headers.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using Model;
using BLL;
using Model.velvaRo;
using static Model.AccessLog;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// callback 的摘要说明
    /// </summary>
    public class callBackQJ : IHttpHandler
    {

        /// <summary>
        /// Exceptions never reach the caller: any failure in parsing or lookup becomes a red '验证异常'
        /// refusal, and the finally block always writes exactly one JSON body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string result = "";
            string requestString = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            // Created before the try so the catch and finally can fill and serialize it even when
            // parsing fails; if no branch sets it, the device receives the EventBackInfo default
            // values.
            EventBackInfo eventBackInfo = new EventBackInfo();
            try
            {
                // The deviceKey from the query string wins; the body's deviceKey is used only when
                // this one is empty.
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备编号
                string time = HttpContext.Current.Request.QueryString["time"];//本次推送时间（精确到毫秒）
                string ip = HttpContext.Current.Request.QueryString["ip"]; //设备IP 或外网推送地址
                string _event = HttpContext.Current.Request.QueryString["event"];//事件 如验证、呼叫、消防等
                using (Stream stream = HttpContext.Current.Request.InputStream)
                {
                    // The whole body is read into one buffer sized from the stream length and
                    // decoded as UTF-8 before Json.NET maps it onto BackInfo; malformed JSON
                    // throws and lands in the catch.
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    requestString = System.Text.Encoding.UTF8.GetString(bytes);
                    backInfo = JsonConvert.DeserializeObject<BackInfo>(requestString);
                    eventInfo = backInfo.@event;
                    if (string.IsNullOrEmpty(deviceKey) && backInfo != null && !string.IsNullOrEmpty(backInfo.deviceKey))
                    {
                        deviceKey = backInfo.deviceKey;
                    }
                }
                // An unregistered device key gives null here, and this handler then sets no
                // decision of its own, so the reply carries the EventBackInfo defaults.
                LTPCache model = DAL.cache.GetCache(deviceKey);
                if (model != null && eventInfo != null)
                {
                    #region 成功处理

                    // One recorder per request, bound to the cached device, the global interface
                    // type and the photo path; each refusal or verification branch below calls Add
                    // on it once.
                    BLL.MachineYzList yzBll = new BLL.MachineYzList(model, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string empno = "";
                    string tiwen = "", kouzhao = "";
                    string name = "";
                    string jkm_code = "";
                    bool isOpenRelay = false;
                    DateTime dtTime = DateTime.Now;

                    // Only eventType 5 is acted on; every other event type falls through with
                    // default values.
                    if (eventInfo.eventType == 5)
                    {
                        #region 人卡验证包括人脸

                        // A null data block marks a card swipe; events that carry data are treated
                        // as face events and refused in the else branch.
                        if ((eventInfo.data == null))
                        {//卡验证
                            // STRANGERBABY or an empty personId means the device matched no
                            // person, so the pass is refused and recorded under that sentinel with
                            // the name 陌生人.
                            if (eventInfo.personId == "STRANGERBABY" || string.IsNullOrEmpty(eventInfo.personId))
                            {
                                //陌生人无法验证
                                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                eventBackInfo.ttsModContent = "访客禁止通行";
                                eventBackInfo.displayModContent = "访客禁止通行";
                                eventBackInfo.isOpenRelay = false;
                                //是否记录
                                yzBll.Add(EnumYzType.卡验证, dtTime, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);

                            }
                            else
                            {
                                //校园获取获取员工ID
                                EmpInfo.GetEmpByKaoqinhao(model, eventInfo.personId, ref empno, ref tiwen, ref kouzhao, ref name, ref isOpenRelay);

                                // GetEmpByKaoqinhao fills empno, tiwen, kouzhao, name and
                                // isOpenRelay through ref, but only empno is checked here; an
                                // empty empno means the personId is not a known employee.
                                if (!string.IsNullOrEmpty(empno))
                                {
                                    string strErrorId = "";
                                    string strMsg = "";
                                    bool bRetJieguoma = false;
                                    // empno must parse as an int; a non-numeric value throws and
                                    // the device gets the '验证异常' refusal. DealKqJiaQinList returns
                                    // its verdict in bRetJieguoma and the voice and screen texts
                                    // in strErrorId and strMsg.
                                    KqJiaQinList.DealKqJiaQinList(model, int.Parse(empno), DateTime.Now, ref strErrorId, ref strMsg, ref bRetJieguoma);

                                    // On success the face record is saved first, and then the
                                    // device is told to open the relay and show the returned
                                    // texts.
                                    if (bRetJieguoma)
                                    {
                                        //保存人脸记录
                                        KqJLUpload.AddJL(model, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref jkm_code);


                                        eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                        eventBackInfo.ttsModContent = strErrorId;
                                        eventBackInfo.displayModContent = strMsg;
                                        eventBackInfo.isOpenRelay = true;
                                    }
                                    else
                                    {
                                        //后台验证失败后无抬杆
                                        if (strErrorId == "")
                                        {
                                            // A failure without an error id shows fixed text,
                                            // while one with an id echoes strErrorId and strMsg;
                                            // in both cases the relay stays shut.
                                            eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                            eventBackInfo.ttsModContent = "后台验证失败,禁止通行";
                                            eventBackInfo.displayModContent = "后台验证失败,禁止通行";
                                            eventBackInfo.isOpenRelay = false;
                                        }
                                        else
                                        {
                                            eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                            eventBackInfo.ttsModContent = strErrorId;
                                            eventBackInfo.displayModContent = strMsg;
                                            eventBackInfo.isOpenRelay = false;
                                        }

                                    }
                                    //是否记录
                                    yzBll.Add(EnumYzType.卡验证, dtTime, eventInfo.personId, "", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);

                                }
                                else
                                {
                                    eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                    eventBackInfo.ttsModContent = "非法用户,禁止通行";
                                    eventBackInfo.displayModContent = "非法用户,禁止通行";
                                    eventBackInfo.isOpenRelay = false;
                                    //是否记录
                                    yzBll.Add(EnumYzType.卡验证, dtTime, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);

                                }
                            }

                        }
                        else
                        {//人脸

                            // Face events are refused outright on this endpoint and recorded as a
                            // stranger card attempt.
                            eventBackInfo.displayModColor = EnumColor.红色.ToString();
                            eventBackInfo.ttsModContent = "访客禁止通行";
                            eventBackInfo.displayModContent = "访客禁止通行";
                            eventBackInfo.isOpenRelay = false;
                            //是否记录
                            yzBll.Add(EnumYzType.卡验证, dtTime, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);

                        }


                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                #region 异常信息
                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                // Writes a time-stamped entry under the Jkm log type.
                BLL.LogManage.WriteLog11(AllLogType.Jkm.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
                #endregion
            }
            finally
            {
                // Serialized in finally so that every path, including the exception path, returns
                // a JSON decision.
                result = JsonConvert.SerializeObject(eventBackInfo);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var origin = context.Request.Headers["Origin"];
                // CORS: the caller's Origin is echoed back, or * is sent when the request has
                // none; requested headers are echoed the same way.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);

                var headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // Response.End finishes the request right after the serialized decision is
                // written.
                context.Response.Clear();
                context.Response.Write(result);
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler instance for each request.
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
