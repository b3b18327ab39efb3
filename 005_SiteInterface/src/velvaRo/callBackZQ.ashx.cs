/*
 * Decides gate passage for a recognised person from the device event and the person's
 * positioning-card state, then answers in one of two JSON shapes. The body is parsed as BackInfo.
 * Its event is judged only when the device is in DAL.cache, eventType is 5 and data is null.
 * EmpInfo.GetEmpForZQ supplies name, deviceNo, electric, islxsign, stopTime and police, and a
 * cascade over these sets colour, speech, text and relay. KqJLUpload.AddJL records every opened
 * relay and every refused illegal user. The finally block uses the EventBackInfo_E8 shape for
 * devices whose serial number is listed in DBUtility.Util.DESN.
 */
using System;
using System.Linq;
using System.Web;
using Model.velvaRo;
using Model;
using static Model.AccessLog;
using static Model.JKM;
using Newtonsoft.Json;
using BLL;
using DBUtility;
using DAL;
using System.IO;
using EmpInfo = BLL.EmpInfo;
using LogManage = BLL.LogManage;

namespace Site_Interface.velvaRo
{
    /// <summary>
    /// callBackZQ 的摘要说明
    /// </summary>
    public class callBackZQ : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string responseData = "";

            string inputContent = "";
            BackInfo backInfo = null;
            EventInfo eventInfo = null;
            EventBackInfo eventBackInfo = new EventBackInfo();
            // sdnsnvv_panduan receives the device's machine_sn only once the device is found.
            // Otherwise it stays empty, and an empty value never matches the DESN list because
            // empty entries are dropped when splitting.
            string sdnsnvv_panduan = "";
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

