/*
 * Judges a QR code scanned at a device and answers with the colour, speech, text and relay state
 * the device should use. The body is cleaned and parsed as BackInfoYf, and the device is found by
 * deviceKey, falling back to the key in the body. QRdata shorter than 20 characters is treated as
 * a card number, resolved through EmpInfo.GetEmpByCardNum and recorded with KqJLUpload.AddJL on a
 * match. Longer data is URL-encoded and checked by JKM.GenJKMByQrStr. Both paths log through
 * MachineYzList.Add, and data containing "MZTJKM" twice also gets a result image from JKMImage.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Model;
using static Model.AccessLog;
using BLL;
using Model.velvaRo;
using System.IO;
using System.Text.RegularExpressions;
using static Model.JKM;
using JKM = BLL.JKM;
using MachineYzList = BLL.MachineYzList;
namespace Site_Interface.velvaRo
{
    /// <summary>
    /// QRCodeCallback 的摘要说明
    /// </summary>
    public class QRCodeCallback : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";
            string inputContent = "";
            BackInfoYf backInfo = null;
            #region 老接口
            EventBackInfo backEvent = new EventBackInfo();
            try

            {
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备唯一标识
                string time = HttpContext.Current.Request.QueryString["time"];//上报时间
                string ip = HttpContext.Current.Request.QueryString["ip"];//设备IP
                int eventType = int.Parse(HttpContext.Current.Request.QueryString["event"]);//事件类型

                Stream inputStream = HttpContext.Current.Request.InputStream;
                byte[] buffer = new byte[inputStream.Length];
                inputStream.Read(buffer, 0, (int)inputStream.Length);
                inputContent = System.Text.Encoding.UTF8.GetString(buffer);
                // Every carriage return, tab and newline is removed, including any inside string
                // values, before the text is deserialized.
                inputContent = System.Text.RegularExpressions.Regex.Replace(inputContent, @"\r", string.Empty);
                inputContent = System.Text.RegularExpressions.Regex.Replace(inputContent, @"\t", string.Empty);
                inputContent = System.Text.RegularExpressions.Regex.Replace(inputContent, @"\n", string.Empty);
                backInfo = JsonConvert.DeserializeObject<Model.velvaRo.BackInfoYf>(inputContent);
                // The query-string key wins, and the body's key is used only when the query lacks
                // one. If the body also deserialized to null, reading backInfo.deviceKey throws
                // and the catch sends 验证异常.
                if (string.IsNullOrEmpty(deviceKey))
                {
                    deviceKey = backInfo.deviceKey;
                }

                //判断是否有效
                var machineCache = DAL.cache.GetCache(deviceKey);
                if (machineCache != null && backInfo != null)
                {
                    MachineYzList machineYzList = new MachineYzList(machineCache, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string strEmployeeID = "", strdeviceNo = "", strCardID = "", strEmployeeName = "", empimg = "";
                    bool bisvisit = false;
                    DateTime nowtime = DateTime.Now;
                    #region 为空拒绝通行
                    // An empty or missing QRdata leaves backEvent untouched, so the device gets
                    // the default EventBackInfo and no entry is logged.
                    if (!string.IsNullOrEmpty(backInfo.QRdata))
                    {
                        // Length alone picks the path. For example, a 12-character code goes to
                        // the card lookup, while a 300-character one goes to the health-code
                        // check.
                        if (backInfo.QRdata.Length < 20)
                        {
                            string errorMsg = "";
                            EmpInfo.GetEmpByCardNum(machineCache,backInfo.QRdata, ref strEmployeeID, ref strCardID, ref strdeviceNo, ref strEmployeeName, ref empimg, ref bisvisit);

                            // An empty strEmployeeID after GetEmpByCardNum means no card matched.
                            // In that case no attendance record is written and the scan is logged
                            // under STRANGERBABY with a red refusal.
                            if (strEmployeeID!="")
                            {
                                // strEmployeeID is parsed to int here, so a non-numeric id from
                                // the lookup throws into the catch and the reply becomes 验证异常.
                                KqJLUpload.AddJL(machineCache, int.Parse(strEmployeeID), strEmployeeName, empimg, strCardID, "", System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, "", ref errorMsg);
                                backEvent.displayModColor = EnumColor.green.ToString();
                                backEvent.ttsModContent = bisvisit ? "访客请通行" : string.Concat(empimg, "请通行");
                                backEvent.displayModContent = bisvisit ? "访客请通行" : string.Concat(empimg, "请通行");
                                backEvent.isOpenRelay = true;
                                machineYzList.Add(EnumYzType.二维码, nowtime, strEmployeeName, empimg, backInfo.temperature, true,backInfo.img);
                            }
                            else
                            {
                                backEvent.displayModColor = EnumColor.red.ToString();
                                backEvent.ttsModContent = "二维码无效禁止通行";
                                backEvent.displayModContent = "二维码无效禁止通行";
                                backEvent.isOpenRelay = false;
                                machineYzList.Add(EnumYzType.二维码, nowtime, "STRANGERBABY", "陌生人", backInfo.temperature, false,backInfo.img);
                            }

                        }
                        else
                        {
                            // IndexOf and LastIndexOf differ only when "MZTJKM" occurs at least
                            // twice, since both return -1 when it is absent and the same index
                            // when it appears once. Such data is cut to its first 258 characters
                            // before encoding.
                            if(backInfo.QRdata.IndexOf("MZTJKM") != backInfo.QRdata.LastIndexOf("MZTJKM")){
                                backInfo.QRdata = backInfo.QRdata.Substring(0, 258);
                            }
                            // This changes QRdata on backInfo itself, and the image check after
                            // the device block reads the encoded value. The letters of "MZTJKM"
                            // pass through URL encoding unchanged, so that check still finds them.
                            backInfo.QRdata = System.Web.HttpUtility.UrlEncode(backInfo.QRdata);
                            //江苏省健康吗
                            RetJKM retJKM = JKM.GenJKMByQrStr(backInfo.QRdata);
                            // A status of 200 means the check answered. Within that, only code "0"
                            // passes, any other code gets the 黄码 refusal, and a non-200 status
                            // gets the 健康码校验失败 refusal.
                            if (retJKM.status == 200)
                            {
                                if (retJKM.code == "0")
                                {
                                    strCardID = retJKM.idcard;
                                    strEmployeeName = retJKM.name;
                                    backEvent.displayModColor = EnumColor.green.ToString();
                                    backEvent.ttsModContent = "绿码请通行";
                                    backEvent.displayModContent = "绿码请通行";
                                    backEvent.isOpenRelay = true;
                                }
                                else
                                {
                                    backEvent.displayModColor = EnumColor.red.ToString();
                                    backEvent.ttsModContent = "黄码禁止通行";
                                    backEvent.displayModContent = "黄码禁止通行";
                                    backEvent.isOpenRelay = false;
                                }

                            }
                            else
                            {
                                backEvent.displayModColor = EnumColor.red.ToString();
                                backEvent.ttsModContent = "健康码校验失败,禁止通行";
                                backEvent.displayModContent = "健康码校验失败";
                                backEvent.isOpenRelay = false;
                            }
                            // One entry is logged for every health-code scan, whatever the
                            // outcome, and the relay state decided above is passed through.
                            // strCardID and strEmployeeName stay empty unless the code was "0".
                            machineYzList.Add(EnumYzType.健康码, nowtime, strCardID, strEmployeeName, retJKM.code == "0" ? 0 : 1, backInfo.temperature, backEvent.isOpenRelay, backInfo.img);
                        }
                    }
                    #endregion
                }
                // This runs outside the device check, so even for an unknown device a code with
                // "MZTJKM" twice gets an image. Because the relay is closed by default, that image
                // is hongma_1.png.
                if (backInfo != null && backInfo.QRdata != null && backInfo.QRdata.IndexOf("MZTJKM")!= backInfo.QRdata.LastIndexOf("MZTJKM"))
                {
                    if(backEvent.isOpenRelay)
                    {
                        backEvent.imgBase64 = BLL.JKMImage.GetCache("lvma_1.png");
                    }
                    else
                    {
                        backEvent.imgBase64 = BLL.JKMImage.GetCache("hongma_1.png");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a non-numeric event parameter, a malformed body or a
                // failing health-code call, ends in a red 验证异常 reply with the relay closed.
                backEvent.displayModColor = EnumColor.red.ToString();
                backEvent.ttsModContent = "验证异常";
                backEvent.displayModContent = "验证异常";
                backEvent.isOpenRelay = false;
                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Concat(DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm")));
            }
            finally
            {
                // backEvent is serialized in finally, so each branch, including an empty QRdata or
                // the catch, reaches the device through this single write.
                responseData = JsonConvert.SerializeObject(backEvent);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var allowOrigin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(allowOrigin) ? "*" : allowOrigin);
                var allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                context.Response.Write(responseData);
                context.Response.End();
            }
            #endregion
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
