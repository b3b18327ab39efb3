/*
 * Holds one settings record made of int timeouts and limits, bool enable flags, restart settings,
 * and four indexed continuous-consumption slots. It also stores group strings and deletion fields.
 * Most members pair a private field with a pass-through property. Deleted, DeleteDate,
 * consume_type and fix_money are auto-properties instead. No setter validates or converts, so
 * every unit and range is decided by the code that fills and reads the object. The class carries
 * no [Serializable] attribute and is not partial.
 */
using System;

namespace Model.WelleTra
{
    public class cyFaceFeeRule
    {
        private int _id;
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }

        /// <summary>
        /// disp_holding is an int, not a bool, so callers compare it against numbers rather than
        /// true or false.
        /// </summary>
        private int _disp_holding;
        public int disp_holding
        {
            set { _disp_holding = value; }
            get { return _disp_holding; }
        }

        /// <summary>
        /// Stored as a bare int with no unit attached here, and likewise for qrcode_passtime below.
        /// </summary>
        private int _repeat_face_time;
        public int repeat_face_time
        {
            set { _repeat_face_time = value; }
            get { return _repeat_face_time; }
        }

        /// <summary>
        /// same_card and free_card are ints like disp_holding, and nothing here limits them to 0 or
        /// 1.
        /// </summary>
        private int _same_card;
        public int same_card
        {
            set { _same_card = value; }
            get { return _same_card; }
        }

        private int _free_card;
        public int free_card
        {
            set { _free_card = value; }
            get { return _free_card; }
        }

        /// <summary>
        /// This int is separate from the bool flags qrcode_switch and qr_code_pass further down.
        /// Setting one does not change the others.
        /// </summary>
        private int _qrcode_passtime;
        public int qrcode_passtime
        {
            set { _qrcode_passtime = value; }
            get { return _qrcode_passtime; }
        }

        /// <summary>
        /// admin_id and admin_card are strings, so leading zeros in ids or card numbers are kept.
        /// </summary>
        private string _admin_id;
        public string admin_id
        {
            set { _admin_id = value; }
            get { return _admin_id; }
        }

        private string _admin_card;
        public string admin_card
        {
            set { _admin_card = value; }
            get { return _admin_card; }
        }

        /// <summary>
        /// Every bool flag in this class, including the *_enable ones, reads false on a new
        /// instance until it is set.
        /// </summary>
        private bool _off_line_consum_enable;
        public bool off_line_consum_enable
        {
            set { _off_line_consum_enable = value; }
            get { return _off_line_consum_enable; }
        }

        private bool _face_pay_enable;
        public bool face_pay_enable
        {
            set { _face_pay_enable = value; }
            get { return _face_pay_enable; }
        }

        private bool _cloud_card_enable;
        public bool cloud_card_enable
        {
            set { _cloud_card_enable = value; }
            get { return _cloud_card_enable; }
        }

        private bool _card_enable;
        public bool card_enable
        {
            set { _card_enable = value; }
            get { return _card_enable; }
        }

        private bool _wx_enable;
        public bool wx_enable
        {
            set { _wx_enable = value; }
            get { return _wx_enable; }
        }

        private string _name;
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        private bool _zfb_enable;
        public bool zfb_enable
        {
            set { _zfb_enable = value; }
            get { return _zfb_enable; }
        }

        /// <summary>
        /// Unlike the neighbouring *_enable members, this one is an int, so code testing it must
        /// compare numbers.
        /// </summary>
        private int _enable_consume_password;
        public int enable_consume_password
        {
            set { _enable_consume_password = value; }
            get { return _enable_consume_password; }
        }

        /// <summary>
        /// restart_type is a bool while restart_time is a free string. The time's text format is
        /// whatever the writer uses.
        /// </summary>
        private bool _restart_type;
        public bool restart_type
        {
            set { _restart_type = value; }
            get { return _restart_type; }
        }

        private string _restart_time;
        public string restart_time
        {
            set { _restart_time = value; }
            get { return _restart_time; }
        }

        /// <summary>
        /// An int with no unit or bound enforced here.
        /// </summary>
        private int _realtime_to_offline_out_time;
        /// <summary>
        /// 实时转脱机超时时间
        /// </summary>
        public int realtime_to_offline_out_time
        {
            set { _realtime_to_offline_out_time = value; }
            get { return _realtime_to_offline_out_time; }
        }

        /// <summary>
        /// An int timeout like the one above, with 0 on a fresh instance.
        /// </summary>
        private int _consume_communication_out_time;
        public int consume_communication_out_time
        {
            set { _consume_communication_out_time = value; }
            get { return _consume_communication_out_time; }
        }

        /// <summary>
        /// Decimal, so fractional values keep exact base-ten digits instead of binary
        /// floating-point rounding.
        /// </summary>
        private decimal _cosine_default;
        public decimal cosine_default
        {
            set { _cosine_default = value; }
            get { return _cosine_default; }
        }

        private bool _live_test;
        public bool live_test
        {
            set { _live_test = value; }
            get { return _live_test; }
        }

        /// <summary>
        /// sys_dormancy_time and depth_perception are plain ints with no range check.
        /// </summary>
        private int _sys_dormancy_time;
        public int sys_dormancy_time
        {
            set { _sys_dormancy_time = value; }
            get { return _sys_dormancy_time; }
        }

        private int _depth_perception;
        public int depth_perception
        {
            set { _depth_perception = value; }
            get { return _depth_perception; }
        }

        /// <summary>
        /// Decimal, matching the other money-like members such as per_maxconsume and fix_money.
        /// </summary>
        private decimal _device_total_offline_consumemoney;
        public decimal device_total_offline_consumemoney
        {
            set { _device_total_offline_consumemoney = value; }
            get { return _device_total_offline_consumemoney; }
        }

