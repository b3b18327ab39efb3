/*
 * Writes rows of tb_iocar_history through DbHelperSQL. Each row holds a node name, flag and
 * address, a CarPlate, an ioTime, an image name and URL, and a DataID. The parameterless overloads
 * use the table in the connection's current database and key rows by ID. The overloads that take
 * dbNameStr put that string in front of the table name and key rows by WebSerId instead. Both Add
 * methods fill an empty DataID with a new GUID string and insert only when no row with the same
 * key exists. The UpdateImage methods change just the image columns.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL
{
	/// <summary>
	/// 数据访问类:tb_iocar_history
	/// </summary>
	public class tb_iocar_history
	{
		public tb_iocar_history()
		{}
		#region  BasicMethod
        //主要插入
		public void Add(Model.tb_iocar_history model)
		{
            // The generated GUID is written back into the caller's model, so after the call the
            // caller can read the DataID that was stored.
            if (string.IsNullOrEmpty(model.DataID))
                model.DataID = Guid.NewGuid().ToString();
			StringBuilder strSql=new StringBuilder();
			// The insert runs only if no row already has this ID, so repeating Add with the same
			// ID leaves the first row untouched. ID is supplied by the model, not generated by the
			// database.
			strSql.Append("if not exists (select 8 from tb_iocar_history where ID=@ID) ");
			strSql.Append("begin ");
			strSql.Append("insert into tb_iocar_history(");
			strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID)");
			strSql.Append(" values (");
			strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID)");
            strSql.Append("end ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,32),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@DataID", SqlDbType.VarChar,50)};
			parameters[0].Value = model.ID;
			parameters[1].Value = model.nodeName;
			parameters[2].Value = model.nodeflag;
			parameters[3].Value = model.nodeaddr;
			parameters[4].Value = model.CarPlate;
			parameters[5].Value = model.ioTime;
			parameters[6].Value = model.ImgName;
			parameters[7].Value = model.ImgUrl;
			parameters[8].Value = model.DataID;
			// Nothing is returned, so callers cannot tell whether a row was inserted or skipped
			// because it already existed.
			DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
		}

        //改主要字段
		public bool Update(Model.tb_iocar_history model)
		{
			// Rewrites DataID, the node fields and the image fields of the row with model.ID.
			// CarPlate and ioTime in the table are left as they were.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update tb_iocar_history set ");
			strSql.Append("DataID=@DataID,");
			strSql.Append("nodeName=@nodeName,");
			strSql.Append("nodeflag=@nodeflag,");
			strSql.Append("nodeaddr=@nodeaddr,");
			strSql.Append("ImgName=@ImgName,");
			strSql.Append("ImgUrl=@ImgUrl,");
			// Assigning ID to itself keeps the row's ID unchanged.
			strSql.Append("ID=@ID");
			strSql.Append(" where ID=@ID ");
			SqlParameter[] parameters = {
					new SqlParameter("@DataID", SqlDbType.UniqueIdentifier,16),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@ID", SqlDbType.Int,4),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime)};
			parameters[0].Value = model.DataID;
			parameters[1].Value = model.nodeName;
			parameters[2].Value = model.nodeflag;
			parameters[3].Value = model.nodeaddr;
			parameters[4].Value = model.ImgName;
			parameters[5].Value = model.ImgUrl;
			parameters[6].Value = model.ID;
			parameters[7].Value = model.CarPlate;
			parameters[8].Value = model.ioTime;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True when a row with model.ID existed.
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
        //外网过来的底啥啥的更新
        public bool UpdateImage(Model.tb_iocar_history model)
        {
            // Changes only ImgName and ImgUrl of the row matching model.ID and leaves all other
            // columns alone.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update tb_iocar_history set ");
            strSql.Append("ImgName=@ImgName,");
            strSql.Append("ImgUrl=@ImgUrl,");
            strSql.Append("ID=@ID");
            strSql.Append(" where ID=@ID ");
            SqlParameter[] parameters = {
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@ID", SqlDbType.Int,4)};
            parameters[0].Value = model.ImgName;
            parameters[1].Value = model.ImgUrl;
            parameters[2].Value = model.ID;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        ///-----------------------------------------------------------------------
        //外网把进场数据传到内网来的安排--主要添加
        public void Add(Model.tb_iocar_history model,string dbNameStr)
        {
            if (string.IsNullOrEmpty(model.DataID))
                model.DataID = Guid.NewGuid().ToString();
            StringBuilder strSql = new StringBuilder();
            // Duplicates are detected by WebSerId rather than ID. dbNameStr is joined directly to
            // the table name, so it must carry its own separator, such as "[Db].dbo.", or be "" to
            // use the current database.
            strSql.Append("if not exists (select 8 from " + dbNameStr + "tb_iocar_history where WebSerId=@WebSerId) ");
            strSql.Append("begin ");
            strSql.Append("insert into "+dbNameStr+"tb_iocar_history(");
            strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID,WebSerId)");
            strSql.Append(" values (");
            strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID,@WebSerId)");
            strSql.Append("end ");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,32),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@DataID", SqlDbType.VarChar,50),
                    new SqlParameter("@WebSerId", SqlDbType.VarChar,50)};
            parameters[0].Value = model.ID;
            parameters[1].Value = model.nodeName;
            parameters[2].Value = model.nodeflag;
            parameters[3].Value = model.nodeaddr;
            parameters[4].Value = model.CarPlate;
            parameters[5].Value = model.ioTime;
            parameters[6].Value = model.ImgName;
            parameters[7].Value = model.ImgUrl;
            parameters[8].Value = model.DataID;
            parameters[9].Value = model.WebSerId;
            // As in the other Add, the result is discarded, so an existing WebSerId causes a
            // silent skip.
            DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
        //外网过来的底啥啥的更新
        public bool UpdateImage(Model.tb_iocar_history model, string dbNameStr)
        {
            StringBuilder strSql = new StringBuilder();
            // dbNameStr is placed in front of the table name as given, using the same convention
            // as the matching Add overload.
            strSql.Append("update " + dbNameStr + "tb_iocar_history set ");
            strSql.Append("ImgName=@ImgName,");
            strSql.Append("ImgUrl=@ImgUrl");
            // Every row carrying this WebSerId gets the new image name and URL. Because Add
            // inserts at most one row per WebSerId, normally one row changes.
            strSql.Append(" where WebSerId=@WebSerId ");
            SqlParameter[] parameters = {
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@WebSerId", SqlDbType.VarChar,500)};
            parameters[0].Value = model.ImgName;
            parameters[1].Value = model.ImgUrl;
            parameters[2].Value = model.WebSerId;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // False means no row had the given WebSerId.
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
		#endregion  BasicMethod
	}
}
