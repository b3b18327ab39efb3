using System;

namespace Model
{
    /// <summary>
    /// 用户登录类
    /// </summary>
    [Serializable]
    public class AccessLog
    {
        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogCategory
        {
            /// <summary>
            /// 登陆
            /// </summary>
            Login,
            /// <summary>
            /// 接入
            /// </summary>
            Access,
            /// <summary>
            /// 在线
            /// </summary>
            Online,
            /// <summary>
            /// 功能操作
            /// </summary>
            ModuleDo,
            ModuleDoLog
        }
        /// <summary>
        /// 所有的日志类型
        /// </summary>
        public enum AllLogType
        {
            /// <summary>
            /// 人脸识别普通
            /// </summary>
            人脸识别,
            /// <summary>
            /// 人脸识别WO的日志
            /// </summary>
            人脸识别WO,
            /// <summary>
            /// 人脸识别照骗MD
            /// </summary>
            人脸识别PS,
            /// <summary>
            /// 人脸识别红外ST
            /// </summary>
            人脸识别ST,
            /// <summary>
            /// 人脸识别YZT
            /// </summary>
            人脸识别YZT,
            /// <summary>
            /// 人脸识别会话ZenFace(数据格式有了变化)
            /// </summary>
            人脸消费,
            /// <summary>
            /// 人脸锁的日志记录
            /// </summary>
            人脸锁,
            /// <summary>
            /// Bisen停车的日志
            /// </summary>
            Bisen停车,
            /// <summary>
            /// 真趣定位卡设备的日志
            /// </summary>
            真趣定位卡,
            /// <summary>
            /// 精视停车道闸日志
            /// </summary>
            JS停车,
            /// <summary>
            /// 乐士通停车日志
            /// </summary>
            LST停车,
            /// <summary>
            /// AI安防日志
            /// </summary>
            AI人脸识别,
            // Log categories the callers name; only the name is stored (ToString), so each is distinct.
            ALog, APP日志, BackZT, ConSync, CrcIn, CrcOut, DataReport, DoorControl, ERROR,
            ElveDorDebug, EventInfoJKM, Ex, Exception, FF, FK, FeedBack, HR, Handle, HttpAPI, INFO,
            JCCRecord, JSVNC, Jkm, KQJL, Mitenix, MyLog, NetWork, Park, ParkApi, SYS, System, TCP,
            TEST, TOMA, TimeAccessLog, UnHandle, UnReg, WebSerException, WebSocket, callback,
            default_, eDeviceSdkModule, err, ignore, info, light, masterException, param, paramter,
            yc, 人脸识别WO_1, 人脸钥匙获取命令失败, 佳顺车牌识别, 停车场, 出入记录信息上报异常, 删除图片0,
            动作记录, 发卡器, 启动服务, 监控日志, 硬件通讯, 程序流程日志, 非法用户, 餐饮机人脸命令
        }
        private int _userID;
        /// <summary>
        /// 用户编号
        /// </summary>
        public int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        public int ID {get;set;}

        /// <summary>
        /// Starts empty, not null, so Category returns null only if null is assigned.
        /// </summary>
        private string _category = String.Empty;// char(20) DEFAULT '' COMMENT '日志类型，登录、被调用、模块触发',
        /// <summary>
        /// 日志类型，登录、被调用、模块触发，字符串类型
        /// </summary>
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }
        /// <summary>
        /// 日志类型，登录、被调用、模块触发
        /// </summary>
        public LogCategory CategoryEnum
        {
            // Enum.Parse is case-sensitive. It throws ArgumentException on an empty string or an
            // unknown name, and ArgumentNullException on null, so reading this before Category or
            // CategoryEnum is set throws. A numeric string such as "1" parses to Access.
            get
            {
                return (LogCategory)(Enum.Parse(typeof(LogCategory), _category)); 
            }
            set
            {
                // Stores the member name, e.g. ModuleDo becomes "ModuleDo".
                _category = value.ToString();
            }
        }


        private string _userName = String.Empty;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private string _clientIP = String.Empty;// char(20) DEFAULT '' COMMENT '客户端IP',
        /// <summary>
        /// 客户端IP
        /// </summary>
        public string ClientIP
        {
            get { return _clientIP; }
            set { _clientIP = value; }
        }

        private string _clientName = String.Empty;
        /// <summary>
        /// 客户端名
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }


        /// <summary>
        /// 级别，useless
        /// </summary>
        public string Level {get;set;}

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime LogDate {get;set;}

        private string _message = String.Empty;
        /// <summary>
        /// 日志消息
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        private string _LogType = String.Empty;
        /// <summary>
        /// 消息编号，枚举里的类型AllLogType
        /// </summary>
        public string LogType
        {
            get { return _LogType; }
            set { _LogType = value; }
        }

    }
}
