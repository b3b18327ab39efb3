namespace Model.velvaRo
{
    /// <summary>
    /// An uninitialised value reads as green, because green is 0.
    /// </summary>
    public enum EnumColor
    {
        green = 0,
        yellow = 1,
        red = 2,
        // The terminal gets the member name (ToString), so every name keeps a value of its own.
        Green, Yellow, Red, Orange, RenYuanJinZhi, TongGuoLV, 红色, 绿色
    }

    /// <summary>
    /// Event the reply answers: both are checks on the face event (eventType 5). Callers pass the
    /// value as displayModTime.
    /// </summary>
    public enum EnumEventCode
    {
        人脸识别事件 = 5,
        打卡次数限制 = 5
    }

    /// <summary>
    /// JKM_JDD_Ret.healthCode: 1 green, 3 red, 100 orange.
    /// </summary>
    public enum JKM_FJ_colorType
    {
        LV = 1,
        HONG = 3,
        JINJING_C = 100
    }

    public enum MachineEmpJKMEnum
    {
        简单点 = 0,
        福建健康码 = 1
    }
}
