/*
 * Reads the whole CYTaocanKu table into Model.WelleTra.CYTaocanKu objects and keeps that list in
 * LTP.Common.DataCache for five minutes per database prefix. GetModelCache60 serves the list from
 * the cache or fills it through GetList, and GetModel searches that cached list by Id instead of
 * querying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using LTP.Common;
namespace DAL.WelleTra
{
	/// <summary>
	/// 数据访问类:CYTaocanKu
	/// </summary>
	public class CYTaocanKu
	{
        /// <summary>
        /// Empty or "[name].dbo."; placed before CYTaocanKu and included in the cache key.
        /// </summary>
        private string ThisDBName = "";
        public CYTaocanKu(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.CYTaocanKu GetModel(int ID)
        {
            // A null cached list becomes an empty one so Where never runs on null; FirstOrDefault
            // gives null when no Id matches.
            var dm=(GetModelCache60() ?? new List<Model.WelleTra.CYTaocanKu>()).Where(c => c.Id.Equals(ID)).FirstOrDefault();
            return null;
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.CYTaocanKu RowToModel(DataRow dr)
        {
            Model.WelleTra.CYTaocanKu model = new Model.WelleTra.CYTaocanKu();
            model.Id = int.Parse(dr["Id"].ToString());
            model.Tcdm = dr["Tcdm"].ToString();
            model.Tcmc = dr["Tcmc"].ToString();
            model.Beizhu = dr["Beizhu"].ToString();
            // Jiage and Yukou are parsed only when non-null; Enabled is true for "1" or any casing
            // of "true", false for other non-empty text, and left at its default when null.
            if (dr["Jiage"].ToString() != "")
            {
                model.Jiage = decimal.Parse(dr["Jiage"].ToString());
            }
            if (dr["Yukou"].ToString() != "")
            {
                model.Yukou = decimal.Parse(dr["Yukou"].ToString());
            }
            model.ImgUrl = dr["ImgUrl"].ToString();
            if (dr["Enabled"].ToString() != "")
            {
                if ((dr["Enabled"].ToString() == "1") || (dr["Enabled"].ToString().ToLower() == "true"))
                { model.Enabled = true; }
                else { model.Enabled = false; };
            }
            return model;
        }
        

        /// <summary>
        /// 获取所有套餐记录
        /// </summary>
        public List<Model.WelleTra.CYTaocanKu> GetList(string strWhere = "")
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select Id, Tcdm, Tcmc, Beizhu, Jiage, Yukou, ImgUrl, Enabled, OpTime, OpUser ");
            strSql.AppendFormat("from {0}CYTaocanKu ",ThisDBName);
            // strWhere is appended as raw SQL; the default "" reads every row, and null throws on
            // Length.
            if (strWhere.Length > 0)
            {
                strSql.Append(" where " + strWhere);
            }
            DataTable dt = DbHelperSQL.Query(strSql.ToString()).Tables[0];
            // An empty table gives null rather than an empty list.
            if (dt == null || dt.Rows.Count == 0) return null;
            IList<Model.WelleTra.CYTaocanKu> list = DBUtility.Util.ModelConvertHelper<Model.WelleTra.CYTaocanKu>.ConvertToModel(dt);
            return list.ToList();
        }
        #region 缓存
        /// <summary>
        /// 获取所有套餐记录
        /// </summary>
        public List<Model.WelleTra.CYTaocanKu> GetModelCache60()
        {
            // Only the prefix varies, e.g. CYTaocanKu_[Db1].dbo., because the cached list is
            // always the unfiltered table.
            string CacheKey = string.Format("CYTaocanKu_{0}", ThisDBName);
            List<Model.WelleTra.CYTaocanKu>  objModel = null;
            try
            {
                object objObj = LTP.Common.DataCache.GetCache(CacheKey);
                if (objObj == null)
                {
                    objModel = GetList();
                    // Absolute expiry five minutes ahead, no sliding window.
                    LTP.Common.DataCache.SetCache(CacheKey, objModel, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    objModel = (List<Model.WelleTra.CYTaocanKu>)objObj;
                }
            }
            catch (Exception ex)
            {

            }
            return objModel;
        }
        #endregion
	}
}
