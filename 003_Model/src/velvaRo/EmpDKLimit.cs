/*
 * Holds one employee's repeated check-in limit as a plain record. It stores which rule applies,
 * the limit value, a running value, the last check time, an on/off flag, and the voice and screen
 * texts. The class holds no logic: nothing here compares CheckTime, TimeVal or TimeNowVal, so
 * whoever reads the record must apply the limit.
 */
using System;

namespace Model.velvaRo
{
    public class EmpDKLimit
    {
        private int _id;
        private int _empid;
        /// <summary>
        /// TimeType 1.天数之内不能重复打卡 2.小时之内不能重复打卡 3.分钟之内不能重复打卡 4.秒之内不能重复打卡 5.次数打卡不能超过预设值
        /// </summary>
        private int _TType;
        /// <summary>
        /// TimeVal is a decimal, so a limit such as 1.5 can be stored. Its unit follows TType.
        /// </summary>
        private decimal _TimeVal;
        /// <summary>
        /// TimeNowVal uses the same decimal type as TimeVal, so the two can be compared directly.
        /// </summary>
        private decimal _TimeNowVal;
        private string _name;
        private int _machineid;
        /// <summary>
        /// The DateTime fields hold DateTime.MinValue until set, since nothing here initializes
        /// them.
        /// </summary>
        private DateTime _checktime;
        /// <summary>
        /// Flag is false until set.
        /// </summary>
        private bool _flag;
        private string _ttsmodcontent;
        private string _displaymodcontent;
        private DateTime _addtime;

        /// <summary>
        /// Each property is a thin wrapper whose setter stores straight into its field with no
        /// check, so a TType outside 1 to 5 is kept as given.
        /// </summary>
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }
        /// <summary>
        /// 员工编号
        /// </summary>
        public int EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }
        /// <summary>
        /// 时间类型
        /// </summary>
        public int TType
        {
            set { _TType = value; }
            get { return _TType; }
        }
        /// <summary>
        /// 时间值
        /// </summary>
        public decimal TimeVal
        {
            set { _TimeVal = value; }
            get { return _TimeVal; }
        }
        /// <summary>
        /// 动态值
        /// </summary>
        public decimal TimeNowVal
        {
            set { _TimeNowVal = value; }
            get { return _TimeNowVal; }
        }
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        /// <summary>
        /// 机器编号
        /// </summary>
        public int MachineID
        {
            set { _machineid = value; }
            get { return _machineid; }
        }
        /// <summary>
        /// 上次打卡时间
        /// </summary>
        public DateTime CheckTime
        {
            set { _checktime = value; }
            get { return _checktime; }
        }
        /// <summary>
        /// 是否禁用
        /// </summary>
        public bool Flag
        {
            set { _flag = value; }
            get { return _flag; }
        }
        /// <summary>
        /// 语音播报内容
        /// </summary>
        public string ttsModContent
        {
            set { _ttsmodcontent = value; }
            get { return _ttsmodcontent; }
        }
        /// <summary>
        /// 屏幕展示内容
        /// </summary>
        public string displayModContent
        {
            set { _displaymodcontent = value; }
            get { return _displaymodcontent; }
        }
        public DateTime AddTime
        {
            set { _addtime = value; }
            get { return _addtime; }
        }
    }
}
