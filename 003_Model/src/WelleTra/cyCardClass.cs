/*
 * Serializable settings record built from four parallel groups numbered 1 to 4. Each group has a
 * je amount, a dje amount, a wbdkje amount, a start and end time string, a CCCSLimit count and a
 * Gs format string, alongside class-wide limits and amounts. Each group is a set of separate
 * numbered fields rather than an array, so code that covers all four must name each field. Apart
 * from the initializers, no property checks or links its values.
 */
using System;

namespace Model.WelleTra
{
    [Serializable]
    public class cyCardClass
    {
        private string _classno;
        private string _classname;
        /// <summary>
        /// DayOnce starts at 4; no check ties it to the CCCSLimit values.
        /// </summary>
        private int _dayonce = 4;
        /// <summary>
        /// These four decimals start at 0, and nothing checks that CardJeMin is no greater than
        /// CardJeMax.
        /// </summary>
        private decimal _maxjeonce;
        private decimal _daytotal;
        private decimal _cardjemin;
        private decimal _cardjemax;
        /// <summary>
        /// Xfjg, zk, je1 to je4 and bzje are nullable, so each can be absent and readers have to
        /// handle null.
        /// </summary>
        private int? _xfjg;
        private decimal? _zk;
        private decimal? _je1;
        private decimal? _je2;
        private decimal? _je3;
        private decimal? _je4;
        private decimal? _bzje;
        /// <summary>
        /// wbyxjc starts false, and wbdkje starts at 0.00 with two decimal places of scale.
        /// </summary>
        private bool _wbyxjc;
        private decimal _wbdkje = 0.00m;
        /// <summary>
        /// dje1 to dje4 are non-nullable, unlike je1 to je4, so an unset value reads as 0 rather
        /// than null.
        /// </summary>
        private decimal _dje1;
        private decimal _dje2;
        private decimal _dje3;
        private decimal _dje4;
        /// <summary>
        /// These four start at 0 and are separate from the class-wide wbdkje.
        /// </summary>
        private decimal _wbdkje1;
        private decimal _wbdkje2;
        private decimal _wbdkje3;
        private decimal _wbdkje4;
        /// <summary>
        /// The time strings start null, unlike the "00:00" defaults in cyCanCi.
        /// </summary>
        private string _cc1times;
        private string _cc1timee;
        private string _cc2times;
        private string _cc2timee;
        private string _cc3times;
        private string _cc3timee;
        private string _cc4times;
        private string _cc4timee;
        /// <summary>
        /// Each limit starts at 1.
        /// </summary>
        private int _CCCSLimit1=1;
        private int _CCCSLimit2=1;
        private int _CCCSLimit3=1;
        private int _CCCSLimit4=1;
        /// <summary>
        /// Each format string starts empty rather than null.
        /// </summary>
        private string _dje1Gs = "";
        private string _dje2Gs = "";
        private string _dje3Gs = "";
        private string _dje4Gs = "";

        public cyCardClass()
        {
        }

        public string ClassNO
        {
            get { return _classno; }
            set { _classno = value; }
        }
        public string ClassName
        {
            get { return _classname; }
            set { _classname = value; }
        }

        public int DayOnce
        {
            get { return _dayonce; }
            set { _dayonce = value; }
        }

        public decimal MaxJeOnce
        {
            get { return _maxjeonce; }
            set { _maxjeonce = value; }
        }

        public decimal DayTotal
        {
            get { return _daytotal; }
            set { _daytotal = value; }
        }

        public decimal CardJeMin
        {
            get { return _cardjemin; }
            set { _cardjemin = value; }
        }

        public decimal CardJeMax
        {
            get { return _cardjemax; }
            set { _cardjemax = value; }
        }
        public int? Xfjg
        {
            get { return _xfjg; }
            set { _xfjg = value; }
        }

        //消费折扣
        public decimal? zk
        {
            get { return _zk; }
            set { _zk = value; }
        }

