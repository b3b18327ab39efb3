/*
 * Looks up and registers employee records in per-database EmpInfo tables, where the database comes
 * from the terminal context passed in as LTPCache. For each database name it keeps in-memory maps
 * from attendance number to employee ID and back. GetDBEmpList fills these maps step by step from
 * rows whose UpdateTime is later than the last one seen, and GetEmpID reads them under the same
 * lock. The other lookups query the table by card number, attendance number or ID number and
 * return values through ref parameters, which they leave unchanged unless exactly one row matches;
 * the two Cache variants keep the resulting ID in DataCache for twenty minutes. AddEmpByRZ inserts
 * an employee from an identity-card comparison event when no active record with that ID number
 * exists, and then stores the photo.
 */
using DBUtility;
using LTP.Common;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
namespace BLL
{
    /// <summary>
    /// Shared lock and busy flag for the maps in EmpInfo, kept in a separate static class so that
    /// every database name uses the same pair.
    /// </summary>
    public static class EmpInfoLoack
    {
        /// <summary>
        /// GetEmpID and GetDBEmpList both lock on this object, so a lookup never reads a map while
        /// a refresh is changing it.
        /// </summary>
        public static object objLock = new object();
        /// <summary>
        /// Set while GetDBEmpList refreshes. The flag is read before taking the lock, so a caller
        /// that sees it as true returns at once instead of waiting.
        /// </summary>
        public static bool Processing = false;
    }

    /// <summary>
    /// The maps below are keyed by LTPCache.DBName, so each database has its own watermark, busy
    /// flag and pair of lookup maps.
    /// </summary>
    public static class EmpInfo
    {
        #region 缓存变量
        /// <summary>
        /// 从库表获取人员是否正在缓存数据字典的标志
        /// </summary>
        public static Dictionary<string, bool> dicLoack = new Dictionary<string, bool>();
        /// <summary>
        /// 从库表获取人员ID-更新时间数据字典
        /// </summary>
        public static Dictionary<string, DateTime> dicUpdateTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// 从库表获取考勤号-人员ID数据字典
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> dicEmpList = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 从库表获取人员ID-考勤号数据字典
        /// </summary>
        public static Dictionary<string, Dictionary<int, string>> dicEmpListEmpID = new Dictionary<string, Dictionary<int, string>>();
        /// <summary>
        /// Runs once in the static initializer. If this call throws, the first use of EmpInfo fails
        /// with a TypeInitializationException.
        /// </summary>
        public static string SiteAndAttendance = DAL.cache.GetSiteAndAttendance();

        #endregion

