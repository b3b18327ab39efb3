/*
 * Serializable, partial record of one vehicle passage. It holds channel name, flag and address,
 * plate, time, and image name and url. It also has optional person and department links, a device
 * id, colour and type strings, a whitelist int and two flags with non-zero defaults. Every
 * property passes straight through to its private field, and none validates input.
 */
using System;
namespace Model
{
    /// <summary>
    /// 车辆进出记录
    /// </summary>
    [Serializable]
    public partial class tb_iocar_history
    {
        /// <summary>
        /// DataID and WebSerId are strings kept apart from the int ID, so the three identifiers can
        /// differ for the same record.
        /// </summary>
        private string _DataID;
        private string _nodename;
        private string _nodeflag;
        private string _nodeaddr;
        private string _carplate;
        /// <summary>
        /// Non-nullable, so ioTime reads DateTime.MinValue until it is set.
        /// </summary>
        private DateTime _iotime;
        private string _imgname;
        private string _imgurl;
        private string _WebSerId;
        /// <summary>
        /// _empid, _DeptID and _DevID are nullable, so a record can leave them null rather than 0.
        /// Readers must check HasValue before using .Value.
        /// </summary>
        private int? _empid;
        private string _gonghao;
        private string _name;
        private int? _DeptID;
        private int? _DevID;
        /// <summary>
        /// ID is a plain int and reads 0 until assigned.
        /// </summary>
        private int _ID;
        private string _car_color;
        private string _plate_color;
        private string _vehicle_type;
        /// <summary>
        /// is_whitelist is an int, not a bool, so any integer is accepted.
        /// </summary>
        private int _is_whitelist;
        /// <summary>
        /// _isOnline defaults to true and _HasIn to 1, so a new instance reads online with HasIn 1
        /// before any setter runs.
        /// </summary>
        private bool _isOnline = true;
        private int _HasIn = 1;
        /// <summary>
        /// The constructor body is empty. The field initialisers above supply the true and 1
        /// defaults.
        /// </summary>
        public tb_iocar_history()
        { }

        public string DataID
        {
            get { return _DataID; }
            set { _DataID = value; }
        }

        public string WebSerId
        {
            get { return _WebSerId; }
            set { _WebSerId = value; }
        }
        /// <summary>
        /// 通道名称
        /// </summary>
        public string nodeName
        {
            set { _nodename = value; }
            get { return _nodename; }
        }

        /// <summary>
        /// 通道标记
        /// </summary>
        public string nodeflag
        {
            set { _nodeflag = value; }
            get { return _nodeflag; }
        }

        /// <summary>
        /// 通道方位
        /// </summary>
        public string nodeaddr
        {
            set { _nodeaddr = value; }
            get { return _nodeaddr; }
        }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarPlate
        {
            // CarPlate is kept exactly as given, with no trimming or case change.
            set { _carplate = value; }
            get { return _carplate; }
        }

        /// <summary>
        /// 进出时间
        /// </summary>
        public DateTime ioTime
        {
            set { _iotime = value; }
            get { return _iotime; }
        }

        /// <summary>
        /// 图片名称
        /// </summary>
        public string ImgName
        {
            set { _imgname = value; }
            get { return _imgname; }
        }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImgUrl
        {
            set { _imgurl = value; }
            get { return _imgurl; }
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public int? DevID
        {
            set { _DevID = value; }
            get { return _DevID; }
        }

        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            set { _ID = value; }
            get { return _ID; }
        }

        /// <summary>
        /// 车身颜色
        /// </summary>
        public string car_color
        {
            set { _car_color = value; }
            get { return _car_color; }
        }

        /// <summary>
        /// 车牌颜色
        /// </summary>
        public string plate_color
        {
            set { _plate_color = value; }
            get { return _plate_color; }
        }

        /// <summary>
        /// 车辆类型
        /// </summary>
        public string vehicle_type
        {
            set { _vehicle_type = value; }
            get { return _vehicle_type; }
        }

        /// <summary>
        /// 是否白名单
        /// </summary>
        public int is_whitelist
        {
            // Accepts any int, not only 0 or 1.
            set { _is_whitelist = value; }
            get { return _is_whitelist; }
        }

        /// <summary>
        /// 人员ID
        /// </summary>
        public int? EmpID
        {
            // Nullable like DevID and DeptID, so the getter can return null.
            set { _empid = value; }
            get { return _empid; }
        }

        /// <summary>
        /// 工号
        /// </summary>
        public string Gonghao
        {
            set { _gonghao = value; }
            get { return _gonghao; }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        /// <summary>
        /// Reads true on a new instance, so code must set it to false explicitly to mark a record
        /// otherwise.
        /// </summary>
        public bool isOnline
        {
            set { _isOnline = value; }
            get { return _isOnline; }
        }

        /// <summary>
        /// An int defaulting to 1, so a fresh record reports 1 until changed.
        /// </summary>
        public int HasIn
        {
            set { _HasIn = value; }
            get { return _HasIn; }
        }
        /// <summary>
        /// 所在部门ID
        /// </summary>
        public int? DeptID
        {
            // Nullable, so a record without a department keeps null here.
            set { _DeptID = value; }
            get { return _DeptID; }
        }
    }
}
