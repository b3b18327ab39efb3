using System;

namespace Model.WelleTra
{
    [Serializable]
    public class cyDEVICE
    {
        private string _deviceno;
        private string _pzno = "";
        /// <summary>
        /// MacID and JH are ints, while DeviceNO and XH are strings.
        /// </summary>
        private int _macID;
        private string _JgNO = "";
        private int _jh;
        private string _devtype;
        private string _xh;
        /// <summary>
        /// DevState and IsBusy are ints rather than bools, so any integer is kept.
        /// </summary>
        private int _devstate;
        private int _isbusy;
        private string _dns = "";
        /// <summary>
        /// A plain string with no address format check.
        /// </summary>
        private string _ip = "192.168.1.1";
        /// <summary>
        /// No range check is made, so values outside 0 to 65535 are stored as given.
        /// </summary>
        private int _port = 8090;
        private bool _pauseuse;
        /// <summary>
        /// Starts at 255 rather than 0.
        /// </summary>
        private int _cardclass = 255;
        private bool _autode;
        private string _bak = "";
        private bool _xiaocan;
        /// <summary>
        /// sbyt has no initializer and starts at 0.
        /// </summary>
        private int _sbyt;
        private string _xh2;

        public cyDEVICE()
        {
        }
        public int MacID
        {
            get { return _macID; }
            set { _macID = value; }
        }
        public string DeviceNO
        {
            get { return _deviceno; }
            set { _deviceno = value; }
        }
        public int JH
        {
            get { return _jh; }
            set { _jh = value; }
        }

        public string PZNO
        {
            get { return _pzno; }
            set { _pzno = value; }
        }

        public string JgNO
        {
            get { return _JgNO; }
            set { _JgNO = value; }
        }
        public string DevType
        {
            get { return _devtype; }
            set { _devtype = value; }
        }
        public string XH
        {
            get { return _xh; }
            set { _xh = value; }
        }
        public int DevState
        {
            get { return _devstate; }
            set { _devstate = value; }
        }
        public string DNS
        {
            get { return _dns; }
            set { _dns = value; }
        }

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public int CardClass
        {
            get { return _cardclass; }
            set { _cardclass = value; }
        }

        public int IsBusy
        {
            get { return _isbusy; }
            set { _isbusy = value; }
        }

        //暂停使用标志（未加入机器列表之前不能使用)
        public bool PauseUse
        {
            get { return _pauseuse; }
            set { _pauseuse = value; }
        }

        //是否自动扣除当前卡中的消费额
        public bool AutoDE
        {
            get { return _autode; }
            set { _autode = value; }
        }
        public string bak
        {
            get { return _bak; }
            set { _bak = value; }
        }
        /// <summary>
        /// 小餐设备
        /// </summary>
        public bool XiaoCan
        {
            get { return _xiaocan; }
            set { _xiaocan = value; }
        }

        //上报一卡通余额的机制
        public int sbyt
        {
            get { return _sbyt; }
            set { _sbyt = value; }
        }
        public string xh2
        {
            get { return _xh2; }
            set { _xh2 = value; }
        }
        /// <summary>
        /// Starts null; a string, unlike the int CardClass.
        /// </summary>
        public string yxClass { get; set; }
    }
}
