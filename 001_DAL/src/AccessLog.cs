/*
 * Writes one row to the SysLog table, in the connection's own database or in another one named by
 * the caller, and returns the identity value the insert produced. The SQL text is built in pieces
 * and the values go in as typed parameters. A single scalar query does the insert and reads back
 * the new key.
 */
using System;
using System.Linq;
using System.Text;
using Model;
using DBUtility;
using System.Data.SqlClient;
using System.Data;

using LTP.Common;
using System.Web;


namespace DAL
{
    public class AccessLog
    {

        #region  添加一条数据
        public int Add(Model.AccessLog model, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            // Only the empty string selects the connection's default database. Any other value,
            // null included, goes into the bracketed three-part name.
            if (dbName == "")
            {
                strSql.Append("INSERT INTO SysLog(");
            }
            else
            {
                strSql.AppendFormat("INSERT INTO [{0}].dbo.SysLog(", dbName);
            }
            strSql.Append("Category,UserID,UserName,ClientIP,ClientName,Level,LogDate,Message,LogType");
            strSql.Append(") VALUES (");
            strSql.Append("@Category,@UserID,@UserName,@ClientIP,@ClientName,@Level,@LogDate,@Message,@LogType");
            strSql.Append(") ");
            // @@IDENTITY holds the last identity value made in this session, so the batch's single
            // result is the new SysLog key.
            strSql.Append(";SELECT @@IDENTITY");

            // A size of -1 on @Message marks NVARCHAR(MAX).
            SqlParameter[] parameters = {
					new SqlParameter("@Category", SqlDbType.VarChar,20),
					new SqlParameter("@UserID", SqlDbType.Int,4),
					new SqlParameter("@UserName", SqlDbType.VarChar,20),
					new SqlParameter("@ClientIP", SqlDbType.VarChar,20),
					new SqlParameter("@ClientName", SqlDbType.VarChar,40),
					new SqlParameter("@Level", SqlDbType.VarChar,20),
					new SqlParameter("@LogDate", SqlDbType.DateTime),
					new SqlParameter("@Message", SqlDbType.NVarChar,-1),
                    new SqlParameter("@LogType", SqlDbType.VarChar,100)};

            // Values are set by index, so this list must keep the same order as the parameter
            // array above.
            parameters[0].Value = model.Category;
            parameters[1].Value = model.UserID;
            parameters[2].Value = model.UserName;
            parameters[3].Value = model.ClientIP;
            parameters[4].Value = model.ClientName;
            parameters[5].Value = model.Level;
            parameters[6].Value = model.LogDate;
            parameters[7].Value = model.Message;
            parameters[8].Value = model.LogType;

            object obj = DBUtility.DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // When no scalar comes back, 0 is returned to stand for "no key".
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        #endregion



    }
}
