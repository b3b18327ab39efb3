/*
 * Data types and helpers for a face terminal link driven by numbered commands. ExecutiveCondition,
 * DevicRecord and UserRecord are task rows tying a command type, device number, task id and state
 * together; token, user and device classes carry login and registration data. PulicResultData
 * holds process-wide lists of task entries, builds JSON replies with Newtonsoft.Json and appends
 * text log entries under the application's Log folder. PublicLock exposes static lock objects and
 * flags shared by every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Model.CountriesFace
{
    /// <summary>
    /// ExecutiveCondition, DevicRecord and UserRecord repeat the same command code list on ComType
    /// but keep their own State meanings, so a State number must be read against the class it came
    /// from: -1 is an upload failure here, a push failure in DevicRecord and a send failure in
    /// UserRecord.
    /// </summary>
    public class ExecutiveCondition
    {
       private int _id;
        /// <summary>
        /// ID,自增长
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _comtype;
        /// <summary>
        /// 命令的类型
        /// 100.读取服务器时间
        /// 101.读取通行记录
        /// 102.读取设备初始化信息
        /// 103.下载通行权限
        /// 104.设置人脸阈值
        /// 105.上传人员
        /// 106.删除人员
        /// 107.删除所有人员
        /// 108.初始化设备
        /// 109.卸载设备
        /// 110.开闸通行
        /// 111.拍照上传
        /// 112.云终端设备重启
        /// 113.设置语音广播内容
        /// 114.系统设备启动
        /// 133.获取设备人数
        /// </summary>
        public int ComType
        {
            get { return _comtype; }
            set { _comtype = value; }
        }

        private string _devicenumber;
        /// <summary>
        ///设备号
        /// </summary>
        public string DeviceNumber
        {
            get { return _devicenumber; }
            set { _devicenumber = value; }
        }

        /// <summary>
        /// AddTime is a string in the three task rows but a DateTime in UserDataList, so moving a
        /// value between them needs a format conversion.
        /// </summary>
        private string _addtime;
        /// <summary>
        /// 添加时间
        /// </summary>
        public string AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        private string _taskid;
        /// <summary>
        /// 任务号
        /// </summary>
        public string TaskID
        {
            get { return _taskid; }
            set { _taskid = value; }
        }

        private int _state;
        /// <summary>
        /// 执行命令后的状态
        /// -1上传失败
        /// 0新增成功
        /// 1更新成功
        /// 2删除成功
        /// 3通行记录获取成功
        /// -2原因
        /// </summary>
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        private string _account;
        /// <summary>
        /// 执行命令用户账号
        /// </summary>
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }
    }
    public class DevicRecord
    {

        private int _id;
        /// <summary>
        /// 自增长ID,主键
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _comtype;
        /// <summary>
        /// 发送的命令类型
        /// 100.读取服务器时间
        /// 101.读取通行记录
        /// 102.读取设备初始化信息
        /// 103.下载通行权限
        /// 104.设置人脸阈值
        /// 105.上传人员
        /// 106.删除人员
        /// 107.删除所有人员
        /// 108.初始化设备
        /// 109.卸载设备
        /// 110.开闸通行
        /// 111.拍照上传
        /// 112.云终端设备重启
        /// 113.设置语音广播内容
        /// 114.系统设备启动
        /// 133.获取设备人数
        /// </summary>
        public int ComType
        {
            get { return _comtype; }
            set { _comtype = value; }
        }
        /// <summary>
        /// JsonText holds a payload that is already serialized, as text; nothing in this class
        /// parses or checks it.
        /// </summary>
        private string _jsontext;
        /// <summary>
        /// 已经封装好的数据
        /// </summary>
        public string JsonText
        {
            get { return _jsontext; }
            set { _jsontext = value; }
        }

        private string _devicenumber;
        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceNumber
        {
            get { return _devicenumber; }
            set { _devicenumber = value; }
        }

        private string _addtime;
        /// <summary>
        /// 添加时间
        /// </summary>
        public string AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        private string _taskid;
        /// <summary>
        /// 优先获取最开始添加的任务
        /// </summary>
        public string TaskID
        {
            get { return _taskid; }
            set { _taskid = value; }
        }

        private int _state;
        /// <summary>
        /// 返回结果
        /// 0推送成功
        /// -1推送失败
        /// -2原因
        /// </summary>
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
    /// <summary>
    /// 申请TOCKEN
    /// </summary>
    public class GetToken : BaseClass
    {
        /// <summary>
        /// Version is added to the Account and Password inherited from BaseClass, so a token
        /// request serializes all three.
        /// </summary>
        public string Version { get; set; }
    }
    /// <summary>
    /// 数据结构
    /// </summary>
    public class BaseClass
    {
        /// <summary>
        /// Account and Password are inherited by GetToken, UserInformation and RegisteredDevs, so
        /// renaming either changes the JSON name in all three.
        /// </summary>
        public string Account { get; set; }

        public string Password { get; set; }

    }

    /// <summary>
    /// The envelope AddListData_ fills: result is text, which AddListData_ always sets to "0", and
    /// taskid echoes the caller's task id.
    /// </summary>
    public class Root
    {
        public string result { get; set; }
        public Content content { get; set; }
        public string msg { get; set; }
        public string taskid { get; set; }
    }

    /// <summary>
    /// Every field but comcount is object, so it serializes as whatever runtime value it holds; for
    /// a handled command AddListData_ puts the command data in exactly one field and an empty list
    /// in the rest.
    /// </summary>
    public class Content
    {
        public string comcount { get; set; }
        public object addemps { get; set; }
        public object deleteemps { get; set; }
        public object deleteallemps { get; set; }
        public object downemps { get; set; }
        public object servertime { get; set; }
        public object startdev { get; set; }
        public object downjl { get; set; }
        public object getdevsuser { get; set; }
        public object getdevsinform { get; set; }

        public object upgradedevs { get; set; }
    }

    /// <summary>
    /// result is an int here, unlike the string result of Root and ResponseText.
    /// </summary>
    public class DevicResult
    {
        public string device { get; set; }
        public int result { get; set; }
    }
    /// <summary>
    /// Adds Token and company identifiers to the inherited Account and Password; CompanyCode is an
    /// int, so a code with leading zeros or letters cannot be held.
    /// </summary>
    public class UserInformation : BaseClass//获取user需要的基类   
    {
        public string Token { get; set; }
        public int CompanyId { get; set; }
        public int CompanyCode { get; set; }
    }
    /// <summary>
    /// All fields are strings except user_type and passage, so numeric values such as comtype
    /// travel as text in this body.
    /// </summary>
    public class UploadUser
    {
        public string comid { get; set; }

        public string comtype { get; set; }

        public string name { get; set; }

        public string user_id { get; set; }

        /// <summary>
        /// iris_template and face_template are strings, so biometric templates travel as text
        /// inside this body.
        /// </summary>
        public string iris_template { get; set; }

        public string ic { get; set; }

        public string id_card { get; set; }

        public string enroll_type { get; set; }

        public string face_template { get; set; }

        public string filename { get; set; }

        public int user_type { get; set; }

        public int passage { get; set; }
    }

    public class Device
    {
        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceNumber { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备区域名称
        /// </summary>
        public string DeviceAreaName { get; set; }

        /// <summary>
        /// CompanyId and CompanyCode are ints here as in UserInformation, so the two classes carry
        /// them in the same form.
        /// </summary>
        public int CompanyId { get; set; }

        public int CompanyCode { get; set; }

        /// <summary>
        /// HttpUrl and UnregisteredUrl are plain strings; no format is checked when they are set.
        /// </summary>
        public string HttpUrl { get; set; }

        public string UnregisteredUrl { get; set; }
    }

    /// <summary>
    /// Entry type of the static lists in PulicResultData; JsonText is object here, unlike the
    /// string JsonText of the task rows, so it can hold a payload that is not yet serialized.
    /// </summary>
    public class UserDataList
    {
        /// <summary>
        /// 任务号
        /// </summary>
        public string TaskID { get; set; }
        /// <summary>
        /// 已经封装好的数据
        /// </summary>
        public object JsonText { get; set; }
        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceNumbe { get; set; }

        public string Account { get; set; }

        /// <summary>
        /// When not set, State and CmdType read 0 and AddTime reads DateTime.MinValue.
        /// </summary>
        public int State { get; set; }

        public int CmdType { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
    }

    /// <summary>
    /// Mixes static shared state with instance helpers: the lists and ResponseTaskID need no
    /// object, while AddListData_ and AddLgoToTXT read no instance field yet still need an instance
    /// to be called.
    /// </summary>
    public class PulicResultData
    {
        /// <summary>
        /// Assigned once during type initialization; static readonly prevents reassignment, and the
        /// value is readable by any code that can see this class.
        /// </summary>
        public static readonly String Key = "YOUR_KEY_HERE";
        
        /// <summary>
        /// Both lists are static and shared by every caller in the process; List&lt;T&gt; does no
        /// locking of its own, so concurrent writers need outside synchronization.
        /// </summary>
        public static List<UserDataList> UserDataList = new List<UserDataList>();
        /// <summary>
        /// 结果返回类型为完成状态
        /// </summary>
        public static List<UserDataList> ExecutionResult = new List<UserDataList>();
        /// <summary>
        /// 返回类型为带响应结果和响应信息
        /// </summary>
        /// <param name="result">响应结果</param>
        /// <param name="TaskID">任务编号</param>
        /// <param name="msg">响应内容</param>
        /// <returns>json字符串</returns>
        public static string ResponseTaskID(int result, object TaskID, String msg)
        {
            // For ResponseTaskID(0, "T1", "ok") the result is
            // {"result":"0","taskid":"T1","msg":"ok"}, with properties in ResponseText's
            // declaration order.
            ResponseText Content = new ResponseText();
            // result is turned into text, so -1 becomes "-1" in the JSON.
            Content.result = result.ToString();
            // taskid keeps the caller's object as it is, so a string serializes quoted, a number
            // such as 42 unquoted and null as null.
            Content.taskid = TaskID;
            Content.msg = msg;
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(Content);
            return json;
        }
        /// <summary>
        /// 添加结果返回类型为成功
        /// </summary>
        /// <param name="CmdType"></param>
        /// <param name="CmdData"></param>
        /// <param name="TaskID"></param>
        /// <returns></returns>
        public string AddListData_(int CmdType,object CmdData,  string TaskID)
        {
            // The switch fills result according to CmdType; Root always reports result "0" and the
            // same success message, whatever the command.
            Content result = new Content();
            Root Root = new Root();
            Root.msg = "获取成功";
            Root.result = "0";
            Root.taskid = TaskID;
            // One empty list instance is assigned to every field that does not receive CmdData, so
            // each of those fields serializes as an empty JSON array.
            List<string> strlist = new List<string>();
            string Json = null;
            // Handled codes and the field that receives CmdData: 100 servertime, 101 downjl, 103
            // downemps, 105 addemps, 106 deleteemps, 107 deleteallemps, 114 startdev, 117
            // upgradedevs, 119 getdevsinform, 133 getdevsuser. Any other code, such as 102,
            // matches no case.
            switch (CmdType)//根据数据类型来赋值
            {
                case 100:
                    {
                        // comcount is the text "1" in every handled case.
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        // servertime takes CmdData as given, so its JSON shape is whatever the
                        // caller passed, whether a string or an object.
                        result.servertime = CmdData;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 101:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = CmdData;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 103:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = CmdData;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 105:
                    {
                        result.comcount = "1";
                        // For CmdType 105 with a two-user list the reply reads
                        // {"result":"0","content":{"comcount":"1","addemps":[user1,user2],"deleteemps":[],...},"msg":"获取成功","taskid":TaskID},
                        // with every other content field [].
                        result.addemps = CmdData;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 106:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = CmdData;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 107:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = CmdData;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 114:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = CmdData;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 133:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = CmdData;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
                case 117:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = strlist;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = CmdData;
                        break;
                    }
                case 119:
                    {
                        result.comcount = "1";
                        result.addemps = strlist;
                        result.deleteallemps = strlist;
                        result.deleteemps = strlist;
                        result.downemps = strlist;
                        result.downjl = strlist;
                        result.getdevsinform = CmdData;
                        result.getdevsuser = strlist;
                        result.servertime = strlist;
                        result.startdev = strlist;
                        result.upgradedevs = strlist;
                        break;
                    }
            }
            // content is attached after the switch, so an unhandled code still yields a full Root
            // whose content has comcount and every other field null, written out as null.
            Root.content = result;
            Json = Newtonsoft.Json.JsonConvert.SerializeObject(Root); ;
            return Json;
        }
        /// <summary>
        /// 记录同步信息
        /// </summary>
        /// <param name="FileName">文件名称</param>
        /// <param name="logstring">日志内容信息</param>
        public void AddLgoToTXT(string FileName, string logstring)
        {
            // Any exception, such as an IOException while another writer holds the file or a
            // denied access, is caught and discarded, so the caller never learns that the entry
            // was lost.
            try
            {
                // The Log folder path is built by string concatenation under the application base
                // directory and FileName is appended as is; with "sync.txt" the file is
                // Log\sync.txt there.
                string logFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\";
                string fileFullPath = null;
                // The folder is created first because File.Create and StreamWriter do not create
                // missing directories.
                if (!System.IO.Directory.Exists(logFilePath))
                {
                    System.IO.Directory.CreateDirectory(logFilePath);
                }
                fileFullPath = logFilePath + FileName;
                if (!System.IO.File.Exists(fileFullPath))//判断该目录下是否存在该文件
                {
                    System.IO.FileStream fs = System.IO.File.Create(fileFullPath);
                    fs.Close();
                    fs.Dispose();
                }
                // The true argument opens the file in append mode, so earlier entries are kept and
                // each call adds one block at the end.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileFullPath, true))
                {
                    // The entry is built in memory first and written with one WriteLine call, so
                    // the whole block goes out in a single write.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // Each entry is a Time line, a 信息 line and a separator; WriteLine adds one
                    // more line break after the builder's own, so entries end up divided by a
                    // blank line.
                    sb.AppendLine("Time=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.AppendLine("信息：" + logstring);
                    sb.AppendLine("=====================================================================");
                    sw.WriteLine(sb.ToString());
                }
            }
            catch (Exception)
            { }
        }
    }
    public class ResponseText
    {
        public string result { get; set; }

        public Object taskid { get; set; }

        public String msg { get; set; }
    }

    #region 静态公共类
    /// <summary>
    /// Each bool is paired with an object of the same prefix; the objects suit lock statements,
    /// while the bools are plain static fields read and written by every thread, with no
    /// synchronization of their own.
    /// </summary>
    public class PublicLock
    {
        /// <summary>
        /// 静态锁用于验证用户登录死锁问题
        /// </summary>
        public static bool CheckUserBool = false;
        public static Object CheckUserObject = new object();

        /// <summary>
        /// 静态锁用于验证用户登录死锁问题
        /// </summary>
        public static bool CheckExecutionBool = false;
        public static Object CheckExecutionObject = new object();

        /// <summary>
        /// 静态锁用于验证用户登录死锁问题
        /// </summary>
        public static bool CheckUserAndExecutionBool = false;
        public static Object CheckUserAndExecutionObject = new object();
        /// <summary>
        /// 静态锁用于验证推送命令的并发错误
        /// </summary>
        public static object objLock = new Object();

        /// <summary>
        /// bool类型用户防止推送命令死锁
        /// </summary>
        public static bool Processing = false;
    }
    #endregion 静态公共类
    /// <summary>
    /// ComType and CmdType are separate properties with separate storage, so setting one leaves the
    /// other unchanged.
    /// </summary>
    public class UserRecord
    {
        private int _id;
        //自增ID,主键
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _ComType;
        /// <summary>
        /// 发送的命令类型
        /// 100.读取服务器时间
        /// 101.读取通行记录
        /// 102.读取设备初始化信息
        /// 103.下载通行权限
        /// 104.设置人脸阈值
        /// 105.上传人员
        /// 106.删除人员
        /// 107.删除所有人员
        /// 108.初始化设备
        /// 109.卸载设备
        /// 110.开闸通行
        /// 111.拍照上传
        /// 112.云终端设备重启
        /// 113.设置语音广播内容
        /// 114.系统设备启动
        /// 133.获取设备人数
        /// </summary>
        public int ComType
        {
            get { return _ComType; }
            set { _ComType = value; }
        }

        private string _account;
        /// <summary>
        /// 申请TOCKEN的对接账号
        /// </summary>
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }
        /// <summary>
        /// 命令的类型
        /// 100.读取服务器时间
        ///  101.读取通行记录
        ///  102.读取设备初始化信息
        ///  103.下载通行权限
        ///  104.设置人脸阈值
        ///  105.上传人员
        ///  106.删除人员
        ///  107.删除所有人员
        ///  108.初始化设备
        ///  109.卸载设备
        ///  110.开闸通行
        ///  111.拍照上传
        ///  112.云终端设备重启
        ///  113.设置语音广播内容
        /// 114.系统设备启动
        /// </summary>
        public int CmdType { get; set; }

        private string _jsontext;
        /// <summary>
        /// 已经封装好的数据
        /// </summary>
        public string JsonText
        {
            get { return _jsontext; }
            set { _jsontext = value; }
        }

        private string _devicenumber;
        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceNumber
        {
            get { return _devicenumber; }
            set { _devicenumber = value; }
        }

        private string _addtime;
        //添加时间
        public string AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        private string _taskid;
        /// <summary>
        /// 优先获取最开始添加的任务
        /// </summary>
        public string TaskID
        {
            get { return _taskid; }
            set { _taskid = value; }
        }

        private int _state;
        /// <summary>
        /// 返回结果
        /// 0.发送成功
        /// -1.发送失败记录，用于重远发送
        /// 1指令已接收 
        /// 2个预建立的DH连接已经完成
        /// 3人脸算法已开始执行
        /// 4人脸算法已执行完成
        /// 5人脸检测已通过 
        /// 6人脸认证服务器已返回结果
        /// 7人脸认证准备完成
        /// 8人脸认证开始执行 
        /// 9人脸认证执行完成
        /// 10终端监听到认证通过结果
        /// 11终端监听到认证通过产生的相机图片保存
        /// 12终端开始闸机模块工作
        /// 13闸机完成开门关门为止
        /// 14删除人员或删除所有人员执行成功
        /// 15反馈通行记录
        /// </summary>
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
    public class Repsonsedata
    {
        /// <summary>
        /// 传过来的数据类型
        /// </summary>
        public string sn { get; set; }
    }
    /// <summary>
    /// Adds a Token and a list of devices to the inherited Account and Password; Data here is the
    /// Model.CountriesFace.Data class below, not the nested Data types in other namespaces.
    /// </summary>
    public class RegisteredDevs : BaseClass
    {
        /// <summary>
        /// 传过来的数据类型
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 传过来的数据类型
        /// </summary>
        public List<Data> Data { get; set; }
    }
    /// <summary>
    /// DeleteFlag and ClearRecord are field-backed ints, so an omitted value in incoming JSON reads
    /// as 0.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 设备号
        /// </summary>
        public string MacSn { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string MacName { get; set; }
        private int _DeleteFlag;
        /// <summary>
        /// 是否要删除该设备
        /// 0是，1不
        /// </summary>
        public int DeleteFlag
        {
            get { return _DeleteFlag; }
            set { _DeleteFlag = value; }
        }

        private int _ClearRecord;
        public int ClearRecord
        {
            get { return _ClearRecord; }
            set { _ClearRecord = value; }
        }
    }
    /// <summary>
    /// recog_time is text and photoes carries the image as a base64 string, so both need parsing or
    /// decoding before use.
    /// </summary>
    public class UserRealTimeRecord
    {
        /// <summary>
        /// 设备号
        /// </summary>
        public string sn { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 实时识别时间
        /// </summary>
        public string recog_time { get; set; }
        /// <summary>
        /// 识别类型，1=人脸识别，2=虹膜识别
        /// </summary>
        public int recog_type { get; set; }
        /// <summary>
        /// 识别图片base64
        /// </summary>
        public string photoes { get; set; }
    }
}
