namespace Model.velvaRo
{
    /// <summary>
    /// An uninitialised value reads as green, because green is 0.
    /// </summary>
    public enum EnumColor
    {
        green = 0,
        yellow = 1,
        red = 2
    }

    public enum MachineEmpJKMEnum
    {
        简单点 = 0,
        福建健康码 = 1
    }
}
