/*
 * Serves a device's task poll. The JSON body names the device by deviceKey, and the handler finds
 * it in the cache and asks GetRequest for pending work in a fixed priority order. The first
 * non-empty task payload is returned as the raw response body. When the body is empty, the device
 * is unknown, no task is pending or an exception occurs, the default taskInfo_back is serialised
 * instead, with the same echoed CORS headers.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;

using Model;
using Model.torvoZa;
using BLL;
using DAL;
using System.Data.SqlClient;
using System.Web.SessionState;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Services.Protocols;
using DAL.torvoZa;
using Newtonsoft.Json;

namespace Site_Interface.torvoZa
{
    public class taskInfo : System.Web.IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string soapString = "";

            // Fallback reply, written only when soapString is still empty in the finally block.
            Model.torvoZa.taskInfo_back ret = new Model.torvoZa.taskInfo_back("","",false);
            try
            {
                Stream stream = HttpContext.Current.Request.InputStream;
                byte[] b1 = new byte[stream.Length];
                stream.Read(b1, 0, (int)stream.Length);
                string odata = Encoding.UTF8.GetString(b1);

                BLL.LogManage.WriteLog11("taskInfo", odata);

                // An empty body skips every lookup and leads to the default reply.
                if (!string.IsNullOrEmpty(odata))
                {
                    Model.torvoZa.taskInfo taskinfo = JsonConvert.DeserializeObject<Model.torvoZa.taskInfo>(odata);
                    Model.LTPCache _cache = DAL.cache.GetCache(taskinfo.deviceKey);

                    if (_cache == null)
                    {
                        BLL.LogManage.WriteLog11("yf任务接口-taskInfo", string.Format("{0}设备未添加", taskinfo.deviceKey));
                        // Returning here still runs the finally block, so an unregistered device
                        // receives the default reply.
                        return;
                    }

                    // Each GetRequest call takes the machine serial number and returns an empty
                    // string when it has nothing to send. The chain below stops at the first
                    // non-empty result, so a poll delivers at most one task and earlier entries
                    // take precedence.
                    DAL.torvoZa.GetRequest datatask = new DAL.torvoZa.GetRequest(_cache);
                    string backdata = datatask.GetOpenDoor(_cache.machine_sn);
                    string errmsg = "";
                    // Example: with no open-door command pending but a server time task queued,
                    // GetServertime's payload is returned, and later checks such as employee
                    // deletion wait for a later poll.
                    if (backdata == "")
                    {
                        backdata = datatask.GetServertime(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.GetStartdev(_cache.machine_sn, ref errmsg);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.GetDevsInform(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DeleteAllEmp(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DeleteEmp(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DeleteAllData(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.GetAddempsItem(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.GetDevsUser(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.GetDownjl(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DoControl(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DoColse(_cache.machine_sn);
                    }
                    if (backdata == "")
                    {
                        backdata = datatask.DoOpen(_cache.machine_sn);
                    }

                    // backdata already comes from GetRequest as a response body, so it is written
                    // as-is rather than wrapped in taskInfo_back.
                    BLL.LogManage.WriteLog11("taskInfo-json ", backdata);
                    soapString = backdata;
                }                
            }
            catch (Exception ex)
            {
                // Only the message is logged; soapString stays empty, so the default reply is
                // sent.
                BLL.LogManage.WriteLog11("yf任务接口-taskInfo", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                // A non-empty task payload takes precedence over ret.
                if (soapString == "")
                {
                    soapString = JsonConvert.SerializeObject(ret);
                }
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
