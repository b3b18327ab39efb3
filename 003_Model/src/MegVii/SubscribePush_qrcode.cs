/*
 * Reply shape for a QR-code check. Root carries a code, a message and Data, whose Display holds
 * the person's name, image, code and audio text. Auth, with authType and authInfo, sits beside
 * them and is not part of Root.
 */
using Newtonsoft.Json;

namespace Model.MegVii
{
    public class SubscribePush_Qrcode
    {
        public class Display
        {
            public string personName { get; set; }
            public string personImage { get; set; }
            public string personCode { get; set; }
            public string audio { get; set; }
        }
        public class Auth
        {
            public int authType { get; set; }

            public string authInfo { get; set; }
        }
        public class Data
        {
            public Display display { get; set; }
        }
        public class Root
        {
            public int code { get; set; }
            public string message { get; set; }
            public Data data { get; set; }
        }
    }
}
