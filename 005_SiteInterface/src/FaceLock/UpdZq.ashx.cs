/*
 * Handles a device's HTTP POST that sends sn, ip and token in the query string and a JSON body,
 * and always answers with a serialized Roots result. The raw body is read and decoded as UTF-8,
 * all four values are checked, the device must be found by BLL.FaceLock.Locks.GetCache, and only
 * then is the parsed UpdZqBody passed to Locks.UpdZq. Every outcome, including exceptions, ends in
 * the finally block, which writes cross-origin headers and the JSON.
 */
using System;
using System.Web;

using Newtonsoft.Json;
using Model.FaceLock;
using BLL;


namespace Site_Interface.FaceLock
{
    public class UpdZq : IHttpHandler
    {
        /// <summary>
        /// Whichever branch runs sets roots exactly once, so the finally block always has a result
        /// to serialize.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string strJson = "";
            string errormsg = "";
            Roots roots = null;
            try
            {
                // The whole request body is buffered into one array sized from the stream length
                // before the query string is checked.
                System.IO.Stream s = System.Web.HttpContext.Current.Request.InputStream;
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);

                // QueryString returns null for a missing key, so calling ToString throws here; the
                // outer catch then reports it as EnumResult.Error rather than Fail.
                string strSn = context.Request.QueryString["sn"].ToString();
                string strIp = context.Request.QueryString["ip"].ToString(); //更新设备IP为最近一次推送IP
                string strToken = context.Request.QueryString["token"].ToString();


                string body_Param = System.Text.Encoding.UTF8.GetString(b);//body参数


                // All four values must be non-empty; a whitespace-only value still passes.
                if (!string.IsNullOrEmpty(body_Param) && !string.IsNullOrEmpty(strSn) && !string.IsNullOrEmpty(strIp) && !string.IsNullOrEmpty(strToken))
                {
                    ///二次授权信息
                    Model.LTPCache _ltp_Device = null;
                    // A serial number with no cache entry is rejected as a device that has not
                    // been added, even when the body is well formed.
                    _ltp_Device = BLL.FaceLock.Locks.GetCache(strSn);
                    // The body is parsed before the cache result is checked, so malformed JSON
                    // fails through the outer catch for both known and unknown devices.
                    UpdZqBody updZqBody = JsonConvert.DeserializeObject<UpdZqBody>(body_Param);
                    if (_ltp_Device != null)
                    {
                        try
                        {
                            RegData reg = BLL.FaceLock.Locks.UpdZq(strSn, strIp, updZqBody, strToken, ref errormsg);

                            // Locks.UpdZq reports business failures through the ref errormsg
                            // string rather than by throwing, so an empty message is the only
                            // success signal.
                            if (string.IsNullOrWhiteSpace(errormsg))
                                roots = new Roots(EnumResult.Success, "更新租期成功", reg);
                            else
                            {
                                roots = new Roots(EnumResult.Fail, "更新租期失败：" + errormsg);
                                BLL.LogManage.WriteLog11("人脸锁", errormsg);
                            }

                        }
                        catch (Exception ex)
                        {
                            roots = new Roots(EnumResult.Fail, ex.Message);
                            BLL.LogManage.WriteLog11("人脸锁", string.Format("设备-{0}更新租期异常:{1}", strSn, ex.Message + ex.StackTrace));//异常
                        }

                    }
                    else
                    {
                        roots = new Roots(EnumResult.Fail, "设备未添加");
                        BLL.LogManage.WriteLog11("人脸锁", string.Format("设备-{0}未添加", strSn));
                    }
                    
                }
                else
                {
                    roots = new Roots(EnumResult.Fail, "请求参数缺少sn,ip,deptid,token,或body");
                    
                }
                
            }
            catch (Exception ex)
            {
                roots = new Roots(EnumResult.Error, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLog11("人脸锁", ex.Message);//异常
              
            }
            finally
            {
                // 允许跨域
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                // The caller's Origin is echoed back when present; otherwise any origin is
                // allowed.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string s = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(s) ? "*" : s);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");


                // This second Clear empties the body again after the headers are added, so only
                // the JSON below reaches the client.
                context.Response.Clear();

                strJson = JsonConvert.SerializeObject(roots);

                context.Response.Write(strJson);
                context.Response.End();//不加会报错
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for every request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
