/*
 * Reads and writes rows of the t_carInOutBefore table, which holds a vehicle's entry and exit
 * data, and keeps the per-day minute rows in tb_iocar_minfee in step with it. Every query puts the
 * ThisDBName prefix, set once in the constructor, in front of its table names, so one instance
 * works against one database. Add inserts a row only when no matching entry or exit ID already
 * exists. Update and UpdateMinfeeAgin split the stay between inTime and outTime into calendar
 * days, write the totals back to the main row, and then call Add(int, List) to replace that
 * record's per-day rows. The read methods turn result rows into model objects through RowToModel.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using DBUtility;

namespace DAL
{
    	/// <summary>
	/// 数据访问类:t_carInOutBefore
	/// </summary>
	public class t_carInOutBefore
	{
        /// <summary>
        /// Database prefix that goes in front of every table name. It is either empty or of the
        /// form "[name].dbo.", and only the constructor sets it.
        /// </summary>
        public string ThisDBName = "";

		/// <summary>
		/// With an empty or null name, the prefix stays empty or null and table names run
		/// unqualified in the connection's current database.
		/// </summary>
		public t_carInOutBefore(string _ThisDBName)
		{
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName)) 
            {
                // For example, a name of X becomes "[X].dbo.", so a query reads "from
                // [X].dbo.t_carInOutBefore".
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
		}
        #region BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int ID,string Sn)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + ThisDBName + "t_carInOutBefore");
            strSql.Append(" where ");
            // With ID 0, any row with this Sn counts as a match. With a positive ID, the row with
            // that ID is left out, so Exists(5, s) only finds other rows that use s.
            strSql.Append("( (ID != @ID and ID>0) OR @ID=0) and  Sn = @Sn ");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4),
			new SqlParameter("@Sn", SqlDbType.VarChar,36)			};
            parameters[0].Value = ID;
            parameters[1].Value = Sn;

            // Returns true when at least one matching row is counted.
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public void Add(Model.ElveDor.t_carInOutBefore model)
        {
            // Any failure is written to the log and not rethrown, so the caller cannot tell
            // whether the row was inserted or skipped.
            try
            {


                StringBuilder strSql = new StringBuilder();
                // The insert is skipped when a row already has the same positive inID and @outID
                // is null, or the same positive outID and @inID is null. When both IDs are given,
                // neither branch can match, so the insert always runs.
                strSql.AppendFormat("if not exists(select 8 from  {0}t_carInOutBefore where (inID=@inID and @inID>0 and @outID is null) or (outID=@outID and @outID>0  and @inID is null) ) ", ThisDBName);
                strSql.Append("begin ");
                strSql.Append("insert into " + ThisDBName + "t_carInOutBefore(");
                strSql.Append("outTime,parkingId,plateNumber,token,inImgUrl,inPlateImgUrl,outImgUrl,outPlateImgUrl,queryFeeUrl,paySuccessUrl,EmpID,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id,orderId_mitenix,Gonghao,addtime1,addtime2,cam_id_in,cam_id_out,ledVoicBeforeJson,ledVoicAfterJson,inIDStr,outIDStr,Name,inID,inLaneId,inTime,outID,outLaneId");
                strSql.Append(") values (");
                strSql.Append("@outTime,@parkingId,@plateNumber,@token,@inImgUrl,@inPlateImgUrl,@outImgUrl,@outPlateImgUrl,@queryFeeUrl,@paySuccessUrl,@EmpID,@gateControlUrl,@queryFeeJson,@paySuccessJson,@gateControlJson,@totalFee,@payFee,@payTime,@order_id,@outer_order_id,@orderId_mitenix,@Gonghao,@addtime1,@addtime2,@cam_id_in,@cam_id_out,@ledVoicBeforeJson,@ledVoicAfterJson,@inIDStr,@outIDStr,@Name,@inID,@inLaneId,@inTime,@outID,@outLaneId");
                strSql.Append(") ");
                strSql.Append(";select @@IDENTITY ");
                strSql.Append("end ");
                SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@outTime", SqlDbType.DateTime){Value = model.outTime},
					new SqlParameter("@parkingId", SqlDbType.VarChar,50){Value = model.parkingId},
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50){Value = model.plateNumber},
					new SqlParameter("@token", SqlDbType.VarChar,50){Value = model.token},
					new SqlParameter("@inImgUrl", SqlDbType.VarChar,200){Value = model.inImgUrl},
					new SqlParameter("@inPlateImgUrl", SqlDbType.VarChar,200){Value = model.inPlateImgUrl},
					new SqlParameter("@outImgUrl", SqlDbType.VarChar,200){Value = model.outImgUrl},
					new SqlParameter("@outPlateImgUrl", SqlDbType.VarChar,200){Value = model.outPlateImgUrl},
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200){Value = model.queryFeeUrl},
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200){Value = model.paySuccessUrl},
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200){Value = model.gateControlUrl},
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000){Value = model.queryFeeJson},
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000){Value = model.paySuccessJson},
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000){Value = model.gateControlJson},
					new SqlParameter("@totalFee", SqlDbType.Decimal,5){Value = model.totalFee},
					new SqlParameter("@payFee", SqlDbType.Decimal,5){Value = model.payFee},
					new SqlParameter("@payTime", SqlDbType.DateTime){Value = model.payTime},
					new SqlParameter("@order_id", SqlDbType.VarChar,50){Value = model.order_id},
					new SqlParameter("@outer_order_id", SqlDbType.VarChar,50){Value = model.outer_order_id},
					new SqlParameter("@orderId_mitenix", SqlDbType.VarChar,50){Value = model.orderId_mitenix},
					new SqlParameter("@Gonghao", SqlDbType.VarChar,50){Value = model.Gonghao},
					new SqlParameter("@addtime1", SqlDbType.DateTime){Value = model.addtime1},
					new SqlParameter("@addtime2", SqlDbType.DateTime){Value = model.addtime2},
					new SqlParameter("@cam_id_in", SqlDbType.VarChar,36){Value = model.cam_id_in},
					new SqlParameter("@cam_id_out", SqlDbType.VarChar,36){Value = model.cam_id_out},
					new SqlParameter("@ledVoicBeforeJson", SqlDbType.VarChar,2000){Value = model.ledVoicBeforeJson},
					new SqlParameter("@ledVoicAfterJson", SqlDbType.VarChar,2000){Value = model.ledVoicAfterJson},
					new SqlParameter("@inIDStr", SqlDbType.VarChar,36){Value = model.inIDStr},
					new SqlParameter("@outIDStr", SqlDbType.VarChar,36){Value = model.outIDStr},
					new SqlParameter("@Name", SqlDbType.VarChar,50){Value = model.Name},
					new SqlParameter("@inID", SqlDbType.Decimal,17){Value = model.inID},
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50){Value = model.inLaneId},
					new SqlParameter("@inTime", SqlDbType.DateTime){Value = model.inTime},
					new SqlParameter("@outID", SqlDbType.Decimal,17){Value = model.outID},
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50){Value = model.outLaneId}};

                // Runs the whole guarded batch as one command. When the guard finds a matching
                // row, nothing is inserted and no identity is selected.
                object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);


            }
            catch (Exception ex)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "写入进场前记录异常:" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public void Update(Model.ElveDor.t_carInOutBefore model)
        {

            // First builds the per-day minute rows and the two minute totals from inTime and
            // outTime. It then rewrites every column of the row with model.ID and, if that row
            // exists, replaces its tb_iocar_minfee rows through Add(int, List).
            try
            {
                List<Model.ElveDor.tb_iocar_minfee> list = new List<Model.ElveDor.tb_iocar_minfee>();
                decimal jflxmin = 0;
                decimal jfjrmin = 0;
                decimal minTotal = 0;
                // Times on or before this threshold are treated as unset and are not used for the
                // minute split.
                DateTime dtPT = new DateTime(2000, 1, 1);
                // Lifted comparisons on the nullable times return false when either value is null.
                // In that case, or when outTime is not after inTime, the list stays empty and both
                // totals stay 0, but the update below still runs.
                if (model.inTime>dtPT && model.outTime>dtPT && model.outTime>model.inTime)
                {

                
                Model.ElveDor.tb_iocar_minfee modelList = null;
                DateTime dt1;
                DateTime dt2;
                //跨天
                int days;
                DateTime dtNext;
                int j;
                    // Cuts both times back to midnight, so the day difference below counts
                    // calendar days rather than elapsed time.
                    dt1 = new DateTime(model.inTime.Value.Year, model.inTime.Value.Month, model.inTime.Value.Day);
                    dt2 = new DateTime(model.outTime.Value.Year, model.outTime.Value.Month, model.outTime.Value.Day);
                    TimeSpan sp = new TimeSpan(dt2.Ticks - dt1.Ticks);
                    // Both values are midnights, so TotalDays is a whole number. For example, an
                    // entry on one day and an exit two days later give 2, and the same day gives
                    // 0.
                    days = Convert.ToInt16(sp.TotalDays);
                    if (days >= 1)
                    {
                        // jflxmin is the whole stay in minutes, and jfjrmin is the minutes from
                        // midnight of the exit day up to outTime.
                        jflxmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                        jfjrmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - dt2.Ticks).TotalMinutes);
                        dtNext = new DateTime();
                        
                        // Builds days + 1 rows, one per calendar day. For example, entry at 22:00
                        // and exit at 01:30 two days later give days = 2 and rows of 119, 1440 and
                        // 90 minutes, while jflxmin is 1650 and jfjrmin is 90.
                        for (j = 0; j <= days; j++)
                        {
                            modelList = new Model.ElveDor.tb_iocar_minfee();
                            modelList.inTime = model.inTime.Value;
                            modelList.outTime = model.outTime.Value;
                            modelList.EmpID = model.EmpID;
                            modelList.RecID = model.ID;
                            modelList.plateNumber = model.plateNumber;
                            modelList.EveryDay = dt1.AddDays(j);
                            if (j == 0)
                            {
                                // The first day counts from inTime up to 23:59 of that day, so
                                // entry at 22:00 gives 119 minutes.
                                dtNext = DateTime.Parse(dt1.ToString("yyyy-MM-dd 23:59"));
                                minTotal = Convert.ToDecimal(new TimeSpan(dtNext.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                                modelList.minTotal = minTotal;
                            }
                            else if (j == days)
                            {
                                dtNext = DateTime.Parse(dt1.ToString("yyyy-MM-dd 00:00"));
                                // The last day counts from midnight of the exit day to outTime,
                                // the same value as jfjrmin.
                                minTotal = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - dt2.Ticks).TotalMinutes);
                                modelList.minTotal = minTotal;
                            }
                            else
                            {
                                // Every full day between the first and the last is counted as 1440
                                // minutes.
                                modelList.minTotal = 24 * 60;
                            }
                           list.Add(modelList);
                        }
                    }
                    else
                    {
                        // Entry and exit on the same calendar day give a single row holding the
                        // whole stay. jfjrmin is 0 because the stay does not cross midnight.
                        jflxmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                        jfjrmin = 0;

                        modelList = new Model.ElveDor.tb_iocar_minfee();
                        modelList.inTime = model.inTime.Value;
                        modelList.outTime = model.outTime.Value;
                        modelList.EmpID = model.EmpID;
                        modelList.RecID = model.ID;
                        modelList.plateNumber = model.plateNumber;
                        modelList.EveryDay = dt1;
                        modelList.minTotal = jflxmin;
                        list.Add(modelList);
                    }
                }

                // The statement overwrites every column from the model, so null or default fields
                // in the model replace the stored values. jflxmin and jfjrmin are written as 0
                // when the time guard above failed.
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("update {0}t_carInOutBefore set ", ThisDBName);
                strSql.Append(" outTime = @outTime , ");
                strSql.Append(" parkingId = @parkingId , ");
                strSql.Append(" plateNumber = @plateNumber , ");
                strSql.Append(" token = @token , ");
                strSql.Append(" inImgUrl = @inImgUrl , ");
                strSql.Append(" inPlateImgUrl = @inPlateImgUrl , ");
                strSql.Append(" outImgUrl = @outImgUrl , ");
                strSql.Append(" outPlateImgUrl = @outPlateImgUrl , ");
                strSql.Append(" queryFeeUrl = @queryFeeUrl , ");
                strSql.Append(" paySuccessUrl = @paySuccessUrl , ");
                strSql.Append(" EmpID = @EmpID , ");
                strSql.Append(" gateControlUrl = @gateControlUrl , ");
                strSql.Append(" queryFeeJson = @queryFeeJson , ");
                strSql.Append(" paySuccessJson = @paySuccessJson , ");
                strSql.Append(" gateControlJson = @gateControlJson , ");
                strSql.Append(" totalFee = @totalFee , ");
                strSql.Append(" payFee = @payFee , ");
                strSql.Append(" payTime = @payTime , ");
                strSql.Append(" order_id = @order_id , ");
                strSql.Append(" outer_order_id = @outer_order_id , ");
                strSql.Append(" orderId_mitenix = @orderId_mitenix , ");
                strSql.Append(" Gonghao = @Gonghao , ");
                strSql.Append(" addtime1 = @addtime1 , ");
                strSql.Append(" addtime2 = @addtime2 , ");
                strSql.Append(" cam_id_in = @cam_id_in , ");
                strSql.Append(" cam_id_out = @cam_id_out , ");
                strSql.Append(" ledVoicBeforeJson = @ledVoicBeforeJson , ");
                strSql.Append(" ledVoicAfterJson = @ledVoicAfterJson , ");
                strSql.Append(" inIDStr = @inIDStr , ");
                strSql.Append(" outIDStr = @outIDStr , ");
                strSql.Append(" Name = @Name , ");
                strSql.Append(" inID = @inID , ");
                strSql.Append(" inLaneId = @inLaneId , ");
                strSql.Append(" inTime = @inTime , ");
                strSql.Append(" outID = @outID , ");
                strSql.Append(" outLaneId = @outLaneId,  ");
                strSql.Append(" jflxmin = @jflxmin,  ");
                strSql.Append(" jfjrmin = @jfjrmin  ");
                strSql.Append(" where ID=@ID ");
                SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@outTime", SqlDbType.DateTime){Value = model.outTime},
					new SqlParameter("@parkingId", SqlDbType.VarChar,50){Value = model.parkingId},
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50){Value = model.plateNumber},
					new SqlParameter("@token", SqlDbType.VarChar,50){Value = model.token},
					new SqlParameter("@inImgUrl", SqlDbType.VarChar,200){Value = model.inImgUrl},
					new SqlParameter("@inPlateImgUrl", SqlDbType.VarChar,200){Value = model.inPlateImgUrl},
					new SqlParameter("@outImgUrl", SqlDbType.VarChar,200){Value = model.outImgUrl},
					new SqlParameter("@outPlateImgUrl", SqlDbType.VarChar,200){Value = model.outPlateImgUrl},
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200){Value = model.queryFeeUrl},
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200){Value = model.paySuccessUrl},
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200){Value = model.gateControlUrl},
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000){Value = model.queryFeeJson},
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000){Value = model.paySuccessJson},
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000){Value = model.gateControlJson},
					new SqlParameter("@totalFee", SqlDbType.Decimal,5){Value = model.totalFee},
					new SqlParameter("@payFee", SqlDbType.Decimal,5){Value = model.payFee},
					new SqlParameter("@payTime", SqlDbType.DateTime){Value = model.payTime},
					new SqlParameter("@order_id", SqlDbType.VarChar,50){Value = model.order_id},
					new SqlParameter("@outer_order_id", SqlDbType.VarChar,50){Value = model.outer_order_id},
					new SqlParameter("@orderId_mitenix", SqlDbType.VarChar,50){Value = model.orderId_mitenix},
					new SqlParameter("@Gonghao", SqlDbType.VarChar,50){Value = model.Gonghao},
					new SqlParameter("@addtime1", SqlDbType.DateTime){Value = model.addtime1},
					new SqlParameter("@addtime2", SqlDbType.DateTime){Value = model.addtime2},
					new SqlParameter("@cam_id_in", SqlDbType.VarChar,36){Value = model.cam_id_in},
					new SqlParameter("@cam_id_out", SqlDbType.VarChar,36){Value = model.cam_id_out},
					new SqlParameter("@ledVoicBeforeJson", SqlDbType.VarChar,2000){Value = model.ledVoicBeforeJson},
					new SqlParameter("@ledVoicAfterJson", SqlDbType.VarChar,2000){Value = model.ledVoicAfterJson},
					new SqlParameter("@inIDStr", SqlDbType.VarChar,36){Value = model.inIDStr},
					new SqlParameter("@outIDStr", SqlDbType.VarChar,36){Value = model.outIDStr},
					new SqlParameter("@Name", SqlDbType.VarChar,50){Value = model.Name},
					new SqlParameter("@inID", SqlDbType.Decimal,17){Value = model.inID},
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50){Value = model.inLaneId},
					new SqlParameter("@inTime", SqlDbType.DateTime){Value = model.inTime},
					new SqlParameter("@outID", SqlDbType.Decimal,17){Value = model.outID},
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50){Value = model.outLaneId},
					new SqlParameter("@jflxmin", SqlDbType.Decimal,18){Value = jflxmin},
					new SqlParameter("@jfjrmin", SqlDbType.Decimal,18){Value = jfjrmin}};
                // Number of rows changed. It is 0 when no row has model.ID.
                int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);

                // The per-day rows are replaced only when the main row existed and the stay
                // produced at least one day. An invalid time range leaves the old per-day rows in
                // place.
                if (rows > 0 && list.Count > 0)
                {
                    Add(model.ID,list);
                }

            }
            catch (Exception ex)
            {
                // Also catches the exception that Add(int, List) rethrows, logs it and swallows
                // it, so Update never throws.
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "写入出场前记录异常:" + ex.Message + ex.StackTrace);
             
            }
        }

        /// <summary>
        /// Replaces all tb_iocar_minfee rows of one record. It queues a delete by RecID and then
        /// one insert per list item, and hands the whole queue to DbHelperSQL in that order. An
        /// empty list leaves only the delete, which clears the record's rows.
        /// </summary>
        public void Add(int RecID, List<Model.ElveDor.tb_iocar_minfee> list)
        {
            try
            {
              
               
                    DBUtility.CommandInfo cmdInfo = new DBUtility.CommandInfo();
                    List<DBUtility.CommandInfo> listSql = new List<DBUtility.CommandInfo>();
                    // The delete goes first in the queue so that running the method again replaces
                    // the rows rather than adding duplicates beside them.
                    string sql = string.Format("delete from  {0}tb_iocar_minfee where RecID=@RecID; ", ThisDBName);
                    SqlParameter[] parameters = { new SqlParameter("@RecID", SqlDbType.Int, 4) };
                    parameters[0].Value = RecID;
                    cmdInfo.CommandText = sql;
                    cmdInfo.Parameters = parameters;

                    listSql.Add(cmdInfo);  
               

                // One insert text is shared by every queued command. Only the parameter values
                // differ between items.
                sql = string.Format("insert into {0}tb_iocar_minfee(RecID,EmpID,plateNumber,inTime,outTime,EveryDay,minTotal) values (@RecID,@EmpID,@plateNumber,@inTime,@outTime,@EveryDay,@minTotal)", ThisDBName);

                foreach (Model.ElveDor.tb_iocar_minfee model in list)
                {
                    cmdInfo = new DBUtility.CommandInfo();
                    // Each command needs its own parameter array, because ADO.NET does not let one
                    // SqlParameter belong to two commands' collections at once.
                    SqlParameter[] param ={ 
					new SqlParameter("@RecID", SqlDbType.Int,4), 
					new SqlParameter("@EmpID", SqlDbType.Int,4),	
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50),
                    new SqlParameter("@inTime", SqlDbType.DateTime),  
                    new SqlParameter("@outTime", SqlDbType.DateTime), 												
					new SqlParameter("@EveryDay", SqlDbType.DateTime),  
					new SqlParameter("@minTotal", SqlDbType.Decimal,5) 
                                          }; 
				// The inserted RecID comes from each item, not from the method argument. Both
				// callers set item.RecID to the same model.ID that they pass in.
				param[0].Value = model.RecID;
                    param[1].Value = model.EmpID;
                    param[2].Value = model.plateNumber;
                    param[3].Value = model.inTime;
                    param[4].Value = model.outTime;
				param[5].Value = model.EveryDay;
				param[6].Value = model.minTotal;

                    cmdInfo.CommandText = sql;
                    cmdInfo.Parameters = param;

                    listSql.Add(cmdInfo);  
                }
                // Runs the delete and all inserts as one batched call, in the order they were
                // queued.
                DBUtility.DbHelperSQL.ExecuteSqlTranWithIndentity(listSql);  
            }
            catch (Exception ex)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "写入出场前计费表记录异常:" + ex.Message + ex.StackTrace);
                // Logs the failure and then rethrows it. Update and UpdateMinfeeAgin catch it and
                // only log it.
                throw ex;
            }
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public void UpdateMinfeeAgin(Model.ElveDor.t_carInOutBefore model)
        {

            // Recomputes the minute split the same way Update does. It writes only jflxmin and
            // jfjrmin to the main row and then replaces the record's per-day rows, leaving every
            // other column untouched.
            try
            {
                List<Model.ElveDor.tb_iocar_minfee> list = new List<Model.ElveDor.tb_iocar_minfee>();
                decimal jflxmin = 0;
                decimal jfjrmin = 0;
                decimal minTotal = 0;
                DateTime dtPT = new DateTime(2000, 1, 1);
                // The same guard as in Update applies: null, too early, or reversed times leave
                // the list empty and both totals at 0.
                if (model.inTime > dtPT && model.outTime > dtPT && model.outTime > model.inTime)
                {
                    
                
                Model.ElveDor.tb_iocar_minfee modelList = null;
                DateTime dt1;
                DateTime dt2;
                //跨天
                int days;
                DateTime dtNext;
                int j;
                    dt1 = new DateTime(model.inTime.Value.Year, model.inTime.Value.Month, model.inTime.Value.Day);
                    dt2 = new DateTime(model.outTime.Value.Year, model.outTime.Value.Month, model.outTime.Value.Day);
                    TimeSpan sp = new TimeSpan(dt2.Ticks - dt1.Ticks);
                    // The calendar-day count and the per-day rows below follow exactly the same
                    // rules and worked numbers as in Update.
                    days = Convert.ToInt16(sp.TotalDays);
                    if (days >= 1)
                    {
                        jflxmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                        jfjrmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - dt2.Ticks).TotalMinutes);
                        dtNext = new DateTime();
                        
                        for (j = 0; j <= days; j++)
                        {
                            modelList = new Model.ElveDor.tb_iocar_minfee();
                            modelList.inTime = model.inTime.Value;
                            modelList.outTime = model.outTime.Value;
                            modelList.EmpID = model.EmpID;
                            modelList.RecID = model.ID;
                            modelList.plateNumber = model.plateNumber;
                            modelList.EveryDay = dt1.AddDays(j);
                            if (j == 0)
                            {
                                dtNext = DateTime.Parse(dt1.ToString("yyyy-MM-dd 23:59"));
                                minTotal = Convert.ToDecimal(new TimeSpan(dtNext.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                                modelList.minTotal = minTotal;
                            }
                            else if (j == days)
                            {
                                dtNext = DateTime.Parse(dt1.ToString("yyyy-MM-dd 00:00"));
                                minTotal = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - dt2.Ticks).TotalMinutes);
                                modelList.minTotal = minTotal;
                            }
                            else
                            {
                                modelList.minTotal = 24 * 60;
                            }
                           list.Add(modelList);
                        }
                    }
                    else
                    {
                        jflxmin = Convert.ToDecimal(new TimeSpan(model.outTime.Value.Ticks - model.inTime.Value.Ticks).TotalMinutes);
                        jfjrmin = 0;

                        modelList = new Model.ElveDor.tb_iocar_minfee();
                        modelList.inTime = model.inTime.Value;
                        modelList.outTime = model.outTime.Value;
                        modelList.EmpID = model.EmpID;
                        modelList.RecID = model.ID;
                        modelList.plateNumber = model.plateNumber;
                        modelList.EveryDay = dt1;
                        modelList.minTotal = jflxmin;
                        list.Add(modelList);
                    }
                }

                // Only the two minute totals are updated. They are set to 0 when the guard above
                // failed.
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("update {0}t_carInOutBefore set ", ThisDBName);
                strSql.Append(" jflxmin = @jflxmin,  ");
                strSql.Append(" jfjrmin = @jfjrmin  ");
                strSql.Append(" where ID=@ID ");
                SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@jflxmin", SqlDbType.Decimal,18){Value = jflxmin},
					new SqlParameter("@jfjrmin", SqlDbType.Decimal,18){Value = jfjrmin}};
                int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);

                // As in Update, the per-day rows are replaced only when the row with model.ID
                // exists and the list is not empty.
                if (rows > 0 && list.Count > 0)
                {
                    Add(model.ID, list);
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including the one rethrown by Add(int, List), are logged and not
                // passed on.
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "写入出场前记录异常:" + ex.Message + ex.StackTrace);

            }
        }

        

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int ID)
        {

            // Deletes by primary key. It does not touch the record's tb_iocar_minfee rows.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + ThisDBName + "t_carInOutBefore ");
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;


            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // True when a row with that ID was removed, false when none existed.
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 批量删除数据
        /// </summary>
        public bool DeleteList(string IDlist)
        {
            // Turns a comma-separated ID string into one integer parameter per entry and deletes
            // all of them in a single statement.
            List<string> idNames = new List<string>();
            List<SqlParameter> idParameters = new List<SqlParameter>();
            // A null list becomes an empty string, which splits into one empty entry. That entry
            // fails to parse, so the method returns false without running anything. The same
            // happens with a trailing comma or any non-numeric entry.
            foreach (string idText in (IDlist ?? "").Split(','))
            {
                int id;
                if (!int.TryParse(idText.Trim(), out id))
                {
                    return false;
                }
                // Parameter names follow their position. For example, "3, 7" gives @ID0 = 3 and
                // @ID1 = 7, and spaces around the entries are trimmed away.
                string idName = "@ID" + idParameters.Count;
                idNames.Add(idName);
                idParameters.Add(new SqlParameter(idName, SqlDbType.Int, 4) { Value = id });
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + ThisDBName + "t_carInOutBefore ");
            // For the example above, this produces "where ID in (@ID0,@ID1)". It returns true if
            // at least one of the listed rows was deleted.
            strSql.Append(" where ID in (" + string.Join(",", idNames) + ")  ");
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), idParameters.ToArray());
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.t_carInOutBefore GetLastModel(string plateNumber)
        {

            // Finds the newest row for a plate by numbering that plate's rows from the highest ID
            // down and keeping number 1. It returns null when the plate has no rows.
            StringBuilder strSql = new StringBuilder();
            // Uses "dbo." when no database prefix is set. The extra column n from select * is
            // ignored by RowToModel, which reads only named columns.
            strSql.Append(@"SELECT * FROM (
            SELECT ROW_NUMBER()OVER(PARTITION BY plateNumber ORDER BY ID desc) AS n,* FROM " + (string.IsNullOrEmpty(ThisDBName) ? "dbo." : ThisDBName) + @"t_carInOutBefore WHERE plateNumber=@plateNumber
            ) t WHERE t.n=1 ");
            SqlParameter[] parameters = {
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50)			};
            parameters[0].Value = plateNumber;

            Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Only the first row is used. The filter on n = 1 already limits the result to one
                // row for the plate.
                return RowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                return null;
            }
        }





        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.t_carInOutBefore GetModel(int ID)
        {

            // The column list must include every column that RowToModel reads, applayMF among
            // them. The DataRow indexer throws for a column that is missing from the result.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ID, outTime, parkingId, plateNumber, token, inImgUrl, inPlateImgUrl, outImgUrl, outPlateImgUrl, queryFeeUrl, paySuccessUrl, EmpID, gateControlUrl, queryFeeJson, paySuccessJson, gateControlJson, totalFee, payFee, payTime, order_id, outer_order_id, orderId_mitenix, Gonghao, addtime1, addtime2, cam_id_in,cam_id_out, ledVoicBeforeJson, ledVoicAfterJson, inIDStr, outIDStr, Name, inID, inLaneId, inTime, outID, outLaneId,applayMF  ");
            strSql.Append("  from " + ThisDBName + "t_carInOutBefore ");
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
            // Returns the mapped row, or null when no row has this ID.
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return RowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.t_carInOutBefore RowToModel(DataRow dr)
        {
            // Copies one result row into a new model. A DBNull column turns into an empty string
            // through ToString, so text fields become "" and the checked numeric and date fields
            // keep their defaults.
            Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            if (dr["outTime"].ToString() != "")
            {
                // Dates and decimals go through a string round-trip, so both the formatting and
                // the parsing follow the current culture.
                model.outTime = DateTime.Parse(dr["outTime"].ToString());
            }
            model.parkingId = dr["parkingId"].ToString();
            model.plateNumber = dr["plateNumber"].ToString();
            model.token = dr["token"].ToString();
            model.inImgUrl = dr["inImgUrl"].ToString();
            model.inPlateImgUrl = dr["inPlateImgUrl"].ToString();
            model.outImgUrl = dr["outImgUrl"].ToString();
            model.outPlateImgUrl = dr["outPlateImgUrl"].ToString();
            model.queryFeeUrl = dr["queryFeeUrl"].ToString();
            model.paySuccessUrl = dr["paySuccessUrl"].ToString();
            if (dr["EmpID"].ToString() != "")
            {
                model.EmpID = int.Parse(dr["EmpID"].ToString());
            }
            model.gateControlUrl = dr["gateControlUrl"].ToString();
            model.queryFeeJson = dr["queryFeeJson"].ToString();
            model.paySuccessJson = dr["paySuccessJson"].ToString();
            model.gateControlJson = dr["gateControlJson"].ToString();
            if (dr["totalFee"].ToString() != "")
            {
                model.totalFee = decimal.Parse(dr["totalFee"].ToString());
            }
            if (dr["payFee"].ToString() != "")
            {
                model.payFee = decimal.Parse(dr["payFee"].ToString());
            }
            if (dr["payTime"].ToString() != "")
            {
                model.payTime = DateTime.Parse(dr["payTime"].ToString());
            }
            model.order_id = dr["order_id"].ToString();
            model.outer_order_id = dr["outer_order_id"].ToString();
            model.orderId_mitenix = dr["orderId_mitenix"].ToString();
            model.Gonghao = dr["Gonghao"].ToString();
            if (dr["addtime1"].ToString() != "")
            {
                model.addtime1 = DateTime.Parse(dr["addtime1"].ToString());
            }
            if (dr["addtime2"].ToString() != "")
            {
                model.addtime2 = DateTime.Parse(dr["addtime2"].ToString());
            }
            model.cam_id_in = dr["cam_id_in"].ToString();
            model.cam_id_out = dr["cam_id_out"].ToString();
            model.ledVoicBeforeJson = dr["ledVoicBeforeJson"].ToString();
            model.ledVoicAfterJson = dr["ledVoicAfterJson"].ToString();
            model.inIDStr = dr["inIDStr"].ToString();
            model.outIDStr = dr["outIDStr"].ToString();
            model.Name = dr["Name"].ToString();
            if (dr["inID"].ToString() != "")
            {
                model.inID = decimal.Parse(dr["inID"].ToString());
            }
            model.inLaneId = dr["inLaneId"].ToString();
            if (dr["inTime"].ToString() != "")
            {
                model.inTime = DateTime.Parse(dr["inTime"].ToString());
            }
            if (dr["outID"].ToString() != "")
            {
                model.outID = decimal.Parse(dr["outID"].ToString());
            }
            model.outLaneId = dr["outLaneId"].ToString();
           
            // applayMF is read here but is not written by Add or Update, so it keeps whatever
            // value the database holds.
            model.applayMF = dr["applayMF"].ToString();
             
            return model;
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            // Returns every column of t_carInOutBefore, optionally filtered by a raw where clause.
            // The table name is used without the ThisDBName prefix, so it resolves in the
            // connection's default database.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM t_carInOutBefore ");
            // strWhere must not be null, because Trim is called on it. An empty or all-space value
            // returns every row.
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }

        #endregion  BasicMethod
    }
}
