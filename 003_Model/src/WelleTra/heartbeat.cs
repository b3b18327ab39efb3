/*
 * Defines message shapes for a device heartbeat exchange. heartbeat carries device identity
 * fields, counts as strings and a list of Records. heartbeat_ret is the base reply with api, time,
 * noncestr, interval, model, sign and transaction_id. Each reply subclass adds one payload, such
 * as processed record ids, device parameters with payment settings, an upgrade url, or whitelist
 * entries to add or delete. heartbeat_EmptyBack is a separate shape with string records and result
 * fields. SysParam stores a typed parameter row, and ParaNames holds fixed parameter-name strings.
 */
using System.Collections.Generic;

namespace Model.WelleTra
{
    /// <summary>
    /// One entry in heartbeat.records, with types mixed by field: times are long, consume_money is
    /// decimal, and several amounts are strings.
    /// </summary>
    public class Records
    {
        public string account_id { get; set; }
        public string base64 { get; set; }
        public int consume_mode { get; set; }
        /// <summary>
        /// consume_money is decimal, but discount_money and admin_recharge are strings that must be
        /// parsed before any arithmetic.
        /// </summary>
        public decimal consume_money { get; set; }
        public string discount_money { get; set; }
        public string admin_recharge { get; set; }
        public string emp_id { get; set; }
        /// <summary>
        /// start_time and end_time are long, so values above int's 2,147,483,647 limit fit without
        /// overflow.
        /// </summary>
        public long end_time { get; set; }
        public int id { get; set; }
        public string like_id { get; set; }
        public int order_type { get; set; }
        public string out_trade_id { get; set; }
        public string pay_mode { get; set; }
        public string result_code { get; set; }
        public string sign { get; set; }
        public long start_time { get; set; }
        public string ver { get; set; }
        public string attime { get; set; }
        /// <summary>
        /// 钱包消费方式
        /// </summary>
        public int wallet_consume_mode { get; set; }
    }

    public class heartbeat
    {
        public string build_time { get; set; }
        public int consume_finish_voice_type { get; set; }
        public string customer { get; set; }
        public string dev_id { get; set; }
        /// <summary>
        /// faceCount, personCount and total are strings, not numbers, so they need parsing to be
        /// compared or summed.
        /// </summary>
        public string faceCount { get; set; }
        public string fireware { get; set; }
        public string ip { get; set; }
        public string mac { get; set; }
        public string model { get; set; }
        public string noncestr { get; set; }
        public string personCount { get; set; }
        /// <summary>
        /// The list is null until assigned, so a heartbeat without records needs a null check
        /// before iterating.
        /// </summary>
        public List<Records> records { get; set; }
        public string serialno { get; set; }
        public string sign { get; set; }
        public string time { get; set; }
        public string total { get; set; }
        public string transaction_id { get; set; }
        public string version { get; set; }
        /// <summary>
        /// 钱包消费方式
        /// </summary>
        public string wallet_consume_mode { get; set; }
    }

    /// <summary>
    /// A standalone reply, not derived from heartbeat_ret. Its interval and time are long, records
    /// is a list of strings, and it adds result_code and result_msg.
    /// </summary>
    public class heartbeat_EmptyBack
    {
        public string transaction_id { get; set; }
        public string api { get; set; }
        public List<string> records { get; set; }
        public long interval { get; set; }

        public string result_code { get; set; }
        public string noncestr { get; set; }
        public long time { get; set; }
        public string sign { get; set; }
        public string result_msg { get; set; }
    }
    /// <summary>
    /// Base reply shared by the devpara, records, upgrade, addperson and delperson replies. Its
    /// interval and model are ints here.
    /// </summary>
    public class heartbeat_ret
    {
        public string api { get; set; }
        public long time { get; set; }
        public string noncestr { get; set; }
        public int interval { get; set; }
        public int model { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
    }
    public class heartbeat_records
    {
        public int id { get; set; }
    }
    /// <summary>
    /// Adds setmname and a list of heartbeat_records, each holding only an int id, unlike the
    /// string list in heartbeat_EmptyBack.
    /// </summary>
    public class heartbeat_records_ret : heartbeat_ret
    {
        public string setmname { get; set; }
        public List<heartbeat_records> records { get; set; }
    }

