/*
 * Maintains rows of TK_MacCmd by composing SQL and passing typed parameters to DbHelperSQL. Each
 * row ties an EmpID and a MacID to a CommandNum and CommandName, together with creator fields, an
 * OperTime and an integer OperSing. AddOrUpdate treats the EmpID, MacID and CommandNum triple as
 * the key, while Update, Delete and GetModel address rows by ID. The Update overload that takes an
 * ID string resets the operation columns for a batch and stamps the server time. It and DeleteList
 * share BuildIdParams, which converts a comma-separated ID string into numbered int parameters.
 * The constructor's prefix qualifies the table name with a database.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using DBUtility;//Please add references
namespace DAL
{
	/// <summary>
	/// 数据访问类:TK_MacCmd
	/// </summary>
	public class TK_MacCmd
	{
        /// <summary>
        /// A non-empty name becomes "[name].dbo." and is placed in front of TK_MacCmd. A null or
        /// empty name leaves table references unqualified, so they resolve in the connection's
        /// current database.
        /// </summary>
        public TK_MacCmd(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
        }
        /// <summary>
        /// Initialized to "" before the constructor body runs. It is only replaced when a non-empty
        /// name is given.
        /// </summary>
        private string ThisDBName = "";
		/// <summary>
        /// 增加或者更新
		/// </summary>
        public bool AddOrUpdate(Model.TK_MacCmd model)
		{
			StringBuilder strSql=new StringBuilder();
			// The existence test and the branch that follows run as one batch. The triple EmpID,
			// MacID and CommandNum decides between insert and update, so calling twice with the
			// same triple updates the first row instead of adding a second.
			strSql.Append("IF NOT EXISTS (SELECT * FROM " + ThisDBName + "TK_MacCmd WHERE EmpID=@EmpID AND  MacID=@MacID AND  CommandNum=@CommandNum) ");
            strSql.Append("begin ");
			strSql.Append("insert into " + ThisDBName + "TK_MacCmd(");
			strSql.Append("Remark,CreaterName,EmpID,MacID,CommandNum,CommandName,CreaterID,CreaterTime,OperSing");
			strSql.Append(") values (");
			strSql.Append("@Remark,@CreaterName,@EmpID,@MacID,@CommandNum,@CommandName,@CreaterID,@CreaterTime,@OperSing");
			strSql.Append(") ");
			// The identity select sits inside the insert branch, so it only produces a value when
			// a row was inserted. This method does not read it.
			strSql.Append(";select @@IDENTITY; ");
            strSql.Append("end ");
            strSql.Append("else ");
            strSql.Append("begin ");
            strSql.Append("update " + ThisDBName + "TK_MacCmd set ");
            strSql.Append(" Remark = @Remark , ");
            strSql.Append(" CreaterName = @CreaterName , ");
            strSql.Append(" EmpID = @EmpID , ");
            strSql.Append(" MacID = @MacID , ");
            strSql.Append(" CommandNum = @CommandNum , ");
            strSql.Append(" CommandName = @CommandName , ");
            strSql.Append(" CreaterID = @CreaterID , ");
            strSql.Append(" CreaterTime = @CreaterTime , ");
            strSql.Append(" OperSing = @OperSing  ");
            // The update branch rewrites every row that matches the triple, not just one ID.
            // Neither branch writes OperTime, so an update keeps the existing value and an insert
            // leaves it to the column's default.
            strSql.Append(" where EmpID=@EmpID AND  MacID=@MacID AND  CommandNum=@CommandNum ");
            strSql.Append("end ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@Remark", SqlDbType.VarChar,100){Value = model.Remark},
					new SqlParameter("@CreaterName", SqlDbType.VarChar,50){Value = model.CreaterName},
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@MacID", SqlDbType.Int,4){Value = model.MacID},
					new SqlParameter("@CommandNum", SqlDbType.VarChar,10){Value = model.CommandNum},
					new SqlParameter("@CommandName", SqlDbType.VarChar,50){Value = model.CommandName},
					new SqlParameter("@CreaterID", SqlDbType.Int,4){Value = model.CreaterID},
					new SqlParameter("@CreaterTime", SqlDbType.DateTime){Value = model.CreaterTime},
					new SqlParameter("@OperSing", SqlDbType.Int,4){Value = model.OperSing}};
			// Success is judged only by the helper returning a count greater than zero, whichever
			// branch ran.
			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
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
		/// 增加一条数据
		/// </summary>
		public int  Add(Model.TK_MacCmd model)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into " + ThisDBName + "TK_MacCmd(");
			// Unlike AddOrUpdate, this insert also writes OperTime and always adds a new row, even
			// if the same EmpID, MacID and CommandNum already exist.
			strSql.Append("Remark,CreaterName,EmpID,MacID,CommandNum,CommandName,CreaterID,CreaterTime,OperTime,OperSing");
			strSql.Append(") values (");
			strSql.Append("@Remark,@CreaterName,@EmpID,@MacID,@CommandNum,@CommandName,@CreaterID,@CreaterTime,@OperTime,@OperSing");
			strSql.Append(") ");
			strSql.Append(";select @@IDENTITY");
			SqlParameter[] parameters = {
					new SqlParameter("@Remark", SqlDbType.VarChar,100),
					new SqlParameter("@CreaterName", SqlDbType.VarChar,50),
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@MacID", SqlDbType.Int,4),
					new SqlParameter("@CommandNum", SqlDbType.VarChar,10),
					new SqlParameter("@CommandName", SqlDbType.VarChar,50),
					new SqlParameter("@CreaterID", SqlDbType.Int,4),
					new SqlParameter("@CreaterTime", SqlDbType.DateTime),
					new SqlParameter("@OperTime", SqlDbType.DateTime),
					new SqlParameter("@OperSing", SqlDbType.Int,4)};
			parameters[0].Value = model.Remark;
			parameters[1].Value = model.CreaterName;
			parameters[2].Value = model.EmpID;
			parameters[3].Value = model.MacID;
			parameters[4].Value = model.CommandNum;
			parameters[5].Value = model.CommandName;
			parameters[6].Value = model.CreaterID;
			parameters[7].Value = model.CreaterTime;
			parameters[8].Value = model.OperTime;
			parameters[9].Value = model.OperSing;

			// GetSingle returns the new identity from the trailing select. A null result maps to 0
			// below, so 0 signals that no ID came back.
			object obj = DbHelperSQL.GetSingle(strSql.ToString(),parameters);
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
		/// 更新一条数据
		/// </summary>
		public bool Update(Model.TK_MacCmd model)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update " + ThisDBName + "TK_MacCmd set ");
			strSql.Append(" Remark = @Remark , ");
			strSql.Append(" CreaterName = @CreaterName , ");
			strSql.Append(" EmpID = @EmpID , ");
			strSql.Append(" MacID = @MacID , ");
			strSql.Append(" CommandNum = @CommandNum , ");
			strSql.Append(" CommandName = @CommandName , ");
			strSql.Append(" CreaterID = @CreaterID , ");
			strSql.Append(" CreaterTime = @CreaterTime , ");
			strSql.Append(" OperTime = @OperTime , ");
			strSql.Append(" OperSing = @OperSing  ");
			// Every column except ID is overwritten from the model, so fields left at their
			// defaults replace stored values.
			strSql.Append(" where ID=@ID ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@Remark", SqlDbType.VarChar,100){Value = model.Remark},
					new SqlParameter("@CreaterName", SqlDbType.VarChar,50){Value = model.CreaterName},
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@MacID", SqlDbType.Int,4){Value = model.MacID},
					new SqlParameter("@CommandNum", SqlDbType.VarChar,10){Value = model.CommandNum},
					new SqlParameter("@CommandName", SqlDbType.VarChar,50){Value = model.CommandName},
					new SqlParameter("@CreaterID", SqlDbType.Int,4){Value = model.CreaterID},
					new SqlParameter("@CreaterTime", SqlDbType.DateTime){Value = model.CreaterTime},
					new SqlParameter("@OperTime", SqlDbType.DateTime){Value = model.OperTime},
					new SqlParameter("@OperSing", SqlDbType.Int,4){Value = model.OperSing}};

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// False means no row had model.ID.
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
        /// 更新下发人员名字
        /// </summary>
        /// <param name="IDS"></param>
        /// <param name="CreaterID"></param>
        /// <param name="CreaterName"></param>
        /// <returns></returns>
        public bool Update(string IDS, int CreaterID, string CreaterName)
        {
            // The ID parameters are built first, so their names start at @IDItem0. The two named
            // parameters are appended afterwards and cannot clash with them.
            List<SqlParameter> paramList = new List<SqlParameter>();
            string idNames = BuildIdParams(IDS, paramList);
            if (paramList.Count == 0)
            {
                // An ID string with no parsable integer returns false without touching the
                // database.
                return false;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + ThisDBName + "TK_MacCmd set ");
            strSql.Append(" CreaterName = @CreaterName , ");
            strSql.Append(" CreaterID = @CreaterID , ");
            // getdate() stamps the database server's clock, not the calling machine's clock, for
            // every row in the batch.
            strSql.Append(" CreaterTime = getdate() , ");
            // OperTime, OperSing and remark are cleared, which returns each listed row to the same
            // state as a freshly issued command with no recorded operation.
            strSql.Append(" OperTime =null , ");
            strSql.Append(" OperSing = 0 , ");
            strSql.Append(" remark = ''  ");
            // idNames holds only generated parameter names, such as "@IDItem0,@IDItem1", so the IN
            // list carries no raw input.
            strSql.AppendFormat(" where ID in({0})  ", idNames);
            paramList.Add(new SqlParameter("@CreaterName", SqlDbType.VarChar,50){Value = CreaterName});
            paramList.Add(new SqlParameter("@CreaterID", SqlDbType.Int,4){Value = CreaterID});

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), paramList.ToArray());
            // True when at least one listed ID matched. IDs that do not exist are silently
            // ignored.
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
		/// 删除一条数据
		/// </summary>
		public bool Delete(int ID)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from " + ThisDBName + "TK_MacCmd ");
			strSql.Append(" where ID=@ID");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
			parameters[0].Value = ID;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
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
		public bool DeleteList(string IDlist )
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			string idNames = BuildIdParams(IDlist, paramList);
			// Prevents sending "in ()" when nothing in IDlist parsed as an integer.
			if (paramList.Count == 0)
			{
				return false;
			}
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from " + ThisDBName + "TK_MacCmd ");
			strSql.Append(" where ID in ("+idNames + ")  ");
			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(), paramList.ToArray());
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private static string BuildIdParams(string idList, List<SqlParameter> paramList)
		{
			List<string> names = new List<string>();
			foreach (string part in (idList ?? "").Split(','))
			{
				int id;
				if (int.TryParse(part.Trim().Trim('\''), out id))
				{
					string name = "@IDItem" + paramList.Count;
					names.Add(name);
					paramList.Add(new SqlParameter(name, SqlDbType.Int, 4) { Value = id });
				}
			}
			return string.Join(",", names);
		}


		/// <summary>
		/// 得到一个对象实体
		/// </summary>
		public Model.TK_MacCmd GetModel(int ID)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select ID, Remark, CreaterName, EmpID, MacID, CommandNum, CommandName, CreaterID, CreaterTime, OperTime, OperSing  ");
			strSql.Append("  from " + ThisDBName + "TK_MacCmd ");
			strSql.Append(" where ID=@ID");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
			parameters[0].Value = ID;

			Model.TK_MacCmd model=new Model.TK_MacCmd();
			DataSet ds=DbHelperSQL.Query(strSql.ToString(),parameters);
			// Returns null when no row has the ID. Otherwise only the first row is mapped.
			if(ds.Tables[0].Rows.Count>0)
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
		public Model.TK_MacCmd RowToModel(DataRow dr)
		{
			Model.TK_MacCmd model=new Model.TK_MacCmd();
			// DBNull columns convert to "", so those fields keep the model's defaults.
			if (dr["ID"].ToString()!="")
			{
				model.ID=int.Parse(dr["ID"].ToString());
			}
			model.Remark=dr["Remark"].ToString();
			model.CreaterName=dr["CreaterName"].ToString();
			if (dr["EmpID"].ToString()!="")
			{
				model.EmpID=int.Parse(dr["EmpID"].ToString());
			}
			if (dr["MacID"].ToString()!="")
			{
				model.MacID=int.Parse(dr["MacID"].ToString());
			}
			// String columns receive "" instead of null when the database value is NULL.
			model.CommandNum=dr["CommandNum"].ToString();
			model.CommandName=dr["CommandName"].ToString();
			if (dr["CreaterID"].ToString()!="")
			{
				model.CreaterID=int.Parse(dr["CreaterID"].ToString());
			}
			// The DateTime columns are round-tripped through their string form, so parsing depends
			// on the current culture reading back what ToString produced.
			if (dr["CreaterTime"].ToString()!="")
			{
				model.CreaterTime=DateTime.Parse(dr["CreaterTime"].ToString());
			}
			if (dr["OperTime"].ToString()!="")
			{
				model.OperTime=DateTime.Parse(dr["OperTime"].ToString());
			}
			if (dr["OperSing"].ToString()!="")
			{
				model.OperSing=int.Parse(dr["OperSing"].ToString());
			}
			return model;
		}

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataSet GetList(string strWhere)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select * ");
			strSql.Append(" FROM " + ThisDBName + "TK_MacCmd ");
			// strWhere is appended after "where" exactly as given and must not be null. A blank
			// value returns the whole table.
			if(strWhere.Trim()!="")
			{
				strSql.Append(" where "+strWhere);
			}
			return DbHelperSQL.Query(strSql.ToString());
		}

	}
}
