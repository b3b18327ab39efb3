/*
 * Runs a second device endpoint on the Fleck library with the same command routing as Echo. Each
 * received message is parsed as a device message and passed to the matching DeviceRequest handler.
 * The resulting text is sent to every open connection, not only the sender. The open and close
 * callbacks keep that connection list current, and every event overwrites status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fleck;
using Newtonsoft.Json;
using static Model.Alvotix.RegisterResult;

namespace BLL.Alvotix
{
    public class WSFleckService
    {
        static string status = "";
        public static void StartListening()
        {
            FleckLog.Level = LogLevel.Info;

          


            // Captured by all three callbacks and the only record of open connections; sends go
            // through a ToList() copy of it.
            var allSockets = new List<IWebSocketConnection>();

            // The listen location comes from the WSFleckUrl setting, with a built-in fallback when
            // the setting is absent.
            var server = new WebSocketServer(System.Configuration.ConfigurationManager.AppSettings["WSFleckUrl"] ?? "ws://192.168.1.227:8440", true);

            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    status = "Open!";
                    allSockets.Add(socket);
                };
                socket.OnClose = () =>
                {
                    status = "Close!";
                    allSockets.Remove(socket);
                };
                socket.OnMessage = message =>
                  {
                      status = message;

                      string data = message;
                      string cmd = "";


                      Model.Alvotix.RegisterResult.Root ret = new Root();
                      try
                      {
                          ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(data);
                      }
                      catch (Exception)
                      {

                      }
                      cmd = ret.cmd;


                      string retJson = "";
                      switch (cmd)
                      {
                          // get_timestamp leaves retJson empty, so an empty string is still sent
                          // to every connection.
                          case "get_timestamp":
                              break;
                          case "register":
                              retJson = DeviceRequest.handleRegister(ret);
                              break;
                          case "subscribe_group":
                              retJson = DeviceRequest.subscribe_group(ret);

                              break;
                          case "ping":
                              retJson = DeviceRequest.handlePing(ret);

                              break;
                          case "scan_qrcode":
                              retJson = DeviceRequest.scan_qrcode(ret);

                              break;
                          default:
                              retJson = DateTime.Now.ToString("yyyyMMddHHmmsss") + " Connect OK,data: " + data;

                              break;
                      }


                      allSockets.ToList().ForEach(s => s.Send(retJson));
                   
                      // Unlike Echo, this endpoint writes every message to the access log without
                      // checking a debug switch.
                      AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.err.ToString(),
                                              data,"E1001");
                  };
            });

            // Runs right after Start returns, so it reaches only connections already in the list
            // at that moment.
            foreach (var socket in allSockets.ToList())
            {
                socket.Send("121212");
            }
        }
    }


    //注册锁
    public static class AlvotixLock
    {
        /// <summary>
        /// Being static, this is one object for the whole process, so code that locks on it runs
        /// one caller at a time.
        /// </summary>
        public static object objLock = new object();
        public static bool Processing = false;//是否正在锁定数据进行相关操作
    }

}
