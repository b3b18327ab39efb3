namespace Model.WelleTra
{
    #region sys参数枚举
    /// <summary>
    /// Values have gaps, such as 10–19, and are out of numeric order, with MenJin 21 after Parking
    /// 28.
    /// </summary>
    public enum SysParamType
    {
        Xitong = 0, //系统服务参数
        Renshi = 1, //人事参数
        Kaoqin = 2, //考勤参数
        Xinzi = 3, //工资参数
        Baobiao = 4, //报表参数
        Machine = 5, //设备服务器数据接口参数
        AttCategory = 6, //考勤流水号
        Flow = 7,          //流程参数
        Meeting = 8,          //会议数据接口参数
        KqRealTime = 9,          //考勤实时数据接口参数
        JobTimeSet = 20, //任务配置界面时间设置数据
        CyManage = 22, //餐单管理参数
        Parking = 28, //停车场管理
        MenJin = 21, //门禁参数设置
        FKManage = 25, //访客管理参数
        SysHiden = 99 //隐藏设置参数  
    }
    #endregion
}
