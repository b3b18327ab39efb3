/*
 * Converts the strDate request value into a timestamp and writes it back as plain text.
 * DateTimeToLongTimeStamp is used when isLong is true, and DateTimeToTimeStamp otherwise. A
 * missing date gets a fixed message, and a failure gets the exception text. Every outcome ends in
 * the finally block, which adds permissive CORS headers and ends the response.
 */
using BLL;
using DAL;
using Model;
using System;
using System.Web;
using System.Web.SessionState;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// CalTimeTicker 的摘要说明
    /// </summary>
    public class CalTimeTicker : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseText = "";
            try
            {

                string strDate = context.Request["strDate"] == null ? "" : context.Request["strDate"].ToString();
                // A missing isLong means false. Any value bool.Parse rejects, such as "1", throws,
                // and the exception text becomes the reply.
                bool isLong = (context.Request["isLong"] != null) && bool.Parse(context.Request["isLong"].ToString());

                if (strDate != "")
                {
                    // Replacing the T lets an ISO-style value of the form "yyyy-MM-ddTHH:mm:ss"
                    // parse as "yyyy-MM-dd HH:mm:ss".
                    DateTime dt = DateTime.Parse(strDate.Replace("T", " "));
                    if (isLong)
                    {
                        responseText = DBUtility.DateTimeUtil.DateTimeToLongTimeStamp(dt).ToString();
                    }
                    else
                    {
                        responseText = DBUtility.DateTimeUtil.DateTimeToTimeStamp(dt).ToString();
                    }
                }
                else
                {
                    responseText = "无有效数据";
                }

            }
            catch (Exception ex)
            {
                responseText = "处理异常" + ex.Message + ex.StackTrace;
            }
            finally
            {

                context.Response.Clear();
                context.Response.ClearHeaders();

                string Origin = context.Request.Headers["Origin"];
                // The caller's Origin and requested headers are echoed back, with * used when the
                // request carries none.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(Origin) ? "*" : Origin);
                string Headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(Headers) ? "*" : Headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                context.Response.Write(responseText);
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
