/*
 * Plain property bag with no behaviour: identifiers for a record, device, person and face, plus a
 * type code, message, device type and confirmation time held as text.
 */
using System.Net.Sockets;
using DBUtility;
using Model;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BLL.WO
{
    public class WODevBack
    {
        public string guid { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string deviceKey { get; set; }
        public string personGuid { get; set; }
        public string faceGuid { get; set; }
        public int type { get; set; }
        public string msg { get; set; }
        public int deviceType { get; set; }

        public string confirmTime { get; set; }
    }
}
