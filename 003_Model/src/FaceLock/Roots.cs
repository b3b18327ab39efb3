/*
 * Request and reply shapes for an HTTP lock-management service, plus a Url helper that builds its
 * endpoint addresses from a host and, for most calls, a device serial number. The body classes
 * carry request fields for registering, updating and deleting keys, remote unlock, start/stop,
 * channel attributes and dynamic password queries. BindLock, RegRoot and QdsRoot share the same
 * result, code, msg and data envelope and differ only in the type of data. Roots and Results are
 * the two wrappers with constructors, and every other class is a plain property bag for name-based
 * JSON binding.
 */
using System;

namespace Model.FaceLock
{
    public class Roots
    {
        /// <summary>
        /// Casts the enum to its integer value, so serialized output carries a number rather than
        /// the enum name; data stays null with this overload.
        /// </summary>
        public Roots(EnumResult result ,string msg)
        {
            this.result = (int)result;
            this.msg = msg;
        }

        /// <summary>
        /// Same as the two-argument constructor but also attaches a payload of any type, which is
        /// serialized as whatever object is passed.
        /// </summary>
        public Roots(EnumResult result, string msg, object data)
        {
            this.result = (int)result;
            this.msg = msg;
            this.data = data;
        }

        ////结果
        public int result { get; set; }

        ////消息
        public string msg { get; set; }

        ////数据
        public object data { get; set; }
    }

    /// <summary>
    /// Unlike Roots, result is a bool, data is a string and code is supplied directly as an int
    /// rather than derived from an enum.
    /// </summary>
    public class Results
    {
        public Results(int code,bool result, string msg, string data)
        {
            this.code = code;
            this.result = result;
            this.msg = msg;
            this.data = data;
        }

        /// <summary>
        /// Results carries both a numeric code and a bool result, so callers can report failure
        /// with a specific code while result stays false.
        /// </summary>
        public int code { get; set; }

        ////结果
        public bool result { get; set; }

        ////消息
        public string msg { get; set; }

        ////数据
        public string data { get; set; }
    }


    ////绑定门禁返回对象
    public class BindLock
    {
        ////结果
        public bool result { get; set; }
        ////代码
        public int code { get; set; }
        ////消息
        public string msg { get; set; }
        ////数据
        public string data { get; set; }

    }



    #region   获取token
    /// <summary>
    /// Property names use snake_case to match the standard OAuth2 token reply fields, so name-based
    /// deserialization binds them without attributes; Url.GetToken requests such a token with the
    /// client_credentials grant.
    /// </summary>
    public class GetToken
    {
        ////访问令牌  {{token}}
        public string access_token { get; set; }
        ////过期时间
        public Int64 expires_in { get; set; }
        ////服务
        public string scope { get; set; }
        /// 令牌类型
        public string token_type { get; set; }
    }
    #endregion

