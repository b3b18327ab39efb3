/*
 * Builds access-log records for the business layer and hands each one, with a database name, to
 * the data-access layer's Add, returning whatever that call returns. Outside code can reach it
 * only through the static Instance, because the constructor is private. The user-based methods
 * take UserName from the login user, falling back to LoginName and then to an empty string. The
 * system-service methods write UserID -1 and a fixed service user name. Every record built here is
 * tagged as a module-operation log, with an empty Level and the current local time.
 */
using System;
using System.Data.SqlClient;

namespace BLL
{
    /// <summary>
    /// 访问日志类
    /// </summary>
    public class AccessLog
    {
        /// <summary>
        /// The one data-access object, shared by every call made through Instance.
        /// </summary>
        DAL.AccessLog dal = new DAL.AccessLog();
        private AccessLog() { }

        /// <summary>
        /// Single shared instance, created when the class is first used.
        /// </summary>
        public static readonly AccessLog Instance = new AccessLog();

        /// <summary>
        /// 添加访问日志
        /// </summary>
        /// <param name="m">日志</param>
        /// <returns></returns>
        public int Add(Model.AccessLog m, string dbName)
        {
            // Passes the caller's record through unchanged, so the caller must fill in every field
            // itself.
            return dal.Add(m, dbName);
        }
        /// <summary>
        /// 模块业务日志
        /// </summary>
        /// <param name="strLogType"></param>
        /// <param name="msg"></param>
        /// <param name="loginUser"></param>
        /// <returns></returns>
        public int AddModuleDo(String strLogType, string msg, Model.SysLoginUser loginUser, string ClientIP, string ClientName, string dbName)
        {
            // This writes back into the caller's loginUser object, so the fallback name stays on
            // it afterwards. Example: Name null and LoginName "u01" gives Name "u01"; both null
            // gives ""; a non-null Name is left as is.
            if (loginUser.Name == null && loginUser.LoginName == null) { loginUser.Name = ""; }
            else if (loginUser.Name == null && loginUser.LoginName != null) { loginUser.Name = loginUser.LoginName; }

            // ClientIP and ClientName come from the parameters here, not from loginUser.
            Model.AccessLog m = new Model.AccessLog()
            {
                CategoryEnum = Model.AccessLog.LogCategory.ModuleDoLog,
                UserID = loginUser.EmpID,
                UserName = loginUser.Name,
                ClientIP = ClientIP,
                ClientName = ClientName,
                Level = string.Empty,

                LogType = strLogType,
                Message = msg,
                LogDate = DateTime.Now
            };

            return dal.Add(m, dbName);
        }

        /// <summary>
        /// Same record as AddModuleDo, except the client IP is taken from loginUser.ClientIP and
        /// ClientName is left empty; it is saved through the pass-through Add overload.
        /// </summary>
        public int Add(Model.SysLoginUser loginUser, string strLogType, string msg, string dbName)
        {
            if (loginUser.Name == null && loginUser.LoginName == null) { loginUser.Name = ""; }
            else if (loginUser.Name == null && loginUser.LoginName != null) { loginUser.Name = loginUser.LoginName; }
            return Add(new Model.AccessLog()
            {
                CategoryEnum = Model.AccessLog.LogCategory.ModuleDoLog,
                UserID = loginUser.EmpID,
                UserName = loginUser.Name,
                ClientIP = loginUser.ClientIP,
                ClientName = "",
                Level = string.Empty,

                LogType = strLogType,
                Message = msg,
                LogDate = DateTime.Now
            }, dbName);
        }

        /// <summary>
        /// 模块业务日志
        /// </summary>
        /// <param name="strLogType"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int AddModuleDoBySysServer(String strLogType, string msg, string ClientIP, string ClientName, string dbName)
        {
            // Used when there is no logged-in user: UserID -1 and the fixed user name mark the
            // entry as written by the system service.
            Model.AccessLog m = new Model.AccessLog()
            {
                CategoryEnum = Model.AccessLog.LogCategory.ModuleDoLog,
                UserID = -1,
                UserName = "系统服务",
                ClientIP = ClientIP,
                ClientName = ClientName,
                Level = string.Empty,

                LogType = strLogType,
                Message = msg,
                LogDate = DateTime.Now
            };

            return dal.Add(m, dbName);
        }

        public int AddModuleDoBySysServer(String strLogType, string msg, string dbName)
        {
            // Same as the overload above, but for calls made on the server itself, so the client
            // IP is fixed to loopback and the client name is fixed.
            Model.AccessLog m = new Model.AccessLog()
            {
                CategoryEnum = Model.AccessLog.LogCategory.ModuleDoLog,
                UserID = -1,
                UserName = "系统服务",
                ClientIP = "127.0.0.1",
                ClientName = "服务器",
                Level = string.Empty,

                LogType = strLogType,
                Message = msg,
                LogDate = DateTime.Now
            };

            return dal.Add(m, dbName);
        }
    }


}
