/*
 * Fetches health-code records for a person in two steps: a token request, then the lookup itself.
 * GenJKMToken builds a JSON body holding an MD5 key and a method name, and sends it through
 * GenHttpJson to a configurable portal endpoint. GenJKMByIDCard and GenJKMByQrStr call it on every
 * lookup and continue only when the token reply has status 200. They then post a form to the
 * health-code API with that token. Network and token failures come back as result objects with a
 * negative status rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.IO;
using DBUtility;

namespace BLL
{
    /// <summary>
    /// 健康码信息
    /// </summary>
    public class JKM
    {
        private static string rootUrl = "http://api.healthcode.example";

        /// <summary>
        /// The AppSettings key E7HRJKMUrl overrides the built-in endpoint, and the default address
        /// is used when the key is absent; the value is read once, when the class is first used.
        /// </summary>
        private static string E7HRJKMUrl = ConfigurationManager.AppSettings["E7HRJKMUrl"] == null ? "http://www.hr-portal.example/Api/E7HRJKM.ashx"
            : ConfigurationManager.AppSettings["E7HRJKMUrl"].ToString();

        /// <summary>
        /// Posts paramData as a UTF-8 JSON body and returns the response text unchanged; on any
        /// exception it returns a fixed JSON error object instead of throwing.
        /// </summary>
        public static string GenHttpJson(string paramData)
        {
            string jsonResult = string.Empty;//返回报文
            try
            {
                //----请求URL
                byte[] byteArray = Encoding.UTF8.GetBytes(paramData);//转化(参数JSON本身即可)
                //向服务器请求，获取数据
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(E7HRJKMUrl));
                webReq.Method = "POST";//以POST形式请求
                webReq.ContentType = "application/json";//必须json格式
                // ContentLength is the UTF-8 byte count, not the character count: a Chinese
                // character takes three bytes, so a body of 10 such characters declares 30.
                webReq.ContentLength = byteArray.Length;//设置发送的数据大小
                //发送数据
                Stream reqStream = webReq.GetRequestStream();
                reqStream.Write(byteArray, 0, byteArray.Length);
                // The whole body is written and the stream closed before GetResponse, which then
                // waits for the server's reply.
                reqStream.Close();
                //返回响应
                HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse();
                StreamReader reader = new StreamReader(webResp.GetResponseStream(), Encoding.UTF8);
                jsonResult = reader.ReadToEnd();
                reader.Close();
                webResp.Close();
            }
            catch (Exception proc)
            {
                // Doubled braces are literal braces in string.Format, so this yields {"msg":
                // "请求异常","token": "","status":-100}; since -100 is not 200, callers take their
                // token-failure branch.
                jsonResult = string.Format("{{\"msg\": \"请求异常\",\"token\": \"\",\"status\":-100}}");
            }

            return jsonResult;
        }


        /// <summary>
        /// 生成接口口令
        /// </summary>
        static string GenDaltefenToken()
        {
            // Token is the lower-case MD5 of "AppID=...&timestamp=yyyy-MM-dd HH:mm" in local time.
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("AppID={0}", "YOUR_APP_ID");
            // The timestamp is cut to the minute, so all calls within the same local minute
            // produce the same token.
            builder.AppendFormat("&timestamp={0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            string tmpstr = builder.ToString();
            string token = Util.GetMD5LowerCode(tmpstr);
            return token;
        }

        /// <summary>
        /// 生成健康码token
        /// </summary>
        public static Model.JKM.RetToken GenJKMToken()
        {

            Model.JKM.PostInfo p = new Model.JKM.PostInfo();
            p.daltefenToken = GenDaltefenToken();
            p.method = JKMEnumMethod.GenJKMToken.ToString();

            string postdata = JsonConvert.SerializeObject(p);

            string resultstr = GenHttpJson(postdata);

            // If GenHttpJson returned its error object, this yields a RetToken whose status is
            // -100.
            Model.JKM.RetToken RetToken = JsonConvert.DeserializeObject<Model.JKM.RetToken>(resultstr);

            return RetToken;
        }

        /// <summary>
        /// 生成健康码
        /// </summary>
        public static Model.JKM.RetIDCard GenJKMByIDCard(string idcard)
        {

            Model.JKM.RetIDCard retJKM = null;

            // A fresh token is requested on every lookup; nothing is kept between calls.
            Model.JKM.RetToken RetToken = GenJKMToken();
            if (RetToken.status == 200)
            {

                Dictionary<string, string> p = new Dictionary<string, string>();
                p.Add("idcard", idcard);
                bool IsSuccess = false;
                string Error = "";
                string retformdate = "";

                string posturl = rootUrl + "/v1/jkm";

                // Sends idcard as a form field to rootUrl plus /v1/jkm with the token attached;
                // the reply body comes back in retformdate, and success or failure comes back in
                // IsSuccess and Error.
                Util.PostFormAddAuthorization(posturl, p, RetToken.token, out IsSuccess, out Error, out retformdate);

                if (IsSuccess)
                {
                    retJKM = JsonConvert.DeserializeObject<Model.JKM.RetIDCard>(retformdate);
                }
                else
                {
                    // Transport failure: the helper's error text becomes Msg and status is -1.
                    retJKM = new Model.JKM.RetIDCard();
                    retJKM.Msg = Error;
                    retJKM.idcard = "";
                    retJKM.status = -1;
                    retJKM.success = false;
                }
            }
            else
            {
                // Token failure: only status and Msg are set here, and Msg prefixes the token
                // reply's own message.
                retJKM = new Model.JKM.RetIDCard();
                retJKM.status = -1;
                retJKM.Msg = "令牌校验失败:" + RetToken.Msg;
            }

            return retJKM;
        }

        /// <summary>
        /// 生成健康码
        /// </summary>
        public static Model.JKM.RetJKM GenJKMByQrStr(string qrstr)
        {

            Model.JKM.RetJKM retJKM = null;

            // Same flow as GenJKMByIDCard, but it sends the scanned QR string as qrstr and
            // deserializes into RetJKM.
            Model.JKM.RetToken RetToken = GenJKMToken();
            if (RetToken.status == 200)
            {

                Dictionary<string, string> p = new Dictionary<string, string>();
                p.Add("qrstr", qrstr);
                bool IsSuccess = false;
                string Error = "";
                string retformdate = "";

                string posturl = rootUrl + "/v1/jkm";

                Util.PostFormAddAuthorization(posturl, p, RetToken.token, out IsSuccess, out Error, out retformdate);

                if (IsSuccess)
                {
                    retJKM = JsonConvert.DeserializeObject<Model.JKM.RetJKM>(retformdate);
                }
                else
                {
                    retJKM = new Model.JKM.RetJKM();
                    retJKM.Msg = Error;
                    retJKM.idcard = "";
                    retJKM.status = -1;
                    retJKM.success = false;
                }
            }
            else
            {
                retJKM = new Model.JKM.RetJKM();
                retJKM.status = -1;
                retJKM.Msg = "令牌校验失败:" + RetToken.Msg;
            }

            return retJKM;
        }

    }
}
