/*
 * Answers every request with the fixed failure JSON, result -1 and msg "failue", plus CORS
 * headers. Nothing is read from the request; the try block is empty, so finally always writes the
 * same text.
 */
using System.Web;
using System.Web.SessionState;
using BLL;
using BLL.WO;
using DAL;

namespace Site_Interface.WO
{
    /// <summary>
    /// WOJLBack 的摘要说明
    /// </summary>
    public class WOJLBack : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // This literal is the whole reply, since no path changes it.
            string result = string.Format("{{\"result\": \"-1\",\"code\": \"\",\"msg\": \"{0}\"}}", "failue");
            try
            {
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();//清除报头；
                //允许跨域访问
                string originUrl = context.Request.Headers["Origin"];
                // The request Origin is echoed back, or * when none is sent, and the requested
                // headers are handled the same way.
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
