/*
 * Handles a JSON plate-recognition report posted by a camera and records it as one vehicle in/out
 * history row. The raw body is logged and deserialized, and the report's serialno is used to find
 * the reporting device in a cache. If a device is found, a tb_iocar_history row is filled from the
 * report, the device record and any employee matching the plate, and is then inserted into that
 * device's own database. The reply is a fixed JSON object. If anything throws, the reply is a
 * fallback object with is_pay "false". The finally block always writes CORS headers and the JSON,
 * then ends the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Site_Interface.TALDETO
{
    /// <summary>
    /// LSTInoutHandle 的摘要说明
    /// </summary>
    public class LSTInout : IHttpHandler
    {
        /// <summary>
        /// The method does its work in three stages: the try block sets responseText on success,
        /// the catch block sets devdata on failure, and the finally block turns whichever one
        /// exists into the response body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string responseText = "";
            string strbody = "";
            Model.TALDETO.OpenDev.Root devdata = null;
            try
            {

                //接收机构传过来的员工编码（调休使用）
                string orgEcode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                // ECode is kept, with one remapped value, only when SiteAndAttendance is "3" or
                // "4". For any other setting it is cleared.
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")//挪车或者停车场
                {
                    if (orgEcode == "ralsatia")//对接的调休中心工号改为E1001
                    {
                        orgEcode = "E1001";
                    }
                }
                else
                {
                    orgEcode = "";
                }


                string type = context.Request.Form["type"] != null ? context.Request.Form["type"].ToString() : "";
                {
                    // The whole input stream is read as raw bytes and decoded as UTF-8, so the
                    // body is taken as JSON whatever the form fields say.
                    Stream requestStream = System.Web.HttpContext.Current.Request.InputStream;
                    var bodyBytes = new byte[requestStream.Length];
                    requestStream.Read(bodyBytes, 0, (int)requestStream.Length);
                    strbody = Encoding.UTF8.GetString(bodyBytes);
                }

                // Malformed JSON, or a report without AlarmInfoPlate, throws at this line or at
                // the serialno read below. The request then ends on the catch path.
                Model.TALDETO.Inout.Root data = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.TALDETO.Inout.Root>(strbody);
                if (data.AlarmInfoPlate != null)
                {
                     var RecogPlateResult = data.AlarmInfoPlate.result;
                }

                Model.ElveDor.tb_iocar_dev device_info = new Model.ElveDor.tb_iocar_dev();

                // The body is logged before any of its fields are used, so a report that fails
                // later is still on record.
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.TOMA.ToString(), "WebApi车辆信息上报body:" + strbody);
                string appId = "";
                string nodeId = "";
                string carPlate = "";
                string carColor = "";
                string carColorStr = "";
                string vehicleColor = "";
                string vehicleColorStr = "";
                string imgFilePath = "";
                string picurl = "";

                // The report's serialno is the cache key for the device. An unknown serial skips
                // recording, but the caller still gets the same reply as a recorded report.
                nodeId = data.AlarmInfoPlate.serialno;
                device_info = DAL.ElveDorLocal.Mac.GetCache(nodeId);

                if (device_info != null)
                {
                    //variables declaration
                    Model.tb_iocar_history history = new Model.tb_iocar_history();

                    // The report's seconds value goes through TimeStampToDateTime. The result
                    // becomes ioTime and is also the leading part of WebSerId below.
                    var ioTime = DBUtility.DateTimeUtil.TimeStampToDateTime(data.AlarmInfoPlate.result.PlateResult.timeStamp.Timeval.sec);
                    carPlate = data.AlarmInfoPlate.result.PlateResult.license;
                    history.ioTime = ioTime;
                    // colorType is mapped to a colour label: 1 to 5 give blue, yellow, white,
                    // black and green, and 0 or any other number gives the unknown label. For
                    // example, colorType 3 is stored as the white label.
                    vehicleColorStr = data.AlarmInfoPlate.result.PlateResult.colorType.ToString();
                    if (vehicleColorStr == "0")
                    {
                        vehicleColorStr = "未知";
                    }
                    else if (vehicleColorStr == "1")
                    {
                        vehicleColorStr = "蓝色";
                    }
                    else if (vehicleColorStr == "2")
                    {
                        vehicleColorStr = "黄色";
                    }
                    else if (vehicleColorStr == "3")
                    {
                        vehicleColorStr = "白色";
                    }
                    else if (vehicleColorStr == "4")
                    {
                        vehicleColorStr = "黑色";
                    }
                    else if (vehicleColorStr == "5")
                    {
                        vehicleColorStr = "绿色";
                    }
                    else
                    {
                        vehicleColorStr = "未知";
                    }
                    history.plate_color = vehicleColorStr;
                    // is_whitelist starts at 2. It changes to 1 or 0 only when the plate matches
                    // an employee whose chepaitype is the whitelist or blacklist value.
                    history.is_whitelist = 2;
                    history.nodeaddr = device_info.cam_ip;
                    history.car_color = carColorStr;
                    history.CarPlate = carPlate;
                    history.nodeName = device_info.cam_name;
                    history.nodeaddr = device_info.cam_name;
                    history.isOnline = false;
                    double tHour = new TimeSpan(DateTime.Now.Ticks - history.ioTime.Ticks).TotalMinutes;

                    // The device is reloaded by id from the database named by its DBName so that
                    // its inout value can be stored, as text, in nodeflag.
                    Model.ElveDor.tb_iocar_dev deviceModel = new DAL.ElveDor.tb_iocar_dev(device_info.DBName).GetModelByCache(device_info.id, device_info.DBName);
                    history.nodeflag = deviceModel.inout.ToString();

                    // 车牌

                    Model.tb_iocar_emp empInfo = null;
                    // The employee lookup is skipped for a blank plate or the "_无_" placeholder,
                    // so such reports always become stranger rows.
                    if (!string.IsNullOrWhiteSpace(carPlate) && carPlate != "_无_")
                    {
                        empInfo = DAL.tb_iocar_emp.GetModel(carPlate, device_info.DBName);
                    }
                    Random rd = new Random();
                    // Next(100, 1000) always gives three digits, which keeps the WebSerId layout
                    // fixed: timestamp digits, then three random digits, then the optional EmpID.
                    int RangeNum = rd.Next(100, 1000);
                    long webSerId = 0;
                    if (empInfo != null)
                    {
                        history.EmpID = empInfo.EmpID;
                        history.Name = empInfo.Name;
                        history.Gonghao = empInfo.Gonghao;
                        if (empInfo.chepaitype == "白名单")
                        {
                            history.is_whitelist = 1;
                        }
                        else if (empInfo.chepaitype == "黑名单")
                        {
                            history.is_whitelist = 0;
                        }
                        // The parts are joined as text and then parsed. For example, timestamp
                        // text 1600000000, RangeNum 457 and EmpID 12 give 160000000045712. If the
                        // joined digits exceed the range of long, long.Parse throws and the catch
                        // path answers.
                        webSerId = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(history.ioTime).ToString() + RangeNum.ToString() + empInfo.EmpID.ToString());
                        history.WebSerId = webSerId.ToString();
                    }
                    else
                    {
                        // A plate with no employee match gets EmpID -99 and the stranger name and
                        // code. Its WebSerId is only the timestamp and the random digits.
                        history.EmpID = -99;
                        history.Name = "陌生人";
                        history.Gonghao = "Stranger";
                        webSerId = long.Parse(DBUtility.DateTimeUtil.DateTimeToTimeStamp(history.ioTime).ToString() + RangeNum.ToString());
                        history.WebSerId = webSerId.ToString();
                    }

                    imgFilePath = data.AlarmInfoPlate.result.PlateResult.imageFile;
                    // The report's imageFile is passed to SaveBase64Pic together with the
                    // WebSerId, device id and CustomCode. picurl and imgFilePath come back by ref,
                    // and picurl becomes the row's ImgUrl.
                    BLL.tb_iocar_history.Instance.SaveBase64Pic(history.WebSerId,appId, device_info.id, imgFilePath, device_info.CustomCode, ref picurl, ref imgFilePath);
                    history.DevID = device_info.id;
                    history.ImgUrl = picurl;
                    history.isOnline = true;

                    // The row is inserted into the database named by the device's DBName, so each
                    // device writes to its own store.
                    new DAL.ElveDor.tb_iocar_history(device_info.DBName).AddByWebSerId(history);
                }
                devdata = new Model.TALDETO.OpenDev.Root();
                devdata.Response_AlarmInfoPlate = new Model.TALDETO.OpenDev.Response_AlarmInfoPlate();
                devdata.Response_AlarmInfoPlate.info = "fail";
                devdata.Response_AlarmInfoPlate.is_pay = "true";
                devdata.Response_AlarmInfoPlate.content = "";
                devdata.Response_AlarmInfoPlate.serialData = new List<Model.TALDETO.OpenDev.SerialDataItem>();

                // Whether or not a device was found, the reply has info "fail", is_pay "true" and
                // one serial data item on channel 0 with dataLen 8.
                Model.TALDETO.OpenDev.Root resultData = new Model.TALDETO.OpenDev.Root();
                resultData.Response_AlarmInfoPlate = new Model.TALDETO.OpenDev.Response_AlarmInfoPlate();
                resultData.Response_AlarmInfoPlate.info = "fail";
                resultData.Response_AlarmInfoPlate.is_pay = "true";
                resultData.Response_AlarmInfoPlate.content = "";
                resultData.Response_AlarmInfoPlate.serialData = new List<Model.TALDETO.OpenDev.SerialDataItem>();
                resultData.Response_AlarmInfoPlate.serialData.Add(new Model.TALDETO.OpenDev.SerialDataItem() { serialChannel = 0, data = "6L2m54mM6K+G5Yir", dataLen = 8 });
                // Once responseText is set here, the finally block skips devdata and sends this
                // text.
                responseText = Newtonsoft.Json.JsonConvert.SerializeObject(resultData);
            }
            catch (Exception ex)
            {
                // On any exception the reply has is_pay "false" and an empty serialData list. Both
                // the exception and the raw body are logged.
                devdata = new Model.TALDETO.OpenDev.Root();
                devdata = new Model.TALDETO.OpenDev.Root();
                devdata.Response_AlarmInfoPlate = new Model.TALDETO.OpenDev.Response_AlarmInfoPlate();
                devdata.Response_AlarmInfoPlate.info = "fail";
                devdata.Response_AlarmInfoPlate.is_pay = "false";
                devdata.Response_AlarmInfoPlate.content = "";
                devdata.Response_AlarmInfoPlate.serialData = new List<Model.TALDETO.OpenDev.SerialDataItem>();
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.TOMA.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.TOMA.ToString(), "ParkApi车辆信息上报" + strbody);
            }
            finally
            {
                //2.输出
                if (string.IsNullOrWhiteSpace(responseText) && devdata != null)
                {
                    // Debug log entries end in 0 when the text was built here from devdata, and in
                    // 1 when it was built in the try block.
                    responseText = Newtonsoft.Json.JsonConvert.SerializeObject(devdata);
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "ParkApi-responseText0 : " + responseText);
                    }
                }
                else
                {
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "ParkApi-responseText1 : " + responseText);
                    }
                }

                // Buffered output and headers are cleared first, so the response carries only the
                // CORS headers below and the JSON.
                context.Response.Clear();//清空流中内容 
                context.Response.ClearHeaders();
                var originHeader = context.Request.Headers["Origin"];
                // The caller's Origin and requested headers are echoed back. When the request does
                // not send them, "*" is used instead.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originHeader) ? "*" : originHeader);
                var requestHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(requestHeader) ? "*" : requestHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // The second Clear removes any buffered body but keeps the headers that were just
                // appended.
                context.Response.Clear();//清空流中内容
                context.Response.Write(responseText);
                // End stops the request after the write. Because this runs in finally, it happens
                // on both the success and the failure paths.
                context.Response.End();//停止该页的执行
            }


        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, so no state carries
        /// over between requests.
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
