namespace Model
{
    /// <summary>
    /// 指令码
    /// </summary>
    public enum EnuCommandNum
    {
        /// <summary>
        /// Values are the numeric codes sent to devices, not ordinals. Declaration order does not
        /// follow numeric order, so never renumber.
        /// </summary>
        同步设备时间 = 100,

        下载全部考勤记录 = 101,
        下载近2个月考勤记录 = 102,
        下载近3天考勤记录 = 203,

        下载近20000101考勤记录 = 234,
        下载指定用户的打卡记录 = 103,

        上传指定用户 = 105,
        删除指定用户 = 106,
        删除全部用户 = 107,
        重启设备 = 114,
        升级固件 = 117,
        获取设备信息 = 119,

        获取设备人员信息 = 133,
        远程开门 = 201,
        清空所有数据 = 111,
        常开 = 150,
        常闭 = 151,
        识别控制 = 152,

        人脸消费机升级 = 301,

        人脸消费机参数同步 = 300,


        预估下载近3天记录 = 302,

        预估下载近7天记录 = 303,

        预估下载近1天记录 = 304,

        预估下载近31天记录 = 305,

        PS轮询地址同步 = 600,
        PS参数同步 = 601,
        // Names the MegVii echo uses for the same commands.
        addempsItem = 105, Deleteemps = 106, Downuser = 133, Downjl = 101, Devs_Inform = 119,
    }


    public enum EnuMachinesProduct
    {
        宇泛 = 0,
        齐盛达 = 1,
        海清 = 2,
        // Stored by name (ToString) in LTPCache.MachinesProduct, so kept apart.
        裕帆 = 3,
        YuFan = 4,
    }

}
