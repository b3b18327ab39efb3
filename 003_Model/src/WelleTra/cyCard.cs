/*
 * Serializable card and holder record with ids, names, card numbers, state, level, several decimal
 * amounts, balances and dates. Several fields start with non-zero defaults: State is 3, CardLevel
 * is 1, bak is empty, BZYE is 0 and CardName is "0". The DateTime fields other than LastJCTime are
 * not nullable, so an unset date reads as DateTime.MinValue.
 */
using System;

namespace Model.WelleTra
{
    [Serializable]
    public class cyCard
    {
        private int _empid;
        /// <summary>
        /// Starts at 3, not the int default of 0.
        /// </summary>
        private int _state = 3;
        private int _deptid;
        private string _Name;
        private string _Kaoqinhao;
        private string _Gonghao;
        /// <summary>
        /// KH and Glkh are ints, while Kaoqinhao and Gonghao are strings, so only KH is held as a
        /// 32-bit number.
        /// </summary>
        private int _kh;
        /// <summary>
        /// YJ and yj2 are separate fields; neither is computed from the other.
        /// </summary>
        private decimal _yj;
         private int _cardlevel = 1;
        private DateTime _fkdate;
        private DateTime _yxrq;
        private decimal _ssje;
        private decimal _zsje;
        private decimal _khje;
        private decimal _sxf;
        private int _glkh;
        private int _lsh;
        /// <summary>
        /// YE is a plain decimal, while BZYE is nullable, so any sum of the two has to handle a
        /// null BZYE.
        /// </summary>
        private decimal _ye;
        private string _bak = "";
        private decimal _yj2;
        /// <summary>
        /// id and Empid are separate fields; neither is set from the other.
        /// </summary>
        private int _id;
        private string _stid;
        /// <summary>
        /// Starts at 0 rather than null, so a new card shows a zero amount until BZYE is set to
        /// null explicitly.
        /// </summary>
        private Nullable<decimal> _bzye = 0m;
        /// <summary>
        /// Nullable, so a card without a value holds null instead of DateTime.MinValue.
        /// </summary>
        private Nullable<DateTime> _lastjctime;
        private DateTime _bzyxq;
        /// <summary>
        /// Defaults to the string "0", not an empty string.
        /// </summary>
        private string _cardName = "0";
        public cyCard()
        {
        }
        public int Empid
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public int DeptID
        {
            get { return _deptid; }
            set { _deptid = value; }
        }

        //真实姓名
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        //考勤卡号
        public string Kaoqinhao
        {
            get { return _Kaoqinhao; }
            set { _Kaoqinhao = value; }
        }

        public string Gonghao
        {
            get { return _Gonghao; }
            set { _Gonghao = value; }
        }
        public int KH
        {
            get { return _kh; }
            set { _kh = value; }
        }
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        public decimal YJ
        {
            get { return _yj; }
            set { _yj = value; }
        }

        public int CardLevel
        {
            get { return _cardlevel; }
            set { _cardlevel = value; }
        }

        public DateTime FKDate
        {
            get { return _fkdate; }
            set { _fkdate = value; }
        }
        public DateTime yxrq
        {
            get { return _yxrq; }
            set { _yxrq = value; }
        }
        public decimal ssje
        {
            get { return _ssje; }
            set { _ssje = value; }
        }
        public decimal zsje
        {
            get { return _zsje; }
            set { _zsje = value; }
        }
        public decimal khje
        {
            get { return _khje; }
            set { _khje = value; }
        }
        public decimal SXF
        {
            get { return _sxf; }
            set { _sxf = value; }
        }
        public int Glkh
        {
            get { return _glkh; }
            set { _glkh = value; }
        }

        public int Lsh
        {
            get { return _lsh; }
            set { _lsh = value; }
        }
        public decimal YE
        {
            get { return _ye; }
            set { _ye = value; }
        }
        public string bak
        {
            get { return _bak; }
            set { _bak = value; }
        }
        public decimal yj2
        {
            get { return _yj2; }
            set { _yj2 = value; }
        }
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 所属核算组织
        /// </summary>
        public string STid { get { return _stid; } set { _stid = value; } }

        /// <summary>
        /// 补助余额
        /// </summary>
        public Nullable<decimal> BZYE
        {
            get { return _bzye; }
            set { _bzye = value; }
        }

        /// <summary>
        /// 最后就餐时间
        /// </summary>
        public Nullable<DateTime> LastJCTime
        {
            get { return _lastjctime; }
            set { _lastjctime = value; }
        }

        public string CardName
        {
            get { return _cardName; }
            set { _cardName = value; }
        }

        /// <summary>
        /// A non-nullable DateTime, even though the related BZYE is nullable.
        /// </summary>
        public DateTime bzyxq
        {
            get { return _bzyxq; }
            set { _bzyxq = value; }
        }
    }
}
