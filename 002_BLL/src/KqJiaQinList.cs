/*
 * Asks the database whether an employee who is checking in is on leave and, if so, what the device
 * should say and show. DealKqJiaQinList runs P_CallBackQJ with the employee id and check time,
 * then copies its three output parameters into the caller's ref variables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Model;
using DAL;
using DBUtility;

namespace BLL
{
    public class KqJiaQinList
    {
        private static string SiteAndAttendance = cache.GetSiteAndAttendance();

        /// <summary>
        /// 处理人员请假提醒语音
        /// </summary>
        public static void DealKqJiaQinList(LTPCache _mac, int empID, DateTime CheckTime, ref string ttsModContent, ref string displayModContent, ref bool open)
        {


            try
            {

                // Order matters: indexes 1, 2 and 3 are read back below as the two texts and the
                // open flag.
                SqlParameter[] parameters = {
    					new SqlParameter("@EmpId", SqlDbType.Int,4){ Value = empID },
                        new SqlParameter("@ttsModContent", SqlDbType.VarChar,500){ Direction = ParameterDirection.Output },
                        new SqlParameter("@displayModContent", SqlDbType.VarChar,500){ Direction = ParameterDirection.Output },
                        new SqlParameter("@open",  SqlDbType.Bit,1){  Direction = ParameterDirection.Output},
                         new SqlParameter("@Now", SqlDbType.DateTime){ Value =  CheckTime}
					};

                int rows = 0;
                DbHelperSQL.RunProcedure("P_CallBackQJ", parameters, out rows);
                ttsModContent = parameters[1].Value.ToString();
                displayModContent = parameters[2].Value.ToString();
                // A bit output's ToString is True or False, which bool.Parse accepts; a DBNull
                // output gives an empty string, which throws and lands in the catch.
                open = bool.Parse(parameters[3].Value.ToString());
                if (SiteAndAttendance == "1")
                {
                    LogManage.WriteLog(Model.AccessLog.AllLogType.ALog.ToString(), string.Format("【DealKqJiaQinList】判断请假ttsModContent:{0},displayModContent:{1}", ttsModContent, displayModContent));
                }


            }
            catch (Exception ex)
            {
                // On error, the ref arguments keep their incoming values or whatever was assigned
                // before the failure.
                LogManage.WriteLog(Model.AccessLog.AllLogType.ALog.ToString(), string.Format("【DealKqJiaQinList】判断请假异常，异常信息如下：{1}", _mac.DBName, ex.Message + ex.StackTrace));
            }

        }

    }
}
