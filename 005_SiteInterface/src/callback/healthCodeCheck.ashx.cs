/*
 * Answers a gate device's health-code verification callback. The JSON body becomes a
 * Model.HealthCode, and the device is looked up in the cache by deviceIndexCode. authType then
 * picks the check: 0 passes an ID comparison straight through; 1 treats a short authMsg as a card
 * number and a longer one as a QR code to decode; 2 looks the person up by body.id. For a known
 * person the health status is queried, attendance and verification records are written, and
 * openGate tells the device whether to open. Every path, errors included, ends in the finally
 * block, which serializes retOBJ_js as the reply.
 */
using System;
using System.Web;
using System.IO;
using System.Text;
using Model;
using System.Security.Cryptography;
using System.Net.Mail;
using BLL;
using Newtonsoft.Json;
using Model.velvaRo;
using BLL.velvaRo;

namespace Site_Interface.callback
{
    /// <summary>
    /// healthCodeCheck 的摘要说明
    /// </summary>
    public class healthCodeCheck : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            #region step1
            string retStrData = "";
            string retStr = "";
            Model.HealthCode_CallBack.Root retOBJ_js = new Model.HealthCode_CallBack.Root();
            Model.HealthCode body = null;

            try
            {
                Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                // The body is read in one call into an array sized from the stream length. The
                // decoded text stays in retStr so the catch can log it.
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                retStr = Encoding.UTF8.GetString(bytes);

                body = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.HealthCode>(retStr);

                LogManage.WriteLog11(Model.AccessLog.AllLogType.DoorControl.ToString(), "healthCodeCheck:" + retStr);

                // A missing cache entry means the device is not registered; that case is handled
                // by the final else.
                Model.LTPCache lTPCache = DAL.cache.GetCache(body.deviceIndexCode);
                if (lTPCache != null)
                {
                    Model.velvaRo.JKM_FJM_Ret.Root jkm_res = null;
                    string kqh = "";
                    string emp_id = "";
                    string cardnum = "";
                    string empidcard = "";
                    string empname = "";
                    bool pass = false;
                    //分拣码
                    Model.velvaRo.JKM_FJM_SFZ jkm_check;
                    jkm_check = new Model.velvaRo.JKM_FJM_SFZ();
                    DateTime now = DateTime.Now;
                    // Built once per request and used below to record each verification, from the
                    // cached device, the interface type and the photo path.
                    BLL.MachineYzList machineYzList = new BLL.MachineYzList(lTPCache, Global.interType.ToString(), Global.HRServerPhotoPath);

                    // authType 0 opens the gate without any lookup and echoes the id and name sent
                    // by the device. Any authType other than 0, 1 or 2 leaves retOBJ_js as
                    // constructed, and that object is sent.
                    if (body.authType == 0)
                    {
                        retOBJ_js.code = 0;
                        retOBJ_js.msg = "验证成功";
                        retOBJ_js.data.eventId = body.eventId;
                        retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                        retOBJ_js.data.idCardNo = body.id;
                        retOBJ_js.data.personName = body.name;
                        retOBJ_js.data.healthCode = 1;
                        retOBJ_js.data.healthMsg = "人证比对成功";
                        retOBJ_js.data.ttsModContent = "人证比对成功";
                        retOBJ_js.data.openGate = 1;
                    }
                    else if (body.authType == 1)
                    {
                        //验证二维码
                        if (body.authMsg.Length <= 10)//岗位卡验证
                        {
                            // An authMsg of up to 10 characters is a card number, so "12345678"
                            // takes this path while a long QR payload goes to the decode branch.
                            // Under KqLTProFz the card is matched in the site cache for the
                            // device's DeptID, and emp_id is set only when a positive id comes
                            // back. kqh is filled only by the other lookup.
                            if (Global.interType == (int)Model.EnumMachineYzList.KqLTProFz)
                            {
                                int emp;
                                emp = 0;
                                DAL.cache.GetGongDiEmpByCardnum(lTPCache.DeptID, body.authMsg, ref emp, ref empidcard, ref empname);
                                if (emp > 0)
                                {
                                    emp_id = emp.ToString();
                                }
                            }
                            else
                            {
                                // Fills emp_id, kqh, cardnum, empidcard, empname and pass by ref;
                                // only empidcard decides what happens next.
                                BLL.EmpInfo.GetEmpByCardNum(lTPCache, body.authMsg, ref emp_id, ref kqh, ref cardnum, ref empidcard, ref empname, ref pass);
                            }
                            // An empty empidcard means no person was found, which leads to the
                            // pass-without-check branch below.
                            if (empidcard != "")
                            {
                                jkm_check.userName = empname;
                                jkm_check.userIdCard = empidcard;
                                jkm_check.checkTemperature = "";
                                // Starts as -1 cast to EnumJKM and is replaced in both branches
                                // that follow.
                                Model.EnumJKM jkm_result = (Model.EnumJKM)(-1);
                                // VilidZT fills jkm_res by ref. Only CheckFlag "TX" counts as a
                                // pass; a null response or null Data counts as a failure.
                                JKMTools.VilidZT(jkm_check, ref jkm_res);
                                if (jkm_res != null && jkm_res.Response.Data != null && jkm_res.Response.Data.CheckFlag == "TX")
                                {
                                    jkm_result = Model.EnumJKM.校验成功;
                                    string ddd = "";
                                    // A pass also writes an attendance record for kqh at the
                                    // current time; ddd receives output that is not read here.
                                    BLL.KqJLUpload.AddJL(lTPCache, kqh, "", DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, "-1", ref ddd);
                                    retOBJ_js.code = 0;
                                    retOBJ_js.msg = "验证成功";
                                    retOBJ_js.data.eventId = body.eventId;
                                    retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                                    retOBJ_js.data.idCardNo = body.id;
                                    retOBJ_js.data.personName = body.name;
                                    retOBJ_js.data.healthCode = 1;
                                    retOBJ_js.data.healthMsg = "绿码请通行";
                                    retOBJ_js.data.ttsModContent = "绿码请通行";
                                    retOBJ_js.data.openGate = 1;

                                    machineYzList.AddJKM(Model.EnumYzType.扫健康码, now, empidcard, empname, "-1", true, "", jkm_result);
                                }
                                else
                                {
                                    // A flag other than "TX" becomes 不允许通行, while a missing
                                    // response or Data becomes 无法获取用户健康状态. Both still reply with
                                    // code 0 and healthCode 1, so only openGate 2 tells the device
                                    // to refuse.
                                    if (jkm_res != null && jkm_res.Response.Data != null && jkm_res.Response.Data.CheckFlag != "TX")
                                        jkm_result = Model.EnumJKM.不允许通行;
                                    else
                                        jkm_result = Model.EnumJKM.无法获取用户健康状态;
                                    retOBJ_js.code = 0;
                                    retOBJ_js.msg = "验证成功";
                                    retOBJ_js.data.eventId = body.eventId;
                                    retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                                    retOBJ_js.data.idCardNo = body.id;
                                    retOBJ_js.data.personName = body.name;
                                    retOBJ_js.data.healthCode =1;
                                    retOBJ_js.data.healthMsg = "健康码检验失败";
                                    retOBJ_js.data.ttsModContent = "健康码检验失败";
                                    retOBJ_js.data.openGate = 2;//返回0：闸机保持原方向；1：闸机通行（正向）；2：闸机禁止通行（反向）。 

                                    machineYzList.AddJKM(Model.EnumYzType.扫健康码, now, empidcard, empname, "-1", false, "", jkm_result);
                                }
                            }
                            else//无员工信息，但是验证成功
                            {
                                // A card with no matching person is let through with no health
                                // check and no record written.
                                retOBJ_js.code = 0;
                                retOBJ_js.msg = "验证成功";
                                retOBJ_js.data.eventId = body.eventId;
                                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                                retOBJ_js.data.idCardNo = body.id;
                                retOBJ_js.data.personName = body.name;
                                retOBJ_js.data.healthCode =1;
                                retOBJ_js.data.healthMsg = "请通行";
                                retOBJ_js.data.ttsModContent = "请通行";
                                retOBJ_js.data.openGate = 1;
                            }
                        }
                        else//从二维码解密信息
                        {
                            // The QR payload is URL-encoded before decoding, and the encoded form
                            // replaces body.authMsg.
                            body.authMsg=System.Web.HttpUtility.UrlEncode(body.authMsg);
                            Model.JKM.RetJKM jkm_dec = BLL.JKM.GenJKMByQrStr(body.authMsg);
                            // status 200 means the payload decoded. Code "0" is the green case;
                            // any other code gives healthCode 2 and a refused gate.
                            if (jkm_dec.status == 200)
                            {
                                retOBJ_js.code = 0;
                                retOBJ_js.msg = "验证成功";
                                retOBJ_js.data.eventId = body.eventId;
                                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                                retOBJ_js.data.idCardNo = body.id;
                                retOBJ_js.data.personName = body.name;
                                retOBJ_js.data.healthCode =1;
                                if (jkm_dec.code == "0")
                                {
                                    retOBJ_js.data.healthCode = 1;
                                    retOBJ_js.data.healthMsg = "绿码请刷脸通行";
                                    retOBJ_js.data.ttsModContent = "绿码请刷脸通行";
                                    retOBJ_js.data.openGate = 0;//返回0：闸机保持原方向；1：闸机通行（正向）；2：闸机禁止通行（反向）。 
                                }
                                else
                                {
                                    retOBJ_js.data.healthCode = 2;
                                    retOBJ_js.data.healthMsg = "黄码禁止通行";
                                    retOBJ_js.data.ttsModContent = "黄码禁止通行";
                                    retOBJ_js.data.openGate = 2;
                                }
                                // The decoded ID number and name are kept for the verification
                                // record; after a failed decode both stay empty.
                                empidcard = jkm_dec.idcard;
                                empname = jkm_dec.name;
                            }
                            else
                            {
                                // A failed decode returns code 1 with blank identity fields.
                                retOBJ_js.code = 1;
                                retOBJ_js.msg = "验证失败";
                                retOBJ_js.data.eventId = body.eventId;
                                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;
                                retOBJ_js.data.idCardNo = "";
                                retOBJ_js.data.personName = "";
                                retOBJ_js.data.healthCode =0;
                                retOBJ_js.data.healthMsg = "健康码校验失败";
                                retOBJ_js.data.ttsModContent = "健康码校验失败";
                                retOBJ_js.data.openGate =2;//返回0：闸机保持原方向；1：闸机通行（正向）；2：闸机禁止通行（反向）。 
                            }

                            // Runs for both decode outcomes. The status argument is 0 only when
                            // jkm_dec.code is "0", and the pass flag is true unless openGate is 2.
                            // So a green code (openGate 0) is recorded as passed and a failed
                            // decode as not passed, along with the reported temperature and
                            // picture.
                            machineYzList.Add(Model.EnumYzType.扫健康码, now, empidcard, empname, jkm_dec.code == "0" ? 0 : 1, body.authTempture, retOBJ_js.data.openGate == 2 ? false : true, body.picData);
                        }

                    }
                    else if (body.authType == 2)//刷卡验证
                    {
                        // For a card swipe, body.id is the lookup key: it is matched in the site
                        // cache under KqLTProFz, or as an attendance number otherwise.
                        if (Global.interType == (int)Model.EnumMachineYzList.KqLTProFz)
                        {
                            int emp = 0;
                            emp = 0;
                            DAL.cache.GetGongDiEmp(lTPCache.DeptID, body.id, ref emp, ref empidcard, ref empname);
                            if (emp > 0)
                            {
                                emp_id = emp.ToString();
                            }
                        }
                        else
                        {
                            BLL.EmpInfo.GetEmpByKaoqinhao(lTPCache, body.id, ref emp_id, ref kqh, ref empidcard, ref empname, ref pass);
                        }
                        if (empidcard != "")//绑定过健康证
                        {
                            jkm_check.userName = empname;
                            jkm_check.userIdCard = empidcard;
                            jkm_check.checkTemperature = "";
                            Model.EnumJKM jkm_result = (Model.EnumJKM)(-1);
                            JKMTools.VilidZT(jkm_check, ref jkm_res);
                            if (jkm_res != null && jkm_res.Response.Data != null && jkm_res.Response.Data.CheckFlag == "TX")
                            {
                                jkm_result = Model.EnumJKM.校验成功;
                                string ddd = "";
                                // This attendance record uses body.id directly as the attendance
                                // number, whereas authType 1 uses kqh.
                                BLL.KqJLUpload.AddJL(lTPCache, body.id, "", DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, "-1", ref ddd);
                                retOBJ_js.code = 0;
                                retOBJ_js.msg = "验证成功";
                                retOBJ_js.data.eventId = body.eventId;
                                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;
                                
                                retOBJ_js.data.idCardNo = body.id;
                                retOBJ_js.data.personName = body.name;
                                retOBJ_js.data.healthCode =1;
                                retOBJ_js.data.healthMsg = "绿码请通行";
                                retOBJ_js.data.ttsModContent = "绿码请通行";
                                retOBJ_js.data.openGate = 1;

                                // Card-swipe checks are recorded as EnumYzType.健康码, while the
                                // checks in authType 1 use 扫健康码.
                                machineYzList.AddJKM(Model.EnumYzType.健康码, now, empidcard, empname, "-1", true, "", jkm_result);
                            }
                            else
                            {
                                if (jkm_res != null && jkm_res.Response.Data != null && jkm_res.Response.Data.CheckFlag != "TX")
                                    jkm_result = Model.EnumJKM.不允许通行;
                                else
                                    jkm_result = Model.EnumJKM.无法获取用户健康状态;
                                retOBJ_js.code = 0;
                                retOBJ_js.msg = "验证成功";
                                retOBJ_js.data.eventId = body.eventId;
                                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                                retOBJ_js.data.idCardNo = body.id;
                                retOBJ_js.data.personName = body.name;
                                retOBJ_js.data.healthCode = 1;
                                retOBJ_js.data.healthMsg = "健康码检验失败";
                                retOBJ_js.data.ttsModContent = "健康码检验失败";
                                retOBJ_js.data.openGate = 2;//返回0：闸机保持原方向；1：闸机通行（正向）；2：闸机禁止通行（反向）。 

                                machineYzList.AddJKM(Model.EnumYzType.健康码, now, empidcard, empname, "-1", false, "", jkm_result);
                            }
                        }
                        else//无员工信息，但是验证成功
                        {
                            // As in authType 1, an unmatched id passes with no check and no
                            // record.
                            retOBJ_js.code = 0;
                            retOBJ_js.msg = "验证成功";
                            retOBJ_js.data.eventId = body.eventId;
                            retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;

                            retOBJ_js.data.idCardNo = body.id;
                            retOBJ_js.data.personName = body.name;
                            retOBJ_js.data.healthCode = 1;
                            retOBJ_js.data.healthMsg = "请通行";
                            retOBJ_js.data.ttsModContent = "请通行";
                            retOBJ_js.data.openGate = 1;
                        }
                    }
                }
                else
                {
                    // Unknown device: code 1 and openGate 0, which leaves the gate as it is.
                    retOBJ_js.code = 1;
                    retOBJ_js.msg = "设备不存在";
                    retOBJ_js.data.eventId = body.eventId;
                    retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;
                    retOBJ_js.data.idCardNo = "";
                    retOBJ_js.data.personName = "";
                    retOBJ_js.data.healthCode =0;
                    retOBJ_js.data.healthMsg = "设备未添加";
                    retOBJ_js.data.ttsModContent = "设备未添加";
                    retOBJ_js.data.openGate = 0;

                    // Logs only during minute 1 of each hour. A request at 10:01:30 is logged and
                    // one at 10:02:00 is not, so repeated calls from an unregistered device add at
                    // most one minute of entries per hour.
                    if (DateTime.Now.Minute == 1)
                    {
                        LogManage.WriteLog(Model.AccessLog.AllLogType.DoorControl.ToString(), string.Format("健康码后台验证:设备序列号为{0}的设备在系统中不存在！", body.deviceIndexCode));
                    }
                    retStrData = string.Format("{{\"result\": \"{0}\",\"Content\": \"\",\"Msg\": \"{1}\"}}", "0", "上传识别结果成功");
                }
            }
            catch (Exception eee)
            {
                // Any exception gives code 1 and openGate 0, and logs the exception together with
                // the raw body.
                retOBJ_js.code = 1;
                retOBJ_js.msg = "验证异常";
                retOBJ_js.data.eventId = body.eventId;
                retOBJ_js.data.deviceIndexCode = body.deviceIndexCode;
                retOBJ_js.data.idCardNo = "";
                retOBJ_js.data.personName = "";
                retOBJ_js.data.healthCode = 0;
                retOBJ_js.data.healthMsg = "验证异常";
                retOBJ_js.data.ttsModContent = "验证异常";
                retOBJ_js.data.openGate = 0;

                LogManage.WriteLog(Model.AccessLog.AllLogType.DoorControl.ToString(), string.Format("健康码后台验证异常：{0},<br/>{1}<br/>", eee.ToString(), retStr));
                retStrData = string.Format("{{\"result\": \"{0}\",\"Content\": \"\",\"Msg\": \"{1}\"}}", "-1", eee.Message);
            }
            #endregion
            finally
            {
                // Overwrites any retStrData set earlier, so the reply is always the serialized
                // retOBJ_js.
                retStrData = Newtonsoft.Json.JsonConvert.SerializeObject(retOBJ_js);
                // Clearing before adding headers drops anything buffered during processing. The
                // Origin and requested headers are echoed back, or "*" when absent.
                context.Response.Clear();//清除所有头部信息
                context.Response.ClearHeaders();
                //以下头部信息为跨域访问时所需
                string Origin = context.Request.Headers["Origin"];

                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(Origin) ? "*" : Origin);

                string Headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(Headers) ? "*" : Headers);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");


                //写返回内容
                context.Response.Clear();
                context.Response.Write(retStrData);
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
