/*
 * Writes one verification record per check at a device into the MachineYzList table of the
 * database picked by the LTPCache given to the constructor. Add inserts the seventeen basic
 * columns, and AddHS inserts the same ones plus nine health-code columns. AddHS appends its own
 * parameters after those built by Parameters, so both inserts share one builder for the common
 * values. Both send the insert and a select of @@IDENTITY in one batch, and return the new row's
 * identity, or 0 when nothing comes back.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL
{
    /// <summary>
    /// 数据访问类:MachineYzList 机器验证记录表
    /// </summary>
    public class MachineYzList
    {

        /// <summary>
        /// Read on every insert, so DBName is taken at call time rather than at construction; a
        /// null or empty DBName writes to the connection's default database.
        /// </summary>
        Model.LTPCache mac;

        /// <summary>
        /// _mac decides which database every insert in this class targets.
        /// </summary>
        public MachineYzList(Model.LTPCache _mac)
        {
            mac = _mac;
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.MachineYzList model)
        {
            StringBuilder strSql = new StringBuilder();
            // Doubling any ] inside the name keeps it within one bracketed identifier: a DBName of
            // a]b gives "[a]]b].dbo.MachineYzList". Only the database name is spliced into the
            // text; every value goes through a parameter.
            strSql.AppendFormat("insert into {0}MachineYzList(", string.IsNullOrEmpty(mac.DBName) ? "" : "[" + mac.DBName.Replace("]", "]]") + "].dbo.");
            strSql.Append("DeptID,MachineID,machine_sn,CheckTime,Name,Shenfenzheng,inout,InSchool,EmpPhoto,EmpPhotoNow,JKM,CompareResult,AllowOpen,temperature,YzType,IsBlack,EmpID)");
            strSql.Append(" values (");
            strSql.Append("@DeptID,@MachineID,@machine_sn,@CheckTime,@Name,@Shenfenzheng,@inout,@InSchool,@EmpPhoto,@EmpPhotoNow,@JKM,@CompareResult,@AllowOpen,@temperature,@YzType,@IsBlack,@EmpID)");
            // The identity select runs in the same batch, so the first column of the first row
            // GetSingle reads is the new row's ID.
            strSql.Append(";select @@IDENTITY; ");
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), Parameters(model));
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // @@IDENTITY comes back as a numeric value, so Convert.ToInt32 turns, for example,
                // 57 stored as a decimal into the int 57.
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 增加一条数据(含核酸、疫苗等防疫健康码信息)
        /// </summary>
        public int AddHS(Model.MachineYzList model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("insert into {0}MachineYzList(", string.IsNullOrEmpty(mac.DBName) ? "" : "[" + mac.DBName.Replace("]", "]]") + "].dbo.");
            strSql.Append("DeptID,MachineID,machine_sn,CheckTime,Name,Shenfenzheng,inout,InSchool,EmpPhoto,EmpPhotoNow,JKM,CompareResult,AllowOpen,temperature,YzType,IsBlack,EmpID,");
            strSql.Append("region,szAreaCode,szVersion,nucleicAcidTest,nucleicAcidOrgan,nucleicAcidTime,vaccineStatus,guoKangCodeAddr,guoKangCodeDate)");
            strSql.Append(" values (");
            strSql.Append("@DeptID,@MachineID,@machine_sn,@CheckTime,@Name,@Shenfenzheng,@inout,@InSchool,@EmpPhoto,@EmpPhotoNow,@JKM,@CompareResult,@AllowOpen,@temperature,@YzType,@IsBlack,@EmpID,");
            strSql.Append("@region,@szAreaCode,@szVersion,@nucleicAcidTest,@nucleicAcidOrgan,@nucleicAcidTime,@vaccineStatus,@guoKangCodeAddr,@guoKangCodeDate)");
            strSql.Append(";select @@IDENTITY; ");
            // Only the names must match the second half of the column list, because SQL Server
            // binds parameters by name; the indexes used below must still match this array's
            // order.
            SqlParameter[] hs = {
                    new SqlParameter("@region", SqlDbType.NVarChar,50),
                    new SqlParameter("@szAreaCode", SqlDbType.VarChar,50),
                    new SqlParameter("@szVersion", SqlDbType.VarChar,50),
                    new SqlParameter("@nucleicAcidTest", SqlDbType.NVarChar,50),
                    new SqlParameter("@nucleicAcidOrgan", SqlDbType.NVarChar,200),
                    new SqlParameter("@nucleicAcidTime", SqlDbType.DateTime),
                    new SqlParameter("@vaccineStatus", SqlDbType.NVarChar,50),
                    new SqlParameter("@guoKangCodeAddr", SqlDbType.NVarChar,200),
                    new SqlParameter("@guoKangCodeDate", SqlDbType.VarChar,50)};
            // A null field is sent as DBNull.Value, because a parameter whose Value is null is not
            // sent at all and the command then fails for a missing parameter.
            hs[0].Value = (object)model.region ?? DBNull.Value;
            hs[1].Value = (object)model.szAreaCode ?? DBNull.Value;
            hs[2].Value = (object)model.szVersion ?? DBNull.Value;
            hs[3].Value = (object)model.nucleicAcidTest ?? DBNull.Value;
            hs[4].Value = (object)model.nucleicAcidOrgan ?? DBNull.Value;
            hs[5].Value = (object)model.nucleicAcidTime ?? DBNull.Value;
            hs[6].Value = (object)model.vaccineStatus ?? DBNull.Value;
            hs[7].Value = (object)model.guoKangCodeAddr ?? DBNull.Value;
            hs[8].Value = (object)model.guoKangCodeDate ?? DBNull.Value;
            // The common parameters go first and the health-code ones after, giving 17 + 9 = 26
            // entries; the copy is needed because an array cannot grow in place.
            SqlParameter[] basic = Parameters(model);
            SqlParameter[] parameters = new SqlParameter[basic.Length + hs.Length];
            basic.CopyTo(parameters, 0);
            hs.CopyTo(parameters, basic.Length);
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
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
        /// The values shared by Add and AddHS. A null string is stored as NULL.
        /// </summary>
        private SqlParameter[] Parameters(Model.MachineYzList model)
        {
            // The assignments below rely on this index order, so adding a column means adding it
            // here, in the assignments, and in both column and value lists of Add and AddHS.
            SqlParameter[] parameters = {
                    new SqlParameter("@DeptID", SqlDbType.Int,4),
                    new SqlParameter("@MachineID", SqlDbType.Int,4),
                    new SqlParameter("@machine_sn", SqlDbType.VarChar,50),
                    new SqlParameter("@CheckTime", SqlDbType.DateTime),
                    new SqlParameter("@Name", SqlDbType.NVarChar,50),
                    new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,50),
                    new SqlParameter("@inout", SqlDbType.Int,4),
                    new SqlParameter("@InSchool", SqlDbType.Int,4),
                    new SqlParameter("@EmpPhoto", SqlDbType.VarChar,300),
                    new SqlParameter("@EmpPhotoNow", SqlDbType.VarChar,300),
                    new SqlParameter("@JKM", SqlDbType.Int,4),
                    new SqlParameter("@CompareResult", SqlDbType.Int,4),
                    new SqlParameter("@AllowOpen", SqlDbType.Bit),
                    new SqlParameter("@temperature", SqlDbType.Decimal,5),
                    new SqlParameter("@YzType", SqlDbType.Int,4),
                    new SqlParameter("@IsBlack", SqlDbType.Bit),
                    new SqlParameter("@EmpID", SqlDbType.Int,4)};
            // Value-type fields such as DeptID, CheckTime and the flags are assigned directly and
            // are never turned into NULL here.
            parameters[0].Value = model.DeptID;
            parameters[1].Value = model.MachineID;
            parameters[2].Value = (object)model.machine_sn ?? DBNull.Value;
            parameters[3].Value = model.CheckTime;
            parameters[4].Value = (object)model.Name ?? DBNull.Value;
            parameters[5].Value = (object)model.Shenfenzheng ?? DBNull.Value;
            parameters[6].Value = model.inout;
            parameters[7].Value = model.InSchool;
            parameters[8].Value = (object)model.EmpPhoto ?? DBNull.Value;
            parameters[9].Value = (object)model.EmpPhotoNow ?? DBNull.Value;
            parameters[10].Value = model.JKM;
            parameters[11].Value = model.CompareResult;
            parameters[12].Value = model.AllowOpen;
            parameters[13].Value = model.temperature;
            parameters[14].Value = model.YzType;
            parameters[15].Value = model.IsBlack;
            parameters[16].Value = model.EmpID;
            return parameters;
        }
    }
}
