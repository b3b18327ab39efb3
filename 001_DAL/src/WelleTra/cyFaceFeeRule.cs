/*
 * Loads one cyFaceFeeRule row by ID and turns every column into a Model.WelleTra.cyFaceFeeRule
 * property. GetModelCache60 keeps that result in LTP.Common.DataCache for five minutes per ID and
 * database prefix, and fills it through GetModel when absent. GetModel runs the parameterised
 * query and hands the first row to RowToModel, which treats every column alike: a DBNull prints as
 * "" and leaves the property at its default, while other text is parsed as int, decimal, DateTime
 * or a flag, or copied as text. The SELECT list in GetModel and the names RowToModel reads must
 * stay in step.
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
	/// 数据访问类:cyFaceFeeRule
	/// </summary>
	public class cyFaceFeeRule
	{
        /// <summary>
        /// Empty or "[name].dbo."; placed before cyFaceFeeRule and included in the cache key.
        /// </summary>
        private string ThisDBName = "";
        public cyFaceFeeRule(string _ThisDBName)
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
        public Model.WelleTra.cyFaceFeeRule GetModel(int ID)
        {
            StringBuilder strSql = new StringBuilder();
            // Must name every column RowToModel reads, since DataRow indexing by a name the table
            // lacks throws ArgumentException.
            strSql.Append("select ID, disp_holding, repeat_face_time, free_card, qrcode_passtime,admin_id, admin_card, off_line_consum_enable, face_pay_enable, cloud_card_enable, \r\n            card_enable, wx_enable, Name, zfb_enable, enable_consume_password, restart_type, restart_time, realtime_to_offline_out_time, consume_communication_out_time, cosine_default, live_test,\r\n            sys_dormancy_time, depth_perception, title, qrcode_switch, pot_test, qr_code_pass, CCLimit1, CCLimit2, CCLimit3, CCLimit4, CCDE1, CCDE2, CCDE3, admin_pwd, CCDE4, CCXFTye1, CCXFTye2, CCXFTye3,\r\n            CCXFTye4, Modifytime, Deleted, DeleteDate, consume_type, fix_money, groups, groupNameS, per_maxconsume  ");
            strSql.AppendFormat("  from {0}cyFaceFeeRule ", ThisDBName);
            // There is no Deleted filter, so a row with Deleted set is still returned and mapped.
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            Model.WelleTra.cyFaceFeeRule model = new Model.WelleTra.cyFaceFeeRule();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // Only the first row is mapped; no row gives null.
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
        public Model.WelleTra.cyFaceFeeRule RowToModel(DataRow dr)
        {
            Model.WelleTra.cyFaceFeeRule model = new Model.WelleTra.cyFaceFeeRule();
            // A DBNull ID prints as "" and is skipped; a value 12 prints as "12" and int.Parse
            // yields 12.
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            if (dr["disp_holding"].ToString() != "")
            {
                model.disp_holding = int.Parse(dr["disp_holding"].ToString());
            }
            if (dr["repeat_face_time"].ToString() != "")
            {
                model.repeat_face_time = int.Parse(dr["repeat_face_time"].ToString());
            }
            if (dr["free_card"].ToString() != "")
            {
                model.free_card = int.Parse(dr["free_card"].ToString());
            }
            if (dr["qrcode_passtime"].ToString() != "")
            {
                model.qrcode_passtime = int.Parse(dr["qrcode_passtime"].ToString());
            }
            // Text columns are copied as they are, so a null becomes an empty string rather than
            // null.
            model.admin_id = dr["admin_id"].ToString();
            model.admin_card = dr["admin_card"].ToString();
            // Flag rule for every boolean column: "1" or any casing of "true" gives true, other
            // non-empty text such as "0" or "False" gives false, and null leaves the default; a
            // bit column arrives as bool and prints as True or False, so it maps straight across.
            if (dr["off_line_consum_enable"].ToString() != "")
            {
                if ((dr["off_line_consum_enable"].ToString() == "1") || (dr["off_line_consum_enable"].ToString().ToLower() == "true"))
                { model.off_line_consum_enable = true; }
                else { model.off_line_consum_enable = false; };
            }
            if (dr["face_pay_enable"].ToString() != "")
            {
                if ((dr["face_pay_enable"].ToString() == "1") || (dr["face_pay_enable"].ToString().ToLower() == "true"))
                { model.face_pay_enable = true; }
                else { model.face_pay_enable = false; };
            }
            if (dr["cloud_card_enable"].ToString() != "")
            {
                if ((dr["cloud_card_enable"].ToString() == "1") || (dr["cloud_card_enable"].ToString().ToLower() == "true"))
                { model.cloud_card_enable = true; }
                else { model.cloud_card_enable = false; };
            }
            if (dr["card_enable"].ToString() != "")
            {
                if ((dr["card_enable"].ToString() == "1") || (dr["card_enable"].ToString().ToLower() == "true"))
                { model.card_enable = true; }
                else { model.card_enable = false; };
            }
            if (dr["wx_enable"].ToString() != "")
            {
                if ((dr["wx_enable"].ToString() == "1") || (dr["wx_enable"].ToString().ToLower() == "true"))
                { model.wx_enable = true; }
                else { model.wx_enable = false; };
            }
            model.Name = dr["Name"].ToString();
            if (dr["zfb_enable"].ToString() != "")
            {
                if ((dr["zfb_enable"].ToString() == "1") || (dr["zfb_enable"].ToString().ToLower() == "true"))
                { model.zfb_enable = true; }
                else { model.zfb_enable = false; };
            }
            if (dr["enable_consume_password"].ToString() != "")
            {
                // enable_consume_password is read as an int, not through the flag rule, so a
                // stored 2 stays 2.
                model.enable_consume_password = int.Parse(dr["enable_consume_password"].ToString());
            }
            // restart_type uses the flag rule, while restart_time is kept as raw text.
            if (dr["restart_type"].ToString() != "")
            {
                if ((dr["restart_type"].ToString() == "1") || (dr["restart_type"].ToString().ToLower() == "true"))
                { model.restart_type = true; }
                else { model.restart_type = false; };
            }
            model.restart_time = dr["restart_time"].ToString();
            if (dr["realtime_to_offline_out_time"].ToString() != "")
            {
                model.realtime_to_offline_out_time = int.Parse(dr["realtime_to_offline_out_time"].ToString());
            }
            if (dr["consume_communication_out_time"].ToString() != "")
            {
                model.consume_communication_out_time = int.Parse(dr["consume_communication_out_time"].ToString());
            }
            // decimal.ToString and decimal.Parse both use the current culture, so the value
            // round-trips: 0.85 prints as "0.85", or "0,85" under a comma culture, and parses back
            // to 0.85.
            if (dr["cosine_default"].ToString() != "")
            {
                model.cosine_default = decimal.Parse(dr["cosine_default"].ToString());
            }
            if (dr["live_test"].ToString() != "")
            {
                if ((dr["live_test"].ToString() == "1") || (dr["live_test"].ToString().ToLower() == "true"))
                { model.live_test = true; }
                else { model.live_test = false; };
            }
            if (dr["sys_dormancy_time"].ToString() != "")
            {
                model.sys_dormancy_time = int.Parse(dr["sys_dormancy_time"].ToString());
            }
            if (dr["depth_perception"].ToString() != "")
            {
                model.depth_perception = int.Parse(dr["depth_perception"].ToString());
            }
            model.title = dr["title"].ToString();
            if (dr["qrcode_switch"].ToString() != "")
            {
                if ((dr["qrcode_switch"].ToString() == "1") || (dr["qrcode_switch"].ToString().ToLower() == "true"))
                { model.qrcode_switch = true; }
                else { model.qrcode_switch = false; };
            }
            if (dr["pot_test"].ToString() != "")
            {
                if ((dr["pot_test"].ToString() == "1") || (dr["pot_test"].ToString().ToLower() == "true"))
                { model.pot_test = true; }
                else { model.pot_test = false; };
            }
            if (dr["qr_code_pass"].ToString() != "")
            {
                if ((dr["qr_code_pass"].ToString() == "1") || (dr["qr_code_pass"].ToString().ToLower() == "true"))
                { model.qr_code_pass = true; }
                else { model.qr_code_pass = false; };
            }
            // CCLimit1 to CCLimit4 and CCXFTye1 to CCXFTye4 become int and CCDE1 to CCDE4 become
            // decimal, each guarded on its own, so a null in one column leaves only that property
            // at its default.
            if (dr["CCLimit1"].ToString() != "")
            {
                model.CCLimit1 = int.Parse(dr["CCLimit1"].ToString());
            }
            if (dr["CCLimit2"].ToString() != "")
            {
                model.CCLimit2 = int.Parse(dr["CCLimit2"].ToString());
            }
            if (dr["CCLimit3"].ToString() != "")
            {
                model.CCLimit3 = int.Parse(dr["CCLimit3"].ToString());
            }
            if (dr["CCLimit4"].ToString() != "")
            {
                model.CCLimit4 = int.Parse(dr["CCLimit4"].ToString());
            }
            if (dr["CCDE1"].ToString() != "")
            {
                model.CCDE1 = decimal.Parse(dr["CCDE1"].ToString());
            }
            if (dr["CCDE2"].ToString() != "")
            {
                model.CCDE2 = decimal.Parse(dr["CCDE2"].ToString());
            }
            if (dr["CCDE3"].ToString() != "")
            {
                model.CCDE3 = decimal.Parse(dr["CCDE3"].ToString());
            }
            model.admin_pwd = dr["admin_pwd"].ToString();
            if (dr["CCDE4"].ToString() != "")
            {
                model.CCDE4 = decimal.Parse(dr["CCDE4"].ToString());
            }
            if (dr["CCXFTye1"].ToString() != "")
            {
                model.CCXFTye1 = int.Parse(dr["CCXFTye1"].ToString());
            }
            if (dr["CCXFTye2"].ToString() != "")
            {
                model.CCXFTye2 = int.Parse(dr["CCXFTye2"].ToString());
            }
            if (dr["CCXFTye3"].ToString() != "")
            {
                model.CCXFTye3 = int.Parse(dr["CCXFTye3"].ToString());
            }
            if (dr["CCXFTye4"].ToString() != "")
            {
                model.CCXFTye4 = int.Parse(dr["CCXFTye4"].ToString());
            }
            // DateTime.ToString without a format prints no fractional seconds, so DateTime.Parse
            // returns the value cut to whole seconds; a time ending in .750 seconds comes back
            // ending in .000.
            if (dr["Modifytime"].ToString() != "")
            {
                model.Modifytime = DateTime.Parse(dr["Modifytime"].ToString());
            }
            if (dr["Deleted"].ToString() != "")
            {
                if ((dr["Deleted"].ToString() == "1") || (dr["Deleted"].ToString().ToLower() == "true"))
                { model.Deleted = true; }
                else { model.Deleted = false; };
            }
            // DeleteDate follows the same parse and keeps its default when null.
            if (dr["DeleteDate"].ToString() != "")
            {
                model.DeleteDate = DateTime.Parse(dr["DeleteDate"].ToString());
            }
            if (dr["consume_type"].ToString() != "")
            {
                model.consume_type = int.Parse(dr["consume_type"].ToString());
            }
            if (dr["fix_money"].ToString() != "")
            {
                // fix_money and per_maxconsume use the same null guard and culture round trip as
                // cosine_default.
                model.fix_money = decimal.Parse(dr["fix_money"].ToString());
            }
            // groups and groupNameS are copied unchanged; no splitting happens here.
            model.groups = dr["groups"].ToString();
            model.groupNameS = dr["groupNameS"].ToString();
            if (dr["per_maxconsume"].ToString() != "")
            {
                model.per_maxconsume = decimal.Parse(dr["per_maxconsume"].ToString());
            }
            return model;
        }

        /// <summary>
        /// 得到缓存规则实体
        /// </summary>
        public Model.WelleTra.cyFaceFeeRule GetModelCache60(int ID)
        {

            // ID 3 with prefix "[Db1].dbo." gives cyFaceFeeRule_3_[Db1].dbo., so each rule and
            // database is cached apart.
            string CacheKey = string.Format("cyFaceFeeRule_{0}_{1}", ID, ThisDBName);
            Model.WelleTra.cyFaceFeeRule objModel = null;
            try
            {
                object objObj = DataCache.GetCache(CacheKey);
                if (objObj == null)
                {
                    objModel = GetModel(ID);
                    // Absolute expiry five minutes ahead with no sliding window, so a changed row
                    // can keep being served from the cache until the entry expires.
                    DataCache.SetCache(CacheKey, objModel, DateTime.Now.AddMinutes(5), TimeSpan.Zero);

                }
                else
                {
                    objModel = (Model.WelleTra.cyFaceFeeRule)objObj;
                }
            }
            catch (Exception ex)
            {

            }
            // Exceptions from the cache, the query or parsing do not propagate; a malformed column
            // makes RowToModel throw before objModel is set, so null is returned.
            return objModel;
        }
    }
}
