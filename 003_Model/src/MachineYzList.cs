/*
 * Carries one face-verification result at a device: who was matched, which machine, when, whether
 * the door may open, and health-code and test details. Every property reads and writes a private
 * field without checks. Several fields start at sentinel values rather than type defaults: EmpID
 * at -100; inout, InSchool, JKM and CompareResult at -1; and the photo and health-code strings at
 * "" rather than null. An unassigned field can therefore be recognised by its sentinel.
 */
using System;

namespace Model  
{
    [Serializable]
    public class MachineYzList
    {
        public MachineYzList()
        {
        }

        #region Parameters

        /// <summary>
        /// Starts false, so IsBlack reads false until a caller sets it.
        /// </summary>
        private bool _IsBlack;
        private int _id;
        private int _deptid;
        private int _machineid;
        private string _machine_sn;
        private DateTime _checktime;
        private string _name;
        private string _shenfenzheng;
        /// <summary>
        /// Starts false, so AllowOpen reads false for every record where it was never set.
        /// </summary>
        private bool _allowopen;
        public bool IsBlack
        {
            get { return _IsBlack; }
            set { _IsBlack = value; }
        }
        /// <summary>
        /// Neither has an initializer, so temperature reads 0, whereas FKEmpInOut.temperature
        /// starts at -1, and YzType reads 0, which takes the first case described on YzType.
        /// </summary>
        decimal _temperature;
        int _YzType;

        /// <summary>
        /// 员工序号 -100 未知 -1陌生人  
        /// </summary>
        private int _EmpID = -100;
        /// <summary>
        /// Check for the two negative values listed on the field before using EmpID as a key for
        /// lookups.
        /// </summary>
        public int EmpID
        {
            get { return _EmpID; }
            set { _EmpID = value; }
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int DeptID
        {
            get { return _deptid; }
            set { _deptid = value; }
        }
        public int MachineID
        {
            get { return _machineid; }
            set { _machineid = value; }
        }
        public string machine_sn
        {
            get { return _machine_sn; }
            set { _machine_sn = value; }
        }
        public DateTime CheckTime
        {
            get { return _checktime; }
            set { _checktime = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Shenfenzheng
        {
            get { return _shenfenzheng; }
            set { _shenfenzheng = value; }
        }
        /// <summary>
        /// -1 until set, so it stays distinct from a real 0.
        /// </summary>
        private int _inout = -1;
        public int inout
        {
            get { return _inout; }
            set { _inout = value; }
        }
        private int _inschool = -1;
        public int InSchool
        {
            get { return _inschool; }
            set { _inschool = value; }
        }
        /// <summary>
        /// Empty string rather than null, so the photo paths can be concatenated or compared
        /// without a null check.
        /// </summary>
        private string _empphoto = "";
        public string EmpPhoto
        {
            get { return _empphoto; }
            set { _empphoto = value; }
        }
        private string _empphotonow = "";
        public string EmpPhotoNow
        {
            get { return _empphotonow; }
            set { _empphotonow = value; }
        }
        private int _jkm = -1;
        /// <summary>
        /// 健康码 -1无码 0正常 1周围3-14日内有来过美国 2.近期有核算检测 3.要求自行隔离  4.需要就地转入集中隔离点 5.要求社区管理 默认-1
        /// </summary>
        public int JKM
        {
            get { return _jkm; }
            set { _jkm = value; }
        }
        /// <summary>
        /// Stays -1 until a comparison result is written.
        /// </summary>
        private int _compareresult = -1;

        public int CompareResult
        {
            get { return _compareresult; }
            set { _compareresult = value; }
        }

        public bool AllowOpen
        {
            get { return _allowopen; }
            set { _allowopen = value; }
        }
        //体温检测
        public decimal temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }
        /// <summary>
        /// 0需要刷卡 非0 直接开门
        /// </summary>
        public int YzType
        {
            get { return _YzType; }
            set { _YzType = value; }
        }

        #endregion


        /// <summary>
        /// 防疫健康码省份
        /// </summary>
        private string _region = "";
        /// <summary>
        /// region, szAreaCode, szVersion and the other health-code strings all start as "", so an
        /// unfilled value is empty rather than null.
        /// </summary>
        public string region
        {
            get { return _region; }
            set { _region = value; }

        }

        /// <summary>
        /// 防疫健康码地区编码
        /// </summary>
        private string _szareacode = "";
        public string szAreaCode
        {
            get { return _szareacode; }
            set { _szareacode = value; }

        }
        /// <summary>
        /// 防疫健康码协议版本
        /// </summary>
        private string _szversion = "";

        public string szVersion
        {
            get { return _szversion; }
            set { _szversion = value; }

        }
        /// <summary>
        /// 核酸检测结果信息
        /// </summary>
        private string _nucleicacidtest = "";

        public string nucleicAcidTest
        {
            get { return _nucleicacidtest; }
            set { _nucleicacidtest = value; }

        }
        /// <summary>
        /// 检测机构名称
        /// </summary>
        private string _nucleicacidorgan = "";

        public string nucleicAcidOrgan
        {
            get { return _nucleicacidorgan; }
            set { _nucleicacidorgan = value; }

        }
        /// <summary>
        /// The only nullable date here and it starts null; CheckTime instead defaults to
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _nucleicacidtime = null;
        public DateTime? nucleicAcidTime
        {
            get { return _nucleicacidtime; }
            set { _nucleicacidtime = value; }

        }
        private string _vaccinestatus = "";
        public string vaccineStatus
        {
            get { return _vaccinestatus; }
            set { _vaccinestatus = value; }

        }
        private string _guokangcodeaddr = "";
        public string guoKangCodeAddr
        {
            get { return _guokangcodeaddr; }
            set { _guokangcodeaddr = value; }

        }
        /// <summary>
        /// Kept as a string, not a DateTime, so any parsing is left to whoever reads it.
        /// </summary>
        private string _guokangcodedate = "";
        public string guoKangCodeDate
        {
            get { return _guokangcodedate; }
            set { _guokangcodedate = value; }

        }
    }
}