    #region   人脸信息注册表
    //人脸信息注册表
    public class RegBody
    {
        /// <summary>
        ///用户id非必传
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        ///非必传
        /// </summary>
        public int comtype { get; set; }
        /// <summary>
        ///非必传0、1、2（0：不覆盖；1：远程覆盖本地（默认）；2：本地覆盖远程）
        /// </summary>
        public string forceAdd { get; set; }
        /// <summary>
        ///必传门禁用户编号(如果forceAdd为1，本地不覆盖远程，keyInfo为鉴权编码)
        /// </summary>
        public string keyInfo { get; set; }
        /// <summary>
        /// A class reference, so the whole time-limit block is null unless a caller creates a
        /// KeyLimitDto1 for it.
        /// </summary>
        public KeyLimitDto1 keyLimitDto { get; set; }
        /// <summary>
        ///必传0：可用 1：挂失 2：无效    1
        /// </summary>
        public Int64 keyType { get; set; }
        /// <summary>
        ///必传01.密码注册02.卡注册03.人脸特征值（单个特征值）04.指纹特征值（单个指纹）05.取出钥匙（单独指令）    0 摄像头人脸
        /// </summary>
        public Int64 registerType { get; set; }
        /// <summary>
        ///必传10个人01 VIP-人脸单特征值规则强制放行. Added.
        /// </summary>
        public Int64 userFlag { get; set; }
        /// <summary>
        /// 1(开锁用户)    0：不可用 1：通行用户 2：管理员         1(开锁用户) 前端来的值
        /// </summary>
        public Int64 userRole { get; set; }
    }
    /// <summary>
    /// All six members are nullable longs, so an unset limit stays null instead of 0. KeyLimitDto1,
    /// KeyLimitDto2 and KeyLimitDto3 declare the same six members but are distinct types, so one
    /// cannot be assigned to a property typed as another without copying the fields.
    /// </summary>
    public class KeyLimitDto1
    {
        ////结束时间开始（单独设置数值的时候注意结束时间要小于开始时间，才会有效，依次设置为默认时间（2120-1-1 0：0：0）  结束时间、周期单位时间结束（时分）、周期单位结束时间(时)、周期单位时间开始（时分）、周期开始（时分）、统一周期时间）
        public Int64? endDateTime { get; set; }
        public Int64? periodDurationMinute { get; set; }
        public Int64? periodStartHour { get; set; }
        public Int64? periodStartMinute { get; set; }
        public Int64? startDateTime { get; set; }
        public Int64? weekPeriod { get; set; }
    }
    #endregion

    #region 人脸信息返回表
    /// <summary>
    /// Registration reply: same envelope as BindLock except that data is a typed RegData object
    /// instead of a string.
    /// </summary>
    public class RegRoot
    {
        ////结果
        public bool result { get; set; }
        ////代码
        public int code { get; set; }
        ////消息
        public string msg { get; set; }
        ////数据
        public RegData data { get; set; }

    }

    public class RegData
    {
        public string msgId { get; set; }
        public string keySyncId { get; set; }
        /// <summary>
        /// keyCode comes back as an int here while UpdBody.keyCode is a nullable long, so passing a
        /// value from one to the other needs an explicit conversion.
        /// </summary>
        public int keyCode { get; set; }
    }
    #endregion

    #region   人脸更新类  
    public class UpdBody
    {
        /// <summary>
        /// 换脸时必填，换脸时为1 下发时填0（默认）
        /// </summary>
        public Int64? keyCode { get; set; }
        /// <summary>
        ///更新内容修改时必选
        /// </summary>
        public string keyInfo { get; set; }
        /// <summary>
        /// Capitalised KeyLimitDto, unlike RegBody.keyLimitDto, so a serializer that keeps property
        /// names as written emits the two under different keys.
        /// </summary>
        public KeyLimitDto2 KeyLimitDto { get; set; }
        /// <summary>
        ///默认为0：可用 1：挂失 2：无效
        /// </summary>
        public Int64? keyType { get; set; }
        /// <summary>
        ///必传01.密码注册02.卡注册03.人脸特征值（单个特征值）04.指纹特征值（单个指纹）05.取出钥匙（单独指令）     0 摄像头人脸
        /// </summary>
        public Int64? registerType { get; set; }
        /// <summary>
        /// 2 修改用户
        /// </summary>
        public Int64 updateType { get; set; }
        /// <summary>
        /// 必传10个人01 VIP-人脸单特征值规则强制放行. Added.
        /// </summary>
        public Int64 userFlag { get; set; }
    }
    public class KeyLimitDto2
    {
        public Int64? endDateTime { get; set; }
        public Int64? periodDurationMinute { get; set; }
        public Int64? periodStartHour { get; set; }
        public Int64? periodStartMinute { get; set; }
        public Int64? startDateTime { get; set; }
        public Int64? weekPeriod { get; set; }
    }
    #endregion

