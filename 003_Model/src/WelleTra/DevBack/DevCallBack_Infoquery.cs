/*
 * Three device query shapes. DevCallBack_Infoquery holds the device fields plus one nested
 * Params_Infoquery. DevCallBack_InfoqueryType keeps only api and serialno, a subset of the fuller
 * shape.
 */
namespace Model.WelleTra.DevBack
{
    public class Params_Infoquery
    {
        /// <summary>
        /// amount is a string, not a number, so any arithmetic needs a parse first.
        /// </summary>
        public string amount { get; set; }
        public int consume_mode { get; set; }
        public string pay_code { get; set; }
        public int pay_mode { get; set; }
        public int psd_state { get; set; }
        public string query_mode { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// sign_time is a long, like time in DevCallBack_Infoquery.
        /// </summary>
        public long sign_time { get; set; }
        public string trade_id { get; set; }
        /// <summary>
        /// 只有当（pay_mode == 3 || pay_mode == 4）才有值
        /// </summary>
        public string like_id { get; set; }
    }

    public class DevCallBack_Infoquery
    {
        public string api { get; set; }
        public string build_time { get; set; }
        public int consume_finish_voice_type { get; set; }
        public string customer { get; set; }
        public string dev_id { get; set; }
        public string fireware { get; set; }
        public string ip { get; set; }
        public string mac { get; set; }
        public string model { get; set; }
        public string noncestr { get; set; }
        /// <summary>
        /// The @ prefix lets the property use the C# keyword params as its name.
        /// </summary>
        public Params_Infoquery @params { get; set; }
        public string serialno { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// long here, but a string in DevCallBack.
        /// </summary>
        public long time { get; set; }
        public string transaction_id { get; set; }
        public string version { get; set; }
        /// <summary>
        /// An int here, but a string in DevCallBack.
        /// </summary>
        public int wallet_consume_mode { get; set; }

    }

    public class DevCallBack_InfoqueryType
    {
        public string api { get; set; }
        public string serialno { get; set; }
    }

}
