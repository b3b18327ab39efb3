/*
 * Serializable record for one snapshot check: who was seen (EmpId, Name, Shenfenzheng), where
 * (DeptID, MachineID, AreaID), when (CheckTime and addtime) and which photo file. Properties map
 * one-to-one onto private fields. addtime takes the local clock at construction and Shenfenzheng
 * starts as "" rather than null.
 */
using System;

namespace Model.MegVii
{
    [Serializable]
    public class AISnapRec
    {
        public AISnapRec()
        {
        }

        #region Parameters

        private int _id;
        private int _DeptID;
        private int _empid;
        private string _name;
        private DateTime _checktime;
        private int _validstatus;
        private string _shenfenzheng = "";
        private int? _machineid;
        /// <summary>
        /// MachineID and AreaID are nullable, so an absent location stays null instead of 0.
        /// </summary>
        private int? _areaid;
        private DateTime _addtime = DateTime.Now;
        /// <summary>
        /// Nullable here, unlike FKEmpInOut, which starts at -1, and MachineYzList, which starts at
        /// 0, so an absent reading is null in this class.
        /// </summary>
        private decimal? _temperature;
        private string _photoname;
        private string _photopath;
        private string _sourcetable;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int DeptID
        {
            get { return _DeptID; }
            set { _DeptID = value; }
        }
        /// <summary>
        /// Spelled EmpId where the other models use EmpID, so a case-sensitive name-based binder
        /// treats them as different fields.
        /// </summary>
        public int EmpId
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public DateTime CheckTime
        {
            get { return _checktime; }
            set { _checktime = value; }
        }
        public int ValidStatus
        {
            get { return _validstatus; }
            set { _validstatus = value; }
        }
        public string Shenfenzheng
        {
            get { return _shenfenzheng; }
            set { _shenfenzheng = value; }
        }
        public int? MachineID
        {
            get { return _machineid; }
            set { _machineid = value; }
        }
        public int? AreaID
        {
            get { return _areaid; }
            set { _areaid = value; }
        }
        public DateTime addtime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }
        public decimal? temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }
        public string photoname
        {
            get { return _photoname; }
            set { _photoname = value; }
        }
        public string photopath
        {
            get { return _photopath; }
            set { _photopath = value; }
        }
        public string SourceTable
        {
            get { return _sourcetable; }
            set { _sourcetable = value; }
        }
        #endregion
    }
}
