using System.Net.Sockets;
using DBUtility;
using Model;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BLL.WO
{
    /// <summary>
    /// Identity-card details carried inside a pass record. Every field except id and createTime is
    /// kept as text, so dates and validity periods are not parsed or checked here.
    /// </summary>
    public class IdCardInfo
    {
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string sex { get; set; }
        /// <summary>
        /// 民族
        /// </summary>
        public string nation { get; set; }
        /// <summary>
        /// 出生年月
        /// </summary>
        public string birthday { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string idNum { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 发证机关
        /// </summary>
        public string issuingOrgan { get; set; }
        /// <summary>
        /// 照片地址
        /// </summary>
        public string photoPath { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string usefulLife { get; set; }
        /// <summary>
        /// 比对结果 success:身份证信息上传成功但是比对失败，fail:身份证比对失败,true:比对成功  如果没有对比全部为true
        /// </summary>
        public string compareResult { get; set; }
        /// <summary>
        /// 身份证ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Kept as a plain long, not a DateTime; nothing in this class converts it.
        /// </summary>
        public long createTime { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string deviceKey { get; set; }
    }
}
