/*
 * Builds the JSON replies that one face-payment catering terminal receives on its heartbeat, from
 * the pending command rows for that machine. The constructor loads up to 20 cyMacEmp rows still at
 * OperSing 0 into dtCommand. It picks one of two queries by the site mode from
 * cache.GetSiteAndAttendance(). Each command method then takes the rows of one command number
 * through DtSelectTop and serializes a signed payload whose transaction_id lists their comid
 * values. Rows that cannot be sent are marked at once through Updata, which moves OperSing off 0
 * so later loads skip them. The public count field adds up how many rows the command methods have
 * taken on this instance.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.IO;
using DBUtility;
using Model;
using Newtonsoft.Json;
using Model.WelleTra;
using System;
using System.Configuration;

namespace DAL.WelleTra
{
    /// <summary>
    /// 餐费人脸机服务器命令
    /// </summary>
    public class cyDevCmd
    {

        /// <summary>
        /// Per-machine context from the caller. Its DBName, machine_sn, devType, DeptID, edition,
        /// devTypeUse and smCyFaceFeeRule drive the queries, the signatures and the payload choices
        /// below.
        /// </summary>
        Model.LTPCache LTPCacheInfo;

        /// <summary>
        /// 已下发命令条数
        /// </summary>
        public int count = 0;

        /// <summary>
        /// The site mode is read in a field initializer, so it is set before either constructor
        /// body runs. "1" selects the Area-filtered query and makes GenImagePath_Att return false
        /// at once. "2" to "4" select the card and photo query, and "3" or "4" also store photos in
        /// a per-database folder.
        /// </summary>
        private string SiteAndAttendance = cache.GetSiteAndAttendance();

        //Top值
        private int TOPcount = int.Parse(ConfigurationManager.AppSettings["count"].ToString());

        //数据库名称
        protected string DBName = "";

        /// <summary>
        /// 单个考勤机未完成的命令
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public cyDevCmd(Model.LTPCache _LTPCacheInfo)
        {
            // Stored before the mode check, so the context is kept even when the mode matches no
            // branch and dtCommand stays empty.
            LTPCacheInfo = _LTPCacheInfo;
            // Mode "1" reads machine-user card data and filters on Area as well. It has no cyCard,
            // RsEmpPhoto or DeptInfo joins.
            if (SiteAndAttendance == "1")
            {
                // DBName must be set before the format call, which adds a "DBName." prefix to each
                // table only when DBName is non-empty. For DBName "Site1" the query reads
                // Site1.dbo.cyMacEmp, Site1.dbo.Machines and so on, and for "" it reads
                // dbo.cyMacEmp.
                this.DBName = _LTPCacheInfo.DBName;

                //读取明细表相关数据
                string sql = string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition
                FROM {0}dbo.cyMacEmp mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType=@devType AND mc.Area=@Area
                order by  mp.ID", DBName == "" ? "" : DBName + ".");
                // Only this branch binds @Area, taken from LTPCacheInfo.DeptID. Each null context
                // value is bound as DBNull, so an unset serial, type or area compares against SQL
                // NULL and matches no machine.
                SqlParameter[] parameters = {
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? DBNull.Value),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value),
                    new SqlParameter("@Area", (object)LTPCacheInfo.DeptID ?? DBNull.Value)
                };
                // Only the first 20 pending rows by mp.ID are loaded, so a machine with more
                // waiting commands gets them on later heartbeats as earlier rows leave OperSing 0.
                // This result has no ImageUrl, ByteData, CardName, CardLevel or State columns, and
                // DtSelectTop never adds columns, so those stay absent.
                dtCommand = DBUtility.DbHelperSQL.Query(sql, parameters).Tables[0];
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // The cyCard join keeps one row per employee: ROW_NUMBER over each empid ordered
                // by State keeps n=1, the card with the lowest State. yxrq is converted with style
                // 120 to a yyyy-mm-dd string, so GetAddempsItem can send it as valid_date
                // unchanged.
                this.DBName = _LTPCacheInfo.DBName;
                //读取明细表相关数据
                string sql = string.Format(@" SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ImageUrl,ef.Gangwei, dept.DeptName,ef.RuzhiRq,ef.LiZhiRq,ef.FK,mc.edition,
                cy.CardLevel,cy.CardName,cy.State, CONVERT(VARCHAR(10),cy.yxrq,120) AS yxrq,r.ByteData
                FROM {0}dbo.cyMacEmp mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {0}dbo.DeptInfo dept ON dept.DeptID=ef.DeptID 
                left JOIN ( 
                SELECT * FROM (
                SELECT empid,State,CardName,CardLevel,yxrq,ROW_NUMBER()OVER(PARTITION BY empid ORDER BY State) AS n FROM {0}dbo.cyCard
                ) t WHERE n=1) cy ON cy.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType=@devType   
                order by   ef.FK desc,mp.ID", DBName == "" ? "" : DBName + ".");
                // No Area filter here. Rows are ordered with FK true first and then by mp.ID, so
                // within the 20-row cap those employees are taken ahead of the rest.
                SqlParameter[] parameters = {
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? DBNull.Value),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value)
                };
                // dtCommand is filled once, here. The command methods only filter this snapshot
                // and never query again, so rows changed by Updata during a call still sit in it
                // until a new instance is built.
                dtCommand = DBUtility.DbHelperSQL.Query(sql, parameters).Tables[0];
            }
            else
            {
                // Any other mode leaves an empty table with no columns. Every DtSelectTop call
                // then returns no rows, and the payload-building methods return "{}".
                dtCommand = new DataTable();
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        /// <param name="bol"></param>
        public cyDevCmd(Model.LTPCache _LTPCacheInfo, bool bol)
        {
            // Loads no commands: dtCommand keeps its empty initializer table. This form serves
            // callers that only need Updata, UpdateEmpPhoto, UpdateEmpPhotoEmpty or
            // GenImagePath_Att, which rely on DBName and the cached context alone.
            LTPCacheInfo = _LTPCacheInfo;
            this.DBName = _LTPCacheInfo.DBName;
        }

        #endregion 构造函数


        /// <summary>
        /// 获取前count条记录
        /// </summary>
        /// <param name="TopItem"></param>
        /// <returns></returns>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            DataTable dtReturn;
            // A null source gives a table with no columns. Callers only check Rows.Count before
            // reading, so it reads as no commands.
            if (oDT == null)
            {
                dtReturn = new DataTable();
                return dtReturn;
            }
            // Clone copies the schema without any rows, so even an empty result keeps the source
            // columns for the trimming step below.
            dtReturn = oDT.Clone();
            if (oDT.Rows.Count == 0)
            {
                return dtReturn;
            }
            // The filter expression compares the CommandNum column with the number written as
            // quoted text; for 105 it reads CommandNum='105'.
            DataRow[] drs = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
            //条数小于TOPITEM
            int dtCount = drs.Length;
            DataRow dr = null;
            // Copies at most TopItem matches. With TopItem 5 and 3 matching rows, i 0 to 2 import
            // and i 3 to 4 fail the bound check, giving 3 rows. A TopItem of 0 or less imports
            // nothing.
            for (int i = 0; i < TopItem; i++)
            {
                if (i <= dtCount - 1)
                {
                    dr = drs[i];
                    var temp = dr["edition"].ToString();
                    dtReturn.ImportRow(drs[i]);
                }
            }

            // Columns to keep for each command number. 300, 133 and any number not listed add
            // nothing, so their rows keep every source column, which GetMacPara and GetDevsUser
            // rely on.
            System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();
            // 301 keeps only comid and comtype, the comid being all upgradedevs reads to build its
            // transaction_id.
            if (CommandNum == 301)
            {
                lst.Add("comid");
                lst.Add("comtype");
            }
            else if (CommandNum == 106)
            {
                // The columns GetDeleteempsItem reads (EmpID, user_id, comid) plus comtype, name
                // and CardName.
                lst.Add("EmpID");
                lst.Add("comid");
                lst.Add("comtype");
                lst.Add("name");
                lst.Add("user_id");
                lst.Add("CardName");
            }
            else if (CommandNum == 105)
            {
                // The set GetAddempsItem reads for each whitelist entry. A listed name that the
                // source query lacks is simply not present in the result.
                lst.Add("EmpID");
                lst.Add("comid");
                lst.Add("comtype");
                lst.Add("name");
                lst.Add("Status");
                lst.Add("user_id");
                lst.Add("ic");
                lst.Add("id_card");
                lst.Add("ImageUrl");
                lst.Add("ByteData");
                lst.Add("Gangwei");
                lst.Add("DeptName");
                lst.Add("RuzhiRq");
                lst.Add("LiZhiRq");
                lst.Add("CardLevel");
                lst.Add("CardName");
                lst.Add("yxrq");
                // State and FK are kept only when the source has them. The removal loop below only
                // drops unlisted columns and never creates listed ones.
                if (oDT.Columns.Contains("State"))
                {
                    lst.Add("State");
                }
                if (oDT.Columns.Contains("FK"))
                {
                    lst.Add("FK");
                }
            }
            else if (CommandNum == 304 || CommandNum == 305 || CommandNum == 302 || CommandNum == 303)
            {
                // The four commands GetMacJL checks keep only comid and comtype, enough for its
                // transaction_id.
                lst.Add("comid");
                lst.Add("comtype");
            }

            // An empty list means no trimming at all, rather than removing every column.
            if (lst.Count > 0)
            {
                string s = "";
                // Walks from the last column down, so removing one does not shift the indexes
                // still to be visited.
                for (int i = dtReturn.Columns.Count - 1; i >= 0; i--)
                {
                    s = dtReturn.Columns[i].ColumnName;
                    if (!lst.Contains(s))
                    {
                        dtReturn.Columns.Remove(s);
                    }
                }
            }

            return dtReturn;
        }

        #region 心跳线程

        /// <summary>
        /// 心跳中获取数据——参数
        /// 
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        public string GetMacPara(string sn, int devtype, ref bool hasPara)
        {
            // "{}" is returned when there are no 300 rows or when any later step throws.
            string sJson = "{}";
            try
            {
                // Reset inside the try, so the caller's flag is overwritten on every call and
                // turns true only when 300 rows exist.
                hasPara = false;
                Model.WelleTra.heartbeat_devpara_ret returnData = new Model.WelleTra.heartbeat_devpara_ret();
                DataTable tmpDT = new DataTable();
                // Command 300 has no column whitelist, so every loaded column is kept, although
                // only comid is read below.
                tmpDT = DtSelectTop(TOPcount, 300, this.dtCommand);
                if (tmpDT.Rows.Count > 0)
                {
                    hasPara = true;
                    // count grows by the number of rows taken, before the payload is finished, so
                    // a later exception still leaves it raised.
                    count += tmpDT.Rows.Count;
                    List<string> asList = new List<string>();
                    for (int i = 0; i < tmpDT.Rows.Count; i++)
                    {
                        // The comids are joined with commas below, so rows 12 and 15 give
                        // transaction_id "12,15".
                        asList.Add(tmpDT.Rows[i]["comid"].ToString());
                    }
                    returnData.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    returnData.api = "parameters";
                    returnData.interval = 10000;
                    // devTypeUse "11" sends model 6, and any other value, null included, sends 5.
                    if (LTPCacheInfo.devTypeUse == "11")
                    {
                        returnData.model = 6;
                    }
                    else
                    {
                        returnData.model = 5;
                    }
                    returnData.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    // time, noncestr and the cached rule's admin_pwd are joined with no separator,
                    // in that order, before hashing. The same three values give the same sign, and
                    // changing any one changes it.
                    returnData.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", returnData.time, returnData.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));
                    returnData.transaction_id = string.Join(",", asList.ToArray());

                    // The payment block is built only when the cached rule enables wx or zfb.
                    // Otherwise weixin and zfb stay null and are turned into empty objects after
                    // serializing.
                    if (LTPCacheInfo.smCyFaceFeeRule.wx_enable || LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                    {
                        SysParam smCyBLL = new SysParam(LTPCacheInfo.DBName);
                        // Values are read by ParaNames keys from the group-22 dictionary. A
                        // missing key throws KeyNotFoundException, which the outer catch turns
                        // into a "{}" reply for the whole call.
                        Dictionary<string, string> dictionary = smCyBLL.GetParaDictionary(22);
                        returnData.weixin = new Model.WelleTra.weixinPara();
                        // wx values come from the dictionary only when wx is enabled and the
                        // dictionary has entries. Otherwise fixed values are sent: stop "1", mode
                        // "1" and empty keys and ids.
                        if (LTPCacheInfo.smCyFaceFeeRule.wx_enable && dictionary.Count > 0)
                        {
                            returnData.weixin.wx_stop = dictionary[Model.WelleTra.ParaNames.Cy_wx_stop];
                            returnData.weixin.wx_mode = dictionary[Model.WelleTra.ParaNames.Cy_wx_mode];
                            returnData.weixin.wx_key = dictionary[Model.WelleTra.ParaNames.Cy_wx_key];
                            returnData.weixin.wx_appid = dictionary[Model.WelleTra.ParaNames.Cy_wx_appid];
                            returnData.weixin.wx_mch_id = dictionary[Model.WelleTra.ParaNames.Cy_wx_mch_id];
                            returnData.weixin.wx_sub_mch_id = dictionary[Model.WelleTra.ParaNames.Cy_wx_sub_mch_id];
                            returnData.weixin.param_id = "999";
                        }
                        else
                        {
                            returnData.weixin.wx_stop = "1";
                            returnData.weixin.wx_mode = "1";
                            returnData.weixin.wx_key = "";
                            returnData.weixin.wx_appid = "";
                            returnData.weixin.wx_mch_id = "";
                            returnData.weixin.wx_sub_mch_id = "";
                            returnData.weixin.param_id = "999";
                        }
                        returnData.zfb = new Model.WelleTra.zfbPara();
                        // zfb checks only its enable flag, so with zfb on and an empty dictionary
                        // the first lookup throws and the reply falls back to "{}".
                        if (LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                        {
                            returnData.zfb.zfb_stop = dictionary[Model.WelleTra.ParaNames.Cy_zfb_stop];
                            returnData.zfb.zfb_mode = dictionary[Model.WelleTra.ParaNames.Cy_zfb_mode];
                            returnData.zfb.zfb_app_id = dictionary[Model.WelleTra.ParaNames.Cy_zfb_app_id];
                            returnData.zfb.zfb_rsa_private_key = dictionary[Model.WelleTra.ParaNames.Cy_zfb_rsa_private_key];
                            returnData.zfb.zfb_sys_service_provider_id = dictionary[Model.WelleTra.ParaNames.Cy_zfb_sys_service_provider_id];
                            returnData.zfb.param_id = "999";
                        }
                        else
                        {
                            returnData.zfb.zfb_stop = "1";
                            returnData.zfb.zfb_mode = "1";
                            returnData.zfb.zfb_app_id = "";
                            returnData.zfb.zfb_rsa_private_key = "";
                            returnData.zfb.zfb_sys_service_provider_id = "";
                            returnData.zfb.param_id = "999";
                        }
                    }

                    returnData.dev_set = new List<devPara>();
                    var smCyRuleBLL = new cyFaceFeeRule(LTPCacheInfo.DBName);
                    // dev_set values come from a fresh read of the rule by the cached rule's ID.
                    // The sign and the wx/zfb choice above use the cached copy, so the two can
                    // differ if the rule changed after caching.
                    var modelRule = smCyRuleBLL.GetModel(LTPCacheInfo.smCyFaceFeeRule.ID);

                    // Entries are appended in a fixed order, and the same key can appear more than
                    // once in the list. The short form carries a string value; the numbered forms
                    // carry numeric or flag values.
                    returnData.dev_set.Add(new devPara("title", modelRule.title, "000000"));
                    returnData.dev_set.Add(new devPara("customer", "ralsatia", "000000"));
                    returnData.dev_set.Add(new devPara("admin_pwd", modelRule.admin_pwd.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("consume_type", modelRule.consume_type.ToString(), "000000"));
                    // Money is scaled by 100 before ToString, so a fix_money of 12.5 is sent as
                    // 1250 in value.
                    returnData.dev_set.Add(new devPara("fix_money", (modelRule.fix_money * 100).ToString(), "000000"));
                    // Sends the rule's group list as a bitmask through GetGroups; "1,3" is sent as
                    // "5".
                    returnData.dev_set.Add(new devPara("groups", this.GetGroups(modelRule.groups).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("cardpwd", "0C0C0C0C0C0C", "000000"));
                    returnData.dev_set.Add(new devPara("per_maxconsume", (modelRule.per_maxconsume * 100).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("disp_holding", modelRule.disp_holding.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("same_card", modelRule.same_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara(3, "repeat_face_time", "重复刷卡间隔时间", false, modelRule.repeat_face_time, "000000"));
                    returnData.dev_set.Add(new devPara("free_card", modelRule.free_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("qrcode_passtime", modelRule.qrcode_passtime.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("realy_open", "3", "000000"));
                    returnData.dev_set.Add(new devPara("free_card", modelRule.free_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password1", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password2", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password3", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password4", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password5", "05550100000", "000000"));
                    // A null or empty admin_id is sent as "", so the key is always present in
                    // dev_set.
                    if (string.IsNullOrEmpty(modelRule.admin_id))
                    {
                        returnData.dev_set.Add(new devPara("admin_id", "", "000000"));
                    }
                    else
                    {
                        returnData.dev_set.Add(new devPara("admin_id", modelRule.admin_id.ToString(), "000000"));
                    }
                    // The same rule applies to admin_card: null or empty becomes "".
                    if (string.IsNullOrEmpty(modelRule.admin_card))
                    {
                        returnData.dev_set.Add(new devPara("admin_card", "", "000000"));
                    }
                    else
                    {
                        returnData.dev_set.Add(new devPara("admin_card", modelRule.admin_card.ToString(), "000000"));
                    }
                    returnData.dev_set.Add(new devPara(2, "off_line_consum_enable", "离线未注册人脸消费开关", modelRule.off_line_consum_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "face_pay_enable", "人脸消费开关", modelRule.face_pay_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "cloud_card_enable", "云闪付消费开关", modelRule.cloud_card_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "card_enable", "刷卡消费开关", modelRule.card_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "wx_enable", "微信消费开关", modelRule.wx_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "zfb_enable", "支付宝消费开关", modelRule.zfb_enable, "000000"));
                    returnData.dev_set.Add(new devPara(3, "enable_consume_password", "消费密码开关", false, modelRule.enable_consume_password, "000000"));
                    returnData.dev_set.Add(new devPara(2, "restart_type", "重启类型", modelRule.restart_type, "000000"));
                    returnData.dev_set.Add(new devPara("restart_time", modelRule.restart_time.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara(3, "realtime_to_offline_out_time", "消费超时时间", false, modelRule.realtime_to_offline_out_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "consume_communication_out_time", "消费实时通讯超时时间", false, modelRule.consume_communication_out_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "repeat_face_time", "重复刷卡时间间隔", false, modelRule.repeat_face_time, "000000"));
                    returnData.dev_set.Add(new devPara(4, "cosine_default", "消费比对通过阈值", false, -1, modelRule.cosine_default, "000000"));
                    returnData.dev_set.Add(new devPara(2, "live_test", "活体检查开关", modelRule.live_test, "000000"));
                    returnData.dev_set.Add(new devPara(3, "sys_dormancy_time", "系统休眠时间", false, modelRule.sys_dormancy_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "light_work_mode", "补光模式", false, 0, "000000"));
                    // The remap below applies only when the cached edition is non-blank and starts
                    // with "V2"; every other edition gets the rule value unchanged.
                    if (!string.IsNullOrWhiteSpace(LTPCacheInfo.edition) && LTPCacheInfo.edition.StartsWith("V2"))
                    {
                        // V2 mapping of depth_perception: 0 to 2, 1 to 3, 2 to 4, 3 to 0, 4 to 1,
                        // and any other value to 0.
                        if (modelRule.depth_perception == 0)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关 ", false, 2, "000000"));
                        else if (modelRule.depth_perception == 1)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 3, "000000"));
                        else if (modelRule.depth_perception == 2)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 4, "000000"));
                        else if (modelRule.depth_perception == 3)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 0, "000000"));
                        else if (modelRule.depth_perception == 4)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 1, "000000"));
                        else
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 0, "000000"));
                    }
                    else
                    {
                        // For editions other than V2, depth_perception is passed through as
                        // stored, with no range check.
                        returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, modelRule.depth_perception, "000000"));
                    }
                    returnData.dev_set.Add(new devPara(3, "audio", "播报音量", false, 120, "000000"));
                    // The offline total is scaled by 100 in the same way as fix_money.
                    returnData.dev_set.Add(new devPara("device_total_offline_consumemoney", (modelRule.device_total_offline_consumemoney * 100).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("password_number", "6", "000000"));
                    returnData.dev_set.Add(new devPara(2, "qrcode_switch", "二维码开关", modelRule.qrcode_switch, "000000"));
                    returnData.dev_set.Add(new devPara(2, "pot_test", "照片检测开关", modelRule.pot_test, "000000"));
                    returnData.dev_set.Add(new devPara(2, "qr_code_pass", "二维码消费开关", modelRule.qr_code_pass, "000000"));

                    var cyCanCiBLL = new cyCanCi(LTPCacheInfo.DBName);
                    // Called with an empty first argument and " XH " as the second. The loop
                    // follows the list in the order returned.
                    var list = cyCanCiBLL.GetList("", " XH ");

                    returnData.time_period = new List<timePara>();
                    Model.WelleTra.cyCanCi model = null;
                    for (int i = 0; i < list.Count; i++)
                    {
                        model = list[i];
                        // Only XH values C001 to C004 become periods, and any other XH is skipped.
                        // Replace("C00", "") gives the period number, so "C002" becomes "2".
                        if (model.XH == "C001")
                        {
                            // Minutes are padded to full-second bounds, so "11:00" to "13:30"
                            // becomes 11:00:00 to 13:30:59. The amount goes through
                            // Convert.ToInt32 after scaling by 100, so 8.5 is sent as 850.
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit1, Convert.ToInt32(modelRule.CCDE1 * 100), modelRule.CCXFTye1));
                        }
                        else if (model.XH == "C002")
                        {
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit2, Convert.ToInt32(modelRule.CCDE2 * 100), modelRule.CCXFTye2));
                        }
                        else if (model.XH == "C003")
                        {
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit3, Convert.ToInt32(modelRule.CCDE3 * 100), modelRule.CCXFTye3));
                        }
                        else if (model.XH == "C004")
                        {
                            //是否是跨天
                            DateTime beginTime = DateTime.Parse("2000-01-02 " + model.BeginTime);
                            // Both times are parsed on the same fixed day, so only the time of day
                            // is compared. BeginTime and EndTime must be parseable, or the outer
                            // catch returns "{}".
                            DateTime endTime = DateTime.Parse("2000-01-02 " + model.EndTime);
                            // Only a strictly later end time gives a single period. An equal or
                            // earlier end time is treated as crossing midnight.
                            if (endTime > beginTime)
                            {
                                returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                            }
                            else
                            {
                                // Midnight crossing is split in two periods with the same limit,
                                // amount and type. 22:00 to 02:00 gives "4" from 22:00:00 to
                                // 23:59:59 and "5" from 00:00:01 to 02:00:59.
                                returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", "23:59:59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                                returnData.time_period.Add(new timePara("5", "00:00:01", model.EndTime + ":59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                            }
                        }
                    }

                    returnData.emp_type = new List<empType>();
                    empType modelET = null;
                    // One empType per entry in the fresh rule's groups, each with 10000. An empty
                    // or non-numeric entry makes int.Parse throw, and the reply becomes "{}".
                    foreach (var item in modelRule.groups.Split(','))
                    {
                        modelET = new empType(int.Parse(item), 10000);
                        returnData.emp_type.Add(modelET);
                    }

                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(returnData);
                    // The default compact Newtonsoft output writes "zfb":null with no spaces,
                    // which is exactly what these Replace calls match. A null weixin or zfb is
                    // therefore sent as an empty object.
                    sJson = sJson.Replace("\"zfb\":null", "\"zfb\": {}").Replace("\"weixin\":null", "\"weixin\": {}");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with its stack trace, and the default "{}" is returned.
                LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetMacPara-人脸参数异常: " + ex.Message + ex.StackTrace);
            }
            return sJson;
        }

        /// <summary>
        /// 考勤机10.0服务器请求修改考勤机参数命令
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="hasCmd"></param>
        /// <returns></returns>
        public string GetMacJL(string sn, ref bool hasCmd)
        {
            // Returns "{}" when none of the four commands has rows, or when a later step throws.
            string sJson = "{}";
            try
            {
                hasCmd = false;
                Model.WelleTra.heartbeat_devpara_ret returnData = new Model.WelleTra.heartbeat_devpara_ret();
                //先处理退送命令,把退送命令打包发送，一条命令，多个值，轮训发送
                int cmdType = 0;
                // Checks in the order 304, 302, 303, 305, and only the first non-empty type is
                // sent per call. That type sets cmdType to 1, 3, 7 or 31, and the value later
                // scales restore_record.
                DataTable tmpDT = DtSelectTop(TOPcount, 304, dtCommand);
                if (tmpDT.Rows.Count > 0)
                {
                    cmdType = 1;
                }
                else
                {
                    tmpDT = DtSelectTop(TOPcount, 302, dtCommand);
                    if (tmpDT.Rows.Count > 0) cmdType = 3;
                    else
                    {
                        tmpDT = DtSelectTop(TOPcount, 303, dtCommand);
                        if (tmpDT.Rows.Count > 0) cmdType = 7;
                        else
                        {
                            tmpDT = DtSelectTop(TOPcount, 305, dtCommand);
                            if (tmpDT.Rows.Count > 0) cmdType = 31;
                        }
                    }
                }
                // cmdType is above 0 only when one lookup found rows, so tmpDT here holds just
                // that type's rows.
                if (cmdType > 0)
                {
                    hasCmd = true;
                    // count grows by the rows of the chosen type only; the other types wait for
                    // later calls.
                    count += tmpDT.Rows.Count;
                    List<string> asList = new List<string>();
                    for (int i = 0; i < tmpDT.Rows.Count; i++)
                    {
                        asList.Add(tmpDT.Rows[i]["comid"].ToString());
                    }
                    returnData.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    returnData.api = "parameters";
                    returnData.interval = 10000;
                    if (LTPCacheInfo.devTypeUse == "11")
                    {
                        returnData.model = 6;
                    }
                    else
                    {
                        returnData.model = 5;
                    }
                    returnData.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    // Same signature as GetMacPara: time, noncestr and the cached admin_pwd joined
                    // with no separator.
                    returnData.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", returnData.time, returnData.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));
                    returnData.transaction_id = string.Join(",", asList.ToArray());

                    // The payment block follows the same rules as in GetMacPara. A missing
                    // dictionary key ends the call with "{}".
                    if (LTPCacheInfo.smCyFaceFeeRule.wx_enable || LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                    {
                        SysParam smCyBLL = new SysParam(LTPCacheInfo.DBName);
                        Dictionary<string, string> dictionary = smCyBLL.GetParaDictionary(22);
                        returnData.weixin = new Model.WelleTra.weixinPara();
                        if (LTPCacheInfo.smCyFaceFeeRule.wx_enable && dictionary.Count > 0)
                        {
                            returnData.weixin.wx_stop = dictionary[Model.WelleTra.ParaNames.Cy_wx_stop];
                            returnData.weixin.wx_mode = dictionary[Model.WelleTra.ParaNames.Cy_wx_mode];
                            returnData.weixin.wx_key = dictionary[Model.WelleTra.ParaNames.Cy_wx_key];
                            returnData.weixin.wx_appid = dictionary[Model.WelleTra.ParaNames.Cy_wx_appid];
                            returnData.weixin.wx_mch_id = dictionary[Model.WelleTra.ParaNames.Cy_wx_mch_id];
                            returnData.weixin.wx_sub_mch_id = dictionary[Model.WelleTra.ParaNames.Cy_wx_sub_mch_id];
                            returnData.weixin.param_id = "999";
                        }
                        else
                        {
                            returnData.weixin.wx_stop = "1";
                            returnData.weixin.wx_mode = "1";
                            returnData.weixin.wx_key = "";
                            returnData.weixin.wx_appid = "";
                            returnData.weixin.wx_mch_id = "";
                            returnData.weixin.wx_sub_mch_id = "";
                            returnData.weixin.param_id = "999";
                        }

                        returnData.zfb = new Model.WelleTra.zfbPara();
                        if (LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                        {
                            returnData.zfb.zfb_stop = dictionary[Model.WelleTra.ParaNames.Cy_zfb_stop];
                            returnData.zfb.zfb_mode = dictionary[Model.WelleTra.ParaNames.Cy_zfb_mode];
                            returnData.zfb.zfb_app_id = dictionary[Model.WelleTra.ParaNames.Cy_zfb_app_id];
                            returnData.zfb.zfb_rsa_private_key = dictionary[Model.WelleTra.ParaNames.Cy_zfb_rsa_private_key];
                            returnData.zfb.zfb_sys_service_provider_id = dictionary[Model.WelleTra.ParaNames.Cy_zfb_sys_service_provider_id];
                            returnData.zfb.param_id = "999";
                        }
                        else
                        {
                            returnData.zfb.zfb_stop = "1";
                            returnData.zfb.zfb_mode = "1";
                            returnData.zfb.zfb_app_id = "";
                            returnData.zfb.zfb_rsa_private_key = "";
                            returnData.zfb.zfb_sys_service_provider_id = "";
                            returnData.zfb.param_id = "999";
                        }
                    }

                    returnData.dev_set = new List<devPara>();

                    var smCyRuleBLL = new cyFaceFeeRule(LTPCacheInfo.DBName);
                    // Fresh rule read by the cached ID, as in GetMacPara. The dev_set entries
                    // match that method's list, with restore_record appended after the periods.
                    var modelRule = smCyRuleBLL.GetModel(LTPCacheInfo.smCyFaceFeeRule.ID);

                    returnData.dev_set.Add(new devPara("title", modelRule.title, "000000"));
                    returnData.dev_set.Add(new devPara("customer", "ralsatia", "000000"));
                    returnData.dev_set.Add(new devPara("admin_pwd", modelRule.admin_pwd.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("consume_type", modelRule.consume_type.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("fix_money", (modelRule.fix_money * 100).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("groups", this.GetGroups(modelRule.groups).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("cardpwd", "0C0C0C0C0C0C", "000000"));
                    returnData.dev_set.Add(new devPara("per_maxconsume", (modelRule.per_maxconsume * 100).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("disp_holding", modelRule.disp_holding.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("same_card", modelRule.same_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara(3, "repeat_face_time", "重复刷卡间隔时间", false, modelRule.repeat_face_time, "000000"));
                    returnData.dev_set.Add(new devPara("free_card", modelRule.free_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("qrcode_passtime", modelRule.qrcode_passtime.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("realy_open", "3", "000000"));
                    returnData.dev_set.Add(new devPara("free_card", modelRule.free_card.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password1", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password2", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password3", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password4", "05550100000", "000000"));
                    returnData.dev_set.Add(new devPara("admin_mend_password5", "05550100000", "000000"));
                    if (string.IsNullOrEmpty(modelRule.admin_id))
                    {
                        returnData.dev_set.Add(new devPara("admin_id", "", "000000"));
                    }
                    else
                    {
                        returnData.dev_set.Add(new devPara("admin_id", modelRule.admin_id.ToString(), "000000"));
                    }
                    if (string.IsNullOrEmpty(modelRule.admin_card))
                    {
                        returnData.dev_set.Add(new devPara("admin_card", "", "000000"));
                    }
                    else
                    {
                        returnData.dev_set.Add(new devPara("admin_card", modelRule.admin_card.ToString(), "000000"));
                    }

                    returnData.dev_set.Add(new devPara(2, "off_line_consum_enable", "离线未注册人脸消费开关", modelRule.off_line_consum_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "face_pay_enable", "人脸消费开关", modelRule.face_pay_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "cloud_card_enable", "云闪付消费开关", modelRule.cloud_card_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "card_enable", "刷卡消费开关", modelRule.card_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "wx_enable", "微信消费开关", modelRule.wx_enable, "000000"));
                    returnData.dev_set.Add(new devPara(2, "zfb_enable", "支付宝消费开关", modelRule.zfb_enable, "000000"));
                    returnData.dev_set.Add(new devPara(3, "enable_consume_password", "消费密码开关", false, modelRule.enable_consume_password, "000000"));
                    returnData.dev_set.Add(new devPara(2, "restart_type", "重启类型", modelRule.restart_type, "000000"));
                    returnData.dev_set.Add(new devPara("restart_time", modelRule.restart_time.ToString(), "000000"));
                    returnData.dev_set.Add(new devPara(3, "realtime_to_offline_out_time", "消费超时时间", false, modelRule.realtime_to_offline_out_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "consume_communication_out_time", "消费实时通讯超时时间", false, modelRule.consume_communication_out_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "repeat_face_time", "重复刷卡时间间隔", false, modelRule.repeat_face_time, "000000"));
                    returnData.dev_set.Add(new devPara(4, "cosine_default", "消费比对通过阈值", false, -1, modelRule.cosine_default, "000000"));
                    returnData.dev_set.Add(new devPara(2, "live_test", "活体检查开关", modelRule.live_test, "000000"));
                    returnData.dev_set.Add(new devPara(3, "sys_dormancy_time", "系统休眠时间", false, modelRule.sys_dormancy_time, "000000"));
                    returnData.dev_set.Add(new devPara(3, "light_work_mode", "补光模式", false, 0, "000000"));
                    // Same V2 depth_perception remap as in GetMacPara.
                    if (!string.IsNullOrWhiteSpace(LTPCacheInfo.edition) && LTPCacheInfo.edition.StartsWith("V2"))
                    {
                        if (modelRule.depth_perception == 0)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关 ", false, 2, "000000"));
                        else if (modelRule.depth_perception == 1)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 3, "000000"));
                        else if (modelRule.depth_perception == 2)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 4, "000000"));
                        else if (modelRule.depth_perception == 3)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 0, "000000"));
                        else if (modelRule.depth_perception == 4)
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 1, "000000"));
                        else
                            returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, 0, "000000"));
                    }
                    else
                    {
                        returnData.dev_set.Add(new devPara(3, "depth_perception", "离线消费开关", false, modelRule.depth_perception, "000000"));
                    }
                    returnData.dev_set.Add(new devPara(3, "audio", "播报音量", false, 120, "000000"));
                    returnData.dev_set.Add(new devPara("device_total_offline_consumemoney", (modelRule.device_total_offline_consumemoney * 100).ToString(), "000000"));
                    returnData.dev_set.Add(new devPara("password_number", "6", "000000"));
                    returnData.dev_set.Add(new devPara(2, "qrcode_switch", "二维码开关", modelRule.qrcode_switch, "000000"));
                    returnData.dev_set.Add(new devPara(2, "pot_test", "照片检测开关", modelRule.pot_test, "000000"));
                    returnData.dev_set.Add(new devPara(2, "qr_code_pass", "二维码消费开关", modelRule.qr_code_pass, "000000"));

                    var cyCanCiBLL = new cyCanCi(LTPCacheInfo.DBName);
                    var list = cyCanCiBLL.GetList("", " XH ");

                    returnData.time_period = new List<timePara>();
                    Model.WelleTra.cyCanCi model = null;
                    // periodCount counts every BcEnable row in the list, including XH values
                    // outside C001 to C004. A C004 row counts once even when it is split across
                    // midnight.
                    var periodCount = 0;
                    for (int i = 0; i < list.Count; i++)
                    {
                        model = list[i];
                        if (model.BcEnable)
                        {
                            periodCount++;
                        }
                        // Period building is the same as in GetMacPara, including the C004
                        // midnight split.
                        if (model.XH == "C001")
                        {
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit1, Convert.ToInt32(modelRule.CCDE1 * 100), modelRule.CCXFTye1));
                        }
                        else if (model.XH == "C002")
                        {
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit2, Convert.ToInt32(modelRule.CCDE2 * 100), modelRule.CCXFTye2));
                        }
                        else if (model.XH == "C003")
                        {
                            returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit3, Convert.ToInt32(modelRule.CCDE3 * 100), modelRule.CCXFTye3));
                        }
                        else if (model.XH == "C004")
                        {
                            //是否是跨天
                            DateTime beginTime = DateTime.Parse("2000-01-02 " + model.BeginTime);
                            DateTime endTime = DateTime.Parse("2000-01-02 " + model.EndTime);
                            if (endTime > beginTime)
                            {
                                returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", model.EndTime + ":59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                            }
                            else
                            {
                                returnData.time_period.Add(new timePara(model.XH.Replace("C00", ""), model.BeginTime + ":00", "23:59:59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                                returnData.time_period.Add(new timePara("5", "00:00:01", model.EndTime + ":59", "0", 255, modelRule.CCLimit4, Convert.ToInt32(modelRule.CCDE4 * 100), modelRule.CCXFTye4));
                            }
                        }
                    }

                    var cyCardBLL = new cyCard(LTPCacheInfo.DBName);

                    // A fixed 4000 per period and per type, independent of the rule's
                    // repeat_face_time.
                    var repeat_face_time = 4000;

                    // For 3 enabled periods and command 303 (cmdType 7) the value is 4000*3*7 =
                    // 84000, with the label "3次时间段 * 7种指令". No enabled periods gives 0.
                    returnData.dev_set.Add(new devPara(3, "restore_record", periodCount + "次时间段 * " + cmdType + "种指令", false, repeat_face_time * periodCount * cmdType, "000000"));

                    returnData.emp_type = new List<empType>();
                    empType modelET = null;
                    // Same emp_type list as GetMacPara, one entry per group with 10000.
                    foreach (var item in modelRule.groups.Split(','))
                    {
                        modelET = new empType(int.Parse(item), 10000);
                        returnData.emp_type.Add(modelET);
                    }

                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(returnData);
                    // Null weixin and zfb become empty objects, as in GetMacPara.
                    sJson = sJson.Replace("\"zfb\":null", "\"zfb\": {}").Replace("\"weixin\":null", "\"weixin\": {}");
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetMacPara-人脸参数异常: " + ex.Message + ex.StackTrace);
            }
            return sJson;
        }

        /// <summary>
        /// Turns a comma list of group numbers from 1 to 8 into a decimal bitmask string, where
        /// group n sets bit n-1. A number outside 1 to 8 indexes outside the list and throws. An
        /// empty or non-numeric item throws FormatException, and duplicates set the same bit twice
        /// with no effect.
        /// </summary>
        private string GetGroups(string group)
        {
            // Eight character slots, with index 0 as the most significant binary digit.
            List<string> list = new List<string>();
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            string[] groups = group.Split(',');
            int node = 0;
            for (int i = 0; i < groups.Length; i++)
            {
                node = int.Parse(groups[i]);
                // Group n marks slot 8-n: group 8 marks index 0 (value 128) and group 1 marks
                // index 7 (value 1).
                list[8 - node] = "1";
            }
            string str = string.Join("", list.ToArray());
            // Parses the eight digits in base 2. "1,3" gives "00000101", which is 5, and all eight
            // groups give 255.
            int intValue = Convert.ToInt32(str.ToString(), 2);
            return intValue.ToString();
        }

        /// <summary>
        /// 添加人员命令
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <param name="hasPara"></param>
        /// <returns></returns>
        public string GetAddempsItem(string sn, int devtype, ref bool hasPara)
        {
            // Returns "{}" when there are no 105 rows or when the outer try throws.
            string sJson = "{}";
            try
            {
                hasPara = false;

                Model.WelleTra.heartbeat_addperson_ret returnData = new Model.WelleTra.heartbeat_addperson_ret();

                // The 105 column whitelist keeps only the employee, card, photo and date fields
                // read below.
                DataTable tmpDT = DtSelectTop(TOPcount, 105, dtCommand);

                if (tmpDT.Rows.Count > 0)
                {
                    // The cached rule's groups are compared as text with each row's CardLevel, so
                    // the strings must match exactly; "01" would not match "1".
                    string[] groups = LTPCacheInfo.smCyFaceFeeRule.groups.Split(',');
                    hasPara = true;
                    // Called once per batch with the site mode, DeptID and DBName, after rows are
                    // found and before the payload is built.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    // count includes rows later rejected by the checks below.
                    count += tmpDT.Rows.Count;
                    returnData.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    returnData.api = "addperson";
                    returnData.interval = 10000;
                    returnData.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    returnData.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", returnData.time, returnData.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));

                    string url = "";
                    string cardName = "";
                    string CardLevel = "";
                    string State = "";

                    List<string> asList = new List<string>();
                    returnData.whitelist = new List<Model.WelleTra.Whitelist>();
                    Whitelist modelW = null;

                    for (int i = 0; i < tmpDT.Rows.Count; i++)
                    {
                        State = tmpDT.Rows[i]["State"].ToString();
                        cardName = tmpDT.Rows[i]["CardName"].ToString();
                        CardLevel = tmpDT.Rows[i]["CardLevel"].ToString();
                        // comid is parsed up front, so each rejection below can mark its own row
                        // through the int overload of Updata.
                        int comID = int.Parse(tmpDT.Rows[i]["comid"].ToString());

                        try
                        {
                            // Checks run in order: card level not allowed by the rule, then no
                            // card, then no photo data. Each one marks the row -100 with a reason
                            // and moves on, so that row never reaches the whitelist.
                            if (!groups.Contains(CardLevel))
                            {
                                Updata(-100, comID, "设备参数未授权该类卡消费");
                                continue;
                            }
                            else if (cardName == "")
                            {
                                Updata(-100, comID, "未发卡");
                                continue;
                            }

                            if (tmpDT.Rows[i]["ByteData"] == null && Util.FaceCyMustPhoto)
                            {
                                Updata(-100, comID, "无人脸照片");
                                continue;
                            }

                            // The comid is added to transaction_id once the card checks pass,
                            // before the photo steps.
                            asList.Add(tmpDT.Rows[i]["comid"].ToString());
                            modelW = new Whitelist();
                            // rec_id and account_id both carry EmpID, and emp_id carries kaoqinhao
                            // read as user_id.
                            modelW.rec_id = tmpDT.Rows[i]["EmpID"].ToString();
                            modelW.emp_id = tmpDT.Rows[i]["user_id"].ToString();
                            modelW.account_id = tmpDT.Rows[i]["EmpID"].ToString();
                            modelW.emp_fname = tmpDT.Rows[i]["name"].ToString();
                            modelW.depart_name = tmpDT.Rows[i]["DeptName"].ToString();
                            modelW.job_name = tmpDT.Rows[i]["Gangwei"].ToString();
                            modelW.tel = "";
                            modelW.sex = "";
                            modelW.birth_date = "";
                            // FK must read "True" or "False". When FK is true and LiZhiRq is set,
                            // the leave date is sent. Otherwise yxrq is sent when present, and if
                            // neither applies valid_date is left unset.
                            if (bool.Parse(tmpDT.Rows[i]["FK"].ToString()) && tmpDT.Rows[i]["LiZhiRq"].ToString() != "")
                                modelW.valid_date = tmpDT.Rows[i]["LiZhiRq"].ToString();
                            else if (tmpDT.Rows[i]["yxrq"].ToString() != "")
                                modelW.valid_date = tmpDT.Rows[i]["yxrq"].ToString();
                            modelW.level_id = "0";
                            modelW.card_sn = tmpDT.Rows[i]["CardName"].ToString();
                            modelW.door_right = "";
                            // Each person's groups mask comes from their own CardLevel, so level 2
                            // sends "2" and level 3 sends "4".
                            modelW.groups = GetGroups(tmpDT.Rows[i]["CardLevel"].ToString());
                            modelW.access_pwd = "0000";
                            modelW.state = "0";
                            modelW.twins = "";
                            // ImageUrl is trimmed, so a URL of only spaces counts as no URL.
                            url = tmpDT.Rows[i]["ImageUrl"].ToString().Trim();

                            try
                            {
                                // When photos are mandatory, the file on disk is made to match
                                // before its web path is sent.
                                if (Util.FaceCyMustPhoto)
                                {
                                    if (url != "")
                                    {
                                        // needDelete false keeps an existing file as it is, unless
                                        // the stored URL holds a drive path (":\"), which forces a
                                        // rewrite.
                                        bool genResult = GenImagePath_Att(ref url, tmpDT.Rows[i]["ByteData"] as byte[], tmpDT.Rows[i]["EmpID"].ToString(), false);

                                        if (!genResult)
                                        {
                                            Updata(-100, comID, "照片处理失败GenImagePath_Att");
                                            continue;
                                        }
                                        // The web path from GenImagePath_Att, or the stored one
                                        // when the file already existed, is prefixed with
                                        // Util.BSUrl.
                                        modelW.url = Util.BSUrl + url;
                                        modelW.retain_photo = "1";
                                    }
                                    else
                                    {
                                        byte[] data = tmpDT.Rows[i]["ByteData"] as byte[];
                                        // With no stored URL, a photo is written only when
                                        // ByteData exceeds 1000 bytes. Smaller or missing data
                                        // gives an empty url, which the check below rejects.
                                        if (data != null && data.Length > 1000)
                                        {
                                            // needDelete true removes any old file first, so the
                                            // data is always written and the database path
                                            // updated.
                                            bool genResult = GenImagePath_Att(ref url, (byte[])(tmpDT.Rows[i]["ByteData"]), tmpDT.Rows[i]["EmpID"].ToString(), true);

                                            if (!genResult)
                                            {
                                                Updata(-100, comID, "照片处理失败GenImagePath_Att");
                                                continue;
                                            }
                                            modelW.url = Util.BSUrl + url;
                                            modelW.retain_photo = "1";
                                        }
                                        else
                                        {
                                            modelW.url = "";
                                            modelW.retain_photo = "0";
                                        }
                                    }
                                }
                                else
                                {
                                    // When photos are not mandatory, the stored URL is sent as it
                                    // is, with no file check, and a blank one means no photo.
                                    if (string.IsNullOrWhiteSpace(url))
                                    {
                                        modelW.url = "";
                                        modelW.retain_photo = "0";
                                    }
                                    else
                                    {
                                        modelW.url = Util.BSUrl + url;
                                        modelW.retain_photo = "1";
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                // A photo failure rejects only this row; the loop goes on with the
                                // next.
                                LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + exp.Message);
                                Updata(-100, comID, "照片处理异常GenImagePath_Att");
                                continue;
                            }

                            // Final guard for mandatory photos. It catches the case where ByteData
                            // had 1000 bytes or fewer and no URL was set.
                            if (Util.FaceCyMustPhoto && string.IsNullOrWhiteSpace(modelW.url))
                            {
                                Updata(-100, comID, "无照片");
                                continue;
                            }

                            // Only rows that passed every check reach the whitelist.
                            returnData.whitelist.Add(modelW);
                        }
                        catch (Exception exp)
                        {
                            // Any other per-row failure, such as an FK value that is not a
                            // boolean, marks this row -100 with the exception message and leaves
                            // the others going.
                            LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + exp.Message);
                            Updata(-100, comID, "人员处理异常" + exp.Message);
                        }
                    }
                    // Lists the comid of each row that passed the card checks.
                    returnData.transaction_id = string.Join(",", asList.ToArray());
                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(returnData);

                    // The full serialized reply is logged only when the debug flag is set.
                    if (Util.WriteDebugLog)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + sJson);
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure leaves sJson at "{}" unless serialization had already finished.
                LogManage.WriteLog11(Model.AccessLog.AllLogType.餐饮机人脸命令.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + ex.Message); ;
            }
            return sJson;
        }

        /// <summary>
        /// 保存餐饮机人员照片到服务器目录并更新照片地址
        /// </summary>
        /// <param name="ImageUrl"></param>
        /// <param name="ByteData"></param>
        /// <param name="EmpID"></param>
        /// <param name="needDelete"></param>
        /// <returns></returns>
        public bool GenImagePath_Att(ref string ImageUrl, byte[] ByteData, string EmpID, bool needDelete)
        {
            // Returns true when the file was written, or when it already existed and was kept. It
            // returns false for mode "1" and on any exception.
            bool bol = false;
            string image = "";
            string bimage = "";
            try
            {
                // In mode "1" no photo is ever saved, so callers that require photos reject the
                // row.
                if (SiteAndAttendance == "1")
                {
                    return bol;
                }

                bool forceUpdate = false;
                // A stored URL holding ":\" is a drive path. The database imageurl is cleared for
                // this EmpID first, and the file is rewritten even if it exists.
                if (ImageUrl.IndexOf(@":\") >= 0)
                {
                    UpdateEmpPhotoEmpty(System.Int32.Parse(EmpID));
                    forceUpdate = true;
                }

                DateTime t = System.DateTime.Now;
                string dbName = "";
                if (SiteAndAttendance == "3" || SiteAndAttendance == "4")
                {
                    // Modes "3" and "4" store photos under a folder named by cache.getDBName_Code,
                    // created when missing. For dbName "abc" and EmpID "57" the file is
                    // BSPath\Resources\RsEmpPhoto\abc\57.jpg and the web path is
                    // /Resources/RsEmpPhoto/abc/57.jpg.
                    dbName = cache.getDBName_Code(SiteAndAttendance, DBName);
                    string path2 = string.Format(Util.BSPath + @"\Resources\RsEmpPhoto\" + dbName.ToString());
                    if (!Directory.Exists(path2))
                    {
                        Directory.CreateDirectory(path2);
                    }
                    image = path2 + string.Format(@"\{0}.jpg", EmpID);
                    bimage = string.Format(@"/Resources/RsEmpPhoto/{0}/{1}.jpg", dbName, EmpID);
                }
                else
                {
                    // Other modes use one flat folder named by EmpID. The folder is not created
                    // here, so it must exist already.
                    image = string.Format(Util.BSPath + @"\Resources\RsEmpPhoto\{0}.jpg", EmpID);
                    bimage = string.Format(@"/Resources/RsEmpPhoto/{0}.jpg", EmpID);
                }

                // Deleting first makes the existence check below fail, so new data is always
                // written.
                if (needDelete)
                {
                    if (File.Exists(image))
                    {
                        File.Delete(image);
                    }
                }

                // Writes only when there is no file or the rewrite was forced. An existing file is
                // otherwise left as it is.
                if (!File.Exists(image) || forceUpdate)
                {
                    // OpenOrCreate writes from the start of any existing file. The writer is
                    // closed before UpdateEmpPhoto runs.
                    FileStream fs = new FileStream(image, System.IO.FileMode.OpenOrCreate);
                    BinaryWriter bw = new BinaryWriter(fs);
                    bw.Write(ByteData);
                    bw.Close();
                    fs.Close();
                    bw.Dispose();

                    // The database row gets the web path, and ImageUrl is replaced through ref so
                    // the caller sends the new path.
                    UpdateEmpPhoto(EmpID, bimage);
                    ImageUrl = bimage;
                    bol = true;
                    LogManage.WriteLog11("餐饮照片处理GenImagePath_Att  11", bimage);
                }
                else
                {
                    // An existing file counts as success, with ImageUrl and the database left
                    // unchanged.
                    bol = true;
                    LogManage.WriteLog11("餐饮照片处理GenImagePath_Att  22", bimage);
                }
            }
            catch (Exception ex)
            {
                // Logged with the stack trace, and false is returned.
                LogManage.WriteLog11("餐饮照片处理GenImagePath_Att", "餐饮照片处理GenImagePath_Att 异常:" + ex.Message + ex.StackTrace);
            }
            return bol;
        }

        /// <summary>
        /// 考勤机10.0服务器请求删除考勤机人员指令
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="hasPara"></param>
        /// <returns></returns>
        public string GetDeleteempsItem(string sn, int devtype, ref bool hasPara)
        {
            // Returns "{}" when there are no 106 rows or when anything throws.
            string sJson = "{}";
            try
            {
                hasPara = false;
                Model.WelleTra.heartbeat_delperson_ret returnData = new Model.WelleTra.heartbeat_delperson_ret();

                // Uses the 106 column whitelist: EmpID, user_id and comid are what this method
                // reads.
                DataTable tmpDT = DtSelectTop(TOPcount, 106, dtCommand);
                if (tmpDT.Rows.Count > 0)
                {
                    hasPara = true;
                    // Called once per batch, as in GetAddempsItem.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    // count grows by every row taken, since no row is rejected here.
                    count += tmpDT.Rows.Count;
                    returnData.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    returnData.api = "delperson";
                    returnData.interval = 10000;
                    returnData.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    returnData.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", returnData.time, returnData.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));

                    List<string> asList = new List<string>();
                    returnData.whitelist = new List<Whitelist_Delete>();
                    for (int i = 0; i < tmpDT.Rows.Count; i++)
                    {
                        asList.Add(tmpDT.Rows[i]["comid"].ToString());
                        // Each entry carries EmpID twice, with kaoqinhao between them and "0" as
                        // the last value.
                        returnData.whitelist.Add(new Whitelist_Delete(tmpDT.Rows[i]["EmpID"].ToString(), tmpDT.Rows[i]["user_id"].ToString(), tmpDT.Rows[i]["EmpID"].ToString(), "0"));
                    }
                    // Unlike GetAddempsItem, every 106 row taken is listed, since nothing is
                    // filtered.
                    returnData.transaction_id = string.Join(",", asList.ToArray());
                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(returnData);
                }
            }
            catch (Exception ex)
            {
            }
            // Exceptions are swallowed without logging, which leaves "{}" and whatever hasPara
            // value was already set.
            return sJson;
        }


        /// <summary>
        /// 上层像考勤机获取用户信息(离线版)
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDevsUser(string sn, int devtype)
        {
            // Command 133 has no column whitelist, so every loaded column is serialized by
            // Util.getJsonStr. There is no flag parameter; callers see only the JSON.
            DataTable tmpDT = DtSelectTop(TOPcount, 133, dtCommand);
            string sJson = Util.getJsonStr(tmpDT);
            // count grows by the rows taken, even when there are none.
            count += tmpDT.Rows.Count;
            return sJson;
        }

        /// <summary>
        /// 考勤机10.0服务器请求服务器升级考勤机指令
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="hasPara"></param>
        /// <returns></returns>
        public string upgradedevs(string sn, int devtype, ref bool hasPara)
        {
            string sJson = "{}";
            try
            {
                hasPara = false;
                Model.WelleTra.heartbeat_upgrade_ret returnData = new Model.WelleTra.heartbeat_upgrade_ret();

                // The 301 whitelist leaves only comid and comtype, enough for the comma list
                // below.
                DataTable tmpDT = DtSelectTop(TOPcount, 301, dtCommand);
                if (tmpDT.Rows.Count > 0)
                {
                    hasPara = true;
                    count += tmpDT.Rows.Count;
                    returnData.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    returnData.api = "upgrade";
                    returnData.interval = 10000;
                    returnData.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    returnData.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", returnData.time, returnData.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));

                    List<string> asList = new List<string>();
                    for (int i = 0; i < tmpDT.Rows.Count; i++)
                    {
                        asList.Add(tmpDT.Rows[i]["comid"].ToString());
                    }
                    returnData.transaction_id = string.Join(",", asList.ToArray());

                    // The outcome is written to the database here, before the reply is sent. An
                    // empty download address marks the whole batch -100.
                    if (Util.DownloadFaceFeeUrl == "")
                    {
                        returnData.url = "";
                        returnData.result_code = "1";
                        returnData.result_msg = "未设置升级文件地址";
                        // The string overload updates every listed comid at once; "12,15" becomes
                        // ID in(12,15).
                        Updata(-100, returnData.transaction_id, "未设置升级文件地址");
                    }
                    else
                    {
                        returnData.url = Util.DownloadFaceFeeUrl;
                        returnData.result_code = "0";
                        returnData.result_msg = "OK";
                        // A configured address marks the batch OperSing 1 and sends it with
                        // result_code "0".
                        Updata(1, returnData.transaction_id, "获取升级命令成功");
                    }
                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(returnData);
                }
            }
            catch (Exception ex)
            {
            }
            return sJson;
        }

        /// <summary>
        /// Clears the stored image URL for one employee in the bracketed database DBName, and
        /// returns the affected-row count from ExecuteSql.
        /// </summary>
        public int UpdateEmpPhotoEmpty(int EmpID)
        {
            // EmpID is an int, so it goes straight into the WHERE clause.
            string sqlphoto = string.Format(@"UPDATE  [{0}].dbo.RsEmpPhoto set imageurl='' WHERE  empid={1}", DBName, EmpID);
            return DBUtility.DbHelperSQL.ExecuteSql(sqlphoto);
        }


        /// <summary>
        /// Saves a new photo path for one employee in the bracketed database DBName, and returns
        /// the result of ExecuteSql.
        /// </summary>
        public int UpdateEmpPhoto(string EmpID, string ImageUrl)
        {
            // One batch of two statements: the photo row gets the path, Random+1 and a new
            // modifytime, and the employee row gets new edit and modify times.
            string sqlphoto = string.Format(@"UPDATE  [{0}].dbo.RsEmpPhoto set ImageUrl='{1}',Random=Random+1,modifytime=getdate() WHERE  empid={2};
            UPDATE  [{0}].dbo.empinfo set editdate=getdate(),modifytime=getdate() WHERE  empid={2}; ", DBName, ImageUrl, EmpID);
            return DBUtility.DbHelperSQL.ExecuteSql(sqlphoto);
           
        }


        /// <summary>
        ///更新状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public int Updata(int newOperSing, int comid, string mge)
        {
            // A null message is stored as an empty remark.
            if (mge == null) mge = "";
            // Single quotes are removed from the message so it fits the quoted literal. OperTime
            // uses the server's local time in yyyy-MM-dd HH:mm:ss, and any OperSing other than 0
            // drops the row from the next load.
            string sqlphoto = string.Format(@"UPDATE  [{4}].dbo.cyMacEmp SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""),
            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            // Returns the result of ExecuteSql for the single-ID update.
            return DBUtility.DbHelperSQL.ExecuteSql(sqlphoto);
        }

        /// <summary>
        ///更新状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public int Updata(int newOperSing, string comid, string mge)
        {
            // Same null handling as the int overload.
            if (mge == null) mge = "";

            // comid is a comma list placed inside in(), so every listed command gets the same
            // OperSing, remark and time. This file passes -100 and 1.
            string sqlphoto = string.Format(@"UPDATE  [{4}].dbo.cyMacEmp SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3})", newOperSing, mge.Replace("'", ""),
             System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            return DBUtility.DbHelperSQL.ExecuteSql(sqlphoto);
       
        }



        #endregion

    }
}
