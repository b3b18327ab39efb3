namespace Model.BRINEZA
{
    /// <summary>
    /// 接口请求结果
    /// </summary>
    public enum EnumResult
    {
        /// <summary>
        /// Same values as Model.FaceLock.EnumResult, but a separate type needing a cast.
        /// </summary>
        失败 = 0,
        成功 = 1,
        异常 = 99,
        // Sent as the number in Result.result.
        error = 0, Fail = 0,
        success = 1, Ok = 1,
        exception = 99, Exception = 99,
    }
    
}
