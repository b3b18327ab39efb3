/*
 * Reads card records from cyCard, mostly joined to EmpInfo on empid, and checks cyCZ and cyBZ for
 * rows written in the last five minutes. The constructor turns a database name into a
 * "[name].dbo." prefix that goes before every table name. The GetModel and GetModelBy overloads
 * differ only in their WHERE filters. Each one selects the same columns with TOP 1 and hands the
 * DataSet to DsToModel, which maps the first row or returns null. GetList returns a raw DataSet
 * and can leave out departments that match a condition read from application settings.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Linq;
using DBUtility;
namespace DAL.WelleTra
{
    public class cyCard
    {
        /// <summary>
        /// 數據庫字段操作記錄類型
        /// </summary>
        public enum CyBillWirteType { cyCZ, cyCard, cyXH, cyHK, cyBZ, cyBill }

        private string ThisDBName = "";
        /// <summary>
        /// Raw SQL condition taken from the WaiLaiBumenValue app setting each time an instance is
        /// created; GetList inserts it as text into its DeptInfo subquery, and a missing setting
        /// becomes an empty string that turns that filter off.
        /// </summary>
        private string WaiLaiBumenValue = System.Configuration.ConfigurationManager.AppSettings["WaiLaiBumenValue"] == null ? ""
            : System.Configuration.ConfigurationManager.AppSettings["WaiLaiBumenValue"].ToString();
        public cyCard(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // For example, Db1 gives "[Db1].dbo."; a null or empty name leaves table names
                // unqualified.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        public int GetEmpCount(string CardLevels)
        {
            // Null is treated as empty, and RemoveEmptyEntries drops blanks between commas, so
            // "1,,2" yields two levels.
            string[] levels = (CardLevels ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] names = new string[levels.Length];
            SqlParameter[] parameters = new SqlParameter[levels.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                names[i] = "@CardLevel" + i;
                // Each level gets its own parameter after spaces and single quotes are trimmed, so
                // "'1', 2" becomes @CardLevel0="1" and @CardLevel1="2", and the query reads
                // CardLevel IN(@CardLevel0,@CardLevel1).
                parameters[i] = new SqlParameter(names[i], levels[i].Trim().Trim('\''));
            }
            // Only cards with State=0 are counted.
            string sql = string.Format("SELECT COUNT(*) FROM {0}cyCard WHERE State=0 AND CardLevel IN({1})", ThisDBName, string.Join(",", names));
            object obj = DbHelperSQL.GetSingle(sql, parameters);
            // Convert.ToInt32 turns a null scalar into 0.
            return Convert.ToInt32(obj);
        }
        public bool ExistsBZ(int rEmpID, string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            // Matches rows with a positive bzje whose czrq lies within five minutes of the
            // database server's clock. DATEDIFF counts minute boundaries crossed, so czrq 10:00:00
            // still counts at 10:05:59 (difference 5), while 10:00:59 drops out at 10:06:00
            // (difference 6).
            strSql.AppendFormat(" SELECT count(1) FROM {0}cyBZ WHERE  CardName=@CardName and EmpID=@EmpID  and bzje>0 and DATEDIFF(MINUTE,czrq, getdate())<=5", ThisDBName);
            SqlParameter[] parameters =
                {
					new SqlParameter("@EmpID",SqlDbType.Int,4),
                    new SqlParameter("@CardName",SqlDbType.VarChar,50)				};
            parameters[0].Value = rEmpID;
            parameters[1].Value = CardName;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        public bool ExistsCZ(int rEmpID, string CardName, int JyType)
        {
            StringBuilder strSql = new StringBuilder();
            // Uses the same five-minute DATEDIFF window as ExistsBZ, measured on JyRQ and narrowed
            // by JyType, with no amount condition.
            strSql.AppendFormat(" SELECT count(1) FROM {0}cyCZ WHERE  CardName=@CardName and EmpID=@EmpID and JyType=@JyType and DATEDIFF(MINUTE,JyRQ, getdate())<=5", ThisDBName);
            SqlParameter[] parameters =
                {
					new SqlParameter("@EmpID",SqlDbType.Int,4),
                    new SqlParameter("@CardName",SqlDbType.VarChar,50),
                    new SqlParameter("@JyType",SqlDbType.Int,4)
				};
            parameters[0].Value = rEmpID;
            parameters[1].Value = CardName;
            parameters[2].Value = JyType;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
        public bool ExistsZCK(int empid)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select count(1) from {0}cyCard", ThisDBName);
            // Considers only State 0 or 1, the same pair that Exists uses for a card name, whereas
            // the CardName-only GetModel looks at states 2 and 3.
            strSql.Append(" where empid=@empid and (State=0 or State=1)");
            SqlParameter[] parameters = {
					new SqlParameter("@empid", SqlDbType.Int,4)			};
            parameters[0].Value = empid;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
        public bool Exists(string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select count(1) from {0}cyCard", ThisDBName);
            strSql.Append(" where State IN (0,1) and CardName=@CardName ");
            SqlParameter[] parameters =
                {
					new SqlParameter("@CardName", SqlDbType.VarChar,50)			};
            parameters[0].Value = CardName;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
        public Model.WelleTra.cyCard GetModel(string CardName, int State)
        {
            StringBuilder strSql = new StringBuilder();
            // TOP 1 has no ORDER BY, so when several rows match, the query does not define which
            // one comes back. The INNER JOIN drops cards whose empid has no EmpInfo row, so such
            // cards come back as null.
            strSql.AppendFormat("select  top 1 c.empid,e.DeptID,e.Name,e.Kaoqinhao,e.Gonghao,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard  c\r\n                  INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  CardName=@CardName");
            strSql.Append(" and  State=@State");
            SqlParameter[] parameters =
                {
					new SqlParameter("@CardName", SqlDbType.VarChar,50),
                    new SqlParameter("@State",SqlDbType.Int)
				};
            parameters[0].Value = CardName;
            parameters[1].Value = State;

            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }

        public Model.WelleTra.cyCard GetModel(int empid)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select  top 1 c.empid,e.DeptID,e.Name,e.Kaoqinhao,e.Gonghao,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c\r\n                  INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // Filters on empid only, so a card in any State can be returned.
            strSql.Append(" where  c.empid=@empid ");
            SqlParameter[] parameters =
                {
					new SqlParameter("@empid", SqlDbType.Int)
				};
            parameters[0].Value = empid;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }
        public Model.WelleTra.cyCard GetModel(string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select  top 1 c.empid,e.DeptID,e.Name,e.Kaoqinhao,e.Gonghao,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq\r\n            from {0}cyCard  c\r\n            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  CardName=@CardName");
            // Only states 2 and 3, unlike the Exists checks, which use 0 and 1.
            strSql.Append(" and  State in (2,3)");
            SqlParameter[] parameters =
                {
					new SqlParameter("@CardName", SqlDbType.VarChar,50)
				};
            parameters[0].Value = CardName;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }

        public Model.WelleTra.cyCard GetModelByKaoqinhao(string Kaoqinhao, int State)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("SELECT TOP 1  c.empid,e.Name,e.Kaoqinhao,e.Gonghao,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c \r\n            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // Only employees with Status=1 are matched.
            strSql.Append(" where  e.Status=1");
            strSql.Append(" and c.State=@State");
            // Matches the stored Kaoqinhao as given or left-padded with zeros to ten characters,
            // so a stored "12345" matches both "12345" and "0000012345". A stored value longer
            // than ten characters keeps only its rightmost ten in the padded form.
            strSql.Append(" and  (e.Kaoqinhao=@Kaoqinhao or RIGHT('0000000000'+e.Kaoqinhao,10)=@Kaoqinhao)");
            SqlParameter[] parameters =
                {
					new SqlParameter("@State",SqlDbType.Int,20),       
                    new SqlParameter("@Kaoqinhao",SqlDbType.VarChar,20)			};
            parameters[0].Value = State;
            parameters[1].Value = Kaoqinhao;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }

        public Model.WelleTra.cyCard GetModelByEmpID(int EmpID, int State)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("SELECT TOP 1  c.empid,e.Name,e.Kaoqinhao,e.Gonghao,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c \r\n            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // Works like the Kaoqinhao lookup with a state, but it is keyed on e.empid and has no
            // Status=1 employee filter.
            strSql.Append(" where  e.empid=@EmpID");
            strSql.Append(" and c.State=@State");
            SqlParameter[] parameters =
                {
					new SqlParameter("@State",SqlDbType.Int,20),       
                    new SqlParameter("@EmpID",SqlDbType.Int,20)			};
            parameters[0].Value = State;
            parameters[1].Value = EmpID;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }

        public Model.WelleTra.cyCard GetModelByKaoqinhao(string Kaoqinhao)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("SELECT TOP 1  c.empid,e.Name,e.Kaoqinhao,e.Gonghao,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq \r\n            from {0}cyCard c INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  e.Status=1");
            // Uses the same padded Kaoqinhao match, limited to cards in state 2 or 3.
            strSql.Append(" and c.State in (2,3)");
            strSql.Append(" and  (e.Kaoqinhao=@Kaoqinhao or RIGHT('0000000000'+e.Kaoqinhao,10)=@Kaoqinhao)");
            SqlParameter[] parameters =
                {			
					new SqlParameter("@Kaoqinhao",SqlDbType.VarChar,20)			};
            parameters[0].Value = Kaoqinhao;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }
        public DataSet GetList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select c.id,c.Empid,e.Name,e.Kaoqinhao,e.Gonghao,c.CardLevel,c.STid,c.YE,c.BZYE,c.LastJCTime,c.KH ");
            strSql.AppendFormat(" FROM {0}cyCard c", ThisDBName);
            strSql.AppendFormat(" INNER JOIN {0}EmpInfo e ON e.EmpId = c.empid", ThisDBName);
            // Keeps cards whose CardName is exactly ten characters long (LEN ignores trailing
            // spaces), with card State 0 and employee Status 1.
            strSql.Append(" WHERE LEN(c.CardName) =10  AND c.State=0  AND e.Status=1 ");
            if (WaiLaiBumenValue != "")
            {
                // The configured text is placed right after WHERE, so it must be a complete
                // condition over DeptInfo columns; employees in the matching departments are left
                // out.
                strSql.AppendFormat(" AND   e.DeptID NOT IN( SELECT DeptID FROM {0}DeptInfo WHERE {1})", ThisDBName, WaiLaiBumenValue);
            }
            // The DataSet is returned as it is, with no mapping to models.
            return DbHelperSQL.Query(strSql.ToString());
        }
        #region  BasicMethod
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        private Model.WelleTra.cyCard DsToModel(DataSet ds)
        {
            // Only the first row of the first table is mapped, which fits the TOP 1 in every
            // caller's query.
            DataTable dt = ds.Tables[0];
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            // An empty result gives null rather than an empty model.
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Kaoqinhao, Gonghao and Name are read only if the column exists; every other
                // column is read directly, and the DataRow indexer throws ArgumentException when
                // one is missing.
                if (dt.Columns.Contains("Kaoqinhao"))
                {
                    model.Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                }
                if (dt.Columns.Contains("Gonghao"))
                {
                    model.Gonghao = dt.Rows[0]["Gonghao"].ToString();
                }
                // DBNull becomes an empty string through ToString, so these guards leave the
                // model's defaults for null columns; non-empty text is parsed as int, decimal or
                // DateTime under the current culture.
                if (ds.Tables[0].Rows[0]["empid"].ToString() != "")
                {
                    model.Empid = int.Parse(ds.Tables[0].Rows[0]["empid"].ToString());
                }
                if (ds.Tables[0].Rows[0]["DeptID"].ToString() != "")
                {
                    model.DeptID = int.Parse(ds.Tables[0].Rows[0]["DeptID"].ToString());
                }
                if (ds.Tables[0].Rows[0]["KH"].ToString() != "")
                {
                    model.KH = int.Parse(ds.Tables[0].Rows[0]["KH"].ToString());
                }
                if (ds.Tables[0].Rows[0]["State"].ToString() != "")
                {
                    model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
                }
                if (ds.Tables[0].Rows[0]["YJ"].ToString() != "")
                {
                    model.YJ = decimal.Parse(ds.Tables[0].Rows[0]["YJ"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardLevel"].ToString() != "")
                {
                    model.CardLevel = int.Parse(ds.Tables[0].Rows[0]["CardLevel"].ToString());
                }
                if (ds.Tables[0].Rows[0]["FKDate"].ToString() != "")
                {
                    model.FKDate = DateTime.Parse(ds.Tables[0].Rows[0]["FKDate"].ToString());
                }
                if (ds.Tables[0].Rows[0]["yxrq"].ToString() != "")
                {
                    model.yxrq = DateTime.Parse(ds.Tables[0].Rows[0]["yxrq"].ToString());
                }
                if (ds.Tables[0].Rows[0]["ssje"].ToString() != "")
                {
                    model.ssje = decimal.Parse(ds.Tables[0].Rows[0]["ssje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["zsje"].ToString() != "")
                {
                    model.zsje = decimal.Parse(ds.Tables[0].Rows[0]["zsje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["khje"].ToString() != "")
                {
                    model.khje = decimal.Parse(ds.Tables[0].Rows[0]["khje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["SXF"].ToString() != "")
                {
                    model.SXF = decimal.Parse(ds.Tables[0].Rows[0]["SXF"].ToString());
                }
                if (ds.Tables[0].Rows[0]["Glkh"].ToString() != "")
                {
                    model.Glkh = int.Parse(ds.Tables[0].Rows[0]["Glkh"].ToString());
                }
                if (ds.Tables[0].Rows[0]["Lsh"].ToString() != "")
                {
                    model.Lsh = int.Parse(ds.Tables[0].Rows[0]["Lsh"].ToString());
                }
                if (ds.Tables[0].Rows[0]["YE"].ToString() != "")
                {
                    model.YE = decimal.Parse(ds.Tables[0].Rows[0]["YE"].ToString());
                }
                // bak and STid are copied even when empty, so null columns give empty strings
                // instead of defaults.
                model.bak = ds.Tables[0].Rows[0]["bak"].ToString();
                if (ds.Tables[0].Rows[0]["yj2"].ToString() != "")
                {
                    model.yj2 = decimal.Parse(ds.Tables[0].Rows[0]["yj2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["id"].ToString() != "")
                {
                    model.id = int.Parse(ds.Tables[0].Rows[0]["id"].ToString());
                }
                model.STid = ds.Tables[0].Rows[0]["STid"].ToString();
                if (ds.Tables[0].Rows[0]["BZYE"].ToString() != "")
                {
                    model.BZYE = decimal.Parse(ds.Tables[0].Rows[0]["BZYE"].ToString());
                }
                if (ds.Tables[0].Rows[0]["LastJCTime"].ToString() != "")
                {
                    model.LastJCTime = DateTime.Parse(ds.Tables[0].Rows[0]["LastJCTime"].ToString());
                }
                // Unlike bak, CardName is set only when it is not empty.
                if (ds.Tables[0].Rows[0]["CardName"].ToString() != "")
                {
                    model.CardName = ds.Tables[0].Rows[0]["CardName"].ToString();
                }
                if (ds.Tables[0].Rows[0]["bzyxq"].ToString() != "")
                {
                    model.bzyxq = DateTime.Parse(ds.Tables[0].Rows[0]["bzyxq"].ToString());
                }
                if (ds.Tables[0].Columns.Contains("Name"))
                {
                    model.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                }
                return model;
            }
            else
            {
                return null;
            }
        }
        #endregion  BasicMethod
    }
}