    #region   人脸更新类  人脸
    /// <summary>
    /// Carries only limits, register type, update type and flags, and no keyInfo, so it cannot
    /// change the key content itself.
    /// </summary>
    public class UpdZqBody
    {
        public KeyLimitDto3 KeyLimitDto { get; set; }
        /// <summary>
        ///必传 0摄像头 
        /// </summary>
        public Int64 registerType { get; set; }
        /// <summary>
        ///开门用户不填
        /// </summary>
        public Int64 updateType { get; set; }
        /// <summary>
        /// userFlag and userRole are nullable here while registerType and updateType always carry a
        /// value, defaulting to 0.
        /// </summary>
        public Int64?  userFlag { get; set; }
        public Int64? userRole { get; set; }

    }
    public class KeyLimitDto3
    {
        /// <summary>
        ///变更为该时间点失效（秒记）
        /// </summary>
        public Int64? endDateTime { get; set; }
        /// <summary>
        ///同上
        /// </summary>
        public Int64? periodDurationMinute { get; set; }
        /// <summary>
        ///同上
        /// </summary>
        public Int64? periodStartHour { get; set; }
        /// <summary>
        ///同上
        /// </summary>
        public Int64? periodStartMinute { get; set; }
        /// <summary>
        ///开始时间点
        /// </summary>
        public Int64? startDateTime { get; set; }
        /// <summary>
        ///01111111，第一位起始为周日，每周开放时间段，0为关闭，1为打开   1 每周周期可进入开启（周一至周日）
        /// </summary>
        public Int64? weekPeriod { get; set; }
    }
    #endregion

    #region   人脸删除类  人脸
    /// <summary>
    /// Every member is a non-nullable int, so each one is always present and defaults to 0. keyInfo
    /// is an int here though it is a string in RegBody and UpdBody.
    /// </summary>
    public class Delquery
    {
        public int ID { get; set; }
        ///非必传
        public int comtype { get; set; }
        /// <summary>
        ///非必传0、1、2（2消息删除生效，1下发无效，0消息删除本地和远程异步生效）
        /// </summary>
        public int deleteType { get; set; }
        /// <summary>
        ///0. 默认 1.取消新陈代谢 2.取消访客授权 删除远程时此参数不起作用 ,同时默认可empID==(Guserinfo.AdminID),b
        /// </summary>
        public int userRole { get; set; }
        /// <summary>
        ///必传.10个人0 VIP  10个人01 VIP 11个人11
        /// </summary>
        public int userFlag { get; set; }
        ///非必传-1（0_4,code号）
        public int keyType { get; set; }
        /// <summary>
        ///非0 删除某用户信息
        /// </summary>
        public int keyInfo { get; set; }
        /// <summary>
        ///-1代表用户全部删除， 中控序列号则代表对应门禁删除；文件类型加条件 传递json
        /// </summary>
        public int keyCode { get; set; }

    }
    #endregion

    #region   远程开锁类
    /// <summary>
    /// All four members are non-nullable longs defaulting to 0, so an unset ctrlValue means the
    /// closed value from its comment.
    /// </summary>
    public class RemUnLockBody
    {
        /// <summary>
        ///通道充电
        /// </summary>
        public Int64 ctrlChannel { get; set; }
        /// <summary>
        ///0 关闭 1开启
        /// </summary>
        public Int64 ctrlValue { get; set; }
        /// <summary>
        ///0 个人 1 VIP 
        /// </summary>
        public Int64 userFlag { get; set; }
        /// <summary>
        ///0 个人 1 VIP  --1通行用户2管理员（12为管理员）
        /// </summary>
        public Int64 userRole { get; set; }
    }
    #endregion

    #region 远程启停用指令
    /// <summary>
    /// keyStopTime is a string while the other members are ints, so its format is whatever the
    /// caller writes.
    /// </summary>
    public class StartStopBody
    {
        public int  keyStopType { get; set; }
        public int  keyStopStatus { get; set; }
        public string  keyStopTime { get; set; }
        public int userFlag { get; set; }
        public int keyCode { get; set; }
    }
    #endregion

