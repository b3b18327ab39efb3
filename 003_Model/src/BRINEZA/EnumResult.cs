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
    }
    
}
