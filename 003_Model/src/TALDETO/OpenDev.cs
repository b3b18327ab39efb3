/*
 * Describes a reply object. Its Response_AlarmInfoPlate carries info, content and is_pay as
 * strings, plus a list of serial payloads that each give a channel, data text and a separately
 * stored dataLen.
 */
using System.Collections.Generic;

namespace Model.TALDETO
{
    public class OpenDev
    {
        public class SerialDataItem
        {
            public int serialChannel { get; set; }
            public string data { get; set; }
            public int dataLen { get; set; }
        }

        public class Response_AlarmInfoPlate
        {
            public string info { get; set; }
            public string content { get; set; }
            public string is_pay { get; set; }
            public List<SerialDataItem> serialData { get; set; }
        }

        public class Root
        {
            public Response_AlarmInfoPlate Response_AlarmInfoPlate { get; set; }
        }
    }
}
