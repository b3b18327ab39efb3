using System;
using System.Collections.Generic;

namespace BLL.BRINEZA
{
    /// <summary>
    /// Static methods only; the one piece of state they share is the token cache entry that
    /// personlib.GetToken fills.
    /// </summary>
    public class Person
    {
        /// <summary>
        /// 添加人
        /// </summary>
        /// <param name="lib_id"></param>
        /// <param name="persons"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static Model.BRINEZA.Person.data AddPerson(int lib_id, Model.BRINEZA.Person.Persons persons, string sn, string ip, ref string ersmsg)
        {
            try
            {
                string er = "";
                string Token = "";
                Model.BRINEZA.Person.data pdata = new Model.BRINEZA.Person.data();
                List<Model.BRINEZA.Personlib.Gdata> gdata = new List<Model.BRINEZA.Personlib.Gdata>();
                    // The key is per serial number, so sn "A1" gives "AI_Token_A1" and devices
                    // never share a token. The same key goes to GetToken, so a fresh token is
                    // stored where the next call will look.
                    string cachekey = string.Format("AI_Token_{0}", sn);
                    var cache_token = LTP.Common.DataCache.GetCache(cachekey);
                    // On a miss GetToken logs in and fills Token, or sets er on a non-200 login
                    // reply. A cached token is reused until its cache entry expires.
                    if (cache_token == null)
                    {
                        personlib.GetToken(cachekey, ip,ref er, ref Token);
                    }
                    else
                    {
                        Token = cache_token.ToString();
                    }
                    // Both checks are needed: a non-200 login leaves er set and Token empty, and
                    // no request is sent without a non-blank token.
                    if (string.IsNullOrWhiteSpace(er) && !string.IsNullOrWhiteSpace(Token))
                    {
                    string sUrl = "http://" + ip + Model.BRINEZA.Person.Url.add(lib_id);
                        //添加人
                        string res = DBUtility.Util.HttpRequest(sUrl, Newtonsoft.Json.JsonConvert.SerializeObject(persons), "POST", Token, "");
                        // A reply body that is not valid JSON makes deserialization throw, which
                        // ends in the catch block below.
                        Model.BRINEZA.Person.Root proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Person.Root>(res);
                        // Only code 200 counts as success, and the device's data object is handed
                        // back directly.
                        if (proot.code==200)
                        {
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
                // Failure returns a new, empty data object rather than null. Callers must detect
                // failure through ersmsg, which is only written on failure and never cleared, so
                // pass it in empty.
                return pdata;
            }
            catch (Exception ex)
            {
                // ersmsg is set before rethrowing, so a caller catching the TimeoutException still
                // has the original message, whatever the real cause was: login, HTTP or parsing.
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("添加人员异常:{0}", ex.Message));
            }
        }



        /// <summary>
        /// 改人
        /// </summary>
        /// <param name="lib_id"></param>
        /// <param name="persons"></param>
        /// <param name="sn"></param>
        /// <param name="ip"></param>
        /// <param name="ersmsg"></param>
        /// <returns></returns>
        public static Model.BRINEZA.Person.data UpdPerson(int lib_id, Model.BRINEZA.Person.UpdPerson persons, string sn, string ip, ref string ersmsg)
        {
            try
            {
                string er = "";
                string Token = "";
                Model.BRINEZA.Person.data pdata = new Model.BRINEZA.Person.data();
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
                    // Same token flow as AddPerson; here the UpdPerson body is sent with PUT to
                    // the Url.upt(lib_id) path.
                    string sUrl = "http://" + ip + Model.BRINEZA.Person.Url.upt(lib_id);
                        //修改人
                        string res = DBUtility.Util.HttpRequest(sUrl, Newtonsoft.Json.JsonConvert.SerializeObject(persons), "PUT", Token, "");
                        Model.BRINEZA.Person.Root proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Person.Root>(res);
                        if (proot.code == 200)
                        {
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
                // As in AddPerson, an empty data object here means ersmsg holds the reason.
                return pdata;
            }
            catch (Exception ex)
            {
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("修改人员异常:{0}", ex.Message));
            }
        }
        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="persons"></param>
        /// <param name="sn"></param>
        /// <param name="ip"></param>
        /// <param name="ersmsg"></param>
        public static void DelPerson(Model.BRINEZA.Person.DelPer persons, string sn, string ip, ref string ersmsg)
        {
            try
            {
                string er = "";
                string Token = "";
                Model.BRINEZA.Person.data pdata = new Model.BRINEZA.Person.data();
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
                    // Url.del is a fixed path with no library id; which persons to remove travels
                    // only in the DELETE body.
                    string sUrl = "http://" + ip + Model.BRINEZA.Person.Url.del;
                        //删除人
                        string res = DBUtility.Util.HttpRequest(sUrl, Newtonsoft.Json.JsonConvert.SerializeObject(persons), "DELETE", Token, "");
                        // Only code and msg are read. With no return value, success shows only as
                        // ersmsg left untouched.
                        Model.BRINEZA.Person.DelRoot proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Person.DelRoot>(res);
                        if (proot.code != 200)
                        {
                            ersmsg = proot.msg;
                        }
                    }
                    else
                    {
                        ersmsg = er;
                    }
            }
            catch (Exception ex)
            {
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("删除人员异常:{0}", ex.Message));
            }
        }



        /// <summary>
        /// 获取人员
        /// </summary>
        /// <param name="lib_id"></param>
        /// <param name="persons"></param>
        /// <param name="sn"></param>
        /// <param name="ip"></param>
        /// <param name="ersmsg"></param>
        /// <returns></returns>
        public static Model.BRINEZA.Person.GetData GetPerson(int lib_id, Model.BRINEZA.Person.GetPer persons, string sn, string ip, ref string ersmsg)
        {
            try
            {
                string er = "";
                string Token = "";
                Model.BRINEZA.Person.GetData pdata = new Model.BRINEZA.Person.GetData();
                List<Model.BRINEZA.Personlib.Gdata> gdata = new List<Model.BRINEZA.Personlib.Gdata>();
                    string cachekey = string.Format("AI_Token_{0}", sn);
                    var cache_token = LTP.Common.DataCache.GetCache(cachekey);
                    if (cache_token == null)
                    {
                        personlib.GetToken(cachekey, ip, ref er, ref Token);
                    }
                    else
                    {
                        Token = cache_token.ToString();
                    }
                    if (string.IsNullOrWhiteSpace(er) && !string.IsNullOrWhiteSpace(Token))
                    {
                    // The query uses POST with the GetPer filter as its body, against the
                    // Url.get(lib_id) path.
                    string sUrl = "http://" + ip + Model.BRINEZA.Person.Url.get(lib_id);
                        //获取人
                        string res = DBUtility.Util.HttpRequest(sUrl, Newtonsoft.Json.JsonConvert.SerializeObject(persons), "POST", Token, "");
                        Model.BRINEZA.Person.GetRoot proot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.BRINEZA.Person.GetRoot>(res);
                        if (proot.code==200)
                        {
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
                // On failure the caller receives an empty GetData instead of null.
                return pdata;
            }
            catch (Exception ex)
            {
                ersmsg = ex.Message;
                throw new TimeoutException(string.Format("获取人员异常:{0}", ex.Message));
            }
        }
    }
}
