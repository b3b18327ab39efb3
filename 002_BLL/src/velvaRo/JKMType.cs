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
        Interface, FJHealthFK,
        // 福建健康码(烽火台)的业务系统都查 HealthZTUrl 上的平台(E7ZTFJM)
        FJ = FJM, Cookie = FJM, HealthZT = FJM, HLBSHealth = FJM
    }
}
