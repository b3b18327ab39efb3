/*
 * Data access for tb_iocar_minfee through DbHelperSQL. It offers a duplicate check on Sn, delete
 * by ID, marking rows paid by RecID, loading a single row into the model, and listing rows under a
 * caller-given filter. GetModel loads the row with its ID and passes it to RowToModel, which the
 * caller can also use on rows from GetList. Each method returns plain results: a bool for the
 * write and existence calls, a model or null, or a DataSet.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
namespace DAL.ElveDor
{
    /// <summary>
    /// 数据访问类:tb_iocar_minfee
    /// </summary>
    public class tb_iocar_minfee
    {
        public string ThisDBName = "";


        /// <summary>
        /// A non-empty name is wrapped as "[name].dbo."; an empty or null name is kept as given.
        /// </summary>
        public tb_iocar_minfee(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName)) {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int ID,string Sn)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from tb_iocar_minfee");
            strSql.Append(" where ");
            // With ID 0, any row with the same Sn counts, which suits a new record. With a
            // positive ID, only other rows count, so a record being edited does not clash with
            // itself. Example: ID 5 and Sn X is true only if a row other than 5 has Sn X.
            strSql.Append("( (ID != @ID and ID>0) OR @ID=0) and  Sn = @Sn ");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4),
			new SqlParameter("@Sn", SqlDbType.VarChar,36)			};
            parameters[0].Value = ID;
            parameters[1].Value = Sn;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from tb_iocar_minfee ");
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)
			};
            parameters[0].Value = ID;

            // True when at least one row was deleted.
            int rows=DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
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
        /// 更新已经缴费信息
        /// </summary>
        /// <param name="RecID"></param>
        /// <returns></returns>
        public bool UpdateRecID(int RecID)
        {
            // Marks every row with this RecID as paid, so one call may change several rows. The
            // result is true when any row matched.
            string strSql =
                "UPDATE tb_iocar_minfee SET hasFee=1 WHERE RecID=@RecID; ";
             
            SqlParameter[] parameters = { new SqlParameter("@RecID", SqlDbType.Int, 4) 			};
            parameters[0].Value = RecID;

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
        public Model.ElveDor.tb_iocar_minfee GetModel(int ID)
        {
            
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ID, RecID, EmpID, plateNumber, inTime, outTime, EveryDay, minTotal  ");
            strSql.Append("  from tb_iocar_minfee ");
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)
			};
            parameters[0].Value = ID;

            Model.ElveDor.tb_iocar_minfee model = new Model.ElveDor.tb_iocar_minfee();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // Returns null when no row has this ID. Otherwise only the first row is converted.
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
        public Model.ElveDor.tb_iocar_minfee RowToModel(DataRow dr)
        {
            Model.ElveDor.tb_iocar_minfee model = new Model.ElveDor.tb_iocar_minfee();
            // Empty or DBNull fields keep the model's defaults, since DBNull.ToString() returns an
            // empty string.
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            if (dr["RecID"].ToString() != "")
            {
                model.RecID = int.Parse(dr["RecID"].ToString());
            }
            if (dr["EmpID"].ToString() != "")
            {
                model.EmpID = int.Parse(dr["EmpID"].ToString());
            }
            // plateNumber is copied as is, so DBNull becomes an empty string.
            model.plateNumber = dr["plateNumber"].ToString();
            if (dr["inTime"].ToString() != "")
            {
                model.inTime = DateTime.Parse(dr["inTime"].ToString());
            }
            if (dr["outTime"].ToString() != "")
            {
                model.outTime = DateTime.Parse(dr["outTime"].ToString());
            }
            if (dr["EveryDay"].ToString() != "")
            {
                model.EveryDay = DateTime.Parse(dr["EveryDay"].ToString());
            }
            if (dr["minTotal"].ToString() != "")
            {
                model.minTotal = decimal.Parse(dr["minTotal"].ToString());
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
            strSql.Append(" FROM tb_iocar_minfee ");
            // strWhere must not be null, since Trim is called on it. Whitespace means no filter,
            // and any other text is appended after "where" as given.
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }
    }
}
