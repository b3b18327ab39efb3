/*
 * Handles a JSON callback from an access-control device and answers with a pass-or-deny reply for
 * it to show, speak and act on. The deviceKey query value selects a cached device entry, and the
 * body's event picks one of three paths: stranger, face matched to an employee, or ID card with or
 * without a face. Known people have their health code checked through E7SM4JDD.SM4ExecuteByCache.
 * Each outcome is recorded through MachineYzList and, where an employee is found, through
 * KqJLUpload. Every path, including exceptions, ends by serialising the same EventBackInfoJKM
 * object as the response.
 */
using System;
using System.Web;
using Model.velvaRo;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// jdd 健康码回调
    /// </summary>
    public class callbackHealthJDD : IHttpHandler
    {
        /// <summary>
        /// Every branch below sets colour, spoken text, display text and the relay flag on reObj.
        /// Branches that set none of them, such as an unhandled event type, return reObj with the
        /// values its constructor gave it.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string retStr = "";
            string accCode = "";

            Model.velvaRo.BackInfo bInfo = null;
            EventInfo eInfo = null;
            // Created before the try block so the catch and finally blocks can still fill in and
            // serialise a reply when reading or parsing the body throws.
            Model.velvaRo.EventBackInfoJKM reObj = new Model.velvaRo.EventBackInfoJKM(3);

            try
            {
                // deviceKey is the only query value used for a decision, as the key into the
                // device cache.
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string eventType = HttpContext.Current.Request.QueryString["event"];

                // The whole body is read in one call into a buffer sized to the stream length,
                // then decoded as UTF-8 before JSON parsing.
                System.IO.Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                string bodyString = System.Text.Encoding.UTF8.GetString(b);

                bInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.velvaRo.BackInfo>(bodyString);
                // The JSON "event" object is reached through the verbatim identifier @event
                // because event is a C# keyword.
                eInfo = bInfo.@event;


                Model.LTPCache localCache = DAL.cache.GetCache(deviceKey);
                // A device with no cache entry, or a body with no event, skips all checks and gets
                // the "设备未授权" denial further down.
                if (localCache != null && eInfo != null)
                {
                    // Built once per request from the device cache, the interface type as text and
                    // the photo path. Every passage record in this request goes through this
                    // instance.
                    BLL.MachineYzList uploadML = new BLL.MachineYzList(localCache, Global.interType.ToString(), Global.HRServerPhotoPath);

                    Model.velvaRo.JKM_JDD jkmApi = null;
                    BLL.velvaRo.E7SM4JDD jkmExecute = new BLL.velvaRo.E7SM4JDD();
                    Model.velvaRo.JKM_JDD_Ret jkmRet = null;
                    bool check = false;
                    string msg = "";
                    // Only the green, red and orange branches change this. A failed or unknown
                    // health check is therefore recorded as Error.
                    Model.EnumJKM jkmResult = Model.EnumJKM.Error;

                    string empID = "", jobNumber = "", idCard = "", idName = "";
                    string empImg = "";
                    bool checkHasEmpFace = false;
                    // Taken once, so all passage records from one request share a timestamp. The
                    // attendance calls pass their own DateTime.Now instead.
                    DateTime forceNow = DateTime.Now;
                    string assKq_ID = "";

                    // Only event type 5 is handled. For any other value the reply keeps its
                    // constructed values apart from the masking at the end.
                    if (eInfo.eventType == 5)
                    {
                        // With no data block the event is face-only and identified by personId. A
                        // data block means ID card fields are present.
                        if (eInfo.data == null)
                        {
                            // A missing personId is treated the same as the literal "STRANGERBABY"
                            // and is denied without any lookup.
                            if (eInfo.personId == "STRANGERBABY" || String.IsNullOrEmpty(eInfo.personId))  //陌生人通行
                            {
                                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                reObj.ttsModContent = string.Format("访客禁止通行");
                                reObj.displayModContent = string.Format("访客禁止通行");
                                reObj.isOpenRelay = false;

                                uploadML.Add(Model.EnumYzType.Face, forceNow, "STRANGERBABY", "陌生人", eInfo.temperature, reObj.isOpenRelay, eInfo.img);
                            }
                            else
                            {
                                #region 健康码
                                // When Global.interType is 1, the employee is found by department
                                // and personId, and a positive id becomes empID. Otherwise
                                // GetEmpByKaoqinhao fills empID directly. In both cases an empty
                                // empID means the person is unknown.
                                if (Global.interType == 1) //供笛
                                {
                                    int id = 0;
                                    DAL.cache.GetGongDiEmp(localCache.DeptID, eInfo.personId, ref id, ref idCard, ref idName);
                                    if (id > 0)
                                    {
                                        empID = id.ToString();
                                    }
                                }
                                else
                                {
                                    BLL.EmpInfo.GetEmpByKaoqinhao(localCache, eInfo.personId, ref empID, ref jobNumber, ref idCard, ref idName, ref checkHasEmpFace);
                                }
                                if (!string.IsNullOrEmpty(empID))
                                {
                                    reObj.name = idName;
                                    reObj.idCard = idCard;

                                    // Without an ID number the health code cannot be queried. This
                                    // denial writes no passage record.
                                    if (string.IsNullOrEmpty(idCard))
                                    {
                                        reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                        reObj.ttsModContent = string.Format("无有效身份证号码");
                                        reObj.displayModContent = string.Format("无有效身份证号码");
                                        reObj.isOpenRelay = false;
                                    }
                                    else
                                    {
                                        // The attendance record is added before the health-code
                                        // query, so it is written whatever colour comes back.
                                        BLL.KqJLUpload.AddJL(localCache, eInfo.personId, eInfo.img, System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eInfo.temperature, ref assKq_ID);
                                        jkmApi = new Model.velvaRo.JKM_JDD(idCard, idName, "", eInfo.img);
                                        // The call reports through its ref parameters. check false
                                        // means the query itself failed, and msg is then logged.
                                        // jkmRet is read only when check is true.
                                        jkmExecute.SM4ExecuteByCache(jkmApi, true, ref check, ref msg, ref jkmRet);
                                        if (check)
                                        {
                                            // Green needs healthCode 1 and code 99 together. For
                                            // example, healthCode 1 with code 0 falls to the final
                                            // else, so the reply is "健康码检验失败", the relay stays
                                            // closed and jkmResult stays Error.
                                            if (jkmRet.healthCode == 1 && jkmRet.code == 99) //绿码
                                            {
                                                jkmResult = Model.EnumJKM.Success;
                                                //base64
                                                reObj.imgBase64 =BLL.JKMImage.GetCache("lvma_1.png");
                                                reObj.displayModColor = Model.velvaRo.EnumColor.Green.ToString();
                                                reObj.qrCodeStatus = "00";
                                                // The temperature is prefixed only when present.
                                                // Temperature "36.5" gives "36.5度,绿码请通行" spoken and
                                                // "36.5度绿码请通行" displayed. An empty value gives
                                                // ",绿码请通行" and "绿码请通行".
                                                reObj.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.displayModContent = string.Format("{0}绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.isOpenRelay = true;
                                            }
                                            else if (jkmRet.healthCode == 3)//红码
                                            {
                                                jkmResult = Model.EnumJKM.Forbid;
                                                //base64
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("hongma_1.png");
                                                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                                reObj.ttsModContent = string.Format("{0},红码禁止通行", idName);
                                                reObj.displayModContent = string.Format("红码禁止通行");
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("hongma_1.png");
                                                reObj.isOpenRelay = false;
                                                // qrCodeStatus is "00" for green and "01" for red
                                                // and orange. The failure branch leaves it unset.
                                                reObj.qrCodeStatus = "01";
                                            }
                                            else if (jkmRet.healthCode == 100)//橙码
                                            {
                                                jkmResult = Model.EnumJKM.CChangeM;
                                                //base64
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("huangma_1.png");
                                                reObj.displayModColor = Model.velvaRo.EnumColor.Orange.ToString();
                                                reObj.ttsModContent = string.Format("{0},橙码禁止通行", idName);
                                                reObj.displayModContent = string.Format("橙码禁止通行");
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("huangma_1.png");
                                                reObj.isOpenRelay = false;
                                                reObj.qrCodeStatus = "01";
                                            }
                                            else
                                            {
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("hongma_1.png");
                                                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                                reObj.ttsModContent = string.Format("{0},健康码检验失败", idName);
                                                reObj.displayModContent = string.Format("健康码检验失败");
                                                reObj.isOpenRelay = false;
                                            }
                                            // In the face path the health-code record is written
                                            // only when the query succeeded. The check-false
                                            // branch below only logs.
                                            uploadML.AddJKM(Model.EnumYzType.Face, forceNow, idCard, idName, eInfo.temperature, reObj.isOpenRelay, eInfo.img, jkmResult);
                                        }
                                        else
                                        {
                                            reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                            reObj.ttsModContent = string.Format("校验失败,禁止通行");
                                            reObj.displayModContent = string.Format("校验失败禁止通行");
                                            reObj.isOpenRelay = false;
                                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.EventInfoJKM.ToString(), "健康码请求失败:" + msg);
                                        }
                                    }
                                }
                                else //判断非法用户
                                {
                                    // A personId that matches no employee is denied and recorded
                                    // under the same stranger identity as an anonymous face.
                                    reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                    reObj.ttsModContent = string.Format("非法用户,禁止通行");
                                    reObj.displayModContent = string.Format("非法用户,禁止通行");
                                    reObj.isOpenRelay = false;
                                    uploadML.Add(Model.EnumYzType.Face, forceNow, "STRANGERBABY", "陌生人", eInfo.temperature, reObj.isOpenRelay, eInfo.img);
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            //有身份证信息的情况下
                            EventInfo_IDCardFace eic = eInfo.data;
                            // Card events default to Face here, but one of the two branches below
                            // always overwrites it.
                            Model.EnumYzType eyc = Model.EnumYzType.Face;

                            // With neither idcardNum nor personId the event is card-only (IDCard).
                            // Otherwise it is a card plus face comparison (IDFace). Both branches
                            // take the number and name from the card data.
                            if (String.IsNullOrEmpty(eInfo.idcardNum) && String.IsNullOrEmpty(eInfo.personId))
                            {
                                eyc = Model.EnumYzType.IDCard;
                                idCard = eic.idNumber;
                                idName = eic.name;
                            }
                            else
                            {
                                eyc = Model.EnumYzType.IDFace;
                                idCard = eic.idNumber;
                                idName = eic.name;
                            }

                            // A card event without a number is denied and recorded as an IDCard
                            // stranger. The record carries the card photo, the face image and 0.
                            if (string.IsNullOrEmpty(eic.idNumber))
                            {
                                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                reObj.ttsModContent = string.Format("未读取到身份证,禁止通行");
                                reObj.displayModContent = string.Format("禁止通行");
                                reObj.isOpenRelay = false;

                                uploadML.Add(Model.EnumYzType.IDCard, forceNow, "STRANGERBABY", "陌生人", eInfo.temperature, reObj.isOpenRelay, eInfo.data.photoPathBase64, eInfo.img, 0);
                            }
                            else if (eyc == Model.EnumYzType.IDFace && eInfo.result != 1 && eic != null && !string.IsNullOrEmpty(eic.idNumber))
                            {
                                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                reObj.ttsModContent = string.Format("人证比对失败,禁止通行");
                                reObj.displayModContent = string.Format("人证比对失败,禁止通行");
                                reObj.isOpenRelay = false;

                                uploadML.Add(Model.EnumYzType.IDFace, forceNow, "STRANGERBABY", (
                                    eInfo.result == 2 ? "人证比对失败" : "其他"), eInfo.temperature, reObj.isOpenRelay, eInfo.data.photoPathBase64, eInfo.img, 0);
                            }
                            else
                            {
                                #region 健康码
                                // Reached for card-only events and for card plus face events whose
                                // comparison result is 1.
                                reObj.name = idName;
                                reObj.idCard = idCard;

                                // The health query sends the photo from the card data, not the
                                // captured face image.
                                jkmApi = new Model.velvaRo.JKM_JDD(eic.idNumber, eic.name, "", eInfo.data.photoPathBase64);
                                jkmExecute.SM4ExecuteByCache(jkmApi, true, ref check, ref msg, ref jkmRet);
                                if (check)
                                {
                                    // The employee lookup and attendance record happen only on
                                    // green. Whether an employee is found, the green reply text,
                                    // relay and image are the same. empID decides only whether
                                    // AddJL is called.
                                    if (jkmRet.healthCode == 1 && jkmRet.code == 99) //绿码
                                    {
                                        jkmResult = Model.EnumJKM.Success;
                                        reObj.displayModColor = Model.velvaRo.EnumColor.Green.ToString();

                                        if (Global.interType == 1) //供笛
                                        {
                                            int id = 0;
                                            // When Global.interType is 1, the employee is looked
                                            // up by department and ID number, and a positive id
                                            // becomes empID. Otherwise GetEmpByShenfenzheng fills
                                            // empID.
                                            DAL.cache.GetGongDiEmpByShenFenzheng(localCache.DeptID, idCard, ref id, ref jobNumber, ref assKq_ID, ref idName);
                                            if (id > 0)
                                            {
                                                empID = id.ToString();
                                            }
                                        }
                                        else
                                        {
                                            BLL.EmpInfo.GetEmpByShenfenzheng(localCache, eic.idNumber, ref empID, ref jobNumber, ref assKq_ID, ref idName, ref checkHasEmpFace);
                                        }
                                        if (!string.IsNullOrEmpty(empID))
                                        {

                                            reObj.displayModColor = Model.velvaRo.EnumColor.Green.ToString();
                                            if (empID != "")
                                            {
                                                // The attendance photo is the card photo for
                                                // card-only events and the face capture for IDFace
                                                // events. empID is parsed back to an int for this
                                                // overload.
                                                BLL.KqJLUpload.AddJL(localCache, int.Parse(empID), idCard, idName, assKq_ID, eyc == Model.EnumYzType.IDCard ? eInfo.data.photoPathBase64 : eInfo.img, System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eInfo.temperature, ref assKq_ID);

                                                reObj.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.displayModContent = string.Format("{0}绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.isOpenRelay = true;
                                                //base64
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("lvma_1.png");
                                            }
                                            else
                                            {
                                                reObj.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.displayModContent = string.Format("{0}绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                                reObj.isOpenRelay = true;
                                                //base64
                                                reObj.imgBase64 = BLL.JKMImage.GetCache("lvma_1.png");

                                            }
                                        }
                                        else
                                        {
                                            reObj.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                            reObj.displayModContent = string.Format("{0}绿码请通行", string.IsNullOrEmpty(eInfo.temperature) ? "" : eInfo.temperature + "度");
                                            reObj.isOpenRelay = true;
                                            //base64
                                            reObj.imgBase64 = BLL.JKMImage.GetCache("lvma_1.png");

                                        }
                                        reObj.qrCodeStatus = "00";
                                    }
                                    else if (jkmRet.healthCode == 3)//红码
                                    {
                                        jkmResult = Model.EnumJKM.Forbid;
                                        reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();

                                        // The red spoken text uses the name read from the card,
                                        // while the orange branch below uses the name returned by
                                        // the health query.
                                        reObj.ttsModContent = string.Format("{0},红码禁止通行", eic.name);
                                        reObj.displayModContent = string.Format("红码禁止通行");
                                        //base64
                                        reObj.imgBase64 = BLL.JKMImage.GetCache("hongma_1.png");
                                        reObj.isOpenRelay = false;
                                        reObj.qrCodeStatus = "01";
                                    }
                                    else if (jkmRet.healthCode == 100)//橙码
                                    {
                                        jkmResult = Model.EnumJKM.CChangeM;
                                        reObj.displayModColor = Model.velvaRo.EnumColor.Orange.ToString();

                                        reObj.ttsModContent = string.Format("{0},橙码禁止通行", jkmRet.name);
                                        reObj.displayModContent = string.Format("橙码禁止通行");
                                        //base64
                                        reObj.imgBase64 = BLL.JKMImage.GetCache("huangma_1.png");
                                        reObj.isOpenRelay = false;
                                        reObj.qrCodeStatus = "01";
                                    }
                                    else
                                    {
                                        // Any other healthCode, or healthCode 1 without code 99,
                                        // ends here with jkmResult still Error.
                                        reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();

                                        reObj.ttsModContent = string.Format("{0},健康码检验失败", eic.name);
                                        reObj.displayModContent = string.Format("健康码检验失败");
                                        reObj.isOpenRelay = false;
                                    }
                                }
                                else
                                {
                                    reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                                    reObj.ttsModContent = string.Format("校验失败,禁止通行");
                                    reObj.displayModContent = string.Format("校验失败禁止通行");
                                    reObj.isOpenRelay = false;

                                    BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.EventInfoJKM.ToString(), "健康码请求失败:" + msg);
                                }
                                // Unlike the face path, this record is written even when the query
                                // failed. Card-only records carry just the card photo. IDFace
                                // records add the face image and 1 or 0 taken from the relay
                                // decision.
                                if (eyc == Model.EnumYzType.IDCard)
                                {
                                    uploadML.AddJKM(eyc, forceNow, eic.idNumber, eic.name, eInfo.temperature, reObj.isOpenRelay, eInfo.data.photoPathBase64, jkmResult);
                                }
                                else
                                {
                                    uploadML.AddJKM(eyc, forceNow, eic.idNumber, eic.name, eInfo.temperature, reObj.isOpenRelay, eInfo.data.photoPathBase64, eInfo.img, reObj.isOpenRelay ? 1 : 0, jkmResult);
                                }
                                #endregion
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the device key has no cache entry or the body has no event.
                    reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                    reObj.ttsModContent = string.Format("设备未授权");
                    reObj.displayModContent = "设备未授权";
                    reObj.isOpenRelay = false;
                }
                // An ID number of 15 or more characters is passed through ReplaceWithSpecialChar
                // with 3, 3 and "x". The response then carries that result instead of the value
                // from the card or employee record.
                if (!string.IsNullOrEmpty(reObj.idCard) && reObj.idCard.Length >= 15)
                {
                    reObj.idCard = DBUtility.Util.ReplaceWithSpecialChar(reObj.idCard, 3, 3, "x");
                }
                // Any non-empty name other than the literal "陌生人" is passed through
                // ReplaceWithSpecialChar with 1, 0 and "x" before serialisation.
                if (!string.IsNullOrEmpty(reObj.name) && reObj.name != "陌生人")
                {
                    reObj.name = DBUtility.Util.ReplaceWithSpecialChar(reObj.name, 1, 0, "x");
                }
            }
            catch (Exception)
            {
                // Any exception in parsing, lookup or recording ends in the "验证异常" denial. The
                // relay decision is overwritten to false even if a branch had already set it to
                // true.
                reObj.displayModColor = Model.velvaRo.EnumColor.Red.ToString();
                reObj.ttsModContent = string.Format("验证异常");
                reObj.displayModContent = "验证异常";
                reObj.isOpenRelay = false;
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.EventInfoJKM.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
            }
            finally
            {
                // The finally block runs on every path, so the device always gets a JSON reply
                // built from reObj.
                retStr = Newtonsoft.Json.JsonConvert.SerializeObject(reObj);

                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.EventInfoJKM.ToString(), "健康码-callbackHealthJDD:" + retStr);

                // Earlier output and headers are cleared, so the response holds only the headers
                // added here and the JSON.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string varOrig = context.Request.Headers["Origin"];
                // The Origin and Access-Control-Request-Headers request headers are echoed back,
                // and "*" is used when either is absent.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(varOrig) ? "*" : varOrig);
                String varOrigs = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(varOrigs) ? "*" : varOrigs);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(retStr);
                // Ends the response after the JSON is written, so nothing else is appended to it.
                context.Response.End();
            }
        }
        /// <summary>
        /// Returning false stops ASP.NET from reusing this handler instance, so each request gets a
        /// new one.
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
