/*
 * Receives pushed card data from a face lock. The JSON body is a MachineKey whose encrypt field is
 * decrypted with the configured AESKey; the plaintext is logged, parsed into
 * Model.FaceLock.MachineBack, and passed with its raw content field to Locks.BackMachine. The
 * reply is a Results object written as JSON with cross-origin headers.
 */
using BLL;
using BLL.FaceLock;
using Model.FaceLock;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;

namespace Site_Interface.FaceLock
{
    /// <summary>
    /// MachineBack 的摘要说明
    /// 锁卡片信息数据接收
    /// </summary>
    public class MachineBack : IHttpHandler
    {
        /// <summary>
        /// Read once when the class is first used; a missing AESKey setting becomes an empty string
        /// rather than null.
        /// </summary>
        public static string AESKey = ConfigurationManager.AppSettings["AESKey"] == null ? "" : ConfigurationManager.AppSettings["AESKey"].ToString();

        public void ProcessRequest(HttpContext context)
        {
            string jsonBack = "";
            Results res = null;
            try
            {
                Stream s = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                string strJsonBody = Encoding.UTF8.GetString(b);//加密数据
                if (!String.IsNullOrEmpty(strJsonBody))
                {
                    MachineKey machineBack = JsonConvert.DeserializeObject<MachineKey>(strJsonBody);
                    var strKey = new BLL.FaceLock.Test().decrypt(machineBack.encrypt, AESKey);
                    // When decryption yields nothing, the data is skipped, but the code still
                    // falls through to the success reply below.
                    if (!string.IsNullOrEmpty(strKey))
                    {
                        Model.FaceLock.MachineBack keyBody = JsonConvert.DeserializeObject<Model.FaceLock.MachineBack>(strKey);
                        LogManage.WriteLog11("返回加密数据", strKey);
                        //添加数据接收
                        new Locks().BackMachine(keyBody, JObject.Parse(strKey)["content"].ToString());
                    }
                    res = new Model.FaceLock.Results(0, true, "成功", "");
                }
                else
                {
                    res = new Model.FaceLock.Results(0, false, "失败", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as invalid JSON in the body, yields code 99 with the
                // exception message as the last field.
                res = new Model.FaceLock.Results(99, false, "请求异常", ex.Message);
                LogManage.WriteLog11("人脸锁", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string orign = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(orign) ? "*" : orign);
                string method = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(method) ? "*" : method);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                jsonBack = JsonConvert.SerializeObject(res);
                context.Response.Write(jsonBack);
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
