/*
 * Receives recognition results that a device posts as a JSON string in the "data" form field and
 * deserializes them into Model.FjKq.Root. When the deviceCode matches a cached device entry, the
 * handler first refreshes that device's timing and attendance state, then stores each attendance
 * record through BLL.KqJLUpload.AddJLFjKq. Every exit path, including exceptions, reaches the
 * finally block. That block alone writes the JSON reply and adds permissive CORS headers.
 */
using System;//引用系统库
using System.Web;//引用系统库
using System.Configuration;//引用配置文件库

using BLL;//引用BLL层
using Model;
using Newtonsoft.Json;
using AccessLog = Model.AccessLog;

namespace Site_Interface.DevService
{
    /// <summary>
    /// FjKq 的摘要说明
    /// </summary>
    public class FjKq : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // This value is read once per request and passed unchanged to every AddJLFjKq call.
            // Because it is read before the try block, an exception here does not become the code
            // -1 reply.
            string scAet = DAL.cache.GetSiteAndAttendance();

            // Stays empty when the "data" field is absent or carries no attendances, so the device
            // then receives an empty body.
            string responseText = "";
            string content = "";
            context.Response.ContentType = "text/plain";

            try
            {
                if (context.Request.Form["data"] != null)
                {
                    content = context.Request.Form["data"].ToString();
                    #region 调试日志
                    // The raw payload is logged only while the debug switch is on.
                    if (DBUtility.Util.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("FjKq接受设备识别结果：{0}", content));
                    }
                    #endregion

                    //获取上传的识别结果的JSON
                    Model.FjKq.Root acceptLog = JsonConvert.DeserializeObject<Model.FjKq.Root>(content);

                    //上传的识别结果中识别结果不为空
                    if (acceptLog.attendances != null && acceptLog.attendances.Count > 0)
                    {
                        // deviceCode is the cache key. An unknown code gives the not-found reply
                        // and nothing is stored.
                        string sn = acceptLog.deviceCode;

                        //通过序列号获取MAC缓存信息
                        Model.LTPCache modData = DAL.cache.GetCache(sn);

                        // Both state updates run once per request, before any record is stored,
                        // not once per record.
                        if (modData != null)
                        {
                            //按接识别窗口删除缓存队列中已经处理完成的常量
                            BLL.MacTime.AddMacTime(modData);

                            //更改设备考勤状态
                            BLL.KqJLDeal.AddDBTime(modData);

                            #region 返回内容修改

                            // Records are stored one at a time in list order, all with the same
                            // cache entry, site value and photo path. An exception on any record
                            // jumps to the catch, so records stored before it remain stored while
                            // the reply becomes code -1.
                            for (int i = 0; i < acceptLog.attendances.Count; i++)
                            {
                                //上传结果
                                BLL.KqJLUpload.AddJLFjKq(modData, acceptLog.attendances[i].workerCode, acceptLog.attendances[i].workerName, acceptLog.attendances[i].image, acceptLog.attendances[i].checkTime, scAet, Global.HRServerPhotoPath);
                            }
                            responseText = string.Format("{{\"code\": 0,\"message\": \"{0}\",\"ImagUrl\": \"{1}\"}}", "上传识别结果成功", "");

                            #endregion
                        }
                        else
                        {
                            // Uses code 0, the same as the success reply. Only the message
                            // differs: it names deviceVerify and deviceCode.
                            responseText = string.Format("{{\"code\": 0,\"message\": \"省平台对接编码{0}的设备上传识别结果时设备序列号为{1}的设备在系统中不存在\"}}", acceptLog.deviceVerify, acceptLog.deviceCode);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // In a verbatim string, doubled quotes become single quotes and doubled braces
                // become literal braces, which yields a JSON object with code -1.
                responseText = string.Format(@"{{""code"": -1,""message"": ""处理异常""}}");
                BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("FjKq接受设备识别结果处理异常：{0}", content));
            }
            finally
            {
                // Clear drops any buffered body and ClearHeaders drops earlier headers. Only the
                // CORS headers added next and the reply text reach the device. The request's
                // Origin and requested headers are echoed back, or "*" is sent when they are
                // absent.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string orh = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(orh) ? "*" : orh);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseText);
                // Ends the request right after the single write.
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
