/*
 * Writes vehicle in/out history records into tb_iocar_history and flags records once a matching
 * plate and time are reported. The constructor turns a database name into a "[name].dbo." prefix
 * that both methods use, so they act on the same table. AddByWebSerId inserts a record only when
 * its WebSerId is not already stored, so a repeated WebSerId adds no second row. UpdateHasIn sets
 * HasIn=1 on the rows that match a plate and an exact time. Both methods catch every exception and
 * return 0.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using DAL.ElveDor;
using Newtonsoft.Json;
namespace DAL.ElveDor
{
    /// <summary>
    /// 数据访问类:tb_iocar_history
    /// </summary>
    public class tb_iocar_history
    {
        public string ThisDBName = "";
        public tb_iocar_history(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // Any non-empty name is wrapped with no check for an existing "dbo", so callers pass
            // the bare name; "ParkA" gives "[ParkA].dbo.".
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 增加一条数据--实时数据插入
        /// </summary>
        public int AddByWebSerId(Model.tb_iocar_history model)
        {
            try
            {
                // A missing DataID is filled with a new GUID on the caller's own model object, so
                // the caller can read back the id that was stored.
                if (string.IsNullOrEmpty(model.DataID)) { model.DataID = Guid.NewGuid().ToString(); }
                StringBuilder strSql = new StringBuilder();
                // The existence check and the insert run as one batch, and when a row with this
                // WebSerId exists the insert is skipped. The selected constant does not matter;
                // only whether a row exists counts.
                strSql.AppendFormat("if not exists (select 8 from {0}tb_iocar_history where WebSerId=@WebSerId) ", ThisDBName);
                strSql.Append("begin ");
                strSql.AppendFormat("insert into {0}tb_iocar_history(", ThisDBName);
                // The ID column is written from model.ID, so the caller decides its value.
                strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID,WebSerId,car_color,vehicle_type,is_whitelist,plate_color,Name,Gonghao,EmpID,isOnline,DevID,HasIn,DeptID)");
                strSql.Append(" values (");
                strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID,@WebSerId,@car_color,@vehicle_type,@is_whitelist,@plate_color,@Name,@Gonghao,@EmpID,@isOnline,@DevID,@HasIn,@DeptID)");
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
                        new SqlParameter("@WebSerId", SqlDbType.VarChar,50),
                        new SqlParameter("@car_color", SqlDbType.VarChar,32),
                        new SqlParameter("@vehicle_type", SqlDbType.VarChar,32),
                        new SqlParameter("@is_whitelist", SqlDbType.Int,32),
                        new SqlParameter("@plate_color", SqlDbType.VarChar,32),
                new SqlParameter("@Name", SqlDbType.VarChar,50),
                new SqlParameter("@Gonghao", SqlDbType.VarChar,50),
                new SqlParameter("@EmpID",  SqlDbType.Int,32),
                new SqlParameter("@isOnline", SqlDbType.Bit)  ,
                        new SqlParameter("@DevID", SqlDbType.Int,32),
                        new SqlParameter("@HasIn", SqlDbType.Int,32),
                        
                        new SqlParameter("@DeptID",  SqlDbType.Int,32)
                     };
                // Values are assigned by position and must stay in the same order as the parameter
                // array above.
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
                parameters[10].Value = model.car_color;
                parameters[11].Value = model.vehicle_type;
                parameters[12].Value = model.is_whitelist;
                parameters[13].Value = model.plate_color;
                parameters[14].Value = model.Name;
                parameters[15].Value = model.Gonghao;
                parameters[16].Value = model.EmpID;
                parameters[17].Value = model.isOnline;
                parameters[18].Value = model.DevID;
                parameters[19].Value = model.HasIn;
                parameters[20].Value = model.DeptID;

                // Returns what ExecuteSql reports for the batch; any exception, including a failed
                // insert, becomes 0 instead.
                int x = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
                return x;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// 根据车牌和时间更新出场记录对应的进场记录
        /// </summary>
        public int UpdateHasIn(string CarPlate, DateTime ioTime)
        {
            try
            {
                // The table name carries the ThisDBName prefix, so this updates tb_iocar_history in
                // the same database as AddByWebSerId. ioTime must equal the stored value exactly,
                // and every row with this plate and time gets HasIn=1.
                string strSql = string.Format("UPDATE {0}tb_iocar_history SET HasIn=1 WHERE CarPlate=@CarPlate AND ioTime=@ioTime ", ThisDBName);
                SqlParameter[] parameters = {
                         new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
                        new SqlParameter("@ioTime", SqlDbType.DateTime)
                    };
                parameters[0].Value = CarPlate;
                // ioTime is bound as DateTime, the same parameter type AddByWebSerId uses when it
                // writes ioTime, so a time passed on from an inserted record is compared in the
                // same form.
                parameters[1].Value = ioTime;
                // Returns the count ExecuteSql reports; 0 also stands for any caught exception.
                int x = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
                return x;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
