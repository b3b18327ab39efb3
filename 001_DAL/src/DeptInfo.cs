/*
 * Looks up the name of the root department (deptid 0) for the database a device record points to,
 * and caches it per database for 60 minutes.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using DBUtility;
using LTP.Common;

namespace DAL
{
    public class DeptInfo
    {
        public static String GetRootDeptName( Model.ElveDor.tb_iocar_dev _mac)
        { 
            // The cache key is built from DBName while the query prefix comes from DBNameStr, so
            // devices with the same DBName share one cached name. A null _mac throws here, outside
            // the try.
            String CacheKey = String.Format("GetRootDeptName{0}", _mac.DBName);
            String DeptName = ""; 
            // Errors from the cache or the query are caught and leave DeptName as "", which is
            // then returned.
            try
            {
                Object objModel = DataCache.GetCache(CacheKey);
                if (objModel == null)
                {
                    String sqlstr = String.Format("select DeptName from {0}deptinfo where deptid=0", _mac.DBNameStr);
                    SqlParameter[] parameters1 = { };
                    DataTable dt1 = DbHelperSQL.Query(sqlstr, parameters1).Tables[0];

                    // Only exactly one matching row counts. Zero or several rows give "" and
                    // nothing is cached, so the query runs again on the next call.
                    if (dt1.Rows.Count == 1)
                    {
                        DeptName = dt1.Rows[0]["DeptName"].ToString();
                        DataCache.SetCache(CacheKey, DeptName, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                    }
                    else
                    {
                        DeptName = "";
                    }
                }
                else
                {
                    DeptName = (String)objModel;
                }
                
            }
            catch (Exception) { }

            return DeptName;
        }
    }
}
