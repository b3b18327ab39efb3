/*
 * Data shapes for messages that carry service_name, park_id, sign and a nested data object;
 * nothing here computes or checks sign. park_info.Root alone reuses RequestBase by inheritance,
 * while device.Root and upload_pass_info.Root declare the same operate_type, service_name and
 * park_id themselves. park_id is an int in some shapes and a string in others (device_status,
 * out_park, white_vip), so moving a value between them needs a conversion such as 15 to "15".
 * RequestBackBase can only be built through its three-argument constructor.
 */
namespace Model.GarbeNix
{
    /// <summary>
    /// record_id is an int here but a string in upload_pass_info.Data, although both Data shapes
    /// otherwise share channel_name, device_id and channel_id.
    /// </summary>
    public class device
    {
        public class Data
        {
            public string channel_name { get; set; }
            public int record_id { get; set; }
            public string device_id { get; set; }
            public int channel_id { get; set; }
        }

        public class Root
        {
            public int operate_type { get; set; }
            public Data data { get; set; }
            public string service_name { get; set; }
            public int park_id { get; set; }
            public string sign { get; set; }
        }

    }

    /// <summary>
    /// ip is a nested object that is null until set, so reading ip.address on an unfilled Data
    /// throws NullReferenceException. status and time are ints.
    /// </summary>
    public class device_status
    {
        public class Ip
        {
            public string address { get; set; }
            public int port { get; set; }
        }

        public class Data
        {
            public string device_id { get; set; }
            public Ip ip { get; set; }
            public string errmsg { get; set; }
            public int time { get; set; }
            public int status { get; set; }
        }

        public class Root
        {
            public Data data { get; set; }
            public string service_name { get; set; }
            public string park_id { get; set; }
            public string sign { get; set; }
        }

    }

    /// <summary>
    /// latitude and longitude are doubles, while createTime and the other numeric fields are ints.
    /// </summary>
    public class park_info
    {
        public class Data
        {
            public string address { get; set; }
            public string bolinkId { get; set; }
            public int city { get; set; }
            public int cityid { get; set; }
            public string companyName { get; set; }
            public int createTime { get; set; }
            public int duijieCompany { get; set; }
            public int groupid { get; set; }
            public int id { get; set; }
            public double latitude { get; set; }
            public double longitude { get; set; }
            public int manuFacturer { get; set; }
            public string mobile { get; set; }
            public int parkingTotal { get; set; }
            public int payCompany { get; set; }
            public int sourceType { get; set; }
            public int state { get; set; }
            public string ukey { get; set; }
        }

        /// <summary>
        /// Gets operate_type, service_name and park_id from RequestBase and adds data and sign, so
        /// its park_id starts at 0 through the base constructor.
        /// </summary>
        public class Root : RequestBase
        {
            public Data data { get; set; }
            public string sign { get; set; }
        }
    }

    public class RequestBase
    {
        public int operate_type { get; set; }
        public string service_name { get; set; }

        /// <summary>
        /// Sets park_id to 0, the same value an int gets by default, so a new request reads 0 until
        /// the caller assigns the park.
        /// </summary>
        public RequestBase()
        {
            this.park_id = 0;
        }
        public int park_id { get; set; }
    }

    public class RequestBackBase
    {
        /// <summary>
        /// The only constructor, so an instance cannot be created without supplying park_id, state
        /// and errmsg together.
        /// </summary>
        public RequestBackBase(int park_id, int state, string errmsg)
        {
            this.park_id = park_id;
            this.state = state;
            this.errmsg = errmsg;
        }

        public int park_id { get; set; }
        public int state { get; set; }
        public string errmsg { get; set; }
    }

    /// <summary>
    /// Adds pass_type to the device data fields and holds record_id as a string, so copying a
    /// device.Data record_id across needs ToString().
    /// </summary>
    public class upload_pass_info
    {
        public class Data
        {
            public string channel_name { get; set; }
            public string record_id { get; set; }
            public string device_id { get; set; }
            public int channel_id { get; set; }
            public int pass_type { get; set; }
        }

        public class Root
        {
            public int operate_type { get; set; }
            public Data data { get; set; }
            public string service_name { get; set; }
            public int park_id { get; set; }
            public string sign { get; set; }
        }

    }

    /// <summary>
    /// in_time, out_time and duration are ints, while total and amount_receivable are strings, so
    /// sums need parsing first. out_time and out_channel_id also exist here and read 0 or null when
    /// a message leaves them unset.
    /// </summary>
    public class in_park
    {
        public class Data
        {
            public string uid { get; set; }
            public int in_time { get; set; }
            public int empty_plot { get; set; }
            public string in_channel_id { get; set; }
            public string out_channel_id { get; set; }
            public string order_id { get; set; }
            public string car_number { get; set; }
            public string pic_addr { get; set; }
            public string auth_code { get; set; }
            public string freereasons { get; set; }
            public string c_type { get; set; }
            public int duration { get; set; }
            public string total { get; set; }
            public int out_time { get; set; }
            public string car_type { get; set; }
            public string source { get; set; }
            public int force_update { get; set; }
            public string amount_receivable { get; set; }
            public int flag { get; set; }
            public string reduction_rules { get; set; }
            public int charge_status { get; set; }
        }

        public class Root
        {
            public string service_name { get; set; }
            public string sign { get; set; }
            public int park_id { get; set; }
            public Data data { get; set; }
        }
    }

    /// <summary>
    /// Data holds every in_park field except source and force_update, and adds out_uid,
    /// out_operator_name, cash_pay, pay_type and electronic_pay, all strings. Root holds park_id as
    /// a string, unlike in_park.Root.
    /// </summary>
    public class out_park
    {
        public class Data
        {
            public string out_uid { get; set; }
            public string uid { get; set; }
            public string out_operator_name { get; set; }
            public string cash_pay { get; set; }
            public string pay_type { get; set; }
            public string electronic_pay { get; set; }
            public int in_time { get; set; }
            public int empty_plot { get; set; }
            public string in_channel_id { get; set; }
            public string out_channel_id { get; set; }
            public string order_id { get; set; }
            public string car_number { get; set; }
            public string pic_addr { get; set; }
            public string auth_code { get; set; }
            public string freereasons { get; set; }
            public string c_type { get; set; }
            public int duration { get; set; }
            public string total { get; set; }
            public int out_time { get; set; }
            public string car_type { get; set; }
            public string amount_receivable { get; set; }
            public int flag { get; set; }
            public string reduction_rules { get; set; }
            public int charge_status { get; set; }
        }

        public class Root
        {
            public string service_name { get; set; }
            public string sign { get; set; }
            public string park_id { get; set; }
            public Data data { get; set; }
        }
    }

    /// <summary>
    /// b_time and e_time are long, unlike the int in_time and out_time of in_park and out_park.
    /// operate_type sits inside data here rather than on Root.
    /// </summary>
    public class white_vip
    {
        public class Data
        {
            public int operate_type { get; set; }
            public string card_id { get; set; }
            public string car_number { get; set; }
            public string user_name { get; set; }
            public string mobile { get; set; }
            public string car_location { get; set; }
            public int end_type { get; set; }
            public long b_time { get; set; }
            public long e_time { get; set; }
            public string auth_pass_id { get; set; }
        }

        public class Root
        {
            public string service_name { get; set; }
            public string sign { get; set; }
            public string park_id { get; set; }
            public Data data { get; set; }
        }

    }
}
