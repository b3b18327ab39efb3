/*
 * Runs and checks a WebSocketSharp server whose address comes from app settings. StartListening
 * starts a server on url, adds the Echo service at "/api", and blocks its thread while the server
 * listens. ClientListening connects a client to url plus "/api", sends a test message and reports
 * whether the connection is alive.
 */
using System;
using System.Configuration;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BLL.Ralsatia
{
    public class WSService
    {
        /// <summary>
        /// Uses 8444 when the setting is absent; a value that is present but not numeric makes
        /// int.Parse throw when the class is first used.
        /// </summary>
        public static int port = System.Configuration.ConfigurationManager.AppSettings["WSMegViiPort"] == null ? 8444 : int.Parse(ConfigurationManager.AppSettings["WSMegViiPort"].ToString());
        public static string WSServiceUrl = ConfigurationManager.AppSettings["WSServiceUrl"] == null ? "127.0.0.1" : ConfigurationManager.AppSettings["WSServiceUrl"].ToString();
        /// <summary>
        /// The client in ClientListening appends "/api" to this address so that it reaches the
        /// service path added in StartListening.
        /// </summary>
        public static string url = ConfigurationManager.AppSettings["RalsatiaWSUrl"] ?? "ws://192.168.200.7:8445";

        /// <summary>
        /// 关于连接服务端的socket 写的操作事件
        /// </summary>
        /// <param name="obj1"></param>
        public static void ClientBack(Object obj1)
        { }

        private static int GetRandom()
        {
            Random seedRandom = new Random();
            // Next excludes its upper bound, so the result is a seven-digit number from 1000000 to
            // 9999998.
            int seed = seedRandom.Next(1000000, 9999999);
            return seed;
        }

        /// <summary>
        /// 启动监听streamWebsocket
        /// </summary>
        public static void StartListening()
        {
            try
            {
                var wssv = new WebSocketServer(url);
                wssv.Log.Level = LogLevel.Trace;
                wssv.AddWebSocketService<Echo>("/api", s => s.EmitOnPing = true);
                wssv.Start();
                if (wssv.IsListening)
                {
                    LogManage.WriteLogWS("启动MegVii websocket成功", "启动MegVii websocket成功");
                    // Checking every 20 seconds keeps the method from returning while the server
                    // listens, so the caller's thread stays blocked.
                    while (wssv.IsListening)
                    {
                        System.Threading.Thread.Sleep(20000);
                    }
                }
                wssv.Stop();
                LogManage.WriteLog11("启动websocket成功", "启动websocket成功");
            }
            catch (Exception ex)
            {
                // Errors are only logged with message and stack trace, never rethrown, so the
                // caller cannot tell that startup failed.
                LogManage.WriteLog11("启动websocket异常11", "启动websocket异常:" + ex.Message + ex.StackTrace);
            }
        }

        public static bool ClientListening()
        {
            var result = false;
            try
            {
                using (var ws = new WebSocket(url + "/api"))
                {
                    // 连接socket
                    ws.Connect();
                    // 关于处理收到的消息
                    ws.OnMessage += (sender, e) => LogManage.WriteLog11("websocket服务运行情况", "Laputa says: " + e.Data);
                    ws.Connect();
                    // 通信发送
                    ws.Send("test");
                    // Any exception is swallowed below and leaves result false, so false covers
                    // both a refused and a failed connection.
                    if (ws.IsAlive)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
