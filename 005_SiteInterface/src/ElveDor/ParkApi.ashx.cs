/*
 * Accepts JSON pushes from a parking system and stores them, choosing the action from the api
 * field. The actions cover devices, parking lots, lanes, pre-entry and pre-exit events, entries
 * and exits, and their pictures. The body is read once, logged, and deserialized into get_basePush
 * to find api, then deserialized again into the type that api names. Each branch checks its
 * required fields and writes through a DAL or BLL class built with ECode. It answers code 0 even
 * when the check fails and nothing is stored. Exceptions become code 100, and the finally block
 * always serializes the reply and ends the response with CORS headers.
 */
using BLL;
using BLL.ElveDor;
using DAL;
using DAL.ElveDor;
using Model;
using static Model.AccessLog;
using Model.ElveDor;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using carInOutBefore = BLL.ElveDor.carInOutBefore;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// ParkApi 的摘要说明
    /// </summary>
    public class ParkApi : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {

            string responseText = "";
            string readbody = "";
            PostResult post = null;
            try
            {
                // When SiteAndAttendance is "3" or "4", the incoming ECode is logged and
                // "ralsatia" is replaced by "E1001". Otherwise ECode is blanked. The result is
                // passed to every DAL and BLL constructor below.
                string ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();

                if (DBUtility.Util.SiteAndAttendance == "3" | DBUtility.Util.SiteAndAttendance == "4")
                {
                    BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi车辆信息上报eCode:" + ECode);
                    if (ECode == "ralsatia")
                    {
                        ECode = "E1001";
                    }
                }
                else
                {
                    ECode = "";
                }

                Stream str = HttpContext.Current.Request.InputStream;
                byte[] read = new byte[str.Length];
                str.Read(read, 0, (int)str.Length);
                readbody = Encoding.UTF8.GetString(read);
                // Every push body is logged before parsing, so a failing request appears twice in
                // the log.
                BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi车辆信息上报body:" + readbody);

                // Only api is read from this first parse; each case parses the same body again
                // into its own type.
                get_basePush get = JsonConvert.DeserializeObject<get_basePush>(readbody);

                DAL.ElveDor.tb_iocar_dev bll = null;
                DAL.ElveDor.tb_iocar_history bllhis = null;
                DAL.AllCategory allbll = null;

                // A blank api prepares a code 100 reply. No case matches it, so that reply is what
                // the finally block sends.
                if (string.IsNullOrWhiteSpace(get.api))
                {
                    post = new PostResult(100, "无有效的api");
                }

                string type = get.api;

                string carPic = "";

                // A non-blank api that matches no case leaves responseText empty and post null, so
                // the reply body is empty.
                switch (type)
                {
                    case "device":
                        {
                            get_device.Data device = JsonConvert.DeserializeObject<get_device.Data>(readbody);
                            // A device is stored only when parkingId, laneId, deviceName and
                            // deviceIp are all present.
                            if (!string.IsNullOrWhiteSpace(device.parkingId)
                               && !string.IsNullOrWhiteSpace(device.laneId)
                               && !string.IsNullOrWhiteSpace(device.deviceName)
                               && !string.IsNullOrWhiteSpace(device.deviceIp)
                               )
                            {
                                bll = new DAL.ElveDor.tb_iocar_dev(ECode);
                                bll.Add(device, 1);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "parking":
                        {
                            get_parkingLot.Data parkingLot = JsonConvert.DeserializeObject<get_parkingLot.Data>(readbody);
                            bll = new DAL.ElveDor.tb_iocar_dev(ECode);
                            // A lot pushed without a name, whose id does not exist yet, is named
                            // after its id; id "P1" with no name is saved as "P1". An existing lot
                            // that arrives without a name fails the next check and is not saved.
                            if (!string.IsNullOrWhiteSpace(parkingLot.parkingId)
                                && string.IsNullOrWhiteSpace(parkingLot.parkingName)
                                && !bll.Exists(parkingLot.parkingId)
                                )
                            {
                                parkingLot.parkingName = parkingLot.parkingId;
                            }
                            if (!string.IsNullOrWhiteSpace(parkingLot.parkingId)
                               && !string.IsNullOrWhiteSpace(parkingLot.parkingName)
                              )
                            {
                                // Add receives the lot only when both id and name are present
                                // after the defaulting above.
                                bll.Add(parkingLot);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "lane":
                        {
                            get_lane.Data lane = JsonConvert.DeserializeObject<get_lane.Data>(readbody);
                            // Lanes need parkingId, laneName and laneId before they are stored.
                            if (!string.IsNullOrWhiteSpace(lane.parkingId)
                                && !string.IsNullOrWhiteSpace(lane.laneName)
                                && !string.IsNullOrWhiteSpace(lane.laneId))
                            {
                                bll = new DAL.ElveDor.tb_iocar_dev(ECode);
                                bll.Add(lane);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "carInBefore":
                        {
                            get_carInBefore.Data carInBefore = JsonConvert.DeserializeObject<get_carInBefore.Data>(readbody);
                            // Pre-entry events carry numeric ids, so they are checked for being
                            // positive rather than non-blank; an id of 0 is skipped.
                            if (carInBefore.id > 0
                                && carInBefore.parkingId > 0
                                && carInBefore.inLaneId > 0
                                )
                            {
                                carInOutBefore carIno = new carInOutBefore(ECode);
                                carIno.Add(carInBefore);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "carOutBefore":
                        {
                            get_carOutBefore.Data carOutBefore = JsonConvert.DeserializeObject<get_carOutBefore.Data>(readbody);
                            // The check matches carInBefore, with outLaneId in place of inLaneId.
                            if (carOutBefore.id > 0
                                && carOutBefore.parkingId > 0
                                && carOutBefore.outLaneId > 0
                                )
                            {
                                carInOutBefore carOut = new carInOutBefore(ECode);
                                carOut.Add(carOutBefore);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "carIn":
                        {
                            get_carIn.Data infocarIn = JsonConvert.DeserializeObject<get_carIn.Data>(readbody);
                            // An entry needs parkingId, inLaneId and inTime. plateNumber is not
                            // checked and is stored as given.
                            if (!string.IsNullOrWhiteSpace(infocarIn.parkingId)
                               && !string.IsNullOrWhiteSpace(infocarIn.inLaneId)
                               && !string.IsNullOrWhiteSpace(infocarIn.inTime)
                               )
                            {
                                bllhis = new DAL.ElveDor.tb_iocar_history(ECode);
                                allbll = new DAL.AllCategory(ECode);
                                // All ParkLane categories are loaded, and the one whose
                                // CategoryCode equals inLaneId supplies the node name. With no
                                // match, nodeName is left unset.
                                var Lanedata = allbll.GetModelList(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                                var Lane = Lanedata.Where(c => c.CategoryCode.Equals(infocarIn.inLaneId)).FirstOrDefault();

                                // Entries are stored with nodeflag "0", is_whitelist 1 and the
                                // push's accessId as WebSerId. inTime goes through DateTime.Parse,
                                // so a value it cannot read ends in the catch path with code 100.
                                Model.tb_iocar_history serializeObject = new Model.tb_iocar_history(){CarPlate = infocarIn.plateNumber,
                                    DataID = "",
                                    ID = 0,
                                    ImgName = "",
                                    ImgUrl = "",
                                    ioTime = DateTime.Parse(infocarIn.inTime),
                                    nodeflag = "0",
                                    WebSerId = infocarIn.accessId,
                                    car_color = "", plate_color = "", vehicle_type = "",
                                    is_whitelist = 1};

                                if (Lane != null)
                                {
                                    serializeObject.nodeName = Lane.CategoryName;
                                    serializeObject.nodeaddr = "";
                                }

                                // The record is written through the tb_iocar_history instance
                                // built with ECode.
                                bllhis.AddByWebSerId(serializeObject);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "carOut":
                        {
                            get_carOut.Data infocarOut = JsonConvert.DeserializeObject<get_carOut.Data>(readbody);
                            // An exit needs parkingId, outLaneId and outTime; plateNumber is again
                            // not checked.
                            if (!string.IsNullOrWhiteSpace(infocarOut.parkingId)
                                && !string.IsNullOrWhiteSpace(infocarOut.outLaneId)
                                && !string.IsNullOrWhiteSpace(infocarOut.outTime)
                                )
                            {
                                bllhis = new DAL.ElveDor.tb_iocar_history(ECode);
                                allbll = new DAL.AllCategory(ECode);
                                var Lanedata = allbll.GetModelList(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                                var Lane = Lanedata.Where(c => c.CategoryCode.Equals(infocarOut.outLaneId)).FirstOrDefault();

                                // Exits mirror entries, with nodeflag "1" and outTime as ioTime.
                                Model.tb_iocar_history serializeObject = new Model.tb_iocar_history(){CarPlate = infocarOut.plateNumber,
                                    DataID = "",
                                    ID = 0,
                                    ImgName = "",
                                    ImgUrl = "",
                                    ioTime = DateTime.Parse(infocarOut.outTime),
                                    nodeflag = "1",
                                    WebSerId = infocarOut.accessId,
                                    car_color = "", plate_color = "", vehicle_type = "",
                                    is_whitelist = 1};

                                if (Lane != null)
                                {
                                    serializeObject.nodeName = Lane.CategoryName;
                                    serializeObject.nodeaddr = "";
                                }

                                bllhis.AddByWebSerId(serializeObject);
                            }
                        }
                        // These reply lines sit outside the braces but still belong to the carOut
                        // case, so the reply is the same code 0 as in the other cases.
                        post = new PostResult();
                        post.code = 0;
                        post.msg = "";
                        responseText = JsonConvert.SerializeObject(post);
                        break;
                    case "carInOutBeforePic":
                        {
                            get_carInOutBeforePic picBe = JsonConvert.DeserializeObject<get_carInOutBeforePic>(readbody);
                            // Pre-event pictures need parkingId, imgUrl and plateImgUrl before
                            // UpdateImage is called.
                            if (!string.IsNullOrWhiteSpace(picBe.parkingId)
                                  && !string.IsNullOrWhiteSpace(picBe.imgUrl)
                                  && !string.IsNullOrWhiteSpace(picBe.plateImgUrl)
                                )
                            {
                                carInOutBefore carInO = new carInOutBefore(ECode);
                                carInO.UpdateImage(picBe);
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                    case "carInOutPic":
                        {
                            get_carInOutPicNew pic = JsonConvert.DeserializeObject<get_carInOutPicNew>(readbody);
                            // Entry and exit pictures need only parkingId and imgUrl.
                            if (!string.IsNullOrWhiteSpace(pic.parkingId)
                                  && !string.IsNullOrWhiteSpace(pic.imgUrl)
                                )
                            {
                                bllhis = new DAL.ElveDor.tb_iocar_history(ECode);
                                // AddPic gets the access id, lot, direction and URL, plus the
                                // database name of the history instance built with ECode. It may
                                // fill carPic through its ref argument, and a non-blank carPic is
                                // logged.
                                BLL.tb_iocar_history.Instance.AddPic(pic.accessId, pic.parkingId, pic.direction, pic.imgUrl, bllhis.ThisDBName, ref carPic);

                                if (!string.IsNullOrWhiteSpace(carPic))
                                {
                                    BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi车辆信息上报carInOutPic:" + carPic);
                                }
                            }
                            post = new PostResult();
                            post.code = 0;
                            post.msg = "";
                            responseText = JsonConvert.SerializeObject(post);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a body that cannot be parsed, is answered with code 100
                // and a pointer to the service log, where the exception and body are written.
                post = new PostResult(100, "处理异常，请参考服务日志的错误信息");
                BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                BLL.LogManage.WriteLogMitenix(AllLogType.TCP.ToString(), "ParkApi车辆信息上报" + readbody);
            }
            finally
            {

                // responseText is set only at the end of a successful case, so after an exception
                // it is empty and the error post is sent.
                if (string.IsNullOrWhiteSpace(responseText) && post != null)
                {
                    responseText = JsonConvert.SerializeObject(post);
                }

                context.Response.Clear();
                context.Response.ClearHeaders();
                // The caller's Origin and requested headers are echoed back, or * when absent,
                // before the reply is written and the response ended.
                string Origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(Origin) ? "*" : Origin);
                string Headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(Headers) ? "*" : Headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseText);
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
