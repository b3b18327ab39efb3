/*
 * Plain settings holder with an explicit backing field behind every property, so reads and writes
 * pass straight through with no checks. A new instance reads null for its strings, zero for its
 * numbers, false for its bools and DateTime.MinValue for both dates.
 */
using System;

namespace Model
{
    public class MachinesPsPara
    {
        private int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _mjjspsd; public string mjjspsd { get { return _mjjspsd; } set { _mjjspsd = value; } }
        private bool _htjc; public bool htjc
        {
            get { return _htjc; }
            set { _htjc = value; }
        }
        /// <summary>
        /// dbfz, kzfz, htfz, chdfz and zlfz are decimal, so fractional values keep exact decimal
        /// digits instead of binary floating-point rounding.
        /// </summary>
        private decimal _dbfz; public decimal dbfz
        {
            get
            { return _dbfz; }
            set { _dbfz = value; }
        }
        private decimal _kzfz; public decimal kzfz
        {
            get
            {
                return _kzfz;
            }
            set { _kzfz = value; }
        }
        private decimal _htfz; public decimal htfz
        {
            get
            {
                return _htfz;
            }
            set { _htfz = value; }
        }
        private decimal _chdfz; public decimal chdfz
        {
            get
            {
                return _chdfz;
            }
            set { _chdfz = value; }
        }
        private decimal _zlfz; public decimal zlfz
        {
            get
            {
                return _zlfz;
            }
            set { _zlfz = value; }
        }
        private DateTime _modifytime; public DateTime Modifytime
        {
            get
            {
                return _modifytime;
            }
            set { _modifytime = value; }
        }
        /// <summary>
        /// Deleted and DeleteDate are independent: setting Deleted leaves DeleteDate at
        /// DateTime.MinValue unless it is also set.
        /// </summary>
        private bool _deleted; public bool Deleted { get { return _deleted; } set { _deleted = value; } }
        private DateTime _deletedate; public DateTime DeleteDate { get { return _deletedate; } set { _deletedate = value; } }
        private string _name; public string Name { get { return _name; } set { _name = value; } }
        private string _url; public string url { get { return _url; } set { _url = value; } }
        private string _wsurl; public string wsurl { get { return _wsurl; } set { _wsurl = value; } }
        /// <summary>
        /// txfs, txfsgs and sbjl default to 0, so an unset value cannot be told apart from an
        /// explicit 0.
        /// </summary>
        private int _txfs; public int txfs { get { return _txfs; } set { _txfs = value; } }
        private int _txfsgs; public int txfsgs { get { return _txfsgs; } set { _txfsgs = value; } }
        private int _sbjl; public int sbjl { get { return _sbjl; } set { _sbjl = value; } }
        private string _gjglypsd; public string gjglypsd { get { return _gjglypsd; } set { _gjglypsd = value; } }
        private string _glypsd; public string glypsd { get { return _glypsd; } set { _glypsd = value; } }
    }
}
