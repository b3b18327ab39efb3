/*
 * Reads and writes canteen billing data in SQL Server through the static DbHelperSQL helpers: the
 * bill tables cyBill and cyBill1Days, the cybcjl records, the cyBill_Mac device log and the
 * meal-order tables. Every statement puts the database prefix built by the constructor in front of
 * its table or procedure names, so one instance always targets one database, and that prefix is
 * the only state it holds. The Has* methods and GenYK answer checks with counts, sums or booleans.
 * GetSum and the DianCan methods return report tables. AddCyBill_Mac logs raw device transactions
 * keyed by out_trade_id, and UpdateCyBill_Mac later records how each one was processed. The P_*
 * methods post transactions through stored procedures and hand back their integer @Result code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DBUtility;
namespace DAL.WelleTra
{
    public class cyBill
    {
        /// <summary>
        /// Inserted through {0} in front of every table and procedure name. It stays empty when the
        /// constructor gets null or an empty string, so names then resolve in the connection's
        /// current database.
        /// </summary>
        private string ThisDBName = "";
        public cyBill(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // A name X becomes "[X].dbo.", so {0}cyBill expands to [X].dbo.cyBill. The name
                // goes into the SQL text through string.Format, not as a parameter.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
           
        }

        #region  
        /// <summary>
        /// 验证某天是否已经补扣过
        /// </summary>
        /// <returns></returns>
        public decimal GenYK(int empid, string cc, string bcjcRq)
        {
            // cyBill1Days is read from the database given to the constructor, as in the other
            // queries. The window is the 31 days up to the current
            // server time, and types 11 and 12 both count.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT SUM(je) AS je FROM {0}cyBill1Days  WHERE empid=@empid AND rq>=GETDATE()-31  AND  type BETWEEN 11 and 12 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            
                                            new SqlParameter("@cc",SqlDbType.VarChar,20){ Value = cc },
                                            new SqlParameter("@bcjcRq",SqlDbType.VarChar,10){ Value = bcjcRq }
            };
            // A null result from GetSingle maps to 0. Anything else is converted to decimal, so a
            // sum of 12.50 comes back as 12.50m.
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToDecimal(obj);
            }
        }

        /// <summary>
        /// 验证是否有过补扣缴
        /// </summary>
        /// <returns></returns>
        public bool HasBC(int empid, string cc, string bcjcRq)
        {
            // This checks cybcjl rather than cyBill1Days, and only rows with bbjl=1. The cc and
            // date arguments are matched against the ccid and bcrq columns.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cybcjl WHERE empid=@empid AND bbjl=1 AND ccid=@ccid AND  bcrq=@bcrq ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            
                                            new SqlParameter("@ccid",SqlDbType.VarChar,20){ Value = cc },
                                            new SqlParameter("@bcrq",SqlDbType.VarChar,10){ Value = bcjcRq }
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        // <summary>
        /// 验证是否有过补扣缴
        /// </summary>
        /// <returns></returns>
        public int HasFeeRecordInt(int empid, string cc, string bcjcRq)
        {
            // Uses the same type-6 filter as HasFeeRecord but returns the row count itself, so a
            // caller can tell one record from several. It returns 0 when GetSingle yields null.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(*)  FROM {0}cyBill1Days WHERE empid=@empid AND type=6 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            
                                            new SqlParameter("@cc",SqlDbType.VarChar,20){ Value = cc },
                                            new SqlParameter("@bcjcRq",SqlDbType.VarChar,10){ Value = bcjcRq }
            };
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 验证是否有过补扣缴
        /// </summary>
        /// <returns></returns>
        public bool HasFeeRecord(int empid, string cc, string bcjcRq)
        {
            // This is the boolean form of HasFeeRecordInt's type-6 check, answered through
            // DbHelperSQL.Exists.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid AND type=6 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            
                                            new SqlParameter("@cc",SqlDbType.VarChar,20){ Value = cc },
                                            new SqlParameter("@bcjcRq",SqlDbType.VarChar,10){ Value = bcjcRq }
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 一个人，一分钟，不允许扣同一个机子返回的流水号
        /// 一个人，一分钟，不允许消费相同的交易时间，因为设备按分钟算交易时间
        /// 补扣缴动作却不在此内
        /// </summary>
        /// <returns></returns>
        public bool HasSameRec(int empid, string bcjcRq, int jh, int macStream)
        {
            // Finds duplicates by employee, device number jh and machine stream number only, with
            // no time window. Because of macStream>0, a stream number of 0 or below never counts
            // as a duplicate, so such records always pass this check.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and jh=@jh and macStream=@macStream and macStream>0  ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            					    
                                            new SqlParameter("@jh",SqlDbType.Int){ Value = jh },
                                             new SqlParameter("@macStream",SqlDbType.Int){ Value = macStream }
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        //重载
        public bool HasSameRec(int empid, DateTime rq, int macStream)
        {
            // Matches the exact rq datetime instead of the device number, so two records one
            // second apart are not duplicates. The same macStream>0 rule applies.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and rq=@rq and  macStream=@macStream and macStream>0  ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            					    
                                            new SqlParameter("@rq",SqlDbType.DateTime){ Value = rq },
                                             new SqlParameter("@macStream",SqlDbType.Int){ Value = macStream }
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 信微交易，流水号不允许重复
        /// </summary>
        /// <param name="empid"></param>
        /// <param name="out_trade_id"></param>
        /// <returns></returns>
        public bool HasSameRec(int empid, string out_trade_id)
        {
            // The ISNULL test drops rows whose out_trade_id is null or empty, so passing an empty
            // id never finds a match and returns false.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and out_trade_id=@out_trade_id and ISNULL( out_trade_id,'')<>''  ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            					    
                                            new SqlParameter("@out_trade_id",SqlDbType.VarChar,50){ Value = out_trade_id}
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 信微交易，流水号不允许重复
        /// </summary>
        /// <param name="empid"></param>
        /// <param name="out_trade_id"></param>
        /// <returns></returns>
        public bool HasSameRecOut2Days(int empid, string out_trade_id)
        {
            // Runs the same out_trade_id check as the two-argument HasSameRec, but against cyBill
            // instead of cyBill1Days.
            StringBuilder strSql = new StringBuilder(string.Format(@"SELECT count(1)  FROM {0}cyBill WHERE empid=@empid and out_trade_id=@out_trade_id and ISNULL( out_trade_id,'')<>''  ", ThisDBName));
            SqlParameter[] parameters = {
					    new SqlParameter("@empid",SqlDbType.Int){ Value = empid },                                            					    
                                            new SqlParameter("@out_trade_id",SqlDbType.VarChar,50){ Value = out_trade_id}
            };
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
        #endregion
        #region 评估

        public DataTable GetSum(string sn)
        {
            DataTable dt = new DataTable();
            try
            {
               
                // The window runs from today's midnight up to, but not including, tomorrow's
                // midnight on the application server's clock. Both bounds are formatted as
                // yyyy-MM-dd and written into the SQL text, so only @sn travels as a parameter.
                DateTime NowTime = System.DateTime.Today;
                DateTime NowTime1 = System.DateTime.Today;
                DateTime NowTime2 = NowTime1.AddDays(1);    
                
                // Each branch is an aggregate without GROUP BY, so it yields exactly one row even
                // when no bills match, and ISNULL turns the empty SUM into 0. All DataType labels
                // differ, so UNION removes nothing and the table always has 11 rows sorted by
                // orders. Five branches share orders 2 (the day total and codes C001 to C004), so
                // their relative order is not fixed. Only the first row is limited to devices
                // whose bak equals @sn. The type-6 rows join cyDEVICE, which leaves out bills
                // whose jh has no device row. The type-3 sum is multiplied by -1 to flip its sign.
                string strSql = string.Format(@"select * from (
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n,'设备汇总' AS DataType,1 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' AND b. bak=@sn
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'早餐汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' and a.cc='C001'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'午餐汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' and a.cc='C002'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'晚餐汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' and a.cc='C003'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'夜宵汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' and a.cc='C004'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日充值' AS DataType,3 as orders FROM {0}cyBill a
WHERE a.type IN(2,8) AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0)*-1 AS je,COUNT(*) AS n ,'今日账户退款' AS DataType,4 as orders FROM {0}cyBill a
WHERE a.type =3 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'消餐退款' AS DataType,5 as orders FROM {0}cyBill a
WHERE a.type=12 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'扣错退款' AS DataType,6 as orders FROM {0}cyBill a
WHERE a.type=7 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日发卡' AS DataType,7 as orders FROM {0}cyBill a
WHERE a.type=1 AND a.rq>='{2}' AND a.rq<'{3}' )t order by orders
",ThisDBName,sn,NowTime.ToString("yyyy-MM-dd"),NowTime2.ToString("yyyy-MM-dd"));
                SqlParameter[] parameters = {
                                            new SqlParameter("@sn",SqlDbType.VarChar,50){ Value = (object)sn ?? DBNull.Value }
                };
                // Tables[0] is the single result set of the union query.
                dt = DbHelperSQL.Query(strSql, parameters).Tables[0];
                return dt;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public DataTable GetDianCanSum(string shitang, string rq)
        {
            DataTable dt = new DataTable();
            try
            {
                DateTime NowTime = System.DateTime.Today;

                // Style 120 renders Riqi as yyyy-mm-dd hh:mi:ss and char(10) keeps only the date
                // part, so rq must be passed as yyyy-MM-dd, and a null rq becomes DBNull and
                // matches nothing. Rows are grouped per meal (Canci with its CCName), with
                // WeiFenshu = Fenshu - Yiling: 30 ordered and 22 collected gives 8.
                string strSql = string.Format(@"select
tc.Canci, cc.CCName,
SUM( dc.Fenshu) AS Fenshu ,SUM(dc.Yiling) AS Yiling,SUM( dc.Fenshu)-SUM(dc.Yiling) AS WeiFenshu 
from {0}cyDiancan dc
INNER JOIN {0}CYTaocan tc on dc.TcId=tc.Id
INNER JOIN {0}cyCanCi cc on tc.Canci=cc.XH
WHERE convert(char(10), dc.Riqi, 120) =@rq and  tc.Shitang=@shitang
GROUP BY tc.Canci, cc.CCName
", ThisDBName);
                SqlParameter[] parameters = {
                                            new SqlParameter("@rq",SqlDbType.VarChar,10){ Value = (object)rq ?? DBNull.Value },
                                            new SqlParameter("@shitang",SqlDbType.VarChar,50){ Value = (object)shitang ?? DBNull.Value }
                };

                dt = DbHelperSQL.Query(strSql, parameters).Tables[0];
                return dt;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public DataTable GetDianCanDetailSum(string shitang, string rq,string cc)
        {
            DataTable dt = new DataTable();
            try
            {
                DateTime NowTime = System.DateTime.Today;

                // Uses the same date matching as GetDianCanSum, narrowed to the one meal code in
                // @cc and broken down per set meal (Tcdm, Tcmc). Rows with Fenshu of 0 or below
                // are excluded before grouping.
                string strSql = string.Format(@"select
convert(char(10), dc.Riqi, 120) Riqi, tc.Shitang, tc.Canci, cc.CCName,tc.Tcdm, tc.Tcmc,
SUM( dc.Fenshu) AS Fenshu ,SUM(dc.Yiling) AS Yiling,SUM( dc.Fenshu)-SUM(dc.Yiling) AS WeiFenshu 
from {0}cyDiancan dc
INNER JOIN {0}CYTaocan tc on dc.TcId=tc.Id
INNER JOIN {0}cyCanCi cc on tc.Canci=cc.XH
WHERE convert(char(10), dc.Riqi, 120) =@rq and dc.Fenshu>0 and  tc.Shitang=@shitang and  tc.Canci=@cc
GROUP BY convert(char(10), dc.Riqi, 120),tc.Shitang, tc.Canci, cc.CCName,tc.Tcdm, tc.Tcmc
", ThisDBName);
                SqlParameter[] parameters = {
                                            new SqlParameter("@rq",SqlDbType.VarChar,10){ Value = (object)rq ?? DBNull.Value },
                                            new SqlParameter("@shitang",SqlDbType.VarChar,50){ Value = (object)shitang ?? DBNull.Value },
                                            new SqlParameter("@cc",SqlDbType.VarChar,50){ Value = (object)cc ?? DBNull.Value }
                };
                dt = DbHelperSQL.Query(strSql, parameters).Tables[0];
                return dt;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion
        public void UpdateCyBill_Mac(int Id, int doFlag, string doMsg)
        {
            try
            {
                // Records the processing outcome of one cyBill_Mac row, with doTime taken from the
                // database server's clock through getdate(). Any exception is caught and dropped,
                // so the caller cannot tell whether the row was updated.
                string strSql = string.Format(@"update {0}[cyBill_Mac] set doFlag=@doFlag,doMsg=@doMsg,doTime=getdate() where Id=@Id ", ThisDBName);
                SqlParameter[] parameters = {
	                            new SqlParameter("@Id",SqlDbType.Int){ Value = Id },
	                            new SqlParameter("@doFlag",SqlDbType.Int){ Value =doFlag },
	                             new SqlParameter("@doMsg",SqlDbType.VarChar,200){ Value = doMsg }
                };
                DbHelperSQL.ExecuteSql(strSql, parameters);
            }
            catch (System.Exception)
            {
            }
        }

        public void AddCyBill_Mac(string cardName, decimal ye, int payFee, string MacID, int type, int macStream, DateTime jyrq, bool online, string out_trade_id,int doFlag,string doMsg,string recJson)
        {
            try
            {
                // The existence check and the insert run in one batch keyed only on out_trade_id,
                // so a second call with the same id inserts nothing. aadtime is the application's
                // local DateTime.Now, while UpdateCyBill_Mac stamps doTime from the database
                // clock. Exceptions are caught and dropped, as in UpdateCyBill_Mac.
                string strSql = string.Format(@"
                if not exists(select 8 from {0}[cyBill_Mac] where out_trade_id=@out_trade_id)
                begin
                INSERT INTO {0}[cyBill_Mac]
                                ([type], jyrq,ye, payFee, MacID, CardName, macStream, aadtime,online,out_trade_id,doFlag,doMsg,recJson)
                                VALUES
                                (@type, @jyrq,@ye, @payFee, @MacID, @CardName, @macStream, @aadtime,@online,@out_trade_id,@doFlag,@doMsg,@recJson)
                end ", ThisDBName);
                SqlParameter[] parameters = {
                            new SqlParameter("@type",SqlDbType.VarChar,50){ Value =type },
	                        new SqlParameter("@jyrq",SqlDbType.DateTime){ Value = jyrq },
                            new SqlParameter("@ye",SqlDbType.Decimal){ Value = ye },
                            new SqlParameter("@payFee",SqlDbType.Int){ Value = payFee },
                            new SqlParameter("@MacID",SqlDbType.VarChar,50){ Value = MacID }, 
                            new SqlParameter("@CardName",SqlDbType.VarChar,50){ Value = cardName },                                     
	                        new SqlParameter("@macStream",SqlDbType.Int){ Value =macStream },
                            new SqlParameter("@aadtime",SqlDbType.DateTime){ Value = DateTime.Now },
                            new SqlParameter("@online",SqlDbType.Bit){ Value =online },
                            new SqlParameter("@out_trade_id",SqlDbType.VarChar,50){ Value = out_trade_id },
                            new SqlParameter("@doFlag",SqlDbType.Int){ Value = doFlag },
                            new SqlParameter("@doMsg",SqlDbType.VarChar,200){ Value =doMsg},
                            new SqlParameter("@recJson",SqlDbType.VarChar,800){ Value = recJson }                                     
                                            
                };
                DbHelperSQL.ExecuteSql(strSql, parameters);
            }
            catch (System.Exception)
            {
            }
        }

        public void AddCyBill_Mac(string cardName, decimal ye, int payFee, string MacID, int type, int macStream, DateTime jyrq, bool online, string out_trade_id)
        {
            try
            {
                // Runs the same guarded insert as the longer overload, leaving doFlag, doMsg and
                // recJson out of the column list.
                string strSql = string.Format(@"
                if not exists(select 8 from {0}[cyBill_Mac] where out_trade_id=@out_trade_id)
                begin
                INSERT INTO {0}[cyBill_Mac]
                                ([type], jyrq,ye, payFee, MacID, CardName, macStream, aadtime,online,out_trade_id)
                                VALUES
                                (@type, @jyrq,@ye, @payFee, @MacID, @CardName, @macStream, @aadtime,@online,@out_trade_id)
                end ", ThisDBName);
                SqlParameter[] parameters = {
                            new SqlParameter("@type",SqlDbType.VarChar,50){ Value =type },
	                        new SqlParameter("@jyrq",SqlDbType.DateTime){ Value = jyrq },
                            new SqlParameter("@ye",SqlDbType.Decimal){ Value = ye },
                            new SqlParameter("@payFee",SqlDbType.Int){ Value = payFee },
                            new SqlParameter("@MacID",SqlDbType.VarChar,50){ Value = MacID }, 
                            new SqlParameter("@CardName",SqlDbType.VarChar,50){ Value = cardName },                                     
	                        new SqlParameter("@macStream",SqlDbType.Int){ Value =macStream },
                            new SqlParameter("@aadtime",SqlDbType.DateTime){ Value = DateTime.Now },
                            new SqlParameter("@online",SqlDbType.Bit){ Value =online },
                            new SqlParameter("@out_trade_id",SqlDbType.VarChar,50){ Value = out_trade_id }
                                            
                };
                DbHelperSQL.ExecuteSql(strSql, parameters);
            }
            catch (System.Exception)
            {
            }
        }

        public int P_CyBillSm(string cardName, decimal Fee, string MacID, int type, int payType, int macStream, DateTime jyrq, string bak, string out_trade_id, int czyID = 0)
        {
            try
            {
                // Posts one transaction through the P_CyBillSm procedure in the prefixed database
                // and returns its @Result output.
                SqlParameter[] parameters = {
					   
                    new SqlParameter("@CardName",SqlDbType.VarChar,50){ Value = cardName },
                    new SqlParameter("@Fee",SqlDbType.Decimal){ Value = Fee },
                    new SqlParameter("@MacID",SqlDbType.VarChar,50){ Value = MacID },
                                             new SqlParameter("@czyID",SqlDbType.Int){ Value =czyID },
                      new SqlParameter("@type",SqlDbType.Int){ Value =type },
                    new SqlParameter("@jyrq",SqlDbType.DateTime){ Value = jyrq },
                       new SqlParameter("@PayType",SqlDbType.Int){ Value = payType },
                                             new SqlParameter("@macStream",SqlDbType.Int){ Value =macStream },
                                               new SqlParameter("@Result",SqlDbType.Int){Direction = ParameterDirection.Output },
                    new SqlParameter("@bak",SqlDbType.VarChar,50){ Value = bak },
                                             new SqlParameter("@out_trade_id",SqlDbType.VarChar,50){ Value = out_trade_id }
                                             };
                CommandType cmdType = CommandType.StoredProcedure;

                DbHelperSQL.RunProcedure(string.Format("{0}P_CyBillSm", ThisDBName), parameters);
                // Index 8 is @Result in the array above (CardName at 0 through macStream at 7), so
                // adding or reordering parameters ahead of it must shift this index. Any
                // exception, including one from a @Result that is not numeric, lands in the catch
                // and yields 8.
                return int.Parse(parameters[8].Value.ToString());
            }
            catch (System.Exception)
            {
                return 8;
            }
        }


        public int P_CyBillSm_Valid(string cardName, decimal Fee, string MacID, int type, int payType, int macStream, DateTime jyrq, int czyID = 0)
        {


            // Passes the same leading parameters as P_CyBillSm, without bak and out_trade_id.
            // There is no try/catch here, so database errors and a non-numeric @Result reach the
            // caller instead of becoming 8.
            SqlParameter[] parameters = {
                                                   new SqlParameter("@CardName",SqlDbType.VarChar,50){ Value = cardName },
                                                   new SqlParameter("@Fee",SqlDbType.Decimal){ Value = Fee },
                                                   new SqlParameter("@MacID",SqlDbType.VarChar,50){ Value = MacID },
                                                   new SqlParameter("@czyID",SqlDbType.Int){ Value =czyID },
                                                     new SqlParameter("@type",SqlDbType.Int){ Value =type },
                                                   new SqlParameter("@jyrq",SqlDbType.DateTime){ Value = jyrq },
                                                      new SqlParameter("@PayType",SqlDbType.Int){ Value = payType },
                                                                            new SqlParameter("@macStream",SqlDbType.Int){ Value =macStream },
                                                   new SqlParameter("@Result",SqlDbType.Int){Direction = ParameterDirection.Output }

                                                   };
            CommandType cmdType = CommandType.StoredProcedure;

            DbHelperSQL.RunProcedure(string.Format("{0}P_CyBillSm_Valid", ThisDBName), parameters);
            // @Result is the ninth entry in the array, so it sits at index 8.
            return int.Parse(parameters[8].Value.ToString());

        }


        public int P_CyBill(string cardName, decimal Fee, string MacID, int type, int macStream, DateTime jyrq,int czyID, string bak)
        {
            try
            {
                // Unlike the Sm methods, P_CyBill takes no @PayType, and the operator id czyID has
                // no default value.
                SqlParameter[] parameters = {
					   
                    new SqlParameter("@CardName",SqlDbType.VarChar,50){ Value = cardName },
                    new SqlParameter("@Fee",SqlDbType.Decimal){ Value = Fee },
                    new SqlParameter("@MacID",SqlDbType.VarChar,50){ Value = MacID },
                                             new SqlParameter("@czyID",SqlDbType.Int){ Value =czyID },
                      new SqlParameter("@type",SqlDbType.Int){ Value =type },
                    new SqlParameter("@jyrq",SqlDbType.DateTime){ Value = jyrq },
                                             new SqlParameter("@macStream",SqlDbType.Int){ Value =macStream },
                                               new SqlParameter("@Result",SqlDbType.Int){Value = 100, Direction = ParameterDirection.Output },
            new SqlParameter("@bak",SqlDbType.VarChar){ Value = bak }


                                             };
                CommandType cmdType = CommandType.StoredProcedure;

                DbHelperSQL.RunProcedure(string.Format("{0}P_CyBill", ThisDBName), parameters);
                // Without @PayType, @Result sits at index 7 here, not 8 as in the Sm methods.
                // Failures of any kind return 8.
                return int.Parse(parameters[7].Value.ToString());
            }
            catch (System.Exception)
            {
                return 8;
            }
        }
    }
}
