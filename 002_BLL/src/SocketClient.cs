/*
 * Keeps a WebSocket to the device's alarm stream open on its own thread. IniClient connects to a
 * ws URL built from host, port, stream id and session id. Every 2 seconds it replaces the socket
 * if it is not open, then starts a receive into a 1024-byte buffer. The first time the socket is
 * seen open, it calls C4HHttp.Putalarm_type once, guarded by hasSend. The SendMessageAsync
 * overloads connect if needed and send one complete text frame.
 */
using static Model.C4H.alarm_history;
using static Model.C4H.device_alarm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BLL
{
    public class SocketClient
    {
        public ClientWebSocket clientWebSocket { get; set; }
        public Uri serverUri { get; set; }
        public bool hasSend { get; set; }
        public string macIp { get; set; }
        public int port { get; set; }

        public string stream_id { get; set; }
        public string session_id { get; set; }
        public int handle { get; set; }

        public string retJson { get; set; }
        /// <summary>
        /// Only stores the values; nothing connects until IniClient runs.
        /// </summary>
        public SocketClient(string macIp, int port, string stream_id, string session_id, int handle)
        {
            this.macIp = macIp;
            this.port = port;
            this.stream_id = stream_id;
            this.session_id = session_id;
            this.handle = handle;
        }

        public void IniClient()
        {
            // Stream id and session id go in the query string. serverUri is kept so the loop and
            // the send methods can reconnect.
            string url = String.Format("ws://{0}:{1}/device_alarm/stream?stream_id={2}&session_id={3}/", this.macIp, this.port, this.stream_id, this.session_id);
            clientWebSocket = new System.Net.WebSockets.ClientWebSocket();
            serverUri = new Uri(url);

            // Wait blocks until the handshake finishes; this first connect is outside the loop's
            // try block.
            clientWebSocket.ConnectAsync(serverUri, CancellationToken.None).Wait();

            while (true)
            {

                Thread.Sleep(2000);
                try
                {
                    if (clientWebSocket.State != System.Net.WebSockets.WebSocketState.Open)
                    {
                        // A ClientWebSocket can be connected only once, so a closed or failed
                        // socket is disposed and replaced by a new one before reconnecting.
                        clientWebSocket.Dispose();
                        clientWebSocket = new System.Net.WebSockets.ClientWebSocket();
                        clientWebSocket.ConnectAsync(serverUri, CancellationToken.None).Wait();
                    }
                    if (clientWebSocket.State == System.Net.WebSockets.WebSocketState.Open)
                    {
                        byte[] _buffer = new byte[1024];
                        clientWebSocket.ReceiveAsync(new ArraySegment<byte>(_buffer), new CancellationToken());
                        // Zero bytes are stripped so the unfilled part of the buffer does not show
                        // up as NUL characters in the decoded text.
                        byte[] rr = ByteCut(_buffer, 0);
                        string str = Encoding.UTF8.GetString(rr, 0, rr.Length);

                        // hasSend makes the alarm-type subscription happen once per SocketClient;
                        // later reconnects do not repeat it.
                        if (hasSend == false)
                        {
                            //调用设置报警类型的方法
                            string tt = "";
                            new C4HHttp().Putalarm_type(session_id, handle, stream_id, ref tt);
                            hasSend = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Same logic as C4HHttp.ByteCut: returns a copy with every byte equal to cut removed.
        /// </summary>
        public byte[] ByteCut(byte[] b, byte cut)
        {

            List<byte> temp = new List<byte>();
            temp.AddRange(b);
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                if (temp[i] == cut)
                {
                    temp.RemoveAt(i);
                }
            }

            byte[] rr = new byte[temp.Count];

            for (int i = 0; i < temp.Count; i++)
            {
                rr[i] = temp[i];
            }
            return rr;
        }

        /// <summary>
        /// Reconnects on the existing socket if it is not open, then sends the UTF-8 bytes as a
        /// single Text frame (endOfMessage true).
        /// </summary>
        public async Task SendMessageAsync(string Msg)
        {
            if (clientWebSocket.State != WebSocketState.Open)
            {
                await clientWebSocket.ConnectAsync(serverUri, CancellationToken.None);
            }

            if (clientWebSocket.State == WebSocketState.Open)
            {
                ArraySegment<byte> msgSegment = new ArraySegment<byte>(Encoding.UTF8.GetBytes(Msg));
                await clientWebSocket.SendAsync(msgSegment, WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }


        /// <summary>
        /// The bytes are sent as they are in a Text-type frame, not a Binary one.
        /// </summary>
        public async Task SendMessageAsync(byte[] Msg)
        {
            if (clientWebSocket.State != WebSocketState.Open)
            {
                await clientWebSocket.ConnectAsync(serverUri, CancellationToken.None);
            }

            if (clientWebSocket.State == WebSocketState.Open)
            {
                ArraySegment<byte> msgSegment = new ArraySegment<byte>(Msg);
                await clientWebSocket.SendAsync(msgSegment, WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }

    }
}
