namespace BLL.velvaRo
{
    /// <summary>
    /// 云脸通的业务系统
    /// </summary>
    public enum JKMType
    {
        /// <summary>
        /// 智通
        /// </summary>
        ZT = 0,

        /// <summary>
        /// 防疫码
        /// </summary>
        FJM = 1,

        /// <summary>
        /// 结伴通
        /// </summary>
        JJD = 2,
        FJ, Cookie, Interface, HealthZT, FJHealthFK, HLBSHealth
    }
}
