namespace Model.Alvotix
{
    public  class CallBack
    {
        /// <summary>
        /// req_id must equal the value the terminal sent, or the reply cannot be matched to its
        /// event.
        /// </summary>
        public class Headers
        {
            /// <summary>
            /// 事件ID，用于生成响应，需与接入方上送一致
            /// </summary>
            public string req_id { get; set; } //事件ID
        }

        public class Body
        {
            public string token { get; set; }
        }

        public class Body_qrcode
        {
            /// <summary>
            /// Defaults deny access: isOpenRelay "0" keeps the gate shut until a handler sets "1".
            /// The flag goes out as a string, not a number.
            /// </summary>
            public Body_qrcode()
            {
                isOpenRelay = "0";
                ttsModContent = "默认无权限";
                displayModContent = "默认无权限";
            }
            /// <summary>
            /// 是否开闸  0：不开闸   1：开闸
            /// </summary>
            public string isOpenRelay { get; set; }
            /// <summary>
            /// 语音文案  开闸生效
            /// </summary>
            public string ttsModContent{ get; set; }
            /// <summary>
            /// 屏幕文案  只支持纯文本
            /// </summary>
            public string displayModContent { get; set; }
        }

        /// <summary>
        /// headers and body are created up front, so a handler can set headers.req_id and
        /// body.token without a null check. An errcode of 0 means success; failures use the EnuCode
        /// values 600001 to 600005.
        /// </summary>
        public class Root
        {
            public Root()
            {
                headers = new Headers();
                body = new Body();
            }
            public Headers headers { get; set; }
            public Body body { get; set; }
            /// <summary>
            /// 响应码
            /// </summary>
            public int errcode { get; set; }
            /// <summary>
            /// 响应错误原因
            /// </summary>
            public string errmsg { get; set; }
        }

        /// <summary>
        /// Same reply shape as Root but with no body, for replies that carry only a code and
        /// message.
        /// </summary>
        public class Root_Header
        {
            public Root_Header()
            {
                headers = new Headers();
            }
            public Headers headers { get; set; }
            /// <summary>
            /// 响应码
            /// </summary>
            public int errcode { get; set; }
            /// <summary>
            /// 响应错误原因
            /// </summary>
            public string errmsg { get; set; }
        }

        /// <summary>
        /// openSecret uses the RegisterResult.OpenSecret type, so its nonce, sign, sn and timestamp
        /// keys stay identical to the registration message.
        /// </summary>
        public class Root_Cmd
        {
            public Root_Cmd()
            {
                headers = new Headers();
                openSecret = new  RegisterResult.OpenSecret();
            }
            public Headers headers { get; set; }
            public RegisterResult.OpenSecret openSecret { get; set; }
            public string cmd { get; set; }
        }

        /// <summary>
        /// A new instance already denies access, because Body_qrcode's constructor sets the
        /// no-relay defaults.
        /// </summary>
        public class Root_Qrcode
        {
            public Root_Qrcode()
            {
                headers = new Headers();
                body = new Body_qrcode();
            }
            public Body_qrcode body { get; set; }
            public Headers headers { get; set; }
            /// <summary>
            /// 响应码
            /// </summary>
            public int errcode { get; set; }
            /// <summary>
            /// 响应错误原因
            /// </summary>
            public string errmsg { get; set; }
        }

        /// <summary>
        /// 响应码
        /// </summary>
        public enum EnuCode
        {
            /// <summary>
            /// 成功
            /// </summary>
            ok = 0,
            /// <summary>
            /// 设备未注册
            /// </summary>
            设备未注册 = 600001,
            /// <summary>
            /// token无效
            /// </summary>
            token无效 = 600002,
            /// <summary>
            /// 订阅失败
            /// </summary>
            订阅失败 = 600003,
            /// <summary>
            /// sign无效
            /// </summary>
            sign无效 = 600004,
            /// <summary>
            /// 二维码无效或失效
            /// </summary>
            二维码无效或失效 = 600005,
            // Sent by name as errmsg (errcode is set apart), so each keeps a value of its own.
            BUSINESS_NOT_REGISTERED,
            token_err,
            sign_err,
            pass_err
        }
    }
}
