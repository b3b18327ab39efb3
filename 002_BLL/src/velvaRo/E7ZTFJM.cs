/*
 * Queries the remote service configured as HealthZTUrl by QR code or by identity card. It posts
 * JSON with nonce, signature and authNo headers. Personal fields are Base64-encoded twice before
 * serialization, and the request goes through GenHttpJson. The reply is a wrapper whose jsondata
 * string holds the real Response, which is parsed in a second step. Transport and parsing failures
 * come back as a Root with error code -99 rather than as exceptions. PostSfzByCache puts a
 * 10-minute cache in front of the identity-card query, keyed by the card number.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;



namespace BLL.velvaRo
{
    public class E7ZTFJM
    {
        /// <summary>
        /// Read once when the class initializes. A missing setting yields an empty base, and
        /// requests then go to the bare path alone.
        /// </summary>
        public static string HealthZTUrl = ConfigurationManager.AppSettings["HealthZTUrl"] == null ? "" : ConfigurationManager.AppSettings["HealthZTUrl"].ToString();

        /// <summary>
        /// Paths appended to HealthZTUrl: QR-code queries use strUrlCode, identity-card queries use
        /// strUrlSfz.
        /// </summary>
        public static string strUrlCode = "/FJM/HealthQRCodeFJM.ashx";
        public static string strUrlSfz = "/FJM/HealthFJM.ashx";

        /// <summary>
        /// 已知的 authNo,secretkey
        /// </summary>
        static string authNo = "YOUR_AUTH_NO";
        /// <summary>
        /// secretkey and ivkey are not sent themselves; they only feed the hash built in GenPsd.
        /// </summary>
        static string secretkey = "YOUR_SECRET_KEY";
        static string ivkey = "YOUR_IV_KEY";

        /// <summary>
        /// 二维码
        /// </summary>
        /// <param name="jkmQrCode"></param>
        /// <returns></returns>
        public static Model.velvaRo.JKM_FJM_Ret.Root PostQrCode(Model.velvaRo.JKM_FJM_QrCode jkmQrCode)
        {
            Model.velvaRo.JKM_FJM_Ret.Root entity = null;
            try
            {
                // Double encoding turns "ab" into "YWI=" and then "WVdJPQ==". A null userMobile
                // makes the encoding throw, and the catch turns that into a -99 result.
                string name = Base64Encrypt(Base64Encrypt(jkmQrCode.userMobile));
                // The caller's object is changed in place: afterwards its userMobile holds the
                // encoded value and its authNo is set.
                jkmQrCode.userMobile = name;
                jkmQrCode.authNo = authNo;
                string body = Newtonsoft.Json.JsonConvert.SerializeObject(jkmQrCode);
                string result = GenHttpJson(body, HealthZTUrl + strUrlCode);
                JKM_FJM_Return entity2 = Newtonsoft.Json.JsonConvert.DeserializeObject<JKM_FJM_Return>(result);
                // GenHttpJson reports transport failures as a wrapper with empty jsondata. Both a
                // failed request and an empty service reply therefore land here, with error's text
                // in the message.
                if (entity2.jsondata == "")
                {
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response.Error = new Model.velvaRo.JKM_FJM_Ret.Error();
                    entity.Response.Error.Code = -99;
                    entity.Response.Error.Msg = "请求异常:" + entity2.error;
                }
                else
                {
                    // jsondata is itself a JSON string and is deserialized on its own into
                    // Response.
                    Model.velvaRo.JKM_FJM_Ret.Response ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.velvaRo.JKM_FJM_Ret.Response>(entity2.jsondata);
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response = ret;
                }
            }
            catch (Exception ex)
            {
                // An error result is built only if no entity has been assigned yet.
                if (entity == null)
                {
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response.Error = new Model.velvaRo.JKM_FJM_Ret.Error();
                    entity.Response.Error.Code = -99;
                    entity.Response.Error.Msg = "请求异常:" + ex.Message;
                }
            }
            return entity;
        }

        /// <summary>
        /// 获取疫苗信息
        /// </summary>
        /// <param name="jkmSfz"></param>
        /// <returns></returns>
        public static Model.velvaRo.JKM_FJM_Ret.Root PostSfzByCache(Model.velvaRo.JKM_FJM_SFZ jkmSfz)
        {
            // The key uses the plain card number, computed before PostSfz overwrites
            // jkmSfz.userIdCard with its encoded form.
            string cachekey = string.Format("E7ZTFJM_PostSfzByCache_{0}", jkmSfz.userIdCard);
            Model.velvaRo.JKM_FJM_Ret.Root entity = null;
            try
            {
                var cache = LTP.Common.DataCache.GetCache(cachekey);
                if (cache == null)
                {
                    jkmSfz.authNo = authNo;
                    entity = PostSfz(jkmSfz);
                    // Only replies whose Response.Data.CheckFlag is non-null are cached for 10
                    // minutes. Any other reply is returned but not stored, so the next call for
                    // the same card asks the service again.
                    if (entity != null && entity.Response != null && entity.Response.Data != null
                        && entity.Response.Data.CheckFlag != null)
                    {
                        LTP.Common.DataCache.SetCache(cachekey, entity, DateTime.Now.AddMinutes(10));
                    }
                }
                else
                {
                    // On a hit the stored Root is returned without contacting the service, and
                    // jkmSfz is left unchanged.
                    entity = (Model.velvaRo.JKM_FJM_Ret.Root)cache;
                }
            }
            catch (Exception ex)
            {
            }
            // Exceptions from the cache lookup or PostSfz are swallowed here, so the result can be
            // null.
            return entity;
        }

        /// <summary>
        /// 获取疫苗信息
        /// </summary>
        /// <param name="jkmSfz"></param>
        /// <returns></returns>
        private static Model.velvaRo.JKM_FJM_Ret.Root PostSfz(Model.velvaRo.JKM_FJM_SFZ jkmSfz)
        {
            Model.velvaRo.JKM_FJM_Ret.Root entity = null;
            try
            {
                jkmSfz.authNo = authNo;
                // All three personal fields are double-encoded and written back into jkmSfz, so
                // the caller's object holds encoded values afterwards. Passing the same object in
                // again would encode them four times.
                string name = Base64Encrypt(Base64Encrypt(jkmSfz.userName));
                string userIdCard = Base64Encrypt(Base64Encrypt(jkmSfz.userIdCard));
                string userMobile = Base64Encrypt(Base64Encrypt(jkmSfz.userMobile));
                jkmSfz.userIdCard = userIdCard;
                jkmSfz.userName = name;
                jkmSfz.userMobile = userMobile;

                string body = Newtonsoft.Json.JsonConvert.SerializeObject(jkmSfz);
                string result = GenHttpJson(body, HealthZTUrl + strUrlSfz);
                JKM_FJM_Return entity2 = Newtonsoft.Json.JsonConvert.DeserializeObject<JKM_FJM_Return>(result);
                // Same two-step unwrapping and -99 handling as PostQrCode.
                if (entity2.jsondata == "")
                {
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response.Error = new Model.velvaRo.JKM_FJM_Ret.Error();
                    entity.Response.Error.Code = -99;
                    entity.Response.Error.Msg = "请求异常:" + entity2.error;
                }
                else
                {
                    Model.velvaRo.JKM_FJM_Ret.Response ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.velvaRo.JKM_FJM_Ret.Response>(entity2.jsondata);
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response = ret;
                }
            }
            catch (Exception ex)
            {
                if (entity == null)
                {
                    entity = new Model.velvaRo.JKM_FJM_Ret.Root();
                    entity.Response.Error = new Model.velvaRo.JKM_FJM_Ret.Error();
                    entity.Response.Error.Code = -99;
                    entity.Response.Error.Msg = "请求异常:" + ex.Message;
                }
            }
            return entity;
        }
        /// <summary>
        /// Base64加密
        /// </summary>
        /// <param name="targetValue"></param>
        /// <returns></returns>
        public static string Base64Encrypt(string targetValue)
        {
            // Text becomes UTF-8 bytes first, so a Chinese character contributes three bytes
            // before Base64. A null input throws.
            byte[] outEncrypt = Encoding.UTF8.GetBytes(targetValue);
            string outString = Convert.ToBase64String(outEncrypt);
            return outString;
        }
        /// <summary>
        /// Base64解密
        /// </summary>
        /// <param name="targetValue"></param>
        /// <returns></returns>
        public static string Base64Decrypt(string targetValue)
        {
            // Inverse of Base64Encrypt; input that is not valid Base64 throws FormatException.
            byte[] outEncrypt = Convert.FromBase64String(targetValue);
            string outString = Encoding.UTF8.GetString(outEncrypt);
            return outString;
        }
        /// <summary>
        /// 生成签名
        /// </summary>
        /// <returns></returns>
        private static string GenPsd()
        {
            // The signature is the lowercase MD5 of the three values joined by "|", so values a, b
            // and c hash the text "a|b|c". All three are fixed, so every request carries the same
            // psd and only the nonce varies.
            string psd = DBUtility.Util.GetMD5LowerCode(string.Format("{0}|{1}|{2}", authNo, secretkey, ivkey));
            return psd;
        }

        /// <summary>
        /// Outer envelope from the service; only error and jsondata are read here, and an empty
        /// jsondata marks failure.
        /// </summary>
        public class JKM_FJM_Return
        {
            public int code { get; set; }
            public int healthcode { get; set; }
            public string error { get; set; }
            public string jsondata { get; set; }
        }

        /// <summary>
        /// Posts body as UTF-8 JSON to postUrl and returns the reply text. On any exception it
        /// returns a synthetic envelope of the same shape, so callers parse both alike.
        /// </summary>
        public static string GenHttpJson(string body, string postUrl)
        {
            string result = string.Empty;
            HttpWebResponse webResponse = null;
            try
            {
                // ServicePointManager settings are process-wide and reassigned on every call, so
                // they affect other HTTP traffic too. MacOpenCtronl sets the connection limit to
                // other values.
                ServicePointManager.DefaultConnectionLimit = 50;
                //要发送的字符串转换为byte[]
                byte[] bs = Encoding.UTF8.GetBytes(body);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;//关键代码，否则回发生417错误
                request.Method = "POST";
                request.ContentType = "application/json";
                string nonce = Guid.NewGuid().ToString();
                string psd = GenPsd();
                // A fresh GUID nonce goes with each request, alongside the fixed psd and authNo
                // headers.
                request.Headers.Add("x-tif-nonce", nonce);
                request.Headers.Add("psd", psd);
                request.Headers.Add("authNo", authNo);
                request.ContentLength = bs.Length;
                Stream stream = request.GetRequestStream();
                stream.Write(bs, 0, bs.Length);
                stream.Close();
                // GetResponse throws WebException for error status codes, so those replies end in
                // the catch block rather than being read.
                webResponse = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                result = sr.ReadToEnd();
                sr.Close();
                webResponse.Close();
            }
            catch (Exception mess)
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                // Doubled braces are literal braces in string.Format. jsondata is empty, so
                // PostQrCode and PostSfz treat this as a failed request carrying the exception
                // message.
                result = string.Format("{{\"code\": \"98\",\"healthcode\": \"0\",\"error\": \"{0}\",\"jsondata\": \"\"}}", mess.Message);
            }
            return result;
        }
    }
}
