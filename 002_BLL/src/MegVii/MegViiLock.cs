/*
 * Holds static state shared by device connection handling: a lock object, two flags, and
 * dictionaries from connection id to serial number, serial to a random number, serial to last
 * heartbeat time, and serial to command type.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Net.Sockets;
using Model.MegVii;
using Newtonsoft.Json;

namespace BLL.MegVii
{
    public static class MegViiLock
    {
        public static object objLock = new object();

        public static bool Processing = false;

        public static bool hasSend = false;

        public static Dictionary<string, int> dicRandom = new Dictionary<string, int>();//序列号——随机数
        /// <summary>
        /// 连接标识,序列号
        /// </summary>
        public static Dictionary<string, string> dicSeion_Sn = new Dictionary<string, string>();//连接标识,序列号
        public static Dictionary<string, DateTime> dicSn_PingPong = new Dictionary<string, DateTime>();//设备序列号心跳时间
        public static Dictionary<string, string> dicSnComidType = new Dictionary<string, string>();//发送命令时的类型,和发送的命令最后一个值放在一起了
        public static Dictionary<string, SnComid> dicSnComid = new Dictionary<string, SnComid>();//发送命令时的类型
    }
}
