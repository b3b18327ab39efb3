/*
 * Inserts one employee in/out check record into the FKEmpInOut table and returns its new identity.
 * The LTPCache given to the constructor is kept, and on each Add its DBName chooses which database
 * the table is written to. An empty name uses the connection's own database.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using Model;
namespace DAL
{
    /// <summary>
    /// 数据访问类:FKEmpInOut
    /// </summary>
    public class FKEmpInOut
    {

        /// <summary>
        /// Set once by the constructor; Add reads its DBName on every call.
        /// </summary>
        Model.LTPCache mac;

        public FKEmpInOut(Model.LTPCache _mac)
        {
            mac = _mac;
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.FKEmpInOut model)
        {
            StringBuilder strSql = new StringBuilder();
            // A non-empty DBName yields a "[name].dbo." prefix with each "]" doubled, so the name
            // stays one bracketed identifier; "Site]A" becomes "[Site]]A].dbo.FKEmpInOut".
            strSql.AppendFormat("insert into {0}FKEmpInOut(",mac.DBName==""?"":"["+ (mac.DBName ?? "").Replace("]", "]]") + "].dbo.");
            strSql.Append("Checktime,Photopath,Photoname,EveryDay,MachineID,inout,EmpID,Kaoqinhao,addtime,temperature,JKM)");
            strSql.Append(" values (");
            strSql.Append("@Checktime,@Photopath,@Photoname,@EveryDay,@MachineID,@inout,@EmpID,@Kaoqinhao,@addtime,@temperature,@JKM)");
            // The identity from the insert is read back as the batch's single value.
            strSql.Append(";select @@IDENTITY; ");
            SqlParameter[] parameters = {
					new SqlParameter("@Checktime", SqlDbType.DateTime),
					new SqlParameter("@Photopath", SqlDbType.VarChar,300),
					new SqlParameter("@Photoname", SqlDbType.VarChar,250),
					new SqlParameter("@EveryDay", SqlDbType.Int,4),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@inout", SqlDbType.Int,4),
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@Kaoqinhao", SqlDbType.VarChar,50),
					new SqlParameter("@addtime", SqlDbType.DateTime),
					new SqlParameter("@temperature", SqlDbType.Decimal,5),
					new SqlParameter("@JKM", SqlDbType.Int,4)};
            parameters[0].Value = model.Checktime;
            parameters[1].Value = model.Photopath;
            parameters[2].Value = model.Photoname;
            parameters[3].Value = model.EveryDay;
            parameters[4].Value = model.MachineID;
            parameters[5].Value = model.inout;
            parameters[6].Value = model.EmpID;
            parameters[7].Value = model.Kaoqinhao;
            parameters[8].Value = model.addtime;
            parameters[9].Value = model.temperature;
            parameters[10].Value = model.JKM;

            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // A null result gives 0; otherwise the identity is converted to int.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
    }
}
