/*
 * Calls a health-code service over HTTP with an SM4-encrypted body. SM4Execute sets up the cipher
 * from the configured key and IV, encrypts the request JSON, posts it, then decrypts and checks
 * the reply. SM4ExecuteByCache wraps it with a lookup keyed on mode, id and QR code. The outcome
 * goes back through ref parameters, and exceptions are turned into an error text.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Com.FirstSolver.Security;
using DBUtility;
using Model.velvaRo;

namespace BLL.velvaRo
{
    /// <summary>
    /// JDD 健康码接口:请求 JKM_JDD 的 JSON 经 SM4 加密成 Base64 后 POST 到 JDDUrl(健康码)或 JDDHSUrl(健康码及核酸),
    /// 应答为 SM4 加密的 Base64,解密后为 JKM_JDD_Ret。密钥和向量取 JDDKey、JDDIV(Base64,JKMSource.JDD)
    /// </summary>
    public class E7SM4JDD
    {
        /// <summary>
        /// Read once when the type is first used; a missing setting becomes "".
        /// </summary>
        public static string JDDUrl = ConfigurationManager.AppSettings["JDDUrl"] ?? "";
        public static string JDDHSUrl = ConfigurationManager.AppSettings["JDDHSUrl"] ?? "";
        static string secretkey = ConfigurationManager.AppSettings["JDDKey"] ?? "";
        static string ivkey = ConfigurationManager.AppSettings["JDDIV"] ?? "";

        /// <summary>
        /// 先查缓存,成功的应答缓存十分钟。isJKM 为 true 时只查健康码,成功表示应答 code 为 99,码色由调用方判断;
        /// 为 false 时查健康码及核酸,成功还要求绿码(healthCode 为 1)
        /// </summary>
        public void SM4ExecuteByCache(JKM_JDD jkm, bool isJKM, ref bool success, ref string error, ref JKM_JDD_Ret ret)
        {
            // isJKM true, id 7 and qrCode Q give the key "E7SM4JDD_True_7_Q", so the two modes are
            // cached apart.
            string cachekey = string.Format("E7SM4JDD_{0}_{1}_{2}", isJKM, jkm.id, jkm.qrCode);
            object cache = LTP.Common.DataCache.GetCache(cachekey);
            if (cache != null)
            {
                success = true;
                error = "";
                ret = (JKM_JDD_Ret)cache;
                return;
            }
            SM4Execute(jkm, isJKM, ref success, ref error, ref ret);
            // Only successes are cached, so a failed check is tried again on the next call.
            if (success)
            {
                LTP.Common.DataCache.SetCache(cachekey, ret, DateTime.Now.AddMinutes(10));
            }
        }

        public void SM4Execute(JKM_JDD jkm, bool isJKM, ref bool success, ref string error, ref JKM_JDD_Ret ret)
        {
            // The outputs are reset first, so an early return never leaves values from an earlier
            // call.
            success = false;
            error = "";
            ret = null;
            try
            {
                E7SM4FJ sm4 = new E7SM4FJ();
                sm4.IniSM4Key(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.ECB, PaddingMode.PKCS7, secretkey, ivkey, ref success, ref error);
                string body = "", hex = "", msg = "";
                if (success) sm4.SM4Execute(Newtonsoft.Json.JsonConvert.SerializeObject(jkm), ref success, ref error, ref body, ref hex);
                if (!success) return;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "text/plain";
                    // UploadString sends a POST; an HTTP error status throws WebException, which
                    // the catch turns into error.
                    body = client.UploadString(isJKM ? JDDUrl : JDDHSUrl, body);
                }
                sm4.DesSM4Execute(body, ref success, ref error, ref msg);
                if (!success) return;
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<JKM_JDD_Ret>(msg);
                // code 99 with healthCode 2 succeeds when isJKM is true but fails otherwise, and
                // error then takes ret.reason.
                success = ret != null && ret.code == 99 && (isJKM || ret.healthCode == 1);
                if (!success) error = ret == null ? "应答为空" : ret.reason;
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
        }
    }
}
