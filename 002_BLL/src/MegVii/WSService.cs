using System;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BLL.MegVii
{
    public class WSService
    {
        /// <summary>
        /// A non-numeric WSMegViiPort value makes the static initialization of WSService throw.
        /// </summary>
        public static int port = System.Configuration.ConfigurationManager.AppSettings["WSMegViiPort"] == null ? 8444 : int.Parse(System.Configuration.ConfigurationManager.AppSettings["WSMegViiPort"].ToString());
        public static string WSServiceUrl = System.Configuration.ConfigurationManager.AppSettings["WSServiceUrl"] == null ? "127.0.0.1" : System.Configuration.ConfigurationManager.AppSettings["WSServiceUrl"].ToString();

        public static void ClientBack(object obj1)
        {
        }
        static int GetRandom()
        {
            Random ran = new Random();
            // Random.Next excludes its upper bound, so values lie between 1000000 and 9999998.
            int RandKey = ran.Next(1000000, 9999999);
            return RandKey;
        }
        /// <summary>
        /// 启动WebSocket监听
        /// </summary>
        public static void StartListening()
        {
            try
            {
                var wssv = new WebSocketServer(string.Format("ws://{0}:{1}", WSServiceUrl, port));
                wssv.Log.Level = LogLevel.Trace;
                wssv.AddWebSocketService<Echo>("/api/websocket", s =>
                {
                    // EmitOnPing makes ping frames reach Echo.OnMessage with IsPing set, and that
                    // is what drives heartbeats.
                    s.EmitOnPing = true;
                });
                wssv.Start();
                if (wssv.IsListening)
                {
                    LogManage.WriteLogKS("启动MegVii websocket成功", "启动MegVii websocket成功");
                    // Checks every 20 s, so a server that stops listening is noticed up to 20 s
                    // later, and then Stop runs.
                    while (wssv.IsListening)
                    {
                        Thread.Sleep(20 * 1000);
                    }
                }

                wssv.Stop();
                LogManage.WriteLogKS("启动websocket成功", "启动websocket成功");
            }
            catch (Exception exp)
            {
                LogManage.WriteLogKS("启动websocket异常11", "启动websocket异常:" + exp.Message + exp.StackTrace);
            }
        }
        /// <summary>
        /// 检测客户端WebSocket监听是否正常
        /// </summary>
        /// <returns></returns>
        public static bool ClientListening()
        {
            bool isOk = false;
            try
            {
                using (var ws = new WebSocket(string.Format("ws://{0}:{1}/api/websocket", WSServiceUrl, port)))
                {
                    // Connects, attaches a logging handler, connects again, sends 'test' and
                    // reports IsAlive. Any exception yields false.
                    ws.Connect();
                    ws.OnMessage += (sender, e) =>
                    {
                        LogManage.WriteLogKS("websocket服务运行情况", "Laputa says: " + e.Data);
                    };

                    ws.Connect();
                    ws.Send("test");
                    if (ws.IsAlive)
                    {
                        isOk = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return isOk;
        }
    }
}
