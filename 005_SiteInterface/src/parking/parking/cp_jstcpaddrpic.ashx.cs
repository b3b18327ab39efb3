/*
 * Receives car entry and exit photos as base64 JSON. For each uploadfile object, the park id is
 * resolved to a cloud site, and pic_source decides whether the photo belongs to an entry or an
 * exit. The newest matching tb_iocar_history row is found by a WebSerId that starts with recordid.
 * The image is saved under ParkingPhotoPath in a folder per park and day, and the row's image name
 * and URL are updated through UpdateImage. Like the record handler, it splits bodies that hold
 * several objects and replies with the result of the last one.
 */
namespace Site_Interface.parking.parking
{
    using BLL;
    using DBUtility;
    using Model;
    using Model.parking;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Data;
    using System.Drawing;
    using System.Web;
    using AccessLog = Model.AccessLog;

    /// <summary>
    /// cp_jstcpaddrpic 的摘要说明
    /// </summary>
    public class uploadfile : IHttpHandler
    {
        //框体图片保存本地服务器路径
        public static string ParkingPhotoPath = Util.BSPath;

        public void ProcessRequest(HttpContext context)
        {
             context.Response.ContentType = "text/plain";
            // This default error reply is kept when the body is empty.
            string retresponse = "{\"service\":\"error\",\"result_code\":-1,\"message\":\"无请求数据\"}";
            System.IO.Stream stream = System.Web.HttpContext.Current.Request.InputStream;
            byte[] b = new byte[stream.Length];
            stream.Read(b, 0, (int)stream.Length);
            string rsStr = System.Text.Encoding.UTF8.GetString(b);
            String sdetail = "";
            String cloudSite = "";

            try
            {
                if (DBUtility.Util.WriteDebugLog)
                {
                    BLL.LogManage.WriteLog11("JS车牌", "照片上传-uploadfile ：" + rsStr);
                }

                if (rsStr != "" && rsStr != null)
                {
                    // Back-to-back objects get a '|' between them so the split handles each JSON
                    // object separately.
                    if (rsStr.IndexOf("}{") != -1)
                    {
                        rsStr = rsStr.Replace("}{", "}|{");
                    }

                    string[] rsStatus = rsStr.Split('|');

                    foreach (string rs in rsStatus)
                    {
                        try
                        {
                            // Each object has its own try, so one bad object only sets an error
                            // reply and the loop continues.
                            JObject jo = JObject.Parse(@rs);

                            // Only the uploadfile service is handled; any other service gets a
                            // "not open" error reply.
                            if (jo["service"].ToString().Replace("\"", "") == "uploadfile")
                            {
                                // inouttype is overwritten by every branch below; 0 means entry
                                // and 1 means exit, matching the nodeflag values the record
                                // handler stores.
                                int inouttype = 1;
                                #region 图片上传
                                uploadfilem uploadfilem = (uploadfilem)JsonConvert.DeserializeObject(jo.ToString(), typeof(uploadfilem));
                                BLL.CpTcpServer.getCloudSite(uploadfilem.parkid, ref cloudSite, ref sdetail);

                                retCode ret = (retCode)JsonConvert.DeserializeObject(sdetail.ToString(), typeof(retCode));
                                if (ret.result_code == 0)
                                {
                                    Model.tb_iocar_history model = new Model.tb_iocar_history();
                                    //查询本地是否存在该进出记录
                                    string strnodeflag = "", sql = "";
                                    // pic_source 1 and 2 map to entry (nodeflag 0), while 3 and
                                    // any other value map to exit (nodeflag 1); for example,
                                    // pic_source 4 is treated as an exit photo.
                                    if (uploadfilem.pic_source == 1)//全景
                                    {
                                        strnodeflag = "and nodeflag = 0";
                                        inouttype = 0;
                                    }
                                    else if (uploadfilem.pic_source == 2)//特写
                                    {
                                        strnodeflag = "and nodeflag = 0";
                                        inouttype = 0;
                                    }
                                    else if (uploadfilem.pic_source == 3)//全景
                                    {
                                        strnodeflag = "and nodeflag = 1";
                                        inouttype = 1;
                                    }
                                    else//特写
                                    {
                                        strnodeflag = "and nodeflag = 1";
                                        inouttype = 1;
                                    }
                                    // A null recordid becomes "", and single quotes are doubled so
                                    // the value stays inside the SQL string literal.
                                    string recordidSql = (uploadfilem.recordid ?? "").Replace("'", "''");
                                    // The pattern recordid followed by % matches WebSerId values
                                    // built as order_id plus a timestamp. Ordering by ioTime
                                    // descending makes row 0 the newest match.
                                    sql = string.Format(@"select ioTime,WebSerId from {0}tb_iocar_history where WebSerId like '" + recordidSql + "%' {1} Order by ioTime desc", cloudSite, strnodeflag);
                                    DataTable dtChan = DbHelperSQL.Query(sql).Tables[0];
                                    // parkid and recordid both become parts of the saved file's
                                    // name and folder, so each must be a single valid file name
                                    // segment.
                                    if (!IsPathSegment(uploadfilem.parkid) || !IsPathSegment(uploadfilem.recordid))
                                    {
                                        retresponse = "{\"service\":\"uploadfile\",\"result_code\":-1,\"message\":\"图片上传失败，参数无效\"}";
                                    }
                                    else if (dtChan.Rows.Count > 0)
                                    {
                                        // For parkid "P01", recordid "A7" and an entry photo, the
                                        // file is named "P01_A7_0.jpg", so one entry and one exit
                                        // image are kept per record.
                                        string fileName = uploadfilem.parkid + "_" + uploadfilem.recordid + "_" + inouttype + ".jpg";
                                        // The folder holds one subfolder per park and per day,
                                        // named with the current server date, not the record's
                                        // time.
                                        string chanPath = "\\Resources\\RsEmpPhoto\\ParkingPhoto\\" + uploadfilem.parkid + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + @"/";
                                        string path = ParkingPhotoPath + chanPath;
                                        // Base64StringToImage is given both the folder and the
                                        // full file path; a null result means no image came back.
                                        Image fromimg = DBUtility.Util.Base64StringToImage(uploadfilem.content, path, path + fileName);
                                        // The row key and image fields are set only when an image
                                        // came back.
                                        if (fromimg != null)
                                        {
                                            model.ID = 0;
                                            // The WebSerId comes from the newest matching row, so
                                            // UpdateImage targets that single record.
                                            model.WebSerId = dtChan.Rows[0]["WebSerId"].ToString();
                                            model.ImgName = fileName;
                                            // ImgUrl is stored relative to ParkingPhotoPath, not
                                            // as a full disk path.
                                            model.ImgUrl = chanPath + fileName;
                                        }
                                        //保存相片
                                        BLL.tb_iocar_history bllm = BLL.tb_iocar_history.Instance;
                                        bllm.UpdateImage(model, cloudSite);
                                        // The success reply echoes the recordid that was sent.
                                        retresponse = "{\"service\":\"uploadfile\",\"result_code\":0,\"recordid\":\"" + uploadfilem.recordid + "\",\"message\":\"上传成功\"}";
                                    }
                                    else
                                    {
                                        // No record with this prefix and direction exists, so no
                                        // file is written.
                                        retresponse = "{\"service\":\"uploadfile\",\"result_code\":-1,\"message\":\"图片上传失败，未找到该记录\"}";
                                    }
                                }
                                else
                                {
                                    // When the cloud site lookup fails, its own result JSON is the
                                    // reply.
                                    retresponse = sdetail;
                                }

                                #endregion
                            }
                            else
                            {
                                retresponse = "{\"service\":\"error\",\"result_code\":-1,\"message\":\"该server未开放\"}";
                            }

                            if (DBUtility.Util.WriteDebugLog)
                            {
                                BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出照片信息上报:" + retresponse);
                            }

                        }
                        catch (Exception ex)
                        {
                            retresponse = "{\"service\": \"error\", \t\"result_code\": -1, \t\"message\": \"出现异常，异常信息:" + ex.Message + "\" }";
                            BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出照片信息上报异常1:" + ex.Message + ex.StackTrace);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // An outer failure is only logged, and the reply keeps its last value.
                BLL.LogManage.WriteLog11(AccessLog.AllLogType.CrcOut.ToString(), "JS停车-uploadfile车辆进出照片信息上报异常2:" + ex.Message + ex.StackTrace);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string urlReferrer = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(urlReferrer) ? "*" : urlReferrer);
                context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
                string szReqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(szReqHeader) ? "*" : szReqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "GET,POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(retresponse);
                context.Response.End();
            }
        }

        /// <summary>
        /// Returns true when the name has no character that is invalid in a file name and is not
        /// "." or "..". "P01" passes, while "a/b" and ".." fail, and null is checked as the empty
        /// string.
        /// </summary>
        private static bool IsPathSegment(string name)
        {
            string value = name ?? "";
            return value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0 && value != "." && value != "..";
        }

        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
