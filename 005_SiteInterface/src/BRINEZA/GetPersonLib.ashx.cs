/*
 * Returns a device's person (face) library as JSON. The handler needs the sn and ip query
 * parameters and a cache entry for sn, then asks personlib.GetPerLib for the list, which can also
 * report a message through msg. Each outcome is wrapped in a Result, and most failure branches are
 * logged with WriteLog11. The finally block always sends the reply: it clears the response, adds
 * cross-origin headers, writes the serialized Result and ends the response.
 */
using BLL.BRINEZA;
using Model.BRINEZA;
using Model.BRINEZA.Personlib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Site_Interface.BRINEZA
{
    /// <summary>
    /// GetPersonLib 的摘要说明
    /// </summary>
    public class GetPersonLib : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string content = "";
            Model.BRINEZA.Result res = null;
            #region 

            try
            {
                #region
                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);

                string sn = context.Request.QueryString["sn"];
                string ip = context.Request.QueryString["ip"];
                string msg = "";

                if (!string.IsNullOrEmpty(sn) && !string.IsNullOrEmpty(ip))
                {

                    // A null cache entry means the device is not registered, so the library lookup
                    // is skipped and "设备未添加" is returned instead.
                    Model.LTPCache ai = BLL.BRINEZA.AIAlarm.GetCache(sn);
                    if (ai != null)
                    {
                        // msg is passed by ref, so GetPerLib can report a problem even when it
                        // returns persons.
                        List<Gdata> persons = personlib.GetPerLib(sn, ip, ref msg);
                        if (persons != null && persons.Count > 0)
                        {
                            // Success needs both a non-empty list and a blank msg. A non-empty
                            // list with a message is returned as an error, and the list is
                            // dropped.
                            if (string.IsNullOrWhiteSpace(msg))
                            {
                                res = new Result(EnumResult.success, "成功", persons);
                            }
                            else
                            {
                                res = new Result(EnumResult.error, msg);
                                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", msg);
                            }

                        }
                        else
                        {
                            if (persons == null || persons.Count == 0)
                            {
                                res = new Result(EnumResult.error, "请先维护人脸库");
                                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", "请先维护人脸库");
                            }
                            else
                            {
                                res = new Result(EnumResult.error, msg);
                                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", msg);
                            }

                        }
                    }
                    else
                    {
                        res = new Result(EnumResult.error, "设备未添加");
                        BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", "设备未添加");
                    }


                }
                else
                {
                    // This branch is the only failure that is not logged.
                    res = new Result(EnumResult.error, "请求参数缺少sn,或ip");
                }
                #endregion
            }
            catch (Exception ex)
            {

                // This replaces any Result set before the exception and sends the exception text
                // to the client with the exception code.
                res = new Result(EnumResult.exception, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection", ex.Message);
            }
            finally
            {
                // This runs on every path, including after an exception, so the client always
                // receives a JSON Result and any earlier output is discarded.
                context.Response.Clear();
                context.Response.ClearHeaders();
                #region 可跨域处理
                string reqType = context.Request.Headers["Origin"];
                // The caller's Origin is echoed when present, otherwise "*" is used; requested
                // headers are echoed the same way.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(reqType) ? "*" : reqType);

                string reqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(reqHeader) ? "*" : reqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                #endregion
                context.Response.Clear();
                content = JsonConvert.SerializeObject(res);
                context.Response.Write(content);
                // Response.End stops further processing of the request after the body is written.
                context.Response.End();
            }
            #endregion
        }

        public bool IsReusable
        {
            get
            {
                // Returning false tells ASP.NET not to reuse this handler instance for other
                // requests.
                return false;
            }
        }
    }
}
