/*
 * Answers a device's QR-code scan callback. The handler reads the JSON body, finds the device in
 * the cache by the deviceKey query value and, for short codes, resolves the code as a card number
 * to an employee. A match records attendance and a verification entry, then returns a reply that
 * opens the relay with a spoken and displayed message; anything else returns a refusal. The
 * finally block always serialises whatever EventRet holds and writes it with CORS headers, so
 * every path, including exceptions, gets a JSON reply.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;

using Model;
using Newtonsoft.Json;
using Model.torvoZa;
using BLL;
using DAL;

using System.Data.SqlClient;
using System.Web.SessionState;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Services.Protocols;
using AccessLog = Model.AccessLog;


namespace Site_Interface.torvoZa
{
    public class qrCodeCallback : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string soapString = "";
            string odata = "";
            // Default reply with empty messages and the relay closed. It is sent when an exception
            // is thrown before any branch assigns ret, for example when QRdata is null and its
            // Length check throws.
            Model.torvoZa.Events.EventRet ret = new Model.torvoZa.Events.EventRet("", "", false);
            try
            {
                // The device is identified by the query string, not the body, and this value is
                // the cache key looked up below.
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                
                Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b1 = new byte[stream.Length];
                stream.Read(b1, 0, (int)stream.Length);
                odata = Encoding.UTF8.GetString(b1);
                Model.torvoZa.qrCodeCallback qrdata = JsonConvert.DeserializeObject<Model.torvoZa.qrCodeCallback>(odata);

                BLL.LogManage.WriteLog11("yf任务接口-qrCodeCallback", odata);
                // A null cache entry means the device key is unknown, which leads to the
                // device-not-found reply.
                Model.LTPCache _cache = DAL.cache.GetCache(deviceKey);
                if (_cache != null && qrdata != null)
                {
                    string _empID = "";
                    string _empName = "";
                    string _empPhoto = "";
                    string _EmpCode = "";
                    string _Kqgroup = "";
                    bool _IsStayPerson = false;
                    // Device-supplied timestamp, used only for the verification list entry; the
                    // attendance record below uses the server clock instead.
                    DateTime _time = DBUtility.DateTimeUtil.LongTimeStampToDateTime(qrdata.time);
                    string _photoStr = "";
                    BLL.MachineYzList _machineyzlist = new BLL.MachineYzList(_cache, Global.interType.ToString(), Global.HRServerPhotoPath);

                    // Codes shorter than 20 characters are treated as card numbers. A 10-character
                    // code goes to GetEmpByCardNum, while a 40-character code falls through to the
                    // branches below.
                    if (qrdata.QRdata.Length < 20)
                    {
                        BLL.EmpInfo.GetEmpByCardNum(_cache, qrdata.QRdata, ref _empID, ref _empPhoto, ref _empName, ref _EmpCode, ref _Kqgroup, ref _IsStayPerson);
                        // GetEmpByCardNum fills the ref variables, and an _empID left empty means
                        // no match; when one is found, int.Parse expects the ID to be numeric.
                        if (_empID != "")
                        {
                            BLL.KqJLUpload.AddJL(_cache, int.Parse(_empID), _EmpCode, _Kqgroup, _empPhoto, "", DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, "", ref _photoStr);
                            // Visitors flagged by _IsStayPerson get a fixed pass message; everyone
                            // else gets their attendance group name in front of it.
                            ret.ttsModContent = _IsStayPerson ? "访客请通行" : _Kqgroup + "请通行";
                            ret.displayModContent = _IsStayPerson ? "访客请通行" : _Kqgroup + "请通行";
                            ret.isOpenRelay = true;
                            //jl
                            _machineyzlist.Add(Model.EnumYzType.QRcode, _time, _empName, _Kqgroup, qrdata.temperature, true, "");
                        }
                        else
                        {
                            // No employee matches the code, so the scan is refused and logged in
                            // the verification list with a stranger placeholder name and a failed
                            // result.
                            ret.ttsModContent = "二维码无效禁止通行";
                            ret.displayModContent = "二维码无效禁止通行";
                            ret.isOpenRelay = false;
                            //jl
                            _machineyzlist.Add(Model.EnumYzType.QRcode, _time, "STRANGERBABY", "陌生人", qrdata.temperature, false, "");
                        }
                    }
                    else if (!string.IsNullOrEmpty(qrdata.QRdata) && qrdata.QRdata.IndexOf("FJQRJKM") >= 0)
                    {
                        // Long codes containing the marker and all other long codes get this same
                        // refusal.
                        ret = new Model.torvoZa.Events.EventRet("系统暂不支持健康码", "系统暂不支持健康码", false);
                    }
                    else
                    {
                        ret = new Model.torvoZa.Events.EventRet("系统暂不支持健康码", "系统暂不支持健康码", false);
                    }
                }
                else
                {
                    ret = new Model.torvoZa.Events.EventRet("设备不存在", "设备不存在", false);
                }
            }
            catch (Exception ex)
            {
                // Only the error log type and the current time are written; ret keeps whatever it
                // held, so the finally block still answers.
                BLL.LogManage.WriteLog11(AccessLog.AllLogType.yc.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
            }
            finally
            {
                soapString = JsonConvert.SerializeObject(ret);
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                // CORS headers echo the caller's Origin and requested headers back, falling back
                // to * when they are absent.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(soapString);
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                // Each request gets a new handler instance.
                return false;
            }
        }
    }
}
