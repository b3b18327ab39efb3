/*
 * Reply and request shapes for a health-code lookup service: RetToken for a token reply, RetIDCard
 * for an ID-card lookup, RetJKM for a decoded code, and PostInfo for the request body, all plain
 * property bags.
 */
namespace Model
{
    public class JKM
    {
        #region 获取token
        public class RetToken    
        {
            public int status { get; set; }
            public string token { get; set; }
            public int expire { get; set; }
            public string Msg { get; set; }
        }
        #endregion
        #region 获取用户的身份证
        public class RetIDCard
        {
            public bool success { get; set; }
            public string code { get; set; }
            /// <summary>
            /// Both code (a string) and status (an int) are present, so a caller may need to check
            /// both.
            /// </summary>
            public int status { get; set; }
            public string idcard { get; set; }
            public string Msg { get; set; }

        }
        #endregion
        #region 获取健康码
        public class RetJKM
        {
            public bool success { get; set; }
            public string code { get; set; }
            public int status { get; set; }
            public string name { get; set; }
            /// <summary>
            /// 指示读取的二维码类型： 0-健康码
            /// V 0-健康码
            /// I 0-健康码
            /// A 0-健康码
            /// G 1-行程码
            /// H 2-健康码
            /// M 3-核酸检测
            /// D 8-个人二维码
            /// E 9-企业码
            /// </summary>
            public string QRType { get; set; }
            public string idcard { get; set; }
            public string Msg { get; set; }

        }
        public class PostInfo
        {
            /// <summary>
            /// Newtonsoft.Json reads and writes this property under the JSON name in the attribute
            /// rather than its C# name, so renaming the property leaves the wire field unchanged,
            /// while editing the attribute string changes it.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("e7hrToken")]
            public string daltefenToken { get; set; }
            public string method { get; set; }
            public string authorization { get; set; }
            public string qrstr { get; set; }
            public string idcard { get; set; }
        }
        #endregion
    }
}
