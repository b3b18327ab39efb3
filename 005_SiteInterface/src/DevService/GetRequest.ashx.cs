/*
 * Answers a device's poll for pending commands. The raw body is read as UTF-8 JSON into
 * repsonsedata, and devices that Util.IsYuFan recognizes must also pass an "hzyf" header token
 * check. For a serial found in DAL.cache, the device's timing and attendance state are refreshed.
 * A DAL.GetRequest built from the cache entry then collects every command list into one JSON reply
 * together with bll.count. The finally block writes that reply with CORS headers and, for
 * token-checked devices, a response token in "hzyf".
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Data;
using System.Text;


using System.Drawing.Imaging;


using BLL;
using Model;
using DAL;
using Newtonsoft.Json;
using DBUtility;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;

namespace Site_Interface.DevService
{
    /// <summary>
    /// GetRequest 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class GetRequest : IHttpHandler
    {
        /// <summary>
        /// 接受设备获取指令调用接口
        /// </summary>
        /// <param name="context">请求上下文</param>
        public void ProcessRequest(HttpContext context)
        {
            string responseText = null;
            context.Response.ContentType = "text/plain";
            // Also holds the token-check result. It starts true and becomes false only when a
            // token is missing or rejected. False skips command collection and makes the finally
            // block send an empty "hzyf" header.
            bool isSaveLog = true;//是否保存日志

            // Set before any header check so the finally block knows to add the "hzyf" reply
            // header, even after the early return.
            bool isYuFanDevice = false;//是否是宇泛设备
            string orgenToken = "";
            string json = "";
            try
            {
                repsonsedata acceptdata = null;
                Stream input = HttpContext.Current.Request.InputStream;
                // The whole body is buffered with one Read call sized by InputStream.Length.
                byte[] buf = new byte[input.Length];
                input.Read(buf, 0, (int)input.Length);

                //原始数据
                json = Encoding.UTF8.GetString(buf);

                //转为对象
                acceptdata = JsonConvert.DeserializeObject<repsonsedata>(json);

                #region 验证宇泛设备签名

                string errMessage = "";

                //验证宇泛设备签名
                if (Util.IsYuFan(acceptdata.sn))
                {
                    isYuFanDevice = true;
                    //宇泛设备需要在Request Headers上加Hzyf
                    if (context.Request.Headers["hzyf"] == null)
                    {
                        BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("人脸获取指令时设备序列号为{0}的宇泛设备未提供令牌！", acceptdata.sn));
                        responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", "未提供令牌");
                        isSaveLog = false;
                        // Returning from inside try still runs the finally block, which writes the
                        // -2 reply built just above.
                        return;
                    }
                    else
                    {
                        orgenToken = context.Request.Headers["hzyf"].ToString();
                        // ValidYFEncode receives the token and the serial and fills errMessage on
                        // failure. That message is sent back as-is in Msg.
                        isSaveLog = Util.ValidYFEncode(orgenToken, acceptdata.sn, ref errMessage);
                        if (!isSaveLog)
                        {
                            BLL.LogManage.WriteLog11(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("人脸获取指令时设备序列号为{0}的设备令牌有误，详情如下{1}:！", acceptdata.sn, errMessage));
                            responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", errMessage);
                        }
                    }
                }

                #endregion

                if (isSaveLog)
                {
                    Model.GetRequest modGetRequest = new Model.GetRequest();
                    //获取设备缓存信息
                    Model.LTPCache modData = DAL.cache.GetCache(acceptdata.sn);
                    if (modData != null)
                    {
                        //删除缓存队列中已经处理完成的常量
                        BLL.MacTime.AddMacTime(modData); //授权时间

                        //更改设备考勤状态
                        BLL.KqJLDeal.AddDBTime(modData);


                        // The employee list is refreshed from the database only when
                        // Global.interType is not 1.
                        if (Global.interType != 1)
                        {
                            BLL.EmpInfo.GetDBEmpList(modData);
                        }

                        // Every getter below runs on this one instance. bll.count is read for
                        // comcount only after all of them have run.
                        DAL.GetRequest bll = new DAL.GetRequest(modData);
                        string addempsItem = bll.GetAddempsItem(acceptdata.sn, modData.devType);

                        string deleteempsItem = bll.GetDeleteempsItem(acceptdata.sn, modData.devType);

                        // If the delete list is longer than 10 characters and the add list is
                        // non-empty, the add list is replaced by "[]", so deletions go out alone
                        // this round. For example, a deleteemps of "[]" has length 2, so the adds
                        // are sent as built.
                        if (addempsItem != "" && deleteempsItem.Length > 10)//当新增队列非空时，不导出删除队列
                        {
                            addempsItem = "[]";
                        }

                        string deleteallempsItem = bll.GetDeleteallemps(acceptdata.sn, modData.devType);

                        string downempsItem = bll.GetDownempsItem(acceptdata.sn, modData.devType);

                        string servertimeItem = bll.GetServertime(acceptdata.sn, modData.devType);
                        string startdevItem = bll.GetStartdev(acceptdata.sn, modData.devType);
                        string downjlItem = bll.GetDownjl(acceptdata.sn, modData.devType);
                        string devsuserItem = bll.GetDevsUser(acceptdata.sn, modData.devType);
                        string devsinformItem = bll.GetDevsInform(acceptdata.sn, modData.devType);
                        string devsUpdate = bll.upgradedevs(acceptdata.sn, modData.devType);
                        string deleteAllItem = bll.GetDeleteAll(acceptdata.sn, modData.devType);
                        string addpsurlItem = bll.AddPsUrl(acceptdata.sn, modData.devType);
                        string configparamItem = bll.AddPsPara(acceptdata.sn, modData.devType);//设备参数

                        // Each list is inserted unquoted as raw JSON, so every getter must return
                        // a valid JSON value. Only result, comcount, msg and the device's
                        // MachineAlias are quoted strings.
                        responseText = string.Format(@"{{""result"":""{0}"",""content"":{{""comcount"":""{1}"",""addemps"":{2},""deleteemps"":{3},""deleteallemps"":{4},""downemps"":{5},""servertime"":{6},""startdev"":{7},""downjl"":{8},""getdevsuser"":{9},""getdevsinform"":{10},""upgradedevs"":{11},""deleteAll"":{12},""addPsUrl"":{13},""addPsPara"":{14}}},""msg"":""{15}"",""macName"":""{16}""}}", "0", bll.count, addempsItem, deleteempsItem, deleteallempsItem, downempsItem, servertimeItem, startdevItem, downjlItem, devsuserItem, devsinformItem, devsUpdate, deleteAllItem, addpsurlItem, configparamItem, "获取成功",modData.MachineAlias);
                    }
                    else
                    {//当在API接口中维护的数据缓存找不到设备序列号
                        // The not-found log is written only during minute 1 of each hour, which
                        // limits repeated entries from a polling unknown device. The -2 reply is
                        // still sent on every poll.
                        if (DateTime.Now.Minute == 1)
                        {
                            LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("人脸获取指令时设备序列号为{0}的设备在系统中不存在！", acceptdata.sn));
                        }
                        responseText = string.Format(@"{{""result"": ""-2"",""Content"": """",""Msg"": ""{0}""}}", "设备序列号在系统中不存在");
                    }
                }
            }
            catch (Exception ex)
            {
                // The log line carries the caller's IP, the full exception and the raw body. The
                // reply carries only ex.Message.
                string clientIP = Util.GetClinetIP();
                LogManage.WriteLog(AccessLog.AllLogType.硬件通讯.ToString(), string.Format("ip{2}-获取指令错误消息：{0},Json:{1}", ex.ToString(), json, clientIP));
                responseText = string.Format(@"{{""result"": ""-1"",""Content"": """",""Msg"": ""获取指令错误消息：{0}""}}", ex.Message);
            }
            finally
            {
                // Body and earlier headers are discarded before the reply is built. The CORS
                // headers echo the caller's Origin and requested headers, or "*" when these are
                // empty.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string orh = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(orh) ? "*" : orh);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                if (isYuFanDevice)//是宇泛设备，返回签名
                {
                    if (isSaveLog)//通过签名验证
                    {
                        // Only a request whose token passed validation gets a new token, made by
                        // Util.YFEncode from the received one. A missing or rejected token gets an
                        // empty header instead.
                        context.Response.Headers.Add("hzyf", Util.YFEncode(orgenToken));
                    }
                    else
                    {
                        context.Response.Headers.Add("hzyf", "");
                    }
                }
                // Clear empties only the body buffer, so the headers set above are kept.
                context.Response.Clear();
                context.Response.Write(responseText);
                context.Response.End();
            }
        }

        /*----------------------- 格式化字符串，当字符串长度不足时补足 -------------------------
         * 
         * 参    数：	
         * src      要转化的源字符串
         * len      格式化后要达到的字符串长度。如果src字符串长度达到或高于len，则返回原字符串。
         * addC     如果src字符串长度没有达到len时，补足的字符
         * isAppend 当字符串长度没有达到len时，是否把填充字符追加到字符串的尾部。
         * 
         * 返回值:	
         * 格式化后的字符串
        ---------------------------------------------------------------------------*/
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            // A null src and an empty src both continue as "".
            if (src == null || src == "")
            {
                src = "";
            }

            string result = src;
            // If need is zero or negative, the loop is skipped and src comes back unchanged. For
            // example, formatTxt("7", 3, "0", false) adds "0" twice at the front and returns
            // "007".
            int need=len - result.Length;//达到标准长度需要填充的字符长度
            for (int i = 0; i < need; i++)
            {
                if (isAppend)//追加在尾部
                {
                    // Each step adds the whole of addC, so a multi-character addC makes the result
                    // longer than len.
                    result += addC;
                }
                else//追加在头部
                {
                    result = addC + result;
                }
            }
            return result;
        }

        /// <summary>
        /// False means each request gets its own handler instance.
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
