namespace Model.velvaRo
{
    /// <summary>
    /// Colour a terminal shows: displayModColor gets ToString(), which is green, yellow or red
    /// (the default of EventBackInfo). The other names the handlers use stand for one of these.
    /// </summary>
    public sealed class EnumColor
    {
        readonly string name;
        EnumColor(string name) { this.name = name; }
        public override string ToString() { return name; }
        public static readonly EnumColor green = new EnumColor("green"), yellow = new EnumColor("yellow"), red = new EnumColor("red"),
            Green = green, Yellow = yellow, Red = red, Orange = yellow, RenYuanJinZhi = red, TongGuoLV = green, 红色 = red, 绿色 = green;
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
