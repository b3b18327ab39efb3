/*
 * Data access for tb_iocar_emp, a per-employee parking record holding park type IDs and names, an
 * end date, a Flag and an XFTime. The instance methods run single-row reads and writes plus the
 * bulk queries that select plates to send (GetXFData) and mark records with a flag (UpdateStatus).
 * They use the connection's default database, except the Add overload that takes a prefix. The
 * static methods answer lookups from a five-minute cached list of active employees joined with
 * their parking records, loaded per database name. The plate lookup falls back to fuzzy matching
 * chosen by the Parking_QUERY value of SysParam type 28.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using System.Collections.Generic;
using System.Linq;
using LTP.Common;
namespace DAL
{
    /// <summary>
    /// 数据访问类:tb_iocar_emp
    /// </summary>
	public class tb_iocar_emp
    {
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int EmpID)
        {
            // Counts rows with the given EmpID; DbHelperSQL.Exists turns that count into the
            // boolean result.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from tb_iocar_emp");
            strSql.Append(" where ");
            strSql.Append(" EmpID = @EmpID   ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
            parameters[0].Value = EmpID;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public void Add(Model.tb_iocar_emp model)
        {
            // Writes every column, including XFTime, and does no existence check first.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into tb_iocar_emp(");
            strSql.Append("EmpID,ParkTypeIDS,ParkTypeNames,EndDate,Remark,UpdateTime,Flag,XFTime");
            strSql.Append(") values (");
            strSql.Append("@EmpID,@ParkTypeIDS,@ParkTypeNames,@EndDate,@Remark,@UpdateTime,@Flag,@XFTime");
            strSql.Append(") ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@XFTime", SqlDbType.DateTime)};
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.ParkTypeIDS;
            parameters[2].Value = model.ParkTypeNames;
            parameters[3].Value = model.EndDate;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.UpdateTime;
            parameters[6].Value = model.Flag;
            parameters[7].Value = model.XFTime;

            DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }

        public void Add(Model.tb_iocar_emp model,string dbNameStr)
        {
            StringBuilder strSql = new StringBuilder();
            // dbNameStr is concatenated directly before the table name, so it must be empty or end
            // with a dot, as in "[Site].dbo.".
            strSql.Append("insert into "+dbNameStr+"tb_iocar_emp(");
            strSql.Append("EmpID,ParkTypeIDS,ParkTypeNames,EndDate,Remark,UpdateTime,Flag,XFTime");
            strSql.Append(") values (");
            strSql.Append("@EmpID,@ParkTypeIDS,@ParkTypeNames,@EndDate,@Remark,@UpdateTime,@Flag,@XFTime");
            strSql.Append(") ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@XFTime", SqlDbType.DateTime)};
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.ParkTypeIDS;
            parameters[2].Value = model.ParkTypeNames;
            parameters[3].Value = model.EndDate;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.UpdateTime;
            parameters[6].Value = model.Flag;
            parameters[7].Value = model.XFTime;

            DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(Model.tb_iocar_emp model)
        {
            // Rewrites every column except EmpID and XFTime; the method returns true only when at
            // least one row was updated.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update tb_iocar_emp set ");
            strSql.Append(" ParkTypeIDS = @ParkTypeIDS , ");
            strSql.Append(" ParkTypeNames = @ParkTypeNames , ");
            strSql.Append(" EndDate = @EndDate , ");
            strSql.Append(" Remark = @Remark , ");
            strSql.Append(" UpdateTime = @UpdateTime , ");
            strSql.Append(" Flag = @Flag  ");
            strSql.Append(" where EmpID=@EmpID  ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4)};
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.ParkTypeIDS;
            parameters[2].Value = model.ParkTypeNames;
            parameters[3].Value = model.EndDate;
            parameters[4].Value = model.Remark;
            parameters[5].Value = model.UpdateTime;
            parameters[6].Value = model.Flag;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int EmpID, string ParkTypeIDS, string ParkTypeNames, DateTime EndDate, string Remark, DateTime UpdateTime, int Flag, DateTime XFTime)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from tb_iocar_emp ");
            strSql.Append(" where EmpID=@EmpID  ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
            parameters[0].Value = EmpID;

            // The row is chosen by EmpID alone; the method returns true when a row was deleted.
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.tb_iocar_emp GetModel(int EmpID)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select EmpID, ParkTypeIDS, ParkTypeNames, EndDate, Remark, UpdateTime, Flag, XFTime  ");
            strSql.Append("  from tb_iocar_emp ");
            strSql.Append(" where EmpID=@EmpID ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
            parameters[0].Value = EmpID;

            Model.tb_iocar_emp model = new Model.tb_iocar_emp();
            // Only the first row of the result is mapped; the method returns null when the
            // employee has no record.
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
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
        public Model.tb_iocar_emp RowToModel(DataRow dr)
        {
            Model.tb_iocar_emp model = new Model.tb_iocar_emp();
            // A NULL column yields DBNull, whose ToString is empty, so each empty check keeps the
            // model's default value instead of letting Parse fail.
            if (dr["EmpID"].ToString() != "")
            {
                model.EmpID = int.Parse(dr["EmpID"].ToString());
            }
            model.ParkTypeIDS = dr["ParkTypeIDS"].ToString();
            model.ParkTypeNames = dr["ParkTypeNames"].ToString();
            if (dr["EndDate"].ToString() != "")
            {
                model.EndDate = DateTime.Parse(dr["EndDate"].ToString());
            }
            model.Remark = dr["Remark"].ToString();
            if (dr["UpdateTime"].ToString() != "")
            {
                model.UpdateTime = DateTime.Parse(dr["UpdateTime"].ToString());
            }
            if (dr["Flag"].ToString() != "")
            {
                model.Flag = int.Parse(dr["Flag"].ToString());
            }
            if (dr["XFTime"].ToString() != "")
            {
                model.XFTime = DateTime.Parse(dr["XFTime"].ToString());
            }
            return model;
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM tb_iocar_emp ");
            // strWhere is appended verbatim after "where". Empty or whitespace text selects the
            // whole table, and null throws on Trim.
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }

        /// <summary>
        /// 获取下发数据
        /// </summary>
        /// <param name="strParkType"></param>
        /// <param name="djsj"></param>
        /// <returns></returns>
        public DataTable GetXFData(string strParkType,string djsj)
        {
            string str = "";
            SqlParameter[] parameters = {
                    new SqlParameter("@ParkType", (object)(strParkType ?? "")),
                    new SqlParameter("@djsj", (object)(djsj ?? ""))};
            // An empty park type selects records of every park type. Otherwise a record is kept
            // only when @ParkType is one of the comma-separated IDs in ParkTypeIDS, as split by
            // dbo.split. A null argument is not equal to "", so it takes the filtered branch with
            // an empty @ParkType.
            if (strParkType == "")
            {
                // Each plate column produces its own row, so an employee with two plates yields
                // two rows, and UNION and DISTINCT drop duplicates. Rows need a plate, at least
                // one park type, an end date on or after today (inserted as yyyy-MM-dd text) and
                // an UpdateTime at or after @djsj.
                str = string.Format(@" 
                SELECT DISTINCT * FROM (
                SELECT A.DataID,A.Name,A.chepai_1 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE   ISNULL(A.chepai_1,'')<>'' AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND B.UpdateTime>=@djsj
                UNION
                SELECT A.DataID,A.Name,A.chepai_2 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_2,'')<>''  AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND B.UpdateTime>=@djsj
                )t
                ", System.DateTime.Today.ToString("yyyy-MM-dd"));
            }
            else
            {
                str = string.Format(@"
                SELECT DISTINCT * FROM (
                SELECT A.DataID,A.Name,A.chepai_1 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_1,'')<>'' AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))  AND B.UpdateTime>=@djsj
                UNION
                SELECT A.DataID,A.Name,A.chepai_2 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_2,'')<>''  AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))  AND B.UpdateTime>=@djsj
                )t
                ", System.DateTime.Today.ToString("yyyy-MM-dd"));
            }
            // Only the first table of the result set is returned.
            return DbHelperSQL.Query(str.ToString(), parameters).Tables[0];
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool UpdateStatus(int flag,string strParkType)
        {
            // Sets Flag=1 on every record matching the same park type and end-date filters as
            // GetXFData, with no plate or UpdateTime condition; the method returns true when any
            // row changed.
            string str = "";
            SqlParameter[] parameters = {
                    new SqlParameter("@ParkType", (object)(strParkType ?? ""))};
            // As in GetXFData, only an empty string means all park types.
            if (strParkType == "")
            {
                str = string.Format(@" UPDATE tb_iocar_emp SET Flag=1
                 WHERE  ISNULL(ParkTypeIDS,'')<>'' AND EndDate>='{0}' ", System.DateTime.Today.ToString("yyyy-MM-dd"));
            }
            else
            {
                str = string.Format(@" UPDATE tb_iocar_emp SET Flag=1
                 WHERE  ISNULL(ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))",
                 System.DateTime.Today.ToString("yyyy-MM-dd"));
            }

            int rows = DbHelperSQL.ExecuteSql(str.ToString(), parameters);
 
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool UpdateStatus(int flag, int EmpID)
        {
            // Stamps XFTime with the server's getdate() and stores the given flag for one
            // employee; the method returns true when that row exists.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update tb_iocar_emp set ");
            strSql.Append(" XFTime = getdate() , ");
            strSql.Append(" Flag = @Flag  ");
            strSql.Append(" where EmpID=@EmpID  ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@Flag", SqlDbType.Int,4)};
            parameters[0].Value = EmpID;
            parameters[1].Value = flag;
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #region 获取员工信息
        #region
        /// <summary>
        /// Reads the cached list from GetEmpByCache, so it only finds employees with Status=1 as of
        /// the last load, and returns null when the ID is absent.
        /// </summary>
        public static Model.tb_iocar_emp GetModel(int EmpID, string DBName)
        {
            List<Model.tb_iocar_emp> lstEmp = GetEmpByCache(DBName);
            var ret = lstEmp.Where(c => c.EmpID.Equals(EmpID)).FirstOrDefault();
            return ret;
        }
        #endregion
        public static Model.tb_iocar_emp GetModel(string chepai, string DBName)
        {
            List<Model.tb_iocar_emp> lstEmp = GetEmpByCache(DBName);
            // Exact match against both plates. Stored plates are trimmed, upper-cased and never
            // null, so chepai should be passed in that same form.
            var ret = lstEmp.Where(c => c.chepai_1.Equals(chepai) || c.chepai_2.Equals(chepai)).FirstOrDefault();
            if (ret == null)
            {
                // The fuzzy modes read SysParam type 28 through GetParaDictionary, not the cached
                // variant, so every exact-match miss queries the database. With no Parking_QUERY
                // entry, or a value other than 1 or 2, the method returns null.
                WelleTra.SysParam dalSysParam = new WelleTra.SysParam(DBName);
                Dictionary<string, string> dic = dalSysParam.GetParaDictionary(28);
                string Parking_QUERY = "0";
                if (dic.ContainsKey("Parking_QUERY"))
                {
                    Parking_QUERY = dic["Parking_QUERY"];

                    if (Parking_QUERY == "1")
                    {
                        //去掉首位后匹配，兼容D和0
                        string newChePai = chepai.Substring(1);
                        ret = lstEmp.Where(c => c.chepai_1.EndsWith(newChePai) || c.chepai_2.EndsWith(newChePai)).FirstOrDefault();

                        if (ret == null)
                        {
                            // Example: chepai "A10D34" gives the tail "10D34". If no stored plate
                            // ends with that, "1DD34" (every 0 read as D) and "10034" (every D
                            // read as 0) are tried.
                            string newChePai1 = newChePai.Replace("0", "D");
                            string newChePai2 = newChePai.Replace("D", "0");

                            ret = lstEmp.Where(c => c.chepai_1.EndsWith(newChePai1) || c.chepai_2.EndsWith(newChePai1)
                            || c.chepai_1.EndsWith(newChePai2) || c.chepai_2.EndsWith(newChePai2)).FirstOrDefault();
                        }
                    }
                    else if (Parking_QUERY == "2")
                    {
                        //7位车牌
                        if (chepai.Length == 7)
                        {
                            // Example: "A123456" yields the windows "1234", "2345" and "3456". A
                            // stored plate containing any of them matches, and the first such
                            // employee in list order is returned. Plates of other lengths get no
                            // fuzzy match in this mode.
                            string strCP1 = chepai.Substring(1, 4);
                            string strCP2 = chepai.Substring(2, 4);
                            string strCP3 = chepai.Substring(3, 4);

                            ret = lstEmp.Where(c => c.chepai_1.IndexOf(strCP1) >= 0 || c.chepai_2.IndexOf(strCP1) >= 0
                            || c.chepai_1.IndexOf(strCP2) >= 0 || c.chepai_2.IndexOf(strCP2) >= 0
                            || c.chepai_1.IndexOf(strCP3) >= 0 || c.chepai_2.IndexOf(strCP3) >= 0).FirstOrDefault();
                        }
                        else if (chepai.Length == 8)
                        {
                            // Eight-character plates use five-character windows at offsets 1, 2
                            // and 3, so "A1234567" gives "12345", "23456" and "34567".
                            string strCP1 = chepai.Substring(1, 5);
                            string strCP2 = chepai.Substring(2, 5);
                            string strCP3 = chepai.Substring(3, 5);

                            ret = lstEmp.Where(c => c.chepai_1.IndexOf(strCP1) >= 0 || c.chepai_2.IndexOf(strCP1) >= 0
                            || c.chepai_1.IndexOf(strCP2) >= 0 || c.chepai_2.IndexOf(strCP2) >= 0
                            || c.chepai_1.IndexOf(strCP3) >= 0 || c.chepai_2.IndexOf(strCP3) >= 0).FirstOrDefault();
                        }
                    }
                }


            }
            return ret;
        }

        /// <summary>
        /// 从缓存获取坐席人员
        /// </summary>
        /// <returns></returns>
        public static List<Model.tb_iocar_emp> GetEmpByCache(string DBName)
        {
            // The key joins fixed text with DBName, so each database keeps its own cached list.
            string strCache = "GetEmpByCache_" + "tb_iocar_emp" + DBName;
            object objModel = DataCache.GetCache(strCache);
            List<Model.tb_iocar_emp> lstEmp = null;
            // A cached object whose ToString is empty counts as missing and causes a reload.
            if (objModel != null && objModel.ToString() != "")
            {
                lstEmp = (List<Model.tb_iocar_emp>)objModel;
            }
            else
            {
                lstEmp = new List<Model.tb_iocar_emp>();

                // An empty DBName queries the current database; otherwise "Site" becomes the
                // prefix "[Site].dbo." for both tables.
                string str_DBName = DBName == "" ? "" : "[" + DBName + "]." + "dbo.";
                // LEFT JOIN keeps active employees who have no tb_iocar_emp row, and their parking
                // columns then come back NULL. ISNULL turns missing plates into empty strings, so
                // later string matching never meets null.
                string str = string.Format(@"SELECT A.EmpID, A.Gonghao, A.FK, A.Name, A.Status,
        A.RuzhiRq,A.LiZhiRq,A.chepaitype, ISNULL(A.chepai_1,'') as chepai_1,ISNULL(A.chepai_2,'') AS chepai_2,B.ParkTypeIDS,B.ParkTypeNames,
        CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
        FROM {0}EmpInfo AS A
        left JOIN {0}tb_iocar_emp AS B ON A.EmpId=B.EmpID  
        WHERE A.Status=1", str_DBName);
                DataTable dt = DbHelperSQL.Query(str).Tables[0];

                #region 添加人员信息
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    try
                    {
                        // A row whose mapping throws, for example because a value does not parse,
                        // is left out of the list, and loading continues with the next row.
                        Model.tb_iocar_emp empModel = RowToModel2023(dt.Rows[i]);
                        lstEmp.Add(empModel);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                #endregion
                //缓存人员5分钟
                DataCache.SetCache(strCache, lstEmp, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
            }
            return lstEmp;
        }

        /// <summary>
        /// Maps one row of the GetEmpByCache query. EmpID, FK and Status are parsed without a NULL
        /// check, so a NULL in any of them throws and the caller drops the row.
        /// </summary>
        private static Model.tb_iocar_emp RowToModel2023(DataRow dr)
        {
            Model.tb_iocar_emp empModel = new Model.tb_iocar_emp();
            empModel.EmpID = int.Parse(dr["EmpID"].ToString());
            empModel.Gonghao = dr["Gonghao"].ToString();
            empModel.Name = dr["Name"].ToString();
            empModel.RuzhiRq = dr["RuzhiRq"].ToString();
            empModel.LiZhiRq = dr["LiZhiRq"].ToString();
            empModel.chepaitype = dr["chepaitype"].ToString().Trim();
            // bool.Parse accepts the "True"/"False" text that a bit column produces through
            // ToString.
            empModel.FK = bool.Parse(dr["FK"].ToString());
            empModel.Status = int.Parse(dr["Status"].ToString());

            // EndDate arrives as yyyy-MM-dd text from CONVERT style 120. It is NULL when the
            // employee has no parking record, and then a fallback date is chosen below.
            if (dr["EndDate"].ToString() != "")
            {
                empModel.EndDate = DateTime.Parse(dr["EndDate"].ToString());
            }
            else
            {
                //无到期时间时，已发卡取离职日期，否则取入职日期
                if (empModel.FK)
                {
                    if (!string.IsNullOrWhiteSpace(empModel.LiZhiRq))
                    {
                        empModel.EndDate = DateTime.Parse(empModel.LiZhiRq);
                    }
                    else
                    {
                        // An empty RuzhiRq makes DateTime.Parse throw here, and GetEmpByCache then
                        // leaves that employee out.
                        empModel.EndDate = DateTime.Parse(empModel.RuzhiRq);
                    }
                }
                else
                {
                    // Employees without a card get this fixed far-off end date.
                    empModel.EndDate = DateTime.Parse("2050-01-01");
                }
            }
            // Plates are trimmed and upper-cased so that GetModel's exact, suffix and window
            // matches all compare in one form.
            empModel.chepai_1 = dr["chepai_1"].ToString().Trim().ToUpper();
            empModel.chepai_2 = dr["chepai_2"].ToString().Trim().ToUpper();
            empModel.ParkTypeIDS = (dr["ParkTypeIDS"].ToString());
            empModel.ParkTypeNames = (dr["ParkTypeNames"].ToString());
            return empModel;
        }

        #endregion
    }
}