        #region 人证比对人员自动新增功能（只要通过了，直接记录 同时照片新增）
        /// <summary>
        /// 人证比对人员自动新增功能（只要通过了，直接记录 同时照片新增）
        /// </summary>
        /// <param name="cardInfo">人证信息</param>
        /// <param name="base64Photo">照片信息</param>
        /// <param name="mac">终端设备信息</param>
        public static void AddEmpByRZ(Model.velvaRo.EventInfo_IDCardFace cardInfo, string base64Photo, LTPCache mac)
        {
            // Any exception from the insert, the logging or the photo step is caught and ignored,
            // so the caller gets no result either way.
            try
            {
                StringBuilder strSql = new StringBuilder();
                // The whole batch runs only when no Status=1 row has the same Shenfenzheng. The ID
                // number fills Gonghao, Kaoqinhao and Shenfenzheng, RuzhiRq is today's date as
                // text, and SCOPE_IDENTITY returns the new EmpID. The {0} prefix comes from
                // mac.DBNameStr, while the other methods build their prefix from DBName.
                strSql.AppendFormat(" IF NOT EXISTS(SELECT 8 FROM {0}EmpInfo WHERE  Shenfenzheng=@idNumber and Status=1 )"
                    + " BEGIN"
                    + " INSERT INTO {0}EmpInfo (DeptID, Gonghao, Kaoqinhao, Name, Zhicheng,"
                    + " PostID, Gangwei, GWID, Shenfenzheng,"
                    + "  Xingbie,  Mingzu,   RuzhiRq, LiZhiRq, "
                    + "JiatingDz, XianZhuDz, IsBlack, Status, Memo,"
                    + " AttCount, JobStatus, UpdateTime,  OAUpdateTime)"
                    + " SELECT 0,@idNumber AS  Gonghao, @idNumber AS  Kaoqinhao, @name AS  Name,'无' AS  Zhicheng,"
                    + " 2 AS PostID,'无' AS  Gangwei,0 as GWID, @idNumber AS  Shenfenzheng,"
                    + "  @sex AS  Xingbie,  @nation AS  Mingzu,  CONVERT(VARCHAR(10),GETDATE(),120 ) as RuzhiRq,'' as LiZhiRq, "
                    + "@address AS  JiatingDz, @address AS  XianZhuDz, 0 as IsBlack,1 as Status,'人证比对录入' Memo,"
                    + " 0 AS AttCount,'' as JobStatus,GETDATE() as UpdateTime,GETDATE() as   OAUpdateTime ;"
                    + "select SCOPE_IDENTITY()"
                    + " END", mac.DBNameStr);
                System.Data.SqlClient.SqlParameter[] parameters =
                {
                    new System.Data.SqlClient.SqlParameter("@idNumber", SqlDbType.NVarChar),
                    new System.Data.SqlClient.SqlParameter("@name", SqlDbType.NVarChar),
                    new System.Data.SqlClient.SqlParameter("@sex", SqlDbType.NVarChar),
                    new System.Data.SqlClient.SqlParameter("@nation", SqlDbType.NVarChar),
                    new System.Data.SqlClient.SqlParameter("@address", SqlDbType.NVarChar)};
                // Null card fields become empty strings, so every parameter carries a value.
                parameters[0].Value = cardInfo.idNumber ?? "";
                parameters[1].Value = cardInfo.name ?? "";
                parameters[2].Value = cardInfo.sex ?? "";
                parameters[3].Value = cardInfo.nation ?? "";
                parameters[4].Value = cardInfo.address ?? "";


                int iEmpID = 0;
                object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
                // A null result is treated as "nothing inserted": no log line and no photo.
                if (obj == null)
                {
                    iEmpID = 0;
                }
                else
                {
                    // SCOPE_IDENTITY returns a numeric value, and Convert.ToInt32 turns it into
                    // the new EmpID used as the photo owner.
                    iEmpID = Convert.ToInt32(obj);
                    LogManage.WriteLog(Model.AccessLog.AllLogType.INFO.ToString(), string.Format("人证比对人员自动新增：{0}-{1}", cardInfo.idNumber, cardInfo.name), mac.DBName);
                    new RsEmpPhoto().AddPhoto(iEmpID, base64Photo, mac.CustomCode);                    
                    LogManage.WriteLog(Model.AccessLog.AllLogType.INFO.ToString(), string.Format("人证比对人员自动新增照片添加：{0}-{1},且进行照片新增", cardInfo.idNumber, cardInfo.name), mac.DBName);
                }
            }
            catch(Exception ex)
            { }
        }

