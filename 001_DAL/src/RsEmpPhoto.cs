/*
 * Writes employee data to the RsEmpPhoto and empinfo tables. An empty dbName targets the default
 * database; otherwise tables are qualified as [dbName].dbo. AddPhoto inserts a photo row only when
 * the employee has none. AddCard fills in a card number only where none is stored.
 */
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;

namespace DAL
{
    public class RsEmpPhoto
    {
        /// <summary>
        /// The IF NOT EXISTS guard means a second call for the same EmpID inserts nothing; it does
        /// not replace the stored photo.
        /// </summary>
        public int AddPhoto(Model.RsEmpPhoto model, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            if (dbName == "")//不是云平台
            {
                strSql.Append("IF NOT EXISTS(SELECT 8 FROM RsEmpPhoto WHERE EmpID=@EmpID) ");
                strSql.Append("BEGIN ");
                strSql.Append("INSERT INTO RsEmpPhoto(");
            }
            else
            {
                strSql.AppendFormat("IF NOT EXISTS(SELECT 8 FROM [{0}].dbo.RsEmpPhoto WHERE EmpID=@EmpID) ",dbName);
                strSql.Append("BEGIN ");
                strSql.AppendFormat("INSERT INTO [{0}].dbo.RsEmpPhoto(",dbName);
            }
            strSql.Append("EmpID,ByteData,ImageUrl,ByteZJ,ImageZJUrl,QRCode)");
            strSql.Append(" values (");
            strSql.Append("@EmpID,@ByteData,@ImageUrl,@ByteZJ,@ImageZJUrl,@QRCode)");
            strSql.Append("END ");

            // Parameter order must match the index assignments below: EmpID, ByteData, ImageUrl,
            // ByteZJ, ImageZJUrl, QRCode.
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ByteData", SqlDbType.Image),
					new SqlParameter("@ImageUrl", SqlDbType.VarChar,200),
            new SqlParameter("@ByteZJ", SqlDbType.Image),
					new SqlParameter("@ImageZJUrl", SqlDbType.VarChar,200),
                    new SqlParameter("@QRCode", SqlDbType.NVarChar,200)};
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.ByteData;
            parameters[2].Value = model.ImageUrl;
            parameters[3].Value = model.ByteZJ;
            parameters[4].Value =model.ImageZJUrl;
            parameters[5].Value = model.QRCode;

            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
             
        }

        /// <summary>
        /// Returns the ExecuteSql result for an UPDATE that only touches a row whose cardnumber is
        /// null, empty or all zeros, so an employee's existing card number is never overwritten.
        /// </summary>
        public int AddCard(int EmpID, string card, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            if (dbName == "")//不是云平台
            {
                strSql.Append("UPDATE empinfo ");
            }
            else
            {
                strSql.AppendFormat("UPDATE [{0}].dbo.empinfo ", dbName);
            }
            strSql.Append(" SET cardnumber=@cardnumber WHERE EmpId=@EmpID AND (ISNULL(cardnumber,'') ='' or cardnumber ='00000000') ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@cardnumber", SqlDbType.VarChar,200)
                   };
            parameters[0].Value = EmpID;
            parameters[1].Value = card; 

            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);

        }
         

    }
}
