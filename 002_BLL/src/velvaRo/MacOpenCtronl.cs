/*
 * Switches a device's mode by posting a form to its setConfig endpoint on port 8090. CtronlSync
 * builds two form fields, a password and a JSON config holding switchMode, and sends them through
 * GenUrlKQJLResult. It then reads success, result and msg from the reply. The outcome is logged
 * and described in the error ref parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using RestSharp;
using Model.torvoZa;

namespace BLL.velvaRo
{
    public  class MacOpenCtronl
    {
        /// <summary>
        /// Returns true only when the device reports success with result 1. error holds a success
        /// text, the device's msg, or an exception text.
        /// </summary>
        public  bool CtronlSync(Model.LTPCache mac, int rType,ref string error)
        {
            bool result = false;
            try
            {
                // mac.IP is used as a bare host; port and path are fixed.
                string sUrl = string.Format("http://{0}:8090/setConfig", mac.IP);

                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter()
                {
                    Value = "YOUR_DEVICE_PASSWORD",
                    Name = "pass"
                });
                DBUtility.DateTimeUtil.DateTimeToLongTimeStamp(DateTime.Now);

                // rType goes into the JSON unchanged, so 2 gives {"switchMode":2}.
                parameters.Add(new Parameter()
                {
                    Value = string.Format("{{\"switchMode\":{0}}}", rType),
                    Name = "config"
                });
                string res = GenUrlKQJLResult(sUrl, parameters);
                YFResultStr YFdepart = Newtonsoft.Json.JsonConvert.DeserializeObject<YFResultStr>(res);
                // Both flags must hold: success true with result 0 still counts as failure.
                if (YFdepart.success && YFdepart.result == 1)
                {
                    DBUtility.LogManage.WriteLog11(string.Format("设备-{0}操作成功", mac.MachineAlias),YFdepart.msg);
                    error = "设备操作成功";
                    result = true;
                }
                else
                {
                    DBUtility.LogManage.WriteLog11(string.Format("设备-{0},IP-{1} 操作失败",mac.MachineAlias, mac.IP), YFdepart.msg);
                    error = YFdepart.msg;
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(string.Format("设备操作异常"), ex.Message + ex.StackTrace);
                error = "设备操作异常";
            }
            return result;
        }
        public  string GenUrlKQJLResult(string url, List<Parameter> parameters)
        {
            string result = "";
            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;
                StringBuilder paramString = new StringBuilder();
                foreach (Parameter item in parameters)
                {
                    paramString.AppendFormat("{0}={1}&", item.Name, item.Value);
                }
                // Each pair is written as name=value followed by '&', and Trim removes the
                // trailing one. For example, pass and config become "pass=…&config={…}".
                string pString = paramString.ToString().Trim(new char[] { '&'});
                 
                    {
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.ProtocolVersion = HttpVersion.Version10;//关键代码，否则回发生417错误
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // The timeout is 1000 ms, so a device that takes longer than one second to
                    // answer ends in the catch block.
                    request.Timeout = 1000;
                    // The process-wide limit ends at 1024 after this call, overriding the 30 set
                    // above and the 50 that E7ZTFJM.GenHttpJson sets.
                    System.Net.ServicePointManager.DefaultConnectionLimit = 1024;
                    byte[] bs = Encoding.UTF8.GetBytes(pString.ToString());
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(bs, 0, bs.Length);
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        // 获取响应流  
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        result = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception rx)
            {
                // The fallback reply has success false, so CtronlSync takes its failure branch and
                // error becomes "请求异常" even though result is 1.
                result = "{\"code\":\"-100\",\"data\":\"\",\"msg\":\"请求异常\",\"result\":1,\"success\":false}";
            }
            return result;
        }
    }
}
