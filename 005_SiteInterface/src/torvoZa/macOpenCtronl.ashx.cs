/*
 * Switches a device's door mode on request: the sn query string names the device and event picks
 * the mode. Only "0", "1" and "2" are accepted, and the device must exist in DAL.cache with a
 * non-blank IP before MacOpenCtronl.CtronlSync is called with the parsed mode. Every outcome fills
 * the same YFResult. Code "0", result 0 and success true are set only when CtronlSync returns
 * true. Every failure is logged and answered with code "1", result 1 and a msg.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using Model;
using static Model.AccessLog;
using Model.torvoZa;
using BLL.velvaRo;
using BLL;

namespace Site_Interface.torvoZa
{
    /// <summary>
    /// macOpenCtronl 的摘要说明
    /// </summary>
    public class macOpenCtronl : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";
            string errMsg = "";
            YFResult yfResult = new YFResult();
            try
            {
                string strMachineSn = HttpContext.Current.Request.QueryString["sn"];
                string strOpenType = HttpContext.Current.Request.QueryString["event"];
                // The raw strings are compared rather than parsed, so values such as "01" or " 1"
                // are rejected here, and the int.Parse below can never fail.
                if (strOpenType == "0" || strOpenType == "1" || strOpenType == "2")
                {
                    var machineCache = DAL.cache.GetCache(strMachineSn);
                    if (machineCache != null)
                    {
                        // The blank-IP check comes before CtronlSync, so a device registered
                        // without an address gets the 设备IP不能为空 reply and CtronlSync is never
                        // called.
                        if (string.IsNullOrWhiteSpace(machineCache.IP))
                        {
                            yfResult.code = "1";
                            yfResult.result = 1;
                            yfResult.success = false;
                            yfResult.msg = "设备IP不能为空";
                            LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), "macOpenCtronl-:" + yfResult.msg);
                        }
                        else
                        {
                            // CtronlSync reports success through its return value and the failure
                            // reason through errMsg, which becomes msg in the reply. For example,
                            // event=1 for a known device with an IP calls CtronlSync(machineCache,
                            // 1, ref errMsg).
                            var bisok = new MacOpenCtronl().CtronlSync(machineCache, int.Parse(strOpenType), ref errMsg);
                            if (bisok)
                            {
                                yfResult.code = "0";
                                yfResult.result = 0;
                                yfResult.success = true;
                            }
                            else
                            {
                                yfResult.code = "1";
                                yfResult.result = 1;
                                yfResult.success = false;
                                yfResult.msg = errMsg;
                                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), "macOpenCtronl-失败:" + errMsg);
                            }
                        }
                    }
                    else
                    {
                        yfResult.code = "1";
                        yfResult.result = 1;
                        yfResult.success = false;
                        yfResult.msg = "设备不存在";
                        LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), "macOpenCtronl-设备不存在:" + errMsg);
                    }
                }
                else
                {
                    yfResult.code = "1";
                    yfResult.result = 1;
                    yfResult.success = false;
                    yfResult.msg = "event只能为0,1,2,其中0代表常闭，1代表常开，2代表识别模式";
                    LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), "macOpenCtronl-:" + yfResult.msg);
                }
            }
            catch (Exception ex)
            {
                // An exception sets msg to 操作异常 and logs the full exception message together with
                // its stack trace.
                yfResult.code = "1";
                yfResult.result = 1;
                yfResult.success = false;
                yfResult.msg = "操作异常";
                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), "macOpenCtronl:" + ex.Message + ex.StackTrace);
            }
            finally
            {
                // The YFResult is serialized in finally, so every branch above, including the
                // catch, reaches the device through this single write.
                responseData = JsonConvert.SerializeObject(yfResult);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var allowOrigin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(allowOrigin) ? "*" : allowOrigin);
                var allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseData);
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
