/*
 * Accepts WebSocket upgrade requests and runs one receive loop per connection. Each received frame
 * is decoded as UTF-8 and appended to a pending string. When a frame ends a message, the whole
 * text goes to DevRequest.DevHeart, and any reply it fills in is sent back as one text message and
 * logged. If an exception is raised while the socket is open, it is logged and receiving starts
 * over. MessageInfo pairs a timestamp with a byte segment.
 */
using DBUtility;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.WebSockets;
using System.Web.WebSockets;
using System.Threading.Tasks;
using System.Threading;
using System.Text;

namespace Site_Interface.Ralsatia
{
    /// <summary>
    /// Message 的摘要说明
    /// </summary>
    public class Message : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            if (context.IsWebSocketRequest)
            {
                // ProcessChat takes over the upgraded connection. Requests that are not WebSocket
                // requests get nothing written here.
                context.AcceptWebSocketRequest(ProcessChat);
            }
        }

        /// <summary>
        /// 中转消息处理应用
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task ProcessChat(AspNetWebSocketContext context)
        {
            WebSocket MessWebsocket = context.WebSocket;
            try
            {
                while (true)
                {
                    // One receive reads at most 904800 bytes. A larger frame arrives over several
                    // receives, with EndOfMessage false on all but the last.
                    var msgBuffer = new byte[904800];

                    var buffer = new ArraySegment<byte>(msgBuffer);
                    // This first result is handled by the first pass of the inner loop. The inner
                    // loop then makes every later receive itself at the end of each pass.
                    WebSocketReceiveResult result = await MessWebsocket.ReceiveAsync(buffer, CancellationToken.None);
                    if (MessWebsocket.State == WebSocketState.Open)
                    {
                        try
                        {
                            // These are local to the try, so a message that was part-assembled
                            // when an exception was raised is dropped when the outer loop starts
                            // over.
                            string str_MsgContent = "";
                            string rtnJson = "";
                            string JosnRequest = string.Empty;
                            while (true)
                            {
                                if (MessWebsocket.State == WebSocketState.Open)
                                {
                                    
                                    str_MsgContent = Encoding.UTF8.GetString(buffer.Array, 0, result.Count);
                                   
                                    if (result.EndOfMessage)
                                    {
                                        // For example, a frame "{\"a\":" that does not end the
                                        // message, followed by "1}" that does, builds "{\"a\":1}".
                                        // An empty or whitespace-only prefix is replaced rather
                                        // than kept.
                                        if (string.IsNullOrWhiteSpace(JosnRequest))
                                            JosnRequest = str_MsgContent;
                                        else
                                            JosnRequest += str_MsgContent;
                                    }
                                    else
                                    {
                                        JosnRequest += str_MsgContent;
                                    }
                                    
                                    // Despite the name, every complete message is passed to
                                    // DevHeart, not only heartbeats.
                                    bool isHeart = result.EndOfMessage;
                                    if (isHeart)
                                    {
                                        rtnJson = "";
                                        BLL.Ralsatia.DevRequest.DevHeart(JosnRequest, ref rtnJson);
                                        // Cleared after the call so the next message starts from
                                        // nothing.
                                        JosnRequest = string.Empty;
                                        if (rtnJson != "")
                                        {
                                            byte[] bs = System.Text.Encoding.UTF8.GetBytes(rtnJson);
                                            var outbuffer = new ArraySegment<byte>(bs);
                                            await MessWebsocket.SendAsync(outbuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                                            LogManage.WriteLog11("websocket 返回 ", rtnJson);
                                        }
                                    }
                                    // The same buffer is reused. The previous frame's text was
                                    // already copied into a string, so overwriting it loses
                                    // nothing.
                                    result = await MessWebsocket.ReceiveAsync(buffer, CancellationToken.None);
                                }
                                else
                                {
                                    // Returns to the outer loop. That loop receives again, then
                                    // leaves once the state is no longer Open, or goes to the
                                    // empty outer catch if the receive raises an exception.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLog11("websocket 消息处理异常 ", ex.Message + ex.StackTrace);

                            continue;
                        }
                    }
                    else
                    {
                        break;
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        public bool IsReusable
        {
            get
            {
                // False, so ASP.NET creates a new handler for each request. The static fields
                // below are still shared by all of them.
                return false;
            }
        }

        private static Dictionary<string, WebSocket> CONNECT_POOL = new Dictionary<string, WebSocket>();
        private static Dictionary<string, List<MessageInfo>> MESSAGE_POOL = new Dictionary<string, List<MessageInfo>>();
    }

    /// <summary>
    /// An ArraySegment refers to an existing array and its range. It does not hold a copy of the
    /// bytes.
    /// </summary>
    public class MessageInfo
    {
        public MessageInfo(DateTime _MsgTime, ArraySegment<byte> _MsgContent)
        {
            this.MsgTime = _MsgTime;
            this.MsgContent = _MsgContent;
        }
        public DateTime MsgTime { get; set; }
        public ArraySegment<byte> MsgContent { get; set; }
    }
}
