/*
 * Handles a device's periodic heartbeat by confirming the device is registered and refreshing its
 * last-seen times. The body is parsed as Model.torvoZa.heartbeat, and its deviceKey looks up the
 * device in DAL.cache. A hit updates times through MacTime.AddMacTime and KqJLDeal.AddDBTime and,
 * while the cached edition is blank, also stores the reported person count, version and IP. The
 * reply is a heartbeat_back built with true only for a known device; it is false for an empty
 * body, an unknown device or any exception.
 */
using System;
using System.Web;
using Model.torvoZa;
using Newtonsoft.Json;
using System.IO;
using BLL;
using Model;

namespace Site_Interface.torvoZa
{
    /// <summary>
    /// heartbeat 的摘要说明
    /// </summary>
    public class heartbeat : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";
            #region 老接口
            heartbeat_back heartbeat_Back = new heartbeat_back(false);
            try
            {
                Stream inputStream = HttpContext.Current.Request.InputStream;
                byte[] buffer = new byte[inputStream.Length];
                inputStream.Read(buffer, 0, (int)inputStream.Length);
                string inputContent = System.Text.Encoding.UTF8.GetString(buffer);
                LogManage.WriteLog11("heartbeat", inputContent);
                // An empty body skips parsing and answers false without touching any device.
                if (!string.IsNullOrEmpty(inputContent))
                {
                    Model.torvoZa.heartbeat heartbeat = JsonConvert.DeserializeObject<Model.torvoZa.heartbeat>(inputContent);
                    var machineCache = DAL.cache.GetCache(heartbeat.deviceKey);
                    if (machineCache == null)
                    {
                        heartbeat_Back = new heartbeat_back(false);
                        LogManage.WriteLog11("yf心跳接口-heartbeat", string.Format("{0}设备未添加", heartbeat.deviceKey));
                    }
                    else
                    {
                        MacTime.AddMacTime(machineCache);
                        KqJLDeal.AddDBTime(machineCache);
                        heartbeat_Back = new heartbeat_back(true);
                        // UpdateIp runs only while the cached object's edition is blank. Copying
                        // the reported version into edition afterwards means later heartbeats that
                        // see the same object skip this update.
                        if(string.IsNullOrWhiteSpace(machineCache.edition))
                        {
                            MacTime.UpdateIp(machineCache, heartbeat.personCount, heartbeat.version, heartbeat.ip);
                            machineCache.edition = heartbeat.version;
                        }
                    }
                }
                else
                {
                    heartbeat_Back = new heartbeat_back(false);
                }
            }
            catch (Exception ex)
            {
                heartbeat_Back = new heartbeat_back(false);
                // The exception message is logged under the heartbeat category, and the reply is
                // reset to false.
                LogManage.WriteLog11("yf心跳接口-heartbeat", ex.Message);
            }
            finally
            {
                context.Response.Clear();
                context.Response.ClearHeaders();
                var allowOrigin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(allowOrigin) ? "*" : allowOrigin);
                var allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                // heartbeat_Back is only ever replaced and never set to null, so there is always
                // an object to serialize after the headers are set.
                responseData = JsonConvert.SerializeObject(heartbeat_Back);
                context.Response.Write(responseData);
                context.Response.End();
            }
            #endregion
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
