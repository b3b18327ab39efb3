/*
 * Reads time-window rows from the cyCanCi table and counts matching cyBill records for a card
 * within a window on the current day. Every table name is prefixed with the database qualifier
 * built in the constructor, so one instance targets one database. GetModel turns a time of day
 * into a window by scanning the list from GetModelCache60. GetModelCache60 serves a cached copy of
 * GetList's result for each database and reloads it through GetList when the cache has no entry.
 * RowToModel maps one DataRow field by field, while GetList maps a whole table through
 * ModelConvertHelper.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Linq;
using DBUtility;//Please add references
using static DBUtility.Util;
using LTP.Common;
namespace DAL.WelleTra
{
    /// <summary>
    /// 数据访问类:cyCanCi
    /// </summary>
    public class cyCanCi
    {
        /// <summary>
        /// Holds either an empty string or a "[name].dbo." prefix that is placed directly in front
        /// of every table name in the SQL below.
        /// </summary>
        private string ThisDBName = "";
        public cyCanCi(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // A name such as Db1 becomes "[Db1].dbo.", so queries read [Db1].dbo.cyBill; a null or
            // empty name leaves table names unqualified, in the connection's default database.
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        public int GetXiaoFei(string bTime, string eTime, string cardName, int kh)
        {
            // Both bounds are this machine's current date followed by the given clock text, so
            // bTime "11:00" gives "<today> 11:00" and both ends fall on today's date.
            string fromTime = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + bTime;
            string toTime = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + eTime;
            StringBuilder strSql = new StringBuilder();
            // The bounds are sent as varchar text and compared with rq; the count comes back under
            // the alias a, which the last line reads.
            strSql.AppendFormat("SELECT COUNT(1) a  FROM {0}cyBill WHERE type=6 AND KH=@KH AND rq >= @BeginTime AND rq <=@EndTime AND CardName=@CardName   ", ThisDBName);
            SqlParameter[] paraList ={
                                        new SqlParameter("@BeginTime",SqlDbType.VarChar,20),
                                        new SqlParameter("@EndTime",SqlDbType.VarChar,20),
                                        new SqlParameter("@CardName",SqlDbType.VarChar,10),
                                        new SqlParameter("@KH",SqlDbType.Int,10)
                                     };
            paraList[0].Value = fromTime;
            paraList[1].Value = toTime;
            paraList[2].Value = cardName;
            paraList[3].Value = kh;
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), paraList);
            DataTable dt = ds.Tables[0];
            // COUNT always yields exactly one row, so row 0 exists even when nothing matches, and
            // the method then returns 0.
            return int.Parse(dt.Rows[0]["a"].ToString());
        }
        public Model.WelleTra.cyCanCi GetModel(string time)
        {
            // Normalises the input to zero-padded "HH:mm" so that string comparison orders times
            // as clock times; text that DateTime.Parse cannot read throws FormatException.
            string xtime = DateTime.Parse(time).ToString("HH:mm");
            var list = GetModelCache60();
            if (list == null)
                return null;
            foreach (var model in list)
            {
                // A window whose BeginTime sorts at or before its EndTime lies within one day;
                // both bounds are inclusive, so 11:00–13:00 matches 11:00, 12:30 and 13:00.
                if (string.Compare(model.BeginTime, model.EndTime) <= 0)
                {
                    if (string.Compare(model.BeginTime, xtime) <= 0 && string.Compare(xtime, model.EndTime) <= 0)
                        return model;
                }
                else
                {
                    // Otherwise the window wraps past midnight: 22:00–02:00 matches 23:30 through
                    // the first test, up to "24:00", and 01:15 through the second, from "00:00".
                    // The first matching window in list order wins.
                    if ((string.Compare(model.BeginTime, xtime) <= 0 && string.Compare(xtime, "24:00") <= 0) || (string.Compare("00:00", xtime) <= 0 && string.Compare(xtime, model.EndTime) <= 0))
                        return model;
                }
            }
            return null;
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.cyCanCi RowToModel(DataRow dr)
        {
            // A DBNull column becomes an empty string through ToString, so the guarded fields
            // below keep their model defaults when the column is null.
            Model.WelleTra.cyCanCi model = new Model.WelleTra.cyCanCi();
            model.XH = dr["XH"].ToString();
            model.CCName = dr["CCName"].ToString();
            model.BeginTime = dr["BeginTime"].ToString();
            model.EndTime = dr["EndTime"].ToString();
            if (dr["AutoDE"].ToString() != "")
            {
                model.AutoDE = decimal.Parse(dr["AutoDE"].ToString());
            }
            model.bak = dr["bak"].ToString();
            if (dr["wbyxjc"].ToString() != "")
            {
                // Flags accept "1" or "true" in any letter case; any other non-empty text sets
                // false.
                if ((dr["wbyxjc"].ToString() == "1") || (dr["wbyxjc"].ToString().ToLower() == "true"))
                {
                    model.wbyxjc = true;
                }
                else
                {
                    model.wbyxjc = false;
                }
            }
            if (dr["wbdkje"].ToString() != "")
            {
                model.wbdkje = decimal.Parse(dr["wbdkje"].ToString());
            }
            model.BcBeginTime = dr["bcBeginTime"].ToString();
            model.BcEndTime = dr["bcEndTime"].ToString();
            if (dr["bcje"].ToString() != "")
            {
                model.bcje = decimal.Parse(dr["bcje"].ToString());
            }
            if (dr["bccs"].ToString() != "")
            {
                model.bccs = int.Parse(dr["bccs"].ToString());
            }
            if (dr["bctqfz"].ToString() != "")
            {
                model.bctqfz = int.Parse(dr["bctqfz"].ToString());
            }
            if (dr["bcyxkc"].ToString() != "")
            {
                if ((dr["bcyxkc"].ToString() == "1") || (dr["bcyxkc"].ToString().ToLower() == "true"))
                {
                    model.bcyxkc = true;
                }
                else
                {
                    model.bcyxkc = false;
                }
            }
            if (dr["BcEnable"].ToString() != "")
            {
                if ((dr["BcEnable"].ToString() == "1") || (dr["BcEnable"].ToString().ToLower() == "true"))
                {
                    model.BcEnable = true;
                }
                else
                {
                    model.BcEnable = false;
                }
            }
            return model;
        }
        public System.Collections.Generic.List<Model.WelleTra.cyCanCi> GetList(string strWhere = "", string strOrderby = " XH ")
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select XH,CCName,BeginTime,EndTime,AutoDE,bak,wbyxjc,wbdkje,bcBeginTime,bcEndTime,bcje,bccs,bctqfz,bcyxkc,BcEnable from {0}cyCanCi ", ThisDBName);
            // An empty strWhere or strOrderby drops that clause; the default orders by XH, which
            // sets the order that GetModel scans.
            if (strWhere.Length > 0)
            {
                strSql.Append(" where " + strWhere);
            }
            if (strOrderby.Length > 0)
            {
                strSql.Append(" ORDER by  " + strOrderby);
            }
            DataTable dt = DbHelperSQL.Query(strSql.ToString()).Tables[0];
            // No rows gives null rather than an empty list, and GetModel checks for that.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            var dataList = ModelConvertHelper<Model.WelleTra.cyCanCi>.ConvertToModel(dt);
            var mdoelList = dataList.ToList();
            return mdoelList;
        }
        public System.Collections.Generic.List<Model.WelleTra.cyCanCi> GetModelCache60()
        {
            // The key includes the database prefix, for example "cyCanCi_[Db1].dbo.", so each
            // database gets its own cached list.
            string key = string.Format("cyCanCi_{0}", ThisDBName);
            System.Collections.Generic.List<Model.WelleTra.cyCanCi> model = null;
            try
            {
                object objModel = DataCache.GetCache(key);
                if (objModel == null)
                {
                    model = GetList();
                    // The reloaded list is stored with an expiry five minutes from now and a zero
                    // sliding span.
                    DataCache.SetCache(key, model, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    model = (System.Collections.Generic.List<Model.WelleTra.cyCanCi>)objModel;
                }
            }
            catch (Exception) { }
            return model;
        }
    }
}
