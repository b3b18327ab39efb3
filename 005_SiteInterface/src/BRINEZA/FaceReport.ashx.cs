/*
 * Receives JSON pushed by devices. Every body is logged first. A short body containing "sn" is
 * treated as a heartbeat that refreshes timing records for the cached device. The body is then
 * parsed as Root, and its BehaviorResults and FaceResults lists are each stored through FaceReuest
 * against the device found from the list's first SerialNumber, with Global.photo passed along. res
 * is overwritten as the steps run, so the reply shows the last step that set it; the finally block
 * always writes it as JSON.
 */
using BLL.BRINEZA;
using Model.BRINEZA;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Web;
using AIAlarm = BLL.BRINEZA.AIAlarm;

namespace Site_Interface.BRINEZA
{
    /// <summary>
    /// FaceReport 的摘要说明
    /// </summary>
    public class FaceReport : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string content = "";
            Model.BRINEZA.Result res=null;
            #region 

            try
            {
                #region 
                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);
                String data = System.Text.Encoding.UTF8.GetString(postBytes);
                // The raw body is logged before any check, so empty bodies and heartbeats also
                // appear in the log.
                BLL.LogManage.WriteLog11("FaceReport", data);
                if (!string.IsNullOrEmpty(data))
                {
                    Model.LTPCache ltp = null;

                    // The heartbeat test uses size and substring only. A body under 200 characters
                    // that contains "sn" anywhere, such as {"sn":"A1"} at 11 characters, is parsed
                    // as BGAIheart. Longer bodies skip straight to the Root parse.
                    if (data.Length < 200 && data.IndexOf("sn") >= 0)
                    {
                        var heart = JsonConvert.DeserializeObject<BGAIheart>(data);
                        if (heart != null && !string.IsNullOrEmpty(heart.sn))
                        {
                            ltp = AIAlarm.GetCache(heart.sn);
                            // The heartbeat success Result is set before the device check, so it
                            // is also the reply when the device is unknown.
                            res = new Result(EnumResult.success, "心跳成功");
                            if (ltp != null)
                            {
                                // For a known device both timing records are updated, and
                                // execution then falls through to the Root parse with the same
                                // body.
                                BLL.MacTime.AddMacTime(ltp);
                                BLL.KqJLDeal.AddDBTime(ltp);
                            }
                            else
                            {
                                // Returning inside try still runs the finally block, so an unknown
                                // heartbeat device gets the heartbeat success reply and no alarm
                                // parsing happens.
                                return;
                            }
                        }
                    }
                    // Heartbeats from known devices reach this parse as well. A results list that
                    // comes out null or empty skips its loop.
                    var root = JsonConvert.DeserializeObject<Root>(data);
                    var behavior = root.BehaviorResults;
                    var face = root.FaceResults;

                    if (behavior != null && behavior.Count() > 0)
                    {
                       
                            // Only the first item's SerialNumber picks the device, and every item
                            // in the list is stored against that one cache entry.
                            ltp = AIAlarm.GetCache(behavior[0].SerialNumber);
                            if (ltp != null)
                            {
                                for (int i = 0; i < behavior.Count(); i++)
                                {
                                    // Each record is written in its own try, so a failing record
                                    // is logged with its stack trace and the loop moves on. res
                                    // ends as the outcome of the last record.
                                    try
                                    {
                                        // Behavior items are stored with FaceReuest.Add, face
                                        // items further down with FaceReuest.Adds.
                                        FaceReuest.Add(behavior[i], ltp, Global.photo);
                                        res = new Result(EnumResult.success, "成功");
                                    }
                                    catch (Exception ex)
                                    {
                                        res = new Result(EnumResult.error, "设备未添加");
                                        BLL.LogManage.WriteLog11("博观AI预警-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入异常:{1}", behavior[0].SerialNumber, ex.Message + ex.StackTrace));
                                    }
                                }
                            }
                            else
                            {               
                                res = new Result(EnumResult.error, "设备未添加");
                                BLL.LogManage.WriteLog11("博观AI预警-FaceReport预警数据-FaceReport-ip", string.Format("设备-{0}未添加", behavior[0].SerialNumber));
                            }

                    }
                    // Face results are handled after behavior results, so when both are present
                    // the face outcome decides the reply.
                    if (face != null && face.Count() > 0)
                    {
                       
                            ltp = AIAlarm.GetCache(face[0].SerialNumber);
                            if (ltp != null)
                            {
                                for (int i = 0; i < face.Count(); i++)
                                {
                                    try
                                    {
                                        FaceReuest.Adds(face[i], ltp, Global.photo);
                                        res = new Result(EnumResult.success, "成功");
                                    }
                                    catch (Exception ex)
                                    {
                                        res = new Result(EnumResult.error, "设备未添加");
                                        BLL.LogManage.WriteLog11("博观AI预警-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}识别预警记录写入异常:{1}", face[0].SerialNumber,ex.Message+ex.StackTrace));
                                    }
                                }
                            }
                            else
                            {
                                res = new Result(EnumResult.error, "设备未添加");
                                BLL.LogManage.WriteLog11("博观AI预警-FaceReport预警数据-FaceReport-ip", string.Format("设备-{0}未添加", face[0].SerialNumber));
                            }

                    }
                    
                }
                else
                {
                    // Reached only for an empty body. This handler reads no sn or ip from the
                    // query string; the message text is the same as in the other handlers.
                    res = new Result(EnumResult.error, "请求参数缺少sn,或ip");
                }

                #endregion
            }
            catch (Exception ex)
            {

                // Errors outside the per-record loops, such as a body that fails to parse, become
                // an exception Result and are logged.
                res = new Result(EnumResult.exception, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLog11("博观AI预警-FaceReport", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                #region 可跨域处理
                string reqType = context.Request.Headers["Origin"];
                // The caller's Origin is echoed, or "*" when none is sent, and allowed methods are
                // limited to POST and OPTIONS.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(reqType) ? "*" : reqType);

                string reqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(reqHeader) ? "*" : reqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                #endregion
                context.Response.Clear();
                content = JsonConvert.SerializeObject(res);
                context.Response.Write(content);
                context.Response.End();
            }
            #endregion
        }
       
        /// <summary>
        /// False makes each pushed request get a fresh handler.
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
