/*
 * Controls face-scan pick-ups per employee and records every attempt in the EmpDKLimit table.
 * ValidFaceTimeLimit filters the device event, resolves the person through EmpInfo and, for HL
 * staff only, calls ExistsDay to read the latest granted time and today's grant count. It then
 * sets the relay result and messages in ret and calls Add to store the attempt. Rows with Flag = 1
 * mark granted pick-ups, and they are the only rows ExistsDay reads back, so later decisions
 * depend on what Add stored earlier.
 */
using Model;
using Model.velvaRo;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace BLL.velvaRo
{
    /// <summary>
    /// 领取次数限制业务
    /// </summary>
    public class EmpDKLimit
    {
        /// <summary>
        /// 判断当前是否已超时间领取
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static void ExistsDay(Model.velvaRo.EmpDKLimit model, int TType, int TimeVal, ref DateTime TimeNowVal, ref int iTimes)
        {
            // The year-2000 value means no earlier grant was found; the caller tests Year > 2000
            // to tell this apart from a real hit.
            TimeNowVal = new DateTime(2000, 1, 1);
            StringBuilder strSql = new StringBuilder();
            // TType 0 compares in calendar days and any other value compares in hours. DATEDIFF
            // counts boundaries crossed, so with TimeVal 0 and TType 0 only grants on the same
            // date as CheckTime match, plus any dated later.
            if (TType == 0)
            {
                // Style 120 cut to VARCHAR(16) returns "yyyy-mm-dd hh:mi", so the latest grant
                // time comes back without seconds.
                strSql.Append("SELECT CONVERT(VARCHAR(16), MAX(CheckTime),120) AS TimeNowVal FROM dbo.EmpDKLimit WHERE DATEDIFF(DAY,CheckTime,@CheckTime)<=@TimeVal AND EmpID=@EmpID and  Flag =1");
            }
            else
            {
                strSql.Append("SELECT CONVERT(VARCHAR(16), MAX(CheckTime),120) AS TimeNowVal FROM dbo.EmpDKLimit WHERE DATEDIFF(HOUR,CheckTime,@CheckTime)<=@TimeVal AND EmpID=@EmpID and  Flag =1");
            }

            SqlParameter[] parameters = {
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@EmpID", SqlDbType.Int,4),
                    new SqlParameter("@TimeVal", SqlDbType.Int,4)
			};
            parameters[0].Value = model.CheckTime;
            parameters[1].Value = model.EmpID;
            parameters[2].Value = TimeVal;
            object obj = DBUtility.DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // When the query yields null, the year-2000 value set above stays in place.
            if (obj != null)
            {
                TimeNowVal = Convert.ToDateTime(obj);
            }
            // Counts granted rows whose date part equals the date of model.CheckTime. This count
            // is independent of TType and TimeVal.
            var sqls = "select count(EmpID) from EmpDKLimit where CONVERT(VARCHAR(10), CheckTime,120)=@Day  AND EmpID=@EmpID  and  Flag =1";
            SqlParameter[] dayParameters = {
					new SqlParameter("@Day", SqlDbType.VarChar,10),
					new SqlParameter("@EmpID", SqlDbType.Int,4)
			};
            dayParameters[0].Value = model.CheckTime.ToString("yyyy-MM-dd");
            dayParameters[1].Value = model.EmpID;
            obj = DBUtility.DbHelperSQL.GetSingle(sqls, dayParameters);
            // For example, two Flag = 1 rows earlier today give iTimes = 2; the caller only tests
            // whether it is zero.
            iTimes = Convert.ToInt32(obj);
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static int Add(Model.velvaRo.EmpDKLimit model)
        {
            StringBuilder strSql = new StringBuilder();
            // The guard skips the insert when the same employee already has a row with exactly
            // this CheckTime, so a repeated identical event is stored once.
            strSql.Append("if not exists(select 8 from EmpDKLimit where EmpID=@EmpID and CheckTime=@CheckTime ) ");
            strSql.Append("begin ");
            strSql.Append("insert into EmpDKLimit(");
            strSql.Append("EmpID,Name,MachineID,CheckTime,Flag,ttsModContent,displayModContent,TType,TimeVal,TimeNowVal");
            strSql.Append(") values (");
            strSql.Append("@EmpID,@Name,@MachineID,@CheckTime,@Flag,@ttsModContent,@displayModContent,@TType,@TimeVal,@TimeNowVal");
            strSql.Append(") ");
            // The identity is selected only inside the begin/end block, so a skipped insert yields
            // no scalar.
            strSql.Append(";select @@IDENTITY ");
            strSql.Append("end ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@Name", SqlDbType.VarChar,100),
					new SqlParameter("@MachineID", SqlDbType.Int,4),					
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Bit,1),
				    new SqlParameter("@ttsModContent", SqlDbType.VarChar,200),
					new SqlParameter("@displayModContent", SqlDbType.VarChar,200),
                    new SqlParameter("@TType", SqlDbType.Int,4),
					new SqlParameter("@TimeVal", SqlDbType.Decimal,5),
					new SqlParameter("@TimeNowVal", SqlDbType.Decimal,5)};
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.Name;
            parameters[2].Value = model.MachineID;
            parameters[3].Value = model.CheckTime;
            parameters[4].Value = model.Flag;
            parameters[5].Value = model.ttsModContent;
            parameters[6].Value = model.displayModContent;
            parameters[7].Value = model.TType;
            parameters[8].Value = model.TimeVal;
            parameters[9].Value = model.TimeNowVal;            
            object obj = DBUtility.DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // Returns 0 when nothing was inserted and the new row's identity otherwise.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 刷脸领取是否可以通过
        /// </summary>
        /// <param name="mac"></param>
        public static void ValidFaceTimeLimit(Model.LTPCache mac, int TType, int TimeVal, EventInfo info, string body, ref EventBackInfo_E8 ret)
        {
            string kqh = "";
            string typeName = "";
            string empNO = "";
            string Name = "";
            DateTime chkTime = DateTime.Now;
            // Value 2 is the refusal default. Only the grant branches below set 1, and an
            // eventType other than 5 returns with nothing but this value set.
            ret.isOpenRelay = 2;
            if (info.eventType == 5)
            {
                // Any event carrying a data payload is refused outright, before the person is
                // looked up.
                if (info.data == null)
                {
                    if (info.personId == "STRANGERBABY" || string.IsNullOrEmpty(info.personId))
                    {
                        ret.ttsModContent = "陌生人，请勿刷脸";
                        ret.displayModContent = "陌生人，请勿刷脸";
                        ret.isOpenRelay = 2;
                        return;
                    }
                    bool isCollection = false;
                    // Fills kqh, typeName, empNO, Name and isCollection from the device cache and
                    // the person id; kqh stays empty when no employee is resolved.
                    EmpInfo.GetEmpByKaoqinhao(mac, info.personId, ref kqh, ref typeName, ref empNO, ref Name, ref isCollection);
                    if (isCollection)
                    {
                        ret.ttsModContent = "内部人员通道";
                        ret.displayModContent = "内部人员通道";
                        ret.isOpenRelay = 2;
                        return;
                    }
                    // Only a resolved employee gets a row written by Add; strangers, collection
                    // persons and unresolved ids are answered without one.
                    if (!string.IsNullOrEmpty(kqh))
                    {
                        int iTimes = 0;
                        var model = new Model.velvaRo.EmpDKLimit();
                        model.ID = 0;
                        model.Name = Name;
                        // kqh must be numeric, because int.Parse throws on anything else.
                        model.EmpID = int.Parse(kqh);
                        model.Flag = false;
                        model.MachineID = mac.ID;
                        model.CheckTime = chkTime;
                        model.TType = TType;
                        model.TimeVal = TimeVal;
                        // Only typeName values that begin with "HL" may pick up; everyone else
                        // falls to the external-person refusal.
                        if (typeName.StartsWith("HL"))//内部员工
                        {
                            DateTime TimeNowVal = default(DateTime);
                            ExistsDay(model, TType, TimeVal, ref TimeNowVal, ref iTimes);
                            // A year after 2000 means ExistsDay found a granted row inside the
                            // TType/TimeVal window.
                            if (TimeNowVal.Year > 2000)
                            {
                                double dayFor = 0;
                                if (TType == 0)
                                {
                                    dayFor = new TimeSpan(chkTime.Ticks - TimeNowVal.Ticks).TotalDays;
                                }
                                else
                                {
                                    dayFor = new TimeSpan(chkTime.Ticks - TimeNowVal.Ticks).TotalHours;
                                }
                                // The value that is stored and compared against 5 is the elapsed
                                // minutes since the latest grant. For example, a grant at 12:00
                                // and a scan at 12:03 give 3, which is refused, while 12:06 gives
                                // 6, which passes.
                                dayFor = new TimeSpan(chkTime.Ticks - TimeNowVal.Ticks).TotalMinutes;
                                model.TimeNowVal = Convert.ToDecimal(dayFor);
                                if (dayFor > 5)
                                {
                                    ret.isOpenRelay = 1;
                                    model.Flag = true;
                                    // A pass with no grant yet today shows the success text. If
                                    // today already has grants, the relay still opens and Flag is
                                    // set, and only the message changes to the over-claimed text.
                                    if (iTimes == 0)
                                    {
                                        // Each chained assignment puts the same text into the
                                        // stored row and into the device reply, so the log matches
                                        // what was shown.
                                        model.ttsModContent = ret.ttsModContent = string.Format("{0}领取成功", Name);
                                        model.displayModContent = ret.displayModContent = string.Format("{0}领取成功", Name);
                                    }
                                    else
                                    {
                                        model.ttsModContent = ret.ttsModContent = string.Format("{0}今日已超领", Name);
                                        model.displayModContent = ret.displayModContent = string.Format("{0}您今日已超领，请勿再领", Name);
                                    }
                                }
                                else
                                {
                                    // Flag stays false, so this refused attempt is excluded from
                                    // later ExistsDay lookups and counts.
                                    model.Flag = false; ret.isOpenRelay = 2;
                                    model.ttsModContent = ret.ttsModContent = string.Format("{0}今日已超领请勿多领", Name);
                                    model.displayModContent = ret.displayModContent = string.Format("{0}您今日已领取，请勿再领", Name);
                                }
                            }
                            else///第一次
                            {
                                // With no grant in the window, the pick-up is granted with a gap
                                // of 0.
                                model.ttsModContent = ret.ttsModContent = string.Format("{0}领取成功", Name);
                                model.displayModContent = ret.displayModContent = string.Format("{0}领取成功", Name);
                                model.TimeNowVal = 0;
                                ret.isOpenRelay = 1;
                                model.Flag = true;
                            }
                        }
                        else
                        {
                            model.ttsModContent = ret.ttsModContent = string.Format("外部人员,请勿领用");
                            model.displayModContent = ret.displayModContent = string.Format("外部人员,请勿领用");
                            model.TimeNowVal = 0;
                            model.Flag = false;
                            ret.isOpenRelay = 2;
                        }
                        // Writes the attempt whatever the outcome; Flag records whether it was
                        // granted.
                        Add(model);
                    }
                    else
                    {
                        ret.ttsModContent = "非法用户,禁止领用";
                        ret.displayModContent = "非法用户,禁止领用";
                        ret.isOpenRelay = 2;

                        // Logs the raw request body together with the machine serial for ids that
                        // did not resolve to an employee.
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.ignore.ToString(), string.Format("非法用户,禁止通行-callbackHealthFJM-{0}:{1}", mac.machine_sn, body));
                    }
                }
                else
                {
                    ret.ttsModContent = string.Format("无权限进出该厂区");
                    ret.displayModContent = "无权限进出该厂区";
                    ret.isOpenRelay = 2;
                }
            }
        }

    }
}
