/*
 * Inserts one snapshot recognition record into the AISnapRec table, optionally in a named database
 * given to the constructor. The constructor turns that name into a three-part prefix once. Add
 * splices the prefix in front of the table name, binds the thirteen values as parameters, and runs
 * the insert without reading back an identity.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references

namespace DAL.MegVii
{
    /// <summary>
    /// 数据访问类:AISnapRec AI抓拍识别记录
    /// </summary>
    public class AISnapRec
    {
        /// <summary>
        /// After construction this holds either "" or the finished "[name].dbo." prefix, never the
        /// raw name.
        /// </summary>
        private string ThisDBName = "";
        public AISnapRec(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // A name such as Shop becomes "[Shop].dbo.", so "{0}AISnapRec" expands to
                // "[Shop].dbo.AISnapRec". An empty name uses the connection's default database.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public void Add(Model.MegVii.AISnapRec model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("insert into {0}AISnapRec(", ThisDBName);
            strSql.Append("DeptID,EmpId,Name,CheckTime,ValidStatus,Shenfenzheng,MachineID,AreaID,addtime,temperature,photoname,photopath,SourceTable)");
            strSql.Append(" values (");
            strSql.Append("@DeptID,@EmpId,@Name,@CheckTime,@ValidStatus,@Shenfenzheng,@MachineID,@AreaID,@addtime,@temperature,@photoname,@photopath,@SourceTable)");
            // The assignments below address these by index 0 to 12, so this order and theirs must
            // stay aligned.
            SqlParameter[] parameters = {
                    new SqlParameter("@DeptID", SqlDbType.Int,4),
                    new SqlParameter("@EmpId", SqlDbType.Int,4),
                    new SqlParameter("@Name", SqlDbType.NVarChar,50),
                    new SqlParameter("@CheckTime", SqlDbType.DateTime),
                    new SqlParameter("@ValidStatus", SqlDbType.Int,4),
                    new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36),
                    new SqlParameter("@MachineID", SqlDbType.Int,4),
                    new SqlParameter("@AreaID", SqlDbType.Int,4),
                    new SqlParameter("@addtime", SqlDbType.DateTime),
                    new SqlParameter("@temperature", SqlDbType.Decimal,5),
                    new SqlParameter("@photoname", SqlDbType.VarChar,250),
                    new SqlParameter("@photopath", SqlDbType.VarChar,300),
                    new SqlParameter("@SourceTable", SqlDbType.VarChar,50)};
            // DeptID, EmpId, CheckTime, ValidStatus and addtime are sent as they are and never
            // become NULL here.
            parameters[0].Value = model.DeptID;
            parameters[1].Value = model.EmpId;
            parameters[2].Value = (object)model.Name ?? DBNull.Value;
            parameters[3].Value = model.CheckTime;
            parameters[4].Value = model.ValidStatus;
            parameters[5].Value = (object)model.Shenfenzheng ?? DBNull.Value;
            // The nullable fields are stored as NULL when not recorded.
            parameters[6].Value = (object)model.MachineID ?? DBNull.Value;
            parameters[7].Value = (object)model.AreaID ?? DBNull.Value;
            parameters[8].Value = model.addtime;
            parameters[9].Value = (object)model.temperature ?? DBNull.Value;
            // A null string is sent as DBNull.Value, because a parameter with a null Value is left
            // out of the command and the insert would then fail.
            parameters[10].Value = (object)model.photoname ?? DBNull.Value;
            parameters[11].Value = (object)model.photopath ?? DBNull.Value;
            parameters[12].Value = (object)model.SourceTable ?? DBNull.Value;

            // The rows-affected count is not passed back, so callers get no result from Add.
            DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
    }
}
