/*
 * Inserts a DevicRecord row for a device command unless a row with the same TaskID already exists,
 * so inserting the same task again does nothing.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using DBUtility;
using LTP.Common;

namespace DAL.CountriesFace
{
    public class DevicRecord
    {
        public void Add(Model.CountriesFace.DevicRecord model)
        {
            // The existence check and the insert run as one batch on the server. AddTime is passed
            // as the string Convert.ToString produces, so converting it to the column's type is
            // left to the server. model.ComType fills the CmdType column.
            string sqlstr = " if not exists(select * from DevicRecord where TaskID=@TaskID)  begin" +
             "  INSERT INTO DevicRecord\r\n           ([CmdType]\r\n           ,[JsonText]\r\n           ,[DeviceNumber]\r\n           ,[AddTime]\r\n           ,[TaskID]\r\n           ,[State])\r\n     VALUES\r\n           (@CmdType\r\n           ,@JsonText\r\n           ,@DeviceNumber\r\n           ,@AddTime\r\n           ,@TaskID\r\n           ,@State)" +
             "end";
            SqlParameter[] parameters = {
                new SqlParameter("@TaskID", Convert.ToString(model.TaskID) ?? ""),
                new SqlParameter("@CmdType", model.ComType),
                new SqlParameter("@JsonText", Convert.ToString(model.JsonText) ?? ""),
                new SqlParameter("@DeviceNumber", Convert.ToString(model.DeviceNumber) ?? ""),
                new SqlParameter("@AddTime", Convert.ToString(model.AddTime) ?? ""),
                new SqlParameter("@State", model.State)};
            // GetSingle is used only to run the batch, and its result is discarded.
            DbHelperSQL.GetSingle(sqlstr, parameters);
        }
    }
}
