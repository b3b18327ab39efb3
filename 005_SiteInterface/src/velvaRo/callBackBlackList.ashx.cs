/*
 * Decides door access for device callbacks, where ID-card events are judged against a black list
 * held by wmMjHeimindan rather than by an employee lookup. Face-only events still match personId
 * against the device cache, write attendance records and add the reported temperature to the
 * greeting. Each decision is logged through MachineYzList; black-list checks go through AddBlack
 * with the hit flag, and a hit also has its time updated in the list. An unknown device or a
 * missing event gets an explicit refusal, and the finally block always returns the serialized
 * reply with CORS headers. A static lock guards a speech routine so that only one announcement
 * plays at a time.
 */
using BLL;
using BLL.velvaRo;
using DAL;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Speech.Synthesis;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;
using EmpInfo = BLL.EmpInfo;
using MachineYzList = BLL.MachineYzList;

namespace Site_Interface.velvaRo
{
    public class callBackBlackList : IHttpHandler
    {
        /// <summary>
        /// Static, so its lock object and Processing flag are shared by every handler instance and
        /// request in the application. That sharing is what lets OpenVoice keep speech to one
        /// caller at a time.
        /// </summary>
        public static class VoiceLock
        {
            public static object objLock = new object();//定义对象锁来锁定函数体
            /// <summary>
            /// Set while an announcement plays. OpenVoice checks it before taking the lock, so a
            /// caller that finds it true returns at once instead of waiting.
            /// </summary>
            public static Boolean Processing = false;//放置对函数的访问，避免函数执行完毕之前再次访问
        }
        /// <summary>
        /// Decides one device callback. All outcomes go into eventBackInfo, which the finally block
        /// serializes as the response.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string deviceKey = "";//设备号
            string duijiecuuceesibaogao = "";//返回给客户端的信息
            string data = "";//返回给客户端的信息
            BackInfo backInfo = null;
            EventInfo eventInfo = null;//事件信息
            EventBackInfo eventBackInfo = new EventBackInfo();//
            try
            {
                deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string _event = HttpContext.Current.Request.QueryString["event"];
                Stream stream = HttpContext.Current.Request.InputStream;

                // The whole body is read into one buffer and parsed as BackInfo. A body that
                // deserializes to null makes the @event read throw into the catch block.
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                data = Encoding.UTF8.GetString(buffer);
                backInfo = JsonConvert.DeserializeObject<BackInfo>(data);
                eventInfo = backInfo.@event;
  
                // Per-device cache found by the query-string key and shared by every lookup and
                // log call below. Without it, the else branch at the end refuses the device.
                LTPCache Cache = DAL.cache.GetCache(deviceKey);
                if (Cache != null && eventInfo != null)
                {
                    MachineYzList sb = new MachineYzList(Cache, Global.interType.ToString(), Global.HRServerPhotoPath);
                    //通行验证
                    String KaoqinhaoRet = "";//返回考勤号
                    String EmpnameRet = "";//返回名
                    String pCompanyRet = "";
                    String nameRet = "";
                    bool IsVisitor = false;//是否访客
                    DateTime dt = DateTime.Now;
                    String kqjlcode = "";
                    // Parsed temperature, used only for the greeting text. TryParse leaves 0 on
                    // bad input, and a value of 0 or less suppresses the temperature suffix.
                    decimal temperatureCurrent = 0;
                    if (!String.IsNullOrEmpty(eventInfo.temperature))
                    {
                        Decimal.TryParse(eventInfo.temperature, out temperatureCurrent);
                    }
                    // Only event type 5 is processed. Other types from a known device leave
                    // without any message or relay decision being set here.
                    if (eventInfo.eventType == 5)
                    {
                        if (eventInfo.data == null)
                        {
                            // An unknown face (STRANGERBABY or no personId) is refused without a
                            // lookup and logged under the STRANGERBABY id.
                            if (eventInfo.personId == "STRANGERBABY" || String.IsNullOrEmpty(eventInfo.personId))
                            {
                                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                                eventBackInfo.ttsModContent = String.Format("访客禁止通行");
                                eventBackInfo.displayModContent = "访客禁止通行";
                                eventBackInfo.isOpenRelay = false;//是否开门
                                sb.Add(EnumYzType.人脸, dt, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);
                            }
                            else
                            {
                                // Looks the person up by personId in the device cache. A non-empty
                                // KaoqinhaoRet counts as a match.
                                EmpInfo.GetEmpByKaoqinhao(Cache, eventInfo.personId, ref KaoqinhaoRet, ref EmpnameRet, ref pCompanyRet, ref nameRet, ref IsVisitor);
                                if (!String.IsNullOrEmpty(KaoqinhaoRet))
                                {

                                    KqJLUpload.AddJL(Cache, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref kqjlcode);
                                    eventBackInfo.displayModColor = EnumColor.TongGuoLV.ToString();
                                    // Example: an employee N with temperature 36.5 hears
                                    // N36.5度,请通行. With a missing or unparsable temperature the
                                    // suffix is empty, giving N,请通行, and visitors get the 访客
                                    // prefix.
                                    eventBackInfo.ttsModContent = String.Format("{0}{1}{2},请通行", IsVisitor ? "访客" : "", nameRet, temperatureCurrent> (Decimal)0?temperatureCurrent.ToString()+"度" : "");
                                    eventBackInfo.displayModContent = String.Format("{0}{1}{2},请通行", IsVisitor ? "访客" : "", nameRet, temperatureCurrent > (Decimal)0 ? temperatureCurrent.ToString() + "度" : "");
                                    eventBackInfo.isOpenRelay = true;//是否开门
                                    sb.Add(EnumYzType.人脸, dt, eventInfo.personId, nameRet, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);

                                }
                                else
                                {
                                    eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                                    eventBackInfo.ttsModContent = "非法用户,禁止通行";
                                    eventBackInfo.displayModContent = "非法用户,禁止通行";
                                    eventBackInfo.isOpenRelay = false;//是否开门
                                    sb.Add(EnumYzType.人脸, dt, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img);
                                }
                            }
                        }
                        else
                        {
                            EventInfo_IDCardFace idCardFace = eventInfo.data;
                            EnumYzType faceyztype;
                            // No idcardNum and no personId means only the card was read
                            // (card-only). Anything else is a card compared with a face.
                            if (String.IsNullOrEmpty(eventInfo.idcardNum) && String.IsNullOrEmpty(eventInfo.personId))
                            {
                                //只有身份证信息
                                faceyztype = EnumYzType.身份证;
                            }
                            else
                            {
                                //有身份证（读卡器和人脸机比对）
                                faceyztype = EnumYzType.身份证加人脸;
                            }
                            // A card event without an id number is refused and logged as card-only
                            // with a 0 result.
                            if (String.IsNullOrEmpty(idCardFace.idNumber))
                            {
                                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                                eventBackInfo.ttsModContent = "未读取到身份证,禁止通行";
                                eventBackInfo.displayModContent = "禁止通行";
                                eventBackInfo.isOpenRelay = false;//是否开门
                                sb.Add(EnumYzType.身份证, dt, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, 0);
                            }
                            else if (faceyztype == EnumYzType.身份证加人脸 && eventInfo.result == 2 && idCardFace != null && !String.IsNullOrEmpty(idCardFace.idNumber))
                            {
                                // A card-plus-face event with result 2 is the device reporting a
                                // failed card-to-face match. It is refused before the black list
                                // is consulted.
                                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                                eventBackInfo.ttsModContent = "人证比对失败,禁止通行";
                                eventBackInfo.displayModContent = "人证比对失败,禁止通行";
                                eventBackInfo.isOpenRelay = false;//是否开门
                                sb.Add(EnumYzType.身份证加人脸, dt, "STRANGERBABY", "人证比对失败", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, 0);
                            }
                            else
                            {
                                // From here the decision rests only on the black list; card events
                                // get no employee lookup and no attendance record.
                                Boolean isBlack = false;
                                wmMjHeimindan st = new wmMjHeimindan(Cache);
                                // Checked before the override below, so a hit is still logged and
                                // updated even when the door is opened.
                                isBlack = st.Exists(idCardFace.idNumber);//是否是黑名单
                                // When Global.YFBlackOpen is set, the door opens for every card
                                // that reached this point, listed or not.
                                if (Global.YFBlackOpen)
                                {
                                    eventBackInfo.ttsModContent = "请通行";
                                    eventBackInfo.displayModContent = String.Format("{0}请通行", idCardFace.name);
                                    eventBackInfo.isOpenRelay = true;//是否开门
                                }
                                else if (isBlack)
                                {
                                    // A listed card is refused with the 人脸比对不符 message rather than
                                    // one naming the list.
                                    eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                                    eventBackInfo.ttsModContent = String.Format("人脸比对不符");
                                    eventBackInfo.displayModContent = "人脸比对不符";
                                    eventBackInfo.isOpenRelay = false;//是否开门
                                }
                                else
                                {
                                    // Neither this allow branch nor the override above sets
                                    // displayModColor, so it keeps whatever EventBackInfo holds by
                                    // default.
                                    eventBackInfo.ttsModContent = "请通行";
                                    eventBackInfo.displayModContent = String.Format("{0}请通行", idCardFace.name);
                                    eventBackInfo.isOpenRelay = true;//是否开门
                                }
                                // AddBlack records the relay decision together with the hit flag.
                                // For card-plus-face events it stores 1 only when the device
                                // reported result 1, regardless of whether the door opened.
                                if (faceyztype == EnumYzType.身份证)
                                {
                                    sb.AddBlack(faceyztype, dt, idCardFace.idNumber, idCardFace.name, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, isBlack);
                                }
                                else
                                {
                                    sb.AddBlack(faceyztype, dt, idCardFace.idNumber, idCardFace.name, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, eventInfo.result ==1? 1 : 0, isBlack);
                                    
                                }
                                // A hit updates the list entry with this event's time after
                                // logging, even when the override opened the door.
                                if (isBlack)
                                {
                                    st.Update(idCardFace.idNumber, dt);
                                }
                            }
                        }
                    }

                }
                else
                {
                    // An unknown device key or a body without an event is refused, with 设备未添加
                    // spoken and 未授权禁止通行 shown.
                    eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                    eventBackInfo.ttsModContent = String.Format("设备未添加");
                    eventBackInfo.displayModContent = "未授权禁止通行";
                    eventBackInfo.isOpenRelay = false;//是否开门
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception above becomes a refusal with the 验证异常 message, and the relay is
                // forced off.
                eventBackInfo.displayModColor = EnumColor.RenYuanJinZhi.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
            }
            finally
            {
                // Runs on every path, so the device always gets a serialized EventBackInfo. The
                // CORS headers then echo Origin and the requested headers, or fall back to *.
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
                // The Clear just above removes only buffered body output and keeps the headers, so
                // the JSON is the entire body before End stops the request.
                context.Response.Write(data);
                context.Response.End();
            }
        }

        /// <summary>
        /// 语音播报
        /// </summary>
        private void OpenVoice()
        {
            // Returns without speaking when an announcement is already playing, so callers do not
            // queue up behind the lock.
            if (!VoiceLock.Processing)
            {
                lock (VoiceLock.objLock)
                {
                    VoiceLock.Processing = true;
                    //初始化播报对象
                    SpeechSynthesizer played = new SpeechSynthesizer();
                    // The outer finally disposes the synthesizer and clears the flag whether Speak
                    // succeeds or fails. The inner catch only logs, so speech errors never reach
                    // the caller.
                    try
                    {
                        try
                        {
                            // Speak blocks until the phrase is finished, so Processing stays true
                            // and the lock stays held for that whole time.
                            String played_content = "发现黑名单用户";
                            //调用同步播报
                            played.Speak(played_content);
                            VoiceLock.Processing = false;
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLog11(AccessLog.AllLogType.Ex.ToString(), "语音播报异常:"+ex.Message);
                        }
                    }
                    finally
                    {
                        played.Dispose();
                        VoiceLock.Processing = false;
                    }
                }
            }
        }
        /// <summary>
        /// False makes ASP.NET build a new handler per request; the only state shared across
        /// requests is the static VoiceLock.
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
