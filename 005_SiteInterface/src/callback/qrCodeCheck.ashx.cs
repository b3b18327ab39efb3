/*
 * Reads the request body as UTF-8 JSON into a Model.qrCodeCheck, then always answers with the
 * plain-text body "Hello World", whatever the body holds.
 */
using System.Web;
using System.Security.Cryptography;
using System.Net.Mail;
using DAL;
using Model;
using BLL;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Net.Sockets;
using Model.velvaRo;
using DBUtility;

namespace Site_Interface.callback
{
    /// <summary>
    /// qrCodeCheck 的摘要说明
    /// </summary>
    public class qrCodeCheck : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {


            Stream stream = System.Web.HttpContext.Current.Request.InputStream;
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            string retStr = Encoding.UTF8.GetString(bytes);

            // Invalid JSON makes DeserializeObject throw, and nothing here catches it, so "Hello
            // World" is not written.
            Model.qrCodeCheck body= Newtonsoft.Json.JsonConvert.DeserializeObject<Model.qrCodeCheck>(retStr);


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