                backInfo = JsonConvert.DeserializeObject<BackInfo>(inputContent);
                // A body that deserializes to null throws here, and the catch sends 验证异常 in the
                // default shape.
                eventInfo = backInfo.@event;
                //判断是否有效
                var machineCache = DAL.cache.GetCache(deviceKey);
                if (machineCache != null && eventInfo != null)
                {
                    sdnsnvv_panduan = machineCache.machine_sn;
                    string empName = "", deviceNo = "", u_name = "", electric = "", islxsign = "", stopTime = "", police = "";
                    DateTime nowtime = DateTime.Now;
                    string tmpMsg = "";
                    decimal inputTemp = 0;
                    if (!string.IsNullOrEmpty(eventInfo.temperature))
                        decimal.TryParse(eventInfo.temperature, out inputTemp);
                    if (eventInfo.eventType == 5)
                    {
                        // Only a type-5 event with no data payload is judged. A type-5 event that
                        // carries data gets the same 事件有误 refusal as any other event type.
                        if (eventInfo.data == null)
                        {
                            // A stranger or an empty personId is refused without a lookup and
                            // without an attendance record.
                            if (eventInfo.personId == "STRANGERBABY" || string.IsNullOrEmpty(eventInfo.personId))
                            {
                                eventBackInfo.displayModColor = EnumColor.red.ToString();
                                eventBackInfo.ttsModContent = "访客禁止通行";
                                eventBackInfo.displayModContent = "访客禁止通行";
                                eventBackInfo.isOpenRelay = false;
                            }
                            else
                            {
                                // The lookup fills its results through the ref parameters. The log
                                // line captures the personId, deviceNo, u_name, electric, islxsign
                                // and device key, so each decision below can be traced.
                                EmpInfo.GetEmpForZQ(machineCache, eventInfo.personId, ref empName, ref deviceNo, ref electric, ref u_name, ref islxsign, ref stopTime, ref police);
                                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Format("callBackZQ:personId-{0},cardnumber_dw-{1},Name-{2},electric-{3},islxsign-{4},sn-{5}", eventInfo.personId, deviceNo, u_name, electric, islxsign, deviceKey));
                                if (!string.IsNullOrEmpty(empName))
                                {
                                    // && binds tighter than ||, so this reads as electric empty,
                                    // "75%以上" or "50-75%" with islxsign "0", or police "允许". For
                                    // example, electric "25-50%", islxsign "1" and police "允许"
                                    // still gives a green pass.
                                    if ((electric == "" || electric == "75%以上" || electric == "50-75%") && islxsign == "0" || police == "允许")
                                    {
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.displayModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.isOpenRelay = true;
                                    }
                                    else if (electric == "25-50%" && islxsign == "0")
                                    {
                                        // In the 25-50% band with islxsign "0", the display turns
                                        // red with a charge reminder, but the relay still opens
                                        // and attendance is recorded.
                                        eventBackInfo.displayModColor = EnumColor.red.ToString();
                                        eventBackInfo.ttsModContent = string.Format("{0}请及时充电", u_name);
                                        eventBackInfo.displayModContent = "定位卡电量即将不足";
                                        eventBackInfo.isOpenRelay = true;
                                    }
                                    else if (electric == "低电量请充电" && deviceNo != "")
                                    {
                                        // This branch is reached only with the low-battery value
                                        // and a non-empty deviceNo. An unparsable stopTime makes
                                        // DateTime.Parse throw into the catch, which gives the
                                        // 验证异常 reply.
                                        if (stopTime != "")
                                        {
                                            DateTime inoutTime = DateTime.Parse(stopTime);
                                            DateTime toutTime = DateTime.Now;
                                            TimeSpan toutMinus = new TimeSpan(toutTime.Ticks - inoutTime.Ticks);
                                            double allhoursTime = toutMinus.TotalHours;
                                            // With a stop time present, islxsign "1" refuses
                                            // passage and writes no record.
                                            if (islxsign == "1")
                                            {
                                                eventBackInfo.displayModColor = EnumColor.red.ToString();
                                                eventBackInfo.ttsModContent = "定位卡电量不足禁止通行";
                                                eventBackInfo.displayModContent = string.Concat(u_name, "定位卡电量不足");
                                                eventBackInfo.isOpenRelay = false;

                                            }
                                            else
                                            {
                                                // Otherwise the person passes with a warning.
                                                eventBackInfo.displayModColor = EnumColor.red.ToString();
                                                eventBackInfo.ttsModContent = "请充电，即将不能使用";
                                                eventBackInfo.displayModContent = string.Concat(u_name, "定位卡电量不足");
                                                eventBackInfo.isOpenRelay = true;

                                                // The inoutTimes counter for this deviceNo is
                                                // incremented only on this path, through a
                                                // parameterized statement.
                                                string sqlTmp = "update Zq_EmpElec set inoutTimes=inoutTimes+1 where deviceNo=@deviceNo";
                                                DBUtility.DbHelperSQL.ExecuteSql(sqlTmp, new System.Data.SqlClient.SqlParameter("@deviceNo", deviceNo));
                                            }
                                        }
                                        else
                                        {
                                            // Without a stopTime the same warning and open relay
                                            // are given, but no counter is changed.
                                            eventBackInfo.displayModColor = EnumColor.red.ToString();
                                            eventBackInfo.ttsModContent = "请充电，即将不能使用";
                                            eventBackInfo.displayModContent = string.Concat(u_name, "定位卡电量不足");
                                            eventBackInfo.isOpenRelay = true;
                                        }
                                    }
                                    else if (islxsign == "1")
                                    {
                                        // This is reached when no earlier rule matched and
                                        // islxsign is "1". For example, electric "25-50%" with
                                        // islxsign "1" and police not "允许" is refused here.
                                        eventBackInfo.displayModColor = EnumColor.red.ToString();
                                        eventBackInfo.ttsModContent = "定位卡电量不足禁止通行";
                                        eventBackInfo.displayModContent = string.Concat(u_name, "定位卡电量不足");
                                        eventBackInfo.isOpenRelay = false;
                                    }
                                    else
                                    {
                                        // Every remaining combination passes. For example, the
                                        // low-battery value with an empty deviceNo and islxsign
                                        // "0" ends here with a green reply.
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.displayModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.isOpenRelay = true;
                                    }
                                    // For a matched employee, an attendance record is written only
                                    // when the cascade opened the relay.
                                    if (eventBackInfo.isOpenRelay)
                                    {
                                        KqJLUpload.AddJL(machineCache, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref tmpMsg);
                                    }
                                }
                                else
                                {
                                    //查询陌生人维护记录
                                    EmpInfo.GetEmpForZQ(machineCache, eventInfo.personId, ref u_name,ref empName, ref deviceNo);
                                    LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Format("callBackZQ1:personId-{0},cardnumber_dw-{1},Name-{2},sn-{3}", eventInfo.personId,deviceNo, u_name,deviceKey));
                                    // After the second GetEmpForZQ overload, a blank deviceNo lets
                                    // the person pass with a record, and a non-blank one refuses
                                    // them.
                                    if (string.IsNullOrWhiteSpace(deviceNo))
                                    {
                                        eventBackInfo.displayModColor = EnumColor.green.ToString();
                                        eventBackInfo.ttsModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.displayModContent = string.Format("{0},请通行", u_name);
                                        eventBackInfo.isOpenRelay = true;
                                        KqJLUpload.AddJL(machineCache, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref tmpMsg);
                                    }
                                    else
                                    {
                                        eventBackInfo.displayModColor = EnumColor.red.ToString();
                                        eventBackInfo.ttsModContent = "非法用户,禁止通行";
                                        eventBackInfo.displayModContent = "非法用户,禁止通行";
                                        eventBackInfo.isOpenRelay = false;
                                        // A refused illegal user is logged with the full request
                                        // body to the 非法用户 log, and the attendance record below is
                                        // still written.
                                        LogManage.WriteLogMitenix(AllLogType.非法用户.ToString(), "非法用户,禁止通行:" + inputContent);
                                        KqJLUpload.AddJL(machineCache, eventInfo.personId, eventInfo.img, DateTime.Now, Global.interType.ToString(), Global.HRServerPhotoPath, eventInfo.temperature, ref tmpMsg);
                                    }
                                }
                            }
                        }
                        else
                        {
                            eventBackInfo.displayModColor = EnumColor.red.ToString();
                            eventBackInfo.ttsModContent = "事件有误";
                            eventBackInfo.displayModContent = "事件有误禁止通行";
                            eventBackInfo.isOpenRelay = false;
                        }
                    }
                    else
                    {
                        //语音：事件有误,禁止通行
                        eventBackInfo.displayModColor = EnumColor.red.ToString();
                        // Every event type other than 5 gets this refusal, with no lookup and no
                        // record.
                        eventBackInfo.ttsModContent = "事件有误";
                        eventBackInfo.displayModContent = "事件有误禁止通行";
                        eventBackInfo.isOpenRelay = false;
                    }
                }
                else
                {
                    //语音：设备未添加
                    eventBackInfo.displayModColor = EnumColor.red.ToString();
                    // This reply covers an unknown deviceKey and a body without an event alike.
                    eventBackInfo.ttsModContent = string.Format("设备未添加");
                    eventBackInfo.displayModContent = "未授权禁止通行";
                    eventBackInfo.isOpenRelay = false;

                }
            }
            catch (Exception ex)
            {
                //语音：验证异常
                eventBackInfo.displayModColor = EnumColor.red.ToString();
                // Any exception ends in a closed relay and the 验证异常 reply. Because sdnsnvv_panduan
                // is set only after the device lookup, an exception thrown before that point
                // always produces the default shape.
                eventBackInfo.ttsModContent = "验证异常";
                eventBackInfo.displayModContent = "验证异常";
                eventBackInfo.isOpenRelay = false;
                LogManage.WriteLog11(AllLogType.程序流程日志.ToString(), string.Concat(DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm")));
            }
            finally
            {

                #region 仪器-E8特殊接口
                // For example, DESN "A1,,B2" splits into A1 and B2, so a device with serial number
                // B2 gets the E8 shape. That shape turns the relay flag into 1 or 2 and does not
                // copy displayModColor, while every other device gets the full EventBackInfo.
                if ((DBUtility.Util.DESN.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Contains(sdnsnvv_panduan))
                {
                    responseData = JsonConvert.SerializeObject(
                        new EventBackInfo_E8 {

                            ttsModContent = eventBackInfo.ttsModContent,
                            displayModContent = eventBackInfo.displayModContent,
                            displayModTime = eventBackInfo.displayModTime,
                            //1：开门 2：不开门
                            isOpenRelay = eventBackInfo.isOpenRelay ? 1 : 2
                        });
                }
                else
                {
                    responseData = JsonConvert.SerializeObject(eventBackInfo);
                }
                #endregion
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
