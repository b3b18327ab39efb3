/*
 * Serializable, partial record of one command entry. It refers to an EmpID and a MacID and carries
 * a command number and name. It also stores the creator's ID, name and creation time, an operation
 * time, an OperSing int and a remark. Every property reads and writes its private field directly,
 * with no validation.
 */
using System;
namespace Model
{
    [Serializable]
    public partial class TK_MacCmd
    {
        private int _id;
        private string _remark;
        private string _creatername;
        private int _empid;
        private int _macid;
        private string _commandnum;
        private string _commandname;
        private int _createrid;
        /// <summary>
        /// CreaterTime and OperTime are non-nullable DateTime. An instance whose times were never
        /// set reads DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _creatertime;
        private DateTime _opertime;
        /// <summary>
        /// An int with no default given, so it reads 0 on a new instance.
        /// </summary>
        private int _opersing;
        public TK_MacCmd()
        { }
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        public string CreaterName
        {
            get { return _creatername; }
            set { _creatername = value; }
        }
        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public int MacID
        {
            get { return _macid; }
            set { _macid = value; }
        }
        /// <summary>
        /// CommandNum is a string, so leading zeros or non-numeric text are kept exactly as
        /// supplied.
        /// </summary>
        public string CommandNum
        {
            get { return _commandnum; }
            set { _commandnum = value; }
        }
        public string CommandName
        {
            get { return _commandname; }
            set { _commandname = value; }
        }
        public int CreaterID
        {
            get { return _createrid; }
            set { _createrid = value; }
        }
        public DateTime CreaterTime
        {
            get { return _creatertime; }
            set { _creatertime = value; }
        }
        public DateTime OperTime
        {
            get { return _opertime; }
            set { _opertime = value; }
        }
        public int OperSing
        {
            get { return _opersing; }
            set { _opersing = value; }
        }
    }
}
