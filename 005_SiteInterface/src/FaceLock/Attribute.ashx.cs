/*
 * Serves one attribute-setting request for a face lock: sn, ip and token come from the query
 * string, and the JSON body is deserialized into Model.FaceLock.Attribute. If Locks.GetCache finds
 * the device, Locks.Attribute does the work and fills Error on failure. Every path ends in a Roots
 * result that the finally block serializes to JSON with cross-origin headers, so the caller always
 * gets a JSON reply.
 */
using BLL;
using BLL.FaceLock;
using Model;
using Model.FaceLock;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;

namespace Site_Interface.FaceLock
{
    /// <summary>
    /// Attribute 的摘要说明
    /// 属性设置
    /// </summary>
    public class Attribute : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string jsonBack = "";
            string Error = "";
            Roots res = null;
            try
            {
                //接收通用请求参数
                Stream s = HttpContext.Current.Request.InputStream;
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                // A missing parameter makes the indexer return null and ToString throw, so the
                // outer catch answers with EnumResult.Exception rather than the Deny message for
                // missing input.
                string SN = context.Request.QueryString["sn"].ToString();
                string IP = context.Request.QueryString["ip"].ToString();
                string Token = context.Request.QueryString["token"].ToString();

                string strJsonBody = Encoding.UTF8.GetString(b);
                if (!String.IsNullOrEmpty(strJsonBody) && !string.IsNullOrEmpty(SN) && !string.IsNullOrEmpty(IP) && !string.IsNullOrEmpty(Token))
                {
                    //判断设备（锁）是否存在缓存中，没有则不能进行业务操作
                    //因为要进行设备配置参数下载，获取锁的状态信息，IPD锁下载等业务
                    LTPCache ltpcache = null;
                    ltpcache = Locks.GetCache(SN);
                    // The body is deserialized before the cache check, so malformed JSON reaches
                    // the outer catch even when the device is not cached.
                    var attBody = JsonConvert.DeserializeObject<Model.FaceLock.Attribute>(strJsonBody);
                    if (ltpcache != null)
                    {
                        try
                        {
                            RegData regData = Locks.Attribute(SN, IP, attBody, Token, ref Error);
                            // Business failures come back through Error, not as exceptions; an
                            // empty or whitespace Error means success, and regData becomes the
                            // payload.
                            if (string.IsNullOrWhiteSpace(Error))
                            {
                                res = new Model.FaceLock.Roots(EnumResult.Approve, "属性设置成功", regData);
                            }
                            else
                            {
                                res = new Roots(EnumResult.Deny, string.Format("属性设置失败：{0}", Error));
                                LogManage.WriteLog11("人脸锁", Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only a fixed message goes to the caller here; the SN, exception
                            // message and stack trace go to the log.
                            res = new Roots(EnumResult.Deny, "属性设置异常");
                            LogManage.WriteLog11("人脸锁", string.Format("设备-{0}属性设置异常:{1}", SN, ex.Message + ex.StackTrace));
                        }
                    }
                    else
                    {
                        res = new Roots(EnumResult.Deny, "设备未添加");
                        LogManage.WriteLog11("人脸锁", string.Format("设备-{0}未添加", SN));
                    }
                }
                else
                {
                    res = new Roots(EnumResult.Deny, "请求参数缺少sn,ip,deptid,token,或body");
                }
            }
            catch (Exception ex)
            {
                res = new Roots(EnumResult.Exception, "请求异常:" + ex.Message);
                LogManage.WriteLog11("人脸锁", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string orign = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(orign) ? "*" : orign);
                string method = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(method) ? "*" : method);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                // Clears the body buffer again but keeps the CORS headers just appended, so only
                // the JSON below is sent.
                context.Response.Clear();
                jsonBack = JsonConvert.SerializeObject(res);
                context.Response.Write(jsonBack);
                // Response.End flushes the reply and ends the request, so this write is the last
                // output.
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
