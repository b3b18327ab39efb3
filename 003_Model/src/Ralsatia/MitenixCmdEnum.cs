namespace Model.Ralsatia
{
    /// <summary>
    /// 指令框架
    /// </summary>
    public enum MitenixCmdEnum
    {
        /// <summary>
        /// As the only member and zero, this is also the default value.
        /// </summary>
        registerDevice = 0
    }
}
