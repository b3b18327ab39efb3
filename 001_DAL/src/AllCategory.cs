/*
 * Reads rows of the AllCategory table and keeps a list of them for each GroupName in DataCache.
 * The rows can come from the connection's database or from a named one. The constructor turns a
 * database name into a prefix that every query puts in front of its table names. Group lists are
 * cached under the key prefix_GroupName for a number of minutes the caller chooses. ReSetMacCache
 * overwrites that entry with an already-expired empty list. GetModelListForCW first recomputes the
 * ParkType occupancy counts in the table and then reads them.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using DBUtility; //Please add references
using Model;
using LTP.Common;

namespace DAL
{
    /// <summary>
    /// 数据访问类:AllCategory
    /// </summary>
    public class AllCategory
    {
        /// <summary>
        /// Table prefix that is either empty or ends in .dbo. It is joined directly in front of
        /// table names in every query.
        /// </summary>
        public string ThisDBName = "";

        public AllCategory(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // Example: "Park01" becomes "[Park01].dbo.", while "[Park01].dbo." is kept as it is
            // because it already contains .dbo. A null or empty name adds nothing, so tables
            // resolve in the connection's database.
            if (!String.IsNullOrEmpty(ThisDBName) && ThisDBName.IndexOf(".dbo.") < 0)
            {
                ThisDBName = String.Format("[{0}].dbo.", ThisDBName);
            }
        }

        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int CategoryID)
        {
            string sql = "select count(1) from  " + ThisDBName + "AllCategory where CategoryID=@CategoryID";
            SqlParameter pr = new SqlParameter("@CategoryID", SqlDbType.Int, 4) { Value = CategoryID };
            return DbHelperSQL.Exists(sql, pr);
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.AllCategory GetModel(int CategoryID)
        {

            // The column order here must match the ordinals that ReaderToModel reads.
            string sql = "select top 1 CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4, CLTotal, ZCLTotal, LCLTotal from " + ThisDBName + "AllCategory where CategoryID=@CategoryID";
            SqlParameter pr = new SqlParameter("@CategoryID", SqlDbType.Int, 4) { Value = CategoryID };

            Model.AllCategory model = null;
            using (SqlDataReader dr = DbHelperSQL.ExecuteReader(sql, pr))
            {
                // When no row matches, model stays null and null is returned.
                if (dr.Read())
                {
                    model = ReaderToModel(dr);
                }
            }

            return model;
        }


        public List<Model.AllCategory> GetModelList(string GroupName)
        {
            bool isFromCache = false;
            // Uses a 30-minute cache lifetime and throws away the flag that says whether the list
            // came from the cache.
            return GetModelList(GroupName, 30, ref isFromCache);
        }


        public List<Model.AllCategory> GetModelListForCW(string GroupName, int min, ref bool isFromCache)
        {
            // This is the same cache key GetModelList uses for the same group, so whichever method
            // fills the entry first serves both. The occupancy update below runs only when the
            // entry is missing.
            string CacheKey = String.Format("{0}_{1}", this.ThisDBName, GroupName);

            List<Model.AllCategory> list = new List<Model.AllCategory>();
            object objModel = DataCache.GetCache(CacheKey);
            isFromCache = false;
            if (objModel == null)
            {
                // An exception from the update is caught and ignored, so the read below still runs
                // with whatever totals are stored.
                try
                {
                    // Because of the left join, a category with no matching detail rows gets a
                    // ZCLTotal of 0.
                    String sql2 = "UPDATE a SET ZCLTotal=ISNULL(b.n,0)\r\n                FROM " + this.ThisDBName + "AllCategory a\r\n                LEFT JOIN (SELECT park_id,COUNT(*) AS n FROM " + this.ThisDBName + "tb_ParkCarDetail WHERE intout=0 GROUP BY park_id\r\n                ) b ON a.CategoryID=b.park_id\r\n                WHERE a.GroupName='ParkType' AND a.Deleted=0 \r\n                UPDATE " + this.ThisDBName + "AllCategory SET LCLTotal= CLTotal-ZCLTotal  WHERE GroupName='ParkType' AND Deleted=0";
                    // Two statements run as one batch on non-deleted ParkType rows. The first
                    // counts tb_ParkCarDetail rows with intout=0 for each park_id into ZCLTotal.
                    // The second sets LCLTotal to CLTotal minus that count. For example, CLTotal
                    // 50 with 12 matching rows gives ZCLTotal 12 and LCLTotal 38.
                    DbHelperSQL.ExecuteSql(sql2);
                }
                catch (Exception) { }

                string sql = "select CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4, CLTotal, ZCLTotal, LCLTotal from " + this.ThisDBName + "AllCategory where GroupName=@GroupName and Deleted=0";
                SqlParameter param = new SqlParameter("@GroupName", SqlDbType.VarChar, 50) { Value = GroupName };
                using (SqlDataReader dr = DbHelperSQL.ExecuteReader(sql, param))
                {
                    while (dr.Read())
                    {
                        list.Add(ReaderToModel(dr));
                    }
                }

                // Stored with an expiry of now plus min minutes. The list is cached even when it
                // is empty, so a group with no rows is not queried again until the entry expires.
                DataCache.SetCache(CacheKey, list, DateTime.Now.AddMinutes(min), TimeSpan.Zero);


            }
            else
            {
                list = (List<Model.AllCategory>)objModel;
                isFromCache = true;
            }
            return list;
        }

        /// <summary>
        /// Same caching as GetModelListForCW but without the occupancy refresh, so the totals it
        /// returns are whatever the table last held.
        /// </summary>
        public List<Model.AllCategory> GetModelList(String GroupName,int min, ref bool isFromCache)
        {
            string CacheKey = String.Format("{0}_{1}", this.ThisDBName, GroupName);

            List<Model.AllCategory> list = new List<Model.AllCategory>();
            object objModel = DataCache.GetCache(CacheKey);
            isFromCache = false;
            if (objModel == null)
            {
                string sql = "select CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4, CLTotal, ZCLTotal, LCLTotal from " + this.ThisDBName + "AllCategory where GroupName=@GroupName and Deleted=0";
                SqlParameter param = new SqlParameter("@GroupName", SqlDbType.VarChar, 50) { Value = GroupName };
                using (SqlDataReader dr = DbHelperSQL.ExecuteReader(sql, param))
                {
                    while (dr.Read())
                    {
                        list.Add(ReaderToModel(dr));
                    }
                }


                DataCache.SetCache(CacheKey, list, DateTime.Now.AddMinutes(min), TimeSpan.Zero);
            }
            else
            {
                list = (List<Model.AllCategory>)objModel;
                isFromCache = true;
            }
            return list;
        }

        /// <summary>
        /// Writes an empty list, whose expiry is already one minute in the past, under the key that
        /// both list methods read. The next read for this group then finds no live entry and
        /// rebuilds it.
        /// </summary>
        public void ReSetMacCache(string GroupName)
        {
            string CacheKey = String.Format("{0}_{1}", this.ThisDBName, GroupName);

            List<Model.AllCategory> list = new List<Model.AllCategory>();
            DataCache.SetCache(CacheKey, list, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }

        /// <summary>
        /// 从db.reader得到model
        /// </summary>
        private Model.AllCategory ReaderToModel(SqlDataReader reader)
        {
            // Columns are read by position. Only M1 to M4 allow NULL; a NULL in any other column
            // makes its Get call throw.
            Model.AllCategory model = new Model.AllCategory() {
                CategoryID = reader.GetInt32(0),
                CategoryCode = reader.GetString(1),
                CategoryName = reader.GetString(2),
                GroupName = reader.GetString(3),
                Remark = reader.GetString(4),
                Deleted = reader.GetBoolean(5),
                Rank = reader.GetInt32(6),
                M1 = reader.IsDBNull(7) ? "" : reader.GetString(7),
                M2 = reader.IsDBNull(8) ? "" : reader.GetString(8),
                M3 = reader.IsDBNull(9) ? "" : reader.GetString(9),
                M4 = reader.IsDBNull(10) ? "" : reader.GetString(10),
                CLTotal = reader.GetInt32(11),
                ZCLTotal = reader.GetInt32(12),
                LCLTotal = reader.GetInt32(13),
            };

            return model;
        }


        #endregion  BasicMethod
    }
}
