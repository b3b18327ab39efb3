/*
 * Loads device rows from SQL Server into one cached list under the Macdata key and looks devices
 * up in it by cam_id or by token. When a lookup misses, it rebuilds the list, and an unknown
 * cam_id is recorded in tb_iocar_dev_sn. DBUtility.Util.SiteAndAttendance ("1" to "4") decides
 * which query runs and how each device's database name and CustomCode are filled. The class also
 * keeps a short-lived flag for pending command rows and reads employee rows by department or by
 * Kaoqinhao. On a cam_id-driven load in modes "1" and "2", it runs schema steps once per database
 * name. All state goes through LTP.Common.DataCache with absolute expirations, and clearing an
 * entry means writing it with an expiry already in the past.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DAL.ElveDor
{
    public static class Mac
    {
        //key值
        public static readonly string Macdata = "ElveDor_Macdata";

        #region 类 设备注册 设备数据缓存、设备token、设备设置、获取设备
        /// <summary>
        /// 类 设备注册
        /// </summary>
        #region 设备数据缓存
        /// <summary>
        /// 设备数据缓存
        /// </summary>
        public static void Setcache(int type)
        {
            string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
            string DBName = cache.GetDBName();
            List<Model.ElveDor.tb_iocar_dev> lst = new List<Model.ElveDor.tb_iocar_dev>();
            string strSql = "";
            string strSql2 = "";
            DataTable dt_EnterInfo = null;
            // Mode "1" reads DeptID from tb_iocar_dev and mode "2" forces it to 0. Modes "3" and
            // "4" read the view vv_tb_iocar_dev across databases, leaving out db_name 'E1000' and
            // deleted rows, and also load the Enterprise Code/DBName table to resolve each row's
            // CustomCode.
            switch (SiteAndAttendance)
            {
                case "1":
                    strSql = @"SELECT '' as [db_name],DeptID, id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev ";
                    break;
                case "2":
                    strSql = @"SELECT '' as [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev ";
                    break;
                case "3":
                    strSql = @"select [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='E1000'  and m.Deleted=0 ";

                    strSql2 = @"select Code,DBName from dbo.Enterprise";
                    dt_EnterInfo = DBUtility.DbHelperSQL.Query(strSql2).Tables[0];
                    break;
                case "4":
                    strSql = @"select [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='E1000'  and m.Deleted=0 ";
                    strSql2 = @"select Code,DBName from dbo.Enterprise";
                    dt_EnterInfo = DBUtility.DbHelperSQL.Query(strSql2).Tables[0];
                    break;
                default:
                    break;
            }

            // Each row becomes a fresh model. int.Parse on id and produceType throws on a null or
            // non-numeric value, and nothing in this method catches it, so in that case the cached
            // list is left as it was.
            DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
            DataRow dr = null;
            DataRow[] drArry = null;
            Model.ElveDor.tb_iocar_dev car_dev_info = new Model.ElveDor.tb_iocar_dev();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];
                    car_dev_info = new Model.ElveDor.tb_iocar_dev();
                    car_dev_info.id = int.Parse(dr["id"].ToString());
                    car_dev_info.park_id = dr["park_id"].ToString();
                    car_dev_info.lane_id = dr["lane_id"].ToString();
                    car_dev_info.cam_name = dr["cam_name"].ToString();
                    car_dev_info.cam_id = dr["cam_id"].ToString();
                    car_dev_info.version = dr["version"].ToString();
                    car_dev_info.remark = dr["remark"].ToString();
                    car_dev_info.token = dr["token"].ToString();
                    car_dev_info.produceType = int.Parse(dr["produceType"].ToString());

                    // Only mode "1" copies DeptID; in every other mode the model keeps whatever
                    // default the type gives it.
                    if (SiteAndAttendance.Equals("1"))
                    {
                        car_dev_info.DeptID = int.Parse(dr["DeptID"].ToString());
                    }
                    car_dev_info.CustomCode = "";
                    car_dev_info.SiteAndAttendance = SiteAndAttendance;


                    // dt_EnterInfo is set only in modes "3" and "4". There each row's db_name is
                    // matched against Enterprise.DBName. A row whose database has no Enterprise
                    // row is skipped by continue, so it never reaches the cache and lookups for
                    // that device miss.
                    if (dt_EnterInfo != null)
                    {
                        if (SiteAndAttendance == "4" || SiteAndAttendance == "3")
                        {
                            car_dev_info.DBName = dr["db_name"].ToString();
                            drArry = dt_EnterInfo.Select(string.Format("DBName='{0}'", car_dev_info.DBName));
                            if (drArry.Length > 0)
                            {
                                car_dev_info.CustomCode = drArry[0]["Code"].ToString();
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            car_dev_info.DBName = DBName;
                        }
                    }
                    else
                    {
                        car_dev_info.DBName = DBName;
                    }
                    // DBNameStr is a three-part-name prefix, e.g. DBName "Site01" gives
                    // "[Site01].dbo."; it stays unset when DBName is null or empty.
                    if (!string.IsNullOrEmpty(car_dev_info.DBName))
                    {
                        car_dev_info.DBNameStr = string.Format("[{0}].dbo.", car_dev_info.DBName);
                    }
                    lst.Add(car_dev_info);
                }
            }

            // GetCache passes 0, so a cam_id-driven reload in modes "1" and "2" also runs IniSql.
            // GetCacheByToken passes 1 and skips that schema work.
            if (type == 0)
            {
                if (SiteAndAttendance == "1" || SiteAndAttendance == "2")
                {
                    IniSql(DBName, SiteAndAttendance);
                }
            }

            // The list is stored even when empty, with a five-minute absolute expiry and no
            // sliding window.
            LTP.Common.DataCache.SetCache(Macdata, lst, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
        }

        /// <summary>
        /// 重置换成设备缓存
        /// </summary>
        public static void ReSetMacCache()
        {
            List<Model.ElveDor.tb_iocar_dev> lst = new List<Model.ElveDor.tb_iocar_dev>();
            // Stores an empty list with an expiry one minute in the past. GetCache and
            // GetCacheByToken treat a missing or empty list alike and reload from the database on
            // their next call.
            LTP.Common.DataCache.SetCache(Macdata, lst, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }
        #endregion

        #region 设备token
        /// <summary>
        /// 设备token
        /// </summary>
        /// <param name="cam_id"></param>
        /// <returns></returns>
        public static Model.ElveDor.tb_iocar_dev GetCache(string cam_id, Model.ElveDor.get_device.Data DevregInfo)
        {
            string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
            string DBName = cache.GetDBName();
            List<Model.ElveDor.tb_iocar_dev> lstCarDev = new List<Model.ElveDor.tb_iocar_dev>();
            object resultobj = LTP.Common.DataCache.GetCache(Macdata);
            lstCarDev = resultobj as List<Model.ElveDor.tb_iocar_dev>;

            Model.ElveDor.tb_iocar_dev model = null;
            // Hit path returns the cached model. A miss against a non-empty list means the device
            // may have been added after the last load, so the list is rebuilt and searched again.
            if (lstCarDev != null && lstCarDev.Count > 0)
            {
                // string.Equals is ordinal and case-sensitive, so "ABC" and "abc" are different
                // devices.
                var data = from c in lstCarDev
                           where c.cam_id.Equals(cam_id)
                           select c;

                if (data.FirstOrDefault() != null)
                {
                    model = data.FirstOrDefault();
                }
                else
                {
                    // SaveSn runs after the reload whether or not the device is then found, so a
                    // cam_id seen for the first time is recorded even if it now matches.
                    Setcache(0);
                    SaveSn(cam_id);
                    lstCarDev = LTP.Common.DataCache.GetCache(Macdata) as List<Model.ElveDor.tb_iocar_dev>;
                    if (lstCarDev != null)
                    {
                        model = (from c in lstCarDev
                                 where c.cam_id.Equals(cam_id)
                                 select c).FirstOrDefault();
                    }
                }
            }
            else
            {
                // With no usable cached list, the reload comes first, and SaveSn is called only
                // when the fresh list still lacks the cam_id.
                List<Model.ElveDor.tb_iocar_dev> resultlst = new List<Model.ElveDor.tb_iocar_dev>();
                Setcache(0);
                resultobj = LTP.Common.DataCache.GetCache(Macdata);
                resultlst = resultobj as List<Model.ElveDor.tb_iocar_dev>;
                var data = from c in resultlst
                           where c.cam_id.Equals(cam_id)
                           select c;

                if (data.FirstOrDefault() != null)
                {
                    model = data.FirstOrDefault();
                }
                else
                {
                    SaveSn(cam_id);
                    model = null;
                }
            }

            return model;
        }


        /// <summary>
        /// Same lookup keyed on token instead of cam_id. It reloads with type 1, so no IniSql runs,
        /// and it never records anything in tb_iocar_dev_sn.
        /// </summary>
        public static Model.ElveDor.tb_iocar_dev GetCacheByToken(string token)
        {
            string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
            List<Model.ElveDor.tb_iocar_dev> lstCarDev = new List<Model.ElveDor.tb_iocar_dev>();
            object resultobj = LTP.Common.DataCache.GetCache(Macdata);
            lstCarDev = resultobj as List<Model.ElveDor.tb_iocar_dev>;

            Model.ElveDor.tb_iocar_dev model = null;
            if (lstCarDev != null && lstCarDev.Count > 0)
            {
                var data = from c in lstCarDev
                           where c.token.Equals(token)
                           select c;

                if (data.FirstOrDefault() != null)
                {
                    model = data.FirstOrDefault();
                }
                else
                {
                    // On this branch the list is rebuilt but not searched again, so this call
                    // returns null and a later call reads the reloaded list.
                    Setcache(1);
                }
            }
            else
            {
                List<Model.ElveDor.tb_iocar_dev> resultlst = new List<Model.ElveDor.tb_iocar_dev>();
                Setcache(1);
                resultobj = LTP.Common.DataCache.GetCache(Macdata);
                resultlst = resultobj as List<Model.ElveDor.tb_iocar_dev>;
                var data = from c in resultlst
                           where c.token.Equals(token)
                           select c;

                if (data.FirstOrDefault() != null)
                {
                    model = data.FirstOrDefault();
                }
            }

            return model;
        }
        #endregion


        #region 设置设备
        /// <summary>
        /// 记录设备注册信息
        /// </summary>
        private static void SaveSn(string sn)
        {
            // The IF NOT EXISTS guard keeps one row per cam_id, so repeated misses for the same
            // device add nothing. Any exception is swallowed so the caller's lookup still
            // completes.
            try
            {
                string strSql = string.Format(@"if not exists(select 8 from dbo.tb_iocar_dev_sn where cam_id='{0}') INSERT INTO dbo.tb_iocar_dev_sn ( cam_id )VALUES ( '{0}' )", SqlText(sn));
                DBUtility.DbHelperSQL.ExecuteSql(strSql);
            }
            catch (Exception)
            {

            }
        }

        private static string SqlText(string value)
        {
            // Doubles single quotes so the value stays inside a T-SQL string literal, e.g. "a'b"
            // becomes "a''b"; null becomes "".
            return value == null ? "" : value.Replace("'", "''");
        }
        #endregion

        #endregion

        #region 类 获取设备和组织成员 新增全局的，全部获取设备和组织成员
        /// <summary>
        /// 类 获取设备和组织成员
        /// </summary>
        #region 设备缓存机制
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            // The key joins all three arguments, e.g. ("1", 5, "") gives "CacheComandElveDor_1_5_", apart
            // from the terminals' "CacheComand_" flag of DAL.cache.
            // RemoveCacheHasCommad must build exactly the same text.
            string key = string.Format("CacheComandElveDor_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            // hasCmd starts as true, so if the query throws, nothing is cached and the caller is
            // told commands exist. The next call then queries again.
            object dev_obj = LTP.Common.DataCache.GetCache(key);
            bool hasCmd = true;
            if (dev_obj != null)
            {
                hasCmd = (bool)dev_obj;
            }
            else
            {
                try
                {
                    string strSql = "";
                    if (rSiteAndAttendance == "1")
                    {
                        // Adds two counts. The first is DoType 0 rows with OperSing 0 on undeleted
                        // devices whose connTime is within six hours; a null connTime is replaced
                        // by a constant, so only recent connections count. The second is DoType 1
                        // rows whose park_id matches an undeleted ParkType category. UNION drops
                        // duplicate rows, so counts of 3 and 3 sum to 3, not 6, which still yields
                        // true. rDBName "" adds no prefix, and "Site01" gives
                        // "Site01.dbo.tb_iocar_cmd".
                        strSql = string.Format(@"SELECT sum  (n) AS n FROM (
SELECT count(*) AS n
FROM {0}dbo.tb_iocar_cmd mp 
INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
UNION
select
count(*)  AS n
from {0}dbo.tb_iocar_cmd A
INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
where  F.Deleted=0 and A.OperSing=0 AND A.DoType=1
)t
 ", rDBName == "" ? "" : rDBName + ".");
                    }
                    else
                    {
                        strSql = string.Format(@"SELECT sum  (n) AS n FROM (
SELECT count(*) AS n
FROM {0}dbo.tb_iocar_cmd mp 
INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
UNION
select
count(*)  AS n
from {0}dbo.tb_iocar_cmd A
INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
where  F.Deleted=0 and A.OperSing=0 AND A.DoType=1
)t
 ", rDBName == "" ? "" : rDBName + ".");
                    }

                    object obj = DBUtility.DbHelperSQL.GetSingle(strSql);
                    // A null scalar counts as no commands. Any positive sum sets the flag, which
                    // is cached for 90 seconds so repeated polls within that window skip the
                    // query.
                    if (obj == null)
                    {
                        hasCmd = false;
                    }
                    else if (Convert.ToInt32(obj) > 0)
                    {
                        hasCmd = true;
                    }
                    else
                    {
                        hasCmd = false;
                    }
                    LTP.Common.DataCache.SetCache(key, hasCmd, DateTime.Now.AddSeconds(90), TimeSpan.Zero);
                }
                catch (Exception E)
                {

                }
            }
            return hasCmd;
        }
        #endregion
        #region 根据工号获取员工信息
        /// <summary>
        /// Looks up one active (Status=1) employee by Kaoqinhao, in the connection's default
        /// database when dbName is "" or in dbName otherwise. Zero or several matches, or any
        /// exception, give null. The result carries cardnumber but not Kaoqinhao or DeptID.
        /// </summary>
        public static EmpBaseInfo GetEmpByUserID(string user_id, string dbName)
        {
            EmpBaseInfo emp = null;
            try
            {
                string strSql = "";
                if (dbName == "")
                {
                    strSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from empinfo where Status=1 and Kaoqinhao='{0}'", SqlText(user_id));
                }
                else
                {
                    strSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from {0}.dbo.empinfo where Status=1 and Kaoqinhao='{1}'", dbName, SqlText(user_id));
                }
                DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    emp = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString()
                    };
                }
            }
            catch (Exception ee)
            {

            }

            return emp;
        }
        #endregion
        #region 更新组织成员缓存
        public static void RemoveGDEmpCache(int DeptID)
        {
            // The key must match the one GetGongDiEmp builds. Writing null with a past expiry
            // makes the next GetGongDiEmp call for this DeptID query the database again.
            string key = "GetGongDiEmp_" + DeptID.ToString();
            LTP.Common.DataCache.SetCache(key, null, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }
        #endregion
        #region 获取组织成员
        /// <summary>
        /// Returns the active employees of one department from the default database and caches them
        /// for 15 minutes under "GetGongDiEmp_" plus DeptID.
        /// </summary>
        public static List<EmpBaseInfo> GetGongDiEmp(int DeptID)
        {
            List<EmpBaseInfo> lst = new List<EmpBaseInfo>();
            string cacheKey = "GetGongDiEmp_" + DeptID.ToString();
            object objCache = LTP.Common.DataCache.GetCache(cacheKey);
            if (objCache != null)
            {
                // The as cast yields null if something other than a List<EmpBaseInfo> was stored
                // under this key, and that null is returned as is.
                lst = objCache as List<EmpBaseInfo>;
            }
            else
            {
                try
                {
                    string strSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from empinfo where Status=1 and DeptID={0}", DeptID);
                    DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                    // If a row fails to parse, the exception skips SetCache, so the rows added so
                    // far are returned uncached and the next call queries again.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        lst.Add(new EmpBaseInfo
                            {
                                DeptID = DeptID,
                                EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                                Gonghao = dt.Rows[i]["Gonghao"].ToString(),
                                Shenfenzheng = dt.Rows[i]["Shenfenzheng"].ToString(),
                                Name = dt.Rows[i]["Name"].ToString(),
                                Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString(),
                                UP_GuID_WO = dt.Rows[i]["UP_GuID_WO"].ToString()
                            });
                    }
                    LTP.Common.DataCache.SetCache(cacheKey, lst, DateTime.Now.AddMinutes(15), TimeSpan.Zero);
                }
                catch (Exception ee)
                {

                }
            }
            return lst;
        }

        /// <summary>
        /// Resolves an identifier that may equal either Kaoqinhao or Shenfenzheng. EmpID is reset
        /// to -1 first and stays -1 when nothing matches; Shenfenzheng and Name are only written on
        /// a match.
        /// </summary>
        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> gdempLst = GetGongDiEmp(DeptID);
                EmpBaseInfo gdemp = null;
                // SingleOrDefault throws when two employees match, e.g. one by Kaoqinhao and
                // another by Shenfenzheng. The catch below then leaves EmpID at -1. An empty
                // Gonghao matches nobody.
                gdemp = (from c in gdempLst
                         where Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao))
                         select c).SingleOrDefault();
                if (gdemp != null)
                {
                    EmpID = gdemp.EmpID;
                    Shenfenzheng = gdemp.Shenfenzheng;
                    Name = gdemp.Name;
                }
                else
                {
                    // Identifiers longer than 18 characters skip the database fallback. The
                    // fallback compares only Kaoqinhao, not Shenfenzheng, and bypasses the cached
                    // list.
                    if (Gonghao.Length <= 18)
                    {
                        gdemp = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (gdemp != null)
                        {
                            EmpID = gdemp.EmpID;
                            Shenfenzheng = gdemp.Shenfenzheng;
                            Name = gdemp.Name;
                        }
                    }
                }
            }
            catch (Exception ee)
            {

            }
        }

        /// <summary>
        /// Same single-row rule as GetEmpByUserID, but limited to one DeptID and always run against
        /// the default database.
        /// </summary>
        public static EmpBaseInfo GetGongDiEmpByUserID(int DeptID, string user_id)
        {
            EmpBaseInfo emp = null;
            try
            {
                string strSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from dbo.empinfo where  DeptID={0} and Status=1 and Kaoqinhao='{1}'",
                    DeptID, SqlText(user_id));
                DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    emp = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString()
                    };
                }
            }
            catch (Exception ee)
            {

            }

            return emp;
        }
        #endregion 
        #endregion

        #region 类 SQL创建
        /// <summary>
        /// 类 SQL创建
        /// </summary>
        private static List<string> hasIniSqlDB = new List<string>();
        public static class TimerTaskLock
        {
            public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();
            public static Dictionary<string, bool> dbLockFK = new Dictionary<string, bool>();
        }
        /// <summary>
        /// hasIniSqlDB remembers each database name already handled, so the statements run at most
        /// once per name for the life of the process. Each step has its own try block, so one
        /// failure does not stop the rest. The name is recorded even if every step failed, so
        /// failed steps are not retried for that name.
        /// </summary>
        public static void IniSql(string dbName, string SiteAndAttendance)
        {
            if (!hasIniSqlDB.Contains(dbName))
            {
                string strSql = "";
                try
                {
                    // Creates tb_iocar_dev_sn, the table SaveSn writes to, with an identity id, a
                    // cam_id of up to 36 characters and an addtime that defaults to the insert
                    // time.
                    strSql = string.Format(@"IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'tb_iocar_dev_sn') AND type in (N'u'))
	                    BEGIN
		                   CREATE TABLE  {0}dbo.tb_iocar_dev_sn
                            (
                            id INT NOT NULL IDENTITY,
                            cam_id VARCHAR(36) NOT NULL DEFAULT(''),
                            addtime DATETIME NOT NULL  DEFAULT(GETDATE())
                            )
	                    END", dbName == "" ? "" : "[" + dbName + "].");

                    DBUtility.DbHelperSQL.ExecuteSql(strSql);
                }
                catch (Exception ee)
                {

                }

                try
                {
                    // The next three blocks each add one VARCHAR(32) column (car_color,
                    // vehicle_type, plate_color) to tb_iocar_history only when syscolumns shows it
                    // absent, so rerunning them changes nothing. They use ExecuteSqlLongTime
                    // rather than ExecuteSql.
                    strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'car_color' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD car_color  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DBUtility.DbHelperSQL.ExecuteSqlLongTime(strSql);
                }
                catch (Exception ee)
                {

                }

                try
                {
                    strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'vehicle_type' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD vehicle_type  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DBUtility.DbHelperSQL.ExecuteSqlLongTime(strSql);
                }
                catch (Exception ee)
                {

                }

                try
                {
                    strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'plate_color' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD plate_color  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DBUtility.DbHelperSQL.ExecuteSqlLongTime(strSql);
                }
                catch (Exception ee)
                {

                }

                try
                {
                    // The NOT NULL DEFAULT(1) definition fills 1 into is_whitelist on every
                    // existing row when the column is added.
                    strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'is_whitelist' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD is_whitelist INT NOT NULL DEFAULT(1)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DBUtility.DbHelperSQL.ExecuteSqlLongTime(strSql);
                }
                catch (Exception ee)
                {

                }

                // Recorded after all steps, so a second call with the same dbName returns at once.
                hasIniSqlDB.Add(dbName);
            }
        }

        #endregion
        #region 获取所属数据库
        /// <summary>
        /// Caches the database name for three hours under "SiteDBName". A cached empty string is
        /// treated as a miss, so while DbHelperSQL.GetDBName returns "", every call queries again.
        /// </summary>
        public static string GetDBName()
        {
            string DBName = "";
            string cacheKey = "SiteDBName";
            object objCache = LTP.Common.DataCache.GetCache(cacheKey);
            if (objCache != null && objCache.ToString() != "")
            {
                DBName = (string)objCache;
            }
            else
            {
                DBName = DBUtility.DbHelperSQL.GetDBName();
                LTP.Common.DataCache.SetCache(cacheKey, DBName, DateTime.Now.AddHours(3), TimeSpan.Zero);
            }
            return DBName;
        }
        public static void RemoveCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            // Writing null with a past expiry clears the flag, so the next GetCacheHasCommad call
            // queries instead of waiting out its 90 seconds.
            string key = string.Format("CacheComandElveDor_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            LTP.Common.DataCache.SetCache(key, null, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }
        #endregion
        #region 远程缓存数据操作
        /// <summary>
        /// Thin pass-through to DataCache for any key, returning null or the stored object as is.
        /// </summary>
        public static object GetCache(string CacheName)
        {
            object resultobj = LTP.Common.DataCache.GetCache(CacheName);
            return resultobj;
        }

        public static void SetCache(string CacheName, object obj)
        {
            // Every value stored through this wrapper gets the same three-minute absolute expiry
            // with no sliding window.
            LTP.Common.DataCache.SetCache(CacheName, obj, DateTime.Now.AddMinutes(3), TimeSpan.Zero);
        }
        #endregion
    }
    /// <summary>
    /// Employee data shared by the lookups above; each fills a different subset. GetGongDiEmp sets
    /// DeptID, Kaoqinhao and UP_GuID_WO but not cardnumber, and the per-user lookups set cardnumber
    /// but not DeptID or Kaoqinhao.
    /// </summary>
    public class EmpBaseInfo
    {
        public int EmpID { get; set; }
        public int DeptID { get; set; }
        public string Gonghao { get; set; }
        public string Kaoqinhao { get; set; }
        public string cardnumber { get; set; }
        public string Name { get; set; }
        public string Shenfenzheng { get; set; }
        public string UP_GuID_WO { get; set; }
    }
}
