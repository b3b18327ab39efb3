/*
 * Resolves face-recognition snapshot records against local tables. AddOrUpdate keeps one
 * FKUserDetail row per Shenfenzheng. The three ...ByCache lookups each load a table or query
 * result once, keep it in DataCache under a key built from the LTPCache argument's DBName, and
 * then match in memory. GetEmpByCache decides whether an employee belongs to the area in
 * _mac.Area, GetFKUserDetailByCache returns the Shenfenzheng and IsBlack stored for an EmpID, and
 * GetEmpHLFKByCache checks FKInfo registrations for a Shenfenzheng on the CheckTime day. Results
 * go back through ref parameters, and lookup exceptions are logged rather than thrown; the
 * ThisDBName prefix is used by every query except the FKInfo one.
 */
using DBUtility;
using LTP.Common;
using Model;
using Model.MegVii;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DAL
{
    /// <summary>
    /// 异地人员测温数据表
    /// </summary>
    public class FKUserDetail
    {
        /// <summary>
        /// Wraps a non-empty name as a three-part prefix, so "X" becomes "[X].dbo." and the table
        /// reads [X].dbo.FKUserDetail; a null or empty name leaves no prefix, so tables resolve in
        /// the connection's default database.
        /// </summary>
        public FKUserDetail(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
        }
        public FKUserDetail()
        { }
        /// <summary>
        /// Prefix put in front of table names; the parameterless constructor keeps it empty, so
        /// names stay unqualified.
        /// </summary>
        private string ThisDBName = "";

        /// <summary>
        /// 根据身份证号自动添加或更新访客
        /// </summary>
        public int AddOrUpdate(Model.FKUserDetail model)
        {
            // A non-blank model.dbName replaces the prefix exactly as given, without the bracket
            // wrapping the constructor adds, and it stays on this instance for every later call.
            if (!string.IsNullOrWhiteSpace(model.dbName))
                ThisDBName = model.dbName;

            StringBuilder strSql = new StringBuilder();
            // One batch does insert-or-update keyed on Shenfenzheng: an existing Shenfenzheng goes
            // to the update branch instead of adding a row.
            strSql.AppendFormat("if not exists(select 8 from  {0}FKUserDetail where Shenfenzheng= @Shenfenzheng ) ", ThisDBName);
            strSql.Append("begin ");
            strSql.AppendFormat("insert into {0}FKUserDetail(", ThisDBName);
            strSql.Append("Name,Shenfenzheng,IsBlack,ImageZJUrl,ImageUrl,Remark,AddTime,HasDeal");
            strSql.Append(") values (");
            strSql.Append("@Name,@Shenfenzheng,@IsBlack,@ImageZJUrl,@ImageUrl,@Remark,@AddTime,@HasDeal ");
            strSql.Append(") ");
            // Only the insert branch selects a value, the new identity; the update branch selects
            // nothing.
            strSql.Append(";select @@IDENTITY ");
            strSql.Append("end ");
            strSql.Append("else ");
            strSql.Append("begin ");
            strSql.AppendFormat("update {0}FKUserDetail set ", ThisDBName);
            strSql.Append(" Name = @Name , ");   //姓名
            strSql.Append(" ImageZJUrl = @ImageZJUrl , ");  //证件照
            strSql.Append(" ImageUrl = @ImageUrl , ");  //抓拍照
            strSql.Append(" AddTime = @AddTime  ");   //时间 
            // Updates only rows with HasDeal=0 whose stored AddTime is more than 12 month
            // boundaries before the new one: 13 months later updates, exactly 12 does not.
            // IsBlack, Remark and HasDeal are never changed by this branch.
            strSql.Append(" where  Shenfenzheng = @Shenfenzheng and  DATEDIFF(MONTH,AddTime,@AddTime)>12  and HasDeal=0 ");
            strSql.Append("end ");

            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@Name", SqlDbType.VarChar,100){Value = model.Name},
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = model.Shenfenzheng},
					new SqlParameter("@IsBlack", SqlDbType.Bit,1){Value = model.IsBlack},
					new SqlParameter("@ImageZJUrl", SqlDbType.VarChar,300){Value = model.ImageZJUrl},
					new SqlParameter("@ImageUrl", SqlDbType.VarChar,300){Value = model.ImageUrl},
					new SqlParameter("@Remark", SqlDbType.VarChar,200){Value = model.Remark},
                    new SqlParameter("@AddTime", SqlDbType.DateTime){Value = model.AddTime},
                    new SqlParameter("@HasDeal", SqlDbType.Bit){Value = model.HasDeal}};

            // A null result maps to 0; otherwise the returned identity is converted to int.
            var obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
                return 0;
            return Convert.ToInt32(obj);

        }      

        /// <summary>
        /// Sets info.ValidStatus to 0 when EmpID has a row whose AreaID equals _mac.Area. It sets 1
        /// when EmpID is unknown or is linked only to other areas. On an exception it logs and
        /// leaves info unchanged.
        /// </summary>
        public void GetEmpByCache(Model.LTPCache _mac, int EmpID, ref AISnapRec info)
        {
            // The cached list covers every employee of one DBName and lasts 30 minutes absolute,
            // because the sliding span passed is zero.
            string cachekey = string.Format("GetEmpAreaDetailBaseCache_{0}", _mac.DBName);
            List<Model.EmpAreaDetailBase> bll = null;
            try
            {
                object cacheObj = DataCache.GetCache(cachekey);
                if (cacheObj == null)
                {
                    // The first half links employees to areas through their own AIGroupID. The
                    // second splits each undeleted department's comma-separated AIDGroupIDs, using
                    // spt_values type 'P' as a number table and cutting a substring at every
                    // position that holds a comma in ','+list: for "3,7", positions 1 and 3 give
                    // "3" and "7". UNION removes duplicate rows.
                    string sql_2 = string.Format(@"SELECT a.DeptID,a.EmpId,a.Name,c.AreaID FROM {0}EmpInfo a
                INNER JOIN {0}AIGroup b ON a.AIGroupID=b.ID
                INNER JOIN {0}AIGroupList c ON b.ID=c.HeadID
                WHERE (a.Status=1 or (a.Status=0 and a.LiZhiRq>='1990-01-01'))  AND AIGroupID>0
                UNION 
                SELECT a.DeptID,d.EmpId,d.Name,c.AreaID FROM (
                select DeptID,a.DeptName, 'AIGroupID'=substring(a.AIDGroupIDs,b.number,charindex(',',a.AIDGroupIDs+',',b.number)-b.number)
                from  {0}DeptInfo  a
                inner join master.dbo.spt_values b on b.number between 1 and len(a.AIDGroupIDs)
                and substring(','+a.AIDGroupIDs,b.number,1)=','
                where b.type='P'  and a.deleted=0
                ) a
                INNER JOIN {0}AIGroup b ON a.AIGroupID=b.ID
                INNER JOIN {0}AIGroupList c ON b.ID=c.HeadID
                INNER JOIN {0}EmpInfo d ON a.DeptID=d.DeptID
                where d.Status=1 or (d.Status=0 and d.LiZhiRq>='1990-01-01') ", ThisDBName);
                    // A null EmpID makes int.Parse throw, so SetCache is skipped and the next call
                    // runs the query again.
                    DataTable dt_2 = DbHelperSQL.Query(sql_2).Tables[0];//查询员工信息
                    bll = new List<Model.EmpAreaDetailBase>();
                    for (var i = 0; i < dt_2.Rows.Count; i++)
                    {
                        bll.Add(new Model.EmpAreaDetailBase
                        {
                            AreaID = dt_2.Rows[i]["AreaID"].ToString(),
                            EmpID = int.Parse(dt_2.Rows[i]["EmpID"].ToString()),
                            Name = dt_2.Rows[i]["Name"].ToString(),
                        });
                    }
                    DataCache.SetCache(cachekey, bll, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
                }
                else
                {
                    bll = (List<Model.EmpAreaDetailBase>)cacheObj;
                }


                var modelEmp = bll.Where(c => c.EmpID.Equals(EmpID)).FirstOrDefault();
                if (modelEmp != null)
                {
                    modelEmp = bll.Where(c => c.EmpID.Equals(EmpID) && _mac.Area.Equals(c.AreaID)).FirstOrDefault();
                    if (modelEmp != null)
                    {
                        info.ValidStatus = 0;
                    }
                    else
                    {
                        info.ValidStatus = 1;
                    }
                }
                else
                {
                    info.ValidStatus = 1;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入人员异常匹配处理00:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
        }



        /// <summary>
        /// Loads the whole FKUserDetail table, cached 60 minutes per DBName, and compares EmpID by
        /// its string form, so "007" would not match a stored 7.
        /// </summary>
        public void GetFKUserDetailByCache(Model.LTPCache _mac, string EmpID, ref string Shenfenzheng, ref bool IsBlack)
        {
            string cachekey = string.Format("GetFKUserDetailCache_{0}", _mac.DBName);
            // Outputs are reset first, so a miss or a logged exception yields an empty
            // Shenfenzheng and false.
            Shenfenzheng = "";
            IsBlack = false;
            List<Model.FKUserDetailBase> bll = null;
            try
            {
                object cacheObj = DataCache.GetCache(cachekey);
                if (cacheObj == null)
                {
                    string strSql = string.Format("SELECT EmpID, Name, Shenfenzheng, IsBlack, HasDeal, ImageZJUrl, ImageUrl, Remark, AddTime FROM {0}FKUserDetail", ThisDBName);
                    DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    bll = new List<Model.FKUserDetailBase>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        bll.Add(RowToModel(dt.Rows[i]));
                    }
                    DataCache.SetCache(cachekey, bll, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                }
                else
                {
                    bll = (List<Model.FKUserDetailBase>)cacheObj;
                }

                // Takes the first cached row with that EmpID, in whatever order the unordered
                // SELECT returned them.
                var modelEmp = bll.Where(c => c.EmpID.ToString().Equals(EmpID)).FirstOrDefault();
                if (modelEmp != null)
                {
                    Shenfenzheng = modelEmp.Shenfenzheng;
                    IsBlack = modelEmp.IsBlack;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入访客异常匹配处理00:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
        }


        /// <summary>
        /// 如果是访客，查找本地登记信息是否存在
        /// </summary>
        public void GetEmpHLFKByCache(Model.LTPCache _mac, DateTime CheckTime, string Shenfenzheng, ref AISnapRec info)
        {
            // The key holds Shenfenzheng but not CheckTime, so for 20 minutes a list built for one
            // day is reused for any CheckTime.
            string cachekey = string.Format("GetEmpHLFKByCache_{0}_{1}", _mac.DBName, Shenfenzheng);
            List<Model.FKUserDetailBase_HL> bll = null;
            // Set before the try so that an exception still leaves SourceTable as FKUserDetail.
            info.SourceTable = "FKUserDetail";
            try
            {
                object cacheObj = DataCache.GetCache(cachekey);
                Model.FKUserDetailBase_HL modelEmp = null;
                if (cacheObj == null)
                {
                    // FKInfo is unqualified here, unlike the other queries. The four OR tests keep
                    // registrations whose validity window touches the CheckTime day: one that
                    // starts or ends that day, or one that spans the day's start or its 23:59
                    // mark. The CASE turns a null Status and any value other than -1 or 1 into 0.
                    string strSql = string.Format(@" SELECT EmpId,FKCQ,FKZYAddressIDS,FKZYAddress,CASE ISNULL(Status,3) WHEN -1 THEN -1 WHEN 1 THEN 1  ELSE 0 END AS Status FROM FKInfo WHERE SFZHM=@SFZHM and  (
                                    FKYXkssj between '{0}' and  '{0} 23:59' 
                                    or  FKYXjssj between '{0}' and  '{0} 23:59'  
                                    or '{0}' between  FKYXkssj and  FKYXjssj 
                                    or '{0} 23:59' between  FKYXkssj and  FKYXjssj 
                                    ) ", CheckTime.ToString("yyyy-MM-dd"));
                    DataTable dt = DbHelperSQL.Query(strSql, new SqlParameter("@SFZHM", (object)Shenfenzheng ?? "")).Tables[0];
                    bll = new List<Model.FKUserDetailBase_HL>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        modelEmp = new Model.FKUserDetailBase_HL();
                        modelEmp.EmpID = int.Parse(dt.Rows[i]["EmpId"].ToString());
                        modelEmp.Status = int.Parse(dt.Rows[i]["Status"].ToString());
                        modelEmp.FKCQ = dt.Rows[i]["FKCQ"].ToString();
                        modelEmp.FKZYAddressIDS = dt.Rows[i]["FKZYAddressIDS"].ToString();
                        modelEmp.FKZYAddress = dt.Rows[i]["FKZYAddress"].ToString();
                        bll.Add(modelEmp);
                    }
                    DataCache.SetCache(cachekey, bll, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
                }
                else
                {
                    bll = (List<Model.FKUserDetailBase_HL>)cacheObj;
                }

                if (bll != null && bll.Count > 0)
                {
                    // Matches whole elements of FKZYAddressIDS, so "5,12" matches FKZYAddress 12
                    // but not 1. Among the matches, Status 1 is chosen over 0, and 0 over -1.
                    modelEmp = bll.Where(c => { var idsarray = c.FKZYAddressIDS.Split(','); return idsarray.Contains(_mac.FKZYAddress.ToString()); })
                        .OrderByDescending(c => c.Status).FirstOrDefault();

                    if (modelEmp != null)
                    {
                        info.EmpId = modelEmp.EmpID;
                        info.SourceTable = "FKInfo";
                        info.ValidStatus = 0;
                        info.Shenfenzheng = Shenfenzheng;
                    }
                    else
                    {
                        // The person is registered for the day but not at any address listed for
                        // this device. The first row's EmpId is reported with ValidStatus 1, and
                        // info.Shenfenzheng is left as it was.
                        info.EmpId = bll[0].EmpID;
                        info.SourceTable = "FKInfo";
                        info.ValidStatus = 1;
                    }
                }
                else
                {
                    info.SourceTable = "FKUserDetail";//非本地登记访客
                    // No registration that day gives ValidStatus 2 and leaves info.EmpId
                    // unchanged.
                    info.ValidStatus = 2;
                }

            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入访客异常匹配处理11:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.FKUserDetailBase RowToModel(DataRow dr)
        {
            // Fills only EmpID, Name, Shenfenzheng and IsBlack. DBNull reads as "", so a null
            // EmpID or IsBlack keeps the model's default value.
            Model.FKUserDetailBase model = new Model.FKUserDetailBase();
            if (dr["EmpID"].ToString() != "")
            {
                model.EmpID = int.Parse(dr["EmpID"].ToString());
            }
            model.Name = dr["Name"].ToString();
            model.Shenfenzheng = dr["Shenfenzheng"].ToString();
            if (dr["IsBlack"].ToString() != "")
            {
                // A bit column reads as "True" or "False", and "1" covers numeric storage; any
                // other non-empty text sets false.
                if ((dr["IsBlack"].ToString() == "1") || (dr["IsBlack"].ToString().ToLower() == "true"))
                {
                    model.IsBlack = true;
                }
                else
                {
                    model.IsBlack = false;
                }
            }
            return model;
        }
    }
}