        /// <summary>
        /// title and Name are separate strings, and neither is derived from the other.
        /// </summary>
        private string _title;
        public string title
        {
            set { _title = value; }
            get { return _title; }
        }

        private bool _qrcode_switch;
        public bool qrcode_switch
        {
            set { _qrcode_switch = value; }
            get { return _qrcode_switch; }
        }

        /// <summary>
        /// Another bool flag, independent of live_test above.
        /// </summary>
        private bool _pot_test;
        public bool pot_test
        {
            set { _pot_test = value; }
            get { return _pot_test; }
        }

        private bool _qr_code_pass;
        public bool qr_code_pass
        {
            set { _qr_code_pass = value; }
            get { return _qr_code_pass; }
        }

        /// <summary>
        /// CCLimit1–4, CCDE1–4 and CCXFTye1–4 form four parallel slots, and slot N's time point,
        /// tolerance and type share index N. Nothing here requires a slot to be filled as a whole.
        /// A slot with only CCLimit2 set still reads 0 for CCDE2 and CCXFTye2.
        /// </summary>
        private int _cclimit1;
        /// <summary>
        /// 连续消费开始计算时间点1
        /// </summary>
        public int CCLimit1
        {
            set { _cclimit1 = value; }
            get { return _cclimit1; }
        }

        private int _cclimit2;
        /// <summary>
        /// 连续消费开始计算时间点2
        /// </summary>
        public int CCLimit2
        {
            set { _cclimit2 = value; }
            get { return _cclimit2; }
        }

        private int _cclimit3;
        /// <summary>
        /// 连续消费开始计算时间点3
        /// </summary>
        public int CCLimit3
        {
            set { _cclimit3 = value; }
            get { return _cclimit3; }
        }

        private int _cclimit4;
        /// <summary>
        /// 连续消费开始计算时间点4
        /// </summary>
        public int CCLimit4
        {
            set { _cclimit4 = value; }
            get { return _cclimit4; }
        }

        /// <summary>
        /// Each tolerance is decimal while its matching time point is int, so a tolerance can hold
        /// a fraction such as 0.5 that the time point cannot.
        /// </summary>
        private decimal _ccde1;
        /// <summary>
        /// 连续消费时间点1允许误差
        /// </summary>
        public decimal CCDE1
        {
            set { _ccde1 = value; }
            get { return _ccde1; }
        }

        private decimal _ccde2;
        /// <summary>
        /// 连续消费时间点2允许误差
        /// </summary>
        public decimal CCDE2
        {
            set { _ccde2 = value; }
            get { return _ccde2; }
        }

        private decimal _ccde3;
        /// <summary>
        /// 连续消费时间点3允许误差
        /// </summary>
        public decimal CCDE3
        {
            set { _ccde3 = value; }
            get { return _ccde3; }
        }

        private string _admin_pwd;
        /// <summary>
        /// 管理密码
        /// </summary>
        public string admin_pwd
        {
            set { _admin_pwd = value; }
            get { return _admin_pwd; }
        }

        /// <summary>
        /// CCDE4 completes the fourth slot even though it is declared after admin_pwd. Declaration
        /// order does not affect the property names.
        /// </summary>
        private decimal _ccde4;
        /// <summary>
        /// 连续消费时间点4允许误差
        /// </summary>
        public decimal CCDE4
        {
            set { _ccde4 = value; }
            get { return _ccde4; }
        }

        /// <summary>
        /// CCXFTye1–4 are ints with no enum, so any integer is accepted.
        /// </summary>
        private int _ccxftye1;
        public int CCXFTye1
        {
            set { _ccxftye1 = value; }
            get { return _ccxftye1; }
        }

        private int _ccxftye2;
        public int CCXFTye2
        {
            set { _ccxftye2 = value; }
            get { return _ccxftye2; }
        }

        private int _ccxftye3;
        public int CCXFTye3
        {
            set { _ccxftye3 = value; }
            get { return _ccxftye3; }
        }

        private int _ccxftye4;
        public int CCXFTye4
        {
            set { _ccxftye4 = value; }
            get { return _ccxftye4; }
        }

        /// <summary>
        /// Non-nullable DateTime, so an unset value reads DateTime.MinValue.
        /// </summary>
        private DateTime _modifytime;
        public DateTime Modifytime
        {
            set { _modifytime = value; }
            get { return _modifytime; }
        }
        /// <summary>
        /// Deleted and DeleteDate are independent auto-properties. Setting Deleted does not stamp
        /// DeleteDate, which stays DateTime.MinValue until assigned.
        /// </summary>
        public bool Deleted { get; set; }
        public DateTime DeleteDate { get; set; }
        /// <summary>
        /// consume_type is an int and fix_money a decimal, and neither is tied to the CCXFTye
        /// slots.
        /// </summary>
        public int consume_type { get; set; }
        public decimal fix_money { get; set; }

        /// <summary>
        /// groups and groupNameS are single strings, so any list inside them is parsed elsewhere.
        /// </summary>
        private string _groups;
        public string groups
        {
            set { _groups = value; }
            get { return _groups; }
        }
        private string _groupnames;
        /// <summary>
        /// The property is spelled groupNameS while its field is _groupnames. Anything that binds
        /// by property name sees groupNameS.
        /// </summary>
        public string groupNameS
        {
            set { _groupnames = value; }
            get { return _groupnames; }
        }

        /// <summary>
        /// Decimal, so amounts such as 12.50 are kept exactly.
        /// </summary>
        private decimal _per_maxconsume;
        public decimal per_maxconsume
        {
            set { _per_maxconsume = value; }
            get { return _per_maxconsume; }
        }
    }
}
