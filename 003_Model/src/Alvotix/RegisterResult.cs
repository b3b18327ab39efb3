/*
 * Nested shapes for a registration reply. Root bundles a Body with qrcode and token, a cmd string,
 * an errcode, Headers carrying req_id, and OpenSecret. CallBack.Root_Cmd reuses OpenSecret, so
 * changing its fields changes both messages.
 */
namespace Model.Alvotix
{
    public class RegisterResult
    {
        public class Body
        {
            public string qrcode { get; set; }
            public string token { get; set; }
        }

        public class Headers
        {
            public string req_id { get; set; }
        }

        public class OpenSecret
        {
            public string nonce { get; set; }
            public string sign { get; set; }
            public string sn { get; set; }
            public string timestamp { get; set; }
        }

        public class Root
        {
            public Body body { get; set; }
            public string cmd { get; set; }
            public int errcode { get; set; }
            public Headers headers { get; set; }
            public OpenSecret openSecret { get; set; }
        }
    }
}
