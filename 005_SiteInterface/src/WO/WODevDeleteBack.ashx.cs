/*
 * Handles the callback sent after a person is removed from a device. The JSON body is read as
 * WODevBack, and the device is looked up in the cache by deviceKey. In GongDi mode, GetGongDiEmpWO
 * is then called with the device's DeptID and the personGuid. The reply is a small JSON object
 * with result 1 or -1, written in finally with CORS headers.
 */
using System;
using System.Web;
using System.Web.SessionState;
using BLL;
using BLL.WO;
using DAL;
using Model;
using Newtonsoft.Json;
using AccessLog = Model.AccessLog;

namespace Site_Interface.WO
{
    /// <summary>
    /// WODevDeleteBack 的摘要说明
    /// </summary>
    public class WODevDeleteBack : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // The reply starts as failure and is replaced only on the paths below.
            string result = string.Format("{{\"result\": \"-1\",\"code\": \"\",\"msg\": \"{0}\"}}", "failue");

            try
            {
                var inputStream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new byte[inputStream.Length];
                inputStream.Read(postBytes, 0, (Int32)inputStream.Length);
                var callBackBody = System.Text.Encoding.UTF8.GetString(postBytes);
                // An empty body is answered with result -1 and a message, and no further work is
                // done.
                if (callBackBody == "")
                {
                    result = result = string.Format("{{\"result\": \"-1\",\"code\": \"\",\"msg\": \"{0}\"}}", "返回body数据为空");
                }


                else
                {
                    #region 成功！更新该用户在设备的授权状态

                    var workObj = JsonConvert.DeserializeObject<WODevBack>(callBackBody);
                    // A body of JSON null gives a null workObj; that case still reaches the
                    // success reply.
                    if (workObj != null)
                    {
                        // If deviceKey is not cached, cache is null, and reading DeptID in the
                        // GongDi branch throws, which leads to the -1 reply.
                        var cache = DAL.cache.GetCache(workObj.deviceKey);
                        switch (Global.interType)
                        {
                            case (int)HRInterfaceOuterType.GongDi:
                                {
                                    int state = 0;
                                    // state is passed by ref, but its value is not read
                                    // afterwards.
                                    DAL.cache.GetGongDiEmpWO(cache.DeptID,
                                         workObj.personGuid, ref state);

                                    break;
                                }

                        }




                    }


                    // Result 1 is sent for every body that parsed, whatever interType is and
                    // whatever GetGongDiEmpWO did.
                    result = result = string.Format("{{\"result\": \"1\",\"code\": \"\",\"msg\": \"{0}\"}}", "成功");


                    #endregion




                }




            }
            catch (Exception e)
            {
                // The exception message goes both into msg and into the HR log.
                result = result = string.Format("{{\"result\": \"-1\",\"code\": \"\",\"msg\": \"{0}\"}}", e.Message);
                LogManage.WriteLog(AccessLog.AllLogType.HR.ToString(),
                    string.Format("【WODevDeleteBack】设备人员销权回调处理异常：{0}", e.Message.ToString()));
            }

            finally
            {
                // Clear and ClearHeaders run before the CORS headers are added; the later Clear
                // only drops buffered content, so those headers survive.
                context.Response.Clear();
                context.Response.ClearHeaders();//清除报头；
                //允许跨域访问
                string originUrl = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originUrl) ? "*" : originUrl);
                //允许以下Header访问
                string allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");//请求类型
                context.Response.Clear();
                context.Response.Write(result);
                context.Response.End();//结束；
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
