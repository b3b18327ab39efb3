/*
 * Holds the device exchange shapes. Each Accept* item echoes a command's comid and comtype with a
 * string result and msg. AcceptRoot gathers these items into lists by command kind and is what
 * FeedBack.content carries. AddempsItem, DeleteempsItem, DownempsItem, Deleteallemps and Downjl
 * are the command types that GetRequest.RootR holds. AccUploadAttendance wraps an Identify whose
 * logs are AcceptLogsItem records, and RsEmpPhoto pairs photo bytes and URLs with an employee id.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;

namespace Model
{
    /// <summary>
    /// json
    /// </summary>
    [Serializable]
    public class RsEmpPhoto
    {
        /// <summary>
        /// Only ImageZJUrl gets a starting value, so it reads "" on a new instance. ImageUrl, From,
        /// QRCode and both byte arrays read null until set. [Serializable] covers every field, the
        /// byte arrays included.
        /// </summary>
        string _ImageZJUrl = "";
        public RsEmpPhoto() { }
        string _From;
        public string From
        {
            get { return _From; }
            set { _From = value; }
        }
        int _empid;
        public int EmpID
        {
            get { return _empid; }
            set { _empid = value; }
        }
        int _Random;
        public int Random
        {
            get { return _Random; }
            set { _Random = value; }
        }
        /// <summary>
        /// ByteData and ByteZJ return the same array reference they were given, so a caller that
        /// edits the array's contents also changes this object's data.
        /// </summary>
        byte[] _bytedata;
        public byte[] ByteData
        {
            get { return _bytedata; }
            set { _bytedata = value; }
        }
        byte[] _ByteZJ;
        public byte[] ByteZJ
        {
            get { return _ByteZJ; }
            set { _ByteZJ = value; }
        }
        string _imageurl;
        public string ImageUrl
        {
            get { return _imageurl; }
            set { _imageurl = value; }
        }
         public string ImageZJUrl
        {
            get { return _ImageZJUrl; }
            set { _ImageZJUrl = value; }
        }

        string _QRCode;
        public string QRCode
        {
            get { return _QRCode; }
            set { _QRCode = value; }
        }
        public string WebSerID { get; set; }
    }
    /// <summary>
    /// 子model
    /// </summary>
    public class AcceptAddempsItem
    {
        /// <summary>
        /// result and msg are strings, so any check of a success code compares text, not numbers.
        /// </summary>
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
    }
    public class AcceptDeleteallemps
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
    }
    public class AcceptDeleteempsItem
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
    }
    public class AcceptDownempsItem
    {
        /// <summary>
        /// msg starts as "" so a downemps reply carries an empty message instead of null when no
        /// text is set. The other strings start null.
        /// </summary>
        public AcceptDownempsItem()
        {
            msg = "";
        }
        public string comid { get; set; }
        public string comtype { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
        public string photo { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// recog_time and temperature are kept as text here, while LogsItem holds recog_time as a
        /// DateTime. Moving between the two means parsing.
        /// </summary>
        public string recog_time { get; set; }
        public string temperature { get; set; }
    }
    public class AcceptDownjl
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
        public string photo { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
        public string recog_time { get; set; }
        public string temperature { get; set; }
    }
    /// <summary>
    /// One record in Identify.logs. recog_type is an int here, unlike LogsItem, where it is a
    /// string.
    /// </summary>
    public class AcceptLogsItem
    {
        public string sn { get; set; }
        public string user_id { get; set; }
        public string recog_time { get; set; }
        public int recog_type { get; set; }
        /// <summary>
        /// photoes, photo and photos are three separate strings; nothing here fills one from
        /// another.
        /// </summary>
        public string photoes { get; set; }
        public string photo { get; set; }
        public string photos { get; set; }
        /// <summary>
        ///温度
        /// </summary>
        public string temperature { get; set; }
        /// <summary>
        /// 核酸信息
        /// </summary>
        public HealthInfoYf healthInfo { get; set; }
    }

    /// <summary>
    /// 核酸信息
    /// </summary>
    public class HealthInfoYf
    {
        public string code { get; set; }

        /// <summary>
        /// controlAreaError is the only bool. Codes, dates, statuses and vaccinate are all kept as
        /// unparsed strings.
        /// </summary>
        public bool controlAreaError { get; set; }

        public string idCard { get; set; }
        public string name { get; set; }

        public string nucleicDate { get; set; }

        public string nucleicDateTime { get; set; }

        public string nucleicStatus { get; set; }

        public string qrCodeStatus { get; set; }

        public string vaccinate { get; set; }
    }

    /// <summary>
    /// 父Model
    /// </summary>
    public class AcceptRoot
    {
        /// <summary>
        /// comcount is a plain int that nothing here ties to the list lengths. Every other member
        /// is a list, including kinds that RootR holds as one object, so a reply can answer several
        /// commands of one kind.
        /// </summary>
        public int comcount { get; set; }
        public List<AcceptAddempsItem> addemps { get; set; }
        public List<AcceptDeleteempsItem> deleteemps { get; set; }
        public List<AcceptDeleteallemps> deleteallemps { get; set; }
        public List<AcceptDownempsItem> downemps { get; set; }
        public List<AcceptServertime> servertime { get; set; }
        public List<AcceptStartdev> startdev { get; set; }
        /// <summary>
        /// deleteAll reuses AcceptStartdev, so a change to that type changes both startdev and
        /// deleteAll.
        /// </summary>
        public List<AcceptStartdev> deleteAll { get; set; }
        public List<AcceptDownjl> downjl { get; set; }
        public List<GetDevsUser> getdevsuser { get; set; }
        public List<GetDevsInform> getdevsinform { get; set; }
        public List<upgradedevs> upgradedevs { get; set; }
        /// <summary>
        /// opendoor, addPsUrl and addPsPara all hold opendoors items, so these three reply kinds
        /// share one shape.
        /// </summary>
        public List<opendoors> opendoor { get; set; }
        public List<opendoors> addPsUrl { get; set; }
        public List<opendoors> addPsPara { get; set; }
    }
    public class AcceptServertime
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
    }
    public class AcceptStartdev
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
    }
    public class AccUploadAttendance
    {
        public string sn { get; set; }
        public Identify content { get; set; }
    }
    public class AddempsItem
    {
        /// <summary>
        /// The constructor sets name, user_id, ic, id_card, face_template, finger_template and
        /// passtime to "", and enroll_type to "0". A partly filled item still carries those members
        /// with empty values, while comid, empid, comtype and phone stay null until set.
        /// </summary>
        public AddempsItem()
        {
            name = "";
            user_id = "";
            ic = "";
            id_card = "";
            enroll_type = "0";
            face_template = "";
            finger_template = "";
            passtime = "";
        }
        public string comid { get; set; }
        public string empid { get; set; }
        public string comtype { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
        public string ic { get; set; }
        public string id_card { get; set; }
        public string phone { get; set; }
        public string enroll_type { get; set; }
        public string face_template { get; set; }
        public string finger_template { get; set; }
        public string passtime { get; set; }
    }
    public class Blacklist
    {
        public List<BlacklistContentItem> content { get; set; }
    }
    public class BlacklistContentItem
    {
        public string sn { get; set; }
        public string recog_time { get; set; }
        public string photo { get; set; }
    }
    /// <summary>
    /// Holds just the comid and comtype pair. The command types here each declare that pair
    /// themselves instead of inheriting it from this class.
    /// </summary>
    public class CommandBase
    {
        public string comid { get; set; }
        public string comtype { get; set; }
    }
    public class Deleteallemps
    {
        public string comid { get; set; }
        public string comtype { get; set; }
    }
    public class DeleteempsItem
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
    }
    /// <summary>
    /// 删除用户接口数据结构
    /// </summary>
    public class DeletePerson
    {
        public int type { get; set; }
        public string user_id { get; set; }
        public string comid { get; set; }
        public string time { get; set; }
    }
    public class Detail
    {
        public string result { get; set; }
        public string comid { get; set; }
        public string msg { get; set; }
    }
    /// <summary>
    /// Mixes iris and face data for one user. iris_count is an int beside the iris_template string,
    /// and nothing checks that the two agree.
    /// </summary>
    public class DevivePacketWebSvr
    {
        public string comid { get; set; }
        public string user_id { get; set; }
        public string name { get; set; }
        public string work_sn { get; set; }
        public string iris_template { get; set; }
        public string ic { get; set; }
        public string id_card { get; set; }
        public int iris_count { get; set; }
        public string enroll_type { get; set; }
        public string face_template { get; set; }
    }
    public class DownempsItem
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
    }
    /// <summary>
    /// 指令结构
    /// </summary>
    public class Downjl
    {
        /// <summary>
        /// start and end are strings with no enforced format or order, so nothing stops end from
        /// preceding start.
        /// </summary>
        public string comid { get; set; }
        public string comtype { get; set; }
        public string start { get; set; }
        public string end { get; set; }
    }

  
}
