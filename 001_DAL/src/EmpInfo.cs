/*
 * Decides whether a vehicle plate may pass by finding the one EmpInfo row whose chepai_1 matches,
 * whose FK is 1, whose M15 holds the fixed approval text and whose window from M6/M7 to M8/M9
 * contains the current minute. The bool overload calls the ref overload and allows passage only
 * when EmpID comes back non-blank.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Model.ElveDor;
namespace DAL
{
    public class EmpInfo
    {
        /// <summary>
        /// 车牌门禁是否放行
        /// </summary>
        /// <param name="_mac"></param>
        /// <param name="chepai"></param>
        /// <returns></returns>
        public static bool GetEmpFKByChepai(tb_iocar_dev _mac, string chepai)
        {
            string EmpID = "", Gonghao = "", Shenfenzheng = "", Name = "";
            GetEmpFKByChepai(_mac, chepai, ref EmpID, ref Gonghao, ref Shenfenzheng, ref Name);
            // EmpID stays blank when no single row matched or the query failed, and both cases
            // deny passage.
            if (string.IsNullOrWhiteSpace(EmpID))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 车牌门禁是否放行
        /// </summary>
        /// <param name="_mac"></param>
        /// <param name="chepai"></param>
        /// <returns></returns>
        public static void GetEmpFKByChepai(tb_iocar_dev _mac, string chepai, ref string EmpID, ref string Gonghao, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                // The window test compares strings, so M6+' '+M7 must use the same yyyy-MM-dd
                // HH:mm layout as the formatted current time. An empty DBName queries the current
                // database; any other name becomes a bracketed prefix.
                string sql = string.Format(@"select EmpID, RIGHT('0000000'+cardnumber,10) AS cardnumber,Name,FK,Kaoqinhao ,Gonghao,Shenfenzheng
            FROM {0}dbo.EmpInfo WHERE  chepai_1=@chepai_1  AND  (FK=1 AND M15='同意'  AND (M6+' '+M7)<='{1}'  AND '{1}'<=(M8+' '+M9))  ", _mac.DBName.ToString() == "" ? "" : ("[" + _mac.DBName + "]."), DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                SqlParameter[] paras = new SqlParameter[]{
                      new SqlParameter("@chepai_1",SqlDbType.VarChar,32)
                    };
                paras[0].Value = chepai;
                DataTable ds = DBUtility.DbHelperSQL.Query(sql, paras).Tables[0];
                // When zero or several rows match, the ref values stay as the caller passed them,
                // so a plate held by two employees is refused.
                if (ds.Rows.Count == 1)
                {
                    EmpID = ds.Rows[0]["EmpID"].ToString();
                    Name = ds.Rows[0]["Name"].ToString();
                    Gonghao = ds.Rows[0]["Gonghao"].ToString();
                    Shenfenzheng = ds.Rows[0]["Shenfenzheng"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller sees only the unchanged ref
                // values.
                DBUtility.LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.人脸钥匙获取命令失败.ToString(), "访客车牌" + chepai + "获取异常:" + ex.Message + ex.StackTrace);
            }
        }

    }
}