    #region   远程欠压开锁指令
    /// <summary>
    /// Shares its name with System.Attribute. Inside this namespace the short name resolves to this
    /// class, but a file that imports both System and Model.FaceLock gets an ambiguity error unless
    /// it qualifies the name.
    /// </summary>
    public class Attribute
    {
        /// <summary>
        ///0相应的通道是否有效
        /// </summary>
        public int attributeChannel { get; set; }
        /// <summary>
        ///0 失效
        /// </summary>
        public int attributeValue { get; set; }
    }
    #endregion

    #region 查询动态密码
    /// <summary>
    /// duration and startTime are doubles while the loop and week members are longs, so only those
    /// two can carry fractional values.
    /// </summary>
    public class QdsPassword
    {
        public Double duration { get; set; }
        public Int64 loopEnd { get; set; }
        public Int64 loopStart { get; set; }
        public Int64 secretType { get; set; }
        public Double startTime { get; set; }
        public Int64 weekInfo { get; set; }
    }
    #endregion
    #region 查询动态密码反馈
    /// <summary>
    /// Dynamic password reply: same envelope as RegRoot, with data typed as QdsData.
    /// </summary>
    public class QdsRoot
    {
        ////结果
        public bool result { get; set; }
        ////代码
        public int code { get; set; }
        ////消息
        public string msg { get; set; }
        public QdsData data { get; set; }
    }
    public class QdsData
    {
        public string dynamicSecret { get; set; }
        /// <summary>
        /// A 64-bit history ID, while dynamicSecret and errorType come back as strings.
        /// </summary>
        public Int64 dynamicSecretHistoryId { get; set; }
        public string errorType { get; set; }
    }
    #endregion


    public class Url
    {
        #region 获取token
        public static string GetToken(string ip)
        {
            // The query string fixes scope=server and grant_type=client_credentials, so only the
            // host varies.
            return "http://" + ip + "/auth/oauth/token?scope=server&grant_type=client_credentials";
        }
        #endregion
        #region 门禁信息绑定
        /// <summary>
        /// The serial number sits between the devices segment and the final oAuthServerId segment
        /// under the devchat-manage api/v3 prefix.
        /// </summary>
        public static string BindLock(string ip,string sn)
        {
            return "http://" + ip + "/devchat-manage/api/v3/manage/devices/" + sn + "/oAuthServerId";
        }
        #endregion

        #region 查询动态密码
        /// <summary>
        /// This path has no api/v3 segment, unlike BindLock under the same devchat-manage root.
        /// </summary>
        public static string GetdyPassWord(string ip, string sn)
        {
            return "http://" + ip + "/devchat-manage/device/" + sn + "/queryDynamicSecret";
        }
        #endregion

        #region 用户信息管理
        /// <summary>
        /// Keys, UpdZq, RemUnLock, StartStop and Attribute share the
        /// devchat-nbiot/api/v3/NBIoTLock/{sn} prefix and differ only in the last path segment.
        /// </summary>
        public static string Keys(string ip, string sn)
        {
            return "http://" + ip + "/devchat-nbiot/api/v3/NBIoTLock/" + sn + "/keys";
        }
        #endregion

        #region 用户属性修改人员照片特征值
        public static string UpdZq(string ip, string sn)
        {
            return "http://" + ip + "/devchat-nbiot/api/v3/NBIoTLock/" + sn + "/rent/batch";
        }
        #endregion

        #region 远程开锁通道
        public static string RemUnLock(string ip, string sn)
        {
            return "http://" + ip + "/devchat-nbiot/api/v3/NBIoTLock/" + sn + "/remoteControl";
        }
        #endregion

        #region 远程启停用指令
        public static string StartStop(string ip, string sn)
        {
            return "http://" + ip + "/devchat-nbiot/api/v3/NBIoTLock/" + sn + "/startStop";
        }
        #endregion

        #region 远程欠压开锁指令
        public static string Attribute(string ip, string sn)
        {
            return "http://" + ip + "/devchat-nbiot/api/v3/NBIoTLock/" + sn + "/attribute";
        }
        #endregion

    }
}
