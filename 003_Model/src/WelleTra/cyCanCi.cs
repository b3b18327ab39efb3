/*
 * Settings record whose fields mostly start with set defaults. The decimal amounts start at 0.00,
 * bak starts empty, the two Bc time strings start at "00:00", bccs starts at 250, and bcyxkc and
 * BcEnable start true. Times are held as strings, so no format, and no order between begin and
 * end, is checked.
 */
namespace Model.WelleTra
{
    public class cyCanCi
    {
        private string _xh;
        private string _ccname;
        /// <summary>
        /// BeginTime and EndTime have no initializer and start null, unlike the Bc pair below.
        /// </summary>
        private string _begintime;
        private string _endtime;
        /// <summary>
        /// 0.00m equals the decimal default in value, but it carries two decimal places of scale,
        /// so ToString gives "0.00" rather than "0".
        /// </summary>
        private decimal _autode = 0.00m;
        private string _bak = "";
        private bool _wbyxjc;
        private decimal _wbdkje = 0.00m;
        /// <summary>
        /// With both set to "00:00", an untouched pair has begin equal to end.
        /// </summary>
        private string _bcbegintime = "00:00";
        private string _bcendtime = "00:00";
        private decimal _bcje = 0.00m;
        /// <summary>
        /// 250 is only a starting value; the setter takes any int.
        /// </summary>
        private int _bccs = 250;
        /// <summary>
        /// No initializer, so bctqfz starts at 0 and wbyxjc at false.
        /// </summary>
        private int _bctqfz;
        /// <summary>
        /// Starts true, unlike wbyxjc, which starts false.
        /// </summary>
        private bool _bcyxkc = true;
        private bool _bcenable = true;

        public cyCanCi()
        {
        }
        public string XH
        {
            get { return _xh; }
            set { _xh = value; }
        }
        public string CCName
        {
            get { return _ccname; }
            set { _ccname = value; }
        }
        public string BeginTime
        {
            get { return _begintime; }
            set { _begintime = value; }
        }
        public string EndTime
        {
            get { return _endtime; }
            set { _endtime = value; }
        }
        public decimal AutoDE
        {
            get { return _autode; }
            set { _autode = value; }
        }
        public string bak
        {
            get { return _bak; }
            set { _bak = value; }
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
        public string BcBeginTime
        {
            get { return _bcbegintime; }
            set { _bcbegintime = value; }
        }
        public string BcEndTime
        {
            get { return _bcendtime; }
            set { _bcendtime = value; }
        }

        public decimal bcje
        {
            get { return _bcje; }
            set { _bcje = value; }
        }
        public int bccs
        {
            get { return _bccs; }
            set { _bccs = value; }
        }

        public int bctqfz
        {
            get { return _bctqfz; }
            set { _bctqfz = value; }
        }

        public bool bcyxkc
        {
            get { return _bcyxkc; }
            set { _bcyxkc = value; }
        }

        public bool BcEnable
        {
            get { return _bcenable; }
            set { _bcenable = value; }
        }
    }
}
