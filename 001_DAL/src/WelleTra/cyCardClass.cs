/*
 * Loads a card class, the set of spending rules for a card type, from the cyCardClass table and
 * keeps it in a five-minute cache. GetModelByCache is the entry point. On a cache miss it calls
 * GetModel, which selects one row for the class number and maps it through RowToModel. RowToModel
 * is public, so it can also map rows read elsewhere, as long as they carry every column it names.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using LTP.Common;

namespace DAL.WelleTra
{
    /// <summary>
    /// 数据访问类:cyCardClass 卡类(消费规则)
    /// </summary>
    public class cyCardClass
    {
        /// <summary>
        /// Holds the finished prefix rather than the raw name, and it is also part of every cache
        /// key built in GetModelByCache.
        /// </summary>
        private string ThisDBName = "";
        public cyCardClass(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // Becomes a prefix such as "[Name].dbo." written directly before table names. An
                // empty name leaves tables to resolve in the connection's default database.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        private Model.WelleTra.cyCardClass GetModel(string ClassNO)
        {
            StringBuilder strSql = new StringBuilder();
            // The column list and RowToModel must agree: a column RowToModel reads that is missing
            // here makes dr[...] throw ArgumentException.
            strSql.AppendFormat(@"select top 1 ClassNO,ClassName,DayOnce,MaxJeOnce,DayTotal,CardJeMin,CardJeMax,Xfjg,zk,je1,je2,je3,je4,bzje,wbyxjc,wbdkje,
                dje1,dje2,dje3,dje4,wbdkje1,wbdkje2,wbdkje3,wbdkje4,CCCSLimit1,CCCSLimit2,CCCSLimit3,CCCSLimit4,dje1Gs,dje2Gs,dje3Gs,dje4Gs,
                cc1TimeS,cc1TimeE,cc2TimeS,cc2TimeE,cc3TimeS,cc3TimeE,cc4TimeS,cc4TimeE from {0}cyCardClass ", ThisDBName);
            // With top 1 and no order by, only one row comes back even if a class number appears
            // more than once.
            strSql.Append(" where ClassNO=@ClassNO ");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassNO", SqlDbType.VarChar,50)			};
            parameters[0].Value = ClassNO;

            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // No matching row gives null rather than an empty model.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return RowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A NULL column leaves the model default; flags are true for "1" or "true".
        /// </summary>
        public Model.WelleTra.cyCardClass RowToModel(DataRow dr)
        {
            Model.WelleTra.cyCardClass model = new Model.WelleTra.cyCardClass();
            // ClassNO is trimmed, so a padded value such as "01  " becomes "01"; ClassName is kept
            // as stored.
            model.ClassNO = dr["ClassNO"].ToString().Trim();
            model.ClassName = dr["ClassName"].ToString();
            // A non-empty value is parsed with the current culture, so text that is not a number
            // throws FormatException; "12.50" gives 12.50m for the decimal fields.
            if (dr["DayOnce"].ToString() != "") model.DayOnce = int.Parse(dr["DayOnce"].ToString());
            if (dr["MaxJeOnce"].ToString() != "") model.MaxJeOnce = decimal.Parse(dr["MaxJeOnce"].ToString());
            if (dr["DayTotal"].ToString() != "") model.DayTotal = decimal.Parse(dr["DayTotal"].ToString());
            if (dr["CardJeMin"].ToString() != "") model.CardJeMin = decimal.Parse(dr["CardJeMin"].ToString());
            if (dr["CardJeMax"].ToString() != "") model.CardJeMax = decimal.Parse(dr["CardJeMax"].ToString());
            if (dr["Xfjg"].ToString() != "") model.Xfjg = int.Parse(dr["Xfjg"].ToString());
            if (dr["zk"].ToString() != "") model.zk = decimal.Parse(dr["zk"].ToString());
            if (dr["je1"].ToString() != "") model.je1 = decimal.Parse(dr["je1"].ToString());
            if (dr["je2"].ToString() != "") model.je2 = decimal.Parse(dr["je2"].ToString());
            if (dr["je3"].ToString() != "") model.je3 = decimal.Parse(dr["je3"].ToString());
            if (dr["je4"].ToString() != "") model.je4 = decimal.Parse(dr["je4"].ToString());
            if (dr["bzje"].ToString() != "") model.bzje = decimal.Parse(dr["bzje"].ToString());
            if (dr["wbyxjc"].ToString() != "")
            {
                // A bit column reads as "True", which lowers to "true" and gives true; an int
                // column with 1 reads "1" and also gives true; "0" or "False" gives false.
                model.wbyxjc = (dr["wbyxjc"].ToString() == "1") || (dr["wbyxjc"].ToString().ToLower() == "true");
            }
            if (dr["wbdkje"].ToString() != "") model.wbdkje = decimal.Parse(dr["wbdkje"].ToString());
            if (dr["dje1"].ToString() != "") model.dje1 = decimal.Parse(dr["dje1"].ToString());
            if (dr["dje2"].ToString() != "") model.dje2 = decimal.Parse(dr["dje2"].ToString());
            if (dr["dje3"].ToString() != "") model.dje3 = decimal.Parse(dr["dje3"].ToString());
            if (dr["dje4"].ToString() != "") model.dje4 = decimal.Parse(dr["dje4"].ToString());
            if (dr["wbdkje1"].ToString() != "") model.wbdkje1 = decimal.Parse(dr["wbdkje1"].ToString());
            if (dr["wbdkje2"].ToString() != "") model.wbdkje2 = decimal.Parse(dr["wbdkje2"].ToString());
            if (dr["wbdkje3"].ToString() != "") model.wbdkje3 = decimal.Parse(dr["wbdkje3"].ToString());
            if (dr["wbdkje4"].ToString() != "") model.wbdkje4 = decimal.Parse(dr["wbdkje4"].ToString());
            if (dr["CCCSLimit1"].ToString() != "") model.CCCSLimit1 = int.Parse(dr["CCCSLimit1"].ToString());
            if (dr["CCCSLimit2"].ToString() != "") model.CCCSLimit2 = int.Parse(dr["CCCSLimit2"].ToString());
            if (dr["CCCSLimit3"].ToString() != "") model.CCCSLimit3 = int.Parse(dr["CCCSLimit3"].ToString());
            if (dr["CCCSLimit4"].ToString() != "") model.CCCSLimit4 = int.Parse(dr["CCCSLimit4"].ToString());
            // These take ToString directly, so a NULL column becomes "" rather than null.
            model.dje1Gs = dr["dje1Gs"].ToString();
            model.dje2Gs = dr["dje2Gs"].ToString();
            model.dje3Gs = dr["dje3Gs"].ToString();
            model.dje4Gs = dr["dje4Gs"].ToString();
            model.cc1TimeS = dr["cc1TimeS"].ToString();
            model.cc1TimeE = dr["cc1TimeE"].ToString();
            model.cc2TimeS = dr["cc2TimeS"].ToString();
            model.cc2TimeE = dr["cc2TimeE"].ToString();
            model.cc3TimeS = dr["cc3TimeS"].ToString();
            model.cc3TimeE = dr["cc3TimeE"].ToString();
            model.cc4TimeS = dr["cc4TimeS"].ToString();
            model.cc4TimeE = dr["cc4TimeE"].ToString();
            return model;
        }

        /// <summary>
        /// 得到缓存的卡类实体
        /// </summary>
        public Model.WelleTra.cyCardClass GetModelByCache(string ClassNO)
        {
            // The database prefix is part of the key, so the same class number in two databases
            // is cached separately.
            string CacheKey = string.Format("cyCardClass_{0}_{1}", ClassNO, ThisDBName);
            Model.WelleTra.cyCardClass objModel = null;
            // The catch also covers the cache calls, so if SetCache throws after GetModel has
            // loaded a model, that loaded model is still returned.
            try
            {
                object objObj = DataCache.GetCache(CacheKey);
                if (objObj == null)
                {
                    objModel = GetModel(ClassNO);
                    // Absolute expiry of five minutes with no sliding window.
                    DataCache.SetCache(CacheKey, objModel, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    objModel = (Model.WelleTra.cyCardClass)objObj;
                }
            }
            catch (Exception ex)
            {

            }
            // Callers get null when no row matches or when the query throws.
            return objModel;
        }
    }
}
