/*
 * Holds the signed-in user's identity, role and limit strings as plain get/set properties over
 * private fields. No property checks or transforms its value. The class is marked [Serializable],
 * so the runtime's serializers can persist the whole object. ToDescription builds a one-line
 * summary from six of the properties. ClientIP sits outside the Model region and carries its own
 * empty-string default.
 */
using System;
using System.Xml.Serialization;
namespace Model
{
    /// <summary>
    /// Model:当前登录用户
    /// </summary>
    [Serializable]
    public class SysLoginUser
    {
        /// <summary>
        /// The constructor body is empty, and field initialisers run before it. Every field
        /// therefore holds its type default (0, false or null), except the three string fields
        /// given explicit empty values.
        /// </summary>
        public SysLoginUser()
        { }
        #region Model
        private int _id;
        private int _empid;
        private string _gonghao;
        private string _name;
        private int _deptid;
        private string _loginname;
        private string _password;
        private int _roleid;
        private int _RoleType;
        private string _rolename;
        private string _deptlimit;
        private string _cookie;
        private bool _canusezizhu;
        private string _GT_lunid;
        private string _GT_psd;
        /// <summary>
        /// _ChenBaoLimit starts as an empty string rather than null, and so does _BanZuLimit on the
        /// next line. Reading ChenBaoLimit or BanZuLimit on a fresh object yields an empty string
        /// unless a caller assigns null.
        /// </summary>
        private string _ChenBaoLimit = "";

        private string _BanZuLimit = "";
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }
        /// <summary>
        /// 人员ID
        /// </summary>
        public int EmpID
        {
            set { _empid = value; }
            get { return _empid; }
        }
        /// <summary>
        /// 工号
        /// </summary>
        public string Gonghao
        {
            set { _gonghao = value; }
            get { return _gonghao; }
        }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        /// <summary>
        /// 所属地区ID
        /// </summary>
        public int DeptID
        {
            set { _deptid = value; }
            get { return _deptid; }
        }
        /// <summary>
        /// 登录账号
        /// </summary>
        public string LoginName
        {
            set { _loginname = value; }
            get { return _loginname; }
        }
        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password
        {
            set { _password = value; }
            get { return _password; }
        }
        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleID
        {
            set { _roleid = value; }
            get { return _roleid; }
        }
        /// <summary>
        /// 0物业1外部用户 3外部三方系统临时用户
        /// </summary>
        public int RoleType
        {
            // The value is stored as a raw int with no check, so numbers outside the listed codes
            // are kept exactly as given.
            set { _RoleType = value; }
            get { return _RoleType; }
        }
        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName
        {
            set { _rolename = value; }
            get { return _rolename; }
        }
        /// <summary>
        /// ///扩展数据权限字段，机构树的父节点
        /// </summary>
        public string DeptLimit
        {
            set { _deptlimit = value; }
            get { return _deptlimit; }
        }
        /// <summary>
        /// //cookie串
        /// </summary>
        public string Cookie
        {
            set { _cookie = value; }
            get { return _cookie; }
        }
        /// <summary>
        /// 采编系统对接，层报应分权
        /// </summary>
        public string ChenBaoLimit
        {
            get { return _ChenBaoLimit; }
            set { _ChenBaoLimit = value; }
        }

        public string BanZuLimit
        {
            get { return _BanZuLimit; }
            set { _BanZuLimit = value; }
        }

        /// <summary>
        /// Reads false on a new instance until it is set.
        /// </summary>
        public bool CanUseZizhu
        {
            set { _canusezizhu = value; }
            get { return _canusezizhu; }
        }
        #endregion
        /// <summary>
        /// //用户描述
        /// </summary>
        /// <returns></returns>
        public string ToDescription()
        {
            // Inserts Name, LoginName, RoleID, RoleName, DeptID and EmpID in that order.
            // string.Format renders a null argument as empty text. On a fresh object the name and
            // account slots are blank and RoleID, DeptID and EmpID all show 0.
            return string.Format("用户名称:{0},登录账号:{1},角色ID:{2},角色名称:{3},所属地区ID:{4},人员ID:{5}", Name, LoginName, RoleID, RoleName, DeptID, EmpID);
        }

        /// <summary>
        /// Initialised to string.Empty, so ClientIP reads as empty rather than null until it is
        /// assigned.
        /// </summary>
        string _clientip = string.Empty;
        public string ClientIP
        {
            get { return _clientip; }
            set { _clientip = value; }
        }
    }
}
