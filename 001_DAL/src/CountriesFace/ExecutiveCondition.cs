/*
 * Appends one ExecutiveCondition row recording a command's type, device, time, task and account.
 * Unlike DevicRecord.Add, there is no check for an existing TaskID, so each call adds a row.
 */
using System;
using System.Data.SqlClient;
using DBUtility;
using LTP.Common;
using Model.CountriesFace;

namespace DAL.CountriesFace
{
    public class ExecutiveCondition
    {
        //执行情况记录
        public void Add(Model.CountriesFace.ExecutiveCondition model)
        {
            string sqlstr = "INSERT INTO ExecutiveCondition (CmdType,DeviceNumber,AddTime" +
             "\r\n,TaskID,Account)VALUES (@CmdType,@DeviceNumber,@AddTime,@TaskID,@Account)";
            SqlParameter[] parameters = {
                new SqlParameter("@CmdType", model.ComType),
                new SqlParameter("@DeviceNumber", Convert.ToString(model.DeviceNumber) ?? ""),
                new SqlParameter("@AddTime", Convert.ToString(model.AddTime) ?? ""),
                new SqlParameter("@TaskID", Convert.ToString(model.TaskID) ?? ""),
                new SqlParameter("@Account", Convert.ToString(model.Account) ?? "")};
            // The batch selects nothing back, and the value GetSingle returns is ignored.
            DbHelperSQL.GetSingle(sqlstr, parameters);
        }
    }
}
