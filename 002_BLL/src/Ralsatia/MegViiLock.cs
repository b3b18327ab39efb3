/*
 * Holds process-wide shared state for the WebSocket device handling: a lock object, two flags and
 * dictionaries keyed by session or device serial. Echo reads dicSnComidType with keys shaped as
 * serial-dash-number.
 */
using System;
using System.Collections.Generic;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Net.WebSockets;
using System.Net.Sockets;
using DBUtility;
using Model;
using DAL;

namespace BLL.Ralsatia
{
    public static class MegViiLock
    {
        public static object objLock = new object();
        public static bool Processing = false;
        public static bool hasSend = false;

        /// <summary>
        /// Dictionary&lt;&gt; does not support concurrent writers, so writes from several sessions
        /// need serializing, for example under objLock.
        /// </summary>
        public static Dictionary<string, int> dicRandom = new Dictionary<string, int>();
        public static Dictionary<string, string> dicSeion_Sn = new Dictionary<string, string>();//SESSION对应头柜

        public static Dictionary<string, DateTime> dicSn_PingPong = new Dictionary<string, DateTime>();

        public static Dictionary<string, string> dicSnComidType = new Dictionary<string, string>();//指令对应
        public static Dictionary<string, Model.MegVii.SnComid> dicSnComid = new Dictionary<string, Model.MegVii.SnComid>();//指令对应

    }
}
