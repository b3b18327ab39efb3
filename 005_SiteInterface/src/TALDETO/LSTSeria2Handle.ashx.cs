/*
 * Accepts a posted device report under the LSTSeria2 log tag. The handler logs the raw body and
 * reads the optional device_name, serialno and ipaddr form fields into locals. On success it
 * builds no reply object, so the response body is an empty string. Only an exception fills
 * devdata, and that gives a JSON error object with error_num 1 and empty gpio and rs485 lists.
 * Either way, the finally block writes CORS headers and the body, then ends the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Site_Interface.TALDETO
{
    /// <summary>
    /// LSTSeria2Handle 的摘要说明
    /// </summary>
    public class LSTSeria2 : IHttpHandler
    {

        /// <summary>
        /// responseText is never assigned in the try block, so the body sent depends only on
        /// whether devdata was set by the catch block.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            String device_name;
            String serialno;
            String ipaddr;
            string responseText = "";
            string strbody = "";
            Model.ElveDorLocal.Gpio_dataItem.Root devdata = null;
            try
            {

                #region receive server agent msg and check
                //接收机构传过来的员工编码（调休使用）
                string orgEcode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                // ECode is kept, with one remapped value, only for SiteAndAttendance "3" or "4".
                // For any other setting it is cleared.
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")//挪车或者停车场
                {
                    if (orgEcode == "ralsatia")//对接的调休中心工号改为E1001
                    {
                        orgEcode = "E1001";
                    }
                }
                else
                {
                    orgEcode = "";
                }
                string type = context.Request.Form["type"] != null ? context.Request.Form["type"].ToString() : "";
                {
                    // The full input stream is read and decoded as UTF-8 only so that it can be
                    // logged. It is not parsed.
                    Stream requestStream = HttpContext.Current.Request.InputStream;
                    var bodyBytes = new byte[requestStream.Length];
                    requestStream.Read(bodyBytes, 0, (int)requestStream.Length);
                    strbody = Encoding.UTF8.GetString(bodyBytes);
                }

                Model.ElveDor.tb_iocar_dev device_info = new Model.ElveDor.tb_iocar_dev();

                // The body is logged before the form fields are read, so every post is recorded
                // even if a later step throws.
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.TOMA.ToString(), "LSTSeria2车辆信息上报body:" + strbody);
                // Each form field is read only when it is present, so an absent field leaves its
                // local unassigned.
                if (context.Request.Form["device_name"] != null)
                {
                    device_name = context.Request.Form["device_name"].ToString();

                }
                if (context.Request.Form["serialno"] != null)
                {
                    serialno = context.Request.Form["serialno"].ToString();
                }
                if (context.Request.Form["ipaddr"] != null)
                {
                    ipaddr = context.Request.Form["ipaddr"].ToString();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // This is the only path that creates devdata. It sets error_num 1, an error
                // message and empty lists, so the JSON shape stays fixed.
                devdata = new Model.ElveDorLocal.Gpio_dataItem.Root();
                devdata.error_str = "处理异常";
                devdata.error_num = 1;
                devdata.gpio_data = new List<Model.ElveDorLocal.Gpio_dataItem.Gpio_dataItem1>();
                devdata.rs485_data = new List<Model.ElveDorLocal.Gpio_dataItem.rs485_data1>();
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "处理异常:" + ex.Message + ex.StackTrace);
                BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "ParkApi车辆信息上报" + strbody);
            }
            finally
            {
                // On entry here responseText is always empty, so after an exception the body is
                // devdata's JSON, and otherwise it is an empty string.
                if (string.IsNullOrWhiteSpace(responseText) && devdata != null)
                {
                    responseText = Newtonsoft.Json.JsonConvert.SerializeObject(devdata);
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "ParkApi-responseText0 : " + responseText);
                    }
                }
                else
                {
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLogLST(Model.AccessLog.AllLogType.default_.ToString(), "ParkApi-responseText1 : " + responseText);
                    }

                }

                // Output and headers are cleared first, then the caller's Origin and requested
                // headers are echoed back, with "*" used when they are absent.
                context.Response.Clear();//清空流中内容 
                context.Response.ClearHeaders();
                var originHeader = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originHeader) ? "*" : originHeader);
                var requestHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(requestHeader) ? "*" : requestHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();//清空流中内容
                // The body is written after the second Clear, which keeps the headers just
                // appended. End then stops the request.
                context.Response.Write(responseText);
                context.Response.End();//停止该页的执行
            }
        }

        /// <summary>
        /// Returning false gives each request its own handler instance.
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
