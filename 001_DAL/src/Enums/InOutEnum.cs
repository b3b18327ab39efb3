namespace Enums
{
    /// <summary>
    /// Lane direction as held in tb_iocar_dev.inout (the lane category's M2): 0 entry, 1 exit.
    /// </summary>
    public enum InOutEnum
    {
        入场 = 0,
        出场 = 1
    }
}
