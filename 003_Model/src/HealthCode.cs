namespace Model
{
    /// <summary>
    /// 健康码对接
    /// </summary>
    public class HealthCode
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string eventId { get; set; }
        /// <summary>
        /// 设备编号唯一标识
        /// </summary>
        public string deviceIndexCode { get; set; }
        /// <summary>
        /// 设备IP
        /// </summary>
        public string devIp { get; set; }
        /// <summary>
        ///  认证类型(1-证件 2-二维码 3-指纹 4-密码 5-刷脸 6-IC卡)
        /// </summary>
        public int authType { get; set; }
        /// <summary>
        /// 认证结果(成功/失败)
        /// </summary>
        public string authMsg { get; set; }
        /// <summary>
        ///  身份证号码
        ///  刷脸人脸管理编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 刷脸人员名字
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 温度(37.5)
        /// </summary>
        public string authTempture { get; set; }
        /// <summary>
        /// 是否发热(0-正常 1-异常)
        /// </summary>
        public string temptureAbnormal { get; set; }
        /// <summary>
        /// 图片流
        /// </summary>
        public string picData { get; set; }
    }
    /// <summary>
    /// Data repeats eventId and deviceIndexCode under the same names HealthCode uses, so a reply
    /// can be matched to its event by those values. In HealthCode the temperature and fever flag
    /// are strings such as "37.5" and "0", so they pass through without float rounding.
    /// </summary>
    public class HealthCode_CallBack
    {
        /// <summary>
        /// 根数据结构
        /// </summary>
        public class Root
        {

            /// <summary>
            /// 构造函数
            /// </summary>
            public Root()
            {
                // Starting with a Data instance means a new Root serializes data as an object with
                // null members rather than as null. Newtonsoft's default object handling fills
                // this same instance when deserializing.
                data = new Data();
            }
            /// <summary>
            /// 健康通知code
            /// </summary>
            public int code { get; set; }
            /// <summary>
            /// 通知提示
            /// </summary>
            public string msg { get; set; }
            /// <summary>
            /// 返回对象
            /// </summary>
            public Data data { get; set; }
        }
        /// <summary>
        /// 返回对象
        /// </summary>
        public class Data
        {
            /// <summary>
            /// 唯一标识
            /// </summary>
            public string eventId { get; set; }
            /// <summary>
            /// 设备编号
            /// </summary>
            public string deviceIndexCode { get; set; }
            /// <summary>
            /// 身份证号码
            /// </summary>
            public string idCardNo { get; set; }
            /// <summary>
            /// 用户名字
            /// </summary>
            public string personName { get; set; }
            /// <summary>
            /// 健康状态
            /// </summary>
            public int healthCode { get; set; }
            /// <summary>
            /// 描述
            /// </summary>
            public string healthMsg { get; set; }
            /// <summary>
            /// 播报内容
            /// </summary>
            public string ttsModContent { get; set; }
            /// <summary>
            /// 1-通知开门
            /// </summary>
            public int openGate { get; set; }
        }
    }
    /// <summary>
    /// 二维码核验
    /// </summary>
    public class qrCodeCheck
    {
        /// <summary>
        /// 通过健康码获取姓名+身份证
        /// </summary>
        public string qrData { get; set; }
        /// <summary>
        /// 机器唯一标识
        /// </summary>
        public string sn { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public int time { get; set; }
        /// <summary>
        /// 设备IP
        /// </summary>
        public string ip { get; set; }
    }
}
