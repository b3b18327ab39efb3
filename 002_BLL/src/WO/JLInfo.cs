using System.Net.Sockets;
using DBUtility;
using Model;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BLL.WO
{
    /// <summary>
    /// One pass record reported by a device. The integer codes in type, recMode, aliveType,
    /// recType, passTimeType and permissionTimeType are stored as raw numbers; their meanings are
    /// listed on each property and nothing here checks that a value is in range.
    /// </summary>
    public class JLInfo
    {
        /// <summary>
        /// 唯一性guid
        /// </summary>
        public string guid { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string deviceKey { get; set; }
        /// <summary>
        /// 人员guid
        /// </summary>
        public string personGuid { get; set; }
        /// <summary>
        /// h5人脸比对图片路径
        /// </summary>
        public string photoUrl { get; set; }
        /// <summary>
        /// 通行时间
        /// </summary>
        public string showTime { get; set; }
        /// <summary>
        /// 通行方向: 1 进  2 出
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 验证类型
        /// 人证0+人脸1，M1卡0+人脸2，二维码3，身份证号码0+人工查看4，人脸1，M1卡2，身份证号码0+人工查看4，请求开门6，非法卡7，消费8，二维码9，身份证0+人脸10，av通讯通行11，陌生人点击开门12,web app扫码开门99，其他-1
        /// </summary>
        public int recMode { get; set; }
        /// <summary>
        /// 卡号（根据类型判断，二维码为openId）
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 活体类型：正常通行（无活体）0，单目可见光：1，单目红外:2，双目红异常3，常元通行4
        /// </summary>
        public int aliveType { get; set; }
        /// <summary>
        /// 验证结果0失败1成功
        /// </summary>
        public int recType { get; set; }
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string personName { get; set; }
        /// <summary>
        /// 通行类型：考勤0，门禁1
        /// </summary>
        public int passTimeType { get; set; }
        /// <summary>
        /// 通行类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 获取时间类型：本地0，网络1
        /// </summary>
        public int permissionTimeType { get; set; }
        /// <summary>
        /// 验证类型
        /// </summary>
        public string recModeType { get; set; }

        /// <summary>
        /// Nested identity-card data for this pass, held beside the pass fields rather than merged
        /// into them.
        /// </summary>
        public IdCardInfo idCardInfo { get; set; }
    }
}
