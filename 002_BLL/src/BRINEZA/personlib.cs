/*
 * Library calls and login for the device. GetPerLib and AddPerLib use the same token flow as the
 * Person methods: a token cached under "AI_Token_" plus serial, otherwise a GetToken call.
 * GetToken writes that cache entry and keeps it for as many seconds as the login reply's expires
 * field states. Non-200 replies surface through the ersmsg ref parameter. Exceptions are recorded
 * there too and rethrown as TimeoutException.
 */
using System;
using System.Collections.Generic;

namespace BLL.BRINEZA
{
    /// <summary>
    /// Face-library listing and creation, plus the device login whose token all BRINEZA calls
    /// share.
    /// </summary>
    public class personlib
    {
        /// <summary>
        /// 获取所有人脸库
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static List<Model.BRINEZA.Personlib.Gdata> GetPerLib(  string sn, string ip, ref string ersmsg)
        {
            try
            {
                string Token = "";
                List<Model.BRINEZA.Personlib.Gdata> gdata = new List<Model.BRINEZA.Personlib.Gdata>();
                    string cachekey = string.Format("AI_Token_{0}", sn);
                    string er = "";
                    var cache_token = LTP.Common.DataCache.GetCache(cachekey);
                    if (cache_token == null)
                    {
                        personlib.GetToken(cachekey, ip,ref er, ref Token);
                    }
                    else
                    {
                        Token = cache_token.ToString();
                    }
                    if (string.IsNullOrWhiteSpace(er) && !string.IsNullOrWhiteSpace(Token))
                    {
                        //获取所有人脸库

                    string sUrl = "http://" + ip + Model.BRINEZA.Personlib.Url.get;
                        // Listing sends no body, only the token, through a GET request.
                        string res = DBUtility.Util.DoGet(sUrl, Token);
                        Model.BRINEZA.Personlib.GRoot proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Personlib.GRoot>(res);
                        if (proot.code==200)
                        {
                            // The device's list is returned as parsed.
                            return proot.data;
                        }
                        else
                        {
                            ersmsg = proot.msg;
                        }
                    }
                    else
                    {
                        ersmsg = er;
                    }
                // The failure result is an empty list, so an empty result alone does not tell "no
                // libraries" from an error; ersmsg does.
                return gdata;
            }
            catch (Exception ex)
            {
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("获取人脸库异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 添加人脸库
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="obj"></param>
        public static string AddPerLib(string sn, string ip, Model.BRINEZA.Personlib.ACdate obj,ref string ersmsg)
        {
            try
            {
                string er = "";
                string Token = "";
                List<Model.BRINEZA.Personlib.Gdata> gdata = new List<Model.BRINEZA.Personlib.Gdata>();
                    string cachekey = string.Format("AI_Token_{0}", sn);
                    var cache_token = LTP.Common.DataCache.GetCache(cachekey);
                    if (cache_token == null)
                    {
                        personlib.GetToken(cachekey, ip,ref er, ref Token);
                    }
                    else
                    {
                        Token = cache_token.ToString();
                    }
                    if (string.IsNullOrWhiteSpace(er) && !string.IsNullOrWhiteSpace(Token))
                    {
                        //添加人脸库

                    string sUrl = "http://" + ip + Model.BRINEZA.Personlib.Url.add;
                        // The ACdate object is serialized as the new library's definition and
                        // posted with the token.
                        string res = DBUtility.Util.HttpRequest(sUrl, Newtonsoft.Json.JsonConvert.SerializeObject(obj), "POST", Token, "");
                        Model.BRINEZA.Personlib.ARoot proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Personlib.ARoot>(res);
                        if (proot.code==200)
                        {
                            // The numeric id of the created library is returned as text, so id 7
                            // becomes "7". The string.Empty returned further down marks failure.
                            return proot.data.lib_id.ToString();
                        }
                        else
                        {
                            ersmsg = proot.msg;
                        }
                    }
                    else
                    {
                        ersmsg = er;
                    }
                return string.Empty;
            }
            catch (Exception ex)
            {
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("添加的人脸库异常:{0}", ex.Message));
            }
        }
        /// <summary>
        /// Token访问
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="ermsg">异常</param>
        /// <param name="Token">token</param>
        public static void GetToken(string CacheKey,string  ip,ref string ermsg,ref string Token)
        {
            try
            {
                // The login path is fixed here rather than coming from a model Url class.
                string sUrl = "http://" + ip + "/api/v1/user/login";
                    string psd= DBUtility.Util.GetMD5LowerCode(DBUtility.Util.AIBoxPassword);
                //sUrl 请求登陆接口，取得token值。pwd 参数为登陆参数 md5(loginpwd),loginpwd 取配置 AIBoxPassword(设备默认为 123456)
                string post = "{\"name\":\"" + DBUtility.Util.AIBoxUser + "\",\"pwd\":\""+psd + "\"}";
                // The token argument is empty because login is the request that produces a token.
                string result = DBUtility.Util.HttpRequest(sUrl, post, "POST","","");
                LogRoot prot = Newtonsoft.Json.JsonConvert.DeserializeObject<LogRoot>(result);
                // On success the token goes both to the caller through the ref parameter and into
                // the cache under CacheKey.
                if (prot.code == 200)
                {
                    Token = prot.data.token;
                    // expires is taken as seconds. A reply with expires 7200 keeps the token for
                    // two hours from now, after which the next call logs in again.
                    LTP.Common.DataCache.SetCache(CacheKey, Token, DateTime.Now.AddSeconds(prot.data.expires)); 
                }
                else
                {
                    // Token is left as passed in, which is empty for every caller here, so the
                    // caller's blank-token check stops the request.
                    ermsg = prot.msg;
                }
            }
            catch (Exception ex)
            {
                ermsg= ex.Message;
                // The thrown message names the cache key, such as "AI_Token_A1", and not the ip.
                // The inner message survives only in ermsg.
                throw new TimeoutException(string.Format("登录{0}的设备异常", CacheKey));
            }
        }
    }
    /// <summary>
    /// 请求格式
    /// </summary>
    public class LoginC
    {
        /// <summary>
        /// 指定login(admin,查看元数据获取)
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// md5(loginpwd),loginpwd 默认为 123456
        /// </summary>
        public string pwd { get; set; }
    }
    /// <summary>
    /// Envelope of the login reply; data is read only when code is 200.
    /// </summary>
    public class LogRoot
    {
        public int code { get; set; }
        public LogData data { get; set; }
        public string msg { get; set; }
    }
    /// <summary>
    /// token is what later calls send; expires sets the cache lifetime in seconds.
    /// </summary>
    public class LogData
    {
        public string token { get; set; }
        public int role { get; set; }
        public int expires { get; set; }
    }
}
