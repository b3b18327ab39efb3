/*
 * A category record keyed by CategoryID and grouped by GroupName, with a code, name, remark,
 * deleted flag, sort rank, four spare text fields and three vehicle counts. The string getters for
 * code, remark and M1–M4 turn null into an empty string, while the name and group setters refuse
 * null or empty values. Group has no storage of its own: it reads and writes GroupName through the
 * CategoryGroup enum, so the two always describe the same value.
 */
using System;

namespace Model
{
    [Serializable]
    public class AllCategory
    {
        /// <summary>
        /// Group stores these member names in GroupName as text, so renaming a member makes values
        /// stored under the old name fail to parse when Group is read.
        /// </summary>
        public enum CategoryGroup
        {
            ParkLane,
            ParkType,
            AIYJTYPE,
            设备
        }

        #region 基本属性
        private int _categoryid;
        private string _categorycode;
        private string _categoryname;
        private string _groupname;
        private string _remark;
        private bool _deleted;
        private int _rank;

        public int CategoryID
        {
            get { return _categoryid; }
            set { _categoryid = value; }
        }

        public string CategoryCode
        {
            get { return _categorycode ?? String.Empty; }
            set { _categorycode = value; }
        }

        public string CategoryName
        {
            // CategoryName has no null fallback: it returns null until first set, and after that
            // the setter allows only a non-empty value.
            get { return _categoryname; }
            set {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("类别名称不能为空");
                }
                _categoryname = value; }
        }

        public string GroupName
        {
            get { return _groupname; }
            set {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("所属组别/模块不能为空");
                }
                _groupname = value; }
        }

        public string Remark
        {
            get { return _remark ?? String.Empty; }
            set { _remark = value; }
        }

        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }

        /// <summary>
        /// Starting from an empty string, together with the null-coalescing getters, keeps M1–M4
        /// from ever reading back as null.
        /// </summary>
        private string _M1 = "";
        /// <summary>
        /// 扩展字段1
        /// </summary>
        public string M1
        {
            get { return _M1 ?? String.Empty; }
            set { _M1 = value; }
        }
        private string _M2 = "";
        /// <summary>
        /// 扩展字段2
        /// </summary>
        public string M2
        {
            get { return _M2 ?? String.Empty; }
            set { _M2 = value; }
        }
        private string _M3 = "";
        /// <summary>
        /// 扩展字段3
        /// </summary>
        public string M3
        {
            get { return _M3 ?? String.Empty; }
            set { _M3 = value; }
        }

        private string _M4 = "";
        /// <summary>
        /// 扩展字段4
        /// </summary>
        public string M4
        {
            get { return _M4 ?? String.Empty; }
            set { _M4 = value; }
        }
        #endregion

        /// <summary>
        /// 所属组别/模块,AI人脸类别里面，这个是分类
        /// </summary>
        public CategoryGroup Group
        {
            // Enum.Parse is case-sensitive and also takes numeric text: GroupName "ParkType" gives
            // ParkType, "2" gives AIYJTYPE, and null or an unknown name throws.
            get { return (CategoryGroup)Enum.Parse(typeof(CategoryGroup), GroupName); }
            // Writing goes through the GroupName setter, and an enum name is never empty, so this
            // path always passes that setter's check.
            set { GroupName = value.ToString(); }
        }

        private int _CLTotal;

       /// <summary>
       /// 车辆总数
       /// </summary>
        public int CLTotal
        {
            get { return _CLTotal; }
            set { _CLTotal = value; }
        }

        private int _ZCLTotal;
        /// <summary>
        /// 在场车辆
        /// </summary>
        public int ZCLTotal
        {
            get { return _ZCLTotal; }
            set { _ZCLTotal = value; }
        }

        private int _LCLTotal;
        /// <summary>
        /// 离场车辆
        /// </summary>
        public int LCLTotal
        {
            get { return _LCLTotal; }
           set { _LCLTotal = value; }
        }
       
    }
}
