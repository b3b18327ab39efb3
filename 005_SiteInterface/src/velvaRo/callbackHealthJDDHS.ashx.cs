/*
 * Replies to a device's pass-event callback with a health-code decision, identity fields and relay
 * state. The device key from the query string or body selects a cached LTPCache; an unknown device
 * or a missing event gets '设备未授权'. For eventType 5, card events resolve personId to an employee,
 * while face events take the ID number from the event data. Either way, E7SM4JDD.SM4ExecuteByCache
 * sets bLocalYZ, which decides between a green pass and a red refusal. MachineYzList and
 * KqJLUpload record the attempt, and the ID number and name are masked before the JSON is logged
 * and written.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using Model;
using BLL;
using DBUtility;
using Model.velvaRo;
using static Model.AccessLog;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// callback 的摘要说明
    /// </summary>
    public class callbackHealthJDDHS : IHttpHandler
    {

        /// <summary>
        /// Every path ends in the finally block, which serializes whatever eventBackInfo holds;
        /// exceptions become a red '验证异常' refusal instead of escaping.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string result = "";
            string requestString = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            // Built before the try so the catch and finally always have an object to fill and
            // send.
            EventBackInfoJKM eventBackInfo = new EventBackInfoJKM(3);
            try
            {
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备编号
                string time = HttpContext.Current.Request.QueryString["time"];//本次推送时间（精确到毫秒）
                string ip = HttpContext.Current.Request.QueryString["ip"]; //设备IP 或外网推送地址
                string _event = HttpContext.Current.Request.QueryString["event"];//事件 如验证、呼叫、消防等
                using (Stream stream = HttpContext.Current.Request.InputStream)
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    requestString = System.Text.Encoding.UTF8.GetString(bytes);
                    // Malformed JSON throws here and is answered with the '验证异常' refusal.
                    backInfo = JsonConvert.DeserializeObject<BackInfo>(requestString);
                    eventInfo = backInfo.@event;
                    // The body's deviceKey is used only when the query string carries none.
                    if (string.IsNullOrEmpty(deviceKey))
                    {
                        deviceKey = backInfo.deviceKey;
                    }
                }
                // Null means the device key is not registered; that, or a missing event, leads to
                // the '设备未授权' reply in the else branch below.
                LTPCache model = DAL.cache.GetCache(deviceKey);
                if (model != null && eventInfo != null)
                {
                    #region 成功处理

                    BLL.MachineYzList yzBll = new BLL.MachineYzList(model, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string empno = "";
                    string idcard = "";
                    string name = "";
                    // jkmParam carries the request to SM4ExecuteByCache, and jkmResult, bLocalYZ
                    // and strLocalYZErrorInfo carry back its answer, verdict and error text;
                    // otherInfo holds the test details attached to the recorder.
                    JKM_JDD jkmParam = null;
                    BLL.velvaRo.E7SM4JDD bllqj = new BLL.velvaRo.E7SM4JDD() { };
                    JKM_JDD_Ret jkmResult = null;
                    Model.MachineYzList otherInfo = new Model.MachineYzList();
                    bool bLocalYZ = false;
                    string strLocalYZErrorInfo = "";
                    // Stays 未知 unless a health-code check succeeds, so a face attempt whose check
                    // fails is recorded with that value.
                    EnumJKM jkmType = EnumJKM.未知;
                    string strEmpIdNo = "";
                    string strDeptName = "";
                    string strEmpName = "";
                    bool bEmpJieguoma = false;
                    DateTime dtTime = DateTime.Now;
                    string jieguoma = "";

                    // Only eventType 5 is handled; other types leave eventBackInfo at its
                    // defaults.
                    if (eventInfo.eventType == 5)
                    {
                        #region 验证成功后处理

                        // No data block means a card event; a data block means a face event with
                        // ID details, which is handled in the else branch.
                        if ((eventInfo.data == null))
                        {//卡验证
                            // STRANGERBABY or an empty personId means no person was matched, so
                            // the pass is refused and recorded as 陌生人.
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
                                // With interType 1 the person is looked up by department and
                                // personId through the cache, and only a positive empid counts as
                                // found; otherwise GetEmpByKaoqinhao fills empno, department, ID
                                // number and name by ref.
                                if (Global.interType == 1) //工地获取信息
                                {
                                    int empid = 0;
                                    DAL.cache.GetGongDiEmp(model.DeptID, eventInfo.personId, ref empid, ref strEmpIdNo, ref strEmpName);
                                    if (empid > 0)
                                    {
                                        empno = empid.ToString();
                                    }
                                }
                                else
                                {

                                    EmpInfo.GetEmpByKaoqinhao(model, eventInfo.personId, ref empno, ref strDeptName, ref strEmpIdNo, ref strEmpName, ref bEmpJieguoma);
                                }
                                // An empty empno means no employee was found, so the attempt is
                                // refused and recorded as a stranger.
                                if (!string.IsNullOrEmpty(empno))
                                {
                                    // Name and ID number are put on the reply here and are masked
                                    // just before it is serialized.
                                    eventBackInfo.name = strEmpName;
                                    eventBackInfo.idCard = strEmpIdNo;
                                    // Without an ID number the health code cannot be queried, so
                                    // the pass is refused; this branch writes no MachineYzList
                                    // record.
                                    if (string.IsNullOrEmpty(strEmpIdNo))
                                    {
                                        eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                        eventBackInfo.ttsModContent = "无有效身份证号码";
                                        eventBackInfo.displayModContent = "无有效身份证号码";
                                        eventBackInfo.isOpenRelay = false;
                                    }
                                    else
                                    {
                                        //保存人脸记录
                                        string facerzimg = "";
                                        // The face image is stored via AddJL before the
                                        // health-code query, so it is saved even when the query
                                        // later refuses the pass.
                                        KqJLUpload.AddJL(model, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref facerzimg);

                                        // The query uses the employee's ID number and name, the
                                        // device's machine_sn and the captured image; the verdict
                                        // comes back through bLocalYZ, strLocalYZErrorInfo and
                                        // jkmResult.
                                        jkmParam = new JKM_JDD(strEmpIdNo, strEmpName, model.machine_sn, eventInfo.img);
                                        bllqj.SM4ExecuteByCache(jkmParam, false, ref bLocalYZ, ref strLocalYZErrorInfo, ref jkmResult);
                                        if (bLocalYZ)
                                        {
                                            #region  绿码处理流程


                                            jkmType = EnumJKM.绿码;
                                            eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                            // nucleicDate and vaccinateDate both take hsjcsj; the
                                            // other result fields are copied across unchanged.
                                            eventBackInfo.nucleicDate = eventBackInfo.vaccinateDate = jkmResult.hsjcsj;
                                            eventBackInfo.nucleicStatus = jkmResult.hsjcjg;
                                            eventBackInfo.vaccinate = jkmResult.hsjcjgmc;
                                            eventBackInfo.qrCodeStatus = "00";
                                            // Example: temperature "36.5" gives the voice text
                                            // "36.5度,绿码请通行" and the screen text "36.5度绿码请通行"; an
                                            // empty temperature gives ",绿码请通行" and "绿码请通行".
                                            eventBackInfo.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度");
                                            eventBackInfo.displayModContent = string.Format("{0}绿码请通行", (string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度"));
                                            eventBackInfo.isOpenRelay = true;
                                            otherInfo = new Model.MachineYzList();
                                            otherInfo.vaccineStatus = jkmResult.hsjcjgmc;
                                            otherInfo.nucleicAcidTest = jkmResult.hsjcjg;
                                            otherInfo.nucleicAcidOrgan = "";
                                            // DateTime.Parse throws on text it cannot read; the
                                            // catch then replaces this green reply with '验证异常' and
                                            // a shut relay.
                                            if (!string.IsNullOrEmpty(jkmResult.hsjcsj))
                                            {
                                                otherInfo.nucleicAcidTime = DateTime.Parse(jkmResult.hsjcsj);
                                            }
                                            // Set before AddJKM so the test details are saved with
                                            // this record.
                                            yzBll.modelAddHs = otherInfo;



                                            #endregion
                                            // The person key joins the ID number and employee
                                            // number with '+'; for example, ID "A1" and empno "42"
                                            // give "A1+42".
                                            yzBll.AddJKM(EnumYzType.卡验证, dtTime, string.Format("{0}+{1}", strEmpIdNo, empno), strEmpName, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.img, jkmType);
                                        }
                                        else
                                        {
                                            eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                            eventBackInfo.ttsModContent = string.Format("校验失败,禁止通行");
                                            eventBackInfo.displayModContent = string.Format("校验失败禁止通行");
                                            eventBackInfo.isOpenRelay = false;
                                            // Card refusals from the health-code check are only
                                            // logged with the error text; no MachineYzList record
                                            // is written for them.
                                            BLL.LogManage.WriteLog(AllLogType.Jkm.ToString(), string.Format("健康码请求失败:{0}", strLocalYZErrorInfo));
                                        }
                                    }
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
                        //电信库身份证 和为库信息对比判断

                            var evendata = eventInfo.data;
                            EnumYzType yzType;
                            // An event with neither idcardNum nor personId is treated as an online
                            // stranger; both cases take the ID number and name from the data
                            // block.
                            if (string.IsNullOrEmpty(eventInfo.idcardNum) && string.IsNullOrEmpty(eventInfo.personId))
                            {
                                yzType = EnumYzType.陌生人online;
                                idcard = evendata.idNumber;
                                name = evendata.name;
                            }
                            else
                            {
                                yzType = EnumYzType.人脸验证;
                                idcard = evendata.idNumber;
                                name = evendata.name;
                            }
                            // A data block without an ID number cannot be checked, so the event is
                            // refused and recorded as a stranger with both the data photo and the
                            // captured image.
                            if (string.IsNullOrEmpty(evendata.idNumber))
                            {
                                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                eventBackInfo.ttsModContent = "未读取到身份证,禁止通行";
                                eventBackInfo.displayModContent = "禁止通行";
                                eventBackInfo.isOpenRelay = false;
                                //是否记录
                                yzBll.Add(EnumYzType.陌生人online, dtTime, "STRANGERBABY", "陌生人", eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, 0);
                            }
                            else if (yzType == EnumYzType.人脸验证 && eventInfo.result != 1 && evendata != null && !string.IsNullOrEmpty(evendata.idNumber))
                            {
                                // A 人脸验证 event whose result is not 1 means the face and the
                                // document did not match; the record reads '人证比对失败' when result is
                                // 2 and '其他' otherwise.
                                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                eventBackInfo.ttsModContent = "人证比对失败,禁止通行";
                                eventBackInfo.displayModContent = "人证比对失败,禁止通行";
                                eventBackInfo.isOpenRelay = false;
                                //是否记录
                                yzBll.Add(EnumYzType.人脸验证, dtTime, "STRANGERBABY", (eventInfo.result == 2 ? "人证比对失败" : "其他"), eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, 0);
                            }
                            else
                            {
                                evendata.idNumber = idcard;
                                evendata.name = name;
                                eventBackInfo.name = name;
                                eventBackInfo.idCard = idcard;

                                // Face events query with the data block's photo rather than the
                                // captured image.
                                jkmParam = new JKM_JDD(evendata.idNumber, evendata.name, model.machine_sn, eventInfo.data.photoPathBase64);
                                bllqj.SM4ExecuteByCache(jkmParam, false, ref bLocalYZ, ref strLocalYZErrorInfo, ref jkmResult);
                                if (bLocalYZ)
                                {
                                    #region 人脸绿码处理流程

                                    jkmType = EnumJKM.绿码;
                                    eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                    // After a green result the employee is looked up by ID number,
                                    // through the department cache for interType 1 or via
                                    // GetEmpByShenfenzheng otherwise; the lookup writes back into
                                    // name by ref.
                                    if (Global.interType == 1) //工地获取信息
                                    {
                                        int empid = 0;
                                        DAL.cache.GetGongDiEmpByShenFenzheng(model.DeptID, evendata.idNumber, ref empid, ref strDeptName, ref strEmpIdNo, ref name);
                                        if (empid > 0)
                                        {
                                            empno = empid.ToString();
                                        }
                                    }
                                    else
                                    {
                                        //校园获取获取员工ID
                                        EmpInfo.GetEmpByShenfenzheng(model, evendata.idNumber, ref empno, ref strDeptName, ref strEmpIdNo, ref name, ref bEmpJieguoma);
                                    }
                                    // A found employee also gets an attendance entry through
                                    // AddJL, which stores the data photo for online strangers and
                                    // the captured image otherwise.
                                    if (!string.IsNullOrEmpty(empno))
                                    {
                                        eventBackInfo.displayModColor = EnumColor.绿色.ToString();
                                        //记录闸机考勤流水
                                        KqJLUpload.AddJL(model, int.Parse(empno), idcard, name, strEmpIdNo, yzType == EnumYzType.陌生人online ? eventInfo.data.photoPathBase64 : eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref jieguoma);
                                        eventBackInfo.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度");
                                        eventBackInfo.displayModContent = string.Format("{0}绿码请通行", (string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度"));
                                        eventBackInfo.isOpenRelay = true;

                                    }
                                    else
                                    {

                                        // No employee was found, but the health code is green, so
                                        // the pass still opens, without an attendance entry.
                                        eventBackInfo.ttsModContent = string.Format("{0},绿码请通行", string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度");
                                        eventBackInfo.displayModContent = string.Format("{0}绿码请通行", (string.IsNullOrEmpty(eventInfo.temperature) ? "" : eventInfo.temperature + "度"));
                                        eventBackInfo.isOpenRelay = true;
                                    }



                                    // These fields are filled after the branch, so they apply
                                    // whether or not an employee was found.
                                    eventBackInfo.qrCodeStatus = "00";
                                    eventBackInfo.nucleicDate = eventBackInfo.vaccinateDate = jkmResult.hsjcsj;
                                    eventBackInfo.nucleicStatus = jkmResult.hsjcjg;
                                    eventBackInfo.vaccinate = jkmResult.hsjcjgmc;
                                    otherInfo = new Model.MachineYzList();
                                    otherInfo.vaccineStatus = jkmResult.hsjcjgmc;
                                    otherInfo.nucleicAcidTest = jkmResult.hsjcjg;
                                    otherInfo.nucleicAcidOrgan = "";
                                    if (!string.IsNullOrEmpty(jkmResult.hsjcsj))
                                    {
                                        otherInfo.nucleicAcidTime = DateTime.Parse(jkmResult.hsjcsj);
                                    }
                                    yzBll.modelAddHs = otherInfo;
                                    #endregion
                                }
                                else
                                {
                                    // A failed check refuses the pass and logs
                                    // strLocalYZErrorInfo; the attempt is still recorded below
                                    // with jkmType 未知.
                                    eventBackInfo.displayModColor = EnumColor.红色.ToString();
                                    eventBackInfo.ttsModContent = string.Format("校验失败,禁止通行");
                                    eventBackInfo.displayModContent = string.Format("校验失败禁止通行");
                                    eventBackInfo.isOpenRelay = false;
                                    BLL.LogManage.WriteLog(AllLogType.Jkm.ToString(), string.Format("健康码请求失败:{0}", strLocalYZErrorInfo));

                                }

                                // Both outcomes of the query are recorded: online strangers with
                                // the data photo only, and face verifications with both images and
                                // 1 or 0 for the relay decision.
                                if (yzType == EnumYzType.陌生人online)
                                {
                                    yzBll.AddJKM(yzType, dtTime, string.Format("{0}+{1}", evendata.idNumber, empno), evendata.name, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, jkmType);
                                }
                                else
                                {
                                    yzBll.AddJKM(yzType, dtTime, string.Format("{0}+{1}", evendata.idNumber, empno), evendata.name, eventInfo.temperature, eventBackInfo.isOpenRelay, eventInfo.data.photoPathBase64, eventInfo.img, eventBackInfo.isOpenRelay ? 1 : 0, jkmType);
                                }
                            }
                        }


                        #endregion
                    }
                    #endregion
                }
                else
                {
                    // Reached when the device key is unknown or the body has no event.
                    eventBackInfo.displayModColor = EnumColor.红色.ToString();
                    eventBackInfo.ttsModContent = string.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;
                }
                // Masking runs on every path that does not throw; ID numbers shorter than 15
                // characters and the name 陌生人 are left as they are.
                if (!string.IsNullOrEmpty(eventBackInfo.idCard) && eventBackInfo.idCard.Length >= 15)
                {
                    eventBackInfo.idCard = Util.ReplaceWithSpecialChar(eventBackInfo.idCard, 3, 3, "x");
                }
                if (!string.IsNullOrEmpty(eventBackInfo.name) && eventBackInfo.name != "陌生人")
                {
                    eventBackInfo.name = Util.ReplaceWithSpecialChar(eventBackInfo.name, 1, 0, "x");
                }

            }
            catch (Exception ex)
            {
                #region 异常信息
                // Any exception overrides earlier settings with a red '验证异常' reply and a shut
                // relay.
                eventBackInfo.displayModColor = EnumColor.红色.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                BLL.LogManage.WriteLog11(AllLogType.Jkm.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
                #endregion
            }
            finally
            {
                // The serialized reply is logged after masking and then written.
                result = JsonConvert.SerializeObject(eventBackInfo);
                BLL.LogManage.WriteLog11(AllLogType.Jkm.ToString(), string.Format("健康码-callbackHealthJDD:{0}", result));
                context.Response.Clear();
                context.Response.ClearHeaders();
                var origin = context.Request.Headers["Origin"];
                // CORS: the caller's Origin, or * if there is none, is echoed back, and requested
                // headers are echoed the same way.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);

                var headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                context.Response.Write(result);
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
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
