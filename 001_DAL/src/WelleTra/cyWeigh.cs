/*
 * Stores a weight per EmpID and Rq in cyWeigh, skipping the insert when an identical EmpID, Rq and
 * Weigh row already exists.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL.WelleTra
{
  /// <summary>
    /// 称重
    /// </summary>
    public class cyWeigh
    {
        private string ThisDBName = "";
        public cyWeigh(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 是否存在相同的重量记录
        /// </summary>
        public bool Exists(int EmpID, DateTime Rq, decimal Weigh)
        {
            StringBuilder strSql = new StringBuilder();
            // Rq is matched exactly as a DateTime, time included, and Weigh as decimal(5,2), which
            // holds values up to 999.99.
            strSql.AppendFormat(" SELECT count(1) FROM {0}cyWeigh WHERE  EmpID=@EmpID and Rq=@Rq  and Weigh=@Weigh ", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int){Value=EmpID},
					new SqlParameter("@Weigh", SqlDbType.Decimal){Value=Weigh, Precision=5, Scale=2},
					new SqlParameter("@Rq", SqlDbType.DateTime){Value=Rq}};
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        public bool Add(int EmpID, decimal Weigh, DateTime Rq)
        {
            // An identical existing row counts as success, so repeating a call returns true
            // without adding a second row.
            if (Exists(EmpID, Rq, Weigh)) return true;
            string add = string.Format(@"
            INSERT INTO {0}[cyWeigh]([EmpID],[Weigh],[Rq],[AddTime])VALUES(@EmpID,@Weigh,@Rq,@AddTime) ", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int){Value=EmpID},
					new SqlParameter("@Weigh", SqlDbType.Decimal){Value=Weigh, Precision=5, Scale=2},
					new SqlParameter("@Rq", SqlDbType.DateTime){Value=Rq},
					new SqlParameter("@AddTime", SqlDbType.DateTime){Value=DateTime.Now}};

            // AddTime is DateTime.Now on the calling machine; true when the insert affected at
            // least one row.
            return DbHelperSQL.ExecuteSql(add.ToString(), parameters) > 0;
        }
    }
}
