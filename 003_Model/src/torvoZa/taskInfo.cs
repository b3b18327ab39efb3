using System.Collections.Generic;

namespace Model.torvoZa
{
    /// <summary>
    /// Task interface names: a task sent to a terminal carries one as interfaceName, and
    /// taskInfoResult.ashx picks the reply type by the name recorded for its taskNo.
    /// </summary>
    public static class TaskEnum
    {
        public const string personcreate = "personcreate";
        public const string personupdate = "personupdate";
        public const string persondelete = "persondelete";
        public const string personfindByPage = "personfindByPage";
        public const string createPasstime = "createPasstime";
        public const string permissionsCreate = "permissionsCreate";
        public const string facecreate = "facecreate";
        public const string faceupdate = "faceupdate";
        public const string facedelete = "facedelete";
        public const string newFindRecords = "newFindRecords";
        public const string newDeleteRecords = "newDeleteRecords";
        public const string setTime = "setTime";
        public const string setConfig = "setConfig";
        public const string restartDevice = "restartDevice";
        public const string devicereset = "devicereset";
        public const string opendoor = "opendoor";
        public const string information = "information";
    }

    /// <summary>
    /// A terminal asking for its next task.
    /// </summary>
    public class taskInfo
    {
        public string deviceKey { get; set; }
    }

    /// <summary>
    /// A terminal reporting a task's outcome; result is the JSON text of the reply, whose type
    /// depends on the task.
    /// </summary>
    public class taskInfoResult
    {
        public string deviceKey { get; set; }
        public string taskNo { get; set; }
        public string result { get; set; }
    }

    /// <summary>
    /// A task succeeded when result is 1 and success is true; otherwise msg says why.
    /// </summary>
    public class Root_Base
    {
        public int result { get; set; }
        public bool success { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// code names the terminal's error, e.g. LAN_EXP-3005 when the person already exists.
    /// </summary>
    public class taskInfoResult_OpenDoor : Root_Base
    {
        public string code { get; set; }
    }

    public class taskInfoResult_Data<T> : taskInfoResult_OpenDoor
    {
        public T data { get; set; }
    }

    /// <summary>
    /// One page of a paged query; index counts from 0 and size is the number of pages.
    /// </summary>
    public class PageInfo
    {
        public int index { get; set; }
        public int length { get; set; }
        public int size { get; set; }
    }

    public class setConfig_switchMode
    {
        public int switchMode { get; set; }
    }

    public class taskInfo_config<T> : taskInfo_back
    {
        public taskInfo_config(string _taskNo, string _interfaceName, bool _result) : base(_taskNo, _interfaceName, _result) { }
        public T config { get; set; }
    }

    public class taskInfo_deleteAllData : taskInfo_back
    {
        public taskInfo_deleteAllData(string _taskNo, string _interfaceName, bool _result) : base(_taskNo, _interfaceName, _result) { }
        public bool delete { get; set; }
    }

    /// <summary>
    /// id and personId "-1" delete every person.
    /// </summary>
    public class taskInfo_deleteAllEmp : taskInfo_back
    {
        public taskInfo_deleteAllEmp(string _taskNo, string _interfaceName, bool _result) : base(_taskNo, _interfaceName, _result) { }
        public string id { get; set; }
        public string personId { get; set; }
    }

    public class taskInfo_opendoor : taskInfo_back
    {
        public taskInfo_opendoor(string _taskNo, string _interfaceName, bool _result) : base(_taskNo, _interfaceName, _result) { }
        public int type { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// timestamp is Unix milliseconds, as text.
    /// </summary>
    public class taskInfo_setTime : taskInfo_back
    {
        public taskInfo_setTime(string _taskNo, string _interfaceName, bool _result) : base(_taskNo, _interfaceName, _result) { }
        public string timestamp { get; set; }
    }

    /// <summary>
    /// A scanned QR code; time is a Unix timestamp.
    /// </summary>
    public class qrCodeCallback
    {
        public string QRdata { get; set; }
        public string temperature { get; set; }
        public long time { get; set; }
    }
}

namespace Model.torvoZa.macpersonPage
{
    /// <summary>
    /// data of a personfindByPage reply.
    /// </summary>
    public class Root
    {
        public PageInfo pageInfo { get; set; }
        public List<PersonInfos> personInfos { get; set; }
    }

    /// <summary>
    /// id is the person id (Kaoqinhao), idcardNum the card number, iDNumber the ID-card number.
    /// </summary>
    public class PersonInfos
    {
        public string id { get; set; }
        public string idcardNum { get; set; }
        public string iDNumber { get; set; }
    }
}

namespace Model.torvoZa.attendancePage
{
    /// <summary>
    /// data of a newFindRecords reply.
    /// </summary>
    public class Root
    {
        public PageInfo pageInfo { get; set; }
        public List<attendanceInfo> records { get; set; }
    }
}
