/*
 * Runs a text WebSocket endpoint for a device protocol in which each message is an HTTP-style
 * request prefixed by a number and '&'. ProcessRequest hands WebSocket requests to ProcessChat.
 * ProcessChat gathers fragments into one message, parses it with GetObj and answers with a reply
 * from GetRetStr that echoes the same number. Each connection keeps its own state: the last number
 * received, whether a login was answered, and whether the one-time profile request was sent.
 * Non-WebSocket requests get an empty response.
 */
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Web;
using System;
using System.Linq;
using System.Threading;
using System.Text;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web.WebSockets;


namespace Site_Interface.api
{
    /// <summary>
    /// websocket 的摘要说明
    /// </summary>
    public class websocket : IHttpHandler
    {
        //websocket服务器端缓存连接池 对应客户端 new WebSocket(ws://localhost:333/{Guid})
        private static Dictionary<string, WebSocket> CONNECT_POOL = new Dictionary<string, WebSocket>();
        //websocket服务端 消息池
        private static Dictionary<string, List<MessageInfo>> MESSAGE_POOL = new Dictionary<string, List<MessageInfo>>();

        public void ProcessRequest(HttpContext context)
        {
            //websocket连接 ws://localhost:333/{Guid}
            if (context.IsWebSocketRequest)
            {
                // AcceptWebSocketRequest takes over the connection after the handler returns, and
                // ProcessChat then runs for the life of the socket.
                context.AcceptWebSocketRequest(ProcessChat);
            }
        }
        /// <summary>
        /// Wraps retJson as an HTTP-style 200 response prefixed by "random&amp;". For example,
        /// random 7 with {"random":7} gives "7&amp;HTTP/1.1 200
        /// OK\r\nDate:...\r\nContent-Length:12\r\n...\r\n\r\n{"random":7}". The length is the
        /// character count of retJson, and the result is both stored in retStr and returned.
        /// </summary>
        private string GetRetStr(string retJson, Model.MegVii.Mwebsocket info, ref string retStr)
        {
            retStr = "";
            retStr = info.random.ToString() + "&HTTP/1.1 200 OK\r\nDate:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nContent-Length:" + retJson.Length.ToString() + "\r\nContent-Type：application/json\r\n\r\n" + retJson;
            return retStr;
        }
        /// <summary>
        /// Splits a message on CRLF. The first line must start with an integer followed by '&amp;':
        /// that integer becomes o.random and cmd becomes "random", and a line without '&amp;' or
        /// with a non-numeric prefix throws. Later lines that begin with a known header name are
        /// stored whole, name included. A line starting with '{' and containing '}' becomes the
        /// body, and a body containing "password" after its first character switches cmd to
        /// "login". So "5&amp;POST x\r\n\r\n{"password":1}" yields random 5 and cmd "login".
        /// </summary>
        private Model.MegVii.Mwebsocket GetObj(string json, ref string cmd)
        {
            Model.MegVii.Mwebsocket o = new Model.MegVii.Mwebsocket();
            string[] data = json.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string val = "";
            string random = "";
            for (int i = 0; i < data.Length; i++)
            {
                val = data[i];
                if (i == 0)
                {
                    cmd = "random";
                    random = val.Substring(0, val.IndexOf("&"));
                    o.random = int.Parse(random);
                }
                else if (val.IndexOf("Content-Type") == 0)
                {
                    o.ContentType = val;
                }
                else if (val.IndexOf("Connection") == 0)
                {
                    o.Connection = val;
                }
                else if (val.IndexOf("User-Agent") == 0)
                {
                    o.UserAgent = val;
                }
                else if (val.IndexOf("Content-Length") == 0)
                {
                    o.ContentLength = val;
                }
                else if (val.IndexOf("{") == 0 && val.IndexOf("}") > 0)//"{" 第一个或是 "}" 大于0
                {
                    o.Body = val;
                    if (val.IndexOf("password") > 0)
                    {
                        cmd = "login";
                    }
                }

            }
            return o;
        }

