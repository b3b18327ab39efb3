/*
 * Receives face-recognition subscription pushes as UTF-8 JSON and looks up the sending device by
 * device_sn in DAL.cache. After updating the device's time records, a push with verification_mode
 * 5 and verification_type 2 goes to ValidQrCode, which checks the QR code locally and answers with
 * a JSON verdict. Pushes with recognition_type 1, 2 or 4 are recorded through
 * BLL.KqJLUpload.AddJL, and all other pushes are only acknowledged. The reply is either the plain
 * text "200 ok", "400 Bad Request", or the QR verdict JSON, always sent with an application/json
 * content type. FileToBase64String is a separate helper that turns a file into a base64 string.
 */
namespace Site_Interface.MegVii
{
    using BLL;
    using DBUtility;
    using Model;
    using Model.MegVii;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Text;
    using System.Web;

    /// <summary>
    /// SubscribePush 的摘要说明
    /// </summary>
    public class SubscribePush : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // responseText stays empty when the body is empty, device_sn is blank or the device is
            // not cached, so in those cases the device gets an empty body.
            string responseText = "";
            try
            {
                //接收人脸识别数据
                Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                string jsonStr = Encoding.UTF8.GetString(b);
                if (Util.WriteDebugLog)
                {
                    BLL.LogManage.WriteLog11("SubscribePush", jsonStr);
                }
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    Model.MegVii.SubscribePush remodel = JsonConvert.DeserializeObject<Model.MegVii.SubscribePush>(jsonStr);
                    // A push without device_sn is ignored silently, with no log and an empty
                    // reply.
                    if (remodel != null && !string.IsNullOrWhiteSpace(remodel.device_sn))
                    {
                        // A device missing from the cache is only logged (see the else below); no
                        // record is written.
                        Model.LTPCache mac = DAL.cache.GetCache(remodel.device_sn);
                        if (mac != null)
                        {
                            BLL.MacTime.AddMacTime(mac);
                            BLL.KqJLDeal.AddDBTime(mac);
                            #region
                            try
                            {
                                string uploadJL = "";
                                // The push timestamp is converted once by Util.GetTime, and the
                                // result is shared by the QR and recognition paths.
                                DateTime checktime = Util.GetTime(remodel.timestamp);
                                // The QR test comes before the recognition_type test, so a push
                                // with mode 5 and type 2 is never recorded as a recognition,
                                // whatever its recognition_type. Recognition types 1, 2 and 4 are
                                // recorded with employee id 0, using the pushed person_name,
                                // person_code and photo.
                                if(remodel.verification_mode == 5 && remodel.verification_type == 2)
                                {
                                    ValidQrCode(remodel, mac, checktime, ref responseText);
                                }
                                else if (remodel.recognition_type == 1 || remodel.recognition_type == 2 || remodel.recognition_type == 4)
                                {
                                    //识别记录上报
                                    BLL.KqJLUpload.AddJL(mac, 0, "", remodel.person_name, remodel.person_code, remodel.photo, checktime, Util.SiteAndAttendance, Util.HRServerPhotoPath, "", ref uploadJL);
                                    responseText = "200 ok";
                                }
                                else
                                {
                                    // Other recognition types are acknowledged without writing a
                                    // record.
                                    responseText = "200 ok";
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while converting the time, validating or recording
                                // gives "400 Bad Request" and is logged with the device serial and
                                // stack.
                                responseText = "400 Bad Request";
                                BLL.LogManage.WriteLog11("MegViiAI消息订阅-SubscribePush", string.Format("设备-{0}识别记录写入异常:{1}", remodel.device_sn, ex.Message + ex.StackTrace));
                            }
                            #endregion
                        }
                        else
                        {
                            BLL.LogManage.WriteLog11("MegViiAI消息订阅-SubscribePush", string.Format("设备-{0}未添加", remodel.device_sn));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the device branch, such as invalid JSON, also answer "400 Bad
                // Request".
                responseText = "400 Bad Request";
                BLL.LogManage.WriteLog11("MegViiAI消息订阅-SubscribePush", ex.Message);
            }
            finally
            {
                if (Util.WriteDebugLog)
                {
                    // The final reply is logged only when Util.WriteDebugLog is on.
                    BLL.LogManage.WriteLog11("SubscribePush-返回", responseText);
                }
                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlReferrer = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlReferrer) ? "*" : urlReferrer);
                string szReqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(szReqHeader) ? "*" : szReqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                // The content type is JSON even when the text is the plain "200 ok" or "400 Bad
                // Request".
                context.Response.Charset = "utf-8";
                context.Response.ContentType = "application/json";
                context.Response.Write(responseText);
                context.Response.End();
            }
        }


