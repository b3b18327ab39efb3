/*
 * Holds one entry or exit check record for a person as a serializable data object, where each
 * property reads and writes its own private field with no checks or conversion. Two fields start
 * with values other than the type default: temperature begins at -1 and the add time at the moment
 * the object is built. A record whose temperature was never set therefore reads -1, not 0.
 */
using System;


namespace Model
{
    [Serializable]
    public class FKEmpInOut
    {
        public FKEmpInOut()
        {
        }
        /// <summary>
        /// 体温
        /// </summary>
        private decimal _temperature = -1;
        private int _id;
        private DateTime _checktime;
        private string _photopath;
        private string _photoname;
        /// <summary>
        /// Takes the local clock when the object is constructed, not when the check happened;
        /// Checktime is separate and stays DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _addtime = DateTime.Now;
        /// <summary>
        /// These three are nullable, so a value that was never supplied stays null instead of
        /// reading as 0.
        /// </summary>
        private int? _everyday;
        private int? _machineid;
        private int? _inout;
        private int _empid;
        private string _kaoqinhao;
        /// <summary>
        /// Starts at 0, which the JKM summary lists as the normal state rather than -1, so a record
        /// built without setting JKM reads as normal.
        /// </summary>
        private int _jkm;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public DateTime Checktime
        {
            get { return _checktime; }
            set { _checktime = value; }
        }
        public string Photopath
        {
            get { return _photopath; }
            set { _photopath = value; }
        }
        public string Photoname
        {
            get { return _photoname; }
            set { _photoname = value; }
        }
        public int? EveryDay
        {
            get { return _everyday; }
            set { _everyday = value; }
        }
        public int? MachineID
        {
            get { return _machineid; }
            set { _machineid = value; }
        }
        public int? inout
        {
            get { return _inout; }
            set { _inout = value; }
        }
        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public string Kaoqinhao
        {
            get { return _kaoqinhao; }
            set { _kaoqinhao = value; }
        }
        public DateTime addtime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        public decimal temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }


        /// <summary>
        /// 健康码 0.正常 1.赋码  TZ：停止自动获取核酸检测结果 2.获取核算检测结果 -1.未赋码
        /// </summary>
        public int JKM
        {
            get { return _jkm; }
            set { _jkm = value; }
        }
    }
}
