/*
 * Books canteen card transactions reported by devices, and replays the ones that were parked for
 * later writing. Heartbeat batches enter onlineCard1. It skips records older than a fixed cutoff,
 * sends weighing-device records to the void AddCyWeigh, and passes the rest to onlineCard2.
 * onlineCard2 either parks an offline record in cyBill_Mac with doFlag -1, "待写入" and its JSON, or
 * looks up the card and calls onlineCard, which checks for duplicates, may recalculate the fee,
 * books through P_CyBillSm and reports the outcome in st and error. DoTask and DoTaskEldeto later
 * replay parked rows and write each row's final doFlag and message back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using DAL;

namespace BLL.WelleTra
{
    /// <summary>
    /// Stateless static facade. Each method builds its DAL objects from the device cache entry's
    /// DBName, so every call works against that device's own database.
    /// </summary>
    public class cyBill
    {
        /// <summary>
        /// Forwards to the DAL with the device's database name and returns its value unchanged.
        /// HasBC, HasFeeRecordInt and HasFeeRecord below follow the same pattern.
        /// </summary>
        public static decimal GenYK(Model.LTPCache mac, int empid, string cc, string bcjcRq)
        {
            DAL.WelleTra.cyBill dal = new DAL.WelleTra.cyBill(mac.DBName);
            return dal.GenYK(empid, cc, bcjcRq);
        }
        public static bool HasBC(Model.LTPCache mac, int empid, string cc, string bcjcRq)
        {
            DAL.WelleTra.cyBill dal = new DAL.WelleTra.cyBill(mac.DBName);
            return dal.HasBC(empid, cc, bcjcRq);
        }
        public static int HasFeeRecordInt(Model.LTPCache mac, int empid, string cc, string bcjcRq)
        {
            DAL.WelleTra.cyBill dal = new DAL.WelleTra.cyBill(mac.DBName);
            return dal.HasFeeRecordInt(empid, cc, bcjcRq);
        }
        public static bool HasFeeRecord(Model.LTPCache mac, int empid, string cc, string bcjcRq)
        {
            DAL.WelleTra.cyBill dal = new DAL.WelleTra.cyBill(mac.DBName);
            return dal.HasFeeRecord(empid, cc, bcjcRq);
        }
        /// <summary>
        /// Replays parked rows that carry recJson, as written by onlineCard2 when real-time writing
        /// is off. Each row ends with doFlag 0 and "写入成功", or doFlag 1 and a reason. A row whose
        /// device is not cached, or that throws before its update, keeps doFlag -1 and is picked up
        /// again by a later run while it is still inside the window.
        /// </summary>
        public static void DoTask()
        {
            try
            {
                // Window start: 15 days back, formatted as a date only, so SQL compares aadtime
                // against midnight of that day.
                DateTime dt = System.DateTime.Now.AddDays(-15);
                // At most 500 rows per run; any further matching rows wait for later runs. Rows
                // with a NULL or empty recJson are left to DoTaskEldeto.
                string sql = string.Format(@"SELECT top 500 Id,[type], CONVERT(VARCHAR(19), jyrq,120) AS jyrq,ye, payFee, MacID, CardName, macStream, aadtime,online,out_trade_id,doFlag,doMsg,recJson FROM [cyBill_Mac]
                WHERE doFlag=-1 and aadtime>'{0}' and ISNULL(recJson,'')<>'' ", dt.ToString("yyyy-MM-dd"));
                System.Data.DataTable dt1 = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                string idStr, macID, recJson;
                bool retBool = false;
                Model.LTPCache mac = null;
                Model.WelleTra.cyCard newCardInfo = null;
                Model.WelleTra.cyCard cardInfo = null;
                Model.WelleTra.Records cardataModel = null;
                DAL.WelleTra.cyBill dalBill = null;
                DAL.WelleTra.cyCard dalCard = null;
                for (int j = 0; j < dt1.Rows.Count; j++)
                {
                    // Read before the inner try so the catch can log which row failed.
                    idStr = dt1.Rows[j]["Id"].ToString();
                    try
                    {
                        string type = dt1.Rows[j]["type"].ToString();
                        string jyrq = dt1.Rows[j]["jyrq"].ToString();
                        macID = dt1.Rows[j]["MacID"].ToString();
                        string macStream = dt1.Rows[j]["macStream"].ToString();
                        recJson = dt1.Rows[j]["recJson"].ToString();
                        // A DBNull column gives an empty string, which bool.Parse and
                        // decimal.Parse reject. That row then goes to the per-row catch and stays
                        // at doFlag -1.
                        bool online = bool.Parse(dt1.Rows[j]["online"].ToString());
                        string out_trade_id = dt1.Rows[j]["out_trade_id"].ToString();
                        decimal ye = decimal.Parse(dt1.Rows[j]["ye"].ToString());
                        decimal payFee = decimal.Parse(dt1.Rows[j]["payFee"].ToString());
                        // The device entry supplies the database name. Without it the row is
                        // skipped with no status write, so it stays pending.
                        mac = DAL.cache.GetCache(macID);
                        if (mac == null) continue;

                        // The DAL objects are rebuilt per row because consecutive rows can belong
                        // to devices with different databases.
                        dalCard = new DAL.WelleTra.cyCard(mac.DBName);
                        DAL.WelleTra.cyCardClass dalClass = new DAL.WelleTra.cyCardClass(mac.DBName);
                        DAL.WelleTra.cyCanCi dalCanCi = new DAL.WelleTra.cyCanCi(mac.DBName);
                        dalBill = new DAL.WelleTra.cyBill(mac.DBName);
                        // recJson is the serialized Records that onlineCard2 parked, so the replay
                        // sees the same emp_id, account_id, fee in cents, order_type and
                        // out_trade_id the device sent.
                        cardataModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.Records>(recJson);

                        int st = 0; string error = "";
                        newCardInfo = null;
                        cardInfo = null;

                        // Card lookup rule shared with onlineCard2: use account_id as an integer
                        // employee id only when emp_id is empty, otherwise look up by Kaoqinhao. A
                        // non-numeric account_id throws into the catch.
                        if (string.IsNullOrEmpty(cardataModel.emp_id) && !string.IsNullOrEmpty(cardataModel.account_id))
                        {
                            cardInfo = dalCard.GetModelByEmpID(int.Parse(cardataModel.account_id), 0);
                        }
                        else
                        {
                            cardInfo = dalCard.GetModelByKaoqinhao(cardataModel.emp_id, 0);
                        }

                        if (cardInfo != null)
                        {
                            // Replays with fee recalculation on and an empty remark, so onlineCard
                            // derives the remark from result_code. Its return value is not
                            // consulted here; only st decides the row status.
                            retBool = onlineCard(cardataModel, cardataModel.wallet_consume_mode, mac, ref st, ref error, cardInfo, ref newCardInfo, true, "");

                            // onlineCard reports the outcome in st: 0 booked, 8 duplicate; anything else is refused.
                            if (st != 0 && st != 8)
                            {
                                // doFlag 1 records the refusal text built by onlineCard, for
                                // example 余额不足 for st 1. Processing then moves to the next row.
                                dalBill.UpdateCyBill_Mac(int.Parse(idStr), 1, error);
                                continue;
                            }
                            else
                            {
                                dalBill.UpdateCyBill_Mac(int.Parse(idStr), 0, "写入成功");
                            }
                        }
                        else
                        {
                            // No card matched, so the row is closed as failed rather than retried.
                            dalBill.UpdateCyBill_Mac(int.Parse(idStr), 1, "人员未发卡");

                        }
                    }
                    catch (Exception ex)
                    {
                        // A per-row failure is only logged; the row keeps doFlag -1 and the loop
                        // continues.
                        LogManage.WriteLogSmCy(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("DoTask-ID-{0},数据处理异常:{1}", idStr, ex.Message + ex.StackTrace));
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the query itself fails; nothing in this run is processed.
                LogManage.WriteLogSmCy(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("DoTask,数据处理异常:{0}", ex.Message + ex.StackTrace));
            }
        }


        /// <summary>
        /// Closes pending rows that have no recJson. The SQL joins each row to EmpInfo on CardName
        /// = Kaoqinhao and replays it as a zero-fee, consume_mode 3 record. The lower bound on
        /// aadtime is written into the SQL, and each run takes up to 5000 rows.
        /// </summary>
        public static void DoTaskEldeto()
        {
            try
            {
                DateTime dt = System.DateTime.Now.AddDays(-15);
                string sql = string.Format(@"SELECT top 5000 Id,b.EmpId,b.Name, [type], CONVERT(VARCHAR(19), jyrq,120) AS jyrq,ye, payFee, MacID, CardName, macStream, aadtime,online,out_trade_id,doFlag,doMsg,recJson 
                FROM [cyBill_Mac] a
                inner join EmpInfo b on a.CardName=b.Kaoqinhao
                WHERE doFlag=-1 AND aadtime>='2025-01-15' and ISNULL(recJson,'')='' ", dt.ToString("yyyy-MM-dd"));
                System.Data.DataTable dt1 = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                string idStr, macID, recJson, cardName, jyrq, out_trade_id, empid;
                bool retBool = false;
                Model.LTPCache mac = null;
                Model.WelleTra.cyCard newCardInfo = null;
                Model.WelleTra.cyCard cardInfo = null;
                Model.WelleTra.Records cardataModel = null;
                DAL.WelleTra.cyBill dalBill = null;
                DAL.WelleTra.cyCard dalCard = null;
                for (int j = 0; j < dt1.Rows.Count; j++)
                {
                    idStr = dt1.Rows[j]["Id"].ToString();
                    try
                    {
                        string type = dt1.Rows[j]["type"].ToString();
                        jyrq = dt1.Rows[j]["jyrq"].ToString();
                        macID = dt1.Rows[j]["MacID"].ToString();
                        string macStream = dt1.Rows[j]["macStream"].ToString();
                        recJson = dt1.Rows[j]["recJson"].ToString();
                        bool online = bool.Parse(dt1.Rows[j]["online"].ToString());
                        out_trade_id = dt1.Rows[j]["out_trade_id"].ToString();
                        empid = dt1.Rows[j]["EmpId"].ToString();
                        cardName = dt1.Rows[j]["CardName"].ToString();
                        decimal ye = decimal.Parse(dt1.Rows[j]["ye"].ToString());
                        decimal payFee = decimal.Parse(dt1.Rows[j]["payFee"].ToString());
                        // As in DoTask, a device missing from the cache leaves the row pending
                        // with no status write.
                        mac = DAL.cache.GetCache(macID);
                        if (mac == null) continue;  

                        dalCard = new DAL.WelleTra.cyCard(mac.DBName);
                        DAL.WelleTra.cyCardClass dalClass = new DAL.WelleTra.cyCardClass(mac.DBName);
                        DAL.WelleTra.cyCanCi dalCanCi = new DAL.WelleTra.cyCanCi(mac.DBName);
                        dalBill = new DAL.WelleTra.cyBill(mac.DBName);

                        // The synthetic record carries EmpId as account_id and CardName as emp_id.
                        // Money is 0 and consume_mode is 3, which is the one zero-fee case
                        // onlineCard books. It also skips the fee recalculation in onlineCard.
                        cardataModel = new Model.WelleTra.Records();
                        cardataModel.account_id = empid;
                        cardataModel.emp_id = cardName;
                        cardataModel.consume_mode = 3;
                        cardataModel.consume_money = 0m;
                        cardataModel.out_trade_id = out_trade_id;
                        cardataModel.wallet_consume_mode =0;
                        cardataModel.emp_id = cardName;
                        // The device-style start_time is rebuilt from the stored jyrq, because
                        // onlineCard converts it back with GetTime to get the booking time.
                        cardataModel.start_time = DBUtility.Util.GetTimeStamp(DateTime.Parse(jyrq), true);

                        // Traces the jyrq-to-timestamp conversion for each row.
                        LogManage.WriteLogSmCy(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("DoTaskEldeto-ID-{0},jyrq-{1}, cardataModel.start_time -{2}", idStr, jyrq, cardataModel.start_time));

                        int st = 0; string error = "";
                        newCardInfo = null;
                        cardInfo = null;

                        // Because emp_id was set from CardName, lookup is by Kaoqinhao. It falls
                        // back to EmpId only when CardName is empty.
                        if (string.IsNullOrEmpty(cardataModel.emp_id) && !string.IsNullOrEmpty(cardataModel.account_id))
                        {
                            cardInfo = dalCard.GetModelByEmpID(int.Parse(cardataModel.account_id), 0);
                        }
                        else
                        {
                            cardInfo = dalCard.GetModelByKaoqinhao(cardataModel.emp_id, 0);
                        }

                        if (cardInfo != null)
                        {
                            // onlineCard returns true on every path that completes without
                            // throwing. Rows that reach it are therefore marked 0, whatever st
                            // says. A throw inside it goes to the catch and leaves the row at
                            // doFlag -1.
                            retBool = onlineCard(cardataModel, cardataModel.wallet_consume_mode, mac, ref st, ref error, cardInfo, ref newCardInfo, true, "");

                            if (!retBool)
                            {
                                dalBill.UpdateCyBill_Mac(int.Parse(idStr), 1, error);
                                continue;
                            }
                            else
                            {
                                dalBill.UpdateCyBill_Mac(int.Parse(idStr), 0, "写入成功");
                            }
                        }
                        else
                        {
                            dalBill.UpdateCyBill_Mac(int.Parse(idStr), 1, "人员未发卡");

                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLogSmCy(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("DoTaskEldeto-ID-{0},数据处理异常:{1}", idStr, ex.Message + ex.StackTrace));
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLogSmCy(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("DoTaskEldeto,数据处理异常:{0}", ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs the validation procedure and turns its status code into a message without booking
        /// anything. It returns true when the call completed, with st carrying the verdict. It
        /// returns false with st -1 if the DAL throws, and error then stays empty.
        /// </summary>
        public static bool CyBillSm_Valid(string cardName, decimal Fee, string MacID, int type, int payType, int macStream,
            DateTime jyrq, int czyID, Model.LTPCache mac, ref int st, ref string error)
        {
            st = 0;
            error = "";
            bool retBool = false;
            try
            {
                DAL.WelleTra.cyBill dal = new DAL.WelleTra.cyBill(mac.DBName);
                st = dal.P_CyBillSm_Valid(cardName, Fee, mac.machine_sn.ToString(), type, payType, 0, jyrq, czyID);
                // Codes 1 to 12 map to fixed texts, for example st 5 gives 日消费金额上限. Code 0 and any
                // code outside 1 to 12 give an empty error.
                error = (st == 1 ? "余额不足" : (st == 2 ? "挂失" : (st == 3 ? "注销" : (st == 4 ? "单次消费金额已上限" : (st == 5 ? "日消费金额上限" : (st == 6 ? "消费次数已上限" : (st == 7 ? "卡已到达最低余额" : (st == 8 ? "规定时间内重复消费" : (st == 9 ? "未在餐次时间" : (st == 10 ? "未报餐不允许就餐" : (st == 11 ? "五分钟内重复充值" : (st == 12 ? "五分钟内重复补助" : ""))))))))))));

                retBool = true;
            }
            catch (Exception)
            {
                st = -1;
            }

            return retBool;
        }

        /// <summary>
        /// 称重数据集群接收
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static string AddCyWeigh(Model.WelleTra.DevBack.DevCallBack_Infoquery obj, Model.LTPCache mac)
        {
            // Builds the signed posonline reply for a weighing upload. The reply reports
            // result_code 0 when the weight was stored, 1 when the payer cannot be identified, and
            // 2 when any step throws.
            string ret = "{}";
            Model.WelleTra.DevBack.DevCallBack_Infoquery_xfkk jsonModel = new Model.WelleTra.DevBack.DevCallBack_Infoquery_xfkk();
            try
            {
                jsonModel.api = "posonline";
                jsonModel.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                jsonModel.interval = "10000";
                jsonModel.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                // The signature uses the request's time and nonce plus the device rule's
                // admin_pwd, not the fresh time and noncestr placed in this reply. It is computed
                // again below so that the error paths are signed the same way.
                jsonModel.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
                jsonModel.transaction_id = obj.transaction_id;
                jsonModel.result = new List<Model.WelleTra.DevBack.Result_xfkk>();
                jsonModel.msg = new List<Model.WelleTra.DevBack.Msg_xfkk>();

                Model.WelleTra.DevBack.Params_Infoquery param = obj.@params;

                DAL.WelleTra.cyWeigh dal = new DAL.WelleTra.cyWeigh(mac.DBName);
                int accountID = 0;
                // pay_mode 0 needs a numeric pay_code. pay_mode 1 or higher is accepted here, but
                // pay_code is still parsed as an integer below. For example, pay_mode 1 with
                // pay_code "A12" throws and the reply ends with result_code 2.
                if ((param.pay_mode == 0 && int.TryParse(param.pay_code, out accountID)) || param.pay_mode >= 1)
                {
                    // The amount string is stored as given, with no scaling. The timestamp comes
                    // from the request envelope, not from a record time.
                    decimal fAmount = decimal.Parse(param.amount);
                    DateTime fTime = DBUtility.Util.GetTime(obj.time);
                    dal.Add(int.Parse(param.pay_code), fAmount, fTime);
                    jsonModel.result_code = "0";
                    jsonModel.result_msg = "成功";
                    jsonModel.tts = "体重写入成功";
                    // On success the lists are reset to empty, so the reply carries only the
                    // header fields.
                    jsonModel.result = new List<Model.WelleTra.DevBack.Result_xfkk>();
                    jsonModel.msg = new List<Model.WelleTra.DevBack.Msg_xfkk>();
                }
                else
                {
                    jsonModel.result_code = "1";
                    jsonModel.result_msg = "人员不存在";
                    jsonModel.tts = "人员不存在";
                    jsonModel.result.Add(new Model.WelleTra.DevBack.Result_xfkk
                    {
                        account_id = "",
                        emp_id = "",
                        emp_fname = "人员不存在",
                        consume_money = 0,
                        trade_id = obj.@params.trade_id
                    });
                    jsonModel.msg.Add(new Model.WelleTra.DevBack.Msg_xfkk
                    {
                        line = "人员不存在"
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad amount, pay_code or timestamp, ends here. The
                // reply gets result_code 2 and an error line, and the failure is logged to the
                // device's database log.
                jsonModel.result_code = "2";
                jsonModel.result_msg = "处理异常";
                jsonModel.tts = "处理异常";
                jsonModel.result.Add(new Model.WelleTra.DevBack.Result_xfkk
                {
                    account_id = "",
                    emp_id = "",
                    emp_fname = "处理异常",
                    consume_money = 0,
                    trade_id = obj.@params.trade_id
                });
                jsonModel.msg.Add(new Model.WelleTra.DevBack.Msg_xfkk
                {
                    line = "处理异常"
                });
                LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(),
                    string.Format("设备-{0}，人员账号-{1} 称重数据上报异常：{2}",
                    mac.machine_sn, obj.@params.pay_code, ex.Message), mac.DBName);
            }
            // Recomputed after the try so that every reply path leaves with the same signature.
            jsonModel.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", obj.time, obj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            ret = Newtonsoft.Json.JsonConvert.SerializeObject(jsonModel);
            return ret;
        }


        /// <summary>
        /// 称重数据集群接收
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="rec"></param>
        /// <param name="jyrq"></param>
        /// <param name="dalWeigh"></param>
        public static void AddCyWeigh(Model.LTPCache mac, Model.WelleTra.Records rec, DateTime jyrq, DAL.WelleTra.cyWeigh dalWeigh)
        {
            try
            {
                //add weight
                if (!string.IsNullOrWhiteSpace(rec.account_id))
                {
                    decimal fAmount = rec.consume_money;
                    dalWeigh.Add(int.Parse(rec.account_id), fAmount, jyrq);
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(),
                        string.Format("设备-{0}，卡号-{1} 称重数据上报异常：{2}",
                        mac.machine_sn, rec.emp_id, ex.Message), mac.DBName);
            }
        }

        /// <summary>
        /// Handles a heartbeat batch. It returns a reply whose records list holds the ids the
        /// server accepts, alongside a log of every record that was processed. If the batch is
        /// empty or the device has no smCyDEVICE entry, the reply goes out with an empty records
        /// list. If building or serializing the reply throws, the method returns an empty string.
        /// </summary>
        public static string onlineCard1(Model.WelleTra.heartbeat obj, Model.LTPCache mac)
        {
            string ret = "";
            Model.WelleTra.heartbeat_records_ret jsonModel = new Model.WelleTra.heartbeat_records_ret();
            jsonModel.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
            jsonModel.api = "heartbeat";
            jsonModel.interval = 10000;
            jsonModel.noncestr = DBUtility.Util.GenerateRandomNumber(32);
            jsonModel.setmname = "";
            // Unlike the weighing reply, this signature is built from the reply's own time and
            // nonce plus admin_pwd.
            jsonModel.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", jsonModel.time, jsonModel.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            jsonModel.transaction_id = obj.transaction_id;
            jsonModel.records = new List<Model.WelleTra.heartbeat_records>();
            try
            {
                if (obj.records != null && obj.records.Count > 0 && mac.smCyDEVICE != null)
                {
                    bool retBool = false;
                    int st = 0; string error = "";

                    Model.WelleTra.heartbeat_records hbrecord = new Model.WelleTra.heartbeat_records();
                    Model.WelleTra.cyCard newCardInfo = null;
                    Model.WelleTra.cyCard cardInfo = null;

                    Model.WelleTra.Records newcardataModel = null;
                    // Cutoff: records whose start time is earlier than this are acknowledged and
                    // logged but never booked.
                    DateTime limit_dealTime = new DateTime(2025, 1, 15);
                    List<Model.WelleTra.Records> newarrs = new List<Model.WelleTra.Records>();
                    Model.WelleTra.Records cardataModel = new Model.WelleTra.Records();

                    // One weight DAL is shared by all records of the batch, since they all come
                    // from the same device.
                    DAL.WelleTra.cyWeigh dalWeigh = new DAL.WelleTra.cyWeigh(mac.DBName);

                    for (int j = 0; j < obj.records.Count; j++)
                    {
                        try
                        {
                            // Each record gets its own try, so one bad record does not stop the
                            // rest of the batch.
                            DateTime jyrq = DBUtility.Util.GetTime(obj.records[j].start_time);

                            if (jyrq < limit_dealTime)
                            {
                                //历史记录不处理跳过
                                hbrecord = new Model.WelleTra.heartbeat_records();
                                hbrecord.id = obj.records[j].id;
                                jsonModel.records.Add(hbrecord);

                                // newcardataModel is the same object as the incoming record, so
                                // setting attime changes the request record itself before it is
                                // added to the log list.
                                newcardataModel = obj.records[j];
                                newcardataModel.attime = jyrq.ToString("yyyy-MM-dd HH:mm:ss");
                                newarrs.Add(newcardataModel);
                                continue;
                            }

                            // devTypeUse "20" routes every record to the weight table instead of
                            // billing. Those records are acknowledged even if the weight write
                            // failed, because AddCyWeigh catches its own errors.
                            if (mac.devTypeUse == "20")
                            {
                                //称重数据返回
                                //体重写到数据库
                                AddCyWeigh(mac, obj.records[j], jyrq, dalWeigh);

                                hbrecord = new Model.WelleTra.heartbeat_records();
                                hbrecord.id = obj.records[j].id;
                                jsonModel.records.Add(hbrecord);

                                newcardataModel = obj.records[j];
                                newcardataModel.attime = jyrq.ToString("yyyy-MM-dd HH:mm:ss");
                                newarrs.Add(newcardataModel);
                            }
                            else
                            {
                                // wallet_consume_mode is parsed from the batch header for each
                                // record; a non-numeric value throws into the per-record catch.
                                // st, error and the card outputs are reset inside onlineCard2 on
                                // each call.
                                retBool = onlineCard2(obj.records[j], int.Parse(obj.wallet_consume_mode), mac, ref st, ref error, ref cardInfo, ref newCardInfo);

                                // onlineCard2 returns true both when it parks the record and
                                // whenever onlineCard completes, even with a refusal in st.
                                // Records are therefore acknowledged once processed. Only a throw
                                // leaves a record unacknowledged and out of the log.
                                if (retBool)
                                {
                                    hbrecord = new Model.WelleTra.heartbeat_records();
                                    hbrecord.id = obj.records[j].id;
                                    jsonModel.records.Add(hbrecord);

                                    newcardataModel = obj.records[j];
                                    newcardataModel.attime = jyrq.ToString("yyyy-MM-dd HH:mm:ss");
                                    newarrs.Add(newcardataModel);
                                }
                                else
                                {
                                    newcardataModel = obj.records[j];
                                    newcardataModel.attime = jyrq.ToString("yyyy-MM-dd HH:mm:ss");
                                    newarrs.Add(newcardataModel);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            retBool = false;
                        }
                    }
                    // The log holds every record that did not throw, acknowledged or not, tagged
                    // with the device serial number.
                    string jsonmh = Newtonsoft.Json.JsonConvert.SerializeObject(newarrs);

                    LogManage.WriteLogAddTitleName(obj.serialno, Model.AccessLog.AllLogType.发卡器.ToString(), "heartbeat-records:" + jsonmh);
                }
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(jsonModel);
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Tests whether a date lies inside the FaceCyDownDay setting, read as "start~end" with
        /// both ends inclusive. A setting without exactly one '~' returns false. An unparsable end
        /// date throws to the caller.
        /// </summary>
        private static bool IsNeedDownJL(DateTime dtJL)
        {
            bool ret = false;
            string[] strday = DBUtility.Util.FaceCyDownDay.Split('~');
            if (strday.Length == 2)
            {
                DateTime dt1 = DateTime.Parse(strday[0]);
                DateTime dt2 = DateTime.Parse(strday[1]);
                if (dtJL >= dt1 && dtJL <= dt2)
                {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// Decides whether a device record is booked now or parked for DoTask. Online records
        /// (result_code "0") and all records when FaceCyRealWrite is on go straight to onlineCard.
        /// The card found here is also handed back to the caller through cardInfo.
        /// </summary>
        private static bool onlineCard2(Model.WelleTra.Records cardataModel, int wallet_consume_mode, Model.LTPCache mac, ref int st, ref string error, ref Model.WelleTra.cyCard cardInfo, ref Model.WelleTra.cyCard cardNewInfo)
        {
            DAL.WelleTra.cyCard dal1 = new DAL.WelleTra.cyCard(mac.DBName);
            DAL.WelleTra.cyCardClass dal2 = new DAL.WelleTra.cyCardClass(mac.DBName);
            DAL.WelleTra.cyCanCi dal3 = new DAL.WelleTra.cyCanCi(mac.DBName);
            DAL.WelleTra.cyBill dal4 = new DAL.WelleTra.cyBill(mac.DBName);

            st = 0;
            DateTime startTime = DBUtility.Util.GetTime(cardataModel.start_time);
            error = "";
            cardInfo = null;
            cardNewInfo = null;
            bool isnetMoneyCost = false;
            if (cardataModel.result_code == "0")
            {
                isnetMoneyCost = true;
            }

            // Parking path: the fee in cents is converted to currency, for example 1250 becomes
            // 12.50. The row is stored with doFlag -1, "待写入" and the full record JSON, which is
            // exactly what DoTask selects. The method returns true without any card lookup.
            if (!DBUtility.Util.FaceCyRealWrite && !isnetMoneyCost)
            {
                decimal feeBill = cardataModel.consume_money / 100.00m;
                string recJson = Newtonsoft.Json.JsonConvert.SerializeObject(cardataModel);
                dal4.AddCyBill_Mac(cardataModel.emp_id, feeBill, Convert.ToInt32(cardataModel.consume_money)
               , mac.machine_sn, cardataModel.order_type, cardataModel.id, startTime, isnetMoneyCost, cardataModel.out_trade_id, -1, "待写入", recJson);
                return true;
            }

            // The card lookup rule here matches the one in DoTask and DoTaskEldeto.
            if (string.IsNullOrEmpty(cardataModel.emp_id) && !string.IsNullOrEmpty(cardataModel.account_id))
            {
                cardInfo = dal1.GetModelByEmpID(int.Parse(cardataModel.account_id), 0);
            }
            else
            {
                cardInfo = dal1.GetModelByKaoqinhao(cardataModel.emp_id, 0);
            }

            // Books with the default fee recalculation and an empty remark.
            return onlineCard(cardataModel, wallet_consume_mode, mac, ref st, ref error, cardInfo, ref cardNewInfo);
        }


        /// <summary>
        /// Books one record against an already looked-up card. Outcome codes go in st and a message
        /// in error; -1 means no card, 8 a duplicate, 13 a failed fee recalculation, and other
        /// values come from P_CyBillSm. Every return statement yields true, so callers must read
        /// st.
        /// </summary>
        public static bool onlineCard(Model.WelleTra.Records cardataModel, int wallet_consume_mode, Model.LTPCache mac, ref int st, ref string error
             , Model.WelleTra.cyCard cardInfo, ref Model.WelleTra.cyCard cardNewInfo, bool needCalFeeeAgain = true, string cybillBak = "")
        {
            DAL.WelleTra.cyCard dal1 = new DAL.WelleTra.cyCard(mac.DBName);
            DAL.WelleTra.cyCardClass dal2 = new DAL.WelleTra.cyCardClass(mac.DBName);
            DAL.WelleTra.cyCanCi dal3 = new DAL.WelleTra.cyCanCi(mac.DBName);
            DAL.WelleTra.cyBill dal4 = new DAL.WelleTra.cyBill(mac.DBName);


            int czyID = 0;
            st = 0;
            DateTime startTime = DBUtility.Util.GetTime(cardataModel.start_time);
            // Age of the record in days relative to now. For example, a record from 36 hours ago
            // gives 1.5 and so enables the two-day duplicate check below.
            TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks - startTime.Ticks);
            double bilvtsDays = ts1.TotalDays;
            error = "";
            cardNewInfo = null;

            decimal Fee = cardataModel.consume_money / 100.00m;
            bool isnetMoneyCost = false;
            if (cardataModel.result_code == "0")
            {
                isnetMoneyCost = true;
            }
            // Every call first writes a cyBill_Mac row through the shorter overload, before the
            // card is checked. Unknown cards and duplicates are therefore recorded as well.
            dal4.AddCyBill_Mac(cardataModel.emp_id, Fee, Convert.ToInt32(cardataModel.consume_money)
                , mac.machine_sn, cardataModel.order_type, cardataModel.id, startTime, isnetMoneyCost, cardataModel.out_trade_id);

            if (cardInfo == null)
            {
                st = -1;
                LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("设备-{0}，卡号-{1} 未发卡或考勤号不存在",
                    mac.machine_sn, cardataModel.emp_id), mac.DBName);
            }
            else
            {
                // order_type 0 is a consumption (payType 1), and 1 or 3 become payType 3. Any
                // other value leaves payType 0, which is answered with the error "异常" below.
                int payType = 0;
                switch (cardataModel.order_type)
                {
                    case 0:
                        payType = 1;
                        break;
                    case 1:
                        payType = 3;
                        break;
                    case 3:
                        payType = 3;
                        break;
                }

                // For payType 3 the operator id is resolved from admin_recharge. If it cannot be
                // resolved, czyID stays 0.
                if (payType == 3)
                {
                    GetManageID(mac, cardataModel.admin_recharge, ref czyID);
                }

                // A missing out_trade_id is normalised to an empty string before the duplicate
                // checks and the booking call use it.
                if (string.IsNullOrWhiteSpace(cardataModel.out_trade_id))
                {
                    cardataModel.out_trade_id = "";
                }
                if (payType == 1)
                {

                    // Consumptions are first checked for a duplicate by employee and out_trade_id.
                    // Records older than one day get a second check through the two-day lookup.
                    if (dal4.HasSameRec(cardInfo.Empid, cardataModel.out_trade_id))
                    {//检查重复消费
                        // A duplicate ends with st 8 and an empty error. DoTask and DoTaskEldeto
                        // therefore mark the parked row as written, and the heartbeat acknowledges
                        // the record.
                        st = 8;
                        LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("1重复消费5，设备-{0}，卡号-{1}，消费金额-{2}，类型-{3}，日期-{4}，out_trade_id-{5} ",
                           mac.machine_sn, cardInfo.CardName, Fee, payType, startTime.ToString("yyyy-MM-dd HH:mm:ss"), cardataModel.out_trade_id), mac.DBName);
                        return true;
                    }
                    else if (bilvtsDays > 1 && dal4.HasSameRecOut2Days(cardInfo.Empid, cardataModel.out_trade_id))
                    {//检查重复消费

                        st = 8;
                        LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("2重复消费5，设备-{0}，卡号-{1}，消费金额-{2}，类型-{3}，日期-{4}，out_trade_id-{5} ",
                            mac.machine_sn, cardInfo.CardName, Fee, payType, startTime.ToString("yyyy-MM-dd HH:mm:ss"), cardataModel.out_trade_id), mac.DBName);
                        return true;
                    }
                }

                // Nothing is booked unless the fee is positive, or the fee is zero with
                // consume_mode 3. DoTaskEldeto builds exactly that zero-fee, mode-3 record. Any
                // other zero or negative fee falls through and still returns true with st 0 and no
                // error.
                if (Fee > 0.0m || (cardataModel.consume_mode == 3 && Fee == 0.0m))
                {
                    // Filled only by the fee recalculation and not read afterwards in this method.
                    string parRetData = "";
                    if (payType > 0 && payType < 4)
                    {
                        // The second duplicate check matches on employee, start time to the
                        // second, device id and the device's record id. It covers records that
                        // have no usable out_trade_id.
                        if (st == 0 && dal4.HasSameRec(cardInfo.Empid, startTime.ToString("yyyy-MM-dd HH:mm:ss"), mac.ID, cardataModel.id))
                        {//检查重复消费
                            st = 8;
                            LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("重复消费3，设备-{0}，卡号-{1}，消费金额-{2}，类型-{3}，日期-{4}，czyID-{5}，st-{6} ",
                                mac.machine_sn, cardInfo.CardName, Fee, payType, startTime.ToString("yyyy-MM-dd HH:mm:ss"), czyID, st), mac.DBName);

                            return true;
                        }
                        else if (st == 0)
                        {
                            // The fee is recalculated only for consumptions that are not
                            // consume_mode 3. GetNewFeeOnKK may replace Fee, and a non-empty error
                            // from it blocks the booking.
                            if (needCalFeeeAgain)
                            {
                                if (payType == 1 && cardataModel.consume_mode!=3)
                                {
                                    Infoquery.GetNewFeeOnKK(cardInfo, mac, startTime, ref Fee, ref parRetData, ref error);
                                }
                            }

                            if (string.IsNullOrEmpty(error))
                            {
                                string cybillBak2 = cybillBak;
                                if (string.IsNullOrWhiteSpace(cybillBak2))
                                {
                                    // The remark comes from result_code when the caller gave none:
                                    // "0" gives 在线消费, "1" 离线消费, "2" 记录超时 and "3" 消费异常. Any other
                                    // code is appended, so "5" gives 其他5.
                                    cybillBak2 = cardataModel.result_code == "0" ? "在线消费" : cardataModel.result_code == "1" ? "离线消费" : cardataModel.result_code == "2" ? "记录超时" : cardataModel.result_code == "3" ? "消费异常" : "其他" + cardataModel.result_code;
                                }


                                // The stored procedure books the transaction and returns 0 on
                                // success or a refusal code.
                                st = dal4.P_CyBillSm(cardInfo.CardName, Fee, mac.machine_sn.ToString(), payType, wallet_consume_mode, cardataModel.id, startTime, cybillBak2, cardataModel.out_trade_id, czyID);
                            }
                            else
                            {
                                // Code 13 carries the recalculation's own error text through the
                                // mapping below.
                                st = 13;//只下发卡记录下发卡余额生成，不生成日结变化记录
                            }
                        }

                        switch (st)
                        {
                            case 0://扣费成功
                                // On success the card is read again by CardName, so the caller
                                // gets the post-booking card in cardNewInfo.
                                cardNewInfo = dal1.GetModel(cardInfo.CardName, 0);
                               
                                if (payType == 1)
                                {
                                    LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("消费后余额，设备-{0}，卡号-{1}，金额-{2} ",
                            mac.machine_sn, cardInfo.CardName, (cardInfo.YE + cardInfo.BZYE)), mac.DBName);
                                }
                                break;
                            default:
                                if (payType == 1)
                                {
                                    LogManage.WriteLog(Model.AccessLog.AllLogType.发卡器.ToString(), string.Format("消费失败，设备-{0}，卡号-{1}，消费金额-{2}，类型-{3}，日期-{4}，czyID-{5}，st-{6} ",
                                        mac.machine_sn, cardInfo.CardName, Fee, payType, startTime.ToString("yyyy-MM-dd HH:mm:ss"), czyID, st), mac.DBName);
                                    // Only consumptions get a message. Codes 1 to 12 map to fixed
                                    // texts, 13 keeps the recalculation error, and any other value
                                    // gives 未在餐次时间. For payType 3, error stays empty even on
                                    // failure.
                                    error = (st == 1 ? "余额不足" : (st == 2 ? "挂失" : (st == 3 ? "注销" : (st == 4 ? "单次消费金额已上限" : (st == 5 ? "日消费金额上限" : (st == 6 ? "消费次数已上限" : (st == 7 ? "卡已到达最低余额" : (st == 8 ? "规定时间内重复消费" : (st == 9 ? "未在餐次时间" : (st == 10 ? "未报餐不允许就餐" : (st == 11 ? "五分钟内重复充值" : (st == 12 ? "五分钟内重复补助" : (st == 13 ? error : "未在餐次时间")))))))))))));
                                }
                                else if (payType == 3)
                                { }
                                break;
                        }
                    }
                    else
                    {
                        // st stays 0 on this path; only error carries the outcome.
                        error = "异常";
                    }
                }

                return true;
            }
            return true;
        }

        /// <summary>
        /// Resolves an operator id from a value such as "#X1#A". Trimming '#' and splitting gives
        /// ["X1","A"]. Suffix A looks up the code as a Kaoqinhao and B as a card number, and the
        /// returned id is parsed into czyID. Any other shape, or a code shorter than two
        /// characters, leaves czyID unchanged. A null value throws at Trim.
        /// </summary>
        private static void GetManageID(Model.LTPCache mac, string cards, ref int czyID)
        {
            string strCards = cards.Trim('#');
            string[] strs = strCards.Split('#');
            if (strs.Length == 2 && strs[0].Length > 1)
            {//#80568A#A 考勤号|考勤卡
                if (strs[1] == "A")
                {
                    string iKaoqinhao = strs[0];
                    string supperCzyID = "";
                    EmpInfo.GetEmpByKaoqinhaoCache(mac, iKaoqinhao, ref supperCzyID);
                    if (supperCzyID != "")
                    {
                        // The cache lookup returns the id as a string. Empty means not found; a
                        // non-numeric value throws out through onlineCard.
                        czyID = int.Parse(supperCzyID);
                    }
                }
                else if (strs[1] == "B")
                {
                    string iCardNum = strs[0];
                    string supperCzyID = "";
                    EmpInfo.GetEmpByCardNumCache(mac, iCardNum, ref supperCzyID);
                    if (supperCzyID != "")
                    {
                        czyID = int.Parse(supperCzyID);
                    }
                }
            }
        }
    }
}
