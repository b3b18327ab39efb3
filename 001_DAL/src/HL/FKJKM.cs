/*
 * Reads visitor registrations from FKInfo and device area names for visitor checks. The two Query
 * overloads open a new connection on the ConnectionString_HL setting, but only GetFkInfo uses
 * them; GetAreaNameParent and GetFkInfo_BS go through DbHelperSQL. GetAreaNameParent returns a
 * parent area name, and GetFkInfo_BS filters FKCQ by its macAreaNameParent argument. Results come
 * back through ref parameters, and both FKInfo lookups swallow their exceptions.
 */
using DBUtility;
using LTP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL.HL
{
    public class FKJKM
    {
        public FKJKM() { }

        /// <summary>
        /// Read once when the type initializes. A missing entry gives "", and Open then throws an
        /// exception that the SqlException handlers below do not catch.
        /// </summary>
        public static string connectionString = ConfigurationManager.ConnectionStrings["ConnectionString_HL"] == null ? "" : ConfigurationManager.ConnectionStrings["ConnectionString_HL"].ConnectionString;

        /// <summary>
		/// 执行查询语句，返回DataSet
		/// </summary>
		/// <param name="SQLString">查询语句</param>
		/// <returns>DataSet</returns>
		public static DataSet Query(string SQLString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                try
                {
                    connection.Open();
                    SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                    // The command timeout reuses the connection's timeout, in seconds, taken from
                    // the connection string.
                    command.SelectCommand.CommandTimeout = connection.ConnectionTimeout;
                    command.Fill(ds, "ds");
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Rewrapping keeps only the message; the SqlException type, error number and
                    // original stack are dropped.
                    throw new Exception(ex.Message);
                }
                return ds;
            }
        }

        /// <summary>
        /// 执行带参数的查询语句，返回DataSet
        /// </summary>
        /// <param name="SQLString">查询语句</param>
        /// <param name="cmdParms">参数</param>
        /// <returns>DataSet</returns>
        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                try
                {
                    connection.Open();
                    SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                    command.SelectCommand.CommandTimeout = connection.ConnectionTimeout;
                    if (cmdParms != null)
                        command.SelectCommand.Parameters.AddRange(cmdParms);
                    command.Fill(ds, "ds");
                    // Clearing detaches the SqlParameter objects, which can belong to only one
                    // command's collection at a time, so a caller can reuse them.
                    command.SelectCommand.Parameters.Clear();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    throw new Exception(ex.Message);
                }
                return ds;
            }
        }


        /// <summary>
        /// 访客查询，是否存在登记信息
        /// </summary>
        /// <param name="sfz"></param>
        /// <param name="EmpID"></param>
        /// <param name="Name"></param>
        public static void GetFkInfo(string sfz, ref int EmpID, ref string Name)
        {
            // These defaults stay when no registration is current or any error occurs, because the
            // catch is empty.
            EmpID = 0;
            Name = "";
            try
            {
                // The window test uses the current local time to the minute. There is no ORDER BY,
                // so when several rows are current, the one taken is whichever the server lists
                // first.
                string sql = string.Format("select EmpID, FKYXkssj,FKYXjssj,SFZHM,Name from dbo.FKInfo where SFZHM=@SFZHM and FKYXkssj<='{0}' and '{0}'<=FKYXjssj", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                var dt = Query(sql, new SqlParameter("@SFZHM", (object)sfz ?? "")).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    Name = dt.Rows[0]["Name"].ToString();
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 一级区域名查询
        /// </summary>
        /// <param name="machine_sn"></param>
        /// <returns></returns>
        public static string GetAreaNameParent(string machine_sn)
        {
            string retStr = "";
            // The parent is the area whose AreaNum equals the child's with its last two characters
            // removed, so "0102" gives "01". The length check keeps codes of four or more
            // characters, and Area is matched to the area ID cast to text.
            string sql = @"
       select a.ID,b.AreaNum,b.AreaName,d.AreaNum as AreaNumParent,d.AreaName as AreaNameParent from machines a
inner join MachinesArea b on a.Area=cast( b.ID as varchar(20))
inner join MachinesArea d on d.AreaNum=substring(b.AreaNum,1,len(b.AreaNum)-2)
where  len(b.AreaNum)>=4 and b.deleted=0 and a.machine_sn=@machine_sn";

            // This method has no try, so query errors reach the caller; no matching row returns
            // "".
            var dt = DbHelperSQL.Query(sql, new SqlParameter("@machine_sn", (object)machine_sn ?? "")).Tables[0];
            if (dt.Rows.Count > 0)
            {
                retStr = dt.Rows[0]["AreaNameParent"].ToString();
            }

            return retStr;
        }

        /// <summary>
        /// 身份证登记查询（包含保税单和身份证登记）
        /// </summary>
        /// <param name="sfz"></param>
        /// <param name="EmpID"></param>
        /// <param name="Name"></param>
        public static void GetFkInfo_BS(DateTime CheckTime, string carname, string sfz, string macAreaNameParent, ref int EmpID, ref string Name, ref string Kaoqinhao, ref string cardnumber, ref string enable, ref bool isOk, ref string FKCQ, ref string status)
        {
            // Only EmpID and Name are reset. The other ref values keep whatever the caller passed
            // unless a row is found or status is set below.
            EmpID = 0;
            Name = "";
            try
            {
                string sql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where SFZHM=@SFZHM and FKYXkssj<='{0}' and '{0}'<=FKYXjssj AND status =1 AND FKCQ=@FKCQ 
                order by EmpID desc", CheckTime.ToString("yyyy-MM-dd HH:mm"));
                var dt = DbHelperSQL.Query(sql, new SqlParameter("@SFZHM", (object)sfz ?? ""), new SqlParameter("@FKCQ", (object)macAreaNameParent ?? "")).Tables[0];

                // When more than one active row is found, rows with enable -1 are dropped. If that
                // leaves none, the code falls through to the name check below as if nothing were
                // registered.
                if (dt.Rows.Count>1)
                {
                    sql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where SFZHM=@SFZHM and FKYXkssj<='{0}' and '{0}'<=FKYXjssj AND status =1 AND FKCQ=@FKCQ  AND  enable !=-1 
                order by EmpID desc", CheckTime.ToString("yyyy-MM-dd HH:mm"));
                    dt = DbHelperSQL.Query(sql, new SqlParameter("@SFZHM", (object)sfz ?? ""), new SqlParameter("@FKCQ", (object)macAreaNameParent ?? "")).Tables[0];
                }

                if (dt.Rows.Count > 0)
                {
                    EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    Name = dt.Rows[0]["Name"].ToString();
                    Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                    cardnumber = dt.Rows[0]["cardnumber"].ToString();
                    enable = dt.Rows[0]["enable"].ToString();
                    status = dt.Rows[0]["status"].ToString();
                    FKCQ = dt.Rows[0]["FKCQ"].ToString();
                    // bool.Parse accepts the "True"/"False" text of a bit. A null isOk throws, and
                    // the empty catch then keeps the values already assigned above.
                    isOk = bool.Parse(dt.Rows[0]["isOk"].ToString());
                    int isSuiCong = int.Parse(dt.Rows[0]["isSuiCong"].ToString());
                    // A positive isSuiCong is used as another FKInfo EmpID. That row, looked up
                    // without the status=1 filter, replaces cardnumber, enable, FKCQ, isOk and
                    // status; status "3" marks that no current row was found.
                    if (isSuiCong > 0)
                    {
                        string sql_Suicong = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status from dbo.FKInfo where EmpID='{0}' 
                        and FKYXkssj<='{1}' and '{1}'<=FKYXjssj AND FKCQ=@FKCQ   order by EmpID desc ", isSuiCong, CheckTime.ToString("yyyy-MM-dd HH:mm"));
                        var dt_Suicong = DbHelperSQL.Query(sql_Suicong, new SqlParameter("@FKCQ", (object)macAreaNameParent ?? "")).Tables[0];
                        if (dt_Suicong.Rows.Count > 0)
                        {
                            cardnumber = dt_Suicong.Rows[0]["cardnumber"].ToString();
                            enable = dt_Suicong.Rows[0]["enable"].ToString();
                            FKCQ = dt_Suicong.Rows[0]["FKCQ"].ToString();
                            isOk = bool.Parse(dt_Suicong.Rows[0]["isOk"].ToString());
                            status = dt_Suicong.Rows[0]["status"].ToString();
                        }
                        else
                        {
                            status = "3";//随访证件异常
                        }
                    }
                }
                else
                {
                    //核验身份证是否信息有误
                    sql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where Name=@Name and SFZHM !=@SFZHM and FKYXkssj<='{0}' and '{0}'<=FKYXjssj AND status =1 AND FKCQ=@FKCQ 
                order by EmpID desc", CheckTime.ToString("yyyy-MM-dd HH:mm"));
                    // A registration with the same name, a different SFZHM and status 1 in this
                    // area sets status "4" and logs the SQL. Otherwise status keeps the caller's
                    // value.
                    dt = DbHelperSQL.Query(sql, new SqlParameter("@Name", (object)carname ?? ""), new SqlParameter("@SFZHM", (object)sfz ?? ""), new SqlParameter("@FKCQ", (object)macAreaNameParent ?? "")).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        status = "4";//身份证登记有误
                        LogManage.WriteLog11("身份证登记有误 SQL", sql);
                    }
                }

            }
            catch (Exception)
            {

            }
        }
    }
}