        #region 连接
        /// <summary>
        /// Loops while the socket is open. Each receive reads up to 904800 bytes into a fresh
        /// buffer. Partial frames are appended to json until EndOfMessage, and only then is the
        /// whole text parsed and answered.
        /// </summary>
        private async Task ProcessChat(AspNetWebSocketContext context)
        {
            //websokcet提供了当前WebSokcet实例
            System.Net.WebSockets.WebSocket socket = context.WebSocket;

            try
            {
                string json = "";
                string retJson = "";
                string data="";
                bool isLogin = false;
                int random = 0;
                bool profileSent = false;
                while (socket.State == WebSocketState.Open)
                {
                  try
                  {
                        var buffer = new ArraySegment<byte>(new Byte[904800]);
                        var receiveResult = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        if (socket.State != WebSocketState.Open) //如果websocket已经断开则跳出循环
                        {
                            break;
                        }
                        data = Encoding.UTF8.GetString(buffer.Array, 0, receiveResult.Count);
                        if (receiveResult.EndOfMessage)
                        {
                            if (string.IsNullOrWhiteSpace(json))
                            { json = data; }
                            else
                            {
                                json += data;
                            }
                        }
                        else
                        {
                            json += data;
                            continue;
                        }

                        if (receiveResult.EndOfMessage)
                        {
                            string cmd = "";
                            string retStr = "";
                        Model.MegVii.Mwebsocket w = GetObj(json, ref cmd);
                        // "random" replies {"random":n} and remembers n for the profile request.
                        // "login" answers status 200, using the lower-case MD5 of serial_no as
                        // session_id, and marks the connection as logged in. "ping" only writes a
                        // log line.
                        switch (cmd)
                        {
                            case "random":
                                retJson = string.Format("{{\"random\":{0}}}", w.random);
                                GetRetStr(retJson, w, ref retStr);
                                random = w.random;
                                break;
                            case "login":
                                // Deserializes the body line kept by GetObj; a body that does not
                                // parse throws into the per-message catch.
                                Model.MegVii.Login loginObj = JsonConvert.DeserializeObject<Model.MegVii.Login>(w.Body);
                                //成功状态码为200， "staus": 200 不做鉴权
                                string sessionId = DBUtility.Util.GetMD5LowerCode(loginObj.serial_no);
                                retJson = string.Format("{{\"status\":{0},\"session_id\":\"{1}\"}}", 200, sessionId);
                                GetRetStr(retJson, w, ref retStr);
                                isLogin = true;
                                break;
                            case "ping":
                                BLL.LogManage.WriteLog11("旷视-ping", "ping :" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                break;
                            default:

                                break;
                        }
                        //返回内容
                        json = "";
                        // json is already cleared, so the next message starts fresh. When cmd
                        // built no reply, retStr stays empty and nothing is sent.
                        if (retStr != "")
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(retStr);
                            var sendBuffer = new ArraySegment<byte>(bytes);
                            await socket.SendAsync(sendBuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                            DBUtility.LogManage.WriteLog11("websocket 返回 ", retJson);
                        }

                        // The profile request goes out at most once per connection, and only after
                        // both a positive random and a login reply. It reuses the stored random as
                        // its prefix, e.g. "12&GET /api/devices/profile HTTP/1.1...".
                        if (socket.State != WebSocketState.Open||random<=0||!isLogin||profileSent)
                        {
                            continue;
                        }
                        string ddd = random.ToString()+"&GET /api/devices/profile HTTP/1.1\r\nContent-Type: application/json\r\n";
                        byte[] profileBytes = Encoding.UTF8.GetBytes(ddd);
                        var sendBuffer2 = new ArraySegment<byte>(profileBytes);
                            await socket.SendAsync(sendBuffer2, WebSocketMessageType.Text, true, CancellationToken.None);
                            profileSent = true;
                    }
                    }
                    catch(Exception ex)
                    {

                    // A failure in one message (bad prefix, bad JSON or a send error) is logged,
                    // the partial json is dropped, and the loop carries on while the socket stays
                    // open.
                    DBUtility.LogManage.WriteLog11("websocket 消息处理异常 ", ex.Message + ex.StackTrace);
                    json = "";
                    continue;
                    }
                }
                
                }
                catch(Exception )
                {
                    }
                
                
        }
        #endregion

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Pairs a timestamp with a byte segment; the constructor only assigns the two arguments to the
    /// properties.
    /// </summary>
    public class MessageInfo
    {
        public DateTime MsgTime { get; set; }
        public ArraySegment<byte> MsgContent { get; set; }

        public MessageInfo(DateTime _MsgTime, ArraySegment<byte> _MsgContent)
        {
            this.MsgTime = _MsgTime;
            this.MsgContent = _MsgContent;
        }
    }
}
