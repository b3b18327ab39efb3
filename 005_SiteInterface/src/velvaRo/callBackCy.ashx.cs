/*
 * Handles a device callback for meal-charge events and answers with a JSON verdict that tells the
 * device whether to open its relay. ProcessRequest reads the JSON body and resolves the device
 * from cache by deviceKey, taking the query string first and the body as a fallback. Only device
 * use types 11 and 12 are passed on to onLineCybill, which finds the employee and card, rejects
 * duplicates, picks the fee for the current meal period from the card class and calls the bill
 * procedure. DealResult then applies a per-site override to the result. Every path, exceptions
 * included, ends in the finally block, which serializes the EventBackInfo_E8 and writes it as the
 * whole response.
 */
using BLL;
using DBUtility;
using Model;
using Model.velvaRo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
using AccessLog = Model.AccessLog;
using LogManage = BLL.LogManage;
using MachineYzList = BLL.MachineYzList;

namespace Site_Interface.velvaRo
{
 
    /// <summary>
    /// callBackCy 的摘要说明
    /// </summary>
    public class callBackCy : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            String sReqForAlgo = "";
            String backInfo = "";
            BackInfo bkInfo = null;
            EventInfo evInfo = null;
            // Starts empty and is filled by whichever branch runs; the finally block always
            // serializes whatever it holds at that point.
            EventBackInfo_E8 retInfo = new EventBackInfo_E8();
            try
            {
                string deviceKey = HttpContext.Current.Request.QueryString["deviceKey"];
                string time = HttpContext.Current.Request.QueryString["time"];
                string ip = HttpContext.Current.Request.QueryString["ip"];
                string eventType = HttpContext.Current.Request.QueryString["event"];

                // The body is read in one Read call into a buffer sized to the stream length, then
                // decoded as UTF-8 JSON.
                Stream stream = HttpContext.Current.Request.InputStream;
                Byte[] buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                sReqForAlgo = Encoding.UTF8.GetString(buffer);

                // An empty body deserializes to null, so the next line throws and the request ends
                // in the catch with the "验证异常" reply.
                bkInfo = JsonConvert.DeserializeObject<BackInfo>(sReqForAlgo);
                evInfo = bkInfo.@event;
                // A deviceKey in the query string takes precedence; the one inside the body is
                // used only when the query value is missing or empty.
                if (String.IsNullOrEmpty(deviceKey))
                    deviceKey = bkInfo.deviceKey;

                // A null result means the device is not in the cache, and it is answered as
                // unauthorized below.
                var mac = DAL.cache.GetCache(deviceKey);

                if (mac != null && evInfo != null)
                {
                    MachineYzList mylst = new MachineYzList(mac, Global.interType.ToString(), Global.HRServerPhotoPath);

                    // Normalizes temperature in place: "36.50" parses and is written back as
                    // "36.50", text such as "abc" fails TryParse and leaves temper at 0 so "0" is
                    // stored, and an empty value becomes "0" through the else.
                    decimal temper = 0;
                    if (!String.IsNullOrEmpty(evInfo.temperature))
                    {
                        decimal.TryParse(evInfo.temperature, out temper);
                        evInfo.temperature = temper.ToString();
                    }
                    else
                        evInfo.temperature = "0";

                    // Only use types 11 and 12 reach the charging logic; every other registered
                    // device gets a wrong-device-type reply with the relay closed.
                    if (mac.devTypeUse == "11" || mac.devTypeUse == "12")
                        onLineCybill(mac, bkInfo, ref retInfo);
                    else
                    {
                        retInfo.ttsModContent = "设备设备类型有误";
                        retInfo.displayModContent = "设备设备类型必须为餐饮机、领餐机";
                        retInfo.isOpenRelay = 0;
                    }
                }
                else
                {
                    // Reached when the device is not cached or the body carries no event object.
                    retInfo.ttsModContent = string.Format("设备未添加");
                    retInfo.displayModContent = "未授权禁止通行";
                    retInfo.isOpenRelay = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a closed-relay "验证异常" reply; the log entry holds only a
                // formatted timestamp, not the exception.
                retInfo.ttsModContent = "验证异常";
                retInfo.displayModContent = "验证异常";
                retInfo.isOpenRelay = 0;
                LogManage.WriteLog11(AccessLog.AllLogType.light.ToString(), DateTime.Now.ToString("yc:yyyy-MM-dd HH:mm"));
            }
            finally
            {
                // Clear and ClearHeaders drop anything already buffered, then the CORS headers
                // echo the caller's Origin and requested headers, or "*" when they are absent.
                backInfo = JsonConvert.SerializeObject(retInfo);
                context.Response.Clear();
                context.Response.ClearHeaders();
                var url = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", String.IsNullOrEmpty(url) ? "*" : url);
                var header = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", String.IsNullOrEmpty(header) ? "*" : header);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();
                context.Response.Write(backInfo);
                // Response.End ends the request here, so nothing can be written after the JSON
                // verdict.
                context.Response.End();
            }
        }
        /// <summary>
        /// 餐次消费-成功则开闸门
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="info"></param>
        /// <param name="ret"></param>
        public void onLineCybill(LTPCache mac, BackInfo info, ref EventBackInfo_E8 ret)
        {
            // Keeps the message of the last decision; each branch copies it into both the spoken
            // and the displayed text.
            String sret = "";
            // Replaces the caller's object through ref, so nothing set on retInfo before this call
            // reaches the response; only fields set in this method and in DealResult do.
            ret = new EventBackInfo_E8();

            // int.Parse throws on a non-numeric SiteAndAttendance setting, which ends in the catch
            // below with "数据处理异常".
            int site = int.Parse(Util.SiteAndAttendance);
            string hrHeadUrl = Util.HRServerPhotoPath;

            MachineYzList mylst = new MachineYzList(mac, Util.SiteAndAttendance, Util.HRServerPhotoPath);
            try
            {
                // The branch is chosen by devTypeUse: 6 and 7 are refused, 8, 11 and 12 go on to
                // charging, and any other value is refused by the final else.
                if (mac.devTypeUse == "6" || mac.devTypeUse == "7")
                {
                    sret = "设备不支持报餐功能";
                    ret.ttsModContent = ret.displayModContent = sret;
                    ret.isOpenRelay = 0;
                }
                else if (mac.devTypeUse == "8" || mac.devTypeUse == "11" || mac.devTypeUse == "12")
                {
                    // A SiteAndAttendance value of "1" means site mode, which has no meal
                    // charging, so the method returns before any lookup.
                    if (Util.SiteAndAttendance == "1")
                    {
                        sret = "工地模式不支持";
                        ret.ttsModContent = ret.displayModContent = sret;
                        ret.isOpenRelay = 0;
                        return;
                    }
                    string gh = "", name = "", ggh = "", ggroup = "";
                    string KaoqinNo = "";
                    string Phone = "";
                    string ShenFenZheng = "";
                    bool isBaby = false;
                    DateTime dt = System.DateTime.Now;

                    KaoqinNo = info.@event.personId;
                    // Resolves the event's personId as an attendance number; gh receives the
                    // employee id, and the sixth argument here receives Phone.
                    BLL.EmpInfo.GetEmpByKaoqinhao(mac, KaoqinNo, ref gh, ref ggh, ref ggroup, ref Phone, ref isBaby);

                    // An empty gh means no employee matched, and the method returns before any
                    // card or bill access.
                    if (String.IsNullOrEmpty(gh))
                    {
                        sret = "人员不存在";
                        ret.ttsModContent = ret.displayModContent = sret;
                        ret.isOpenRelay = 0;
                        return;
                    }

                    //受对应设备的业务组控制
                    int empid = int.Parse(gh);
                    // All four data objects are bound to the device's own database, so card, card
                    // class, meal period and bill all come from the same store.
                    DAL.WelleTra.cyCard _cyCard = new DAL.WelleTra.cyCard(mac.DBName);
                    DAL.WelleTra.cyCardClass _cyClass = new DAL.WelleTra.cyCardClass(mac.DBName);
                    DAL.WelleTra.cyCanCi _cyCc = new DAL.WelleTra.cyCanCi(mac.DBName);
                    DAL.WelleTra.cyBill _cyBill = new DAL.WelleTra.cyBill(mac.DBName);

                    // Besides the codes listed, -1 marks a person without a card and 9 marks a
                    // time outside the four meal codes; DealResult receives the final value.
                    int st = 0;//0：成功，1余额不足，2挂失，3注销，4单次消费金额已上限，5日消费金额上限，6消费次数已上限;7卡已到达最低余额，8规定时间内重复消费
                    int czyID = 0;//操作员ID默认0卡内充值和补助
                    // info.time must parse as Int64; the resulting DateTime drives the duplicate
                    // check, the meal-period lookup and the bill record.
                    DateTime dateTime = DateTimeUtil.LongTimeStampToDateTime(Int64.Parse(info.time));

                    Model.WelleTra.cyCard _card = null;
                    int jylx = 1;//1：微信支付宝扫码支付，2：过闸消费，3：联机等值卡充值，4自助机补助，5自助机充值
                    _card = _cyCard.GetModelByEmpID(empid, 0);
                    // rq is the first nine characters of the time string as an int, e.g.
                    // "123456789012" gives 123456789; a string shorter than nine characters throws
                    // and ends in the catch.
                    int rq = int.Parse(info.time.Substring(0, 9));

                    // Without a card the reply is "人员未发卡", the log carries "0" as the card number,
                    // and DealResult is skipped because it sits in the else branch.
                    if (_card == null)
                    {
                        sret = "人员未发卡";
                        st = -1;
                        ret.ttsModContent = ret.displayModContent = sret;
                        ret.isOpenRelay = 0;
                        LogManage.WriteLog(AccessLog.AllLogType.light.ToString(), string.Format("设备-{0}，卡号-{1} 未发卡或考勤号不存在", mac.machine_sn, "0"), mac.DBName);
                    }
                    else
                    {
                        // The card class is looked up from CardLevel and supplies the per-meal
                        // amounts dje1 to dje4 used below.
                        Model.WelleTra.cyCardClass _class = _cyClass.GetModelByCache(_card.CardLevel.ToString());
                        // A matching earlier record for this employee, time and rq sets st to 8,
                        // which skips charging, although DealResult still runs afterwards.
                        if (_cyBill.HasSameRec(_card.Empid, dateTime, rq))
                        {
                            sret = "重复消费";
                            st = 8;
                            ret.ttsModContent = ret.displayModContent = sret;
                            ret.isOpenRelay = 0;
                            LogManage.WriteLog(AccessLog.AllLogType.light.ToString(), string.Format("重复消费3，设备-{0}，卡号-{1}，消费金额-{2}，类型-{3}，日期-{4}，czyID-{5}，st-{6} ", mac.machine_sn, _card.CardName, 0, jylx, dateTime.ToString("yyyy-MM-dd HH:mm:ss"), czyID, st), mac.DBName);
                        }

                        if (st == 0)
                        {
                            // The meal period is found from the event time formatted as yyyy-MM-dd
                            // HH:mm:ss; null means no period covers that moment.
                            Model.WelleTra.cyCanCi scc = _cyCc.GetModel(dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                            //先获取餐次
                            if (scc == null)
                            {
                                sret = "无有效餐次！";
                                ret.ttsModContent = ret.displayModContent = sret;
                                ret.isOpenRelay = 0;
                            }
                            else
                            {
                                decimal fee = 0;
                                // Maps the meal code to a class amount, e.g. XH "C002" charges
                                // dje2; any code outside C001 to C004 sets st to 9 and denies.
                                if (scc.XH == "C001")
                                    fee = _class.dje1;
                                else if (scc.XH == "C002")
                                    fee = _class.dje2;
                                else if (scc.XH == "C003")
                                    fee = _class.dje3;
                                else if (scc.XH == "C004")
                                    fee = _class.dje4;
                                else
                                {
                                    st = 9;
                                    ret.isOpenRelay = 0;
                                    ret.ttsModContent = ret.displayModContent = "未在餐次时间";
                                }

                                if (st == 0)
                                {

                                    // P_CyBill performs the charge and returns a status code; 0
                                    // opens the relay, any other code is turned into a message by
                                    // the switch below.
                                    st = _cyBill.P_CyBill(_card.CardName, fee, mac.machine_sn, jylx, rq, dateTime, -1, "后台验证模式");
                                    if (st == 0)
                                    {
                                        sret = "消费登记成功！";
                                        ret.ttsModContent = ret.displayModContent = sret;
                                        ret.isOpenRelay = 1;
                                    }
                                    else
                                    {
                                        // Codes 1 to 12 each have a message; an unknown code falls
                                        // to default and reuses the out-of-meal-time text.
                                        switch (st)
                                        {
                                            case 12:
                                                sret = "五分钟内重复补助";
                                                break;
                                            case 11:
                                                sret = "五分钟内重复充值";
                                                break;
                                            case 10:
                                                sret = "未报餐不允许就餐";
                                                break;
                                            case 9:
                                                sret = "未在餐次时间";
                                                break;
                                            case 8:
                                                sret = "规定时间内重复消费";
                                                break;
                                            case 7:
                                                sret = "卡已到达最低余额";
                                                break;
                                            case 6:
                                                sret = "消费次数已上限";
                                                break;
                                            case 5:
                                                sret = "日消费金额上限";
                                                break;
                                            case 4:
                                                sret = "单次消费金额已上限";
                                                break;
                                            case 3:
                                                sret = "注销";
                                                break;
                                            case 2:
                                                sret = "挂失";
                                                break;
                                            case 1:
                                                sret = "余额不足";
                                                break;
                                            default:
                                                sret = "未在餐次时间";
                                                break;
                                        }
                                        ret.isOpenRelay = 0;
                                        ret.ttsModContent = ret.displayModContent = sret;
                                    }
                                    // Prefixes the displayed text with the cardholder's name, e.g.
                                    // "Name,余额不足", while the spoken text keeps the bare message;
                                    // this happens only after a charge was attempted.
                                    ret.displayModContent = string.Format("{0},{1}", _card.Name, sret);
                                }
                            }
                        }

                        // Runs for every cardholder, including duplicates and times without a meal
                        // period, so it can still change the relay and display in those cases.
                        DealResult(mac, _card, _class, st, ref ret);
                    }
                }
                else
                {
                    sret = "设备不支持报餐功能";
                    ret.ttsModContent = ret.displayModContent = sret;
                    ret.isOpenRelay = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception denies through the fresh object made at the top of this method.
                sret = "数据处理异常";
                ret.ttsModContent = ret.displayModContent = sret;
                ret.isOpenRelay = 0;
                return;
            }
        }
        /// <summary>
        /// Reads the cached system parameters, and only when WebCustom equals one specific value
        /// changes the result: the staff and management card classes always open the relay, other
        /// classes open it only when st is 6, and the display is replaced by the card balance. The
        /// dictionary indexer throws if WebCustom is absent, and that exception reaches the
        /// caller's catch.
        /// </summary>
        private void DealResult(LTPCache mac, Model.WelleTra.cyCard cardInfo, Model.WelleTra.cyCardClass classInfo, int st,
            ref EventBackInfo_E8 ret)
        {
            DAL.WelleTra.SysParam sp = new DAL.WelleTra.SysParam(mac.DBName);
            //第一步先进行系统参数的判断
            System.Collections.Generic.Dictionary<string, string> custArr = sp.GetModelCache60(0);
            var customized = custArr["WebCustom"];
            var name = cardInfo.Name;
            if (customized == "同安部队")
            {
                if (classInfo.ClassName == "食堂工作人员" || classInfo.ClassName == "管理卡")
                {
                    if (ret.isOpenRelay != 1)
                    {
                        ret.isOpenRelay = 1;
                    }
                }
                else
                {
                    if (st == 6)
                    {
                        ret.isOpenRelay = 1;
                    }
                }
                // YE comes from the card read before P_CyBill, which received only CardName, so it
                // shows the balance as loaded then, e.g. "Name卡余额:12.50元".
                ret.displayModContent = string.Format("{0}卡余额:{1}元", name, cardInfo.YE);
            }
        }
        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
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
