using Newtonsoft.Json;

namespace Model.MegVii
{
    /// <summary>
    /// Property names are the JSON keys as the device sends them, so renaming one changes which key
    /// it binds to. timestamp must stay a long: a 13-digit millisecond value such as
    /// 1,600,000,000,000 is far above the int limit of 2,147,483,647. temperature is decimal, so
    /// readings keep their exact decimal digits. An int whose key is missing from the JSON reads as
    /// 0. For pass_type, mask_type and server_verify, 0 is also a real code, so a missing key looks
    /// the same as that code. For healthy_state, unset is sent as -1 rather than 0.
    /// </summary>
    public class SubscribePush
    {
        /// <summary>
        /// json命名格式
        /// </summary>
        public string json_flag { get; set; }
        /// <summary>
        /// 图片清晰度
        /// </summary>
        public double blur { get; set; }
        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string device_ip { get; set; }
        /// <summary>
        /// 设备唯一标识
        /// </summary>
        public string device_token { get; set; }
        /// <summary>
        /// 设备SN码
        /// </summary>
        public string device_sn { get; set; }

        /// <summary>
        /// 活体得分
        /// </summary>
        public int liveness_score { get; set; }
        /// <summary>
        /// 活体类型 红外照片活体：1出现异常 0未出现异常 -1未启用；2可见光照片活体为活体得分
        /// </summary>
        public int liveness_type { get; set; }
        /// <summary>
        /// 通行类型
        /// 0：通过
        /// 1：刷卡
        /// 2：密码
        /// 3：条码
        /// 4：来客身份证
        /// 5：读卡
        /// 6：条码登记
        /// 7：陌生人
        /// 11：接口验证
        /// </summary>
        public int pass_type { get; set; }
        /// <summary>
        /// 通过记录关联的人员编码
        /// </summary>
        public string person_code { get; set; }
        /// <summary>
        /// 通过记录关联的人员ID
        /// </summary>
        public string person_id { get; set; }
        /// <summary>
        /// 通过记录关联的人员名称
        /// </summary>
        public string person_name { get; set; }
        /// <summary>
        /// 通行记录的卡号
        /// </summary>
        public string card_number { get; set; }
        /// <summary>
        /// 扫码登记的二维码
        /// </summary>
        public string qr_code { get; set; }
        /// <summary>
        ///  通行照片
        /// </summary>
        public string photo { get; set; }
        /// <summary>
        /// 识别时得分
        /// </summary>
        public int recognition_score { get; set; }
        /// <summary>
        /// 识别类型：卡片识别：1成功 0失败
        /// 人脸识别：人脸得分:fs[0,100]
        /// </summary>
        public int recognition_type { get; set; }
        /// <summary>
        /// 通行时间戳，13位毫秒级时间戳
        /// </summary>
        public long timestamp { get; set; }
        /// <summary>
        ///  设备识别模式，详情请见人脸服务机识别模式介绍
        ///当服务器启用阀值与活体阀值验证或启用服务器验证时，受机器服务器阀值分数影响，可能会出现录入与实时模式效果不一致。
        ///当服务器启用阀值与活体阀值验证时，受机器服务器阀值分数影响，可能会出现本地识别模式通过而仍返回陌生人，同时记录为陌生人。
        ///当启用服务器验证时，若识别模式为录入，则欣喜验证一定不会通过
        ///当设备连接独立花机时，若出现识别模式为录入验证方式为服务器验证，同时当前识别person_id和优先服务器阀值都为0，可能会导致机器通行记录与服务器的照片和记录匹配不上。
        /// </summary>
        public int verification_mode { get; set; }
        /// <summary>
        /// 人员体温
        /// </summary>
        public decimal temperature { get; set; }
        /// <summary>
        /// 人员体温类型
        /// 1：正常
        /// 2：异常
        /// </summary>
        public int temperature_type { get; set; }
        /// <summary>
        /// 口罩状态类型
        /// 0：检测到带口罩
        /// 1：检测到未戴口罩
        /// 2：口罩检测失败
        /// </summary>
        public int mask_type { get; set; }
        /// <summary>
        ///   人员健康状态
        ///-1：未设置     
        /// 0：健康码
        /// 1：渐变码
        /// 2：黄码
        /// 3：红码
        /// </summary>
        public int healthy_state { get; set; }
        /// <summary>
        ///  身份证号码
        /// </summary>
        public string idcard_number { get; set; }
        /// <summary>
        ///  服务器比对   0
        ///  启动服务器比对将此设置为1
        ///  启动服务器比对，1:N        2
        /// </summary>
        public int server_verify { get; set; }
        /// <summary>
        /// 1:阈值过滤通行 2:是IC卡通行
        /// </summary>
        public int verification_type { get; set; }
    }
}
