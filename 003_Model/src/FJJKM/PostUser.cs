namespace Model.FJJKM
{
    /// <summary>
    /// Every field is a string. checkTemperature holds the text result listed in its summary, not a
    /// numeric reading.
    /// </summary>
    public  class PostUser
    {
        /// <summary>
        /// 防疫健康码授权号
        /// </summary>
        public string authNo { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string userMobile { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string userIdCard { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 体温采集结果：正常/异常
        /// </summary>
        public string checkTemperature { get; set; }
    }
}