        //消费金额类型1
        public decimal? je1
        {
            get { return _je1; }
            set { _je1 = value; }
        }

        public decimal? je2
        {
            get { return _je2; }
            set { _je2 = value; }
        }

        public decimal? je3
        {
            get { return _je3; }
            set { _je3 = value; }
        }

        public decimal? je4
        {
            get { return _je4; }
            set { _je4 = value; }
        }

        public decimal? bzje
        {
            get { return _bzje; }
            set { _bzje = value; }
        }

        public bool wbyxjc
        {
            get { return _wbyxjc; }
            set { _wbyxjc = value; }
        }

        public decimal wbdkje
        {
            get { return _wbdkje; }
            set { _wbdkje = value; }
        }

        public decimal dje1
        {
            get { return _dje1; }
            set { _dje1 = value; }
        }

        public decimal dje2
        {
            get { return _dje2; }
            set { _dje2 = value; }
        }

        public decimal dje3
        {
            get { return _dje3; }
            set { _dje3 = value; }
        }

        public decimal dje4
        {
            get { return _dje4; }
            set { _dje4 = value; }
        }

        public decimal wbdkje1
        {
            get { return _wbdkje1; }
            set { _wbdkje1 = value; }
        }

        public decimal wbdkje2
        {
            get { return _wbdkje2; }
            set { _wbdkje2 = value; }
        }

        public decimal wbdkje3
        {
            get { return _wbdkje3; }
            set { _wbdkje3 = value; }
        }

        public decimal wbdkje4
        {
            get { return _wbdkje4; }
            set { _wbdkje4 = value; }
        }

        /// <summary>
        /// No range check is made, so zero or negative limits are stored as given.
        /// </summary>
        public int CCCSLimit1
        {
            get { return _CCCSLimit1; }
            set { _CCCSLimit1 = value; }
        }

        public int CCCSLimit2
        {
            get { return _CCCSLimit2; }
            set { _CCCSLimit2 = value; }
        }

        public int CCCSLimit3
        {
            get { return _CCCSLimit3; }
            set { _CCCSLimit3 = value; }
        }

        public int CCCSLimit4
        {
            get { return _CCCSLimit4; }
            set { _CCCSLimit4 = value; }
        }

        //限制格式：1#2#3#4#5#6#0 三顿一天6次小于0,不限制，非0则表示用餐最小间隔（单位是小时），西餐类似
        public string dje1Gs
        {
            // The property stores the raw string without parsing it, so a malformed value is kept
            // as given; dje2Gs to dje4Gs hold the same kind of value with no separate note.
            get { return _dje1Gs; }
            set { _dje1Gs = value; }
        }

        public string dje2Gs
        {
            get { return _dje2Gs; }
            set { _dje2Gs = value; }
        }

        public string dje3Gs
        {
            get { return _dje3Gs; }
            set { _dje3Gs = value; }
        }

        public string dje4Gs
        {
            get { return _dje4Gs; }
            set { _dje4Gs = value; }
        }

        /// <summary>
        /// Start and end are separate strings, and nothing checks that the start comes before the
        /// end.
        /// </summary>
        public string cc1TimeS
        {
            get { return _cc1times; }
            set { _cc1times = value; }
        }

        public string cc1TimeE
        {
            get { return _cc1timee; }
            set { _cc1timee = value; }
        }

        public string cc2TimeS
        {
            get { return _cc2times; }
            set { _cc2times = value; }
        }

        public string cc2TimeE
        {
            get { return _cc2timee; }
            set { _cc2timee = value; }
        }

        public string cc3TimeS
        {
            get { return _cc3times; }
            set { _cc3times = value; }
        }

        public string cc3TimeE
        {
            get { return _cc3timee; }
            set { _cc3timee = value; }
        }

        public string cc4TimeS
        {
            get { return _cc4times; }
            set { _cc4times = value; }
        }

        public string cc4TimeE
        {
            get { return _cc4timee; }
            set { _cc4timee = value; }
        }
    }
}
