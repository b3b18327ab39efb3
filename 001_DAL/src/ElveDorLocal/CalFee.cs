/*
 * Computes the parking fee for a plate's latest entry/exit record and handles the result of paying
 * it. GetFee reads the newest t_carInOutBefore row and gathers that record's per-day minutes from
 * tb_iocar_minfee. It also gathers minutes from earlier records on the same first day. Each day is
 * billed in started hours beyond a daily allowance, capped per day, and totalFee and totalStrHour
 * are written back to the record. DoPay compares a payment's order id with one rebuilt from the
 * latest record in the same format, then replaces the per-exit-camera LED jobs held in the shared
 * Mac.TimerTaskLock dictionaries. HasMJF, HasInOut and Deleted maintain the waiver flags and
 * minute rows that GetFee reads.
 */
using DBUtility;
using Model;
using Model.ElveDor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Model.ElveDorLocal;

namespace DAL.ElveDorLocal
{
    /// <summary>
    /// Holds only static members plus a nested row model, so callers need no instance; all work
    /// goes through DBName-scoped helpers, DbHelperSQL and the shared Mac caches.
    /// </summary>
    public class CalFee  
    {
        /// <summary>
        /// Shows a payment outcome at the exit lane and, on a matching successful payment, updates
        /// the park and history records. When the plate has no latest record, nothing is queued or
        /// written.
        /// </summary>
        public static void DoPay(string DBName, string plateNumber, string orderid, bool success, string msg)
        {
            t_carInOutBefore before = new t_carInOutBefore(DBName);
            Model.ElveDor.tb_iocar_dev tb_Iocar = null;
            // The newest record for the plate decides both the expected order id and the fee
            // shown, so the fee must already have been written by GetFee.
            Model.ElveDor.t_carInOutBefore beforeWrite = before.GetLastModel(plateNumber);
            string ledstr = "";
            string content1 = "";
            string content2 = "";
            string voice = "";
            if (beforeWrite != null)
            {
                // Built in exactly the same format as the orderid returned by GetFee, for example
                // 12_34_56_cam1. A change to either format breaks every match and sends all
                // payments to the abnormal-billing branch.
                string activeOrderid = string.Format("{0}_{1}_{2}_{3}", beforeWrite.ID, beforeWrite.inID, beforeWrite.outID, beforeWrite.cam_id_out);
                //判断是否是同一笔交易 
               
                string cam_id_out = beforeWrite.cam_id_out;
                // Looked up by the exit camera id; on success its DBName and park_id are passed to
                // ParkCarDetail.SetPark.
                tb_Iocar = Mac.GetCache(cam_id_out);

                // A different id means the payment belongs to an older or replaced record, so the
                // lane is told to re-recognise instead of being treated as paid or failed.
                if (orderid == activeOrderid)//一致，交易成功或失败 
                {

                    // Only a fraction consisting of a single '0' digit is dropped: 5.0 gives 5元,
                    // while 2.5 and 5.00 are shown as they stand.
                    string[] arr = beforeWrite.totalFee.ToString().Split('.');
                    string feeStr = "";
                    if (arr[1] == "0")
                    {
                        feeStr = string.Format("{0}元", arr[0]);
                    }
                    else
                    {
                        feeStr = string.Format("{0}元", beforeWrite.totalFee);
                    }
                    // Both outcomes build two LED text lines and a voice line, combine them with
                    // GetJson, and store the result for the exit camera.
                    if (success)
                    {
                        content1 = DBUtility.LED.LedData.SendStrLS(27, 1, 13, "成功缴费", plateNumber);
                        content2 = DBUtility.LED.LedData.SendStrLS(27, 2, 14, feeStr, plateNumber);


                        // Only the success branch passes a GPIO action, setting io1 on; the
                        // failure and mismatch branches pass null.
                        Gpio_dataItem.Gpio_dataItem1 gpio = new Gpio_dataItem.Gpio_dataItem1()
                        {
                            action = "on",
                            ionum = "io1",
                        };
                        voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "一路平安");

                        // GetJson fills ledstr by reference from the two text lines, the voice
                        // string and the optional GPIO item.
                        OpenRight.GetJson(ref ledstr, content1, content2, voice, gpio);
                        // Add-or-replace keyed by exit camera, so a newer message for the same
                        // camera overwrites any job still pending there.
                        if (!Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id_out))
                        {
                            Mac.TimerTaskLock.ledJfContext.Add(cam_id_out, new DecLedJob(ledstr, cam_id_out));
                        }
                        else
                        {
                            Mac.TimerTaskLock.ledJfContext[cam_id_out] = new DecLedJob(ledstr, cam_id_out);
                        }
                        //缴费成功订单删除停车场停车记录
                        ParkCarDetail.SetPark(tb_Iocar.DBName, tb_Iocar.park_id, beforeWrite.plateNumber, beforeWrite.outTime.Value, -1);
                        // Runs after SetPark has been called with -1 for this plate and exit time.
                        // Both calls read outTime.Value, so the record must carry an exit time.
                        new DAL.ElveDor.tb_iocar_history(DBName).UpdateHasIn(plateNumber, beforeWrite.outTime.Value);
                    }
                    else
                    {
                        // A failed payment shows the amount still due on the second line and
                        // queues no GPIO action.
                        content1 = DBUtility.LED.LedData.SendStrLS(27, 1, 13, "缴费失败", plateNumber);
                        content2 = DBUtility.LED.LedData.SendStrLS(27, 2, 14, $"请缴费{feeStr}", plateNumber, "CalFee-DoPay1");
 
                        Gpio_dataItem.Gpio_dataItem1 gpio = null;
                        voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "请缴费");

                        OpenRight.GetJson(ref ledstr, content1, content2, voice, gpio);
                        if (!Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id_out))
                        {
                            Mac.TimerTaskLock.ledJfContext.Add(cam_id_out, new DecLedJob(ledstr, cam_id_out));
                        }
                        else
                        {
                            Mac.TimerTaskLock.ledJfContext[cam_id_out] = new DecLedJob(ledstr, cam_id_out);
                        }


                    }
                }
                else
                {
                    // Mismatched order ids show a recognition/billing error and prompt for payment
                    // again, whatever the success flag says.
                    content1 = DBUtility.LED.LedData.SendStrLS(27, 1, 13, "请重新识别", plateNumber); 
                    content2 = DBUtility.LED.LedData.SendStrLS(27, 2, 14, "计费异常", plateNumber,"CalFee-DoPay2");

                    Gpio_dataItem.Gpio_dataItem1 gpio = null;
                    voice = DBUtility.LED.LedData.SendVoicStrLS(22, 12, "", "请缴费");

                    OpenRight.GetJson(ref ledstr, content1, content2, voice, gpio);

                    if (!Mac.TimerTaskLock.ledJfContext.ContainsKey(cam_id_out))
                    {
                        Mac.TimerTaskLock.ledJfContext.Add(cam_id_out, new DecLedJob(ledstr, cam_id_out));
                    }
                    else
                    {
                        Mac.TimerTaskLock.ledJfContext[cam_id_out] = new DecLedJob(ledstr, cam_id_out);
                    }

                }
                // A second, separate job is queued in every branch that reached here. It goes into
                // ledContext rather than ledJfContext, with the same add-or-replace rule per
                // camera.
                string ledstr_xs = "";

                if (success)
                {
                    tb_Iocar = Mac.GetCache(cam_id_out);
                }
                // Fills ledstr_xs with the default display content from GetGDQXDeafultJson.
                OpenRight.GetGDQXDeafultJson(ref ledstr_xs);
                if (!Mac.TimerTaskLock.ledContext.ContainsKey(cam_id_out))
                {
                    Mac.TimerTaskLock.ledContext.Add(cam_id_out, new DecLedJob(ledstr_xs, cam_id_out));
                }
                else
                {
                    Mac.TimerTaskLock.ledContext[cam_id_out] = new DecLedJob(ledstr_xs, cam_id_out);
                }


            }
        }

        /// <summary>
        /// Row model mirroring the tb_iocar_minfee columns read in GetFee: one row per record
        /// (RecID) and calendar day (EveryDay), holding that day's parked minutes (minTotal) and a
        /// waived flag (hasFee).
        /// </summary>
        public class tb_iocar_minfee
        {
            public tb_iocar_minfee()
            { }
            #region Model
            private int _id;
            private int _recid;
            private int? _empid;
            private string _platenumber;
            private DateTime _intime;
            private DateTime _outtime;
            /// <summary>
            /// GetFee reads this column as a yyyy-MM-dd string and uses it as the dictionary key
            /// that groups minutes per day.
            /// </summary>
            private DateTime _everyday;
            /// <summary>
            /// Minutes, not hours; GetFee divides the day's sum by 60 before comparing it with the
            /// hourly allowance.
            /// </summary>
            private decimal _mintotal;
            /// <summary>
            /// Set to 1 by HasMJF when a waiver is found. Deleted refuses to remove a record's rows
            /// once any of them carries it.
            /// </summary>
            private bool _hasfee;
            /// <summary>
            /// auto-generated
            /// </summary>
            public int ID
            {
                set { _id = value; }
                get { return _id; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public int RecID
            {
                set { _recid = value; }
                get { return _recid; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public int? EmpID
            {
                set { _empid = value; }
                get { return _empid; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public string plateNumber
            {
                set { _platenumber = value; }
                get { return _platenumber; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public DateTime inTime
            {
                set { _intime = value; }
                get { return _intime; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public DateTime outTime
            {
                set { _outtime = value; }
                get { return _outtime; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public DateTime EveryDay
            {
                set { _everyday = value; }
                get { return _everyday; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public decimal minTotal
            {
                set { _mintotal = value; }
                get { return _mintotal; }
            }
            /// <summary>
            /// auto-generated
            /// </summary>
            public bool hasFee
            {
                set { _hasfee = value; }
                get { return _hasfee; }
            }
            #endregion Model

        }
        /// <summary>
        /// Removes every minute row of one record and plate, but only when none of those rows is
        /// marked waived. A null plate is matched as an empty string.
        /// </summary>
        public static void Deleted(string DBName,string plateNumber,int RecID)
        {
            // The existence check and the delete sit in one batch with the same filter, so a
            // waived row anywhere in the record blocks deleting all of its rows.
            string sql = $@" IF NOT exists(SELECT 8 FROM tb_iocar_minfee WHERE RecID ={RecID} AND plateNumber=@plateNumber AND hasFee=1)
            begin 
            Delete   FROM tb_iocar_minfee WHERE RecID ={RecID} AND plateNumber=@plateNumber
            end";
            SqlParameter[] parameters = {
                                            new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber ?? ""}
                                        };
            DbHelperSQL.ExecuteSql(sql, parameters);

        }
        /// <summary>
        /// 存在进出时间是否出现跨区域
        /// </summary>
        /// <param name="DBName"></param>
        /// <param name="beforeWrite"></param>
        /// <returns></returns>

        public static bool HasInOut(string DBName, Model.ElveDor.t_carInOutBefore beforeWrite)
        {
            // Any exception is swallowed, and the value reached so far is returned; a failure in
            // the first query leaves it false.
            bool has = false;
            try
            {
                // Both times are required: a missing inTime or outTime throws on .Value and ends
                // in the empty catch.
                string inTime = beforeWrite.inTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                string outTime = beforeWrite.outTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                // Looks for history rows of the plate strictly between entry and exit that are
                // online, marked HasIn=1 and nodeflag=0. The first result comes from Exists on
                // that count.
                string sql = @"SELECT count(*) FROM dbo.tb_iocar_history WHERE isOnline=1 AND HasIn=1 AND nodeflag=0 AND CarPlate=@CarPlate AND ioTime>@inTime AND ioTime<@outTime";
                SqlParameter[] parameters = {
                                                new SqlParameter("@CarPlate", SqlDbType.VarChar,50){ Value = beforeWrite.plateNumber ?? ""},
                                                new SqlParameter("@inTime", SqlDbType.VarChar,19){ Value = inTime},
                                                new SqlParameter("@outTime", SqlDbType.VarChar,19){ Value = outTime}
                                            };
                has = DbHelperSQL.Exists(sql, parameters);
                // The second query shrinks the window by ten minutes at each end. For example,
                // entry 08:00 and exit 12:00 search only between 08:10 and 11:50, so reads right
                // at the gate times are ignored.
                sql = @"SELECT ROW_NUMBER()OVER(PARTITION BY CarPlate ORDER BY ioTime desc),ioTime,nodeflag,HasIn FROM dbo.tb_iocar_history WHERE isOnline=1 
AND CarPlate=@CarPlate AND ioTime>dateadd(MINUTE,10,CONVERT(DATETIME,@inTime,120)) AND ioTime<dateadd(MINUTE,-10,CONVERT(DATETIME,@outTime,120))";
                SqlParameter[] parameters2 = {
                                                 new SqlParameter("@CarPlate", SqlDbType.VarChar,50){ Value = beforeWrite.plateNumber ?? ""},
                                                 new SqlParameter("@inTime", SqlDbType.VarChar,19){ Value = inTime},
                                                 new SqlParameter("@outTime", SqlDbType.VarChar,19){ Value = outTime}
                                             };
                DataTable dt = DbHelperSQL.Query(sql, parameters2).Tables[0];
                // Only the first returned row is examined; an empty result leaves the first
                // query's answer unchanged.
                if (dt.Rows.Count > 0)
                {
                    string HasIn = dt.Rows[0]["HasIn"].ToString();
                    string nodeflag = dt.Rows[0]["nodeflag"].ToString();
                    // This test can turn a false result from the first query into true, and it
                    // also calls UpdateRecID on the minute table with this record's ID.
                    if (nodeflag == "1" && HasIn == "1")
                    {
                        has = true;
                        new DAL.ElveDor.tb_iocar_minfee(DBName).UpdateRecID(beforeWrite.ID);
                    }
                }
            }
            catch (Exception)
            {
            }
            // True from either query counts, so callers cannot tell which condition matched.
            return has;
             

        }

        /// <summary>
        /// 查询是否存在免缴费                                                                               
        /// </summary>
        /// <param name="DBName"></param>
        /// <param name="beforeWrite"></param>
        /// <returns></returns>
        public static bool HasMJF(string DBName, Model.ElveDor.t_carInOutBefore beforeWrite)
        {
            // Any exception is logged with the plate and ends as false, so a lookup failure never
            // grants a waiver.
            bool has = false;
            try
            {
                // The table is prefixed with Util.WXDB plus a dot when that setting is non-empty;
                // with WXDB "X" the query reads X.dbo.MjfSq_Info. A row matches when its plate
                // equals this plate, its state is 2, and the exit time lies within jcDate and
                // ChuCDate inclusive.
                string strsql = $@"  SELECT COUNT(*) FROM {(DBUtility.Util.WXDB == ""?"": $"{DBUtility.Util.WXDB}.")}dbo.MjfSq_Info WHERE ChePai=@ChePai AND jcDate<=@outTime AND  ChuCDate>=@outTime AND jiluZT=2";
                SqlParameter[] parameters = {
                                                new SqlParameter("@ChePai", SqlDbType.VarChar,50){ Value = beforeWrite.plateNumber ?? ""},
                                                new SqlParameter("@outTime", SqlDbType.VarChar,19){ Value = beforeWrite.outTime.Value.ToString("yyyy-MM-dd HH:mm:ss")}
                                            };

                // One hard-coded plate gets the SQL text logged before the lookup and again before
                // the update.
                if (beforeWrite.plateNumber == "闽AT0001")
                {
                    LogManage.WriteLogMitenix("闽AT0001 -0 ", strsql);
                }
                has = DbHelperSQL.Exists(strsql, parameters);
                // On a match, both tables are updated in one batch: the record's applayMF column
                // and the record's minute rows still at hasFee=0.
                if (has)
                {
                    // Only rows with hasFee=0 are changed, so calling this again for the same
                    // record leaves already waived rows as they are.
                    strsql = $@"  update t_carInOutBefore set applayMF='审核通过' WHERE ID={beforeWrite.ID} ; 
                    update tb_iocar_minfee set hasFee=1  WHERE RecID ={beforeWrite.ID} and hasFee=0 ";
                    if (beforeWrite.plateNumber == "闽AT0001")
                    {
                        LogManage.WriteLogMitenix("闽AT0001 -1 ", strsql);
                    }
                    DbHelperSQL.ExecuteSql(strsql);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the plate plus the exception message and stack trace; the
                // result is then forced to false.
                LogManage.WriteLogMitenix("星河车牌免缴费", $"{beforeWrite.plateNumber}-免缴费排查异常:{ ex.Message+ex.StackTrace}");

                has = false;
            }
            return has;
        }

        /// <summary>
        /// 通用计费方法
        /// </summary>
        /// <param name="DBName"></param>
        /// <param name="plateNumber"></param>
        /// <param name="TTNow"></param>
        /// <returns></returns>
        public static Model.ElveDorLocal.Gpio_dataItem.Root_feeCal GetFee(string DBName, string plateNumber, DateTime TTNow)
        {
            // Daily allowance in hours and charge per started hour, read once per call from Util.
            // The same values apply to every day in the loop below.
            decimal MitenixPayHurs = DBUtility.Util.MitenixPayHurs;
            decimal MitenixPayFee = DBUtility.Util.MitenixPayFee;

            decimal fee = 0;
            string error = "";
            string totalStrHour = "";
            string focusIn = "";
            string focusOut = "";
            string orderid = "";

            // Every exit fills the same fields. error_num is 100 when no usable record exists, 1
            // after an exception and 0 otherwise.
            Model.ElveDorLocal.Gpio_dataItem.Root_feeCal root = new Model.ElveDorLocal.Gpio_dataItem.Root_feeCal();

            try
            {
                t_carInOutBefore before = new t_carInOutBefore(DBName);

                string plate = "";
                Model.ElveDor.t_carInOutBefore beforeWrite = before.GetLastModel(plateNumber);

                if (beforeWrite != null)
                {
                    // Same format DoPay rebuilds and compares, so the id is only valid while this
                    // record is still the plate's latest.
                    orderid = string.Format("{0}_{1}_{2}_{3}", beforeWrite.ID, beforeWrite.inID, beforeWrite.outID, beforeWrite.cam_id_out);
                    //进出记录为空落地免费
                    if (string.IsNullOrWhiteSpace(beforeWrite.cam_id_out) || string.IsNullOrWhiteSpace(beforeWrite.cam_id_in))
                    {
                        // Missing entry or exit camera ids return at once with zero fee and the
                        // order id. No database update is made in this case.
                        root.error_str = "无有效进出识别记录";
                        root.error_num = 100;
                        root.fee = fee;
                        root.totalStrHour = totalStrHour;
                        root.orderid = orderid;
                        root.JcDate = focusIn;
                        root.CcDate = focusOut;
                        return root;

                    }
                    // The query targets this record's ID only, and only while it is unpaid and has
                    // no order id. Its window tests use TTNow's day: with TTNow 2024-05-10 15:00,
                    // Todays is 05-10 00:00 and Tomms is 05-11 00:00, and a stay from 05-08 to
                    // 05-10 09:00 matches the third clause. No match leaves the fee at 0 and the
                    // duration at "0分钟", and both values are still written back.
                    plate = $@"SELECT ID,Name,jflxmin,jfjrmin,inID,outID,CONVERT(VARCHAR(19), inTime,120) AS  inTime,CONVERT(VARCHAR(19), outTime,120) AS  outTime FROM t_carInOutBefore
            WHERE plateNumber=@plateNumber AND order_id IS  NULL AND inTime>'2023-01-01'  AND outTime>'2023-01-01'  AND payTime is null AND ID={beforeWrite.ID}
            AND ((outTime>@Tomms AND inTime<@Tomms) --跨明天部分  今天进 昨天出
            OR (outTime<@Tomms AND inTime>@Todays)--今天进了，今天出
            OR (outTime<@Tomms AND outTime>@Todays AND inTime<@Todays)  --前几天就进了，今天出
            )
            ORDER BY ID ";
                }
                else
                {
                    root.error_str = "无有效进出识别记录";
                    root.error_num = 100;
                    root.fee = fee;
                    root.totalStrHour = totalStrHour;
                    root.orderid = orderid;
                    root.JcDate = focusIn;
                    root.CcDate = focusOut;
                    return root;
                }
                // Midnight of TTNow's date and the following midnight, bound as @Todays and
                // @Tomms.
                DateTime nowtoday = new DateTime(TTNow.Year, TTNow.Month, TTNow.Day);
                DateTime nowtomm = nowtoday.AddDays(1);
                SqlParameter[] parameters_beforeWrite = {
                                                            new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber},
                                                            new SqlParameter("@Tomms", SqlDbType.DateTime){ Value = nowtomm},
                                        new SqlParameter("@Todays", SqlDbType.DateTime){ Value = nowtoday}

                                                    };
                DataTable dt = DbHelperSQL.Query(plate, parameters_beforeWrite).Tables[0];

                int ID = 0;
                string focus1 = "";
                string focus2 = "";
                string focus3 = "";
                string focus4 = "";
                string focus5 = "";
                // All three maps are keyed by day. everyMinDic holds this record's minutes. mjFree
                // holds earlier records' waived minutes on the record's first day, and mjNoFree
                // holds their unwaived minutes.
                Dictionary<string, decimal> everyMinDic = new Dictionary<string, decimal>();
                Dictionary<string, decimal> mjFree = new Dictionary<string, decimal>();
                Dictionary<string, decimal> mjNoFree = new Dictionary<string, decimal>();
                decimal outMinfee = 0;
                decimal Mjfee = 0;
                decimal total = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string name = dt.Rows[i]["Name"].ToString();
                    // ID is reused below to pick this record's minute rows and, through RecID <
                    // ID, the earlier records of the same plate.
                    ID = int.Parse(dt.Rows[i]["ID"].ToString());
                    decimal jflxmin = decimal.Parse(dt.Rows[i]["jflxmin"].ToString());
                    decimal jfjrmin = decimal.Parse(dt.Rows[i]["jfjrmin"].ToString());
                    focus1 = @" SELECT ID, RecID, EmpID, plateNumber, CONVERT(VARCHAR(19), inTime,120) AS  inTime,CONVERT(VARCHAR(19), outTime,120) AS  outTime,
                    CONVERT(VARCHAR(10),EveryDay,120)  as EveryDay, minTotal, hasFee
                FROM tb_iocar_minfee WHERE RecID =@RecID AND plateNumber=@plateNumber   ORDER BY EveryDay";
                    SqlParameter[] parameters_beforeWrite11 = {
                                                            new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber},
                                                              new SqlParameter("@RecID", SqlDbType.Int){ Value = ID}

                                                    };
                    DataTable dt1 = DbHelperSQL.Query(focus1, parameters_beforeWrite11).Tables[0];
                    // With no minute rows yet, UpdateMinfeeAgin is called for the record and the
                    // query is repeated once. If it is still empty, the record adds no minutes.
                    if (dt1.Rows.Count == 0)
                    {
                        before.UpdateMinfeeAgin(beforeWrite);
                        dt1 = DbHelperSQL.Query(focus1, parameters_beforeWrite11).Tables[0];
                    }
                    // Reset for each returned record row, so only the last row's days reach the
                    // billing loop.
                    everyMinDic = new Dictionary<string, decimal>();
                    for (int y = 0; y < dt1.Rows.Count; y++)
                    {
                        focus5 = dt1.Rows[y]["EveryDay"].ToString();
                        decimal minTotal = Convert.ToDecimal(dt1.Rows[y]["minTotal"].ToString());
                        // JcDate comes from the first day row's entry time and CcDate from the
                        // last day row's exit time, both as text in format 120.
                        if ((dt1.Rows.Count - 1) == y)
                        {
                            focusOut = dt1.Rows[y]["outTime"].ToString();
                        }
                        if (y == 0)
                        {
                            focusIn = dt1.Rows[y]["inTime"].ToString();
                            Mjfee = 0;
                            outMinfee = 0;
                            focus3 = dt1.Rows[y]["EveryDay"].ToString();
                            // Earlier records only matter on this record's first day; their
                            // minutes that day are summed so the daily allowance is shared across
                            // stays.
                            focus1 = $"SELECT SUM(minTotal) as minTotal FROM  tb_iocar_minfee WHERE EveryDay=@EveryDay AND RecID <{ID} AND plateNumber=@plateNumber  ";
                            SqlParameter[] parameters_sum = {
                                                                new SqlParameter("@EveryDay", SqlDbType.VarChar,10){ Value = focus3},
                                                                new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber}
                                                            };
                            Object obj = DbHelperSQL.GetSingle(focus1, parameters_sum);
                            if (obj != null)
                            {
                                outMinfee = Convert.ToDecimal(obj);

                                // Splits earlier minutes into waived and unwaived. For example, 90
                                // earlier minutes with 30 waived gives mjFree 30 and mjNoFree 60.
                                focus4 = $"SELECT SUM(minTotal) as minTotal FROM  tb_iocar_minfee WHERE EveryDay=@EveryDay AND RecID <{ID} AND plateNumber=@plateNumber and hasFee=1 ";
                                SqlParameter[] parameters_fee = {
                                                                    new SqlParameter("@EveryDay", SqlDbType.VarChar,10){ Value = focus3},
                                                                    new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber}
                                                                };
                                obj = DbHelperSQL.GetSingle(focus4, parameters_fee);
                                if (obj != null)
                                {
                                    Mjfee = Convert.ToDecimal(obj);
                                    if (!mjFree.ContainsKey(focus5))
                                    {
                                        mjFree.Add(focus5, Mjfee);
                                    }
                                    else
                                    {
                                        mjFree[focus5] = mjFree[focus5] + Mjfee;
                                    }
                                    outMinfee = outMinfee - Mjfee;

                                }

                                // In this branch the first day's own minutes are added as stored,
                                // regardless of that row's hasFee.
                                if (!everyMinDic.ContainsKey(focus5))
                                {
                                    everyMinDic.Add(focus5, minTotal);
                                }
                                else
                                {
                                    everyMinDic[focus5] = everyMinDic[focus5] + minTotal;
                                }
                                if (!mjNoFree.ContainsKey(focus5))
                                {
                                    mjNoFree.Add(focus5, outMinfee);
                                }
                                else
                                {
                                    mjNoFree[focus5] = mjNoFree[focus5] + outMinfee;
                                }
                            }
                            else
                            {
                                // When the earlier-minutes lookup returns nothing, the first day
                                // uses only this record's unwaived minutes. If that lookup also
                                // returns nothing, the day is not added at all.
                                focus4 = $"SELECT SUM(minTotal) as minTotal FROM  tb_iocar_minfee WHERE EveryDay=@EveryDay AND RecID ={ID} AND plateNumber=@plateNumber and hasFee=0 ";
                                SqlParameter[] parameters_nofee = {
                                                                      new SqlParameter("@EveryDay", SqlDbType.VarChar,10){ Value = focus3},
                                                                      new SqlParameter("@plateNumber", SqlDbType.VarChar,50){ Value = plateNumber}
                                                                  };
                                obj = DbHelperSQL.GetSingle(focus4, parameters_nofee);
                                if (obj != null)
                                {
                                    minTotal = Convert.ToDecimal(obj);
                                    if (!everyMinDic.ContainsKey(focus5))
                                    {
                                        everyMinDic.Add(focus5, minTotal);
                                    }
                                    else
                                    {
                                        everyMinDic[focus5] = everyMinDic[focus5] + minTotal;
                                    }
                                }
                            }


                        }
                        else
                        {
                            // Days after the first add their stored minutes directly, with no
                            // hasFee filter and no earlier-record lookup.
                            if (!everyMinDic.ContainsKey(focus5))
                            {
                                everyMinDic.Add(focus5, minTotal);
                            }
                            else
                            {
                                everyMinDic[focus5] = everyMinDic[focus5] + minTotal;
                            }
                        }





                    }
                }
                decimal jf = 0;
                decimal haliJf = 0;
                decimal Total1 = 0;
                decimal jfnodeflf = 0;
                decimal MjfreeTotal = 0;
                int jfTo = 0;
                // Each day is billed separately and summed. total counts only everyMinDic minutes,
                // not earlier records' minutes.
                foreach (string key in everyMinDic.Keys)
                {
                    total = total + everyMinDic[key];
                    jfnodeflf = 0;
                    MjfreeTotal = 0;
                    // Minutes become fractional hours here; for example, 150 minutes gives 2.5.
                    jf = everyMinDic[key] / 60.00m;
                    if (mjFree.ContainsKey(key))
                    {
                        jfnodeflf = mjFree[key] / 60.00m;
                    }

                    if (mjNoFree.ContainsKey(key))
                    {
                        MjfreeTotal = mjNoFree[key] / 60.00m;
                    }

                    // Each day is charged on its hours after free hours. jf is this record's
                    // hours, jfnodeflf is hours from earlier waived records that day, MjfreeTotal
                    // is hours from earlier unwaived records that day. This first test includes
                    // all three, so a day is skipped unless the combined time exceeds
                    // MitenixPayHurs.
                    haliJf = jf + jfnodeflf + MjfreeTotal - MitenixPayHurs;
                    if (haliJf > 0)
                    {
                        // With no waived earlier hours, the day is billed on its own hours plus
                        // earlier unwaived hours minus the full allowance.
                        if (jfnodeflf == 0)
                        {
                            haliJf = jf + MjfreeTotal - MitenixPayHurs;
                        }
                        else
                        {
                            // Waived earlier hours use up the allowance first. With an allowance
                            // of 2h, 0.5h waived and 3h here, the bill is 3 + (0.5 - 2) = 1.5h.
                            // With 3h waived, no allowance is left and all 3h are billed.
                            if (jfnodeflf - MitenixPayHurs < 0)
                            {
                                haliJf = jf + MjfreeTotal + (jfnodeflf - MitenixPayHurs);
                            }
                            else
                            {
                                haliJf = jf + MjfreeTotal;
                            }
                        }
                        if (haliJf > 0)
                        {
                            // Rounds up to whole hours through the decimal string. 1.5 becomes 2,
                            // and 2.00 stays 2 because 2 < 2.00 is false. Each started hour is
                            // billed at MitenixPayFee.
                            jfTo = int.Parse(haliJf.ToString().Split('.')[0]);
                            if (jfTo < haliJf)
                            {
                                jfTo = jfTo + 1;
                            }
                            // Each day is capped at 30. For example, 7 started hours at 5 per hour
                            // gives 35, which is cut to 30, while 4 hours gives 20.
                            Total1 = jfTo * MitenixPayFee;
                            if (Total1 > 30)
                            {
                                Total1 = 30;
                            }
                            fee = fee + Total1;
                        }
                    }
                }
                // Rounding to one decimal place happens once, on the sum of all days.
                fee = Math.Round(fee, 1);
                // Hours and minutes come from truncating the decimal text. For example, 135
                // minutes gives 2.25 → 2 hours and 15 minutes.
                int hoursTotal = int.Parse((total / 60).ToString().Split('.')[0]);
                int minTotal1 = int.Parse((total % 60).ToString().Split('.')[0]);
                // Formats 0 as 0分钟, 120 as 2小时, 45 as 45分钟 and 135 as 2时15分.
                if (hoursTotal == 0 && minTotal1 == 0)
                {
                    totalStrHour = "0分钟";
                }
                else if (hoursTotal > 0 && minTotal1 == 0)
                {
                    totalStrHour = $"{hoursTotal}小时";
                }
                else if (hoursTotal == 0 && minTotal1 > 0)
                {
                    totalStrHour = $"{minTotal1}分钟";
                }
                else
                {
                    totalStrHour = $"{hoursTotal}时{minTotal1}分";
                }

                // Guards the value written back and returned so it never goes below zero.
                if (fee < 0)
                {
                    fee = 0;
                }
                if (beforeWrite != null)
                {
                    string tosql = "";
                    if (fee > 0)
                    {
                        tosql = $"UPDATE t_carInOutBefore SET totalFee={fee},totalStrHour='{totalStrHour}' WHERE ID={beforeWrite.ID}";
                    }
                    else
                    {
                        tosql = $"UPDATE t_carInOutBefore SET totalFee={fee},totalStrHour='{totalStrHour}' WHERE ID={beforeWrite.ID}";

                    }
                    // Writes totalFee and totalStrHour to the latest record. DoPay later reads
                    // that totalFee to show the amount paid or due.
                    DbHelperSQL.ExecuteSql(tosql);

                }





            }
            catch (Exception e)
            {
                // Any failure is logged with the plate and stack trace, and the result still
                // carries the fee, duration and dates reached before the error.
                error = "缴费异常:" + e.Message;
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.FF.ToString(), plateNumber + "-CalFee车辆缴费程序异常" + e.Message + e.StackTrace);
            }
            root.error_str = error;
            // Only this flag and error_str tell callers that the fee may be partial.
            root.error_num = string.IsNullOrWhiteSpace(error) ? 0 : 1;
            root.fee = fee;
            root.totalStrHour = totalStrHour;
            root.orderid = orderid;
            root.JcDate = focusIn;
            root.CcDate = focusOut;
            return root;




        }

    }
}
