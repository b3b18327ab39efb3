/*
 * Takes a JSON upload posted by a device, finds the device by its serial number in a cache and,
 * depending on a site setting, either just acknowledges it or saves each log's base64 photo as a
 * JPEG and inserts a FaceBlacklist row. For each saved photo the row holds the log's sn, its
 * recog_time and the photo's file path. Whatever happens, the finally block writes a small JSON
 * reply with result "0", "-1" or "-2" along with CORS headers.
 */
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Services;

namespace Site_Interface.DevService
{
    /// <summary>
    /// FaceBlacklist 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class FaceBlacklist : System.Web.IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // Holds the reply body; if the upload has no logs it stays empty and an empty body is
            // sent.
            string sb = "";
            context.Response.ContentType = "text/plain";

            try
            {
                // This value picks the branch. "1" acknowledges without storing, "4" adds the
                // customer code to the folder path, and "2" or "4" write into the database named
                // by the cache entry.
                string WebSet = DAL.cache.GetSiteAndAttendance();

                #region 接收上传数据

                AccUploadAttendance UploadAttendance = null;

                List<AcceptLogsItem> AcceptLogsItemList = null;

                Stream postData = HttpContext.Current.Request.InputStream;
                // The buffer is sized from the stream length, and the whole body is read as UTF-8
                // JSON.
                Byte[] btBodyData = new Byte[postData.Length];
                postData.Read(btBodyData, 0, (Int32)postData.Length);
                string aaa = System.Text.Encoding.UTF8.GetString(btBodyData);

                UploadAttendance = JsonConvert.DeserializeObject<AccUploadAttendance>(aaa);
                // If content or logs is missing, the next line throws and the catch block replies
                // with "-1".
                AcceptLogsItemList = UploadAttendance.content.logs;

                if (AcceptLogsItemList.Count > 0)
                {
                    //查询上传的序列号信息
                    LTPCache Cache = DAL.cache.GetCache(UploadAttendance.sn);
                    // An unknown serial number gets result "-2" and nothing is stored.
                    if (Cache == null)
                    {
                        sb = string.Format("{{\"result\": \"-2\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "设备序列号不存在");
                    }
                    else
                    {
                        if (WebSet == "1")
                        {
                            sb = string.Format("{{\"result\": \"0\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "上传黑名单成功");
                        }
                        else
                        {
                            //更新上传时间
                            BLL.KqJLDeal.AddDBTime(Cache);

                            //更新设备心跳信息
                            DAL.GetRequest get = new DAL.GetRequest(Cache, false);

                            // Root folder for photos. TrimEnd keeps a trailing backslash from
                            // doubling, so "D:\Faces\" and "D:\Faces" both lead to
                            // "D:\Faces\Black\" followed by today's yyyyMMdd.
                            string savePath = System.Configuration.ConfigurationManager.AppSettings["FaceBlacklist"];

                            string path = "";
                            string indName = "";
                            string filePath = "";
                            for (int i = 0; i < AcceptLogsItemList.Count; i++)
                            {
                                AcceptLogsItem Item = new AcceptLogsItem();
                                Item = new AcceptLogsItem();
                                Item = AcceptLogsItemList[i];
                                string sql = "";

                                if (WebSet == "4")
                                {
                                    // Under setting "4", each customer code gets its own Black
                                    // folder inside the root.
                                    path = savePath.TrimEnd('\\') + @"\" + Cache.CustomCode + @"\Black\" + DateTime.Now.ToString("yyyyMMdd");
                                }
                                else
                                {
                                    path = savePath.TrimEnd('\\') + @"\Black\" + DateTime.Now.ToString("yyyyMMdd");
                                }

                                // A millisecond timestamp plus a 32-hex-digit GUID keeps two
                                // photos saved in the same millisecond from sharing a name.
                                indName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N");
                                filePath = path + @"\" + indName + ".JPEG";

                                // Decodes the item's base64 photo to filePath inside path. A null
                                // result skips the insert for this item only.
                                Image photo = DBUtility.Util.Base64StringToImage(Item.photoes, path, filePath);
                                if (photo != null)
                                {
                                    if (WebSet == "1")
                                    {
                                        sql = @"INSERT INTO FaceBlacklist(sn,recog_time,photo,DeptID)VALUES(@sn,@recog_time,@photo,@DeptID)";
                                    }
                                    else if (WebSet == "2" || WebSet == "4")
                                    {
                                        // Any ']' in the database name is doubled so the name
                                        // stays inside the bracketed identifier, while the row
                                        // values are still passed as parameters.
                                        sql = string.Format(@"INSERT INTO [{0}].dbo.FaceBlacklist(sn,recog_time,photo)VALUES(@sn,@recog_time,@photo)",
                                            Cache.DBName == null ? null : Cache.DBName.Replace("]", "]]"));
                                    }
                                    else
                                    {
                                        sql = @"INSERT INTO FaceBlacklist(sn,recog_time,photo)VALUES(@sn,@recog_time,@photo)";
                                    }

                                    // Null values are sent as DBNull so the insert stores SQL
                                    // NULL.
                                    SqlParameter[] parameters = {
                                        new SqlParameter("@sn", (object)Item.sn ?? DBNull.Value),
                                        new SqlParameter("@recog_time", (object)Item.recog_time ?? DBNull.Value),
                                        new SqlParameter("@photo", (object)filePath ?? DBNull.Value),
                                        new SqlParameter("@DeptID", (object)Cache.DeptID ?? DBNull.Value)
                                    };

                                    DBUtility.DbHelperSQL.ExecuteSql(sql, parameters);
                                }
                            }

                            // Success is reported once the loop finishes, even if some photos
                            // could not be decoded and were skipped.
                            sb = string.Format("{{\"result\": \"0\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "上传黑名单成功");
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The full exception text goes to the app log, and the client receives only the
                // generic failure reply.
                BLL.LogManage.WriteLog(AccessLog.AllLogType.APP日志.ToString(), "黑名单错误：" + ex.ToString());
                sb = string.Format("{{\"result\": \"-1\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "上传黑名单失败");
            }
            finally
            {
                // Clearing here throws away any partial output. The CORS headers echo the caller's
                // Origin and requested headers, or fall back to "*".
                context.Response.Clear();
                context.Response.ClearHeaders();
                var originHeader = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originHeader) ? "*" : originHeader);
                var headerHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headerHeader) ? "*" : headerHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // This second Clear empties only the body buffer, so the headers appended above
                // are still sent.
                context.Response.Clear();
                context.Response.Write(sb);
                // End flushes the reply and stops all further processing of the request.
                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for every request.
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
