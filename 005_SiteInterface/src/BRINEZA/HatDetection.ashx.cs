/*
 * Stores alarm records pushed to this endpoint. When the body, sn and ip are all present and the
 * sn is in the AIAlarm cache, the body is deserialized into Root from the AramEvertInfo model and
 * handed to AIAlarm.Add with the cache entry and Global.photo. The Result is written as JSON with
 * cross-origin headers in the finally block.
 */
using BLL.BRINEZA;
using Model.BRINEZA.AramEvertInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Web;
using EnumResult = Model.BRINEZA.EnumResult;
using Result = Model.BRINEZA.Result;

namespace Site_Interface.BRINEZA
{
    /// <summary>
    /// Unlike the other handlers here, this one reads or changes no person data; it only passes
    /// alarm payloads on to AIAlarm.Add.
    /// </summary>
    public class HatDetection : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string content = "";
            Model.BRINEZA.Result res = null;
            #region 

            try
            {
                #region
                // The body is buffered whole and decoded as UTF-8 before the inputs are checked.
                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);
                String data = System.Text.Encoding.UTF8.GetString(postBytes);

                string sn = context.Request.QueryString["sn"];
                string ip = context.Request.QueryString["ip"];

                // Body, sn and ip must all be non-empty. Otherwise the parameter error is returned
                // without logging.
                if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(sn) && !string.IsNullOrEmpty(ip))
                {
                    // The sn from the query string, not any field in the body, chooses the cache
                    // entry the records are stored against.
                    Model.LTPCache ai = AIAlarm.GetCache(sn);
                    
                     if (ai != null)
                     {
                         Root root = JsonConvert.DeserializeObject<Root>(data);
                        
                         // Success is reported as soon as AIAlarm.Add returns. Any exception it
                         // throws is caught below and becomes the exception Result.
                         AIAlarm.Add(root, ai, Global.photo);

                        res = new Result(EnumResult.success, "成功");
                     }
                     else
                     {
                         // An unknown sn is answered with 设备未添加, logged, and the body is never
                         // parsed.
                         res = new Result(EnumResult.error, "设备未添加");
                         BLL.LogManage.WriteLog11("AI盒子预警数据-HatDetection-ip", "设备未添加");
                     }
                }
                else
                {
                    res = new Result(EnumResult.error, "请求参数缺少sn,或ip");
                }
                #endregion
            }
            catch (Exception ex)
            {

                // Parse errors and storage failures come back as an exception Result carrying the
                // message text.
                res = new Result(EnumResult.exception, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLog11("AI安全帽预警-HatDetection", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                #region 可跨域处理
                string reqType = context.Request.Headers["Origin"];
                // The request's Origin is echoed, falling back to "*", and the allowed methods are
                // POST and OPTIONS.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(reqType) ? "*" : reqType);

                string reqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(reqHeader) ? "*" : reqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                #endregion
                context.Response.Clear();
                content = JsonConvert.SerializeObject(res);
                context.Response.Write(content);
                context.Response.End();
            }
            #endregion
        }

        /// <summary>
        /// False means every request gets its own handler instance.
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
