/*
 * Receives vehicle-park push messages as JSON POST bodies and stores them through the ElveDor data
 * classes. The body is parsed once as RequestBase to read service_name and park_id, then parsed
 * again into the Root type that matches service_name. Devices, parking lots and lanes are
 * registered through tb_iocar_dev, while entry and exit events become tb_iocar_history rows with
 * an optional picture. The ECode value decides which target every data object is built with.
 * Whatever happens, the finally block writes one JSON reply, built from result or back, with CORS
 * headers.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BLL;
using DAL.ElveDor;
using DBUtility;
using Model;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.GarbeNix
{
    /// <summary>
    /// ParkApi 的摘要说明
    /// </summary>
    public class ParkApi : IHttpHandler
    {

        /// <summary>
        /// Every branch for a known service replies with code 1 even when its checks skip the
        /// write. Code 0 is sent only for a blank service_name or an exception. An unrecognised
        /// name leaves both result and back unset, so the reply body is empty.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Holds the final JSON text; when a path leaves it empty, finally falls back to
            // serializing back.
            string result = "";
            string body = "";
            Model.GarbeNix.RequestBase bieeen = new Model.GarbeNix.RequestBase();
            Model.GarbeNix.RequestBackBase back = null;
            try
            {
                // A missing ECode becomes an empty string rather than null, so alongp is never
                // null when it is compared or passed to the data constructors below.
                string alongp = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                // Only modes "3" and "4" keep the ECode. Every other mode blanks it, so all data
                // objects are built with an empty code.
                if (Util.SiteAndAttendance == "3" | Util.SiteAndAttendance == "4")//只有学校和云考勤才执行一下逻辑
                {
                    LogManage.WriteLogBis(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报eCode:" + alongp);
                    // One fixed ECode value is mapped onto "E1001" before use.
                    if (alongp == "ralsatia")
                    {
                        alongp = "E1001";
                    }
                }
                else
                {
                    alongp = "";
                }
                // The whole body is read into a buffer sized by the stream length and decoded as
                // UTF-8; an empty body gives an empty string.
                var inputStream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new byte[inputStream.Length];
                inputStream.Read(postBytes, 0, (Int32)inputStream.Length);
                body = System.Text.Encoding.UTF8.GetString(postBytes);
                LogManage.WriteLogBis(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报body:" + body);
                // Only the common envelope is read here. An empty body makes bieeen null, so the
                // next check throws and the catch sends the code 0 reply.
                bieeen = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.RequestBase>(body);
                // These stay null unless the chosen branch creates them; each branch builds its
                // own with the same ECode.
                DAL.ElveDor.tb_iocar_dev ppa = null;
                DAL.ElveDor.tb_iocar_history iocarhis = null;
                DAL.AllCategory allc = null;
                // A blank service name queues a code 0 reply, but execution still reaches the
                // switch, which falls to default for it. That back is what finally sends.
                if (string.IsNullOrWhiteSpace(bieeen.service_name))
                {
                    back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 0, "无有效的api");
                }
                // Shared by the in_park and out_park branches as the ref output of AddPic. It
                // stays empty unless a picture path comes back, and a non-empty value is only
                // logged.
                string uploadCarPicPath = "";
                switch (bieeen.service_name)
                {
                    #region 设备状态
                    case "device_status":
                        {
                            // The body is parsed a second time into the device_status shape. A
                            // missing ip object makes ip.address throw, which ends in the code 0
                            // reply.
                            var devstatus = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.device_status.Root>(body);
                            var datat = devstatus.data; ;
                            if (!string.IsNullOrWhiteSpace(datat.device_id)
                                && !string.IsNullOrWhiteSpace(datat.ip.address)
                                )
                            {
                                // Registers the device with its IP as both address and display
                                // name, and park_id as both token and parkingId. The lane is left
                                // blank, and Add is called with 2 as its second argument.
                                ppa = new DAL.ElveDor.tb_iocar_dev(alongp);
                                Model.ElveDor.get_device.Data neww = new Model.ElveDor.get_device.Data();
                                neww.deviceId = datat.device_id;
                                neww.deviceIp = datat.ip.address;
                                neww.deviceName = datat.ip.address;
                                neww.token = bieeen.park_id.ToString();
                                neww.parkingId = bieeen.park_id.ToString();
                                neww.laneId = "";
                                ppa.Add(neww, 2);
                            }
                        }


                        // The reply is code 1 whether or not the device was written.
                        back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 1, "");
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(back);
                        break;
                    #endregion
                    #region 停车场信息
                    case "park_info":
                        var parkinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.park_info.Root>(body);
                        var parkinfot = parkinfo.data; ;
                        // The parking lot is written only when its id is positive and a company
                        // name is present; otherwise nothing is stored but the reply is still code
                        // 1.
                        if (parkinfot.id > 0 && !string.IsNullOrWhiteSpace(parkinfot.companyName))
                        {
                            ppa = new DAL.ElveDor.tb_iocar_dev(alongp);
                            Model.ElveDor.get_parkingLot.Data neww = new Model.ElveDor.get_parkingLot.Data();
                            neww.parkingId = parkinfot.id.ToString();
                            neww.parkingName = parkinfot.companyName;
                            neww.totalParkingNumber = parkinfot.parkingTotal;
                            neww.freeSpaces = 0;//这个字段不稳定
                            ppa.Add(neww);


                        }
                        back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 1, "");
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(back);
                        break;
                    #endregion
                    #region 车辆信息
                    case "upload_pass_info":
                        var uploadinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.upload_pass_info.Root>(body);
                        var uploadinfot = uploadinfo.data; ;
                        // Despite the service name, this branch records a lane: channel_id becomes
                        // laneId and pass_type becomes the direction. record_id must be present
                        // for the write but is not stored.
                        if (uploadinfot.channel_id > 0 && !string.IsNullOrWhiteSpace(uploadinfot.channel_name) && !string.IsNullOrWhiteSpace(uploadinfot.record_id))
                        {
                            ppa = new DAL.ElveDor.tb_iocar_dev(alongp);
                            Model.ElveDor.get_lane.Data neww = new Model.ElveDor.get_lane.Data();
                            neww.laneId = uploadinfot.channel_id.ToString();
                            neww.parkingId = bieeen.park_id.ToString();
                            neww.laneName = uploadinfot.channel_name;
                            neww.direction = uploadinfot.pass_type;
                            ppa.Add(neww);


                        }
                        back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 1, "");
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(back);
                        break;

                    #endregion
                    #region 进场
                    case "in_park":
                        var infocarIn1 = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.in_park.Root>(body);
                        var infocarIn = infocarIn1.data; ;
                        // Entry event. park_id here is numeric and must be positive, and the entry
                        // channel id must be set.
                        if (infocarIn1.park_id > 0 && !string.IsNullOrWhiteSpace(infocarIn.in_channel_id))
                        {

                            #region 转移时间信息

                            iocarhis = new DAL.ElveDor.tb_iocar_history(alongp);
                            allc = new DAL.AllCategory(alongp);
                            // Loads all ParkLane categories and picks the one whose CategoryCode
                            // equals the channel id. A lane name is attached only for channels
                            // already in that list.
                            var alc = allc.GetModelList(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                            var companyName = alc.Where(c => c.CategoryCode.Equals(infocarIn.in_channel_id)).FirstOrDefault();
                            // WebSerId is order_id, "_0_" and the entry timestamp; for example,
                            // order "1902" at 1611731098 gives "1902_0_1611731098". nodeflag "0"
                            // marks entry, and is_whitelist is always 1 here.
                            var temp = new Model.tb_iocar_history()
                            {
                                CarPlate = (infocarIn.car_number),
                                DataID = "",
                                ID = 0,
                                ImgName = (""),
                                ImgUrl = (""),
                                ioTime = DateTimeUtil.TimeStampToDateTime(infocarIn.in_time),
                                nodeflag = "0",
                                WebSerId = infocarIn.order_id + "_0_" + infocarIn.in_time.ToString(),
                                car_color = "",
                                plate_color = "",
                                vehicle_type = "",
                                is_whitelist = 1


                            };
                            if (companyName != null)
                            {
                                temp.nodeName = companyName.CategoryName;
                                temp.nodeaddr = "";
                            }
                            // AddByWebSerId stores the row under its WebSerId; only a positive
                            // returned id leads to the picture step.
                            var recodeId = iocarhis.AddByWebSerId(temp);
                            // The picture is fetched only when pic_addr is non-blank and differs
                            // from the fixed no-permission message compared here.
                            if (recodeId > 0 && !string.IsNullOrWhiteSpace(infocarIn.pic_addr) && infocarIn.pic_addr != "你没有获取图片的权限")
                            {
                                // AddPic receives the WebSerId, the park id, direction 0 for
                                // entry, the source address and the history database name. It
                                // reports the stored path through uploadCarPicPath.
                                BLL.tb_iocar_history.Instance.AddPic(temp.WebSerId, infocarIn1.park_id.ToString(), 0, infocarIn.pic_addr, iocarhis.ThisDBName, ref uploadCarPicPath);
                                if (!string.IsNullOrWhiteSpace(uploadCarPicPath))
                                {
                                    LogManage.WriteLog11(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报infocarIn.pic_addr:" + uploadCarPicPath);
                                }
                            }
                            #endregion
                        }

                        back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 1, "");
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(back);

                        break;
                    #endregion
                    #region 出场

                    case "out_park":
                        var infocarOut1 = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GarbeNix.out_park.Root>(body);
                        var infocarOut = infocarOut1.data; ;
                        // Exit event. Here park_id is a string and must be non-blank, the exit
                        // channel id must be set, and out_time must be positive.
                        if (!string.IsNullOrWhiteSpace(infocarOut1.park_id)
                            && !string.IsNullOrWhiteSpace(infocarOut.out_channel_id)
                            && infocarOut.out_time > 0)
                        {
                            #region 转移时间信息

                            iocarhis = new DAL.ElveDor.tb_iocar_history(alongp);
                            allc = new DAL.AllCategory(alongp);
                            var alc = allc.GetModelList(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                            var companyName = alc.Where(c => c.CategoryCode.Equals(infocarOut.out_channel_id)).FirstOrDefault();
                            // Exit rows use nodeflag "1" and a WebSerId built from order_id, "_1_"
                            // and in_time rather than out_time, for example "1902_1_1611731098".
                            // The entry and exit ids of one order therefore differ only in the
                            // middle flag.
                            var temp = new Model.tb_iocar_history()
                            {
                                CarPlate = (infocarOut.car_number),
                                DataID = "",
                                ID = 0,
                                ImgName = (""),
                                ImgUrl = (""),
                                ioTime = DateTimeUtil.TimeStampToDateTime(infocarOut.out_time),
                                nodeflag = "1",
                                WebSerId = infocarOut.order_id + "_1_" + infocarOut.in_time.ToString(),
                                car_color = "",
                                plate_color = "",
                                vehicle_type = "",
                                is_whitelist = 1


                            };
                            if (companyName != null)
                            {
                                temp.nodeName = companyName.CategoryName;
                                temp.nodeaddr = "";
                            }
                            var recodeId = iocarhis.AddByWebSerId(temp);
                            if (recodeId > 0 && !string.IsNullOrWhiteSpace(infocarOut.pic_addr) && infocarOut.pic_addr != "你没有获取图片的权限")
                            {
                                // Same picture step as for entry, with direction 1 and the string
                                // park id.
                                BLL.tb_iocar_history.Instance.AddPic(temp.WebSerId, infocarOut1.park_id, 1, infocarOut.pic_addr, iocarhis.ThisDBName, ref uploadCarPicPath);
                                if (!string.IsNullOrWhiteSpace(uploadCarPicPath))
                                {
                                    LogManage.WriteLog11(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报infocarIn.pic_addr:" + uploadCarPicPath);
                                }
                            }
                            #endregion

                        }

                        back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 1, "");
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(back);
                        break;

                    #endregion
                    // Unknown or blank names do nothing here; the reply then depends on whether
                    // back was set above.
                    default:
                        break;
                }
                // After a branch completes, the body is logged again through WriteLog11, while the
                // earlier log used WriteLogBis.
                LogManage.WriteLog11(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报" + body);

            }
            catch (Exception e)
            {
                // bieeen is replaced, so the error reply always carries a default park_id, even if
                // the body had parsed.
                bieeen = new Model.GarbeNix.RequestBase();
                back = new Model.GarbeNix.RequestBackBase(bieeen.park_id, 0, "处理异常，请参考服务日志的错误信息");
                // The error detail goes only to the log; the caller gets the fixed message above.
                LogManage.WriteLog11(AccessLog.AllLogType.Park.ToString(), "处理异常:" + e.Message + e.StackTrace);
                LogManage.WriteLog11(AccessLog.AllLogType.Park.ToString(), "ParkApi车辆信息上报" + body);

            }
            finally
            {
                // Known services set result directly. This fallback covers the blank service_name
                // and exception paths; if both result and back are empty, the response body is
                // empty.
                if (string.IsNullOrWhiteSpace(result) && back != null)
                {
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(back);
                }

                // Clear empties buffered output and ClearHeaders drops earlier headers, so only
                // the CORS headers below go out with the reply.
                context.Response.Clear();
                context.Response.ClearHeaders();//清除报头；
                //允许跨域访问
                string originUrl = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originUrl) ? "*" : originUrl);
                //允许以下Header访问
                string allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");//请求类型
                // This second Clear drops buffered content only; the headers appended above stay.
                context.Response.Clear();
                context.Response.Write(result);
                // End flushes the reply and stops the request; in classic ASP.NET it does this by
                // aborting the thread.
                context.Response.End();//结束；
            }
        }

        /// <summary>
        /// false means ASP.NET does not reuse this handler instance for other requests.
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
