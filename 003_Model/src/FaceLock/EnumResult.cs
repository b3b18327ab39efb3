namespace Model.FaceLock
{
    /// <summary>
    /// 接口请求结果
    /// </summary>
    public enum EnumResult
    {
        /// <summary>
        /// 0 is failure here, the reverse of CountriesFace.Result, where 0 means success.
        /// </summary>
        失败 = 0,
        成功 = 1,
        异常 = 99,
        // Sent as the number in Roots.result.
        Fail = 0, Deny = 0,
        Success = 1, Approve = 1,
        Error = 99, Exception = 99,
    }
}
