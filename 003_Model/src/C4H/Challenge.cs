/*
 * JSON bodies for a device login exchange: Root carries the challenge, salt and session id from
 * the challenge call, RootLogin is the login request, and RootLoginRet returns the session id.
 * Property names are lowercase with underscores, so a serializer that matches by name maps them to
 * the wire fields exactly as written.
 */
using System;

namespace Model.C4H
{
    public class Challenge
    {
        public class Data
        {
            public String challenge { get; set; }

            public String salt { get; set; }

            public String session_id { get; set; }

            public String svr_sdk_ver { get; set; }
        }
        /// <summary>
        /// 不带data的根类，字段是通通的
        /// </summary>
        public class RootBase
        {
            /// <summary>
            /// code
            /// </summary>
            public int code { get; set; }

            /// <summary>
            /// message
            /// </summary>
            public String message { get; set; }
        }

        /// <summary>
        /// 设备获取挑战的接口的返回值
        /// </summary>
        public class Root
        {
            /// <summary>
            /// code and message repeat the members of RootBase instead of inheriting them, so Root
            /// and RootBase are unrelated types.
            /// </summary>
            public int code { get; set; }

            public Data data { get; set; }

            public String message { get; set; }
        }

        /// <summary>
        /// 登陆的Root
        /// </summary>
        public class RootLogin
        {
            
            public String session_id { get; set; }

            public String username { get; set; }

            public String password { get; set; }
        }

        public class Data_Session
        {
            public String session_id { get; set; }
        }

        public class RootLoginRet
        {
            public int code { get; set; }

            public Data_Session data { get; set; }

            public String message { get; set; }
        }
    }
}
