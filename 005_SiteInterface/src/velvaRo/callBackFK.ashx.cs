/*
 * Handles access-control callbacks from a face and ID-card device and decides whether to open the
 * gate. Only event type 5 is evaluated. Without ID-card data, personId is matched to an employee.
 * With ID-card data, the card's number is matched, gated first by whether a card was read and then
 * by the face-comparison result. Employees who pass get an attendance record through
 * KqJLUpload.AddJL, and each decision is appended to the MachineYzList log through Add or
 * AddBlack. The finally block writes the EventBackInfo as JSON with CORS headers.
 */
using BLL;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;
using MachineYzList = BLL.MachineYzList;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// callBackFK 的摘要说明
    /// </summary>
    public class callBackFK : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            String sReqForAlgo = "";
            String backInfo = "";
            BackInfo bkInfo = null;
            EventInfo evInfo = null;
            EventBackInfo retInfo = new EventBackInfo();

            try
            {
                // deviceKey comes only from the query string; there is no fallback to a key inside
                // the body, so a missing query value leaves the device unresolved.
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string eventType = HttpContext.Current.Request.QueryString["event"];

                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                sReqForAlgo = Encoding.UTF8.GetString(buffer);

                bkInfo = JsonConvert.DeserializeObject<BackInfo>(sReqForAlgo);
                evInfo = bkInfo.@event;

                var mac = DAL.cache.GetCache(deviceKey);

                if (mac != null && evInfo != null)
                {
                    // Built for this device with the interface type and photo path, and used below
                    // to log every decision, whether passed or refused.
                    MachineYzList mylst = new MachineYzList(mac, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string gh = "", name = "", ggh = "", ggroup = "";
                    string KaoqinNo = "";
                    bool isBaby = false;
                    DateTime dt = System.DateTime.Now;
                    string errMsg = "";
                    // temper is used only in the message text: a value of 36.5 produces
                    // "Name36.5度,请通行", while 0 or unparsable text leaves out the temperature part;
                    // the logs get the raw temperature string.
                    decimal temper = 0;
                    if (!String.IsNullOrEmpty(evInfo.temperature))
                        decimal.TryParse(evInfo.temperature, out temper);
                    // Any other event type leaves retInfo as the parameterless constructor made
                    // it.
                    if (evInfo.eventType == 5)
                    {
                        if (evInfo.data == null)
                        {
                            // The stranger marker or an empty personId is refused and logged under
                            // the stranger id.
                            if (evInfo.personId == "STRANGERBABY" || String.IsNullOrEmpty(evInfo.personId))
                            {
                                retInfo.displayModColor = EnumColor.Red.ToString();
                                retInfo.ttsModContent = "访客禁止通行";
                                retInfo.displayModContent = "访客禁止通行";
                                retInfo.isOpenRelay = false;
                                mylst.Add(EnumYzType.Card, dt, "STRANGERBABY", "陌生人", evInfo.temperature, retInfo.isOpenRelay, evInfo.img);
                            }
                            else
                            {
                                KaoqinNo = evInfo.personId;
                                BLL.EmpInfo.GetEmpByKaoqinhao(mac, KaoqinNo, ref gh, ref ggh, ref ggroup, ref name, ref isBaby);
                                if (!String.IsNullOrEmpty(gh))
                                {
                                    // The attendance record is keyed by personId and stamped with
                                    // the server clock, not the event time.
                                    BLL.KqJLUpload.AddJL(mac, evInfo.personId, evInfo.img, System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, evInfo.temperature, ref errMsg);
                                    retInfo.displayModColor = EnumColor.Green.ToString();
                                    // The 访客 prefix is added when the lookup flags the person
                                    // through isBaby.
                                    retInfo.ttsModContent = string.Format("{0}{1}{2},请通行", isBaby ? "访客" : "", name, temper > 0 ? temper.ToString() + "度" : "");
                                    retInfo.displayModContent = string.Format("{0}{1}{2},请通行", isBaby ? "访客" : "", name, temper > 0 ? temper.ToString() + "度" : "");
                                    retInfo.isOpenRelay = true;
                                    mylst.Add(EnumYzType.Card, dt, evInfo.personId, name, evInfo.temperature, retInfo.isOpenRelay, evInfo.img);
                                }
                                else
                                {
                                    retInfo.displayModColor = EnumColor.Red.ToString();
                                    retInfo.ttsModContent = "非法用户,禁止通行";
                                    retInfo.displayModContent = "非法用户,禁止通行";
                                    retInfo.isOpenRelay = false;
                                    // A personId with no matching employee is logged as a
                                    // stranger, not under the submitted id.
                                    mylst.Add(EnumYzType.Card, dt, "STRANGERBABY", "陌生人", evInfo.temperature, retInfo.isOpenRelay, evInfo.img);
                                }
                            }
                        }
                        //人脸识别
                        else
                        {
                            EventInfo_IDCardFace info = evInfo.data;
                            EnumYzType yztp;
                            // With neither idcardNum nor personId present the event counts as
                            // card-only; otherwise it is card plus face and must have result 1 to
                            // pass.
                            if (String.IsNullOrEmpty(evInfo.idcardNum) && String.IsNullOrEmpty(evInfo.personId))
                                yztp = EnumYzType.OnlyIDCard;
                            else
                                yztp = EnumYzType.OnlyIDCardFace2;

                            // A card event without an id number is refused, and the log passes the
                            // card photo, the captured image and 0.
                            if (String.IsNullOrEmpty(info.idNumber))
                            {
                                retInfo.displayModColor = EnumColor.Red.ToString();
                                retInfo.ttsModContent = "未读取到身份证,禁止通行";
                                retInfo.displayModContent = "禁止通行";
                                retInfo.isOpenRelay = false;
                                mylst.Add(EnumYzType.OnlyIDCard, dt, "STRANGERBABY", "陌生人", evInfo.temperature, retInfo.isOpenRelay, evInfo.data.photoPathBase64, evInfo.img, 0);
                            }
                            else if (yztp == EnumYzType.OnlyIDCardFace2 && evInfo.result != 1 && info != null && !String.IsNullOrEmpty(info.idNumber))
                            {
                                retInfo.displayModColor = EnumColor.Red.ToString();
                                retInfo.ttsModContent = "人证比对失败,禁止通行";
                                retInfo.displayModContent = "人证比对失败,禁止通行";
                                retInfo.isOpenRelay = false;
                                mylst.Add(EnumYzType.OnlyIDCardFace2, dt, "STRANGERBABY", evInfo.result == 2 ? "人证比对失败" : "其他", evInfo.temperature, retInfo.isOpenRelay, evInfo.data.photoPathBase64, evInfo.img, 0);
                            }
                            else
                            {
                                // Preset as a pass; the branches below overwrite these fields with
                                // a denial when the id number matches no employee.
                                retInfo.ttsModContent = "请通行";
                                retInfo.displayModContent = string.Format("{0}请通行", info.name);
                                retInfo.isOpenRelay = true;

                                // Matches the ID-card number to an employee, filling gh, the name
                                // and the visitor flag.
                                BLL.EmpInfo.GetEmpByShenfenzheng(mac, info.idNumber, ref gh, ref ggh, ref ggroup, ref name, ref isBaby);
                                if (!String.IsNullOrEmpty(gh))
                                {
                                    retInfo.displayModColor = EnumColor.Green.ToString();

                                    if (gh != "")
                                    {
                                        // KaoqinNo is still empty on this path, so the record is
                                        // tied to the employee id parsed from gh and the looked-up
                                        // name.
                                        BLL.KqJLUpload.AddJL(mac, Int32.Parse(gh), KaoqinNo, name, ggroup, evInfo.img, System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, evInfo.temperature, ref errMsg);
                                        if (yztp == EnumYzType.OnlyIDCard)
                                        {
                                            retInfo.ttsModContent = string.Format("{0}{1}{2},请通行", isBaby ? "访客" : "", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                            retInfo.displayModContent = string.Format("{0}{1}{2}请通行", isBaby ? "访客" : "", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                        }
                                        else
                                        {
                                            retInfo.ttsModContent = string.Format("{0}{1}{2}比对成功,请通行", isBaby ? "访客" : "", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                            retInfo.displayModContent = string.Format("{0}{1}{2}请通行", isBaby ? "访客" : "", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                        }

                                        retInfo.isOpenRelay = true;
                                    }
                                    else
                                    {
                                        isBaby = true;
                                        retInfo.ttsModContent = string.Format("{0}{1}{2},禁止通行", isBaby ? "访客" : "访客", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                        retInfo.displayModContent = string.Format("{0}{1}{2}禁止通行", isBaby ? "访客" : "访客", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                        retInfo.isOpenRelay = false;
                                    }
                                }
                                else
                                {
                                    // An ID holder with no employee match is treated as a visitor
                                    // and denied; the ternary yields 访客 in both cases.
                                    isBaby = true;
                                    retInfo.ttsModContent = string.Format("{0}{1}{2},禁止通行", isBaby ? "访客" : "访客", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                    retInfo.displayModContent = string.Format("{0}{1}{2}禁止通行", isBaby ? "访客" : "访客", info.name, temper > 0 ? temper.ToString() + "度" : "");
                                    retInfo.isOpenRelay = false;
                                }
                                // Card-only events log just the card photo; card-plus-face events
                                // also log the captured image and 1 or 0 from the comparison
                                // result.
                                if (yztp == EnumYzType.OnlyIDCard)
                                {
                                    mylst.AddBlack(yztp, dt, info.idNumber, info.name, evInfo.temperature,
                                        retInfo.isOpenRelay, evInfo.data.photoPathBase64, false);
                                }
                                else
                                {
                                    mylst.AddBlack(yztp, dt, info.idNumber, info.name, evInfo.temperature,
                                        retInfo.isOpenRelay, evInfo.data.photoPathBase64, evInfo.img,
                                        evInfo.result == 1 ? 1 : 0, false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the device is not cached or the body carries no event object.
                    retInfo.displayModColor = EnumColor.Red.ToString();
                    retInfo.ttsModContent = string.Format("设备未添加");
                    retInfo.displayModContent = "未授权禁止通行";
                    retInfo.isOpenRelay = false;
                }
            }
            catch (Exception ex)
            {
                retInfo.displayModColor = EnumColor.Red.ToString();
                retInfo.ttsModContent = "验证异常";
                retInfo.displayModContent = "验证异常";
                retInfo.isOpenRelay = false;
                // Any exception denies with "验证异常"; the log entry holds only a formatted
                // timestamp.
                LogManage.WriteLog11(AccessLog.AllLogType.light.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
            }
            finally
            {
                // Clear and ClearHeaders drop anything already buffered, the CORS headers echo
                // Origin and the requested headers or fall back to "*", and Response.End ends the
                // request after the JSON is written.
                backInfo = JsonConvert.SerializeObject(retInfo);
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
