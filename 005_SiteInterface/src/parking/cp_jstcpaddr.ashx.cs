/*
 * Receives car entry and exit records posted as JSON. One body may hold several objects back to
 * back, which are split and handled one at a time. For service uploadcarin or uploadcarout, the
 * park id is resolved to a cloud site through BLL.CpTcpServer.getCloudSite. When that succeeds, a
 * tb_iocar_history row is added whose WebSerId is later matched by the photo upload handler. The
 * reply is whatever the last handled object produced, written with CORS headers in the finally
 * block.
 */
namespace Site_Interface.parking
{
    using System;
    using System.Text;
    using System.Web;
    using System.Data;
    using Newtonsoft.Json;
    using System.IO;
    using DBUtility;
    using Newtonsoft.Json.Linq;
    using Model.parking;
    using Model;
    using BLL;
    using AccessLog = Model.AccessLog;

    /// <summary>
    /// cp_jstcpaddr 的摘要说明
    /// </summary>
    public class Parking1 : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            //carin 车辆进场数据上传
            //carout 车辆出场数据上传
            //uploadfile 上传实时状态图片
            context.Response.ContentType = "text/plain";
            // This default error reply is sent when the body is empty. It also stays in place when
            // no object carries a known service, because unknown services leave retresponse
            // unchanged.
            string retresponse = "{\"service\":\"error\",\"result_code\":-1,\"message\":\"无请求数据\"}";
            string sdetail = "";
            System.IO.Stream stream = System.Web.HttpContext.Current.Request.InputStream;
            byte[] b = new byte[stream.Length];
            stream.Read(b, 0, (int)stream.Length);
            string requestStatus = System.Text.Encoding.UTF8.GetString(b);
            String cloudSite = "";

            try
            {
                if (DBUtility.Util.WriteDebugLog)
                {
                    BLL.LogManage.WriteLog11("JS车牌", "数据上传-Parking1 ：" + requestStatus);
                }

                if (requestStatus != "" && requestStatus != null)
                {
                    // Objects sent back to back, such as {...}{...}, get a '|' between them so the
                    // split below yields one JSON text per object.
                    if (requestStatus.IndexOf("}{") != -1)
                    {
                        requestStatus = requestStatus.Replace("}{", "}|{");
                    }

                    string[] rsStatus = requestStatus.Split('|');
                    foreach (string rs in rsStatus)
                    {
                        try
                        {
                            // Each object is parsed and handled in its own try, so a bad object
                            // only replaces the reply with an error and the loop moves on to the
                            // next one.
                            JObject jo = JObject.Parse(@rs);

                            // The service value is compared after stripping quotes, and only the
                            // two upload services are handled here.
                            if (jo["service"].ToString().Replace("\"", "") == "uploadcarin")
                            {
                                #region 车辆入场
                                uploadcarin sin = (uploadcarin)JsonConvert.DeserializeObject(jo.ToString(), typeof(uploadcarin));
                                // getCloudSite fills cloudSite and sdetail; sdetail is JSON whose
                                // result_code decides the next step, and on a nonzero code it is
                                // returned to the caller unchanged as the reply.
                                BLL.CpTcpServer.getCloudSite(sin.parkid, ref cloudSite, ref sdetail);

                                retCode ret = (retCode)JsonConvert.DeserializeObject(sdetail.ToString(), typeof(retCode));
                                if (ret.result_code == 0)
                                {
                                    Model.tb_iocar_history model = new Model.tb_iocar_history();
                                    model.CarPlate = sin.car_number;
                                    model.ioTime = DateTime.Parse(sin.in_time);
                                    // nodeaddr joins the part of parkid before the first '-' with
                                    // the gate id: parkid "P01-3" and gateinid 2 give "P01_2".
                                    model.nodeaddr = sin.parkid.Split('-')[0] + "_" + sin.gateinid.ToString();
                                    // nodeflag "0" marks entry and "1" marks exit; the photo
                                    // handler selects rows by this flag.
                                    model.nodeflag = "0";  //入口
                                    model.nodeName = sin.gateinname;
                                    model.ID = 0;
                                    // WebSerId is order_id followed by the in time as 17 digits
                                    // (yyyyMMddHHmmssfff). The photo handler finds rows by
                                    // WebSerId starting with its recordid, which is how a photo is
                                    // tied to this row.
                                    model.WebSerId = sin.order_id + DateTime.Parse(sin.in_time).ToString("yyyyMMddHHmmssfff");
                                    BLL.tb_iocar_history bllm = BLL.tb_iocar_history.Instance;
                                    bllm.Add(model, cloudSite);
                                    // The order_id sent back is order_id plus only the minutes and
                                    // seconds of in_time (mmss), not the full stamp that is
                                    // stored.
                                    retresponse = "{\"service\":\"uploadcarin\",\"result_code\":0,\"order_id\":\"" + sin.order_id + DateTime.Parse(sin.in_time).ToString("mmss") + "\",\"message\":\"上传成功\"}";
                                }
                                else
                                {
                                    retresponse = sdetail;
                                }
                                #endregion
                            }
                            else if (jo["service"].ToString().Replace("\"", "") == "uploadcarout")
                            {
                                #region 车辆出场
                                uploadcarout sout = (uploadcarout)JsonConvert.DeserializeObject(jo.ToString(), typeof(uploadcarout));
                                BLL.CpTcpServer.getCloudSite(sout.parkid, ref cloudSite, ref sdetail);

                                retCode ret = (retCode)JsonConvert.DeserializeObject(sdetail.ToString(), typeof(retCode));
                                if (ret.result_code == 0)
                                {
                                    Model.tb_iocar_history model = new Model.tb_iocar_history();
                                    model.CarPlate = sout.car_number;
                                    model.ioTime = DateTime.Parse(sout.out_time);
                                    // Exit rows are built the same way as entry rows, but from
                                    // out_time, gateoutid and gateoutname, with nodeflag "1".
                                    model.nodeaddr = sout.parkid.Split('-')[0] + "_" + sout.gateoutid.ToString();
                                    model.nodeflag = "1";//出口
                                    model.nodeName = sout.gateoutname;
                                    model.ID = 0;
                                    model.WebSerId = sout.order_id + DateTime.Parse(sout.out_time).ToString("yyyyMMddHHmmssfff");
                                    BLL.tb_iocar_history bllm = BLL.tb_iocar_history.Instance;
                                    bllm.Add(model, cloudSite);
                                    retresponse = "{\"service\":\"uploadcarout\",\"result_code\":0,\"order_id\":\"" + sout.order_id + DateTime.Parse(sout.out_time).ToString("mmss") + "\",\"message\":\"上传成功\"}";
                                }
                                else
                                {
                                    retresponse = sdetail;
                                }
                                #endregion
                            }

                            if (DBUtility.Util.WriteDebugLog)
                            {
                                BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出记录信息上报:" + retresponse);
                            }

                        }
                        catch (Exception ex)
                        {
                            // A per-object error reply is overwritten if a later object in the
                            // same body succeeds.
                            retresponse = "{\"service\": \"error\", \t\"result_code\": -1, \t\"message\": \"出现异常，异常信息:" + ex.Message + "\" }";
                            BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出记录信息上报异常1:" + ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure is only logged, and the reply keeps its last value.
                BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出记录信息上报异常1:" + ex.Message + ex.StackTrace);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlReferrer = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlReferrer) ? "*" : urlReferrer);
                // Unlike the camera handlers, this reply also allows credentials and lists GET
                // among the methods.
                context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
                string szReqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(szReqHeader) ? "*" : szReqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "GET,POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(retresponse);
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
