/*
 * Handles a device initialisation call. It reads six request parameters (deviceKey, time, ip,
 * personCount, faceCount and version), then sends the raw request body back as plain text. Any
 * failure while reading is swallowed. The finally block always rewrites the response with
 * cross-origin headers and then writes retStr.
 */
using System;
using System.Web;
using System.IO;
using System.Text;

namespace Site_Interface.Attendance
{
    /// <summary>
    /// Init 的摘要说明
    /// </summary>
    public class Init : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            #region step1
            string retStr = null;
            context.Response.ContentType = "text/plain";
            try
            {
                // Request.Params returns null for a missing key, so ToString throws. Control then
                // jumps to the catch with retStr still null.
                string deviceKey = context.Request.Params["deviceKey"].ToString();//设备唯一标记
                string time = context.Request.Params["time"].ToString();
                string ip = context.Request.Params["ip"].ToString();
                string personCount = context.Request.Params["personCount"].ToString();
                string faceCount = context.Request.Params["faceCount"].ToString();
                string version = context.Request.Params["version"].ToString();

                Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                string body = Encoding.UTF8.GetString(bytes);

                Model.Attendance.Root root = new Model.Attendance.Root();
                Model.Attendance.Init init = new Model.Attendance.Init();
                string address = context.Request.RawUrl;
                // For a RawUrl of "/x.ashx?a=1", IndexOf gives 7, i becomes 8 and address becomes
                // "a=1". With no '?', i goes from -1 to 0 and the whole RawUrl is kept.
                int i = address.IndexOf("?");
                i++;
                address = address.Substring(i, address.Length - i);

                retStr = body;

            }
            catch (Exception eee)
            {
            }
            #endregion
            finally
            {
                context.Response.Clear(); //清除所有头部信息
                context.Response.ClearHeaders();
                //以下头部信息为跨域访问时所需
                string Origin = context.Request.Headers["Origin"];

                // Echoes the caller's Origin, or allows any origin when the header is absent.
                // Requested headers get the same treatment on the next line.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(Origin) ? "*" : Origin);

                string Headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(Headers) ? "*" : Headers);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");


                //写返回内容
                context.Response.Clear();
                // retStr holds the request body on success and is null after any exception.
                context.Response.Write(retStr);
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
