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
    }
}
