/*
 * Handles car entry and exit photo pushes. The raw body is always logged under CrcIn, and is then
 * deserialized into get_carInOutPic.Root, which nothing in this handler reads further. The reply
 * is always an empty body with CORS headers, so a device cannot tell from the answer whether its
 * data parsed.
 */
namespace Site_Interface.push.accessRecord
{
    using System;
    using System.Web;
    using Model.ElveDor;
    using Newtonsoft.Json;


    /// <summary>
    /// cp_ElveDor1 的摘要说明
    /// </summary>
    public class carInOutPic : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            //carIn 车辆进场数据上传
            //carOut 车辆出场数据上传
            //carInOutPic 上传实时状态图片
            string retresponse = "";
            try
            {
                System.IO.Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                byte[] b = new byte[stream.Length];
                stream.Read(b, 0, (int)stream.Length);
                string rsStr = System.Text.Encoding.UTF8.GetString(b);
                // The body is logged on every request, not only when debug logging is on.
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.CrcIn.ToString(), "carInOutPic车辆进出照片信息上报" + rsStr);
                // A body that does not fit get_carInOutPic.Root throws here and is logged under
                // JCCRecord, not under CrcIn where the body went.
                get_carInOutPic.Root jo = (get_carInOutPic.Root)JsonConvert.DeserializeObject(rsStr, typeof(get_carInOutPic.Root));
            }
            catch (Exception ex)
            {
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.JCCRecord.ToString(), ex.Message + ex.StackTrace);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlReferrer = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlReferrer) ? "*" : urlReferrer);
                string szReqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(szReqHeader) ? "*" : szReqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                // retresponse is only ever "", so the reply body is always empty.
                context.Response.Write(retresponse);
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
