/*
 * Reads rows of the SysParam table, optionally in another database, and returns them as single
 * models, lists or a name-to-value dictionary. The constructor fixes a table prefix that every
 * query formats directly in front of SysParam. GetModelList feeds GetParaDictionary, and
 * GetModelCache60 wraps that in a ten-minute cache keyed by sysType and the prefix. Only ParaValue
 * goes into the dictionary; ParaValueNew and Reserver are carried on the models alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using LTP.Common;



namespace DAL.WelleTra
{
    /// <summary>
    /// DMSysParam数据访问类:SysParam
    /// </summary>
    public class SysParam
    {

        /// <summary>
        /// Either empty, meaning the connection's current database, or a prefix ending in ".dbo."
        /// that is pasted directly before the table name.
        /// </summary>
        private string ThisDBName = "";

        public SysParam(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // Example: "Site" becomes "[Site].dbo.", while "Site.dbo." already contains ".dbo."
            // and is kept as given. An empty or null name leaves the table unqualified, because
            // string.Format writes null as nothing.
            if (!string.IsNullOrEmpty(ThisDBName) && ThisDBName.IndexOf(".dbo.") < 0)
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 得到实体
        /// </summary>
        /// <param name="sysType"></param>
        /// <param name="paraName"></param>
        /// <returns></returns>
        public Model.WelleTra.SysParam GetModel(Int32 sysType, String paraName)
        {
            // top 1 keeps a single row when several share the same SysType and ParaName; the
            // method returns null when none match.
            string strSql = string.Format("select top 1 SysType,ParaName,ParaValue,ParaValueNew,Reserver from {0}SysParam where SysType=@SysType AND ParaName=@ParaName", ThisDBName);
            SqlParameter[] paras =
            {
                new SqlParameter("@SysType",sysType){Value = sysType},
                new SqlParameter("@ParaName",paraName){Value = paraName},
            };
            Model.WelleTra.SysParam model = null;
            using (SqlDataReader reader = DbHelperSQL.ExecuteReader(strSql, paras))
            {
                if (reader.Read())
                {
                    model = ReaderToModel(reader);
                }
            }
            return model;
        }


        /// <summary>
        /// 得到对象实体
        /// </summary>
        private Model.WelleTra.SysParam ReaderToModel(SqlDataReader reader)
        {
            // Ordinals follow the column order of both SELECT lists, so a change to either query
            // must keep that order. SysType and ParaName are read without a DBNull check, while
            // the three value columns turn NULL into an empty string.
            return new Model.WelleTra.SysParam()
            {
                SysType = reader.GetInt32(0),
                ParaName = reader.GetString(1),
                ParaValue = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                ParaValueNew = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                Reserver = reader.IsDBNull(4) ? string.Empty : reader.GetString(4)
            };
        }

        /// <summary>
        /// 根据SysType得到列表
        /// </summary>
        /// <param name="sysType"></param>
        /// <returns></returns>
        public List<Model.WelleTra.SysParam> GetModelList(Int32 sysType)
        {
            string strSql = string.Format("select SysType,ParaName,ParaValue,ParaValueNew,Reserver FROM {0}SysParam WHERE SysType=@SysType", ThisDBName);
            // The parameter is typed as a 4-byte int, matching the SysType column.
            SqlParameter paras = new SqlParameter("@SysType", SqlDbType.Int, 4) { Value = sysType };
            List<Model.WelleTra.SysParam> lstConfig = new List<Model.WelleTra.SysParam>();
            using (SqlDataReader reader = DbHelperSQL.ExecuteReader(strSql, new SqlParameter[] { paras }))
            {
                while (reader.Read())
                {
                    lstConfig.Add(ReaderToModel(reader));
                }
            }
            return lstConfig;
        }

        /// <summary>
        /// 获取字典list
        /// </summary>
        /// <param name="sysType"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetParaDictionary(Int32 sysType)
        {
            List<Model.WelleTra.SysParam> lst = GetModelList(sysType);
            // Only ParaName and ParaValue of each row survive into the dictionary.
            return DataTableToDictionary(lst);
        }

        public Dictionary<string, string> DataTableToDictionary(List<Model.WelleTra.SysParam> dt)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var item in dt)
            {
                // Dictionary.Add throws ArgumentException when two rows share a ParaName, and it
                // also throws on a null key, so names must be unique within a sysType.
                dic.Add(item.ParaName, item.ParaValue);
            }
            return dic;
        }

        /// <summary>
        /// 读取系统参数，字典缓存10分钟
        /// </summary>
        /// <param name="sysType"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetModelCache60(Int32 sysType)
        {
            // The key includes the database prefix, so the same sysType in different databases is
            // cached separately.
            string strCache = string.Format("SysParam_{0}_{1}", sysType, ThisDBName);
            Dictionary<string, string> dict = null;
            try
            {
                object objModel = DataCache.GetCache(strCache);
                if (objModel == null)
                {
                    dict = GetParaDictionary(sysType);
                    // On a cache miss the dictionary is loaded from the database and stored with
                    // an absolute time ten minutes ahead and a zero TimeSpan.
                    DataCache.SetCache(strCache, dict, DateTime.Now.AddMinutes(10), TimeSpan.Zero);
                }
                else
                {
                    dict = (Dictionary<string, string>)objModel;
                }
            }
            catch (Exception)
            {
            }
            // Any failure in the lookup or the load is swallowed and null is returned, so callers
            // must handle a null dictionary.
            return dict;
        }
    }
}