    /// <summary>
    /// Every member is a string, including zfb_stop and zfb_mode, so flag values are compared as
    /// text.
    /// </summary>
    public class zfbPara
    {
        public string zfb_app_id { get; set; }
        public string zfb_sys_service_provider_id { get; set; }
        public string zfb_rsa_private_key { get; set; }
        public string zfb_stop { get; set; }
        public string zfb_mode { get; set; }
        public string param_id { get; set; }
    }
    /// <summary>
    /// Mirrors zfbPara with string-only members and its own param_id.
    /// </summary>
    public class weixinPara
    {
        public string wx_appid { get; set; }
        public string wx_mch_id { get; set; }
        public string wx_sub_mch_id { get; set; }
        public string wx_key { get; set; }
        public string wx_stop { get; set; }
        public string wx_mode { get; set; }
        public string param_id { get; set; }
    }
    /// <summary>
    /// Generic key/value entry with three typed extras: value2 is a bool, value3 an int and value4
    /// a decimal. A constructor that takes no value for an extra fills it with a fixed default:
    /// false for value2 and -1 for value3 and value4.
    /// </summary>
    public class devPara
    {
        /// <summary>
        /// Plain key/value form. value2 becomes false, and value3 and value4 both become -1.
        /// </summary>
        public devPara(string _key, string _value, string _param_id)
        {
            key = _key;
            value = _value;
            value2 = false;
            value3 = -1;
            value4 = -1;
            param_id = _param_id;
        }
        /// <summary>
        /// Full form. C# picks the overload by its argument list, so (1, "k", "v", true, 5, 2.5m,
        /// "p") binds here and sets value4 to 2.5. An int in that slot also binds here by implicit
        /// conversion to decimal.
        /// </summary>
        public devPara(int _valueNum, string _key, string _value, bool _value2, int _value3, decimal _value4, string _param_id)
        {
            key = _key;
            value = _value;
            value2 = _value2;
            value3 = _value3;
            value4 = _value4;
            param_id = _param_id;
        }
        /// <summary>
        /// (1, "k", "v", true, 5, "p") binds here, setting value3 to 5 and leaving value4 at -1.
        /// </summary>
        public devPara(int _valueNum, string _key, string _value, bool _value2, int _value3, string _param_id)
        {
            key = _key;
            value = _value;
            value2 = _value2;
            value3 = _value3;
            value4 = -1;
            param_id = _param_id;
        }
        /// <summary>
        /// Bool-only form, with value3 and value4 both -1.
        /// </summary>
        public devPara(int _valueNum, string _key, string _value, bool _value2, string _param_id)
        {
            key = _key;
            value = _value;
            value2 = _value2;
            value3 = -1;
            value4 = -1;
            param_id = _param_id;
        }
        public string key { get; set; }
        public string value { get; set; }
        public bool value2 { get; set; }
        public int value3 { get; set; }
        public decimal value4 { get; set; }
        public string param_id { get; set; }
    }
    /// <summary>
    /// Time-period entry for heartbeat_devpara_ret.time_period.
    /// </summary>
    public class timePara
    {
        /// <summary>
        /// Copies id into both id and param_id, and fixes tmrtype and mark to "0". For example, id
        /// "7" yields id "7" and param_id "7", whatever the other arguments are.
        /// </summary>
        public timePara(string id, string start_time, string end_time, string use_mode, int level, int maxcount, int fixmoney, int consume_type)
        {
            this.id = id;
            this.param_id = id;
            this.start_time = start_time;
            this.end_time = end_time;
            this.use_mode = use_mode;
            this.tmrtype = "0";
            this.level = level;
            this.maxcount = maxcount;
            this.fixmoney = fixmoney;
            this.consume_type = consume_type;
            this.mark = "0";
        }
        public string id { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string use_mode { get; set; }
        public string tmrtype { get; set; }
        public string mark { get; set; }
        public int level { get; set; }
        public int maxcount { get; set; }
        /// <summary>
        /// fixmoney is an int here, while cyFaceFeeRule.fix_money is decimal. Casting 2.5m to int
        /// gives 2, so the fraction is lost.
        /// </summary>
        public int fixmoney { get; set; }
        public int consume_type { get; set; }
        public string param_id { get; set; }
    }
    public class empType
    {
        /// <summary>
        /// Stores level_id and max_consume as given, with no bounds check.
        /// </summary>
        public empType(int level_id, int max_consume)
        {

            this.level_id = level_id;
            this.max_consume = max_consume;
        }
        public int level_id { get; set; }
        public int max_consume { get; set; }
    }
    /// <summary>
    /// Device-parameter reply that extends heartbeat_ret with both payment blocks and three lists.
    /// Each list is null until assigned.
    /// </summary>
    public class heartbeat_devpara_ret : heartbeat_ret
    {
        public zfbPara zfb { get; set; }
        public weixinPara weixin { get; set; }
        public List<devPara> dev_set { get; set; }
        public List<timePara> time_period { get; set; }
        public List<empType> emp_type { get; set; }
    }
    /// <summary>
    /// Upgrade reply that adds a url plus result_code and result_msg strings.
    /// </summary>
    public class heartbeat_upgrade_ret : heartbeat_ret
    {
        public string url { get; set; }
        public string result_code { get; set; }
        public string result_msg { get; set; }
    }
    public class Whitelist_Delete
    {
        /// <summary>
        /// Copies the four arguments unchanged. only_del_photo is a string, so callers pass its
        /// flag as text.
        /// </summary>
        public Whitelist_Delete(string rec_id, string emp_id, string account_id, string only_del_photo)
        {
            this.rec_id = rec_id;
            this.emp_id = emp_id;
            this.account_id = account_id;
            this.only_del_photo = only_del_photo;
        }
        public string rec_id { get; set; }
        public string emp_id { get; set; }
        public string account_id { get; set; }
        public string only_del_photo { get; set; }

    }
    public class heartbeat_delperson_ret : heartbeat_ret
    {
        public List<Whitelist_Delete> whitelist { get; set; }
    }
    /// <summary>
    /// Every member is a string, including dates, level_id, state and retain_photo, so values reach
    /// the reply exactly as written by the caller.
    /// </summary>
    public class Whitelist
    {
        public string rec_id { get; set; }
        public string account_id { get; set; }
        public string emp_id { get; set; }
        public string emp_fname { get; set; }
        public string depart_name { get; set; }
        public string job_name { get; set; }
        public string tel { get; set; }
        public string sex { get; set; }
        public string birth_date { get; set; }
        public string valid_date { get; set; }
        public string level_id { get; set; }
        public string card_sn { get; set; }
        public string door_right { get; set; }
        public string url { get; set; }
        public string groups { get; set; }
        public string access_pwd { get; set; }
        public string state { get; set; }
        public string twins { get; set; }
        public string retain_photo { get; set; }

    }
    public class heartbeat_addperson_ret : heartbeat_ret
    {
        public List<Whitelist> whitelist { get; set; }
    }
    /// <summary>
    /// 系统参数
    /// </summary>
    public class SysParam
    {
        public SysParam()
        { }
        /// <summary>
        /// SysParam keeps its type as the int _systype. TypeEnum below is only a typed view of that
        /// same value.
        /// </summary>
        private int _systype;
        private string _paraname;
        private string _paravalue;
        private string _paravaluenew;
        private string _reserver;
        public int SysType
        {
            set { _systype = value; }
            get { return _systype; }
        }
        /// <summary>
        /// The getter casts SysType to SysParamType and the setter stores the enum's int, so both
        /// properties always agree. An int with no matching enum member still casts without error
        /// and reads back as that number.
        /// </summary>
        public SysParamType TypeEnum
        {
            set
            {
                SysType = (int)value;
            }
            get
            {
                return (SysParamType)SysType;
            }
        }
        public string ParaName
        {
            set { _paraname = value; }
            get { return _paraname; }
        }
        public string ParaValue
        {
            set { _paravalue = value; }
            get { return _paravalue; }
        }
        /// <summary>
        /// ParaValueNew sits beside ParaValue as a second independent string, and setting one does
        /// not touch the other.
        /// </summary>
        public string ParaValueNew
        {
            set { _paravaluenew = value; }
            get { return _paravaluenew; }
        }
        public string Reserver
        {
            set { _reserver = value; }
            get { return _reserver; }
        }

    }
    /// <summary>
    /// 区分参数类型 INT 值为类型
    /// </summary>
    public struct ParaNames
    {
        #region 支付宝
        /// <summary>
        /// Each static readonly string holds text identical to its own field name, for example
        /// Cy_wx_key holds "Cy_wx_key". Being static readonly rather than const, the values are
        /// read at run time, not copied into callers at compile time.
        /// </summary>
        public static readonly string Cy_zfb_app_id = "Cy_zfb_app_id";
        public static readonly string Cy_zfb_sys_service_provider_id = "Cy_zfb_sys_service_provider_id";
        public static readonly string Cy_zfb_rsa_private_key = "Cy_zfb_rsa_private_key";
        public static readonly string Cy_zfb_stop = "Cy_zfb_stop";
        public static readonly string Cy_zfb_mode = "Cy_zfb_mode";
        #endregion

        #region 微信
        /// <summary>
        /// The wx group follows the same rule, with six names against five in the zfb group.
        /// </summary>
        public static readonly string Cy_wx_appid = "Cy_wx_appid";
        public static readonly string Cy_wx_mch_id = "Cy_wx_mch_id";
        public static readonly string Cy_wx_sub_mch_id = "Cy_wx_sub_mch_id";
        public static readonly string Cy_wx_key = "Cy_wx_key";
        public static readonly string Cy_wx_stop = "Cy_wx_stop";
        public static readonly string Cy_wx_mode = "Cy_wx_mode";
        #endregion
    }
}
