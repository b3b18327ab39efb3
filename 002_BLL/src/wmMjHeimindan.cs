/*
 * Checks and updates the ID card blacklist in the database chosen by the given LTPCache. The
 * constructor builds the escaped prefix once, and Exists and Update both match rows by ID number.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace BLL
{
    /// <summary>
    /// 门禁身份证黑名单(表 wmMjHeimindan:Shenfenzheng 身份证号,LastTime 最后一次刷证时间),在设备所属库中
    /// </summary>
    public class wmMjHeimindan
    {
        private string dbName = "";

        public wmMjHeimindan(Model.LTPCache mac)
        {
            if (!string.IsNullOrEmpty(mac.DBName))
            {
                dbName = "[" + mac.DBName.Replace("]", "]]") + "].dbo.";
            }
        }

        /// <summary>
        /// 是否在黑名单中
        /// </summary>
        public bool Exists(string Shenfenzheng)
        {
            // A null number becomes "", so the parameter is always sent and matches only rows that
            // store an empty string.
            SqlParameter[] parameters = { new SqlParameter("@Shenfenzheng", SqlDbType.VarChar, 50) { Value = Shenfenzheng ?? "" } };
            return DbHelperSQL.Exists("select count(1) from " + dbName + "wmMjHeimindan where Shenfenzheng=@Shenfenzheng", parameters);
        }

        /// <summary>
        /// 记下黑名单人员最后一次刷证时间
        /// </summary>
        public void Update(string Shenfenzheng, DateTime LastTime)
        {
            SqlParameter[] parameters = {
                    new SqlParameter("@LastTime", SqlDbType.DateTime) { Value = LastTime },
                    new SqlParameter("@Shenfenzheng", SqlDbType.VarChar, 50) { Value = Shenfenzheng ?? "" } };
            // Every row with that number is updated; a number not on the list changes nothing and
            // raises no error.
            DbHelperSQL.ExecuteSql("update " + dbName + "wmMjHeimindan set LastTime=@LastTime where Shenfenzheng=@Shenfenzheng", parameters);
        }
    }
}
