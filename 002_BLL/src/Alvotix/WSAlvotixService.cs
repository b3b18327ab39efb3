/*
 * Runs a websocket-sharp endpoint that devices connect to. StartListening binds a server to the
 * configured port with the Echo behavior at "/". Echo parses each incoming text frame as a device
 * message, hands its cmd to the matching DeviceRequest method and sends back the JSON that method
 * returns. ClientListening is a self-test that connects as a client to the configured host and
 * port.
 */
using System;
using System.Collections.Generic; using System.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Newtonsoft.Json;
using System.IO; using Newtonsoft.Json.Converters;
using System.Security.Cryptography;
using System.Configuration;
using LTP.Common;
using System.Net; using System.Drawing;
using static Model.Alvotix.RegisterResult;
using Newtonsoft.Json.Linq;
using DBUtility;
using System.Diagnostics;
using BLL;


namespace BLL.Alvotix
{
    /// <summary>
    /// Send here replies only to the connection the message arrived on.
    /// </summary>
    public class Echo : WebSocketBehavior
    {
       
        protected override void OnMessage(MessageEventArgs e)
        {
            string data = e.Data;
            string cmd = "";


            Model.Alvotix.RegisterResult.Root ret = new Model.Alvotix.RegisterResult.Root();
            try
            {
                // A frame that is not valid JSON leaves ret as an empty Root. Its cmd is then
                // null, which a string switch sends to the default branch, echoing the raw text
                // back.
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.Alvotix.RegisterResult.Root>(data);
            }
            catch (Exception)
            {

            }
            cmd = ret.cmd;


            string retJson = "";
            switch (cmd)
            {
               
                case "register":
                    retJson = DeviceRequest.handleRegister(ret);
                    Send(retJson);
                    break;
                case "subscribe_group":
                    retJson = DeviceRequest.subscribe_group(ret);
                    Send(retJson);
                    break;
                case "ping":
                    retJson = DeviceRequest.handlePing(ret);
                    Send(retJson);
                    break;

                case "scan_qrcode":
                    retJson = DeviceRequest.scan_qrcode(ret);
                    Send(retJson);
                    break;
                // get_timestamp and open_door are accepted but get no reply.
                case "get_timestamp":
                    break;

                case "open_door":
                    break;
                default:
                    Send(DateTime.Now.ToString("yyyyMMddHHmmsss") + " Connect OK,data: " + data);
                    break;
            }

            // With the debug switch on, every raw message is stored in the access log at error
            // level under code E1001, whatever its command.
            if (DBUtility.Util.WriteDebugLog)
            {
                AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.err.ToString(),
                                        data,"E1001");
            }
        }

        


        
    }
    public class WSService
    {

      /// <summary>
      /// Read once when the class is first used. A missing setting gives 8443, but a non-numeric
      /// one makes int.Parse throw during type initialization.
      /// </summary>
      public  static int port = System.Configuration.ConfigurationManager.AppSettings["WSServicePort"] == null ?
            8443 : int.Parse(System.Configuration.ConfigurationManager.AppSettings["WSServicePort"].ToString());

      public static string WSServiceUrl= System.Configuration.ConfigurationManager.AppSettings["WSServiceUrl"] == null ?
          "127.0.0.1" : System.Configuration.ConfigurationManager.AppSettings["WSServiceUrl"].ToString();
        /// 当IsListening为true时，客户端才能连接服务器端 
        /// </summary>
        public static void StartListening()
        {
            try
            {


                // The server takes only the port; WSServiceUrl is used solely by the self-test
                // client below.
                var server = new WebSocketServer(port);


                server.Log.Level = LogLevel.Trace;
                server.AddWebSocketService<Echo>("/");
                server.Start();
                bool isStart = server.IsListening;




                LogManage.WriteLogWS("启动蓝桥websocket成功", "启动蓝桥websocket成功");

            }
            catch (Exception ex)
            {
                LogManage.WriteLogWS("启动蓝桥websocket异常11", "启动蓝桥websocket异常:" + ex.Message + ex.StackTrace);
            }

        }


        /// <summary>
        /// 测试WS服务
        /// </summary>
        /// <returns></returns>
        public static bool ClientListening()
        {
            bool flag = false;
            try
            {
                using (WebSocket ws = new WebSocket(string.Format("ws://{0}:{1}", WSServiceUrl, port)))
                {
                    ws.Connect();
                    ws.OnMessage += (sender, e) =>
                        LogManage.WriteLog11("蓝桥websocket服务运行情况", "Laputa says: " + e.Data);
                    ws.Connect();
                 
                    ws.Send("{\"cmd\":\"test\"}");
                    if (ws.IsAlive)
                    {
                        flag = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return flag;
        }
    }
}
