/*
 * Receives camera AI alert posts as UTF-8 JSON and stores them against the device found in the
 * cache by device_id, passing the data to BLL.BRINEZA.FaceReuest. The body is first read as
 * Alert_face only to choose a path. Non-blank ImageID and Description make it a face report, which
 * is read again as FaceData.Root. Anything else is read as an alert report (AIData.Root), and each
 * of its alert events is stored in turn. Whatever happens, the finally block writes CORS headers
 * and the Model.BRINEZA.Result as JSON, then ends the response.
 */
namespace Site_Interface.MegVii
{
    using BLL;
    using BLL.BRINEZA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;

    /// <summary>
    /// AIData 的摘要说明
    /// 澎思摄像机AI告警接收入口General1400Server/AIData
    /// </summary>
    public class AIData : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // responseText and str are declared outside the try, so the catch can log the raw body
            // and the finally can write the reply.
            string responseText = "";
            string str = "";
            // message stays null when no branch assigns it, for example for a face report whose
            // first binding is not type 2, or an alert report with no events; JsonConvert then
            // writes the literal null as the reply.
            Model.BRINEZA.Result message = null;
            try
            {
                //获取AI摄像机的请求内容
                System.IO.Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                str = Encoding.UTF8.GetString(b);
                // The raw body is logged only when Util.WriteDebugLog is on.
                if (DBUtility.Util.WriteDebugLog)
                {
                    BLL.LogManage.WriteLogB4H("AIData", str);
                }
                // An empty body skips all parsing and gets a Fail result.
                if (!string.IsNullOrEmpty(str))
                {
                    Model.LTPCache mac = null;
                    //判断是人脸
                    Model.MegVii.AIData.Alert_face remodel = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.MegVii.AIData.Alert_face>(str);
                    // Both string checks must pass for the face path; a body with ImageID but a
                    // blank Description falls through to the alert-event path.
                    if (remodel != null && !string.IsNullOrWhiteSpace(remodel.ImageID) && !string.IsNullOrWhiteSpace(remodel.Description))
                    {
                        //人脸数据
                        Model.MegVii.FaceData.Root faceRemodel = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.MegVii.FaceData.Root>(str);
                        // The device is looked up by device_id; a null cache entry means the
                        // device is not registered, and the handler returns Fail without storing
                        // anything.
                        mac = BLL.BRINEZA.AIAlarm.GetCache(faceRemodel.device_id);
                        if (mac != null)
                        {
                            // The device's time records are updated before the store, so they
                            // change even when the later store throws.
                            BLL.MacTime.AddMacTime(mac);
                            BLL.KqJLDeal.AddDBTime(mac);
                            // Only the first binding entry is checked, and the face is stored only
                            // when its bindingType is 2.
                            if (faceRemodel.bindingInfo != null && faceRemodel.bindingInfo.Count > 0 && faceRemodel.bindingInfo[0].bindingType == 2)
                            {
                                try
                                {
                                    BLL.BRINEZA.FaceReuest.AddFaceMegVii(faceRemodel, mac, Global.photo);
                                    message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Ok, "成功");
                                }
                                catch (Exception ex)
                                {
                                    // A store failure becomes a Fail result carrying the exception
                                    // message, and the full stack is logged with the device id.
                                    message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Fail, ex.Message);
                                    BLL.LogManage.WriteLogB4H("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入异常:{1}", faceRemodel.device_id, ex.Message + ex.StackTrace));
                                }
                            }
                        }
                        else
                        {
                            message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Fail, "设备未添加");
                            BLL.LogManage.WriteLogB4H("MegViiAI人脸识别-FaceReport人脸识别-FaceReport-ip", string.Format("设备-{0}未添加", faceRemodel.device_id));
                        }
                    }
                    else
                    {
                        //预警数据
                        Model.MegVii.AIData.Root faceRemodel = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.MegVii.AIData.Root>(str);
                        List<Model.MegVii.AIData.Alert_eventsItem> events = faceRemodel.alert_events;
                        // Only a report with at least one alert event reaches the device lookup;
                        // an empty list leaves message null.
                        if (faceRemodel != null && events != null && events.Count() > 0)
                        {
                            mac = BLL.BRINEZA.AIAlarm.GetCache(faceRemodel.device_id);
                            if (mac != null)
                            {
                                BLL.MacTime.AddMacTime(mac);
                                BLL.KqJLDeal.AddDBTime(mac);
                                #region 添加预警推送事件
                                // Each event is stored in its own try, so one failure does not
                                // stop the rest, and message reflects only the last event: with
                                // three events where the second throws and the third succeeds, the
                                // reply is Ok.
                                for (var k = 0; k < events.Count(); k++)
                                {
                                    try
                                    {
                                        BLL.BRINEZA.FaceReuest.AddMegVii(faceRemodel, events[k], mac, Global.photo);
                                        message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Ok, "成功");
                                    }
                                    catch (Exception ex)
                                    {
                                        message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Fail, ex.Message);
                                        BLL.LogManage.WriteLogB4H("MegViiAI预警-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入异常:{1}", faceRemodel.device_id, ex.Message + ex.StackTrace));
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Fail, "设备未添加");
                                BLL.LogManage.WriteLogB4H("MegViiAI预警-FaceReport预警数据-FaceReport-ip", string.Format("设备-{0}未添加", faceRemodel.device_id));
                            }
                        }
                    }
                }
                else
                {
                    message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Fail, "请求参数缺少sn,或ip");
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the inner tries, such as a JSON parse error, gives an
                // Exception result, and the raw body is logged alongside.
                message = new Model.BRINEZA.Result(Model.BRINEZA.EnumResult.Exception, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLogB4H("MegViiAI预警-FaceReport", ex.Message);
                BLL.LogManage.WriteLogB4H("AIData 异常", str);
            }
            finally
            {
                // Clearing content and headers first discards anything already written. The Origin
                // and requested headers are echoed back, or "*" when absent.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlReferrer = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlReferrer) ? "*" : urlReferrer);
                string szReqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(szReqHeader) ? "*" : szReqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                responseText = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                context.Response.Write(responseText);
                // Response.End finishes the request here, so nothing after the handler writes to
                // it.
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
