/*
 * Answers a device's poll for remote door-open commands. The body is read as UTF-8 JSON into
 * repsonsedata, and devices that Util.IsYuFan recognizes must pass the "hzyf" header token check.
 * For a cached serial, a DAL.GetRequest built from the cache entry supplies the opendoor list and
 * bll.count. This path does not refresh the device's timing or attendance state. Debug logging is
 * sampled by clock time, and the finally block writes the reply with CORS headers plus a response
 * token for token-checked devices.
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Data;
using System.Text;


using System.Drawing.Imaging;


using BLL;
using Model;
using DAL;
using DBUtility;
using Newtonsoft.Json;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.DevService
{
    /// <summary>
    /// OpenDoor 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class OpenDoor : IHttpHandler
    {
        /// <summary>
        /// 接受设备获取控制指令调用接口
        /// </summary>
        /// <param name="context">请求上下文</param>
        public void ProcessRequest(HttpContext context)
        {
            string responseText = null;
            context.Response.ContentType = "text/plain";

            // Starts true and becomes false only when the token is missing or rejected. False
            // skips command lookup and makes the finally block send an empty "hzyf" header.
            bool isSaveLog = true;//是否保存日志
            // Set as soon as the serial is recognized, so the finally block still adds the "hzyf"
            // header after the early return.
            bool isYuFanDevice = false;//是否是宇泛设备
            string orgenToken = "";

            try
            {
                repsonsedata acceptdata = null;
                Stream input = System.Web.HttpContext.Current.Request.InputStream;
                byte[] buf = new byte[input.Length];
                // The whole body is buffered with one Read call sized by InputStream.Length.
                input.Read(buf, 0, (int)input.Length);
                //原始数据
                string json = Encoding.UTF8.GetString(buf); 

                //转为对象
                acceptdata = JsonConvert.DeserializeObject<repsonsedata>(json);

                #region 验证宇泛设备签名

                string errMessage = "";

                //验证宇泛设备签名
                if (Util.IsYuFan(acceptdata.sn))
                {
                    isYuFanDevice = true;
                    //宇泛设备需要在Request Headers上加Hzyf
                    if (context.Request.Headers["hzyf"]==null)
                    {
                        LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("人脸获取指令时设备序列号为{0}的宇泛设备未提供令牌！", acceptdata.sn));
                        responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", "未提供令牌");
                        isSaveLog = false;
                        // The finally block still runs and writes the -2 reply set above.
                        return;
                    }
                    else
                    {
                        orgenToken = context.Request.Headers["hzyf"].ToString();
                        // On failure, errMessage is filled by the validator and returned to the
                        // device as Msg.
                        isSaveLog = Util.ValidYFEncode(orgenToken, acceptdata.sn, ref errMessage);
                        if (!isSaveLog)
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("人脸获取指令时设备序列号为{0}的设备令牌有误，详情如下{1}:！", acceptdata.sn, errMessage));
                            responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", errMessage);
                        }
                    }
                }

                #endregion

                if (isSaveLog)
                {
                    Model.GetRequest modGetRequest = new Model.GetRequest();
                    //获取设备缓存信息
                    Model.LTPCache modData = DAL.cache.GetCache(acceptdata.sn);
                    if (modData != null)
                    {
                        DateTime server = DateTime.Now;
                        // Logs only during the first 20 seconds of every tenth minute, and only
                        // when Global.WriteDebugLog is on. For example, a poll at 10:20:05 is
                        // logged, but polls at 10:20:25 and 10:21:05 are not.
                        if (server.Minute % 10 == 0)
                        {
                            DateTime sServer = DateTime.Now;
                            if (sServer.Second < 20)
                            {
                                if (Global.WriteDebugLog)
                                {
                                    BLL.LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("【OpenDoor-DBName】{0},【OpenDoor-SN】{1}", modData.DBName, acceptdata.sn), modData.DBName);
                                }
                            }
                        }
                        DAL.GetRequest bll = new DAL.GetRequest(modData);
                        // The list is inserted unquoted into the reply, so it must already be
                        // valid JSON.
                        string opendoorItem = bll.GetOpenDoor(acceptdata.sn, modData.devType);
                        responseText = string.Format(@"{{""result"":""{0}"",""content"":{{""comcount"":""{1}"",""opendoor"":{2}}},""msg"":""{3}""}}", "0", bll.count, opendoorItem, "获取成功");
                        // The same sampling window is tested with new clock reads. A request that
                        // straddles the 20-second mark can therefore log the database name without
                        // logging the reply.
                        if (DateTime.Now.Minute % 10 == 0)
                        {
                            if (DateTime.Now.Second < 20)
                            {
                                if (Global.WriteDebugLog)
                                {
                                    BLL.LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("【OpenDoor-responseText】{0}", responseText), modData.DBName);
                                }
                            }
                        }
                    }
                    else
                    {//当在API接口中维护的数据缓存找不到设备序列号
                        // The not-found log is written only in minute 1 of each hour, while the -2
                        // reply is sent every time.
                        if (DateTime.Now.Minute == 1)
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("获取远程开门指令时设备序列号为{0}的设备在系统中不存在！", acceptdata.sn));
                        }
                        responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", "设备序列号在系统中不存在");
                    }
                }
            }
            catch (Exception ex)
            {
                // The log records only the exception, not the request body.
                LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("获取远程指令错误消息：{0}", ex.ToString()));
                responseText = string.Format(@"{{""result"": ""-1"",""Content"": """",""Msg"": ""获取远程指令错误消息：{0}""}}", ex.Message);
            }
            finally
            {
                // Previous output and headers are cleared, then the CORS headers echo the caller's
                // Origin and requested headers, with "*" as the fallback.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string orh = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(orh) ? "*" : orh);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                if (isYuFanDevice)//是宇泛设备，返回签名
                {
                    if (isSaveLog)//通过签名验证
                    {
                        // A validated request receives a token derived from the one it sent. A
                        // failed one receives an empty header.
                        context.Response.Headers.Add("hzyf", Util.YFEncode(orgenToken));
                    }
                    else
                    {
                        context.Response.Headers.Add("hzyf","");
                    }
                }
                // This second Clear empties only the body, so the headers above stay on the
                // response.
                context.Response.Clear();
                context.Response.Write(responseText);
                context.Response.End();
            }
        }

        /// <summary>
        /// Each request is handled by a new instance.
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
