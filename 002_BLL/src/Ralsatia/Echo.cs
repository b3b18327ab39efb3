/*
 * Receives WebSocket messages from devices as HTTP-like text. OnMessage logs each message and
 * splits its lines into a Model.MegVii.Mwebsocket: the number before '&' on the first line, the
 * headers and a one-line JSON body. From these it picks a method name, and only the ping and login
 * cases send anything back. The GetRetStr overloads build HTTP-style response and request text
 * around a JSON body. GetCacheSession_id keeps one value per serial in LTP.Common.DataCache for
 * five minutes. Matching against pending commands reads MegViiLock.dicSnComidType.
 */
using BLL.Ralsatia;
using DBUtility;
using System;
using System.Linq;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BLL.Ralsatia
{
    public class Echo : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            string method = "";
            string msgToSend = "";
            string sn = "";

            // A ping frame sets method to ping, which also makes the line parsing below skip.
            if (e.IsPing)
            {
                method = "ping";
            }

            string msg = e.Data;//收到消息
            // The literal text test is dropped before logging and before any reply.
            if (msg == "test")
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(msg))
            {
                #region 保存日志
                LogManage.WriteLog11("RALSATIA-收到设备", msg);
                #endregion
            }

            Model.MegVii.Mwebsocket info = new Model.MegVii.Mwebsocket();

            

            if (!string.IsNullOrWhiteSpace(msg) && method != "ping")
            {
                // Lines are split on CRLF. The first line must start with digits followed by '&',
                // otherwise Substring or int.Parse throws before the try below. For example,
                // 12&POST ... gives random 12 and keeps the whole line as PostMethod.
                string[] sArray = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                string tmp = "";
                string len = "";
                for (int i = 0; i < sArray.Length; i++)
                {
                    tmp = sArray[i];

                    if (i == 0)
                    {
                        method = "random";
                        len = tmp.Substring(0, tmp.IndexOf("&"));
                        info.random = int.Parse(len);
                        info.PostMethod = tmp;
                        continue;
                    }
                    // A header matches only when its name starts the line, and each match skips
                    // the remaining checks for that line.
                    if (tmp.IndexOf("Content-Type") == 0)
                    {
                        info.ContentType = tmp;
                        continue;
                    }
                    if (tmp.IndexOf("Connection") == 0)
                    {
                        info.Connection = tmp;
                        continue;
                    }
                    if (tmp.IndexOf("User-Agent") == 0)
                    {
                        info.UserAgent = tmp;
                        continue;
                    }
                    if (tmp.IndexOf("Content-Length") == 0)
                    {
                        info.ContentLength = tmp;
                        continue;
                    }
                    // A line that starts with { and contains } is taken as the body. password
                    // marks a login and errors marks a device result; otherwise a pending entry in
                    // dicSnComidType makes it a result.
                    if (tmp.IndexOf("{") == 0 && tmp.IndexOf("}") > 0)
                    {
                        info.Body = tmp;

                        if (tmp.IndexOf("password") > 0)
                        {
                            method = "login";//账号登陆
                        }
                        else if (tmp.IndexOf("errors") > 0)
                        {
                            //设备返回
                            method = "result";
                        }
                        else
                        {
                            if (info.random > 0)
                            {
                                // sn is never assigned in this method, so the key is a dash
                                // followed by the number, such as "-12".
                                string key = string.Format("{0}-{1}", sn, info.random);
                                if (MegViiLock.dicSnComidType.ContainsKey(key))
                                {
                                    method = "result";
                                }
                            }
                        }

                        continue;
                    }

                    // Any line not matched above, such as the blank separator line, repeats the
                    // pending-entry check. Because method is overwritten line by line, the last
                    // matching line decides it.
                    if (info.random > 0)
                    {
                        string key = string.Format("{0}-{1}", sn, info.random);
                        if (MegViiLock.dicSnComidType.ContainsKey(key))
                        {
                            method = "result";
                        }
                    }
                }
            }

            
            #region 设备连接且连接存在
            // Nothing is sent unless this connection is open and the session manager lists at
            // least one session.
            if (this.State != WebSocketState.Open || this.Sessions.IDs.Count() == 0)
            {
                return;
            }
            // ID is the first ID the session manager lists, and the ping reply below is sent to
            // that session.
            string ID = this.Sessions.IDs.FirstOrDefault().ToString();
            #endregion

            try
            {
                // random and result only parse and send nothing. login sends msgToSend, which is
                // still empty at this point. ping sends an empty byte array to keep the device
                // online. Exceptions while sending are swallowed.
                switch (method)
                {
                    case "random":
                        break;
                    case "login":
                        //账号密码登陆
                        Send(msgToSend);
                        break;
                    case "ping":
                        msgToSend = "";//保持设备在线状态
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(msgToSend);
                        Sessions.SendTo(bytes, ID);
                        if (Util.WriteDebugLog)
                            LogManage.WriteLog11("旷视-ping", string.Format("设备-{0} webApi请求 :{1}", sn, msgToSend));
                        break;
                   
                    default:
                        msgToSend = "";
                        break;
                }

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// 获取设备返回的HTTP 协议结构
        /// </summary>
        /// <param name="retJson"></param>
        /// <param name="info"></param>
        /// <param name="retStr"></param>
        private string GetRetStr(string retJson, Model.MegVii.Mwebsocket info, ref string retStr)
        {
            retStr = "";
            // Builds a response to a device request by prefixing the request's number and '&' to
            // an HTTP 200 head. Content-Length counts characters of retJson: "{}" gives 2, but 中
            // counts as 1 even though UTF-8 needs 3 bytes for it.
            retStr = info.random.ToString() + "&HTTP/1.1 200 OK\r\nDate:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
               + "\r\nContent-Length:" + retJson.Length.ToString() + "\r\nContent-Type:application/json;charset=UTF-8\r\n\r\n" + retJson;

            return retStr;
        }

        private string GetRetStr(string retUrl, string retJson)
        {
            string retStr = "";
            if (retJson != "")
            {
                // This overload counts UTF-8 bytes, so 中 adds 3 to Content-Length. retUrl has to
                // end with CRLF, because Host follows it directly.
                byte[] bodybyte = Encoding.UTF8.GetBytes(retJson);//按照请求编码格式计算字节数
                retStr = retUrl
                    + "Host:localhost\r\nContent-Length:" + bodybyte.Length.ToString() + "\r\nContent-Type:application/json\r\n\r\n" +
                    retJson;
            }
            else
            {
                // An empty body gives Content-Length 0 in either branch.
                retStr = retUrl
                               + "Host:localhost\r\nContent-Length:" + retJson.Length.ToString() + "\r\nContent-Type:application/json\r\n\r\n" +
                               retJson;
            }
            return retStr;
        }

        /// <summary>
        /// 获取设备
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public string GetCacheSession_id(string sn, string val)
        {
            // A cached value always wins, and val is then ignored. Only when nothing is cached and
            // val is non-blank is val stored, expiring five minutes after this call, and returned.
            // With no cache entry and a blank val the result is empty.
            string key = string.Format("MegViiGetCacheSession_id_{0}", sn);
            object cacheValue = LTP.Common.DataCache.GetCache(key);
            string sReturn = "";
            if (cacheValue != null)
            {
                sReturn = (string)cacheValue;
            }
            else
            {
                try
                {
                    if (cacheValue == null && !string.IsNullOrWhiteSpace(val))
                    {
                        sReturn = val;
                        // sReturn is assigned before the cache write, so val is still returned
                        // even if SetCache throws.
                        LTP.Common.DataCache.SetCache(key, val, DateTime.Now.AddMinutes(5));
                    }
                }
                catch (Exception ex)
                {

                }
            }
            return sReturn;
        }
    }
}
