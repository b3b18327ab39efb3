/*
 * Decides whether a gate opens for a person reported by a device and tells the device what to say
 * and show. The device is found in DAL.cache by the deviceKey query string, the body is parsed as
 * Root, and only eventType 5 is handled. EmpInfo.GetEmpByKaoqinhao resolves a known personId,
 * which is then written as an attendance record with KqJLUpload.AddJL and as a pass entry through
 * MachineYzList.Add. Strangers and unresolved ids get a refusal and a stranger entry. The EventRet
 * starts empty with the relay closed and is serialized in finally with CORS headers.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using Model;
using static Model.AccessLog;
using static Model.torvoZa.Events;
using System.IO;
using BLL;
using DBUtility;
using LogManage = BLL.LogManage;
using MachineYzList = BLL.MachineYzList;
using Root = Model.torvoZa.Events.Root;

namespace Site_Interface.torvoZa
{
    /// <summary>
    /// event 的摘要说明
    /// </summary>
    public class _event : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";
            #region 老接口
            string inputContent = "";
            EventRet eventRet = new EventRet("", "", false);
            Root rootInfo = new Root();
            try

            {
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];//设备唯一标识
                string time = HttpContext.Current.Request.QueryString["time"];//上报时间
                string ip = HttpContext.Current.Request.QueryString["ip"];//设备IP
                int eventType = int.Parse(HttpContext.Current.Request.QueryString["event"]);//事件类型

                Stream inputStream = HttpContext.Current.Request.InputStream;
                byte[] buffer = new byte[inputStream.Length];
                inputStream.Read(buffer, 0, (int)inputStream.Length);
                inputContent = System.Text.Encoding.UTF8.GetString(buffer);

                rootInfo = JsonConvert.DeserializeObject<Root>(inputContent);
                LogManage.WriteLog11("yf任务接口-event", inputContent);
                //判断是否有效
                var machineCache = DAL.cache.GetCache(deviceKey);
                if (machineCache != null && rootInfo != null)
                {
                    string strEmployeeID = "", strdeviceNo = "", strCardID = "", empimg = "", strEmployeeName = "";
                    bool bisvisit = false;
                    // The device's own timestamp, converted by DateTimeUtil, dates the pass
                    // entries, while the attendance record below uses server time.
                    DateTime dttime = DateTimeUtil.LongTimeStampToDateTime(rootInfo.time);
                    // MachineYzList is bound once to this device, the global interface type and
                    // the photo path, so each Add call below supplies only the event details.
                    MachineYzList machineYzList = new MachineYzList(machineCache, Global.interType.ToString(), Global.HRServerPhotoPath);
                    string errorMsg = "";
                    // Any eventType other than 5 replaces the reply with the 无效事件 message, leaves
                    // the relay closed and writes no entry.
                    if (rootInfo.@event.eventType == 5)
                    {
                        // A stranger gets a spoken and displayed refusal and a 访客 entry under the
                        // STRANGERBABY id, with the same false flag the relay gets.
                        if (rootInfo.@event.personId == "STRANGERBABY")
                        {

                            eventRet.ttsModContent = "陌生人禁止通行";
                            eventRet.displayModContent = "陌生人禁止通行";
                            eventRet.isOpenRelay = false;
                            machineYzList.Add(EnumYzType.访客, dttime, "STRANGERBABY", "陌生人", rootInfo.@event.temperature, false,"");
                        }
                        else
                        {

                            // Results come back through the ref parameters. An empty strEmployeeID
                            // means no employee matched this personId, and bisvisit selects the
                            // visitor wording below.
                            EmpInfo.GetEmpByKaoqinhao(machineCache, rootInfo.@event.personId, ref strEmployeeID, ref strdeviceNo, ref empimg, ref strEmployeeName, ref bisvisit);
                            if (strEmployeeID!="")
                            {
                                // strEmployeeID is parsed to int here, so a non-numeric id from
                                // the lookup throws into the catch and the reply becomes 操作异常.
                                KqJLUpload.AddJL(machineCache, int.Parse(strEmployeeID), empimg, strEmployeeName, rootInfo.@event.personId, "", System.DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, "", ref errorMsg);
                                eventRet.ttsModContent = bisvisit ? "访客请通行" : string.Concat(strEmployeeName, "请通行");
                                eventRet.displayModContent = bisvisit ? "访客请通行" : string.Concat(strEmployeeName, "请通行");
                                eventRet.isOpenRelay = true;
                                // The pass entry is logged under strdeviceNo rather than the
                                // personId, with a true flag matching the opened relay.
                                machineYzList.Add(EnumYzType.访客, dttime, strdeviceNo, strEmployeeName, rootInfo.@event.temperature, true,"");
                            }
                            else
                            {
                                // A personId that matches no employee is handled like a stranger:
                                // it is refused and logged under STRANGERBABY, and no attendance
                                // record is written.
                                eventRet.ttsModContent = "二维码无效禁止通行";
                                eventRet.displayModContent = "二维码无效禁止通行";
                                eventRet.isOpenRelay = false;

                                machineYzList.Add(EnumYzType.访客, dttime, "STRANGERBABY", "陌生人", rootInfo.@event.temperature, false,"");
                            }
                        }

                    }
                    else
                    {
                        eventRet = new EventRet("无效事件", "无效事件", false);
                    }
                }
                else
                {
                    // This is the reply both for a deviceKey missing from the cache and for a body
                    // that deserializes to null.
                    eventRet = new EventRet("设备不存在", "设备不存在", false);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing event parameter or malformed JSON, replaces the
                // reply with 操作异常 and a closed relay.
                eventRet = new EventRet("操作异常", "操作异常", false);
                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Concat(DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm")));
            }
            finally
            {
                responseData = JsonConvert.SerializeObject(eventRet);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var allowOrigin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(allowOrigin) ? "*" : allowOrigin);
                var allowHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(allowHeaders) ? "*" : allowHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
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
