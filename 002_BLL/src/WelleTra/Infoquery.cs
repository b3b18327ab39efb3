/*
 * Answers real-time requests from payment devices: balance query, online consume, online recharge,
 * withdrawal, record query and summaries. Each handler takes a DevCallBack_Infoquery request and
 * the device's LTPCache and returns a serialized JSON reply. The reply header is the api name, a
 * server timestamp, a fresh nonce and a lowercase MD5 sign over the request's time, request nonce
 * and the fee rule's admin_pwd. Failures and exceptions return a reply with a non-zero result_code
 * in most handlers instead of throwing. Consume runs GetCardInfo, then GetNewFee,
 * cyBill.CyBillSm_Valid, the GetLastFee repeat check and cyBill.onlineCard. The summary handlers
 * share the static dicRoprt toggle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Model.WelleTra.DevBack;
using Model;
using LTP.Common;
using Newtonsoft.Json;
using DBUtility;
using DAL.WelleTra;
using static Model.AccessLog;
using Model.WelleTra;
namespace BLL.WelleTra
{
    /// <summary>
    /// Apart from the static dicRoprt dictionary the class holds no state. Every method builds its
    /// own DAL objects from mac.DBName, so the LTPCache argument supplies all per-device context:
    /// database name, machine_sn, devTypeUse, the smCyFaceFeeRule settings and Shitang.
    /// </summary>
    public class Infoquery
    {
        /// <summary>
        /// Builds the infoquery reply. It resolves the card from pay_mode and pay_code, checks the
        /// card level against the fee rule's groups list, and reports the combined balance YE +
        /// BZYE in hundredths. The result fields are filled only when devTypeUse is 9, 10, 11 or
        /// 12; other device types get only the header and, for a card-number lookup with a card
        /// found, the identity lines. Lookup failures and exceptions are written to the monitor
        /// log, and the method still returns a serialized reply.
        /// </summary>
        public static string InfoqueryCal(Model.WelleTra.DevBack.DevCallBack_Infoquery obj,LTPCache mac)
        {
            // Placeholder only; the serialized reply overwrites it after the try/catch, whichever
            // path was taken.
            string json = "{}";
            // The infoquery reply type has an integer interval and a detail list, unlike the _xfkk
            // type used by the other handlers.
            DevCallBack_Infoquery_xf objRet = new DevCallBack_Infoquery_xf();
            try
            {
                objRet.api = "infoquery";
                // The reply timestamp comes from the server clock. The sign below uses the
                // request's time instead, so the device can check the sign against values it sent
                // itself.
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                // Sent as the integer 10000. The other handlers send the same number as a string
                // because their reply type declares interval as a string.
                objRet.interval = 1000 * 10;
                // The reply gets its own nonce from Util.GenerateRandomNumber(32). It is not part
                // of the sign, which uses the request's noncestr.
                objRet.noncestr = Util.GenerateRandomNumber(32);
                // Concatenated with no separator: request time, request noncestr, then admin_pwd,
                // hashed to lowercase MD5. Every handler in this class computes the same value, so
                // a device can verify any reply the same way.
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                // All three lists start empty, so a reply whose branches add nothing still
                // serializes arrays. No path in this method adds to detail.
                objRet.result = new List<Result_xf>();
                objRet.msg = new List<Msg_xf>();
                objRet.detail = new List<Result_xf_dc>();

                Params_Infoquery infoquery = obj.@params;
                DAL.WelleTra.cyCard dalCard = new DAL.WelleTra.cyCard(mac.DBName);

                int v_userid = 0;
                // k holds the balance in hundredths. It is set only in the permitted-level branch,
                // so the no-permission reply below reports balance 0.
                int k = 0;
                // pay_mode 0 is accepted only when pay_code parses as an int, which GetCardInfo
                // treats as an employee ID. Any pay_mode of 1 or more is treated as a card number.
                // Example: pay_mode 0 with pay_code "A12", or any negative pay_mode, falls through
                // to the not-found branch at the end.
                if ((infoquery.pay_mode == 0 && int.TryParse(infoquery.pay_code, out v_userid)) || (infoquery.pay_mode >= 1))
                {
                    // Returns null when no card matches. For pay_mode 0 it also returns null on an
                    // unparsable pay_code, but the check above has already excluded that here.
                    Model.WelleTra.cyCard cardInfo = GetCardInfo(infoquery.pay_mode, infoquery.pay_code, mac);
                    if (cardInfo == null)
                    {
                        //卡余额补超显示：未发卡

                        if (mac.devTypeUse == "9" || mac.devTypeUse == "10" || mac.devTypeUse == "11" || mac.devTypeUse == "12")
                        {
                            // Not issued: result_code "1", balance 0, and pay_code echoed as
                            // account_id so the device can tie the answer to its query.
                            objRet.query_code = 0;
                            objRet.result_code = "1";
                            objRet.result_msg = "未发卡";
                            objRet.tts = "未发卡";
                            objRet.result.Add(new Result_xf()
                            {
                                account_id = infoquery.pay_code,
                                balance = 0
                            });
                            objRet.msg.Add(new Msg_xf()
                            {
                                line = "未发卡"
                            });

                        }

                        // Logged for every device type, gated or not. The value placed in the
                        // message is infoquery.amount.
                        LogManage.WriteLog(AllLogType.监控日志.ToString(), string.Format("设备-{0}，卡号-{1} 未发卡或考勤号不存在",
                        mac.machine_sn,
                      infoquery.amount),mac.DBName);
                    }
                    else
                    {
                        // Employee-ID queries (pay_mode 0) get no identity lines; card-number
                        // queries show the job number, name and card name.
                        if (infoquery.pay_mode != 0)
                        {
                            objRet.msg.Add(new Msg_xf()
                            {
                                line = "工号:" + cardInfo.Gonghao
                            });
                            objRet.msg.Add(new Msg_xf()
                            {
                                line = "姓名:" + cardInfo.Name
                            });
                            objRet.msg.Add(new Msg_xf()
                            {
                                line = "卡号:" + cardInfo.CardName
                            });
                        }
                        var cfg = mac.smCyFaceFeeRule;
                        // groups is a comma-separated list of permitted card levels. Split does
                        // not trim, so an entry must equal CardLevel.ToString() exactly. Example:
                        // "1,2,5" permits level 2, but "1, 2" yields " 2" and does not.
                        string[] groups = cfg.groups.Split(',');
                        if (groups.Contains(cardInfo.CardLevel.ToString()))
                        {
                            // Balance in hundredths: YE 30.50 plus BZYE 10.00 gives 4050.
                            // Convert.ToInt32 rounds half values to even. A null BZYE makes .Value
                            // throw, which ends in the exception reply.
                            k = Convert.ToInt32((cardInfo.YE + cardInfo.BZYE.Value) * 100);

                            if (mac.devTypeUse == "9" || mac.devTypeUse == "10" || mac.devTypeUse == "11" || mac.devTypeUse == "12")
                            {
                                objRet.query_code = 0;
                                objRet.result_code = "0";
                                objRet.result_msg = "成功";
                                // tts speaks the balance in the stored unit rather than
                                // hundredths, e.g. "卡余额:40.50" for the example above.
                                objRet.tts = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString();
                                // account_id echoes pay_code for employee-ID queries and uses the
                                // card's Empid for card-number queries, so the device always gets
                                // an identifier back.
                                objRet.result.Add(new Result_xf()
                                {
                                    account_id = infoquery.pay_mode == 0 ? infoquery.pay_code : cardInfo.Empid.ToString(), balance = k
                                });
                            }
                        }
                        else
                        {
                            // A level outside groups still gets result_code "0"; only result_msg
                            // and tts carry the refusal text. balance is k, still 0 here. This
                            // branch is not gated by devTypeUse.
                            objRet.query_code = 0;
                            objRet.result_code = "0";
                            objRet.result_msg = "卡类无消费权限";
                            objRet.tts = "卡类无消费权限";
                            objRet.result.Add(new Result_xf()
                            {
                                account_id = infoquery.pay_mode == 0 ? infoquery.pay_code : cardInfo.Empid.ToString(), balance = k   
                                              });
                        }
                    }
                }
                else
                {
                    // Reached when pay_mode is 0 with a non-numeric pay_code, or when pay_mode is
                    // negative.
                    if (mac.devTypeUse == "9" || mac.devTypeUse == "10" || mac.devTypeUse == "11" || mac.devTypeUse == "12")
                    {
                        objRet.query_code = 0;
                        objRet.result_code = "0";
                        objRet.result_msg = "人员在系统中不存在";
                        // Speaks a zero balance even though result_msg reports that the person
                        // does not exist.
                        objRet.tts = "卡余额:0";
                        objRet.result.Add(new Result_xf()
                        {
                            account_id = infoquery.pay_code, balance = 0
                        });
                    }
                    // The log records pay_code for every device type, including those that
                    // received no result fields.
                    LogManage.WriteLog(AllLogType.监控日志.ToString(),
                        string.Format("[InfoqueryCal]设备-{0} 实时请求回复失败:人员ID为-{1}在系统中不存在",
                       mac.machine_sn, infoquery.pay_code),mac.DBName);
                }

            }
            catch (Exception e)
            {
                // On an exception, device types 9 to 12 get result_code "1" with an empty
                // account_id and balance 0. The exception message is logged for all types.
                if (mac.devTypeUse == "9" || mac.devTypeUse == "10" || mac.devTypeUse == "11" || mac.devTypeUse == "12")
                {
                    objRet.query_code = 0;
                    objRet.result_code = "1";
                    objRet.result_msg = "异常";
                    objRet.tts = "异常";
                    objRet.msg.Add(new Msg_xf()
                    {
                        line = "异常"
                    });
                    objRet.result.Add(new Result_xf()
                    {
                        account_id = "", balance = 0
                    });
                }
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[InfoqueryCal]设备-{0} 实时请求回复异常:{1}",
                   mac.machine_sn, e.Message),mac.DBName);
            }
            // Json.NET default settings, so any list left null would serialize as null rather than
            // an empty array.
            json = JsonConvert.SerializeObject(objRet);
            json.Replace("" + "\"msg\":null", "\"msg\": []").Replace(
              "\"result\":null", "\"result\": {}").Replace(
              "\"detail\":null", "\"detail\": []");
            return json;
        }
        /// <summary>
        /// Handles an online consume. A card with a zero or negative balance is refused unless
        /// consume_mode is 3, and so is a card level outside groups. Otherwise the amount is
        /// recalculated through GetNewFee and validated by cyBill.CyBillSm_Valid. A repeat spend
        /// whose 90-second running total exceeds the balance is blocked, and the bill is then
        /// booked through cyBill.onlineCard. Each branch adds one result entry carrying the
        /// request's trade_id. "0" marks success, "1" a refusal, "2" an exception.
        /// </summary>
        public static string PosonlineCal(Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac)
        {
            string json = "{}";
            DevCallBack_Infoquery_xfkk objRet = new DevCallBack_Infoquery_xfkk();
            try
            {
                objRet.api = "posonline";
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                // interval is declared as a string in this reply type, hence the ToString.
                objRet.interval = (1000 * 10).ToString();
                objRet.noncestr = Util.GenerateRandomNumber(32);
                // Same sign as the other handlers. After the try/catch the same value is also
                // written into result[0].
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                objRet.result = new List<Result_xfkk>();
                objRet.msg = new List<Msg_xfkk>();
                Params_Infoquery infoquery = obj.@params;
                DAL.WelleTra.cyCard dalCard = new DAL.WelleTra.cyCard(mac.DBName);

                int v_userid = 0;
                // Same acceptance rule as InfoqueryCal: pay_mode 0 needs a numeric pay_code,
                // pay_mode 1 or more is a card number.
                if ((infoquery.pay_mode == 0 && int.TryParse(infoquery.pay_code, out v_userid)) ||
                    (infoquery.pay_mode >= 1))
                {
                    Model.WelleTra.cyCard cardInfo = GetCardInfo(infoquery.pay_mode, infoquery.pay_code, mac);
                    if (cardInfo == null)
                    {
                        //卡余额补超显示：未发卡
                        objRet.result_code = "1";
                        // Every refusal in this method leaves account_id and emp_id empty, puts
                        // the refusal text in emp_fname and reports consume_money 0.
                        objRet.result_msg = "未发卡";
                        objRet.tts = "未发卡";
                        objRet.result.Add(new Result_xfkk()
                        {
                            account_id = "",
                            emp_id = "",
                            emp_fname = "未发卡",
                            consume_money = 0,
                            trade_id = obj.@params.trade_id
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = "未发卡"
                        });
                        // The logged value is infoquery.amount, not pay_code.
                        LogManage.WriteLog(AllLogType.监控日志.ToString(),
                            string.Format("消费时:设备-{0}，卡号-{1} 未发卡或考勤号不存在",
                        mac.machine_sn,
                      infoquery.amount),mac.DBName);
                    }
                    else
                    {

                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = "工号:" + cardInfo.Gonghao
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = "姓名:" + cardInfo.Name  
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = "卡号:" + cardInfo.CardName    
                        });
                       
                        int k = Convert.ToInt32((cardInfo.YE + cardInfo.BZYE.Value) * 100);
                        // amount arrives as a string in hundredths: "1250" gives feeAll 1250.
                        // int.Parse throws on a non-integer string, which ends in the exception
                        // reply with result_code "2".
                        int feeAll = int.Parse(infoquery.amount);
                        // Same value in the stored unit: "1250" gives 12.50. GetNewFee may replace
                        // feeAllDecimal, but feeAll never changes. So error replies report the
                        // device's original amount, while a success reports the recalculated one.
                        decimal feeAllDecimal = decimal.Parse(infoquery.amount) / new decimal(100);
                        var cfg = mac.smCyFaceFeeRule;
                        string[] groups = cfg.groups.Split(',');
                        // Runs before the permission check and before any fee recalculation. A
                        // card whose YE + BZYE is 0 or less is refused even for an amount of 0.
                        // consume_mode 3 bypasses this check only; the permission check below
                        // still applies.
                        if (cardInfo.YE + cardInfo.BZYE.Value <= 0 && obj.@params.consume_mode != 3)
                        {
                            objRet.result_code = "1";
                            objRet.result_msg = "卡余额不足";
                            objRet.tts = "卡余额不足";
                            objRet.result.Add(new Result_xfkk()
                            {
                                account_id = "",
                                emp_id = "",
                                emp_fname = "卡余额不足",
                                consume_money = 0,
                                trade_id = obj.@params.trade_id
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡余额不足"
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString() + "元" 
                            });
                        }
                        else if (!groups.Contains(cardInfo.CardLevel.ToString()))
                        {
                            objRet.result_code = "1";
                            objRet.result_msg = "卡类无消费权限";
                            objRet.tts = "卡类无消费权限";
                            objRet.result.Add(new Result_xfkk()
                            {
                                account_id = "",
                                emp_id="",
                                emp_fname = "卡类无消费权限",
                                consume_money = 0,
                                trade_id=obj.@params.trade_id
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡类无消费权限"
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString() + "元"
                            });
                        }
                        else
                        {
                            int errorType = 0;
                            bool isOkCost = false;
                            string error = "";
                            // Transaction time comes from the request's time field, not the server
                            // clock. It drives the cyCanCi lookup, the repeat counts and the bill
                            // date.
                            DateTime jyrq = Util.GetTime(obj.time);
                            // Passed to onlineCard. GetNewFee resets it to true and clears it only
                            // on the devTypeUse 12 path.
                            bool needCalFeeeAgain=true;
                            string payCards = "";
                            List<string> listMsg = new List<string>();
                            // Stays null unless GetNewFee takes the devTypeUse 12 path, where it
                            // becomes the list handed to CYDiancan.HasDC.
                            List<Model.WelleTra.CYDiancan> listDC = null;
                            // Set by GetNewFee. It stays 0 outside devTypeUse 12, becomes 1 there
                            // when HasDC finds nothing, and becomes 2 when HasDC returns true.
                            int jcType = 0;
                            // May replace feeAllDecimal with the configured per-XH amount, the
                            // HasDC amount, a formula result and the discount. For device types
                            // other than 11 and 12 the amount is unchanged and error comes back
                            // empty.
                            GetNewFee(cardInfo, mac, jyrq, ref feeAllDecimal, ref payCards, ref needCalFeeeAgain, ref error,ref jcType,ref listMsg,ref listDC);
                            // A GetNewFee error stops the consume before validation and booking.
                            // The reply reports the original feeAll with the card's identity.
                            if (!string.IsNullOrEmpty(error))
                            {
                           
                                objRet.result_code = "1";
                                objRet.result_msg = error;
                                objRet.tts = error;
                                objRet.result.Add(new Result_xfkk()
                                {
                                    account_id = infoquery.pay_code,
                                    emp_id = cardInfo.Kaoqinhao,
                                    emp_fname = cardInfo.Name,
                                    consume_money = feeAll,
                                    trade_id = obj.@params.trade_id
                                });

                                objRet.msg.Add(new Msg_xfkk()
                                {
                                    line = error
                                });
                            }
                            else
                            {
                                // Validation step. A false isOkCost ends in the "4" reply. A true
                                // isOkCost with a non-zero errorType ends in a "1" reply. In both
                                // cases error carries the validator's text.
                                isOkCost = cyBill.CyBillSm_Valid(cardInfo.CardName,
                                    feeAllDecimal,
                                    mac.machine_sn.ToString(),
                                    1,
                                    obj.wallet_consume_mode,
                                    0,
                                    jyrq,
                                    0,
                                    mac,
                                    ref errorType,
                                    ref error);

                                if (isOkCost)
                                {
                                    if (errorType == 0)
                                    {
                                        decimal lastfrc = 0;
                                        // The repeat check window is tied to this setting. A value
                                        // of 0 falls back to 5 so the division below cannot fail.
                                        decimal cs = mac.smCyFaceFeeRule.repeat_face_time;
                                        if (cs == 0)
                                        {
                                           cs=5;
                                        }
                                        // hcs is the spend count below which the running-total
                                        // check runs. Division is decimal, not integer:
                                        // repeat_face_time 5 gives 90 / 5 + 1 = 19, and 7 gives
                                        // about 13.86. The 90 matches the 90-second cache lifetime
                                        // set by GetLastFee.
                                        decimal hcs = 90 / cs + 1;
                                        decimal tempHcs = 0;
                                        if(feeAllDecimal>0)
                                        {
                                           // How many spends of this amount the balance covers.
                                           // Example: balance 40.50 and fee 12.50 gives 3.24.
                                           tempHcs= (cardInfo.YE + cardInfo.BZYE.Value) / feeAllDecimal;
                                        }
                                        // The running total is tracked only when the fee is
                                        // positive and the balance covers fewer than hcs spends.
                                        // Example: 3.24 < 19 runs the check. A balance of 500 with
                                        // fee 12.50 gives 40 and skips it, leaving lastfrc at 0.
                                        if (feeAllDecimal > 0 && tempHcs < hcs)
                                        {
                                            // Key per card name and database, so the same card
                                            // name in two databases keeps separate totals.
                                            string catchKey = string.Format("{0}_{1}",cardInfo.CardName, mac.DBName);
                                            // Adds this fee to the card's cached total and returns
                                            // the new total.
                                            lastfrc = GetLastFee(catchKey, feeAllDecimal);
                                          
                                        }
                                      
                                        // Recalculated amount back in hundredths. Convert.ToInt32
                                        // rounds half to even, so 12.345 gives 1234.
                                        int fee = Convert.ToInt32(feeAllDecimal*100);

                                        bool isOverdraft = false;
                                        if (lastfrc > 0)
                                        {
                                            // Refuses when the running total inside the window
                                            // exceeds the balance read for this request. Example:
                                            // balance 20.00, fee 12.00. The first spend gives
                                            // lastfrc 12 and passes; a second within 90 seconds
                                            // gives 24 and is refused. The total was already
                                            // raised by GetLastFee, so a refused attempt still
                                            // counts toward the next one.
                                            if (lastfrc > cardInfo.YE + cardInfo.BZYE.Value)
                                            {
                                                objRet.result_code = "1";
                                                objRet.result_msg = "消费金额存在透支的情况";
                                                objRet.tts = "消费金额存在透支的情况";
                                                objRet.result.Add(new Result_xfkk()
                                                {
                                                    account_id = infoquery.pay_code,
                                                    emp_id = cardInfo.Kaoqinhao,
                                                    emp_fname = cardInfo.Name,
                                                    consume_money = fee,
                                                    trade_id=obj.@params.trade_id
                                                });
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                    line = "重复多次消费，消费金额存在透支的情况"
                                                });
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                    line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString() + "元"
                                                });
                                                isOverdraft = true;
                                            }
                                        }

                                        if (!isOverdraft)
                                        {
                                            objRet.result_code = "0";
                                            objRet.result_msg = "成功";
                                            objRet.tts = cardInfo.Name + "消费成功";
                                            cyBill cyBill = new cyBill();
                                            // Bill record handed to onlineCard. consume_money is
                                            // the recalculated amount in hundredths, and both
                                            // start_time and end_time take the request's
                                            // sign_time.
                                            Model.WelleTra.Records CYJson = new Model.WelleTra.Records();
                                            CYJson.account_id = obj.@params.pay_code.ToString();
                                            CYJson.consume_mode = obj.@params.consume_mode;
                                            CYJson.consume_money = fee;
                                            CYJson.discount_money = "0";

                                            CYJson.emp_id = cardInfo.Kaoqinhao;

                                            CYJson.end_time = obj.@params.sign_time;
                                            CYJson.id = 0;
                                            CYJson.like_id = obj.@params.like_id.ToString();
                                            CYJson.order_type = 0;
                                            CYJson.out_trade_id = obj.@params.trade_id.ToString();
                                            CYJson.pay_mode = obj.@params.pay_mode.ToString();
                                            CYJson.result_code = "0";
                                            // Carries the request's sign, not the sign built for
                                            // this reply.
                                            CYJson.sign = obj.sign;
                                           
                                            CYJson.start_time = obj.@params.sign_time;

                                            CYJson.ver = obj.version;
                                            CYJson.wallet_consume_mode = obj.wallet_consume_mode;
                                            Model.WelleTra.cyCard billCardInfo=null;
                                            // onlineCard returns resultCode and resultMessage
                                            // here. The order entries are marked and the portion
                                            // line is added only when resultCode is 0 and
                                            // resultMessage is blank.
                                            int resultCode = 0;
                                            string resultMessage = "";
                                            string otherMsgForCard = "";
                                            // jcType is 2 only after GetNewFee has created listDC,
                                            // and the && stops before Count otherwise. yikouFee
                                            // sums Fenshu × Yukou: two portions at 8.00 plus one
                                            // at 5.00 give 21.00. The resulting text is passed to
                                            // onlineCard as otherMsgForCard.
                                            if (jcType == 2 && listDC.Count > 0)
                                            {
                                                decimal yikouFee = listDC.Sum(c=> c.Fenshu * c.Yukou);
                                                otherMsgForCard = string.Format("点餐已预扣{0}元", yikouFee);
                                            }
                                            // Books the bill from CYJson using the wallet mode,
                                            // the card read above and needCalFeeeAgain. Its return
                                            // value and the outcome fields decide the order update
                                            // below.
                                            bool updateLocalCard = cyBill.onlineCard(CYJson, obj.wallet_consume_mode, mac, ref resultCode, ref resultMessage,cardInfo,ref billCardInfo,needCalFeeeAgain, otherMsgForCard);
                                            // Marks the order entries with the transaction time
                                            // only after onlineCard returns true with resultCode 0
                                            // and an empty resultMessage. Otherwise the entries
                                            // are left unmarked.
                                            if (updateLocalCard && resultCode==0 && string.IsNullOrWhiteSpace(resultMessage) && jcType==2 && listDC.Count>0)
                                            {
                                                CYDiancan cydc = new CYDiancan();
                                                cydc.UpdateState(mac, listDC, jyrq.ToString("yyyy-MM-dd HH:mm:ss"));
                                            }
                                            // account_id echoes pay_code, emp_id is the card's
                                            // Kaoqinhao, and consume_money is the recalculated
                                            // amount in hundredths.
                                            objRet.result.Add(new Result_xfkk()
                                            {
                                                account_id = infoquery.pay_code,
                                                emp_id = cardInfo.Kaoqinhao,
                                                emp_fname = cardInfo.Name,
                                                consume_money = fee,
                                                trade_id = obj.@params.trade_id
                                            });
                                            objRet.msg.Add(new Msg_xfkk()
                                            {
                                                line = "消费:" + feeAllDecimal.ToString()+"元"
                                            });
                                            // The balance shown after the spend is computed from
                                            // the balance read before booking, per wallet mode.
                                            // Mode 0 subtracts from YE + BZYE, 1 from YE, 2 from
                                            // BZYE; any other mode adds no balance line. Example:
                                            // YE 20.00, BZYE 5.00, spend 12.50, mode 0 shows
                                            // 12.50.
                                            if (obj.wallet_consume_mode == 0) ///先消费现金卡。再消费补助卡。
                                            {
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                    line = "余额:" + (cardInfo.YE + cardInfo.BZYE.Value - feeAllDecimal).ToString() + "元"
                                                });
                                                 
                                             }
                                            else if (obj.wallet_consume_mode == 1)//现金卡
                                            {
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                   line =  "余额:" + (cardInfo.YE - feeAllDecimal).ToString() + "元"
                                                });
                                                  
                                            }
                                            else if (obj.wallet_consume_mode == 2)//补助卡
                                            {
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                    line = "余额:" + ((cardInfo.BZYE.Value) - feeAllDecimal).ToString() + "元"
                                                });
                                            }
                                            
                                            // Unlike the order update above, this portion-count
                                            // line does not look at updateLocalCard.
                                            if (resultCode == 0 && string.IsNullOrWhiteSpace(resultMessage) && jcType == 2 && listDC.Count > 0)
                                            {
                                                // Total portions across the matched order entries,
                                                // shown as one line.
                                                int fen = listDC.Sum(c => c.Fenshu);
                                                objRet.msg.Add(new Msg_xfkk()
                                                {
                                                    line = string.Format("已点餐次:{0}份已消费成功",fen)
                                                });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Validation passed but flagged an errorType. The refusal
                                        // carries the validator's error text and the original
                                        // feeAll.
                                        objRet.result_code = "1";
                                        objRet.result_msg = error;
                                        objRet.tts = cardInfo.Name + "消费失败";
                                        objRet.result.Add(new Result_xfkk()
                                        {
                                            account_id = infoquery.pay_code,
                                            emp_id = cardInfo.Kaoqinhao,
                                            emp_fname = cardInfo.Name,
                                            consume_money = feeAll,
                                            trade_id = obj.@params.trade_id
                                        });
                                        objRet.msg.Add(new Msg_xfkk()
                                        {
                                            line = error
                                        });
                                        // On this refusal the balance is shown unchanged, for the
                                        // wallet the request selected.
                                        if (obj.wallet_consume_mode == 0) ///先消费现金卡。再消费补助卡。
                                        {
                                            objRet.msg.Add(new Msg_xfkk()
                                            {
                                                line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString() + "元"
                                            });
                                        }
                                        else if (obj.wallet_consume_mode == 1)//现金卡
                                        {
                                            objRet.msg.Add(new Msg_xfkk()
                                            {
                                                line = "卡余额:" + (cardInfo.YE).ToString() + "元"
                                            });
                                        }
                                        else if (obj.wallet_consume_mode == 2)//补助卡
                                        {
                                            objRet.msg.Add(new Msg_xfkk()
                                            {
                                                line = "补助卡余额:" + (cardInfo.BZYE.Value).ToString() + "元"
                                            });
                                        }
                                    }

                                }
                                else if (cardInfo == null)
                                {
                                    //卡余额补超显示：未发卡
                                    objRet.result_code = "3";
                                    objRet.result_msg = "人员不存在或未发卡";
                                    objRet.tts = "人员不存在或未发卡";
                                    objRet.result.Add(new Result_xfkk()
                                    {
                                        account_id = "",
                                        emp_id = "",
                                        emp_fname = "人员不存在或未发卡",
                                        consume_money = 0,
                                        trade_id = obj.@params.trade_id
                                    });
                                    objRet.msg.Add(new Msg_xfkk()
                                    {
                                        line = "人员不存在或未发卡"
                                    });
                                }
                                else
                                {
                                    // Validation returned false. The reply uses result_code "4",
                                    // the card's Empid as account_id, and a balance line with YE
                                    // only.
                                    objRet.result_code = "4";
                                    objRet.result_msg = "消费失败";
                                    objRet.tts = cardInfo.Name + "消费失败";
                                    objRet.result.Add(new Result_xfkk()
                                    {
                                        account_id = cardInfo.Empid.ToString(),
                                        emp_id = cardInfo.Kaoqinhao,
                                        emp_fname = cardInfo.Name,
                                        consume_money = 0,
                                        trade_id = obj.@params.trade_id
                                    });
                                    objRet.msg.Add(new Msg_xfkk()
                                    {
                                        line = error
                                    });
                                    objRet.msg.Add(new Msg_xfkk()
                                    {
                                        line = "卡余额:" + cardInfo.YE
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when pay_mode is 0 with a non-numeric pay_code, or when pay_mode is
                    // negative.
                    objRet.result_code = "1";
                    objRet.result_msg = "人员不存在";
                    objRet.tts = "人员不存在";
                    objRet.result.Add(new Result_xfkk()
                    {
                        account_id = "", 
                        emp_id = "",
                        emp_fname = "人员不存在",
                        consume_money = 0,
                        trade_id = obj.@params.trade_id
                    });
                    objRet.msg.Add(new Msg_xfkk()
                    {
                        line = "人员不存在"
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above ends here with result_code "2". The message is
                // logged under the InfoqueryCal tag.
                objRet.result_code = "2";
                objRet.result_msg = "处理异常";
                objRet.tts = "处理异常";
                objRet.result.Add(new Result_xfkk()
                {
                    account_id = "",
                    emp_id ="",
                    emp_fname = "处理异常",
                    consume_money = 0,
                    trade_id = obj.@params.trade_id
                });
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = "处理异常"
                });
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[InfoqueryCal]设备-{0} 实时请求回复异常:{1}",
                   mac.machine_sn, e.Message),mac.DBName);
            }
            // Runs after the try/catch and writes into the first result entry. It is the same
            // value as the reply-level sign.
            objRet.result[0].sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            json = JsonConvert.SerializeObject(objRet);
            json.Replace("" + "\"msg\":null", "\"msg\": []").Replace(
              "\"result\":null", "\"result\": {}").Replace(
              "\"detail\":null", "\"detail\": []");
            return json;
        }

        /// <summary>
        /// Keeps a running total of spends per cache key. The first call stores fee and returns it;
        /// each later call adds fee to the stored total, stores the sum and returns it. Every call
        /// passes an expiry of now plus 90 seconds, so the window restarts with each spend.
        /// Example: 12.00 then 12.00 within the window returns 12.00, then 24.00. On any exception
        /// it returns 0, which PosonlineCal treats as no repeat.
        /// </summary>
        public static decimal GetLastFee(string cacheName,decimal fee)
        {
            decimal result = 0;
            try
            {
                object info = DataCache.GetCache(cacheName);
                if (info == null)
                {
                    result = fee;
                    // Absolute expiry 90 seconds ahead and a zero sliding span, matching the 90
                    // used by PosonlineCal's hcs.
                    DataCache.SetCache(cacheName, fee, DateTime.Now.AddSeconds(90), TimeSpan.Zero);
                }
                else
                {
                    // Unboxing needs the cached object to be exactly a decimal. Anything else
                    // throws into the catch and yields 0.
                    result = (decimal)info;
                    result = fee + result;
                    DataCache.SetCache(cacheName, result, DateTime.Now.AddSeconds(90), TimeSpan.Zero);
                }
            }
            catch (Exception)
            {
                result = 0;
            }
           
            return result;
        }

        /// <summary>
        /// Recalculates only the amount and the XH code, for callers that have no use for the order
        /// list, jcType or needCalFeeeAgain; those outputs of GetNewFee are discarded. On
        /// devTypeUse 12 the HasDC lookup and the meal-report checks still run.
        /// </summary>
        public static void GetNewFeeOnKK(Model.WelleTra.cyCard cardInfo, Model.LTPCache mac, DateTime jyrq, ref decimal payFee, ref string ccXH, ref string error)
        {
            bool needCalFeeeAgain = true;
            int jcType = 0;
            List<string> listMsg = new List<string>();

            List<Model.WelleTra.CYDiancan> listDC = null;
            GetNewFee(cardInfo, mac, jyrq, ref payFee, ref ccXH, ref needCalFeeeAgain, ref error, ref jcType, ref listMsg, ref listDC);
        }

        /// <summary>
        /// Recalculates payFee for devTypeUse 11 and 12 from the card level's per-XH settings;
        /// other device types leave payFee as passed. The steps run in order: look up the cyCanCi
        /// row for jyrq and take its configured amount if positive; for devTypeUse 12, apply the
        /// HasDC, meal-report and repeat-count rules; apply the formula for repeat spends if one is
        /// set; finally apply the zk discount unless a repeat rule set the fee. Errors come back
        /// through error, sometimes with an early return.
        /// </summary>
        public static void GetNewFee(Model.WelleTra.cyCard cardInfo,Model.LTPCache mac, DateTime jyrq, ref decimal payFee, ref string ccXH, ref bool needCalFeeeAgain, ref string error,ref int jcType,ref List<string> msgOtherList,ref List<Model.WelleTra.CYDiancan> listDC)
        {
            try
            {
                // Reset first, so callers see true unless the devTypeUse 12 branch clears it.
                needCalFeeeAgain = true;
                DAL.WelleTra.cyCardClass dalCardLevel = new DAL.WelleTra.cyCardClass(mac.DBName);
                DAL.WelleTra.cyCanCi dalCanCi = new DAL.WelleTra.cyCanCi(mac.DBName);
                // Cleared on entry. A non-empty error on return is the only failure signal callers
                // check.
                error = "";
                if (mac.devTypeUse == "11" || mac.devTypeUse == "12")
                {
                    // Card level settings, read through a cache keyed by level. A null result
                    // makes the field reads below throw into the catch.
                    Model.WelleTra.cyCardClass cardLevel = dalCardLevel.GetModelByCache(cardInfo.CardLevel.ToString());
                    // Set when the fee comes from a repeat rule (an earlier fee record or the
                    // formula). It skips the discount step at the end.
                    bool isZhongDingCan = false;
                    if (mac.devTypeUse == "11" || mac.devTypeUse == "12")
                    {
                        // cyCanCi row looked up by the transaction time string. When none is
                        // returned, ccXH stays as passed and only the discount step applies.
                        Model.WelleTra.cyCanCi canciModel = dalCanCi.GetModel(jyrq.ToString("yyyy-MM-dd HH:mm:ss"));
                        string gsSQL = "";
                        if (canciModel != null)
                        {
                            ccXH = canciModel.XH;
                            decimal amount = 0.0M;
                            decimal wbAmount = 0.0M;
                            int cscs = 0;
                            // Each of the four XH codes maps to its own amount, wbAmount, count
                            // limit and formula on the card level. Any other code leaves them at 0
                            // and empty, so the device amount stands.
                            switch (canciModel.XH)
                            {
                                case "C001":
                                    amount = cardLevel.dje1;
                                    wbAmount = cardLevel.wbdkje1;
                                    cscs = cardLevel.CCCSLimit1;
                                    gsSQL = cardLevel.dje1Gs;
                                    break;
                                case "C002":
                                    amount = cardLevel.dje2;
                                    wbAmount = cardLevel.wbdkje2;
                                    cscs = cardLevel.CCCSLimit2;
                                    gsSQL = cardLevel.dje2Gs;
                                    break;
                                case "C003":
                                    amount = cardLevel.dje3;
                                    wbAmount = cardLevel.wbdkje3;
                                    cscs = cardLevel.CCCSLimit3;
                                    gsSQL = cardLevel.dje3Gs;
                                    break;
                                case "C004":
                                    amount = cardLevel.dje4;
                                    wbAmount = cardLevel.wbdkje4;
                                    cscs = cardLevel.CCCSLimit4;
                                    gsSQL = cardLevel.dje4Gs;
                                    break;
                                default:
                                    break;
                            }
                            // Only a positive configured amount replaces the device's amount; 0
                            // keeps what the device sent.
                            if (amount > 0)
                            {
                                payFee = amount;
                            }
                            if (mac.devTypeUse == "12")
                            {
                                
                                needCalFeeeAgain = false;

                                // A fresh list is passed by ref to HasDC together with dc_hj,
                                // dc_yukou and yingshouFee. PosonlineCal reads the same list
                                // later.
                                listDC = new List<Model.WelleTra.CYDiancan>();
                                decimal dc_hj = 0;
                                decimal dc_yukou = 0;
                                decimal yingshouFee = 0;
                                // When HasDC returns true, the amount becomes yingshouFee and
                                // jcType 2. isZhongDingCan stays false, so the discount is still
                                // applied to that amount.
                                if (CYDiancan.HasDC(mac, cardInfo.Empid, canciModel.XH, jyrq, ref listDC, ref dc_hj, ref dc_yukou, ref yingshouFee, ref msgOtherList))
                                {
                                    payFee = yingshouFee;
                                    isZhongDingCan = false;
                                    jcType = 2;
                                }
                                else
                                {
                                    // No match from HasDC: jcType 1, and the meal-report and
                                    // repeat-count rules decide.
                                    jcType = 1;
                                    
                                    bool hasBc = cyBill.HasBC(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                    int feeRecordCount = cyBill.HasFeeRecordInt(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                    // Without a meal report (hasBc false), the spend is allowed
                                    // only when the card level's wbyxjc is true.
                                    if (!cardLevel.wbyxjc && (!hasBc))
                                    {
                                        error = "未报餐不允许就餐";
                                        return;
                                    }
                                    else
                                    {
                                        // Repeat spend for the same XH and day. It is refused when
                                        // the count reaches cscs, and a cscs of 0 means no limit.
                                        // Otherwise wbAmount is added and the discount is skipped.
                                        // Example: cscs 2 with 2 earlier records is refused; with
                                        // 1 earlier record, amount 10.00 and wbAmount 3.00 give
                                        // 13.00, undiscounted.
                                        if (feeRecordCount >= 1)
                                        {
                                            if (feeRecordCount >= cscs && cscs != 0)
                                            {
                                                error = "超过该餐次的可消费次数上限";
                                                return;
                                            }
                                            if (hasBc)
                                            {
                                                payFee = payFee + wbAmount;
                                            }
                                            else
                                            {
                                                payFee = payFee + wbAmount;
                                            }

                                            isZhongDingCan = true;
                                        }
                                        else
                                        {
                                            // First spend. With a meal report the GenYK value is
                                            // added; without one, wbAmount is added. The discount
                                            // still follows. Example: amount 10.00, wbAmount 3.00,
                                            // no report and zk 8 give (10 + 3) × 0.8 = 10.40.
                                            if (hasBc)
                                            {
                                                decimal bkFee = cyBill.GenYK(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                                payFee = payFee + bkFee;
                                            }
                                            else
                                            {
                                                payFee = payFee + wbAmount;
                                            }
                                        }
                                    }
                                }
                            }

                            // Runs for both device types whenever the card level has a formula for
                            // this XH. It comes after the devTypeUse 12 rules, so a formula result
                            // replaces any amount computed there.
                            if (!string.IsNullOrEmpty(gsSQL))
                            {
                                // Count from cyJYGS.GetXFCount for this card, XH and jyrq. With a
                                // count of 0 the formula is not applied and the earlier amount
                                // stands.
                                int xfCountDay= cyJYGS.GetXFCount(cardInfo.CardName,canciModel.XH,jyrq, mac.DBNameStr);
                                if(xfCountDay>=1)
                                {
                                    isZhongDingCan = true;
                                    // The formula is evaluated for the next spend number, so with
                                    // one earlier spend it receives 2. A return of -99 is the
                                    // failure value: it sets error, logs, and leaves payFee as it
                                    // was.
                                    decimal ret_fee = cyJYGS.GetResult(gsSQL,xfCountDay+1, cardInfo.CardName, canciModel.XH, jyrq);
                                    if (ret_fee == -99)
                                    {
                                        error = "二次以上消费公式有误";
                                        LogManage.WriteLog(AllLogType.监控日志.ToString(),
                                                 string.Format("消费失败，设备-{0}，卡号-{1}，消费金额-{2}，日期-{3}，二次以上消费公式有误 ",
                                                  mac.machine_sn,
                                                  cardInfo.CardName,
                                                  payFee,
                                                  jyrq.ToString("yyyy-MM-dd HH:mm:ss")), mac.DBName);
                                    }
                                    else
                                    {
                                        payFee = ret_fee;
                                    }
                                }
                            }
                        }
                    }
                    // zk is in tenths: zk 8 multiplies by 0.8, and zk 10 leaves the amount
                    // unchanged. A product of 0 or less, as with zk 0, keeps the undiscounted
                    // amount. A null zk throws and ends in the exception error.
                    if (!isZhongDingCan)
                    {
                        decimal feeT = 0.0M;
                        feeT = payFee * (cardLevel.zk.Value / 10.0M);
                        if (feeT > 0)
                        {
                            payFee = feeT;
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Any exception ends with this error and payFee at whatever value it had reached.
                // PosonlineCal then refuses the spend with the original feeAll.
                error = "重新计算金额异常";
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                                 string.Format("重新计算金额异常，设备-{0}，卡号-{1}，消费金额-{2}，日期-{3} ",
                                  mac.machine_sn,
                                  cardInfo.CardName,
                                  payFee,
                                  jyrq.ToString("yyyy-MM-dd HH:mm:ss")), mac.DBName);
            }        


           
        }

        /// <summary>
        /// Same calculation as GetNewFee for devTypeUse 11 and 12, except that the devTypeUse 12
        /// branch never consults CYDiancan. It goes straight to the meal-report and repeat-count
        /// rules and returns no jcType or order list. The XH mapping, formula step, discount,
        /// outputs and error handling match GetNewFee.
        /// </summary>
        public static void GetNewFeeBak20241117(Model.WelleTra.cyCard cardInfo, Model.LTPCache mac, DateTime jyrq, ref decimal payFee, ref string ccXH, ref bool needCalFeeeAgain, ref string error)
        {
            try
            {
                needCalFeeeAgain = true;
                DAL.WelleTra.cyCardClass dalCardLevel = new DAL.WelleTra.cyCardClass(mac.DBName);
                DAL.WelleTra.cyCanCi dalCanCi = new DAL.WelleTra.cyCanCi(mac.DBName);
                error = "";
                if (mac.devTypeUse == "11" || mac.devTypeUse == "12")
                {
                    Model.WelleTra.cyCardClass cardLevel = dalCardLevel.GetModelByCache(cardInfo.CardLevel.ToString());
                    bool isZhongDingCan = false;
                    if (mac.devTypeUse == "11" || mac.devTypeUse == "12")
                    {
                        Model.WelleTra.cyCanCi canciModel = dalCanCi.GetModel(jyrq.ToString("yyyy-MM-dd HH:mm:ss"));
                        string gsSQL = "";
                        if (canciModel != null)
                        {
                            ccXH = canciModel.XH;
                            decimal amount = 0.0M;
                            decimal wbAmount = 0.0M;
                            int cscs = 0;
                            switch (canciModel.XH)
                            {
                                case "C001":
                                    amount = cardLevel.dje1;
                                    wbAmount = cardLevel.wbdkje1;
                                    cscs = cardLevel.CCCSLimit1;
                                    gsSQL = cardLevel.dje1Gs;
                                    break;
                                case "C002":
                                    amount = cardLevel.dje2;
                                    wbAmount = cardLevel.wbdkje2;
                                    cscs = cardLevel.CCCSLimit2;
                                    gsSQL = cardLevel.dje2Gs;
                                    break;
                                case "C003":
                                    amount = cardLevel.dje3;
                                    wbAmount = cardLevel.wbdkje3;
                                    cscs = cardLevel.CCCSLimit3;
                                    gsSQL = cardLevel.dje3Gs;
                                    break;
                                case "C004":
                                    amount = cardLevel.dje4;
                                    wbAmount = cardLevel.wbdkje4;
                                    cscs = cardLevel.CCCSLimit4;
                                    gsSQL = cardLevel.dje4Gs;
                                    break;
                                default:
                                    break;
                            }
                            if (amount > 0)
                            {
                                payFee = amount;
                            }
                            if (mac.devTypeUse == "12")
                            {
                                // Cleared as in GetNewFee; the meal-report check follows directly
                                // because there is no HasDC step here.
                                needCalFeeeAgain = false;
                                bool hasBc = cyBill.HasBC(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                int feeRecordCount = cyBill.HasFeeRecordInt(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                if (!cardLevel.wbyxjc && (!hasBc))
                                {
                                    error = "未报餐不允许就餐";
                                    return;
                                }
                                else
                                {
                                    // Same repeat rule as GetNewFee: refused at the cscs limit (0
                                    // means no limit), otherwise wbAmount is added without
                                    // discount.
                                    if (feeRecordCount >= 1)
                                    {
                                        if (feeRecordCount >= cscs && cscs != 0)
                                        {
                                            error = "超过该餐次的可消费次数上限";
                                            return;
                                        }
                                        if (hasBc)
                                        {
                                            payFee = payFee + wbAmount;
                                        }
                                        else
                                        {
                                            payFee = payFee + wbAmount;
                                        }

                                        isZhongDingCan = true;
                                    }
                                    else
                                    {
                                        if (hasBc)
                                        {
                                            decimal bkFee = cyBill.GenYK(mac, cardInfo.Empid, canciModel.XH, jyrq.ToString("yyyy-MM-dd"));
                                            payFee = payFee + bkFee;
                                        }
                                        else
                                        {
                                            payFee = payFee + wbAmount;
                                        }
                                    }
                                }
                            }

                            // The formula step comes last here as well, so its result overrides
                            // the amounts set above.
                            if (!string.IsNullOrEmpty(gsSQL))
                            {
                                int xfCountDay = cyJYGS.GetXFCount(cardInfo.CardName, canciModel.XH, jyrq, mac.DBNameStr);
                                if (xfCountDay >= 1)
                                {
                                    isZhongDingCan = true;
                                    decimal ret_fee = cyJYGS.GetResult(gsSQL, xfCountDay + 1, cardInfo.CardName, canciModel.XH, jyrq);
                                    if (ret_fee == -99)
                                    {
                                        error = "二次以上消费公式有误";
                                        LogManage.WriteLog(AllLogType.监控日志.ToString(),
                                                 string.Format("消费失败，设备-{0}，卡号-{1}，消费金额-{2}，日期-{3}，二次以上消费公式有误 ",
                                                  mac.machine_sn,
                                                  cardInfo.CardName,
                                                  payFee,
                                                  jyrq.ToString("yyyy-MM-dd HH:mm:ss")), mac.DBName);
                                    }
                                    else
                                    {
                                        payFee = ret_fee;
                                    }
                                }
                            }
                        }
                    }
                    // Same tenths discount as GetNewFee, skipped after a repeat rule; a product of
                    // 0 or less keeps the amount.
                    if (!isZhongDingCan)
                    {
                        decimal feeT = 0.0M;
                        feeT = payFee * (cardLevel.zk.Value / 10.0M);
                        if (feeT > 0)
                        {
                            payFee = feeT;
                        }
                    }
                }
            }
            catch (Exception)
            {
                error = "重新计算金额异常";
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                                 string.Format("重新计算金额异常，设备-{0}，卡号-{1}，消费金额-{2}，日期-{3} ",
                                  mac.machine_sn,
                                  cardInfo.CardName,
                                  payFee,
                                  jyrq.ToString("yyyy-MM-dd HH:mm:ss")), mac.DBName);
            }
        }

        /// <summary>
        /// pay_mode 0 looks up by employee ID parsed from pay_code and returns null when pay_code
        /// does not parse. Every other pay_mode, including negative values, looks up by pay_code as
        /// a card number. Callers treat null as a card not issued.
        /// </summary>
        public static Model.WelleTra.cyCard GetCardInfo(int pay_mode, string pay_code,LTPCache mac)
        {
            DAL.WelleTra.cyCard dalCard = new DAL.WelleTra.cyCard(mac.DBName);
            Model.WelleTra.cyCard cardInfo = null;
            if (pay_mode == 0)
            {//工号

                int v_userid = 0;
                if (int.TryParse(pay_code, out v_userid))
                {
                    cardInfo = dalCard.GetModelByEmpID(v_userid, 0);
                }
            }
            else
            {//卡号
                cardInfo = dalCard.GetModel(pay_code, 0);
            }
            return cardInfo;
        }

        /// <summary>
        /// Answers an online recharge. It resolves the card, checks the card level against groups,
        /// and reports success with the amount and the balance it would give. This method records
        /// no bill itself; the balance lines are the balance read plus the amount, per wallet mode.
        /// Header, sign, result shape and the "0"/"1"/"2" result codes follow PosonlineCal.
        /// </summary>
        public static string RechargeonlineCal(Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac)
        {
            string json = "{}";
            DevCallBack_Infoquery_xfkk objRet = new DevCallBack_Infoquery_xfkk();
            try
            {
                objRet.api = "rechargeonline";
                objRet.time =Util.GetTimeStamp(DateTime.Now,false);
                objRet.interval = (1000*10).ToString();
                objRet.noncestr =Util.GenerateRandomNumber(32);
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id =obj.transaction_id;
                objRet.result = new List<Result_xfkk>();
                objRet.msg = new List<Msg_xfkk>();
                Params_Infoquery infoquery = obj.@params;
                DAL.WelleTra.cyCard dalCard = new DAL.WelleTra.cyCard(mac.DBName);

                int v_userid = 0;
                // Same acceptance rule as the other handlers: a numeric pay_code for pay_mode 0,
                // any code for pay_mode 1 or more.
                if ((infoquery.pay_mode == 0 && int.TryParse(infoquery.pay_code, out v_userid)) ||
                    (infoquery.pay_mode >= 1))
                {
                    Model.WelleTra.cyCard cardInfo = GetCardInfo(infoquery.pay_mode, infoquery.pay_code, mac);
                    if (cardInfo == null)
                    {
                        //卡余额补超显示：未发卡
                        objRet.result_code = "1";
                        objRet.result_msg = "未发卡";
                        objRet.tts = "未发卡";
                        objRet.result.Add(new Result_xfkk()
                        {
                            account_id = "",
                            emp_id = "",
                            emp_fname = "未发卡",
                            consume_money = 0,
                            trade_id=obj.@params.trade_id
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = "未发卡"
                        });
                        // Logged with infoquery.amount as the value, under the recharge label.
                        LogManage.WriteLog(AllLogType.监控日志.ToString(),
                            string.Format("充值:设备-{0}，卡号-{1} 未发卡或考勤号不存在",
                        mac.machine_sn,
                      infoquery.amount),mac.DBName);
                    }
                    else
                    {
                        int k = Convert.ToInt32((cardInfo.YE + cardInfo.BZYE.Value) * 100);
                        int feeAll = int.Parse(infoquery.amount);
                        // Recharge amount arrives in hundredths: "5000" gives feeAll 5000 and
                        // 50.00. A non-integer string makes int.Parse throw into the exception
                        // reply.
                        decimal feeAllDecimal = decimal.Parse(infoquery.amount) / new decimal(100);

                        var cfg = mac.smCyFaceFeeRule;
                        string[] groups = cfg.groups.Split(',');
                        // Same exact-match groups list as the consume path; a level outside it is
                        // refused for recharge too.
                        if (!groups.Contains(cardInfo.CardLevel.ToString()))
                        {
                            objRet.result_code = "1";
                            objRet.result_msg = "卡类无充值权限";
                            objRet.tts = "卡类无消费权限";
                            objRet.result.Add(new Result_xfkk()
                            {
                                account_id = "",
                                emp_id = "",
                                emp_fname = "卡类无充值权限",
                                consume_money = 0,
                                trade_id = obj.@params.trade_id
                            });

                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡类无充值权限"
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value).ToString() + "元"
                            });
                        }
                        else
                        {
                            DateTime jyrq = Util.GetTime(obj.time);

                            objRet.result_code = "0";
                            objRet.result_msg = "成功";
                            // The spoken text gives the recharge amount in the stored unit, e.g.
                            // "充值金额50.00元".
                            objRet.tts = "充值金额" + feeAllDecimal.ToString() + "元";
                            objRet.result.Add(new Result_xfkk()
                            {
                                account_id = infoquery.pay_code,
                                emp_id = cardInfo.Kaoqinhao,
                                emp_fname = cardInfo.Name,
                                consume_money = feeAll,
                                trade_id = obj.@params.trade_id
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = cardInfo.Name
                            });
                            objRet.msg.Add(new Msg_xfkk()
                            {
                                line = "充值:" + feeAllDecimal.ToString() + "元"
                            });
                            // Predicted balance per wallet mode: 0 adds to YE + BZYE, 1 to YE, 2
                            // to BZYE; other modes add no line. Example: YE 20.00, BZYE 5.00,
                            // amount 50.00 and mode 0 show 75.00.
                            if (obj.wallet_consume_mode == 0) ///先消费现金卡。再消费补助卡。
                            {
                                objRet.msg.Add(new Msg_xfkk()
                                {
                                    line = "卡余额:" + (cardInfo.YE + cardInfo.BZYE.Value + feeAllDecimal).ToString() + "元"
                                });
                            }
                            else if (obj.wallet_consume_mode == 1)//现金卡
                            {
                                objRet.msg.Add(new Msg_xfkk()
                                {
                                    line = "卡余额:" + (cardInfo.YE + feeAllDecimal).ToString() + "元"
                                });
                            }
                            else if (obj.wallet_consume_mode == 2)//补助卡
                            {
                                objRet.msg.Add(new Msg_xfkk()
                                {
                                    line = "补助卡余额:" + (cardInfo.BZYE.Value + feeAllDecimal).ToString() + "元"
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Reached when pay_mode is 0 with a non-numeric pay_code, or when pay_mode is
                    // negative.
                    objRet.result_code = "1";
                    objRet.result_msg = "人员不存在";
                    objRet.tts = "人员不存在";
                    objRet.result.Add(new Result_xfkk()
                    {
                        account_id = "",
                        emp_id = "" ,
                        emp_fname = "人员不存在",
                        consume_money = 0,
                        trade_id = obj.@params.trade_id
                    });
                    objRet.msg.Add(new Msg_xfkk()
                    {
                        line = "人员不存在"
                    });
                }

            }
            catch (Exception e)
            {
                // Exception reply, same shape as in PosonlineCal, logged under the
                // RechargeonlineCal tag.
                objRet.result_code = "2";
                objRet.result_msg = "处理异常";
                objRet.tts = "处理异常";
                objRet.result.Add(new Result_xfkk()
                {
                    account_id ="",
                    emp_id = "",
                    emp_fname = "处理异常",
                    consume_money = 0,
                    trade_id = obj.@params.trade_id
                });
                objRet.msg.Add(new Msg_xfkk() {
                    line ="处理异常"
                });
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[RechargeonlineCal]充值设备-{0} 实时请求回复异常:{1}",
                   mac.machine_sn, e.Message),mac.DBName);
            }
            // Writes the reply sign into the first result entry, as PosonlineCal does.
            objRet.result[0].sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            json = JsonConvert.SerializeObject(objRet);
            json.Replace("" + "\"msg\":null", "\"msg\": []").Replace(
              "\"result\":null", "\"result\": {}").Replace(
              "\"detail\":null", "\"detail\": []");
            return json;
        }

        /// <summary>
        /// Withdrawal is refused for every request: result_code "1" with one result entry carrying
        /// the request's trade_id. That entry gives the sign step after the catch a result[0] to
        /// write to.
        /// </summary>
        public static string GetmoneyonlineCal(Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac)
        {
            string json = "{}";
            DevCallBack_Infoquery_xfkk objRet = new DevCallBack_Infoquery_xfkk();
            try
            {
                objRet.api = "getmoneyonline";
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                objRet.interval = (1000 * 10).ToString();
                objRet.noncestr = Util.GenerateRandomNumber(32);
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                objRet.result = new List<Result_xfkk>();
                objRet.msg = new List<Msg_xfkk>();
                Params_Infoquery infoquery = obj.@params;
                // No card lookup is done; the refusal does not depend on pay_mode or pay_code.
                objRet.result_code = "1";
                objRet.result_msg = "不支持取款功能";
                objRet.tts = "不支持取款功能";
                objRet.result.Add(new Result_xfkk()
                {
                    account_id = "",
                    emp_id = "",
                    emp_fname = "",
                    consume_money = 0,
                    trade_id = obj.@params.trade_id
                });
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = "不支持取款功能"
                });
            }
            catch (Exception e)
            {
                // Exception reply with result_code "2", logged under the GetmoneyonlineCal tag.
                objRet.result_code = "2";
                objRet.result_msg = "处理异常";
                objRet.tts = "处理异常";
                objRet.result.Add(new Result_xfkk()
                {
                    account_id = "",
                    emp_id = "",
                    emp_fname = "处理异常",
                    consume_money = 0,
                    trade_id = obj.@params.trade_id
                });
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = "处理异常"
                });
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[GetmoneyonlineCal]充值设备-{0} 实时请求回复异常:{1}",
                   mac.machine_sn, e.Message),mac.DBName);
            }
            objRet.result[0].sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            json = JsonConvert.SerializeObject(objRet);
            json.Replace("" + "\"msg\":null", "\"msg\": []").Replace(
              "\"result\":null", "\"result\": {}").Replace(
              "\"detail\":null", "\"detail\": []");
            return json;
        }

        /// <summary>
        /// Record queries are answered as unsupported with result_code "1" and an empty result
        /// list. No per-entry sign is written because the list holds no entry.
        /// </summary>
        public static string RecordqueryCal(Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac)
        {
            string json = "{}";
            DevCallBack_Infoquery_xfkk objRet = new DevCallBack_Infoquery_xfkk();
            try
            {
                objRet.api = "recordquery";
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                objRet.interval = (1000 * 10).ToString();
                objRet.noncestr = Util.GenerateRandomNumber(32);
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                objRet.result = new List<Result_xfkk>();
                objRet.msg = new List<Msg_xfkk>();
                Params_Infoquery infoquery = obj.@params;
                objRet.result_code = "1";
                objRet.result_msg = "不支持查询功能";
                objRet.tts = "不支持查询功能";
               
            }
            catch (Exception e)
            {
                // The exception path gives the same unsupported answer as the normal path, so the
                // device sees no difference.
                objRet.result_code ="1";
                objRet.result_msg = "不支持查询功能";
                objRet.tts ="不支持查询功能";
                // Logged through WriteLog11, which takes no database name, unlike the other
                // handlers.
                LogManage.WriteLog11(AllLogType.监控日志.ToString(),
                    string.Format("[GetmoneyonlineCal]设备-{0} 查询记录实时请求回复异常:{1}",
                   mac.machine_sn, e.Message));
            }
            // Makes result serialize as an empty array even if the try failed before creating it.
            if(objRet.result==null)
            {
                objRet.result = new List<Result_xfkk>();
            }
            json = JsonConvert.SerializeObject(objRet);
            json.Replace("" + "\"msg\":null", "\"msg\": []").Replace(
              "\"result\":null", "\"result\": {}").Replace(
              "\"detail\":null", "\"detail\": []");

            return json;
        }


        /// <summary>
        /// Fills objRet, which the caller also receives by ref, with summary lines for the device's
        /// Shitang. The layout alternates per DBName and Shitang: the first request gets
        /// GetReport0, the next GetReport1, then back again. With an empty Shitang no lines are
        /// added. result_code is "0" even when a report throws; only result_msg and tts carry the
        /// failure text. result stays an empty list and no per-entry sign is added.
        /// </summary>
        public static string SumonlineCal(string apiName, Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac,ref DevCallBack_Infoquery_xfkk objRet)
        {
            string json = "{}";
            objRet = new DevCallBack_Infoquery_xfkk();
            try
            {
                objRet.api = apiName;
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                objRet.interval = (1000 * 10).ToString();
                objRet.noncestr = Util.GenerateRandomNumber(32);
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                objRet.result = new List<Result_xfkk>();
                objRet.msg = new List<Msg_xfkk>();
                Params_Infoquery infoquery = obj.@params;
                    int doCount = 0;
                    // Both reports need Shitang for the toggle key, so devices without one get
                    // only the header fields.
                    if (!string.IsNullOrWhiteSpace(mac.Shitang))
                    {
                        // One toggle per database and Shitang, so devices sharing a Shitang in the
                        // same database advance the same counter.
                        string dic_key = string.Format("{0}_{1}", mac.DBName, mac.Shitang);
                        if(dicRoprt.ContainsKey(dic_key))
                        {
                            doCount = dicRoprt[dic_key];
                        }
                        else
                        {
                            doCount = 0;
                            // A new key starts at 0, so its first request always gets GetReport0.
                            dicRoprt.Add(dic_key, 0);
                        }

                        // Toggle: a stored 0 gives GetReport0 and stores 1; a stored 1 gives
                        // GetReport1 and stores 0. Over four requests on one key the layouts go 0,
                        // 1, 0, 1.
                        if (doCount == 0)
                        {
                            GetReport0(mac, ref objRet);
                            doCount++;
                        }
                        else
                        {
                            GetReport1(mac, ref objRet);
                            doCount = 0;
                        }
                        // Written back after the report, so an exception inside a report leaves
                        // the stored value unchanged and the same layout is tried again next time.
                        dicRoprt[dic_key] = doCount;
                    }





                // Success fields are set after the report. A report with no data still returns
                // result_code "0" and a "无数据" or no-record line.
                objRet.result_code = "0";
                objRet.result_msg = "";
                objRet.tts = "";
            }
            catch (Exception e)
            {
                // result_code stays "0" on failure; only the text fields signal the exception.
                objRet.result_code = "0";
                objRet.result_msg ="汇总异常";
                objRet.tts ="汇总异常";
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[SumonlineCal]设备-{0} 汇总查询实时请求回复异常:{1}",
                   mac.machine_sn, e.Message),mac.DBName);
            }
            // Serialized without the null-to-array replacements used by the other handlers. Every
            // list was created above, so none is null here.
            json = JsonConvert.SerializeObject(objRet);

            return json;
        }
        /// <summary>
        /// Shared by every device and request in the process, keyed by DBName_Shitang, with values
        /// 0 or 1. SumonlineCal and GetSumList both read and advance it.
        /// </summary>
        public static Dictionary<string,int> dicRoprt=new Dictionary<string, int>();
        /// <summary>
        /// Turns the rows of GetSum for this device into display lines. It matches the DataType
        /// column against fixed labels and reads counts from n and amounts from je; rows with any
        /// other DataType add nothing. With no rows at all it adds a single "无数据" line. Lines are
        /// appended to objRet.msg, which must already be a list.
        /// </summary>
        private static void GetReport0(LTPCache mac, ref DevCallBack_Infoquery_xfkk objRet)
        {
            DAL.WelleTra.cyBill dalCyBill = new DAL.WelleTra.cyBill(mac.DBName);

            System.Data.DataTable dtCyBillSum = dalCyBill.GetSum(mac.machine_sn);
            if (dtCyBillSum.Rows.Count > 0)
            {
                for (int i = 0; i < dtCyBillSum.Rows.Count; i++)
                {
                    // Lines appear in the order the rows come back, not in the order of these
                    // checks.
                    if (dtCyBillSum.Rows[i]["DataType"].ToString() == "设备汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("本设备今日汇总")
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("本设备消费次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("本设备消费金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                        // Blank line separating the device block from the lines that follow it.
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("")
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "今日汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日全司消费汇总")
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日消费次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日消费金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "早餐汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日早餐汇总:{0}次 {1}元",
                            dtCyBillSum.Rows[i]["n"].ToString(), dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "午餐汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日午餐汇总:{0}次 {1}元",
                            dtCyBillSum.Rows[i]["n"].ToString(), dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "晚餐汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日晚餐汇总:{0}次 {1}元",
                            dtCyBillSum.Rows[i]["n"].ToString(), dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "夜宵汇总")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日夜宵汇总:{0}次 {1}元",
                            dtCyBillSum.Rows[i]["n"].ToString(), dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "今日充值")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日充值次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日充值金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "今日账户退款")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日账户退款次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日账户退款金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "消餐退款")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日消餐退款次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日消餐退款金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "扣错退款")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日扣错退款次数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日扣错退款金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }
                    else if (dtCyBillSum.Rows[i]["DataType"].ToString() == "今日发卡")
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日发卡人数汇总:{0}次", dtCyBillSum.Rows[i]["n"].ToString())
                        });
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("今日发卡金额汇总:{0}元", dtCyBillSum.Rows[i]["je"].ToString())
                        });
                    }

                }
            }
            else
            {
                // No rows at all; a table that has rows but no matching DataType adds nothing
                // instead.
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = "无数据"
                });
            }
        }
        /// <summary>
        /// Lists order totals for Shitang. First comes one line per row of GetDianCanSum (CCName,
        /// Fenshu, Yiling, WeiFenshu), then a detail block from GetDianCanDetailSum for one XH.
        /// Before 02:00 the report date is the previous day, so a request at 00:30 still reports on
        /// yesterday.
        /// </summary>
        private static void GetReport1(LTPCache mac, ref DevCallBack_Infoquery_xfkk objRet)
        {
            DAL.WelleTra.cyBill dalCyBill = new DAL.WelleTra.cyBill(mac.DBName);
            DateTime currenTime = DateTime.Now;
            // Outside hours 0 and 1, lastDay keeps the current time; only its date part is used
            // below.
            DateTime lastDay = DateTime.Now;
            if (currenTime.Hour <= 1)
            {
                lastDay = DateTime.Today.AddDays(-1);
            }
            System.Data.DataTable dtCyBillSum = dalCyBill.GetDianCanSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"));

            System.Data.DataTable dtCyBillDetailSum = new System.Data.DataTable();


            DAL.WelleTra.cyCanCi canci = new DAL.WelleTra.cyCanCi(mac.DBName);
            // The detail block is fetched when the report date is today, or when it is an earlier
            // date and the hour is still 2 or less.
            if ((lastDay.ToString("yyyy-MM-dd") == DateTime.Today.ToString("yyyy-MM-dd")) || (lastDay < DateTime.Today && DateTime.Now.Hour <= 2))
            {
                // The detail XH comes from the cyCanCi row for the current time. Without one, the
                // hour picks a code.
                Model.WelleTra.cyCanCi canciModel = canci.GetModel(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                if (canciModel != null)
                {
                    dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), canciModel.XH);
                }
                else
                {
                    // Hour fallback: 1 to 8 gives C001, 9 to 13 C002, 14 to 19 C003, and 20 to 23
                    // as well as hour 0 give C004. Example: at 10:30 the detail uses C002; at
                    // 00:30 it uses C004 with yesterday's date.
                    if (DateTime.Now.Hour >= 1 && DateTime.Now.Hour <= 8)
                    {
                        dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), "C001");
                    }
                    else if (DateTime.Now.Hour > 8 && DateTime.Now.Hour <= 13)
                    {
                        dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), "C002");
                    }
                    else if (DateTime.Now.Hour > 13 && DateTime.Now.Hour <= 19)
                    {
                        dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), "C003");
                    }
                    else if (DateTime.Now.Hour > 19 && DateTime.Now.Hour <= 23)
                    {
                        dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), "C004");
                    }
                    else
                    {
                        dtCyBillDetailSum = dalCyBill.GetDianCanDetailSum(mac.Shitang, lastDay.ToString("yyyy-MM-dd"), "C004");
                    }
                }
            }

            // Detail lines are printed only when the summary has rows. An empty summary gives a
            // single no-record line even if detail rows exist.
            if (dtCyBillSum.Rows.Count > 0)
            {
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = string.Format("{0}点餐汇总", lastDay.ToString("yyyy年MM月dd日"))
                });
                for (int i = 0; i < dtCyBillSum.Rows.Count; i++)
                {
                    objRet.msg.Add(new Msg_xfkk()
                    {
                        line = string.Format("{0}:已点{1}份,已领{2}份,未领{3}份；", dtCyBillSum.Rows[i]["CCName"].ToString(),
                        dtCyBillSum.Rows[i]["Fenshu"].ToString(), dtCyBillSum.Rows[i]["Yiling"].ToString(),
                        dtCyBillSum.Rows[i]["WeiFenshu"].ToString())
                    });
                }
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = ""
                });
                if (dtCyBillDetailSum.Rows.Count > 0)
                {
                    // The block title takes CCName from the first detail row, so all detail rows
                    // are assumed to share one XH.
                    objRet.msg.Add(new Msg_xfkk()
                    {
                        line = string.Format("{0}:{1}点餐明细", lastDay.ToString("yyyy年MM月dd日"),
                            dtCyBillDetailSum.Rows[0]["CCName"].ToString())
                    });
                    for (int i = 0; i < dtCyBillDetailSum.Rows.Count; i++)
                    {
                        objRet.msg.Add(new Msg_xfkk()
                        {
                            line = string.Format("{0}:已点{1}份,已领{2}份,未领{3}份；",
                            dtCyBillDetailSum.Rows[i]["Tcmc"].ToString(),
                            dtCyBillDetailSum.Rows[i]["Fenshu"].ToString(),
                            dtCyBillDetailSum.Rows[i]["Yiling"].ToString(),
                            dtCyBillDetailSum.Rows[i]["WeiFenshu"].ToString())
                        });
                    }
                }
            }
            else
            {
                // The no-record line names the report date, which is yesterday before 02:00.
                objRet.msg.Add(new Msg_xfkk()
                {
                    line = string.Format("食堂{0}无点餐记录", lastDay.ToString("yyyy年MM月dd日"))
                });
            }
        }

        /// <summary>
        /// Department meal-report check. It is active only when the WebCustom system parameter
        /// equals one specific value, parameter group 22 has CyBC_XiaoFeiType "2", and ccXH is not
        /// empty. It compares the department's reported total for ccXH today (CyBcForDept) with the
        /// count of type 6 cyBill1Days entries for the department, ccXH and today. When the
        /// department has not reported or is over its count, st becomes 10 and error is set.
        /// Otherwise st and error stay as passed, and exceptions are only logged.
        /// </summary>
        public static void ValidDeptBc(LTPCache mac, Model.WelleTra.cyCard cardInfo,string ccXH, ref int st, ref string error)
        {

            try
            {
                DAL.WelleTra.SysParam sp = new DAL.WelleTra.SysParam(mac.DBName);
                var dic = sp.GetModelCache60(0);
                // The indexer throws when the key is missing; the catch logs it, and st and error
                // stay unchanged.
                string WebCustom = dic["WebCustom"];
                if (WebCustom == "三龙食堂")
                {
                    var dicT = sp.GetModelCache60(22);
                    string CyBC_XiaoFeiType = dicT["CyBC_XiaoFeiType"];
                    // Both dates below come from DateTime.Today, not from a transaction time.
                    if (CyBC_XiaoFeiType == "2" && ccXH != "")
                    {
                        string sql = "SELECT DeptID,SUM(C001) AS C001,SUM(C002) AS C002,SUM(C003) AS C003,SUM(C004) AS C004  FROM CyBcForDept WHERE  bcrq=@bcrq AND DeptID=@DeptID GROUP BY DeptID";
                        SqlParameter[] bcParameters = {
                            new SqlParameter("@bcrq", DateTime.Today.ToString("yyyy-MM-dd")),
                            new SqlParameter("@DeptID", cardInfo.DeptID)
                        };

                        // Grouped by DeptID with a DeptID filter, so at most one row comes back.
                        // Zero rows means the department made no report today.
                        DataTable bcCountTable_dt = DBUtility.DbHelperSQL.Query(sql, bcParameters).Tables[0];
                        if (bcCountTable_dt.Rows.Count == 1)
                        {
                            int bcCount = 0;
                            // ccXH is used as a column name, so only C001 to C004 resolve; any
                            // other value throws into the catch. A DBNull sum gives an empty
                            // string and leaves bcCount at 0.
                            string bcCountStr = bcCountTable_dt.Rows[0][ccXH].ToString();
                            if (bcCountStr != "")
                                bcCount = int.Parse(bcCountStr);

                            // Counts the department's type 6 entries for this XH and date; COUNT
                            // with GROUP BY returns no row at all when there are none.
                            sql = @" SELECT b.DeptID,COUNT(b.EmpId) AS n FROM dbo.cyBill1Days a
                            INNER JOIN dbo.EmpInfo b ON a.empid=b.EmpId
                            WHERE a.type=6 AND b.DeptID=@DeptID AND  A.cc=@cc and a.bcjcRq=@bcjcRq
                            GROUP BY b.DeptID";
                            SqlParameter[] countParameters = {
                                new SqlParameter("@DeptID", cardInfo.DeptID),
                                new SqlParameter("@cc", ccXH),
                                new SqlParameter("@bcjcRq", DateTime.Today.ToString("yyyy-MM-dd"))
                            };

                            DataTable money_dt = DBUtility.DbHelperSQL.Query(sql, countParameters).Tables[0];

                            if (money_dt.Rows.Count == 1)
                            {
                                int valid_count = 0;
                                string valid_countStr = money_dt.Rows[0]["n"].ToString();
                                if (valid_countStr != "")
                                    valid_count = int.Parse(valid_countStr);

                                // Allowed while the used count does not exceed the reported total:
                                // reported 5 with 5 used passes, and reported 5 with 6 used sets
                                // st 10. A reported total of 0 or less is refused whatever the
                                // used count.
                                if (bcCount <= 0 || bcCount < valid_count)
                                {
                                    st = 10;
                                    error = "已超部门报餐人次上限";
                                }
                            }
                            else
                            {
                                // No type 6 entries yet: refused only when nothing was reported
                                // for this XH.
                                if (bcCount == 0)
                                {
                                    st = 10;
                                    error = "部门未报餐";
                                }
                            }

                        }
                        else
                        {
                            // No CyBcForDept row for the department today: refused with the same
                            // code 10.
                            st = 10;
                            error = "部门未报餐";
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the device, card, department and stack trace. The
                // caller sees no error and st unchanged.
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                                 string.Format("示例单位部门报餐校验异常，设备-{0}，卡号-{1}，部门ID-{2},异常信息-{3} ",
                                  mac.machine_sn,
                                  cardInfo.CardName,
                                  cardInfo.DeptID, ex.Message + ex.StackTrace), mac.DBName);
            }




        }


        /// <summary>
        /// Summary variant that returns no lines. The reply carries empty string lists and a
        /// relative page path with the device's machine_sn as the sn query parameter. As in
        /// SumonlineCal, a failure still gives result_code "0" with the failure text only in
        /// result_msg and tts.
        /// </summary>
        public static string SumonlineHtmlCal(string apiName, Model.WelleTra.DevBack.DevCallBack_Infoquery obj, LTPCache mac)
        {
            string json = "{}";
            Model.WelleTra.DevBack.DevCallBack_Infoquery_sumonline objRet = new DevCallBack_Infoquery_sumonline();
            try
            {
                objRet.api = apiName;
                objRet.time = Util.GetTimeStamp(DateTime.Now, false);
                objRet.interval = (1000 * 10).ToString();
                objRet.noncestr = Util.GenerateRandomNumber(32);
                objRet.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                objRet.transaction_id = obj.transaction_id;
                objRet.result = new  List<string>();
                objRet.msg = new List<string>();
                objRet.result_code = "0";
                objRet.result_msg = "";
                objRet.tts = "";
                // The only device-specific part of the reply is machine_sn; dicRoprt is not
                // touched here.
                objRet.url = string.Format("/request/sumonline.aspx?sn={0}", mac.machine_sn);
            }
            catch (Exception e)
            {
                objRet.result_code = "0";
                objRet.result_msg = "汇总异常";
                objRet.tts = "汇总异常";
                LogManage.WriteLog(AllLogType.监控日志.ToString(),
                    string.Format("[SumonlineCal]设备-{0} 汇总查询实时请求回复异常:{1}",
                    mac.machine_sn, e.Message), mac.DBName);
            }
            json = JsonConvert.SerializeObject(objRet);

            return json;
        }

        /// <summary>
        /// Same alternating report logic as SumonlineCal, building only objRet.msg, for callers
        /// that need the lines without a signed reply. It advances the same dicRoprt entry, so
        /// mixed calls to this method and SumonlineCal still alternate per key. There is no catch
        /// here, so report exceptions reach the caller. The dictionary returned is the shared
        /// dicRoprt itself, not a copy.
        /// </summary>
        public static Dictionary<string, int> GetSumList(LTPCache mac, ref DevCallBack_Infoquery_xfkk objRet)
        {
            objRet = new DevCallBack_Infoquery_xfkk();
            objRet.msg = new List<Msg_xfkk>();
            Dictionary<string, int> dicResult = new Dictionary<string, int>();
                int doCount = 0;
                // With an empty Shitang, objRet keeps only its empty msg list and the dictionary
                // is returned unchanged.
                if (!string.IsNullOrWhiteSpace(mac.Shitang))
                {
                    string dic_key = string.Format("{0}_{1}", mac.DBName, mac.Shitang);
                    if (dicRoprt.ContainsKey(dic_key))
                    {
                        doCount = dicRoprt[dic_key];
                    }
                    else
                    {
                        doCount = 0;
                        dicRoprt.Add(dic_key, 0);
                    }

                    if (doCount == 0)
                    {
                        GetReport0(mac, ref objRet);
                        doCount++;
                    }
                    else
                    {
                        GetReport1(mac, ref objRet);
                        doCount = 0;
                    }
                    // Stored after the report, so a throwing report leaves the toggle where it was
                    // for the next call.
                    dicRoprt[dic_key] = doCount;
                    dicResult = dicRoprt;
                }
                return dicRoprt;
            
        }


    }
}
