/*
 * Loads one row of the MachinesPsPara table by ID into a Model.MachinesPsPara, with an optional
 * 90-second cache in front. The constructor turns a database name into a prefix for the table
 * name. GetModel binds the ID as a parameter, runs the query through DbHelperSQL and passes the
 * first row to RowToModel for conversion. GetModelCache60 wraps GetModel, keying cache entries by
 * both ID and prefix.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using Model.WelleTra;
using LTP.Common;
namespace DAL
{
    /// <summary>
    /// 数据访问类:MachinesPsPara
    /// </summary>
    public class MachinesPsPara
    {

        /// <summary>
        /// Left empty, the table name stays unqualified and the query runs against the connection's
        /// default database.
        /// </summary>
        private string ThisDBName = "";
        public MachinesPsPara(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // For example, "Sales" becomes "[Sales].dbo.". Any "]" is doubled so the bracketed
                // identifier cannot be closed early, since this prefix is spliced into the SQL
                // text rather than bound as a parameter.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName.Replace("]", "]]"));
            }
        }


        #region  BasicMethod

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.MachinesPsPara GetModel(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            // This column list must include every name RowToModel indexes, or dr[...] throws for
            // the missing column.
            strSql.Append("select ID, Name, url, wsurl, txfs, txfsgs, sbjl, gjglypsd, glypsd, mjjspsd, htjc, dbfz, kzfz, htfz, chdfz, zlfz, Modifytime, Deleted, DeleteDate  ");
            strSql.AppendFormat("  from {0}MachinesPsPara ", ThisDBName);
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)
			};
            parameters[0].Value = ID;

            cyFaceFeeRule model = new cyFaceFeeRule();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // A missing ID gives null; if several rows match, only the first is converted.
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
        /// 得到一个对象实体
        /// </summary>
        public Model.MachinesPsPara RowToModel(DataRow dr)
        {
            Model.MachinesPsPara model = new Model.MachinesPsPara();
            // DBNull.ToString() yields "", so a null column leaves the model's default value
            // instead of making the Parse call throw.
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            model.mjjspsd = dr["mjjspsd"].ToString();
            if (dr["htjc"].ToString() != "")
            {
                // Accepts "1" or "true" in any letter case. Any other non-empty text, such as "0"
                // or "False", gives false.
                if ((dr["htjc"].ToString() == "1") || (dr["htjc"].ToString().ToLower() == "true"))
                {
                    model.htjc = true;
                }
                else
                {
                    model.htjc = false;
                }
            }
            if (dr["dbfz"].ToString() != "")
            {
                // decimal.Parse reads the text with the current culture; text it cannot read
                // throws FormatException out of this method.
                model.dbfz = decimal.Parse(dr["dbfz"].ToString());

            }
            if (dr["kzfz"].ToString() != "")
            {
                model.kzfz = decimal.Parse(dr["kzfz"].ToString());

            }
            if (dr["htfz"].ToString() != "")
            {
                model.htfz = decimal.Parse(dr["htfz"].ToString());

            }
            if (dr["chdfz"].ToString() != "")
            {
                model.chdfz = decimal.Parse(dr["chdfz"].ToString());

            }
            if (dr["zlfz"].ToString() != "")
            {
                model.zlfz = decimal.Parse(dr["zlfz"].ToString());

            }
            if (dr["Modifytime"].ToString() != "")
            {
                model.Modifytime = DateTime.Parse(dr["Modifytime"].ToString());

            }
            if (dr["Deleted"].ToString() != "")
            {
                if ((dr["Deleted"].ToString() == "1") || (dr["Deleted"].ToString().ToLower() == "true"))
                {
                    model.Deleted = true;
                }
                else
                {
                    model.Deleted = false;
                }
            }
            if (dr["DeleteDate"].ToString() != "")
            {
                model.DeleteDate = DateTime.Parse(dr["DeleteDate"].ToString());
            }
            // String columns are copied as-is, so a DBNull arrives as "" rather than null.
            model.Name = dr["Name"].ToString();
            model.url = dr["url"].ToString();
            model.wsurl = dr["wsurl"].ToString();
            if (dr["txfs"].ToString() != "")
            {
                model.txfs = int.Parse(dr["txfs"].ToString());
            }
            if (dr["txfsgs"].ToString() != "")
            {
                model.txfsgs = int.Parse(dr["txfsgs"].ToString());
            }
            if (dr["sbjl"].ToString() != "")
            {
                model.sbjl = int.Parse(dr["sbjl"].ToString());
            }
            model.gjglypsd = dr["gjglypsd"].ToString();
            model.glypsd = dr["glypsd"].ToString();

            return model;
        }

        #endregion  BasicMethod



        /// <summary>
        /// 得到一个对象实体 Cache90 秒
        /// </summary>
        public Model.MachinesPsPara GetModelCache60(int ID)
        {
            // The prefix is part of the key, so the same ID in different databases gets separate
            // entries. For example, ID 5 with database Sales gives
            // "MachinesPsPara_5_[Sales].dbo.".
            string CachedKey = string.Format("MachinesPsPara_{0}_{1}", ID, ThisDBName);
            Model.MachinesPsPara model = null;
            try
            {
                object objModel = DataCache.GetCache(CachedKey);
                if (objModel == null)
                {
                    // A missing row stores null, and a null read reloads, so an absent ID is
                    // queried again on every call.
                    model = GetModel(ID);
                    // The entry expires 90 seconds after it is loaded.
                    DataCache.SetCache(CachedKey, model, DateTime.Now.AddSeconds(90), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.MachinesPsPara)objModel;
                }
            }
            catch (Exception)
            {
            }
            return model;
        }

    }
}