        /// <summary>
        /// 二维码验证
        /// </summary>
        /// <param name="info"></param>
        /// <param name="mac"></param>
        /// <param name="CheckTime"></param>
        /// <param name="responseText"></param>
        private void ValidQrCode(Model.MegVii.SubscribePush info, Model.LTPCache mac, DateTime CheckTime, ref string responseText)
        {
            // The reply object and its display section are built before any check, so the catch
            // and finally blocks can always fill and serialize them.
            SubscribePush_Qrcode.Root jsonObj = new SubscribePush_Qrcode.Root();
            try
            {
                jsonObj.data = new SubscribePush_Qrcode.Data();
                jsonObj.data.display = new SubscribePush_Qrcode.Display();
                // A local check happens only for codes shorter than 20 characters when
                // server_verify is 1. Any other push, for example a 20-character code, returns
                // "200 ok" at once with no verdict JSON.
                if (info.qr_code.Length < 20 && info.server_verify == 1)
                {
                    string EmpID = "";
                    string cardnum = "";
                    string empCode = "";
                    string empname = "";
                    string sqlwhere = "";
                    // GetEmpByCardNum fills these through ref parameters; EmpID left as "" means
                    // no person matched the code.
                    bool visitor = false;
                    //二维码本地校验
                    BLL.EmpInfo.GetEmpByCardNum(mac, info.qr_code, ref EmpID, ref empCode, ref cardnum, ref sqlwhere, ref empname, ref visitor);
                    //语音
                    BLL.MachineYzList MachineYzList = new BLL.MachineYzList(mac, Global.interType.ToString(), Global.HRServerPhotoPath);
                    // For a matched person, a pass record is written with EmpID parsed as an int;
                    // a non-numeric EmpID throws and ends in the code 2 reply. sqlwhere is passed
                    // both as the filter input and as the ref output.
                    if (EmpID != "")
                    {
                        //人员通行
                        BLL.KqJLUpload.AddJL(mac, Int32.Parse(EmpID), sqlwhere, empname, empCode, "", CheckTime, Global.interType.ToString(), Global.HRServerPhotoPath, "", ref sqlwhere);

                        // Code 1 means the person may pass; the message uses a generic visitor
                        // text when visitor is set, and otherwise the person's name.
                        jsonObj.code = 1;
                        jsonObj.message = visitor ? "访客请通行" : empname + "请通行";
                        jsonObj.data.display.personCode = empCode;
                        jsonObj.data.display.personName = empname;
                        jsonObj.data.display.personImage = "";
                        jsonObj.data.display.audio = "";
                        // The successful QR verification is stored with the card number, the
                        // pushed temperature and true.
                        MachineYzList.Add(Model.EnumYzType.Qrcode, CheckTime, cardnum, empname, info.temperature.ToString(), true, "");
                    }
                    else
                    {
                        // Code 9 rejects the code; the display shows placeholder text in place of
                        // a person.
                        jsonObj.code = 9;
                        jsonObj.message = "身份验证不通过";
                        jsonObj.data.display.personCode = "非法用户";
                        jsonObj.data.display.personName = "非法用户";
                        jsonObj.data.display.personImage = "";
                        jsonObj.data.display.audio = "";
                        // The rejection is stored with fixed placeholder card and name values and
                        // false.
                        MachineYzList.Add(Model.EnumYzType.Qrcode, CheckTime, "STRANGERBABY", "陌生人", info.temperature.ToString(), false, "");
                    }
                }
                else
                {
                    responseText = "200 ok";
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the check is logged with the machine serial and answered
                // with code 2 instead of a thrown error.
                BLL.LogManage.WriteLog11("MegViiAI消息订阅-SubscribePush", string.Format("设备-{0}二维码透传异常：{1}", mac.machine_sn, ex.Message + ex.StackTrace));
                jsonObj.code = 2;
                jsonObj.message = "后台校验异常";
                jsonObj.data.display.personCode = "校验异常";
                jsonObj.data.display.personName = "校验异常";
                jsonObj.data.display.personImage = "";
                jsonObj.data.display.audio = "";
            }
            finally
            {
                // The early return inside the try still runs this finally, so the "200 ok" test
                // keeps the plain acknowledgement from being overwritten by the verdict JSON.
                if (responseText != "200 ok")
                {
                    responseText = JsonConvert.SerializeObject(jsonObj);
                }
            }
        }

        /// <summary>
        /// 文件转换为base64字符串
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string FileToBase64String(string file)
        {
            // Reads the whole file into memory and returns it as base64. Any error, such as a
            // missing file (FileMode.Open requires an existing file), yields an empty string.
            string strRet = string.Empty;
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open))
                {
                    byte[] b = new byte[stream.Length];
                    stream.Read(b, 0, b.Length);
                    strRet = Convert.ToBase64String(b);
                }
            }
            catch { }
            return strRet;
        }
        /// <summary>
        /// Returning false gives each request its own handler instance.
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
