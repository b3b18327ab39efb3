/*
 * Reads and updates cyDiancan rows joined with CYTaocan for one Canci, Shitang and calendar day.
 * GetList returns one user's rows whose Yiling is 0, and UpdateState writes Yiling, LingyongRiqi
 * and DeviceNo back onto rows by Id. GetBaseList returns every row for that Canci, day and Shitang
 * in a smaller shape, and GetBaseModelCache60 keeps that result in LTP.Common.DataCache for 30
 * minutes. All queries place the ThisDBName prefix set in the constructor before each table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL.WelleTra
{
	/// <summary>
	/// 数据访问类:CYDiancan
	/// </summary>
	public class CYDiancan
	{
        /// <summary>
        /// Either empty or "[name].dbo."; "[Db1].dbo." turns {0}cyDiancan into [Db1].dbo.cyDiancan,
        /// while null or empty input leaves table names unqualified for the connection's own
        /// database.
        /// </summary>
        private string ThisDBName = "";
        public CYDiancan(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        public Model.WelleTra.CYDiancan RowToModel(DataRow dr)
        {
            Model.WelleTra.CYDiancan model = new Model.WelleTra.CYDiancan();
            // Id, UserId, TcId, Fenshu, Yiling, WeiFenshu and Jiage are parsed without a blank
            // check, so a DBNull (printed as "") throws FormatException; WeiFenshu exists only
            // because GetList's query computes it.
            model.Id = int.Parse(dr["Id"].ToString());
            model.UserId = int.Parse(dr["UserId"].ToString());
            model.Riqi = dr["Riqi"].ToString();
            model.Shitang = dr["Shitang"].ToString();
            model.JgName = dr["JgName"].ToString();
            model.Canci = dr["Canci"].ToString();
            model.CCName = dr["CCName"].ToString();
            model.TcId = int.Parse(dr["TcId"].ToString());
            model.Tcdm = dr["Tcdm"].ToString();
            model.Tcmc = dr["Tcmc"].ToString();
            // Yukou and BZYukou are parsed only when non-null, so a null leaves the model default.
            if (dr["Yukou"].ToString() != "")
            {
                model.Yukou = decimal.Parse(dr["Yukou"].ToString());
            }
            if (dr["BZYukou"].ToString() != "")
            {
                model.BZYukou = decimal.Parse(dr["BZYukou"].ToString());
            }
            model.Fenshu = int.Parse(dr["Fenshu"].ToString());
            model.Yiling = int.Parse(dr["Yiling"].ToString());
            model.WeiFenshu = int.Parse(dr["WeiFenshu"].ToString());
            model.DeviceNo = dr["DeviceNo"].ToString();
            model.Jiage = decimal.Parse(dr["Jiage"].ToString());
            return model;
        }
        /// <summary>
        /// 得到某餐次的记录
        /// </summary>
        public List<Model.WelleTra.CYDiancan> GetList(string cc, string shitang, DateTime jjDate, int EmpID)
        {
            // Riqi is compared as yyyy-MM-dd text (style 120 cut to 10 chars), so time parts are
            // ignored on both sides; Yiling=0 makes WeiFenshu equal Fenshu for every returned row,
            // and the inner joins drop rows lacking a CYTaocan, cyCanCi or cyjg match.
            string getListStr = string.Format(@"
            select dc.Id ,dc.UserId, 
convert(char(10), dc.Riqi, 120) as Riqi, tc.Shitang, jg.JgName, tc.Canci, cc.CCName,
tc.Tcdm,dc.TcId, tc.Tcmc, dc.Yukou, dc.BZYukou, tc.Jiage, dc.Fenshu ,dc.Yiling,dc.Fenshu-dc.Yiling AS WeiFenshu ,dc.LingyongRiqi,dc.DeviceNo
from {0}cyDiancan dc
INNER JOIN {0}CYTaocan tc on dc.TcId=tc.Id
INNER JOIN {0}cyCanCi cc on tc.Canci=cc.XH
INNER JOIN {0}cyjg jg ON tc.Shitang=jg.Jgbh
where tc.Canci=@Canci and  dc.Yiling=0 and convert(char(10), dc.Riqi, 120)=@Riqi and dc.UserId=@UserId and tc.Shitang=@Shitang", ThisDBName);
            // A null cc or shitang is sent as "", which matches only columns holding an empty
            // string.
            SqlParameter[] parameters = {
					new SqlParameter("@Canci", cc ?? ""),
					new SqlParameter("@Riqi", jjDate.ToString("yyyy-MM-dd")),
					new SqlParameter("@UserId", SqlDbType.Int){Value=EmpID},
					new SqlParameter("@Shitang", shitang ?? "")};
            DataTable dt = DbHelperSQL.Query(getListStr, parameters).Tables[0];
            // No rows gives null, not an empty list.
            if (dt == null || dt.Rows.Count == 0) return null;
            IList<Model.WelleTra.CYDiancan> ss = DBUtility.Util.ModelConvertHelper<Model.WelleTra.CYDiancan>.ConvertToModel(dt);
            return ss.ToList();
        }
        /// <summary>
        /// 更改约餐状态
        /// </summary>
        public bool UpdateState(List<Model.WelleTra.CYDiancan> list, string jyRq, int macID)
        {
            // Stays false for an empty list, and for a null list whose foreach throws inside the
            // try.
            bool ret = false;
            try
            {
                string sql = "";
                foreach (var item in list)
                {
                    // Each item gets its own ExecuteSql call with Yiling set to its Fenshu; rows
                    // updated before an exception stay updated, and true is returned if at least
                    // one call finished.
                    sql = string.Format("UPDATE {0}cyDiancan SET Yiling=@Yiling,LingyongRiqi=@LingyongRiqi,DeviceNo=@DeviceNo WHERE ID=@ID ", ThisDBName);
                    SqlParameter[] parameters = {
					        new SqlParameter("@Yiling", SqlDbType.Int){Value=item.Fenshu},
					        new SqlParameter("@LingyongRiqi", jyRq ?? ""),
					        new SqlParameter("@DeviceNo", macID.ToString()),
					        new SqlParameter("@ID", SqlDbType.Int){Value=item.Id}};
                    DbHelperSQL.ExecuteSql(sql, parameters);
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        #region  买菜网站用
        public Model.WelleTra.CYDiancanBase RowToBaseModel(DataRow dr)
        {
            Model.WelleTra.CYDiancanBase model = new Model.WelleTra.CYDiancanBase();
            model.Id = int.Parse(dr["Id"].ToString());
            model.UserId = int.Parse(dr["UserId"].ToString());
            model.Riqi = dr["Riqi"].ToString();
            model.Shitang = dr["Shitang"].ToString();
            model.Canci = dr["Canci"].ToString();
            return model;
        }
        /// <summary>
        /// 得到某餐次的记录（买菜网站用）
        /// </summary>
        public List<Model.WelleTra.CYDiancanBase> GetBaseList(string cc, string shitang, DateTime jjDate)
        {
            // Same join and day match as GetList but with no UserId or Yiling filter, so every row
            // for that Canci, day and Shitang is returned.
            string getListStr = string.Format(@"select dc.Id ,dc.UserId,convert(char(10), dc.Riqi, 120) Riqi, tc.Shitang, tc.Canci
from {0}cyDiancan dc
INNER JOIN {0}CYTaocan tc on dc.TcId=tc.Id
where tc.Canci=@Canci and convert(char(10), dc.Riqi, 120)=@Riqi and tc.Shitang=@Shitang", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@Canci", cc ?? ""),
					new SqlParameter("@Riqi", jjDate.ToString("yyyy-MM-dd")),
					new SqlParameter("@Shitang", shitang ?? "")};
            DataTable dt = DbHelperSQL.Query(getListStr, parameters).Tables[0];
            if (dt == null || dt.Rows.Count == 0) return null;
            IList<Model.WelleTra.CYDiancanBase> ss = DBUtility.Util.ModelConvertHelper<Model.WelleTra.CYDiancanBase>.ConvertToModel(dt);
            return ss.ToList();
        }
        /// <summary>
        /// 得到某餐次的记录（买菜网站用）
        /// </summary>
        public List<Model.WelleTra.CYDiancanBase> GetBaseModelCache60(string cc, string Shitang, DateTime jjDate)
        {

            // Prefix "[Db1].dbo.", cc "2" and Shitang "01" give
            // CYDiancanBase_[Db1].dbo._2_<yyyyMMdd>_01, one entry per database, Canci, day and
            // Shitang.
            string CacheKey = string.Format("CYDiancanBase_{0}_{1}_{2}_{3}", ThisDBName, cc, jjDate.ToString("yyyyMMdd"), Shitang);
            List<Model.WelleTra.CYDiancanBase> objModel = null;
            try
            {
                object objObj = LTP.Common.DataCache.GetCache(CacheKey);
                if (objObj == null)
                {
                    objModel = GetBaseList(cc, Shitang, jjDate);
                    // A null result is not stored, so an empty query is repeated on the next call.
                    if (null != objModel)
                    {
                        // Absolute expiry 30 minutes ahead, no sliding window.
                        LTP.Common.DataCache.SetCache(CacheKey, objModel, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
                    }
                }
                else
                {
                    objModel = (List<Model.WelleTra.CYDiancanBase>)objObj;
                }
            }
            catch (Exception ex)
            {

            }
            // Any exception leaves objModel as it was, so callers get null or the freshly read
            // list, never an exception.
            return objModel;
        }

        #endregion

    }
}
