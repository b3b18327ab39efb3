/*
 * Reads and writes rows of the TK_Mac table through the static DbHelperSQL helper. Each method
 * builds its own SQL text and a typed SqlParameter array. The database prefix set in the
 * constructor is stored once and placed before the table name in the statements that use it, so
 * one instance targets one database. Query results flow from DataSet rows through RowToModel into
 * Model.TK_Mac objects, either one at a time in GetModel or as lists in DataTableToList.
 * GetModelByCache keeps the full list in LTP.Common.DataCache for each prefix. Batch deletes go
 * through BuildIdParams, which turns a comma-separated ID string into numbered int parameters.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using DBUtility;//Please add references
using Model;
namespace DAL
{
	/// <summary>
	/// 数据访问类:TK_Mac
	/// </summary>
	public class TK_Mac
	{
        /// <summary>
        /// A non-empty name becomes a bracketed three-part prefix, so "Main" yields "[Main].dbo."
        /// and queries read "[Main].dbo.TK_Mac". A null or empty name leaves the prefix as "", and
        /// unqualified table names then resolve in the connection's current database.
        /// </summary>
        public TK_Mac(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
        }
        /// <summary>
        /// The field initializer runs before the constructor body even though it is written after
        /// it, so the constructor's assignment always wins.
        /// </summary>
        private string ThisDBName = "";
		#region  BasicMethod

		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public bool Exists(int ID,string Name)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(1) from " + ThisDBName + "TK_Mac");
			strSql.Append(" where ");
			// When @ID is 0, any row with this Name counts, which suits a new record. Otherwise
			// the row with that ID and rows with non-positive IDs are excluded. For example,
			// Exists(5, "A") is true only if some row other than ID 5, with a positive ID, is
			// named "A".
			strSql.Append("( (ID != @ID and ID>0) OR @ID=0) and  Name = @Name ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4),			
					new SqlParameter("@Name", SqlDbType.NVarChar,50)			};
			parameters[0].Value = ID;
			parameters[1].Value = Name;

			return DbHelperSQL.Exists(strSql.ToString(),parameters);
		}


		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int  Add(Model.TK_Mac model)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into " + ThisDBName + "TK_Mac(");
			strSql.Append("Code,Name,IP,Port,MachineID,Floors,Remark");
			strSql.Append(") values (");
			strSql.Append("@Code,@Name,@IP,@Port,@MachineID,@Floors,@Remark");
			strSql.Append(") ");
			// The trailing select returns the identity value that the insert generated, which
			// GetSingle hands back as the method's result.
			strSql.Append(";select @@IDENTITY");
			SqlParameter[] parameters = {
					new SqlParameter("@Code", SqlDbType.NVarChar,50),
					new SqlParameter("@Name", SqlDbType.NVarChar,50),
					new SqlParameter("@IP", SqlDbType.NVarChar,50),
					new SqlParameter("@Port", SqlDbType.Int,4),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@Floors", SqlDbType.Int,4),
					new SqlParameter("@Remark", SqlDbType.NVarChar,50)};
			parameters[0].Value = model.Code;
			parameters[1].Value = model.Name;
			parameters[2].Value = model.IP;
			parameters[3].Value = model.Port;
			parameters[4].Value = model.MachineID;
			parameters[5].Value = model.Floors;
			parameters[6].Value = model.Remark;

			object obj = DbHelperSQL.GetSingle(strSql.ToString(),parameters);
			// A null result from the helper maps to 0, so callers can treat 0 as "no new ID".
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
		public bool Update(Model.TK_Mac model)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update " + ThisDBName + "TK_Mac set ");
			strSql.Append(" Code = @Code , ");
			strSql.Append(" Name = @Name , ");
			strSql.Append(" IP = @IP , ");
			strSql.Append(" Port = @Port , ");
			strSql.Append(" MachineID = @MachineID , ");
			strSql.Append(" Floors = @Floors , ");
			strSql.Append(" Remark = @Remark  ");
			strSql.Append(" where ID=@ID ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@Code", SqlDbType.NVarChar,50){Value = model.Code},
					new SqlParameter("@Name", SqlDbType.NVarChar,50){Value = model.Name},
					new SqlParameter("@IP", SqlDbType.NVarChar,50){Value = model.IP},
					new SqlParameter("@Port", SqlDbType.Int,4){Value = model.Port},
					new SqlParameter("@MachineID", SqlDbType.Int,4){Value = model.MachineID},
					new SqlParameter("@Floors", SqlDbType.Int,4){Value = model.Floors},
					new SqlParameter("@Remark", SqlDbType.NVarChar,50){Value = model.Remark}};

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True means at least one row matched the ID. A missing ID gives false rather than an
			// exception.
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
			strSql.Append("delete from " + ThisDBName + "TK_Mac ");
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
			// If no part of the list parsed as an integer, the method returns false before any SQL
			// is sent, so an empty "in ()" clause is never built.
			if (paramList.Count == 0)
			{
				return false;
			}
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from TK_Mac ");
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
					// Names are numbered from the list's current count, so they stay unique even
					// if paramList already holds entries.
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
		public Model.TK_Mac GetModel(int ID)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select ID, Code, Name, IP, Port, MachineID, Floors, Remark  ");
			strSql.Append("  from " + ThisDBName + "TK_Mac ");
			strSql.Append(" where ID=@ID");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
			parameters[0].Value = ID;

			Model.TK_Mac model=new Model.TK_Mac();
			DataSet ds=DbHelperSQL.Query(strSql.ToString(),parameters);
			// Returns null when no row has this ID. Otherwise the first row is mapped.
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
		public Model.TK_Mac RowToModel(DataRow dr)
		{
			Model.TK_Mac model=new Model.TK_Mac();
			// A DBNull column converts to "", so nullable numeric columns are skipped and keep the
			// model's default value. A non-numeric string would make int.Parse throw. String
			// columns receive "" for null.
			if (dr["ID"].ToString()!="")
			{
				model.ID=int.Parse(dr["ID"].ToString());
			}
			model.Code=dr["Code"].ToString();
			model.Name=dr["Name"].ToString();
			model.IP=dr["IP"].ToString();
			if (dr["Port"].ToString()!="")
			{
				model.Port=int.Parse(dr["Port"].ToString());
			}
			if (dr["MachineID"].ToString()!="")
			{
				model.MachineID=int.Parse(dr["MachineID"].ToString());
			}
			if (dr["Floors"].ToString()!="")
			{
				model.Floors=int.Parse(dr["Floors"].ToString());
			}
			model.Remark=dr["Remark"].ToString();
			return model;
		}

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataSet GetList(string strWhere)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select * ");
			strSql.Append(" FROM " + ThisDBName + "TK_Mac ");
			// strWhere is appended verbatim after "where" and must not be null, because Trim is
			// called on it. An empty or whitespace-only value returns every row.
			if(strWhere.Trim()!="")
			{
				strSql.Append(" where "+strWhere);
			}
			return DbHelperSQL.Query(strSql.ToString());
		}

        public List<Model.TK_Mac> GetModelList(string strWhere)
        {
            // Uses the first table of the DataSet that GetList returns, and maps each row with
            // RowToModel.
            DataSet ds = GetList(strWhere);
            return DataTableToList(ds.Tables[0]);
        }
        public  List<Model.TK_Mac> DataTableToList(DataTable dt)
        {
            List<Model.TK_Mac> modelList = new List<Model.TK_Mac>();
            int rowsCount = dt.Rows.Count;
            // An empty table yields an empty list, never null.
            if (rowsCount > 0)
            {
                Model.TK_Mac model;
                for (int n = 0; n < rowsCount; n++)
                {
                    model = RowToModel(dt.Rows[n]);
                    modelList.Add(model);
                }
            }
            return modelList;
        }
        public  List<Model.TK_Mac> GetModelByCache()
        {
            // The key includes the database prefix, so instances built for different databases
            // cache separate lists, for example "TK_Mac_[Main].dbo.".
            string CacheKey = string.Format("TK_Mac_{0}", ThisDBName);
            List<Model.TK_Mac> dtUsers = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(CacheKey);
                if (objModel == null)
                {
                    dtUsers = GetModelList("");
                    // On a miss, the whole table is loaded with an empty filter and stored with an
                    // absolute expiry ten minutes from now. TimeSpan.Zero is passed as the sliding
                    // expiration.
                    LTP.Common.DataCache.SetCache(CacheKey, dtUsers, DateTime.Now.AddMinutes(10), TimeSpan.Zero);
                }
                else
                {
                    dtUsers = (List<Model.TK_Mac>)objModel;
                }
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed. If loading throws, null is returned. If only SetCache
            // throws, the freshly loaded list is still returned.
            return dtUsers;
        }
		#endregion  BasicMethod

	}
}
