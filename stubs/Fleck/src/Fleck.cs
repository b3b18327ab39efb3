// Stand-in for the outside library Fleck (not served by any registry): only the members that
// BLL/Alvotix/WSFleck.cs calls. The WebSocket protocol itself is handed to websocket-sharp.
using System;
using System.Net;
using WebSocketSharp;
using WSServer = WebSocketSharp.Server;

namespace Fleck
{
    public enum LogLevel { Debug, Info, Warn, Error }

    public static class FleckLog
    {
        /// <summary>
        /// Nothing here reads this level, so setting it changes no output, unlike Fleck, where it
        /// filters what FleckLog writes.
        /// </summary>
        public static LogLevel Level = LogLevel.Info;
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        void Send(string message);
    }

    public class WebSocketServer : IDisposable
    {
        private readonly WSServer.WebSocketServer server;

        /// <summary>
        /// supportDualStack is ignored, unlike Fleck, which uses it to open a dual-stack IPv6
        /// socket.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            Uri uri = new Uri(location);
            server = new WSServer.WebSocketServer(IPAddress.Parse(uri.Host), uri.Port, uri.Scheme == "wss");
        }

        /// <summary>Calls config once for every connection, before it opens, as Fleck does.</summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Connection>("/", c => config(c));
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        private class Connection : WSServer.WebSocketBehavior, IWebSocketConnection
        {
            private Action open = () => { }, close = () => { };
            private Action<string> message = x => { };
            Action IWebSocketConnection.OnOpen { get { return open; } set { open = value; } }
            Action IWebSocketConnection.OnClose { get { return close; } set { close = value; } }
            Action<string> IWebSocketConnection.OnMessage { get { return message; } set { message = value; } }
            void IWebSocketConnection.Send(string text) { Send(text); }

            protected override void OnOpen() { open(); }
            protected override void OnClose(CloseEventArgs e) { close(); }
            protected override void OnMessage(MessageEventArgs e) { if (e.IsText) message(e.Data); }
        }
    }
}
