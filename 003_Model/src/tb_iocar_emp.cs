/*
 * Serializable, partial record of one person keyed by EmpID. It holds park-type ids and names, an
 * end date, a remark and an update time, plus Flag and a nullable XFTime. The first eight members
 * use private fields. The rest are auto-properties for staff number, card, name, status, dates
 * held as strings, plate type and two plate strings.
 */
using System;
namespace Model
{
    /// <summary>
    /// 表白名单
    /// </summary>
    [Serializable]
    public partial class tb_iocar_emp
    {
        private int _empid;
        private string _parktypeids;
        private string _parktypenames;
        private DateTime _enddate;
        private string _remark;
        private DateTime _updatetime;
        /// <summary>
        /// _flag starts at -1, not 0, so a fresh instance can be told apart from one whose Flag was
        /// set to 0.
        /// </summary>
        private int _flag = -1;
        /// <summary>
        /// Nullable, so XFTime can be null. EndDate and UpdateTime, by contrast, read
        /// DateTime.MinValue when unset.
        /// </summary>
        private DateTime? _xftime;
        public tb_iocar_emp()
        { }

        /// <summary>
        /// 人员ID
        /// </summary>
        public int EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }

        /// <summary>
        /// 车场停车类型IDS
        /// </summary>
        public string ParkTypeIDS
        {
            // ParkTypeIDS and ParkTypeNames are single strings, so pairing ids with names depends
            // on the format the writer uses.
            set { _parktypeids = value; }
            get { return _parktypeids; }
        }

        /// <summary>
        /// 车场停车类型名称
        /// </summary>
        public string ParkTypeNames
        {
            set { _parktypenames = value; }
            get { return _parktypenames; }
        }

        /// <summary>
        /// 车辆有效期
        /// </summary>
        public DateTime EndDate
        {
            set { _enddate = value; }
            get { return _enddate; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            set { _remark = value; }
            get { return _remark; }
        }

        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime UpdateTime
        {
            set { _updatetime = value; }
            get { return _updatetime; }
        }

        /// <summary>
        /// An int with no enum, so any value is stored as given.
        /// </summary>
        public int Flag
        {
            set { _flag = value; }
            get { return _flag; }
        }
        public DateTime? XFTime
        {
            set { _xftime = value; }
            get { return _xftime; }
        }

        /// <summary>
        /// 工号
        /// </summary>
        public string Gonghao { get; set; }

        /// <summary>
        /// 封卡
        /// </summary>
        public bool FK { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 入职
        /// </summary>
        public string RuzhiRq { get; set; }

        /// <summary>
        /// 离职
        /// </summary>
        public string LiZhiRq { get; set; }

        /// <summary>
        /// 车牌类型
        /// </summary>
        public string chepaitype { get; set; }

        /// <summary>
        /// 车牌1
        /// </summary>
        public string chepai_1 { get; set; }

        /// <summary>
        /// 车牌2
        /// </summary>
        public string chepai_2 { get; set; }
    }
}
