/*
 * Reads and writes rows of t_carInOutBefore, each pairing an entry event (inID, lane, time) with
 * an exit event (outID) for one plate at one parking lot, plus fee, payment, URL and JSON fields.
 * Every statement puts the database prefix fixed in the constructor in front of the table name and
 * passes all values as SqlParameters to DbHelperSQL. Add inserts a full row and returns its
 * identity. Update and UpdateImage rewrite parts of an existing row. GetModel and GetLastModel map
 * one result row back into a model, or return null when nothing matches.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL.ElveDor
{
	/// <summary>
	/// 数据访问类:carInOutBefore
	/// </summary>
	public class carInOutBefore
	{
        /// <summary>
        /// Prefix placed before every table name; it adds nothing when no database name is given,
        /// so the unqualified table is used.
        /// </summary>
        private string ThisDBName = "";
        public carInOutBefore(string _ThisDBName) 
        {
            ThisDBName = _ThisDBName;
            // A name such as Park01 becomes "[Park01].dbo.", so the table resolves as
            // [Park01].dbo.t_carInOutBefore; a null or empty name is left as is and concatenates
            // to nothing.
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool ExistsInID(long inID)
		{
			StringBuilder strSql=new StringBuilder();
            // The prefix is concatenated into the SQL text, while the searched ID travels as a
            // parameter sent as Decimal although the argument is a long.
            strSql.Append("select count(1) from " + ThisDBName + "t_carInOutBefore");
			strSql.Append(" where inID=@inID");
			SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal)			};
			parameters[0].Value = inID;

			// The count query is handed to DbHelperSQL.Exists, whose result is returned unchanged;
			// a value with no matching row gives a count of 0.
			return DbHelperSQL.Exists(strSql.ToString(),parameters);
		}

        public bool ExistsOutID(long inID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + ThisDBName + "t_carInOutBefore");
            // Same count query as ExistsInID, but the inID argument is bound to @outID, so it is
            // compared with the exit ID column.
            strSql.Append(" where outID=@outID");
            SqlParameter[] parameters = {
					new SqlParameter("@outID", SqlDbType.Decimal)			};
            parameters[0].Value = inID;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int Add(Model.ElveDor.t_carInOutBefore model)
		{
			StringBuilder strSql=new StringBuilder();
            // Inserts all 22 columns in one batch; ID is not listed, and the appended select
            // @@IDENTITY makes the batch return the session's last identity value, which GetSingle
            // reads back.
            strSql.Append("insert into " + ThisDBName + "t_carInOutBefore(");
			strSql.Append("inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id,addtime1,addtime2)");
			strSql.Append(" values (");
			strSql.Append("@inID,@inLaneId,@inTime,@outID,@outLaneId,@outTime,@parkingId,@plateNumber,@token,@queryFeeUrl,@paySuccessUrl,@gateControlUrl,@queryFeeJson,@paySuccessJson,@gateControlJson,@totalFee,@payFee,@payTime,@order_id,@outer_order_id,@addtime1,@addtime2)");
            strSql.Append(";select @@IDENTITY");
			SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal),
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@inTime", SqlDbType.DateTime),
					new SqlParameter("@outID", SqlDbType.Decimal),
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@outTime", SqlDbType.DateTime),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50),
					new SqlParameter("@token", SqlDbType.VarChar,50),
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200),
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200),
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200),
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000),
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000),
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000),
                    new SqlParameter("@totalFee", SqlDbType.Decimal,5),
                    new SqlParameter("@payFee", SqlDbType.Decimal,5),
                    new SqlParameter("@payTime", SqlDbType.DateTime),
					new SqlParameter("@order_id", SqlDbType.VarChar,50),
					new SqlParameter("@outer_order_id", SqlDbType.VarChar,50),
                    new SqlParameter("@addtime1", SqlDbType.DateTime),
					new SqlParameter("@addtime2", SqlDbType.DateTime)
                    
				  };
            // Each index must match the position in the parameter array above; inserting a new
            // parameter in the middle of that array shifts every later index here.
            parameters[0].Value = model.inID;
            parameters[1].Value = model.inLaneId;
            parameters[2].Value = model.inTime;
            parameters[3].Value = model.outID;
            parameters[4].Value = model.outLaneId;
            parameters[5].Value = model.outTime;
            parameters[6].Value = model.parkingId;
            parameters[7].Value = model.plateNumber;
            parameters[8].Value = model.token;
            parameters[9].Value = model.queryFeeUrl;
            parameters[10].Value = model.paySuccessUrl;
            parameters[11].Value = model.gateControlUrl;
            parameters[12].Value = model.queryFeeJson;
            parameters[13].Value = model.paySuccessJson;
            parameters[14].Value = model.gateControlJson;
            parameters[15].Value = model.totalFee;
            parameters[16].Value = model.payFee;
            parameters[17].Value = model.payTime;
            parameters[18].Value = model.order_id;
            parameters[19].Value = model.outer_order_id;
            parameters[20].Value = model.addtime1;
            parameters[21].Value = model.addtime2;

			object obj = DbHelperSQL.GetSingle(strSql.ToString(),parameters);
			// A null scalar is reported as 0, so callers can treat 0 as no new ID.
			if (obj == null)
			{
				return 0;
			}
			else
			{
				// Convert.ToInt32 accepts the decimal identity, e.g. 1523 becomes 1523; a value
				// above int.MaxValue would throw OverflowException.
				return Convert.ToInt32(obj);
			}
		}
		/// <summary>
		/// 更新一条数据
		/// </summary>
		public bool Update(Model.ElveDor.t_carInOutBefore model)
		{
			StringBuilder strSql=new StringBuilder();
            // Rewrites the entry, exit, token, URL and JSON columns plus addtime2 of the row with
            // the given ID; totalFee, payFee, payTime, order_id, outer_order_id, addtime1 and
            // applayMF are left untouched, so payment data written elsewhere survives this call.
            strSql.Append("update " + ThisDBName + "t_carInOutBefore set ");
			strSql.Append("inID=@inID,");
			strSql.Append("inLaneId=@inLaneId,");
			strSql.Append("inTime=@inTime,");
			strSql.Append("outID=@outID,");
			strSql.Append("outLaneId=@outLaneId,");
			strSql.Append("outTime=@outTime,");
			strSql.Append("parkingId=@parkingId,");
			strSql.Append("plateNumber=@plateNumber,");
			strSql.Append("token=@token,");
			strSql.Append("queryFeeUrl=@queryFeeUrl,");
			strSql.Append("paySuccessUrl=@paySuccessUrl,");
			strSql.Append("gateControlUrl=@gateControlUrl,");
			strSql.Append("queryFeeJson=@queryFeeJson,");
			strSql.Append("paySuccessJson=@paySuccessJson,");
			strSql.Append("gateControlJson=@gateControlJson,");
			strSql.Append("addtime2=@addtime2");
			strSql.Append(" where ID=@ID");
			// @ID sits at index 15 and @addtime2 at 16, the reverse of their order in the SQL
			// text; parameters bind by name, so only the index pairing with the assignments below
			// has to stay consistent.
			SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal),
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@inTime", SqlDbType.DateTime),
					new SqlParameter("@outID", SqlDbType.Decimal),
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@outTime", SqlDbType.DateTime),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50),
					new SqlParameter("@token", SqlDbType.VarChar,50),
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200),
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200),
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200),
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000),
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000),
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000),
					new SqlParameter("@ID", SqlDbType.Int,4),
					new SqlParameter("@addtime2", SqlDbType.DateTime)};
			parameters[0].Value = model.inID;
			parameters[1].Value = model.inLaneId;
			parameters[2].Value = model.inTime;
			parameters[3].Value = model.outID;
			parameters[4].Value = model.outLaneId;
			parameters[5].Value = model.outTime;
			parameters[6].Value = model.parkingId;
			parameters[7].Value = model.plateNumber;
			parameters[8].Value = model.token;
			parameters[9].Value = model.queryFeeUrl;
			parameters[10].Value = model.paySuccessUrl;
			parameters[11].Value = model.gateControlUrl;
			parameters[12].Value = model.queryFeeJson;
			parameters[13].Value = model.paySuccessJson;
			parameters[14].Value = model.gateControlJson;
			parameters[15].Value = model.ID;
			parameters[16].Value = model.addtime2;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True when at least one row matched ID; an ID that does not exist gives 0 rows and
			// false.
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
        /// 更新图片
        /// </summary>
        public bool UpdateImage(Model.ElveDor.get_carInOutBeforePic model)
        {
            string sql = "";
            int rows = 0;
            // direction 0 writes the entry images and matches the row by inID; any other value
            // writes the exit images and matches by outID. Both branches also require parkingId to
            // match, so an ID from another lot updates nothing.
            if (model.direction == 0)
            {
                sql = " UPDATE " + ThisDBName + "t_carInOutBefore SET inImgUrl=@ImgUrl,inPlateImgUrl=@PlateImgUrl WHERE parkingId=@parkingId AND inID=@ID";
                SqlParameter[] sqlparame ={
                                             new SqlParameter("@ID",SqlDbType.Decimal),
                                             new SqlParameter("@parkingId",SqlDbType.VarChar,50),
                                             new SqlParameter("@ImgUrl",SqlDbType.VarChar,200),
                                             new SqlParameter("@PlateImgUrl",SqlDbType.VarChar,200)
                                            };
                sqlparame[0].Value = model.id;
                sqlparame[1].Value = model.parkingId;
                sqlparame[2].Value = model.imgUrl;
                sqlparame[3].Value = model.plateImgUrl;
                rows = DbHelperSQL.ExecuteSql(sql.ToString(), sqlparame);
            }
            else
            {
                sql = " UPDATE " + ThisDBName + "t_carInOutBefore SET outImgUrl=@ImgUrl,outPlateImgUrl=@PlateImgUrl WHERE parkingId=@parkingId AND outID=@ID";
                SqlParameter[] sqlparame ={
                                             new SqlParameter("@ID",SqlDbType.Decimal),
                                             new SqlParameter("@parkingId",SqlDbType.VarChar,50),
                                             new SqlParameter("@ImgUrl",SqlDbType.VarChar,200),
                                             new SqlParameter("@PlateImgUrl",SqlDbType.VarChar,200)
                                            };
                sqlparame[0].Value = model.id;
                sqlparame[1].Value = model.parkingId;
                sqlparame[2].Value = model.imgUrl;
                sqlparame[3].Value = model.plateImgUrl;
                rows = DbHelperSQL.ExecuteSql(sql.ToString(), sqlparame);
            }
            // If several rows match, all of them get the images; the result only says whether any
            // row changed.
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
		public Model.ElveDor.t_carInOutBefore GetModel(int ID)
		{
			StringBuilder strSql=new StringBuilder();
			// Reads one row by ID; top 1 caps the result even if ID were duplicated. addtime1 and
			// addtime2 are not selected, so they are never set here.
			strSql.Append("select  top 1 ID,inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id,applayMF from " + ThisDBName + "t_carInOutBefore ");
			strSql.Append(" where ID=@ID");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
			parameters[0].Value = ID;

			Model.ElveDor.t_carInOutBefore model=new Model.ElveDor.t_carInOutBefore();
			DataSet ds=DbHelperSQL.Query(strSql.ToString(),parameters);
			// No row means no record with that ID, and the method returns null rather than the
			// empty model created above.
			if(ds.Tables[0].Rows.Count>0)
			{
				// A NULL column comes back as DBNull, whose ToString is the empty string, so each
				// numeric or date field is parsed only when non-empty and otherwise keeps the
				// model's default value.
				if(ds.Tables[0].Rows[0]["ID"].ToString()!="")
				{
					model.ID=int.Parse(ds.Tables[0].Rows[0]["ID"].ToString());
				}
				if(ds.Tables[0].Rows[0]["inID"].ToString()!="")
				{
					model.inID=long.Parse(ds.Tables[0].Rows[0]["inID"].ToString());
				}
				// String columns are copied directly, so a NULL becomes "" rather than null.
				model.inLaneId=ds.Tables[0].Rows[0]["inLaneId"].ToString();
				if(ds.Tables[0].Rows[0]["inTime"].ToString()!="")
				{
					// DateTime.Parse reads the text produced by ToString in the current culture,
					// so both steps rely on the same culture settings.
					model.inTime=DateTime.Parse(ds.Tables[0].Rows[0]["inTime"].ToString());
				}
				if(ds.Tables[0].Rows[0]["outID"].ToString()!="")
				{
					model.outID=long.Parse(ds.Tables[0].Rows[0]["outID"].ToString());
				}
				model.outLaneId=ds.Tables[0].Rows[0]["outLaneId"].ToString();
				if(ds.Tables[0].Rows[0]["outTime"].ToString()!="")
				{
					model.outTime=DateTime.Parse(ds.Tables[0].Rows[0]["outTime"].ToString());
				}
				model.parkingId=ds.Tables[0].Rows[0]["parkingId"].ToString();
				model.plateNumber=ds.Tables[0].Rows[0]["plateNumber"].ToString();
				model.token=ds.Tables[0].Rows[0]["token"].ToString();
				model.queryFeeUrl=ds.Tables[0].Rows[0]["queryFeeUrl"].ToString();
				model.paySuccessUrl=ds.Tables[0].Rows[0]["paySuccessUrl"].ToString();
				model.gateControlUrl=ds.Tables[0].Rows[0]["gateControlUrl"].ToString();
				model.queryFeeJson=ds.Tables[0].Rows[0]["queryFeeJson"].ToString();
				model.paySuccessJson=ds.Tables[0].Rows[0]["paySuccessJson"].ToString();
				model.gateControlJson=ds.Tables[0].Rows[0]["gateControlJson"].ToString();
				if(ds.Tables[0].Rows[0]["totalFee"].ToString()!="")
				{
					model.totalFee=decimal.Parse(ds.Tables[0].Rows[0]["totalFee"].ToString());
				}
				if(ds.Tables[0].Rows[0]["payFee"].ToString()!="")
				{
					model.payFee=decimal.Parse(ds.Tables[0].Rows[0]["payFee"].ToString());
				}
				if(ds.Tables[0].Rows[0]["payTime"].ToString()!="")
				{
					model.payTime=DateTime.Parse(ds.Tables[0].Rows[0]["payTime"].ToString());
				}
				model.order_id=ds.Tables[0].Rows[0]["order_id"].ToString();
				model.outer_order_id=ds.Tables[0].Rows[0]["outer_order_id"].ToString();
				// applayMF is read here but never written by Add or Update in this class.
				model.applayMF=ds.Tables[0].Rows[0]["applayMF"].ToString();

				return model;
			}
			else
			{
				return null;
			}
		}


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.t_carInOutBefore GetLastModel(string parkingId, string plateNumber)
        {
            StringBuilder strSql = new StringBuilder();
            // Finds the most recent open entry for the plate at the lot: inID must be positive and
            // outID NULL or 0, with rows ordered newest inTime first. For example, entries at
            // 08:00 with outID 0 and 10:00 with outID NULL both qualify and the 10:00 one is
            // returned, while an entry with outID 77 is skipped.
            strSql.AppendFormat(@"select  top 1 ID,inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,
            paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id,applayMF FROM {0}t_carInOutBefore
            WHERE parkingId=@parkingId AND plateNumber=@plateNumber and inID>0 and isnull(outID,0)=0
            ORDER BY inTime desc ", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@parkingId", SqlDbType.VarChar, 50),
                    new SqlParameter("@plateNumber", SqlDbType.VarChar, 50)
            };
            parameters[0].Value = parkingId;
            parameters[1].Value = plateNumber;
            // The mapping below repeats GetModel field for field, with the same empty-string
            // checks for NULL columns; a change to one reader should be mirrored in the other.
            Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (ds.Tables[0].Rows[0]["ID"].ToString() != "")
                {
                    model.ID = int.Parse(ds.Tables[0].Rows[0]["ID"].ToString());
                }
                if (ds.Tables[0].Rows[0]["inID"].ToString() != "")
                {
                    model.inID = long.Parse(ds.Tables[0].Rows[0]["inID"].ToString());
                }
                model.inLaneId = ds.Tables[0].Rows[0]["inLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["inTime"].ToString() != "")
                {
                    model.inTime = DateTime.Parse(ds.Tables[0].Rows[0]["inTime"].ToString());
                }
                if (ds.Tables[0].Rows[0]["outID"].ToString() != "")
                {
                    model.outID = long.Parse(ds.Tables[0].Rows[0]["outID"].ToString());
                }
                model.outLaneId = ds.Tables[0].Rows[0]["outLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["outTime"].ToString() != "")
                {
                    model.outTime = DateTime.Parse(ds.Tables[0].Rows[0]["outTime"].ToString());
                }
                model.parkingId = ds.Tables[0].Rows[0]["parkingId"].ToString();
                model.plateNumber = ds.Tables[0].Rows[0]["plateNumber"].ToString();
                model.token = ds.Tables[0].Rows[0]["token"].ToString();
                model.queryFeeUrl = ds.Tables[0].Rows[0]["queryFeeUrl"].ToString();
                model.paySuccessUrl = ds.Tables[0].Rows[0]["paySuccessUrl"].ToString();
                model.gateControlUrl = ds.Tables[0].Rows[0]["gateControlUrl"].ToString();
                model.queryFeeJson = ds.Tables[0].Rows[0]["queryFeeJson"].ToString();
                model.paySuccessJson = ds.Tables[0].Rows[0]["paySuccessJson"].ToString();
                model.gateControlJson = ds.Tables[0].Rows[0]["gateControlJson"].ToString();
                if (ds.Tables[0].Rows[0]["totalFee"].ToString() != "")
                {
                    model.totalFee = decimal.Parse(ds.Tables[0].Rows[0]["totalFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payFee"].ToString() != "")
                {
                    model.payFee = decimal.Parse(ds.Tables[0].Rows[0]["payFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payTime"].ToString() != "")
                {
                    model.payTime = DateTime.Parse(ds.Tables[0].Rows[0]["payTime"].ToString());
                }
                model.order_id = ds.Tables[0].Rows[0]["order_id"].ToString();
                model.outer_order_id = ds.Tables[0].Rows[0]["outer_order_id"].ToString();
                model.applayMF = ds.Tables[0].Rows[0]["applayMF"].ToString();

                return model;
            }
            else
            {
                // A plate with no open entry at that lot yields null.
                return null;
            }
        }

	}
}
