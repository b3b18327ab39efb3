namespace Model
{
    /// <summary>
    /// enroll_type is a string although its listed methods are digits 0 to 5, so they are sent and
    /// compared as text, e.g. "3".
    /// </summary>
    public class MacUserInfo
    {
        public string sn { get; set; }
        /// <summary>
        /// 小程序获取授权后得到的用户open_id
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 工号
        /// </summary>
        public string ic { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 人脸的base64编码
        /// </summary>
        public string face_template { get; set; }
        /// <summary>
        /// 开门类型开门方法： 0-圆形拍图1-圆形视频流2-圆形活体3-方形拍图4-方形视频流5-方形活体
        /// </summary>
        public string enroll_type { get; set; }
    }
}
