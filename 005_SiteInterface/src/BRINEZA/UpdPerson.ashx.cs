/*
 * Updates a person in a device library. The JSON body is deserialized into the UpdPerson model,
 * and the sn and ip query values name a device that must be in the AIAlarm cache. A non-zero
 * lib_id query value sends the update straight to that library. Otherwise personlib.GetPerLib
 * lists the libraries and the first with lib_type 2 is updated. msg is shared by ref across the
 * calls, and non-blank text is a failure. The Result, with the returned data and library id on
 * success, is written as JSON in the finally block.
 */
using BLL.BRINEZA;
using Model.BRINEZA;
using Model.BRINEZA.Person;
using Model.BRINEZA.Personlib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Site_Interface.BRINEZA
{
    /// <summary>
    /// UpdPerson 的摘要说明
    /// </summary>
    public class UpdPerson : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string content = "";
            Model.BRINEZA.Result res = null;
            #region 

            try
            {
                #region
                // The whole body is read into memory and decoded as UTF-8.
                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] postBytes = new Byte[stream.Length];
                stream.Read(postBytes, 0, (Int32)stream.Length);
                String data = System.Text.Encoding.UTF8.GetString(postBytes);

                string sn = context.Request.QueryString["sn"];
                string ip = context.Request.QueryString["ip"];
                // lib_id is optional. When it is absent or zero, the target library is looked up
                // instead.
                string lib_id = context.Request.QueryString["lib_id"];
                string msg = "";

                // Unlike GetPerson, the body is required here along with sn and ip, so an empty
                // body is answered with the parameter error.
                if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(sn) && !string.IsNullOrEmpty(ip))
                {

                    // An uncached sn is rejected with 设备未添加 before the body is parsed.
                    Model.LTPCache ai = BLL.BRINEZA.AIAlarm.GetCache(sn);
                    if (ai != null)
                    {
                        // The model type is written in full because the handler class has the same
                        // name, UpdPerson.
                        Model.BRINEZA.Person.UpdPerson person = JsonConvert.DeserializeObject<Model.BRINEZA.Person.UpdPerson>(data);

                           // int.Parse throws on a non-numeric lib_id, which ends in the exception
                           // Result. For example, lib_id=3 updates library 3 directly, while
                           // lib_id=0 searches the libraries.
                           if (!string.IsNullOrWhiteSpace(lib_id)&&int.Parse(lib_id)!=0)
                            {
                                data per = BLL.BRINEZA.Person.UpdPerson(int.Parse(lib_id), person, sn, ip, ref msg);
                                if (per != null && string.IsNullOrWhiteSpace(msg))
                                {
                                    // On success the parsed lib_id is returned alongside the
                                    // updated data.
                                    res = new Result(EnumResult.success, "成功", per, int.Parse(lib_id));
                                }
                                else
                                {
                                    res = new Result(EnumResult.error, msg);
                                    BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", msg);
                                }
                            }
                            else
                            {
                                // With no explicit library, the device's libraries are fetched so
                                // a type-2 library can be chosen.
                                List<Gdata> persons = personlib.GetPerLib(sn, ip, ref msg);
                                if (persons != null && persons.Count > 0)
                                {
                                    if (string.IsNullOrWhiteSpace(msg))
                                    {
                                        // The first library with lib_type 2 ends the loop, whether
                                        // the update works or not. Libraries of other types only
                                        // set the 无白名单库 error, so that error is left only when no
                                        // library has type 2.
                                        for (int i = 0; i < persons.Count; i++)
                                        {
                                            if (persons[i].lib_type == 2)
                                            {
                                                var per = BLL.BRINEZA.Person.UpdPerson(persons[i].lib_id, person, sn, ip, ref msg);
                                                if (per != null && string.IsNullOrWhiteSpace(msg))
                                                {
                                                    // The chosen library's lib_id is returned so later
                                                    // calls can target it directly.
                                                    res = new Result(EnumResult.success, "成功", per, persons[i].lib_id);
                                                    break;
                                                }
                                                else
                                                {
                                                    res = new Result(EnumResult.error, msg);
                                                    BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", msg);
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                res = new Result(EnumResult.error, "无白名单库");
                                                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", "无白名单库");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // GetPerLib returned entries but also a message, which is
                                        // reported as the error.
                                        res = new Result(EnumResult.error, msg);
                                        BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", msg);
                                    }

                                }
                                else
                                {
                                    if (persons == null || persons.Count == 0)
                                    {
                                        // A null or empty library list is reported as 请先维护人脸库,
                                        // asking for the face library to be set up first.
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
                       

                    }
                    else
                    {
                        res = new Result(EnumResult.error, "设备未添加");
                        BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection-ip", "设备未添加");
                    }


                }
                else
                {
                    res = new Result(EnumResult.error, "请求参数缺少sn,或ip");
                }
                #endregion
            }
            catch (Exception ex)
            {

                // Exceptions from parsing, int.Parse or the BLL calls are returned as an exception
                // Result and logged.
                res = new Result(EnumResult.exception, "请求异常:" + ex.Message);
                BLL.LogManage.WriteLog11("AI添加人脸库-HatDetection", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                #region 可跨域处理
                string reqType = context.Request.Headers["Origin"];
                // The Origin header is echoed when present, otherwise "*". Requested headers are
                // echoed the same way.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(reqType) ? "*" : reqType);

                string reqHeader = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(reqHeader) ? "*" : reqHeader);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                #endregion
                context.Response.Clear();
                content = JsonConvert.SerializeObject(res);
                context.Response.Write(content);
                // Response.End ends the request after the JSON Result is written.
                context.Response.End();
            }
            #endregion
        }

        /// <summary>
        /// False makes ASP.NET create a new instance for each request.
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
