/*
 * Four serializable data holders for people records, each a set of properties backed one-to-one by
 * private fields with no logic. FKUserDetail carries identity fields plus face-matching context:
 * photo path, image, database name, IP, an LTPCache value and a processed flag. FKUserDetailBase
 * repeats only its EmpID, Name, Shenfenzheng and IsBlack fields, EmpAreaDetailBase links a person
 * to an area ID, and FKUserDetailBase_HL holds a status and address-related strings. None of the
 * classes inherit from one another, so a shared field is a separate copy in each class and a
 * change to one has to be repeated by hand in the others.
 */
using System;

namespace Model
{
    [Serializable]
    public class FKUserDetail
    {
        public FKUserDetail()
        {
        }
        /// <summary>
        /// AddTime takes the local clock at construction, so every new instance is stamped even if
        /// the caller never sets it.
        /// </summary>
        private DateTime _addtime = DateTime.Now;
        string _photoPath;
        string _img;
        string _dbName;
        string _ip;
        /// <summary>
        /// Starts false and is exposed as HasDeal near the end of the region rather than next to
        /// the other context fields.
        /// </summary>
        bool _HasDeal;
        /// <summary>
        /// The mac property returns whatever LTPCache reference was assigned and is null until
        /// then.
        /// </summary>
        LTPCache _mac;

        #region Parameters
        public string photoPath
        {
            get { return _photoPath; }
            set { _photoPath = value; }
        }
        public string img
        {
            get { return _img; }
            set { _img = value; }
        }
        public string dbName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }
        public string ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public LTPCache mac
        {
            get { return _mac; }
            set { _mac = value; }
        }



        private int _empid;
        private string _name;
        private string _shenfenzheng;
        /// <summary>
        /// Starts false, so IsBlack reads false for any record where it was never set.
        /// </summary>
        private bool _isblack;
        private string _imagezjurl;
        private string _imageurl;
        private string _remark;
        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Shenfenzheng
        {
            get { return _shenfenzheng; }
            set { _shenfenzheng = value; }
        }
        public bool IsBlack
        {
            get { return _isblack; }
            set { _isblack = value; }
        }
        public string ImageZJUrl
        {
            get { return _imagezjurl; }
            set { _imagezjurl = value; }
        }
        public string ImageUrl
        {
            get { return _imageurl; }
            set { _imageurl = value; }
        }
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        public bool HasDeal
        {
            get { return _HasDeal; }
            set { _HasDeal = value; }
        }
        public DateTime AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }
        #endregion
    }
    [Serializable]
    public class FKUserDetailBase
    {
        public FKUserDetailBase()
        {
        }

        #region Parameters
        /// <summary>
        /// These four fields mirror the first identity fields of FKUserDetail by name and type, but
        /// values do not flow between the two classes automatically.
        /// </summary>
        private int _empid;
        private string _name;
        private string _shenfenzheng;
        private bool _isblack;

        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Shenfenzheng
        {
            get { return _shenfenzheng; }
            set { _shenfenzheng = value; }
        }
        public bool IsBlack
        {
            get { return _isblack; }
            set { _isblack = value; }
        }
        #endregion

    }
    [Serializable]
    public class EmpAreaDetailBase
    {
        public EmpAreaDetailBase()
        {
        }

        private int _empid;
        private string _name;
        /// <summary>
        /// AreaID is a string here, so a numeric area ID has to be converted by whoever fills it.
        /// </summary>
        private string _AreaID;
        private string _SourceTable;
        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string AreaID
        {
            get { return _AreaID; }
            set { _AreaID = value; }
        }
        
    }
    [Serializable]
    public class FKUserDetailBase_HL
    {
        public FKUserDetailBase_HL()
        {
        }

        #region Parameters
        /// <summary>
        /// Status and EmpID default to 0, and only FKZYAddress starts as an empty string, so FKCQ
        /// and FKZYAddressIDS read null while FKZYAddress reads "" until assigned.
        /// </summary>
        private int _Status;
        private int _empid;
        private string _FKCQ;
        private string _FKZYAddressIDS;
        private string _FKZYAddress = "";

        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }

        public int Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        public string FKCQ
        {
            get { return _FKCQ; }
            set { _FKCQ = value; }
        }
        public string FKZYAddressIDS
        {
            get { return _FKZYAddressIDS; }
            set { _FKZYAddressIDS = value; }
        }
        public string FKZYAddress
        {
            get { return _FKZYAddress; }
            set { _FKZYAddress = value; }
        }
        #endregion

    }
}
