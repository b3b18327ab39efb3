/*
 * Serializable record with an id, user id, date string, item id, portion count, two decimal
 * amounts, an operation time, an integer Yiling value, an optional date and a device number. The
 * six auto-properties declared first, plus WeiFenshu and Jiage, have no backing field and are set
 * only by whoever fills the object. Dates are mixed: Riqi and OpTime are strings, while
 * LingyongRiqi is a nullable DateTime.
 */
using System;

namespace Model.WelleTra
{
    /// <summary>
    /// Marked serializable, so formatters that honour the attribute copy both the private backing
    /// fields and the auto-properties.
    /// </summary>
    [Serializable]
    public class CYDiancan
    {
        private int _id;
        private int _userid;
        private string _riqi;
        private int _tcid;
        private int _fenshu;
        /// <summary>
        /// Yukou and BZYukou are separate decimals; neither is derived from the other or from
        /// Fenshu.
        /// </summary>
        private decimal _yukou;
        private decimal _bzyukou;
        private string _optime;
        private int _yiling;
        /// <summary>
        /// Nullable, so a missing date is held as null rather than DateTime.MinValue.
        /// </summary>
        private Nullable<DateTime> _lingyongriqi;
        private string _deviceno;

        /// <summary>
        /// These start null; the empty constructor sets nothing.
        /// </summary>
        public string Shitang { get; set; }
        public string JgName { get; set; }
        public string Canci { get; set; }
        public string CCName { get; set; }
        public string Tcmc { get; set; }
        public string Tcdm { get; set; }
        public CYDiancan()
        {
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }
        public string Riqi
        {
            get { return _riqi; }
            set { _riqi = value; }
        }
        public int TcId
        {
            get { return _tcid; }
            set { _tcid = value; }
        }
        /// <summary>
        /// No check is made, so zero or negative counts are stored as given.
        /// </summary>
        public int Fenshu
        {
            get { return _fenshu; }
            set { _fenshu = value; }
        }
        public decimal Yukou
        {
            get { return _yukou; }
            set { _yukou = value; }
        }
        public decimal BZYukou
        {
            get { return _bzyukou; }
            set { _bzyukou = value; }
        }
        public string OpTime
        {
            get { return _optime; }
            set { _optime = value; }
        }
        /// <summary>
        /// Yiling is an int rather than a bool, so any integer is kept.
        /// </summary>
        public int Yiling
        {
            get { return _yiling; }
            set { _yiling = value; }
        }
        /// <summary>
        /// 未就餐份数（未取餐）
        /// </summary>
        public int WeiFenshu { get; set; }
        /// <summary>
        /// Jiage is not computed from Yukou or Fenshu; it is only what the caller assigns.
        /// </summary>
        public decimal Jiage { get; set; }
        public Nullable<DateTime> LingyongRiqi
        {
            get { return _lingyongriqi; }
            set { _lingyongriqi = value; }
        }

        public string DeviceNo
        {
            get { return _deviceno; }
            set { _deviceno = value; }
        }
    }
}