        #endregion
        #region  通过考勤号获取人员ID
        /**
         * 通过考勤号获取人员ID
         */
        public static int GetEmpID(LTPCache _mac, string Kaoqinhao)
        {
            // Reads only the maps built by GetDBEmpList and never queries the database. It returns
            // -1 when the database has not been loaded yet, when the attendance number is unknown,
            // or when an exception occurs.
            try
            {
                lock (EmpInfoLoack.objLock)
                {
                    if (dicEmpList.ContainsKey(_mac.DBName))
                    {
                        Dictionary<string, int> dicEmpTemp = dicEmpList[_mac.DBName];
                        if (dicEmpTemp.ContainsKey(Kaoqinhao))
                        {
                            return dicEmpTemp[Kaoqinhao];
                        }
                        return -1;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        #region  加载数据库在线人员ID-考勤号数据字典
        /**
         * 加载数据库在线人员ID-考勤号数据字典
         */

        public static void AddUpdateTime(LTPCache _mac, DateTime UpdateTime)
        {
            // Keeps the newest UpdateTime per database: an earlier or equal value leaves the
            // stored one unchanged. This method takes no lock itself and is called from inside
            // GetDBEmpList's lock.
            if (dicUpdateTime.ContainsKey(_mac.DBName))
            {
                if (dicUpdateTime[_mac.DBName] < UpdateTime)
                {
                    dicUpdateTime[_mac.DBName] = UpdateTime;
                }
            }
            else
            {
                dicUpdateTime.Add(_mac.DBName, UpdateTime);
            }
        }


        /// <summary>
        /// 用于服务启动时将EmpID初始化到本地数据字典。
        /// </summary>
        public static void GetDBEmpList(LTPCache _mac)
        {
            //加载所有的，按排序的时间的最后时间，循环。
            if (EmpInfoLoack.Processing == false)
            {
                // The maps and the watermark are only changed while this lock is held.
                lock (EmpInfoLoack.objLock)
                {
                    EmpInfoLoack.Processing = true;
                    try
                    {
                        #region 获取人员列表
                        bool blget = false;
                        // dicLoack is a per-database busy flag. It is created as false the first
                        // time a database name is seen.
                        if (dicLoack.ContainsKey(_mac.DBName))
                        {
                            blget = dicLoack[_mac.DBName];
                        }
                        else
                        {
                            blget = false;
                            dicLoack.Add(_mac.DBName, blget);
                        }
                        if (dicLoack[_mac.DBName] == false)
                        {
                            dicLoack[_mac.DBName] = true;
                            try
                            {
                                // With no watermark recorded, this fixed early start makes the
                                // first call load every row with EmpId>0. Later calls load only
                                // rows changed since the previous load.
                                DateTime dtStart = new DateTime(2000, 1, 1);
                                if (dicUpdateTime.ContainsKey(_mac.DBName))
                                {
                                    dtStart = dicUpdateTime[_mac.DBName];
                                }
                                // Selects rows strictly newer than the watermark, in ascending
                                // UpdateTime order. An empty DBName gives no prefix, otherwise the
                                // name is bracketed as a database qualifier. UpdateTime comes back
                                // through style 120 as text without milliseconds. For example, a
                                // row stored at 10:00:05.500 becomes a watermark of 10:00:05, so
                                // the next query's '...10:00:05:000' bound returns that row again.
                                // The repeated rows simply overwrite the same map entries.
                                string sql = string.Format("SELECT EmpId,Name,Kaoqinhao,CONVERT(VARCHAR(20),UpdateTime,120) AS UpdateTime FROM {1}dbo.EmpInfo WHERE EmpId>0 and UpdateTime>'{0}' order by UpdateTime "
                                    , dtStart.ToString("yyyy-MM-dd HH:mm:ss:fff"), _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].");
                                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                                if (dt.Rows.Count > 0)
                                {
                                    // Because of the ORDER BY, the last row holds the newest
                                    // UpdateTime, which becomes the next watermark.
                                    dtStart = DateTime.Parse(dt.Rows[dt.Rows.Count - 1]["UpdateTime"].ToString());
                                    AddUpdateTime(_mac, dtStart);
                                    int EmpID = 0;
                                    string Kaoqinhao = "";
                                    string oldKaoqinhao = "";
                                    Dictionary<string, int> dicEmpTemp = new Dictionary<string, int>();
                                    Dictionary<int, string> dicEmpTempEmpID = new Dictionary<int, string>();
                                    // The existing maps are reused, so each run only applies
                                    // changes on top of what was loaded before.
                                    if (dicEmpList.ContainsKey(_mac.DBName))
                                    {
                                        dicEmpTemp = dicEmpList[_mac.DBName];
                                    }
                                    if (dicEmpListEmpID.ContainsKey(_mac.DBName))
                                    {
                                        dicEmpTempEmpID = dicEmpListEmpID[_mac.DBName];
                                    }
                                    // Keeps both maps consistent for each employee. For example,
                                    // if EmpID 7 was mapped to "A1" and now arrives with "B2", the
                                    // "A1" key is removed, "B2" maps to 7, and 7 maps to "B2".
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        EmpID = int.Parse(dt.Rows[i]["EmpId"].ToString());
                                        Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString();
                                        oldKaoqinhao = "";
                                        if (dicEmpTempEmpID.ContainsKey(EmpID))
                                        {
                                            oldKaoqinhao = dicEmpTempEmpID[EmpID];
                                        }
                                        if (Kaoqinhao != oldKaoqinhao)
                                        {
                                            dicEmpTemp.Remove(oldKaoqinhao);
                                        }
                                        // If another employee already holds this attendance
                                        // number, the later row in UpdateTime order takes the key.
                                        if (!dicEmpTemp.ContainsKey(Kaoqinhao))
                                        {
                                            dicEmpTemp.Add(Kaoqinhao, EmpID);
                                        }
                                        else
                                        {
                                            dicEmpTemp[Kaoqinhao] = EmpID;
                                        }
                                        if (dicEmpTempEmpID.ContainsKey(EmpID))
                                        {
                                            dicEmpTempEmpID[EmpID] = Kaoqinhao;
                                        }
                                        else
                                        {
                                            dicEmpTempEmpID.Add(EmpID, Kaoqinhao);
                                        }
                                    }
                                    // Needed when the maps were created in this run; for existing
                                    // maps it stores the same instance back.
                                    if (dicEmpList.ContainsKey(_mac.DBName))
                                    {
                                        dicEmpList[_mac.DBName] = dicEmpTemp;
                                    }
                                    else
                                    {
                                        dicEmpList.Add(_mac.DBName, dicEmpTemp);
                                    }
                                    if (dicEmpListEmpID.ContainsKey(_mac.DBName))
                                    {
                                        dicEmpListEmpID[_mac.DBName] = dicEmpTempEmpID;
                                    }
                                    else
                                    {
                                        dicEmpListEmpID.Add(_mac.DBName, dicEmpTempEmpID);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Query or parsing errors are logged here, and the busy flag below
                                // is still cleared, so the next call can try again.
                                LogManage.WriteLog(Model.AccessLog.AllLogType.INFO.ToString(), string.Format("获取数据库-{0}-{1}人员ID考勤号数据字典异常，异常信息如下:{2}", _mac.DBName, _mac.machine_sn, ex.Message));
                            }
                            dicLoack[_mac.DBName] = false;
                        }
                        // Cleared on the normal path; the outer catch clears it if anything above
                        // the inner try throws.
                        EmpInfoLoack.Processing = false;
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog(Model.AccessLog.AllLogType.INFO.ToString(), string.Format("获取数据库-{0}-{1}人员ID考勤号数据字典异常，异常信息如下:{2}", _mac.DBName, _mac.machine_sn, ex.Message));
                        EmpInfoLoack.Processing = false;
                    }
                }
            }
        }
        #endregion
        #endregion
        #region 根据卡号获取EmpID
        /// <summary>
        /// 根据卡号获取EmpID
        /// </summary>
        public static void GetEmpByCardNum(Model.LTPCache _mac, string cardnumber, ref string EmpID, ref string Kaoqinhao, ref string Gonghao, ref string Shenfenzheng, ref string Name, ref bool FK)
        {
            // A card matches either exactly or after both sides are reduced to their last 10
            // characters. For example, the parameter "1234567" gives '0001234567', and a stored
            // "01234567" gives '000000001234567', whose last 10 characters are '0001234567', so
            // they match. A row qualifies if it is Status=1 with FK=0, or FK=1 with the approval
            // literal in M15 and the current "yyyy-MM-dd HH:mm" falling between M6+' '+M7 and M8+'
            // '+M9. These are compared as strings, so the stored values must use the same format.
            String sql = string.Format(@"select EmpID, RIGHT('0000000'+cardnumber,10) AS cardnumber,Name,FK,Kaoqinhao ,Gonghao,Shenfenzheng
            FROM {0}dbo.EmpInfo WHERE  (cardnumber=@cardnumber or RIGHT('0000000'+cardnumber,10)=RIGHT('000'+@cardnumber,10))  AND ((Status=1 AND FK=0) OR (FK=1  AND M15='同意'  AND (M6+' '+M7)<='{1}'  AND '{1}'<=(M8+' '+M9)))  ", _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));                       
            System.Data.SqlClient.SqlParameter[] parameters = 
            {                 
                    new System.Data.SqlClient.SqlParameter("@cardnumber", SqlDbType.VarChar,200)};
            parameters[0].Value = cardnumber;
            DataTable dt = DbHelperSQL.Query(sql, parameters).Tables[0];
            // Outputs are written only for exactly one row. Zero rows or several rows leave every
            // ref argument as the caller passed it.
            if (dt.Rows.Count == 1)
            {
                EmpID = dt.Rows[0]["EmpID"].ToString();
                Name = dt.Rows[0]["Name"].ToString();
                // A bit column converts to "True" or "False", which Boolean.Parse accepts.
                FK = Boolean.Parse(dt.Rows[0]["FK"].ToString());
                Gonghao = dt.Rows[0]["Gonghao"].ToString();
                Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString();
            }
        }
        #endregion
        #region 根据卡号获取EmpID Cache
        /// <summary>
        /// 根据卡号获取EmpID Cache
        /// </summary>
        public static void GetEmpByCardNumCache(Model.LTPCache _mac, string cardnumber, ref string EmpID)
        {
            // The key combines card number and database, so the same card in two databases is
            // cached separately.
            string KeyName = string.Format("GetEmpByCardNumCache_{0}_{1}", cardnumber, _mac.DBName);
            try
            {
                object objCard = DataCache.GetCache(KeyName);
                // On a miss it queries and caches whatever EmpID holds afterwards, which is the
                // caller's incoming value when no single row matched. The entry uses a 20-minute
                // absolute expiry with no sliding window.
                if (objCard == null)
                {
                    string Kaoqinhao = "";
                    string Gonghao = "";
                    string Shenfenzheng = "";
                    string Name = "";
                    bool FK = false;
                    GetEmpByCardNum(_mac, cardnumber, ref EmpID, ref Kaoqinhao, ref Gonghao, ref Shenfenzheng, ref Name, ref FK);
                    DataCache.SetCache(KeyName, EmpID, DateTime.Now.AddMinutes(20), System.TimeSpan.Zero);
                }
                else
                {
                    EmpID = objCard.ToString();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #region 根据考勤号获取EmpID Cache
        /// <summary>
        /// 根据考勤号获取EmpID Cache
        /// </summary>
        public static void GetEmpByKaoqinhaoCache(Model.LTPCache _mac, string Kaoqinhao, ref string EmpID)
        {
            // Same pattern as GetEmpByCardNumCache, keyed by attendance number and database.
            string KeyName = string.Format("GetEmpByKaoqinhaoCache_{0}_{1}", Kaoqinhao, _mac.DBName);
            try
            {
                object objCard = DataCache.GetCache(KeyName);
                if (objCard == null)
                {
                    string Gonghao = "";
                    string Shenfenzheng = "";
                    string Name = "";
                    bool FK = false;
                    // The other values GetEmpByKaoqinhao returns are thrown away; only EmpID is
                    // cached, for 20 minutes.
                    GetEmpByKaoqinhao(_mac, Kaoqinhao, ref EmpID, ref Gonghao, ref Shenfenzheng, ref Name, ref FK);
                    DataCache.SetCache(KeyName, EmpID, DateTime.Now.AddMinutes(20), System.TimeSpan.Zero);
                }
                else
                {
                    EmpID = objCard.ToString();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #region 根据考勤号获取EmpID
        /// <summary>
        /// 根据考勤号获取EmpID
        /// </summary>
        public static void GetEmpByKaoqinhao(Model.LTPCache _mac, string Kaoqinhao, ref string EmpID, ref string Gonghao, ref string Shenfenzheng, ref string Name, ref bool FK)
        {
            // Same validity filter as the card lookup, with an exact match on a VarChar(32)
            // attendance number. Kaoqinhao is the input here, so it is not written back.
            String sql = string.Format(@"select EmpID, RIGHT('0000000'+cardnumber,10) AS cardnumber,Name,FK,Kaoqinhao ,Gonghao,Shenfenzheng
            FROM {0}dbo.EmpInfo WHERE  Kaoqinhao=@Kaoqinhao  AND ((Status=1 AND FK=0) OR (FK=1 AND M15='同意'  AND (M6+' '+M7)<='{1}'  AND '{1}'<=(M8+' '+M9)))  ", _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));           
            System.Data.SqlClient.SqlParameter[] parameters = 
            {                 
                    new System.Data.SqlClient.SqlParameter("@Kaoqinhao", SqlDbType.VarChar,32)};
            parameters[0].Value = Kaoqinhao;
            DataTable dt = DbHelperSQL.Query(sql, parameters).Tables[0];
            if (dt.Rows.Count == 1)
            {
                EmpID = dt.Rows[0]["EmpID"].ToString();
                Name = dt.Rows[0]["Name"].ToString();
                FK = Boolean.Parse(dt.Rows[0]["FK"].ToString());
                Gonghao = dt.Rows[0]["Gonghao"].ToString();
                Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString();
            }
        }
        #endregion
        #region 根据身份证获取EmpID
        /// <summary>
        /// 根据身份证获取EmpID
        /// </summary>
        public static void GetEmpByShenfenzheng(Model.LTPCache _mac, string Shenfenzheng, ref string EmpID, ref string Gonghao, ref string Kaoqinhao, ref string Name, ref bool FK)
        {
            // Exact match on the ID number with the same validity filter. Only a single matching
            // row fills the outputs.
            String sql = string.Format(@"select EmpID, RIGHT('0000000'+cardnumber,10) AS cardnumber,Name,FK,Kaoqinhao ,Gonghao,Shenfenzheng
            FROM {0}dbo.EmpInfo WHERE  Shenfenzheng=@Shenfenzheng  AND ((Status=1 AND FK=0) OR (FK=1 AND M15='同意' AND (M6+' '+M7)<='{1}'  AND '{1}'<=(M8+' '+M9)))  ", _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            System.Data.SqlClient.SqlParameter[] parameters = 
            {                 
                    new System.Data.SqlClient.SqlParameter("@Shenfenzheng", SqlDbType.VarChar,32)};
            parameters[0].Value = Shenfenzheng;
            DataTable dt = DbHelperSQL.Query(sql, parameters).Tables[0];
            if (dt.Rows.Count == 1)
            {
                EmpID = dt.Rows[0]["EmpID"].ToString();
                Name = dt.Rows[0]["Name"].ToString();
                FK = Boolean.Parse(dt.Rows[0]["FK"].ToString());
                Gonghao = dt.Rows[0]["Gonghao"].ToString();
                Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
            }
        }
        #endregion

        #region 掌桥通过考勤号查询人员信息
        /// <summary>
        /// 掌桥通過考勤號查詢人員信息
        /// </summary>
        public static void GetEmpForZQ(Model.LTPCache _mac, string Kaoqinhao, ref string EmpID, ref string cardnumber_dw, ref string electric, ref string Name, ref string islxsign, ref string lowEleTime, ref string M60)
        {
            // The LEFT JOIN on cardnumber_dw = deviceNo still returns the employee when no
            // Zq_EmpElec row matches. In that case electric, islxsign and lowEleTime read as empty
            // strings.
            String sql = string.Format(@"
SELECT a.EmpId,a.Name,b.electric,a.cardnumber_dw,b.lowEleTime,b.islxsign,CONVERT(VARCHAR(16),b.lowEleTime,120) AS lowEleTime,a.M60 FROM {0}dbo.EmpInfo a 
left JOIN  {0}dbo.Zq_EmpElec b ON a.cardnumber_dw=b.deviceNo
WHERE a.Kaoqinhao=@Kaoqinhao AND   ((Status=1 AND FK=0) OR (FK=1 AND M15='同意' AND (M6+' '+M7)<='{1}'  AND '{1}'<=(M8+' '+M9)))  ", _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            System.Data.SqlClient.SqlParameter[] parameters = 
            {                 
                    new System.Data.SqlClient.SqlParameter("@Kaoqinhao", SqlDbType.VarChar,50)};
            parameters[0].Value = Kaoqinhao;
            DataTable dt = DbHelperSQL.Query(sql, parameters).Tables[0];
            // As in the other lookups, anything other than one row leaves all ref outputs
            // untouched.
            if (dt.Rows.Count == 1)
            {
                EmpID = dt.Rows[0]["EmpID"].ToString();
                Name = dt.Rows[0]["Name"].ToString();
                cardnumber_dw = dt.Rows[0]["cardnumber_dw"].ToString();
                electric = dt.Rows[0]["electric"].ToString();
                islxsign = dt.Rows[0]["islxsign"].ToString();
                lowEleTime = dt.Rows[0]["lowEleTime"].ToString();
                M60 = dt.Rows[0]["M60"].ToString();
            }
        }
        /// <summary>
        /// 掌桥通过考勤号查询人员信息
        /// </summary>
        public static void GetEmpForZQ(Model.LTPCache _mac, string Kaoqinhao, ref string Name, ref string EmpID, ref string cardnumber_dw)
        {
            // This overload takes Name before EmpID, unlike the one above. All three outputs are
            // strings, so passing arguments in the wrong order compiles but swaps the values. It
            // checks only Status=1, with no FK date window.
            String sql = string.Format(@"
SELECT a.EmpId,a.Name,a.cardnumber_dw FROM {0}dbo.EmpInfo a 
WHERE a.Kaoqinhao=@Kaoqinhao AND   Status=1 ", _mac.DBName.ToString() == "" ? "" : "[" + _mac.DBName + "].", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            System.Data.SqlClient.SqlParameter[] parameters = 
            {                 
                    new System.Data.SqlClient.SqlParameter("@Kaoqinhao", SqlDbType.VarChar,50)};
            parameters[0].Value = Kaoqinhao;
            DataTable dt = DbHelperSQL.Query(sql, parameters).Tables[0];
            if (dt.Rows.Count == 1)
            {
                EmpID = dt.Rows[0]["EmpID"].ToString();
                Name = dt.Rows[0]["Name"].ToString();
                cardnumber_dw = dt.Rows[0]["cardnumber_dw"].ToString();
            }
        }
        #endregion
    }
}
