/*
 * Receives recognition logs uploaded by a device as a UTF-8 JSON body of AccUploadAttendance, with
 * a repair attempt for long bodies that fail to parse. For a cached serial, it refreshes the
 * device's timing and attendance state, passes content.logs to BLL.KqJLUpload.AddJL, and echoes
 * back the image URL that call returns. Bodies that cannot be recovered and unknown serials both
 * get result "0", and only exceptions get "-1". One specific exception message also resets the
 * device cache. The finally block writes the reply with CORS headers.
 */
using System;//引用系统库
using System.Collections.Generic;
using System.Web;//引用系统库
using System.Web.Services;
using System.IO;
using System.Text;
using System.Configuration;//引用配置文件库

using BLL;//引用BLL层
using Model;
using Newtonsoft.Json;
using AccessLog = Model.AccessLog;

namespace Site_Interface.DevService
{
    /// <summary>
    /// UploadAttendance 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class UploadAttendance : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // This value is fetched before the try block and passed to AddJL unchanged.
            string scAet = DAL.cache.GetSiteAndAttendance();

            string responseText = "";
            string json = "";
            context.Response.ContentType = "text/plain";
            AccUploadAttendance acceptLog = null;

            List<AcceptLogsItem> AcceptLogsItem = null;

            try
            {
                Stream input = System.Web.HttpContext.Current.Request.InputStream;
                byte[] buf = new byte[input.Length];
                input.Read(buf, 0, (int)input.Length);
                //原始数据
                bool isOracle = false;
                json = Encoding.UTF8.GetString(buf);
                if (DBUtility.Util.WriteDebugLog)
                {
                    BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接受设备识别结果：{0}", json));
                }

                try
                {
                    acceptLog = JsonConvert.DeserializeObject<AccUploadAttendance>(json);
                }
                catch (Exception)
                {
                    isOracle = true;
                    // Bodies of 1000 characters or fewer are not repaired, so acceptLog stays
                    // null.
                    if (json.Length > 1000)
                    {
                        string newStr = "";
                        try
                        {
                            // The body is cut after its last '}', and "]}}" is appended to close
                            // the logs array, the content object and the root. Only text up to
                            // that closing brace survives.
                            int lastIndex = json.LastIndexOf('}');
                            if (lastIndex == -1)
                            {
                                // If the body has no '}' at all, a quote and the closing brackets
                                // are appended instead.
                                newStr = json + "\"}]}}";
                            }
                            else
                            {
                                newStr = json.Substring(0, lastIndex + 1) + "]}}";
                            }
                            // If this second parse also fails, the empty catch leaves acceptLog
                            // null for the check below.
                            acceptLog = JsonConvert.DeserializeObject<AccUploadAttendance>(newStr);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                
                if (isOracle)
                {
                    // Long bodies are logged as their first 500 characters only. The device still
                    // gets result "0" with the success message, although nothing is stored.
                    if (acceptLog == null||acceptLog.content==null||string.IsNullOrEmpty(acceptLog.sn))
                    {
                        if (json.Length > 1000)
                        {
                            LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("上传识别结果时JSON序列号化异常，json:{0}", json.Substring(0, 500)));
                        }
                        else
                        {
                            LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("上传识别结果时JSON序列号化异常，json:{0}", json));
                        }
                        responseText = string.Format(@"{{""result"": ""0"",""Content"": """",""Msg"": ""{0}""}}", "上传识别结果成功");
                        // The finally block writes the reply set just above.
                        return;
                    }
                }

                // When the first parse succeeded, nothing was checked. A null content, or a body
                // of null, throws here and is answered by the catch.
                AcceptLogsItem = acceptLog.content.logs;

                // The full body is logged for one hard-coded serial.
                if (acceptLog.sn == "84E0F42C58111607")
                {
                    BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接受设备识别body,{0}", json));
                }

                //获取MAC缓存信息
                Model.LTPCache modData = DAL.cache.GetCache(acceptLog.sn);
                if (modData != null)
                {
                    //按接识别窗口删除缓存队列中已经处理完成的常量
                    BLL.MacTime.AddMacTime(modData);

                    //更改设备考勤状态
                    BLL.KqJLDeal.AddDBTime(modData);

                    // The body is logged in full for two hard-coded machine serials.
                    if (modData.machine_sn == "84E0F42C67A31502" || modData.machine_sn == "84E0F4263EAC527A")
                    {
                        BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接受设备识别结果-{0}：{1}", modData.machine_sn, json));
                    }

                    #region 返回内容修改
                    string imagUrl = "";
                    // AddJL may set imagUrl through ref. If it does not, the reply carries an
                    // empty ImagUrl.
                    BLL.KqJLUpload.AddJL(modData, AcceptLogsItem, scAet, Global.HRServerPhotoPath,ref imagUrl);

                    responseText = string.Format(@"{{""result"": ""0"",""Content"": """",""Msg"": ""{0}"",""ImagUrl"": ""{1}""}}", "上传识别结果成功", imagUrl);
                    #endregion
                }
                else
                {
                    // Logged only in minute 1 of each hour. The reply is still result "0" and
                    // names the unknown serial.
                    if (DateTime.Now.Minute == 1)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("上传识别结果时设备序列号为{0}的设备在系统中不存在！", acceptLog.sn));
                    }
                    responseText = string.Format(@"{{""result"": ""0"",""Content"": """",""Msg"": ""{0}""}}", string.Format("上传识别结果时设备序列号为{0}的设备在系统中不存在", acceptLog.sn));
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接受设备识别结果异常8：{0},{1}", ex.ToString(), json));
                responseText = string.Format(@"{{""result"": ""-1"",""Content"": """",""Msg"": ""{0}""}}", ex.Message);
                
                // An exception message containing this text also triggers DAL.cache.ReSetMacCache,
                // after the -1 reply has been built.
                if (ex.Message.IndexOf("对象或列名为空") >= 0)
                {
                    DAL.cache.ReSetMacCache();
                }
            }
            finally
            {
                // The reply starts from an empty body and header set. The CORS headers echo the
                // request's Origin and requested headers, falling back to "*".
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string orh = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(orh) ? "*" : orh);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseText);
                context.Response.End();
            }
        }

        /// <summary>
        /// False keeps ASP.NET from pooling this handler, so each request gets its own instance.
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
