/*
 * Takes a person record entered on a device, sent as a UTF-8 JSON body of MacUserInfo. If
 * Global.interType is not 1 and the serial is cached, the uploaded face template becomes a photo,
 * and the card number becomes a card, for the employee with the same user_id in that device's
 * database. Errors while storing are logged and still acknowledged with result 0. Parse errors
 * yield -1 and unknown serials -2. The finally block sends the reply with CORS headers.
 */
using System;
using System.Web;
using System.IO;
using System.Text;

using BLL;
using Model;
using Newtonsoft.Json;
using AccessLog = Model.AccessLog;

namespace Site_Interface.DevService
{
    public class RecUserInfo : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseText = null;
            context.Response.ContentType = "text/plain";

            try
            {
                MacUserInfo userInfo = null;
                Stream input = System.Web.HttpContext.Current.Request.InputStream;
                byte[] buf = new byte[input.Length];
                // The body is consumed here even in the interType 1 case, where it is then
                // ignored.
                input.Read(buf, 0, (int)input.Length);

                // When interType is 1, responseText remains null and the device receives an empty
                // body.
                if (Global.interType != 1)//只有自录入时才同步，否则会出错
                {
                    string json = Encoding.UTF8.GetString(buf);

                    userInfo = JsonConvert.DeserializeObject<MacUserInfo>(json);

                    Model.GetRequest modGetRequest = new Model.GetRequest();
                    //获取设备缓存信息
                    Model.LTPCache modData = DAL.cache.GetCache(userInfo.sn);
                    if (modData != null)
                    {
                        // This inner catch swallows any exception from the lookup and storage
                        // steps, such as Trim on a missing face_template or ic or an invalid
                        // Base64 template. The outer reply stays result 0.
                        try
                        {
                            // Skips the employee lookup unless the template or the card number has
                            // non-blank content.
                            if (!string.IsNullOrEmpty(userInfo.face_template.Trim())||!string.IsNullOrEmpty(userInfo.ic.Trim()))//人员特征
                            {
                                // Matches by the device's user_id within the device's own DBName.
                                // A null result skips both stores but still reaches the raw JSON
                                // log at the end.
                                DAL.EmpBaseInfo empModel = DAL.cache.GetEmpByUserID(userInfo.user_id, modData.DBName);

                                if (!string.IsNullOrEmpty(userInfo.face_template.Trim()) && empModel != null)//照片
                                {
                                    // The face template arrives Base64-encoded and is stored as
                                    // decoded bytes.
                                    byte[] b = System.Convert.FromBase64String(userInfo.face_template);

                                    Model.RsEmpPhoto mPhoto = new Model.RsEmpPhoto();
                                    mPhoto.ByteData = b;
                                    mPhoto.EmpID = empModel.EmpID;

                                    int photoSum = new BLL.RsEmpPhoto().AddPhoto(mPhoto, modData.DBName);

                                    // A positive count from AddPhoto is the only success signal,
                                    // and it gates both log writes.
                                    if (photoSum > 0)
                                    {
                                        LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入的人员：{0}-{1},且进行照片新增", userInfo.name, userInfo.user_id));

                                        LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入的人员：{0}-{1},且进行照片新增", userInfo.name, userInfo.user_id));
                                    }
                                }

                                // Requires a non-blank ic that is not ten zeros, a matched
                                // employee, and an empty existing cardnumber. A card already on
                                // file is left as it is.
                                if (!string.IsNullOrEmpty(userInfo.ic.Trim())&&userInfo.ic.Trim()!="0000000000" && empModel != null && string.IsNullOrEmpty(empModel.cardnumber.Trim()))//卡号
                                {
                                    int udpcardSunm = new BLL.RsEmpPhoto().AddCard(empModel.EmpID, userInfo.ic, modData.DBName);
                                    if (udpcardSunm > 0)
                                    {
                                        LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入的人员：{0}-{1},且进行卡号新增", userInfo.name, userInfo.user_id));

                                        LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入的人员：{0}-{1},且进行卡号新增", userInfo.name, userInfo.user_id));
                                    }
                                }
                                LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入的人员：{0}", json));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入人员SQL错误：{0}", ex.ToString()));
                        }
                        // The acknowledgement does not depend on whether anything was stored.
                        responseText = string.Format(@"{{""result"":""{0}"",""msg"":""""}}", "0");
                    }
                    else
                    {//当在API接口中维护的数据缓存找不到设备序列号
                        // The serial is not in the cache, so nothing is stored and -2 is returned.
                        responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", "设备序列号在系统中不存在");
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner block, such as invalid JSON or a null
                // deserialized record.
                LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("接收设备录入人员错误：{0}", ex.ToString()));
                responseText = string.Format(@"{{""result"": ""-1"",""Content"": """",""Msg"": ""接收设备录入人员错误：{0}""}}", ex.Message);
            }
            finally
            {
                // The buffered body and headers are dropped before the reply. The CORS headers
                // reflect the request's Origin and requested headers, or "*".
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string orh = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(orh) ? "*" : orh);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(responseText);
                context.Response.End();
            }
        }

        /// <summary>
        /// A new instance serves each request.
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
