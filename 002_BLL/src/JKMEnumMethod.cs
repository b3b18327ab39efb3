namespace BLL
{
    /// <summary>
    /// 平台方枚举
    /// </summary>
    public enum JKMEnumMethod
    {
        /// <summary>
        /// 建康码token校验以返回建康码地址
        /// </summary>
        GenJKMToken = 0
    }
}
