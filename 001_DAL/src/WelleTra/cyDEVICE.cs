/*
 * Looks up one cyDEVICE row, joined with cyQiYu and cyJG, and copies its columns into
 * Model.WelleTra.cyDEVICE. GetModel is private, so it is reached through GetModelCache60, which
 * keeps each result in LTP.Common.DataCache for five minutes per DeviceNO and database prefix.
 * Values are trimmed, and numeric or flag columns are parsed only when non-empty.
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
	/// 数据访问类:cyDEVICE
	/// </summary>
	public class cyDEVICE
	{
        /// <summary>
        /// Empty or "[name].dbo."; placed before cyDEVICE, cyQiYu and cyJG and included in the
        /// cache key.
        /// </summary>
        private string ThisDBName = "";
        public cyDEVICE(string _ThisDBName)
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
        private Model.WelleTra.cyDEVICE GetModel(string DeviceNO)
        {
            StringBuilder strSql = new StringBuilder();
            // a.PZNO must match cyQiYu.QyNO and cyQiYu.JgNO must match cyJG.Jgbh, or the device is
            // not found; top 1 keeps only the first row when several match.
            strSql.AppendFormat("select  top 1 a.DeviceNO,a.JH,c.JgName,b.JgNO,a.PZNO,a.DevType,a.XH,a.DevState,a.DNS,a.IP,a.Port,a.CardClass,a.IsBusy,a.PauseUse,a.AutoDE,a.bak,a.XiaoCan,a.sbyt,a.xh2,a.yxClass,MacID from {0}cyDEVICE a\r\n            INNER JOIN {0}cyQiYu b ON a.PZNO=b.QyNO\r\n            INNER JOIN {0}cyJG c ON c.Jgbh=b.JgNO ", ThisDBName);
            // The DeviceNO argument is compared with column bak, not column DeviceNO, and rows
            // with MacID not above zero are excluded.
            strSql.Append(" where a.MacID>0 and a.bak=@bak ");
            SqlParameter[] parameters = {
					new SqlParameter("@bak", SqlDbType.VarChar,50)			};
            parameters[0].Value = DeviceNO;

            Model.WelleTra.cyDEVICE model = new Model.WelleTra.cyDEVICE();
            // Trim only strips whitespace around the SQL text.
            DataSet ds = DbHelperSQL.Query(strSql.ToString().Trim(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.DeviceNO = ds.Tables[0].Rows[0]["DeviceNO"].ToString().Trim();
                // Int columns are parsed only when the trimmed text is non-empty, so a null keeps
                // the model default while non-numeric text throws FormatException.
                if (ds.Tables[0].Rows[0]["JH"].ToString().Trim() != "")
                {
                    model.JH = int.Parse(ds.Tables[0].Rows[0]["JH"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["MacID"].ToString().Trim() != "")
                {
                    model.MacID = int.Parse(ds.Tables[0].Rows[0]["MacID"].ToString().Trim());
                }
                model.PZNO = ds.Tables[0].Rows[0]["PZNO"].ToString().Trim();
                model.JgNO = ds.Tables[0].Rows[0]["JgNO"].ToString().Trim();
                model.DevType = ds.Tables[0].Rows[0]["DevType"].ToString().Trim();
                model.XH = ds.Tables[0].Rows[0]["XH"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["DevState"].ToString().Trim() != "")
                {
                    model.DevState = int.Parse(ds.Tables[0].Rows[0]["DevState"].ToString().Trim());
                }
                model.DNS = ds.Tables[0].Rows[0]["DNS"].ToString().Trim();
                model.IP = ds.Tables[0].Rows[0]["IP"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["Port"].ToString().Trim() != "")
                {
                    model.Port = int.Parse(ds.Tables[0].Rows[0]["Port"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["CardClass"].ToString().Trim() != "")
                {
                    model.CardClass = int.Parse(ds.Tables[0].Rows[0]["CardClass"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["IsBusy"].ToString().Trim() != "")
                {
                    model.IsBusy = int.Parse(ds.Tables[0].Rows[0]["IsBusy"].ToString().Trim());
                }
                // PauseUse, AutoDE and XiaoCan are true for "1" or any casing of "true", false for
                // other non-empty text, and unchanged for null; a bit column arrives as bool and
                // prints as True, which takes the true branch.
                if (ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim() != "")
                {
                    if ((ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim().ToLower() == "true"))
                    { model.PauseUse = true; }
                    else { model.PauseUse = false; };
                }
                if (ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim() != "")
                {
                    if ((ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim().ToLower() == "true"))
                    { model.AutoDE = true; }
                    else { model.AutoDE = false; };
                }
                model.bak = ds.Tables[0].Rows[0]["bak"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim() != "")
                {
                    if ((ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim().ToLower() == "true"))
                    { model.XiaoCan = true; }
                    else { model.XiaoCan = false; };
                }
                if (ds.Tables[0].Rows[0]["sbyt"].ToString().Trim() != "")
                {
                    model.sbyt = int.Parse(ds.Tables[0].Rows[0]["sbyt"].ToString().Trim());
                }
                model.xh2 = ds.Tables[0].Rows[0]["xh2"].ToString().Trim();
                model.yxClass = ds.Tables[0].Rows[0]["yxClass"].ToString().Trim();
                return model;
            }
            else
            {
                // No matching device gives null.
                return null;
            }
        }
        /// <summary>
        /// 得到缓存的设备实体
        /// </summary>
        public Model.WelleTra.cyDEVICE GetModelCache60(string DeviceNO)
        {

            // DeviceNO "A1" with prefix "[Db1].dbo." gives cyDEVICE_A1_[Db1].dbo., so each device
            // and database is cached apart.
            string CacheKey = string.Format("cyDEVICE_{0}_{1}", DeviceNO, ThisDBName);
            Model.WelleTra.cyDEVICE objModel = null;
            try
            {
                object objObj = LTP.Common.DataCache.GetCache(CacheKey);
                if (objObj == null)
                {
                    objModel = GetModel(DeviceNO);
                    // SetCache receives whatever GetModel returned, with absolute expiry five
                    // minutes ahead and no sliding window.
                    LTP.Common.DataCache.SetCache(CacheKey, objModel, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    objModel = (Model.WelleTra.cyDEVICE)objObj;
                }
            }
            catch (Exception ex)
            {

            }
            // An exception in the lookup does not propagate; the method returns whatever objModel
            // held at that point.
            return objModel;
        }


    }
}
