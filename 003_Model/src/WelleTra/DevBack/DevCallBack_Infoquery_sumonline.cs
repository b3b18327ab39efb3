/*
 * Reply shapes. DevCallBack_Infoquery_sumonline holds result and msg as plain string lists.
 * DevCallBack_Infoquery_xfkk holds them as lists of Result_xfkk and Msg_xfkk objects. The
 * remaining fields share names and types, except url, which only the first shape has.
 */
using System.Collections.Generic;

namespace Model.WelleTra.DevBack
{
    public class DevCallBack_Infoquery_sumonline
    {
        public string api { get; set; }
        public string interval { get; set; }
        /// <summary>
        /// result_code is a string in both replies, while Whitelist uses an int of the same name.
        /// </summary>
        public string result_code { get; set; }
        public string noncestr { get; set; }
        /// <summary>
        /// Both lists start null when the reply omits them.
        /// </summary>
        public List<string> result { get; set; }
        public long time { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        public string result_msg { get; set; }
        public string tts { get; set; }
        public List<string> msg { get; set; }
        public string url { get; set; }
    }
    
    public class Result_xfkk
    {
        public string account_id { get; set; }
        public string emp_id { get; set; }
        public string emp_fname { get; set; }
        /// <summary>
        /// consume_money is an int, so only whole numbers can be held.
        /// </summary>
        public int consume_money { get; set; }
        public string trade_id { get; set; }
        public string sign { get; set; }
    }
    /// <summary>
    /// Wraps a single line string, as an object in place of the plain strings used in msg above.
    /// </summary>
    public class Msg_xfkk
    {
        public string line { get; set; }
    }

    public class DevCallBack_Infoquery_xfkk
    {
        public string api { get; set; }
        public string interval { get; set; }
        public string noncestr { get; set; }
        public long time { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        public string result_code { get; set; }
        public string result_msg { get; set; }
        public List<Result_xfkk> result { get; set; }
        public string tts { get; set; }
        public List<Msg_xfkk> msg { get; set; }
    }
    
}
