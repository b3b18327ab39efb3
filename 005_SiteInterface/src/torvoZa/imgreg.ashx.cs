/*
 * Answers every request with the fixed plain-text body "Hello World", whatever the method, query
 * or body.
 */
using System.Web;

namespace Site_Interface.torvoZa
{
    /// <summary>
    /// imgreg 的摘要说明
    /// </summary>
    public class imgreg : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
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
