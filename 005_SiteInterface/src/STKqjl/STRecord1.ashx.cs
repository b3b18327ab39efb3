/*
 * Accepts one recognition record that a device pushes as JSON, turns it into a single
 * AcceptLogsItem, and hands it to KqJLUpload.AddJL when the device's ldid is in the device cache.
 * A body that fails to parse is repaired once if it is long enough; if that also fails, the device
 * still gets a code 200 reply. STRecord and Data are the JSON shapes for the body. The finally
 * block always writes str with CORS headers.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;
using Model;
using Newtonsoft.Json;
using DAL;
using DBUtility;
using System.Text;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.STKqjl
{
    /// <summary>
    /// STRecord1 的摘要说明
    /// </summary>
    public class STRecord1 : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // The site/attendance mode is read from the cache up front and later passed to AddJL.
            string construc_Company = DAL.cache.GetSiteAndAttendance();
            string str = "";
            string body = "";
            context.Response.ContentType = "text/plain";
            STRecord accInfo = null;
            List<AcceptLogsItem> accessLogs = null;

            try
            {
                #region json数据验证

                var inputStream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new byte[inputStream.Length];
                inputStream.Read(postBytes, 0, (Int32)inputStream.Length);
                // Set only when the first parse throws; together with a still-null accInfo, it
                // triggers the early success reply.
                bool isBodyBadData = false;
                body = Encoding.UTF8.GetString(postBytes);
                LogManage.WriteLog11(AccessLog.AllLogType.KQJL.ToString(), string.Format("接受设备识别body,{0}", body));
                try
                {
                    accInfo = JsonConvert.DeserializeObject<STRecord>(body);
                }
                catch (Exception)
                {
                    isBodyBadData = true;//收到的数据可能出现异常，需要进一步去掉异常转发
                    //劫取json串中最后一个{} 之前的全部json串，再加"]}}"合并成新json串尝试解析，如果异常目前回复请求结果已收到
                    if (body.Length > 1000) {
                        string newBody = "";
                        try {
                            int pos = body.LastIndexOf('}');
                            if (pos == -1) {
                                newBody = body + "\"}]}}";
                            } else {
                                newBody = body.Substring(0, pos+1) + "]}}";
                            }
                            accInfo = JsonConvert.DeserializeObject<STRecord>(newBody);
                            
                        }
                        catch (Exception ex2) {
                            LogManage.WriteLog11(AccessLog.AllLogType.KQJL.ToString(), string.Format("接受设备识别结果异常eeex：{0},newBody:{1}", ex2.ToString(), newBody));
                        }
                    }
                }
                
                // Reached only when both parses failed. The first 500 characters of a long body,
                // or the whole of a short one, are logged, and a code 200 reply is returned. The
                // return still runs finally, which writes str. An empty body parses to null
                // without throwing, so it skips this block and fails at accInfo.data below with
                // the -1 reply.
                if (isBodyBadData && accInfo==null)
                {
                    if (body.Length > 1000)
                    {
                        LogManage.WriteLog11(AccessLog.AllLogType.KQJL.ToString(), "上传识别结果时JSON序列号化异常，json:" + body.Substring(0, 500));
                    }
                    else
                    {
                        LogManage.WriteLog11(AccessLog.AllLogType.KQJL.ToString(), "上传识别结果时JSON序列号化异常，json:" + body);
                    }
                    str = string.Format("{{\"code\":200,\"message\":\"success\",\"desc\":\"{0}\",\"data\":{{}}}}", "上传识别结果成功");
                    return;
                }

                #endregion

                // Exactly one item is built per request, with both photo fields empty. sn is the
                // device ldid, and user_id comes from jobNumber, so a record without jobNumber
                // throws here and ends in the -1 reply.
                accessLogs = new List<AcceptLogsItem>()
                {
                    new AcceptLogsItem()
                    {
                        photo = "",
                        photoes = "",
                        recog_time = accInfo.data.signTimeStr,
                        recog_type = 1,
                        sn = accInfo.data.ldid,
                        temperature ="",
                        user_id = (accInfo.data.jobNumber).ToString()
                    }
                };

                #region 原始考勤数据转发的逻辑判断


                // The device cache is keyed by ldid; a null result means the device is not known
                // to the system.
                var cache = DAL.cache.GetCache(accInfo.data.ldid);

                if (cache != null)
                {
                    // The device's cache entry is passed to MacTime.AddMacTime before the record
                    // is saved.
                    MacTime.AddMacTime(cache);
                    var newUrl = "";
                    // newUrl is a ref output of AddJL; its value is not read after the call.
                    BLL.KqJLUpload.AddJL(cache, accessLogs, construc_Company, Global.HRServerPhotoPath, ref newUrl);

                    str = string.Format("{{\"code\":200,\"message\":\"success\",\"desc\":\"\",\"data\":null}}");
                }
                else
                {
                    //访问failue，算是设备通过了网络通讯了；但系统没有对该设备授权，原因可能是：系统上没有该设备记录，缓存更新没有成功更新
                    if (DateTime.Now.Minute == 1)
                    {
                        // The missing-device message is logged only during minute 1 of each hour,
                        // which bounds how often an unknown device is logged. The reply is the
                        // same success in either case.
                        LogManage.WriteLog(AccessLog.AllLogType.KQJL.ToString(), string.Format("上传识别结果时设备序列号为{0}的设备在系统中不存在！", accInfo.data.ldid));
                    }
                    
                    str = string.Format("{{\"code\":200,\"message\":\"success\",\"desc\":\"\",\"data\":null}}");
                }
                #endregion

               
            }
            catch (Exception eee)
            {
                LogManage.WriteLog11(AccessLog.AllLogType.KQJL.ToString(), string.Format("接受设备识别结果异常8：{0},{1}", eee.ToString(), body));
                // The exception message is placed in the desc field of the -1 reply.
                str = string.Format("{{\"code\":-1,\"message\":\"false\",\"desc\":\"{0}\",\"data\":null}}", eee.Message);
                // When the message contains this specific database error text, the device cache is
                // rebuilt with ReSetMacCache.
                if(eee.Message.IndexOf("对象或列名为空")>=0)
                {
                    DAL.cache.ReSetMacCache();
                }
            }
            finally
            {
                // Same reply tail as the other handlers: clear, add CORS headers, clear content
                // again, write str, then End.
                context.Response.Clear();
                context.Response.ClearHeaders();//清除报头；
                //允许跨域访问
                string originUrl = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(originUrl) ? "*" : originUrl);
                //允许以下Header访问
                string allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");//请求类型
                context.Response.Clear();
                context.Response.Write(str);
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

    /// <summary>
    /// JSON shape of one recognition record; of its fields, the handler above reads only ldid,
    /// signTimeStr and jobNumber.
    /// </summary>
    public class Data
    {
        public  int id { get; set; }
        public  int userId { get; set; }
        public  string userName { get; set; }
        public  int abnormalType { get; set; }
        public  int type { get; set; }
        /// <summary>
        /// Device identifier, used both as the cache key and as sn.
        /// </summary>
        public  string ldid { get; set; }
        public  string signAvatar { get; set; }
        public  string signBgAvatar { get; set; }
        public  string docPhoto { get; set; }
        public  string heatAvatar { get; set; }
        public  string createTime { get; set; }
        public  double verifyScore { get; set; }
        /// <summary>
        /// Passed unchanged as recog_time.
        /// </summary>
        public  string signTimeStr { get; set; }
        public  string idNumber { get; set; }
        public  string icNumber { get; set; }

        public  string userIdNumber { get; set; }
        public  string userIcNumber { get; set; }

        
        public  int bodyTemperature { get; set; }
        public  int mask { get; set; }

        public  string remark { get; set; }

        public  string signTimeZone { get; set; }
        public  int entryMode { get; set; }
        public  string hcStatus { get; set; }
        public  string natResult { get; set; }
        public  string natResultTime { get; set; }

        public  string jobNumber { get; set; }
        public  string deviceName { get; set; }

        public  string originAvatar { get; set; }

        public string deviceDirection { get; set; }

        public string extInfo { get; set; }

        
    }

    /// <summary>
    /// 进出人员
    /// </summary>
    public class STRecord
    {
        /// <summary>
        /// 消息ID(有可能会重复，重复时可忽略)
        /// </summary>
        public string messageId { get; set; }
        /// <summary>
        /// 上传类型
        /// </summary>
        public int eventType { get; set; }
        /// <summary>
        /// The single record carried by the message; a null data makes the handler throw and reply
        /// -1.
        /// </summary>
        public Data data { get; set; }
        /// <summary>
        /// 发送时间(公司时间，服务器毫秒数)
        /// </summary>
        public long sendTime { get; set; }
    }
}
