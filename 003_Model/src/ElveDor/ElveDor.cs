/*
 * Plain data types with no behaviour beyond storing values and the two PostResult constructors, so
 * nothing here validates, converts or links one value to another. Whatever code fills an instance
 * decides what it holds. Most request and payload types carry parkingId and token side by side.
 * Every class named Root uses the same reply envelope: an int code, a single Data object and a msg
 * string. Four classes are marked [Serializable] and keep explicit private fields behind their
 * properties. They mix nullable and non-nullable numbers and dates, so the value read before
 * assignment differs per property. No state is shared between instances and no call order is
 * required.
 */
using System;
using System.Collections.Generic;

namespace Model.ElveDor
{
    /// <summary>
    /// Each property is its own storage, so setting an exit value never touches the entry side.
    /// Nullable types let a row show that a value is not yet known: inTime set with outTime null is
    /// different from both set, which a non-nullable DateTime could not express. [Serializable]
    /// lets field-based runtime serializers write the private fields and the auto-property storage
    /// alike.
    /// </summary>
    [Serializable]
    public class t_carInOutBefore
    {

        #region Model
        /// <summary>
        /// _id is a plain int, so an unsaved record reads 0. The other numeric and date fields
        /// declared in this block are nullable and read null until set.
        /// </summary>
        private int _id;
        private int? _empid;
        private string _gonghao;
        private string _name;
        private decimal? _inid;
        private string _inlaneid;
        private DateTime? _intime;
        private decimal? _outid;
        private string _outlaneid;
        private DateTime? _outtime;
        private string _parkingid;
        private string _platenumber;
        private string _token;
        private string _inimgurl;
        private string _inplateimgurl;
        private string _outimgurl;
        private string _outplateimgurl;
        /// <summary>
        /// The three URL fields and the three JSON fields pair up by name (queryFee, paySuccess,
        /// gateControl). The class keeps all six as unrelated strings and never parses the JSON, so
        /// no stored body is tied to the URL beside it.
        /// </summary>
        private string _queryfeeurl;
        private string _paysuccessurl;
        private string _gatecontrolurl;
        private string _queryfeejson;
        private string _paysuccessjson;
        private string _gatecontroljson;
        /// <summary>
        /// totalFee and payFee are decimal?, so 0 and unset stay distinct: a payFee of 0 reads 0,
        /// an unset one reads null. Lifted arithmetic such as totalFee - payFee gives null as soon
        /// as either side is null.
        /// </summary>
        private decimal? _totalfee;
        private decimal? _payfee;
        private DateTime? _paytime;
        /// <summary>
        /// order_id, outer_order_id and orderId_mitenix are three independent strings; none is
        /// derived from another here.
        /// </summary>
        private string _order_id;
        private string _outer_order_id;
        private string _orderid_mitenix;
        private DateTime? _addtime1;
        private DateTime? _addtime2;
        private string _cam_id;
        private string _ledvoicbeforejson;
        private string _ledvoicafterjson;
        private string _applayMF;
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }
        public int? EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }
        public string Gonghao
        {
            set { _gonghao = value; }
            get { return _gonghao; }
        }
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        public decimal? inID
        {
            set { _inid = value; }
            get { return _inid; }
        }
        /// <summary>
        /// inIDStr is separate storage from inID. Assigning inID = 123 leaves inIDStr null, and
        /// assigning inIDStr = "123" leaves inID null, so callers that read both must set both.
        /// </summary>
        public string inIDStr { get; set; }
        public string inLaneId
        {
            set { _inlaneid = value; }
            get { return _inlaneid; }
        }
        public DateTime? inTime
        {
            set { _intime = value; }
            get { return _intime; }
        }
        public decimal? outID
        {
            set { _outid = value; }
            get { return _outid; }
        }
        /// <summary>
        /// Same split as inID/inIDStr: outID and outIDStr are never synchronised.
        /// </summary>
        public string outIDStr { get; set; }
        public string outLaneId
        {
            set { _outlaneid = value; }
            get { return _outlaneid; }
        }
        public DateTime? outTime
        {
            set { _outtime = value; }
            get { return _outtime; }
        }
        public string parkingId
        {
            set { _parkingid = value; }
            get { return _parkingid; }
        }
        public string plateNumber
        {
            set { _platenumber = value; }
            get { return _platenumber; }
        }
        public string token
        {
            set { _token = value; }
            get { return _token; }
        }
        public string inImgUrl
        {
            set { _inimgurl = value; }
            get { return _inimgurl; }
        }
        public string inPlateImgUrl
        {
            set { _inplateimgurl = value; }
            get { return _inplateimgurl; }
        }
        public string outImgUrl
        {
            set { _outimgurl = value; }
            get { return _outimgurl; }
        }
        public string outPlateImgUrl
        {
            set { _outplateimgurl = value; }
            get { return _outplateimgurl; }
        }
        public string queryFeeUrl
        {
            set { _queryfeeurl = value; }
            get { return _queryfeeurl; }
        }
        public string paySuccessUrl
        {
            set { _paysuccessurl = value; }
            get { return _paysuccessurl; }
        }
        public string gateControlUrl
        {
            set { _gatecontrolurl = value; }
            get { return _gatecontrolurl; }
        }
        public string queryFeeJson
        {
            set { _queryfeejson = value; }
            get { return _queryfeejson; }
        }
        public string paySuccessJson
        {
            set { _paysuccessjson = value; }
            get { return _paysuccessjson; }
        }
        public string gateControlJson
        {
            set { _gatecontroljson = value; }
            get { return _gatecontroljson; }
        }
        public decimal? totalFee
        {
            set { _totalfee = value; }
            get { return _totalfee; }
        }
        public decimal? payFee
        {
            set { _payfee = value; }
            get { return _payfee; }
        }
        public DateTime? payTime
        {
            set { _paytime = value; }
            get { return _paytime; }
        }
        public string order_id
        {
            set { _order_id = value; }
            get { return _order_id; }
        }
        public string outer_order_id
        {
            set { _outer_order_id = value; }
            get { return _outer_order_id; }
        }
        public string orderId_mitenix
        {
            set { _orderid_mitenix = value; }
            get { return _orderid_mitenix; }
        }
        public DateTime? addtime1
        {
            set { _addtime1 = value; }
            get { return _addtime1; }
        }
        public DateTime? addtime2
        {
            set { _addtime2 = value; }
            get { return _addtime2; }
        }
        /// <summary>
        /// Entry and exit camera ids are kept as two auto-properties, so a record can hold a
        /// different camera for each direction.
        /// </summary>
        public string cam_id_in { get; set; }
        public string cam_id_out { get; set; }
        /// <summary>
        /// jflxmin and jfjrmin are non-nullable decimals. Unlike totalFee and payFee, they read 0
        /// rather than null when never set, so an unset value cannot be told apart from a real 0.
        /// </summary>
        public decimal jflxmin { get; set; }
        public decimal jfjrmin { get; set; }
        public string ledVoicBeforeJson
        {
            set { _ledvoicbeforejson = value; }
            get { return _ledvoicbeforejson; }
        }
        public string ledVoicAfterJson
        {
            set { _ledvoicafterjson = value; }
            get { return _ledvoicafterjson; }
        }
        public string applayMF
        {
            set { _applayMF = value; }
            get { return _applayMF; }
        }
        #endregion Model

    }

    /// <summary>
    /// Root_Delete repeats three of Root_Add's fields (groupName, parkingId, token) and none of the
    /// others.
    /// </summary>
    public class fixedCar
    {
        /// <summary>
        /// One entry of Root_Add.cars. All five fields are strings, carType included, so no numeric
        /// or enum range applies when it is filled.
        /// </summary>
        public class CarsItem
        {
            public string carType { get; set; }
            public string ownerAddress { get; set; }
            public string ownerName { get; set; }
            public string ownerPhone { get; set; }
            public string plateNumber { get; set; }
        }

        /// <summary>
        /// cars is null until assigned, so appending to it on a fresh instance throws
        /// NullReferenceException unless the list is created first. startTime and endTime are plain
        /// strings, so their format is whatever the caller writes.
        /// </summary>
        public class Root_Add
        {
            /// <summary>所属车道ID列表</summary>
            public string laneIds { get; set; }

            /// <summary>车辆列表</summary>
            public List<CarsItem> cars { get; set; }

            /// <summary>适用收费规则ID</summary>
            public string chargeTypeId { get; set; }
            /// <summary>
            /// 时间规则-结束时间
            /// </summary>
            public string endTime { get; set; }

            /// <summary>车组名称</summary>
            public string groupName { get; set; }

            /// <summary>车场ID</summary>
            public string parkingId { get; set; }

            /// <summary>备注</summary>
            public string remark { get; set; }
            /// <summary>
            /// 时间规则-开始时间
            /// </summary>
            public string startTime { get; set; }

            /// <summary>鉴权码</summary>
            public string token { get; set; }
        }

        public class Root_Delete
        {
            /// <summary>车组名称</summary>
            public string groupName { get; set; }

            /// <summary>车场ID</summary>
            public string parkingId { get; set; }

            /// <summary>鉴权码</summary>
            public string token { get; set; }
        }
    }

    /// <summary>
    /// Holds four strings and nothing else. operateType accepts any text because it is not a number
    /// or enum.
    /// </summary>
    public class gateControl
    {
        public string parkingId { get; set; }
        public string laneId { get; set; }
        public string operateType { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Same four strings as gateControl, with plateNumber in place of operateType.
    /// </summary>
    public class queryFee
    {
        public string laneId { get; set; }
        public string parkingId { get; set; }
        public string plateNumber { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// amount is a string while paymentMethod is an int, so a payment of 12.50 travels as the text
    /// "12.50". paymentMethod reads 0 when it is never set.
    /// </summary>
    public class paySuccess
    {
        public string amount { get; set; }
        public string orderId { get; set; }
        public string parkingId { get; set; }
        public int paymentMethod { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Ids here are long, whereas get_carIn holds inLaneId and parkingId as strings. The same lane
    /// value is therefore numeric in one shape and text in the other, while inTime stays a string
    /// in both.
    /// </summary>
    public class get_carInBefore
    {
        public class Data
        {
            public string api { get; set; }
            public long id { get; set; }
            public long inLaneId { get; set; }
            public string inTime { get; set; }
            public long parkingId { get; set; }
            public string plateNumber { get; set; }
            public string token { get; set; }
        }

        /// <summary>
        /// data is a single Data object, not a list, and is null until set, so reading data.id on
        /// an empty reply throws NullReferenceException.
        /// </summary>
        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }
    }

    /// <summary>
    /// Mirrors get_carInBefore, with outLaneId and outTime in place of inLaneId and inTime; id,
    /// lane and parking values are again long.
    /// </summary>
    public class get_carOutBefore
    {
        public class Data
        {
            public string api { get; set; }
            public long id { get; set; }
            public long outLaneId { get; set; }
            public string outTime { get; set; }
            public long parkingId { get; set; }
            public string plateNumber { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }
    }

    /// <summary>
    /// direction is an int and id a string. Compared with get_carInOutPicNew, this shape uses id
    /// instead of accessId and adds plateImgUrl.
    /// </summary>
    public class get_carInOutBeforePic
    {
        public string api { get; set; }
        public int direction { get; set; }
        public string id { get; set; }
        public string imgUrl { get; set; }
        public string parkingId { get; set; }
        public string plateImgUrl { get; set; }
        public string token { get; set; }
    }

    public class get_carInOutPicNew
    {
        public string accessId { get; set; }
        public string api { get; set; }
        public int direction { get; set; }
        public string imgUrl { get; set; }
        public string parkingId { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// direction is an int, as in the picture shapes, while garageId, laneId and parkingId are
    /// strings.
    /// </summary>
    public class get_lane
    {
        public class Data
        {
            public string api { get; set; }
            public int direction { get; set; }
            public string garageId { get; set; }
            public string laneId { get; set; }
            public string laneName { get; set; }
            public string parkingId { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }

    }

    /// <summary>
    /// Declares only api, so that one value is all this type can carry.
    /// </summary>
    public class get_basePush
    {
        public string api { get; set; }
    }

    /// <summary>
    /// Entry payload with string ids and an accessId. get_carOut has the same fields with out-
    /// names plus an int outMethod.
    /// </summary>
    public class get_carIn
    {
        public class Data
        {
            public string accessId { get; set; }
            public string api { get; set; }
            public string inLaneId { get; set; }
            public string inTime { get; set; }
            public string parkingId { get; set; }
            public string plateNumber { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }

    }

    /// <summary>
    /// accessId and parkingId are int here but strings in get_carIn and get_carOut. Matching a
    /// picture to a pass therefore means converting one side, e.g. int.Parse("15") == 15.
    /// </summary>
    public class get_carInOutPic
    {
        public class Data
        {
            public int accessId { get; set; }
            public string api { get; set; }
            public string imgUrl { get; set; }
            public int parkingId { get; set; }
            public string plateImgUrl { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }
    }

    /// <summary>
    /// outMethod is the only non-string field in Data and reads 0 when the payload leaves it unset.
    /// </summary>
    public class get_carOut
    {
        public class Data
        {
            public string accessId { get; set; }
            public string api { get; set; }
            public string outLaneId { get; set; }
            public int outMethod { get; set; }
            public string outTime { get; set; }
            public string parkingId { get; set; }
            public string plateNumber { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }

    }

    /// <summary>
    /// cloud is a bool and deviceType an int, reading false and 0 when not set. deviceIp is a
    /// string with no address check.
    /// </summary>
    public class get_device
    {
        public class Data
        {
            public string api { get; set; }
            public bool cloud { get; set; }
            public string deviceId { get; set; }
            public string deviceIp { get; set; }
            public string deviceName { get; set; }
            public int deviceType { get; set; }
            public string laneId { get; set; }
            public string parkingId { get; set; }
            public string token { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }

    }

    /// <summary>
    /// freeSpaces and totalParkingNumber are independent ints, and nothing here keeps one at or
    /// below the other. spaceFullAccessIn is a bool and openEtc an int.
    /// </summary>
    public class get_parkingLot
    {
        public class Data
        {
            public string address { get; set; }
            public string api { get; set; }
            public string contactor { get; set; }
            public string contactorMobile { get; set; }
            public int freeSpaces { get; set; }
            public int openEtc { get; set; }
            public string parkingId { get; set; }
            public string parkingName { get; set; }
            public int parkingType { get; set; }
            public string remarks { get; set; }
            public bool spaceFullAccessIn { get; set; }
            public string token { get; set; }
            public int totalParkingNumber { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
        }
    }

    /// <summary>
    /// Carries the same code/msg pair as the Root envelopes, but without data.
    /// </summary>
    public class PostResult
    {
        /// <summary>
        /// Declaring the two-argument constructor would remove the implicit parameterless one, so
        /// it is written out explicitly. It leaves code at 0 and msg null.
        /// </summary>
        public PostResult()
        {
        }

        public PostResult(int code, string msg)
        {
            this.code = code;
            this.msg = msg;
        }

        public int code { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// Only parkingId and token, the pair that appears on nearly every other type here.
    /// </summary>
    public class push_device
    {
        public string parkingId { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Device row with explicit backing fields. park_id, lane_id, cam_name, cam_id, cam_ip and
    /// token start as empty strings rather than null, while version, remark and the auto-properties
    /// have no initializer and start null.
    /// </summary>
    [Serializable]
    public class tb_iocar_dev
    {
        #region Model
        private int _id;
        private int _DeptID;
        private string _park_id = "";
        private string _lane_id = "";
        private string _version;
        private string _cam_name = "";
        private string _cam_id = "";
        private string _cam_ip = "";
        private string _remark;
        private int _producetype;
        private bool _deleted;
        /// <summary>
        /// _addtime starts at default(DateTime), which is DateTime.MinValue wrapped in the
        /// nullable. addtime therefore reads DateTime.MinValue rather than null until set, and a
        /// HasValue check alone cannot spot an unset row.
        /// </summary>
        private DateTime? _addtime = default(DateTime);
        private string _token = "";
        public string token
        {
            set { _token = value; }
            get { return _token; }
        }
        public int id
        {
            set { _id = value; }
            get { return _id; }
        }
        public int DeptID
        {
            set { _DeptID = value; }
            get { return _DeptID; }
        }
        public string park_id
        {
            set { _park_id = value; }
            get { return _park_id; }
        }
        public string park_code { get; set; }
        public string lane_code { get; set; }
        public string lane_id
        {
            set { _lane_id = value; }
            get { return _lane_id; }
        }
        public string cam_name
        {
            set { _cam_name = value; }
            get { return _cam_name; }
        }
        public string cam_id
        {
            set { _cam_id = value; }
            get { return _cam_id; }
        }
        public string cam_ip
        {
            set { _cam_ip = value; }
            get { return _cam_ip; }
        }
        public string version
        {
            set { _version = value; }
            get { return _version; }
        }
        public string remark
        {
            set { _remark = value; }
            get { return _remark; }
        }
        /// <summary>
        /// produceType is a plain int and reads 0 when never assigned.
        /// </summary>
        public int produceType
        {
            set { _producetype = value; }
            get { return _producetype; }
        }
        /// <summary>
        /// deleted reads false until set, so a new row counts as not deleted.
        /// </summary>
        public bool deleted
        {
            set { _deleted = value; }
            get { return _deleted; }
        }
        public DateTime? addtime
        {
            set { _addtime = value; }
            get { return _addtime; }
        }
        /// <summary>
        /// DBName and DBNameStr are separate strings; setting one leaves the other unchanged.
        /// </summary>
        public string SiteAndAttendance { get; set; }
        public string DBName { get; set; }
        public string DBNameStr { get; set; }
        public string CustomCode { get; set; }
        /// <summary>
        /// ConnTime is non-nullable, so it reads DateTime.MinValue when never set.
        /// </summary>
        public DateTime ConnTime { get; set; }
        /// <summary>
        /// 1进、2出
        /// </summary>
        public int inout { get; set; }
        /// <summary>
        /// total and totalsy are independent ints with no relation enforced; both read 0 when
        /// unset.
        /// </summary>
        public int total { get; set; }
        public int totalsy { get; set; }
        #endregion Model

    }


    /// <summary>
    /// ioTime is non-nullable and reads DateTime.MinValue when unset, while EmpID is int? and stays
    /// null. This keeps "no employee" and "employee 0" distinct.
    /// </summary>
    [Serializable]
    public class tb_iocar_history1
    {
        #region model
        /// <summary>
        /// DataID is a string and ID an int, held in separate fields with no link between them.
        /// </summary>
        private string _DataID;
        private string _nodename;
        private string _nodeflag;
        private string _nodeaddr;
        private string _carplate;
        private DateTime _iotime;
        private string _imgname;
        private string _imgurl;
        private string _WebSerId;
        private int? _empid;
        private string _gonghao;
        private string _name;
        private int _ID;
        private string _car_color;
        private string _plate_color;
        private string _vehicle_type;
        /// <summary>
        /// is_whitelist is an int, not a bool, so values other than 0 and 1 can be stored; it reads
        /// 0 when unset.
        /// </summary>
        private int _is_whitelist;

        /// <summary>
        /// The only constructor; every field keeps its type default.
        /// </summary>
        public tb_iocar_history1() { }
        public string DataID
        {
            set { _DataID = value; }
            get { return _DataID; }
        }
        public string WebSerId
        {
            set { _WebSerId = value; }
            get { return _WebSerId; }
        }
        public string nodeName
        {
            set { _nodename = value; }
            get { return _nodename; }
        }
        public string nodeflag
        {
            set { _nodeflag = value; }
            get { return _nodeflag; }
        }
        public string nodeaddr
        {
            set { _nodeaddr = value; }
            get { return _nodeaddr; }
        }
        public string CarPlate
        {
            set { _carplate = value; }
            get { return _carplate; }
        }
        public DateTime ioTime
        {
            set { _iotime = value; }
            get { return _iotime; }
        }
        public string ImgName
        {
            set { _imgname = value; }
            get { return _imgname; }
        }
        public string ImgUrl
        {
            set { _imgurl = value; }
            get { return _imgurl; }
        }
        public int ID
        {
            set { _ID = value; }
            get { return _ID; }
        }
        public string car_color
        {
            set { _car_color = value; }
            get { return _car_color; }
        }
        public string plate_color
        {
            set { _plate_color = value; }
            get { return _plate_color; }
        }
        public string vehicle_type
        {
            set { _vehicle_type = value; }
            get { return _vehicle_type; }
        }
        public int is_whitelist
        {
            set { _is_whitelist = value; }
            get { return _is_whitelist; }
        }
        public int? EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }
        public string Gonghao
        {
            set { _gonghao = value; }
            get { return _gonghao; }
        }
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        #endregion Model
    }

    /// <summary>
    /// inTime, outTime and EveryDay are non-nullable, so an unset value reads DateTime.MinValue,
    /// and minTotal reads 0. RecID is a plain int held beside ID with no link enforced.
    /// </summary>
    [Serializable]
    public class tb_iocar_minfee
    {
        #region model
        private int _id;
        private int _recid;
        private int? _empid;
        private string _platenumber;
        private DateTime _intime;
        private DateTime _outtime;
        private DateTime _everyday;
        private decimal _mintotal;

        public tb_iocar_minfee() { }
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }
        public int RecID
        {
            set { _recid = value; }
            get { return _recid; }
        }
        public int? EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }
        public string plateNumber
        {
            set { _platenumber = value; }
            get { return _platenumber; }
        }
        public DateTime inTime
        {
            set { _intime = value; }
            get { return _intime; }
        }
        public DateTime outTime
        {
            set { _outtime = value; }
            get { return _outtime; }
        }
        public DateTime EveryDay
        {
            set { _everyday = value; }
            get { return _everyday; }
        }
        public decimal minTotal
        {
            set { _mintotal = value; }
            get { return _mintotal; }
        }
        #endregion Model
    }

    /// <summary>
    /// Four strings: plateNumber is not normalised or checked here, and remark is free text.
    /// </summary>
    public class whiteCar
    {
        public string parkingId { get; set; }

        public string plateNumber { get; set; }

        public string remark { get; set; }

        public string token { get; set; }
    }

}
