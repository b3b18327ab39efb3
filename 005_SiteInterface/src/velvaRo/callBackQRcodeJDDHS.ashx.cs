/*
 * Checks a scanned health QR code locally and, on a pass, also carries test-result fields into
 * both the reply and the stored record. The body is cleaned of CR, tab and LF characters, parsed
 * into BackInfoYf and tied to a device cache by deviceKey. QRdata containing "FJQRJKM" goes
 * through E7SM4JDD.SM4ExecuteByCache, and a successful LV result opens the relay and copies
 * hsjcsj, hsjcjg and hsjcjgmc into the reply and into bllYz.modelAddHs before bllYz.Add records
 * the decision. Other codes are denied. The finally block serializes EventBackInfoJKM and writes
 * it with CORS headers.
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
    public class callBackQRCodeJDDHS : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string ret = "";
            string msg = "";

            BackInfoYf backNFC = null;
            EventBackInfoJKM eventBackInfo = new EventBackInfoJKM(3);
            // The preset name goes out with every reply, including the error replies.
            eventBackInfo.name = "健康码验证";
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

                // Strips every carriage return, tab and line feed from the body before parsing.
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\r", string.Empty);
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\t", string.Empty);
                msg = System.Text.RegularExpressions.Regex.Replace(msg, @"\n", string.Empty);

                backNFC = JsonConvert.DeserializeObject<BackInfoYf>(msg);

                #endregion

                // Falls back to the body's deviceKey when the query string has none. A null parse
                // result throws here and is answered by the catch.
                if (string.IsNullOrEmpty(deviceKey) )
                {
                    deviceKey = backNFC.deviceKey;
                }
                Model.LTPCache cache = DAL.cache.GetCache(deviceKey);
                if (cache != null && backNFC != null )
                {
                    #region  可以在此处理自己的逻辑

                    BLL.MachineYzList bllYz = new BLL.MachineYzList(cache, Global.interType.ToString(), Global.HRServerPhotoPath);


                    //二维码添加设备sn
                    JKM_JDD fjQRcode = null;

                    BLL.velvaRo.E7SM4JDD sm4 = new BLL.velvaRo.E7SM4JDD();

                    JKM_JDD_Ret backRetJDD = null;

                    bool isStu = false;

                    string strOut = "";
                    // Replaced by a fresh instance on the green path, where it receives the test
                    // fields.
                    Model.MachineYzList toModel = new Model.MachineYzList();
                    DateTime nowTime = DateTime.Now;

                    if (!string.IsNullOrEmpty(backNFC.QRdata) && backNFC.QRdata.IndexOf("FJQRJKM") >= 0)
                    {
                        // Unlike the plain JDD handler, the device serial is passed as the third
                        // constructor argument, and it is also assigned to sn afterwards.
                        fjQRcode = new Model.velvaRo.JKM_JDD("", "",
                            cache.machine_sn,
                            backNFC.img,
                            backNFC.QRdata);

                        fjQRcode.sn = cache.machine_sn;

                        // Passes false as the second argument. The success flag, a failure text
                        // and the parsed result come back through ref.
                        sm4.SM4ExecuteByCache(fjQRcode, false, ref isStu, ref strOut, ref backRetJDD);

                        // Green requires only a successful call and an LV healthCode. No code
                        // value is checked, unlike the handler that passes true.
                        if (isStu && backRetJDD.healthCode == (int)JKM_FJ_colorType.LV)
                        {
                            eventBackInfo.displayModColor =
                            EnumColor.green.ToString();
                            eventBackInfo.ttsModContent = string.Format("{0},绿码请通行",
                                string.IsNullOrEmpty(backNFC.temperature) ? "" : backNFC.temperature + "度");
                            eventBackInfo.displayModContent = string.Format("{0}绿码请通行",
                                string.IsNullOrEmpty(backNFC.temperature) ? "" : backNFC.temperature + "度");
                            eventBackInfo.isOpenRelay = true;

                            eventBackInfo.qrCodeStatus = "00";

                            // nucleicDate and vaccinateDate both receive hsjcsj. nucleicStatus
                            // takes hsjcjg, and vaccinate takes hsjcjgmc.
                            eventBackInfo.nucleicDate = eventBackInfo.vaccinateDate = backRetJDD.hsjcsj;
                            eventBackInfo.nucleicStatus = backRetJDD.hsjcjg;
                            eventBackInfo.vaccinate = backRetJDD.hsjcjgmc;


                            toModel = new Model.MachineYzList();
                            toModel.vaccineStatus = backRetJDD.hsjcjgmc;
                            toModel.nucleicAcidTest = backRetJDD.hsjcjg;
                            toModel.nucleicAcidOrgan = "";
                            // A non-empty hsjcsj that DateTime.Parse cannot read throws. The catch
                            // then replaces the green reply with "验证异常", and the record below is
                            // never written.
                            if (!string.IsNullOrEmpty(backRetJDD.hsjcsj))
                            {
                                toModel.nucleicAcidTime = DateTime.Parse(backRetJDD.hsjcsj);
                            }

                            // Set only on the green path and before the Add call below. A denied
                            // scan leaves modelAddHs unassigned.
                            bllYz.modelAddHs = toModel;

                        }
                        else
                        {
                            // Any failure or non-LV colour is denied in red. The failure text from
                            // strOut is logged.
                            eventBackInfo.displayModColor =
                             EnumColor.red.ToString();
                            eventBackInfo.ttsModContent = string.Format("校验失败,禁止通行");
                            eventBackInfo.displayModContent = string.Format("校验失败禁止通行");
                            eventBackInfo.isOpenRelay = false;
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.BackZT.ToString(),
                            "健康码请求失败:" + strOut);
                        }
                        // Records the outcome for both branches. It reads backRetJDD.healthCode,
                        // so it needs the result set by SM4ExecuteByCache. LV is recorded as 0 and
                        // any other code as 1.
                        bllYz.Add(EnumYzType.人脸健康码, nowTime,
                               "", "", 
                               backRetJDD.healthCode == (int)JKM_FJ_colorType.LV ? 0 : 1, 
                                backNFC.temperature,
                               eventBackInfo.isOpenRelay,backNFC.img);
                    }
                    else if (!string.IsNullOrEmpty(backNFC.QRdata) && backNFC.QRdata.IndexOf("MZTJKM_") >= 0)
                    {

                        // This marker skips validation. The reply is a yellow prompt with the
                        // relay closed, and nothing is recorded.
                        eventBackInfo.displayModColor = EnumColor.yellow.ToString();
                        eventBackInfo.ttsModContent = string.Format(
                           "请通用福建健康码");
                        eventBackInfo.displayModContent = string.Format("请用福建健康码");
                        eventBackInfo.isOpenRelay = false;

                    }
                    else
                    {
                        // Empty QRdata, or a payload with neither marker, is denied in red.
                        eventBackInfo.displayModColor =
                            EnumColor.red.ToString();
                        eventBackInfo.ttsModContent = string.Format("未读数到二维码数据");
                        eventBackInfo.displayModContent = string.Format("未读数到二维码数据");
                        eventBackInfo.isOpenRelay = false;
                    }

                    #endregion
                }
                else
                {
                    // Reached for an unknown device key or an empty parse result.
                    eventBackInfo.displayModColor = EnumColor.red.ToString();
                    eventBackInfo.ttsModContent = string.Format("设备未授权");
                    eventBackInfo.displayModContent = "设备未授权";
                    eventBackInfo.isOpenRelay = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a date parse failure, becomes a red "验证异常" deny along
                // with a timestamp log entry.
                eventBackInfo.displayModColor = EnumColor.red.ToString();
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.BackZT.ToString(),
                    DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
                
            }
            finally
            {

                // The reply is serialized without being logged, unlike in the plain JDD handler.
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

                context.Response.End();
            }
        }

        /// <summary>
        /// False, so ASP.NET creates a new instance for every request.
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
