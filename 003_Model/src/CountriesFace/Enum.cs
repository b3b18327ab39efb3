/*
 * Numeric codes for a device command exchange: CmdType names the commands, each with a number that
 * Model.EnuCommandNum also uses, and Result names the codes a reply reports.
 */
namespace Model.CountriesFace
{
    /// <summary>
    /// 指令类型
    /// </summary>
    public enum CmdType
    {
        上传人员数据 = 105,
        删除指定人员 = 106,
        删除设备上所有的人员 = 107,
        下载指定人员 = 103,
        同步设备时间 = 100,
        重启设备 = 114,
        下载设备记录 = 101,
        获取设备人员信息 = 133,
        获取设备信息 = 119,
        升级设备 = 117
    }


    /// <summary>
    /// Zero means success here, unlike the EnumResult types, where success is 1.
    /// </summary>
    public enum Result
    {
        成功 = 0,
        账号或者密码错误 = 101,
        令牌错误 = 102,
        设备不存在 = 103,
        服务器异常 = 104,
        请求注册的设备信息为空 = 105,
        /// <summary>
        /// Codes 106 to 115 each report an empty request for one CmdType, for example 106 for
        /// 上传人员数据 (105).
        /// </summary>
        请求上传人员数据为空 = 106,
        请求删除指定人员数据为空 = 107,
        请求删除设备所有人员数据为空 = 108,
        请求下载指定人员数据为空 = 109,
        请求同步设备时间数据为空 = 110,
        请求同步重启设备数据为空 = 111,
        请求下载设备记录数据为空 = 112,
        请求获取设备人员信息数据为空 = 113,
        请求获取设备信息数据为空 = 114,
        请求获取升级设备数据为空 = 115,
        任务ID无效 = 116,
        指令条数超过规定数或没有指令 = 117,
        设备审核不通过 = 118,
        暂无数据或者指令正在执行中 = 119,
        密钥错误 = 200,
        没有数据 = 201,
        全部照片不合法 = 202,
        部分照片不合法 = 203,
        请求注册的设备序列号部分为空 = 204,
        body参数为空 = 205,
        暂无未登记人员数据 = 206,
        设备未执行指令 = 207,
        网络异常 = 208,
        指令执行中 = 209,
    }

    
}
