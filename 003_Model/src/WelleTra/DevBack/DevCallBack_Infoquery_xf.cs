/*
 * Reply shape with three typed lists. result holds account and integer balance pairs, msg holds
 * text lines, and detail holds integer amount and menu pairs. Unlike the replies in
 * DevCallBack_Infoquery_sumonline, interval is an int here, and query_code appears only here.
 */
using System.Collections.Generic;

namespace Model.WelleTra.DevBack
{
    public class Result_xf
    {
        public string account_id { get; set; }
        /// <summary>
        /// balance is an int, like amount in Result_xf_dc, so fractional values cannot be held.
        /// </summary>
        public int balance { get; set; }
    }

    public class Result_xf_dc
    {
        public int amount { get; set; }
        public string menu { get; set; }
    }

    public class Msg_xf
    {
        public string line { get; set; }
    }

    public class DevCallBack_Infoquery_xf
    {
        public string api { get; set; }
        public int query_code { get; set; }
        public int interval { get; set; }
        public string result_code { get; set; }
        public long time { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        public string result_msg { get; set; }
        public string noncestr { get; set; }
        public List<Result_xf> result { get; set; }
        public string tts { get; set; }
        public List<Msg_xf> msg { get; set; }
        /// <summary>
        /// Like result and msg, detail starts null when not supplied.
        /// </summary>
        public List<Result_xf_dc> detail { get; set; }
    }
}
