/*
 * Keeps an in-memory list of camera devices read from tb_iocar_dev (or the multi-database view
 * vv_tb_iocar_dev) in DataCache, and finds entries by cam_id or by token. A lookup that misses
 * rebuilds the list through Setcache and records the unknown serial in tb_iocar_dev_sn. In
 * single-database modes it can also register the device, and on that lookup path it runs IniSql
 * once per database name to add missing tables and columns. GetDBName and GetCacheHasCommad add
 * their own cache entries with their own expiry times, and TimerTaskLock holds shared static
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Newtonsoft.Json;
using System.Data;

using DBUtility;
using LTP.Common;
using Model.ElveDor;

namespace DAL.ElveDorLocal
{
    public static class Mac
    {
        /// <summary>
        /// Cache key for the device list. Setcache writes it, ReSetMacCache empties it, and both
        /// GetCache overloads and GetCacheByToken read it.
        /// </summary>
        static readonly string Macdata = "MacdataElveDorLocal";
        /// <summary>
        /// Used only to insert the caller's DevregInfo when a cam_id is still unknown after a
        /// rebuild.
        /// </summary>
        static DAL.ElveDor.tb_iocar_dev devDal = new DAL.ElveDor.tb_iocar_dev("");

        /// <summary>
        /// Database names whose schema IniSql has already processed in this process. It is a plain
        /// List, so it has no locking of its own and is empty again after a restart.
        /// </summary>
        static List<string> hasIniSqlDB =new List<string>();

        /// <summary>
        /// 缓存策略: 5分钟重置一次
        /// </summary>
        public static void Setcache(int type)
        {
            // The mode string decides which SQL runs. "1" and "2" read tb_iocar_dev in the current
            // database; "3" and "4" read the cross-database view and also load the Enterprise
            // table.
            string SiteAndAttendance = Util.SiteAndAttendance;
            string DBName = GetDBName();

            List<Model.ElveDor.tb_iocar_dev> list = new List<tb_iocar_dev>();

            //ID,所属停车场,序号,编号,IP地址,版本号,说明,备注一,备注二
            //id, park_id, cam_name, cam_id, cam_ip, [version], remark, remark2
            string sql = "";

            string sql1 = "";
            DataTable dt1 = null;

            // Mode "1" returns the real DeptID; mode "2" selects a constant 0 in its place, so
            // both queries return the same column set.
            if (SiteAndAttendance == "1")
            {
                //车场
                sql = @"SELECT '' as [db_name],DeptID, id, park_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev WHERE produceType=0 AND deleted=0 ";
            }
            else if (SiteAndAttendance == "2")
            {
                //小区
                sql = @"SELECT '' as [db_name],0 as DeptID,id, park_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev WHERE produceType=0 AND deleted=0";
            }
            else if (SiteAndAttendance == "3")
            {
                //二次物业
                sql = @"select [db_name],0 as DeptID,id, park_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='S1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType =115  ";

                // The Code/DBName pairs loaded here are used below to drop devices whose database
                // has no Enterprise row and to fill CustomCode for the rest.
                sql1 = "select Code,DBName from dbo.Enterprise";
                dt1 = DbHelperSQL.Query(sql1).Tables[0];
            }
            else if (SiteAndAttendance == "4")
            {
                //二次物业独立
                sql = @"select [db_name],0 as DeptID,id, park_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='E1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType =115  ";

                sql1 = "select Code,DBName from dbo.Enterprise";
                dt1 = DbHelperSQL.Query(sql1).Tables[0];
            }

            // A mode other than the four handled above leaves sql empty here.
            DataTable dt = DbHelperSQL.Query(sql).Tables[0];

            DataRow dr = null;
            DataRow[] dr1 = null;

            if (dt.Rows.Count > 0)
            {
                Model.ElveDor.tb_iocar_dev model = new tb_iocar_dev();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];

                    // Each row gets a fresh instance, so the list holds separate objects. The
                    // instance created before the loop is never added.
                    model = new Model.ElveDor.tb_iocar_dev();

                    // int.Parse throws on a non-numeric or DBNull-derived empty value. That would
                    // abort the whole rebuild and leave the previous cache entry in place.
                    model.id = int.Parse(dr["id"].ToString());
                    model.park_id = dr["park_id"].ToString();
                    model.cam_name = dr["cam_name"].ToString();
                    model.cam_id = dr["cam_id"].ToString();
                    model.version = dr["version"].ToString();
                    model.remark = dr["remark"].ToString();
                    model.token = dr["token"].ToString();


                    model.produceType = int.Parse(dr["produceType"].ToString());



                    // DeptID is parsed only in mode "1"; in every other mode it keeps the model's
                    // default value.
                    if (SiteAndAttendance.Equals("1"))
                    {
                        model.DeptID = int.Parse(dr["DeptID"].ToString());
                    }

                    model.CustomCode = "";
                    model.SiteAndAttendance = SiteAndAttendance;

                    if (dt1 != null)
                    {
                        // In modes "3" and "4" each device carries its own database name from the
                        // view, for example db_name "Park01".
                        if (SiteAndAttendance == "4" || SiteAndAttendance == "3")
                        {
                            model.DBName = dr["db_name"].ToString();

                            // If Enterprise has no row for that DBName, the device is skipped with
                            // continue and never reaches the cache, so lookups for it keep
                            // missing.
                            dr1 = dt1.Select(string.Format("DBName='{0}'", model.DBName));

                            if (dr1.Length <= 0)
                            {
                                continue;
                            }
                            else
                            {
                                model.CustomCode = dr1[0]["Code"].ToString();
                            }
                        }
                        else
                        {
                            model.DBName = DBName;
                        }
                    }
                    else
                    {
                        model.DBName = DBName;
                    }

                    // DBNameStr is a ready-made schema prefix; DBName "Park01" gives
                    // "[Park01].dbo.". It stays unset when the name is empty.
                    if (!string.IsNullOrEmpty(model.DBName))
                    {
                        model.DBNameStr = string.Format("[{0}].dbo.", model.DBName);
                    }


                    list.Add(model);
                }
            }

            // Only GetCache passes 0, so schema initialisation runs on cam_id lookups in modes "1"
            // and "2". GetCacheByToken passes 1 and skips it.
            if (type == 0)
            {
                if (SiteAndAttendance == "1" || SiteAndAttendance == "2")
                {
                    IniSql(DBName, SiteAndAttendance);
                }
            }
            
            // The whole list is replaced, even when it is empty. It expires 5 minutes after this
            // rebuild, not after last use, because the sliding span is zero.
            DataCache.SetCache(Macdata, list, DateTime.Now.AddMinutes(5), TimeSpan.Zero);

        }

        /// <summary> 
        /// 重置缓存 
        /// </summary> 
        public static void ReSetMacCache()
        {

            List<Model.ElveDor.tb_iocar_dev> list = new List<tb_iocar_dev>();
            // Stores an empty list with an expiry already in the past. Every lookup treats an
            // empty or missing list as a miss, so the next GetCache or GetCacheByToken call
            // rebuilds from the database.
            DataCache.SetCache(Macdata, list, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);

        }


        //取得缓存，如果缓存不存在，则重建，5分钟有效
        public static Model.ElveDor.tb_iocar_dev GetCache(string cam_id)
        {
            // Plain lookup: a cam_id that is still unknown after a rebuild is not registered in
            // tb_iocar_dev.
            return GetCache(cam_id, null);


        }

        /// <summary>
        /// Looks up the cached list first. On a miss it rebuilds once, records cam_id in
        /// tb_iocar_dev_sn, and looks up again. In modes "1" and "2" it also inserts DevregInfo
        /// when that is given and the device is still missing. It returns null when the device is
        /// not found.
        /// </summary>
        public static Model.ElveDor.tb_iocar_dev GetCache(string cam_id, Model.ElveDor.tb_iocar_dev DevregInfo)
        {
            string SiteAndAttendance = Util.SiteAndAttendance;
            string DBName = GetDBName();

            //设备
            List<Model.ElveDor.tb_iocar_dev> macList = new List<tb_iocar_dev>();

            object objModel = DataCache.GetCache(Macdata);
            macList = objModel as List<Model.ElveDor.tb_iocar_dev>;
            // A cached list that is empty counts the same as a missing one and goes to the rebuild
            // branch.
            if (macList != null && macList.Count > 0)
            {
                // Equals is case-sensitive and is called on each cached cam_id.
                var mac = macList.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();
                if (mac != null)
                {
                    return mac;
                }
                else
                {
                    //尝试一次，防止多次硬占缓存
                    Setcache(0);

                    //记录本次的sn
                    SaveSn(cam_id);

                    // The list is re-read after Setcache has replaced it, because the earlier
                    // reference still points to the old list.
                    macList = DataCache.GetCache(Macdata) as List<Model.ElveDor.tb_iocar_dev>;
                    mac = macList.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();

                    // The device is registered only when the rebuilt list still lacks it. It is
                    // not re-read after the insert, so this call still returns null; the next
                    // rebuild picks the new row up if it passes Setcache's filters.
                    if (mac == null && DevregInfo != null)
                    {
                        if (SiteAndAttendance == "1" || SiteAndAttendance == "2")
                        {
                            devDal.Add(DevregInfo);
                        }
                    }
                    return mac;
                }
            }
            else
            {
                //设备
                List<Model.ElveDor.tb_iocar_dev> list = new List<tb_iocar_dev>();

                // Cache missing or empty: the database is read before any lookup is tried.
                Setcache(0);

                object objModel2 = DataCache.GetCache(Macdata);
                list = objModel2 as List<Model.ElveDor.tb_iocar_dev>;

                // An unknown cam_id here is recorded in tb_iocar_dev_sn below, just as in the
                // populated-cache branch.
                var mac = list.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();
                if (mac != null)
                {
                    return mac;
                }
                else
                {
                    //记录本次的sn
                    SaveSn(cam_id);
                    mac = null;
                }

                // Same registration rule as the other branch: only with DevregInfo and only in
                // modes "1" and "2".
                if (mac == null && DevregInfo != null)
                {
                    if (SiteAndAttendance == "1" || SiteAndAttendance == "2")
                    {
                        devDal.Add(DevregInfo);
                    }

                }

                return mac;
            }
        }

        //取得缓存，如果缓存不存在，则重建，5分钟有效
        public static Model.ElveDor.tb_iocar_dev GetCacheByToken(string token)
        {
            // Token lookup with the same cache as GetCache. If the list is populated but the token
            // is missing, it rebuilds and returns null for this call without looking again. Only a
            // rebuild from an empty cache is searched again here. No serial is recorded and no
            // device is registered.
            string SiteAndAttendance = Util.SiteAndAttendance;

            //设备
            List<Model.ElveDor.tb_iocar_dev> macList = new List<tb_iocar_dev>();

            object objModel = DataCache.GetCache(Macdata);
            macList = objModel as List<Model.ElveDor.tb_iocar_dev>;

            Model.ElveDor.tb_iocar_dev modelNew = null;

            if (macList != null && macList.Count > 0)
            {
                // Uses token.Equals on each entry; token comes from dr["token"].ToString(), which
                // gives an empty string for a NULL column.
                var mac = macList.Where(c => c.token.Equals(token)).FirstOrDefault();
                if (mac != null)
                {
                    return mac;
                }
                else
                {
                    //尝试一次，防止多次硬占缓存
                    Setcache(1);
                }
            }
            else
            {
                //设备
                List<Model.ElveDor.tb_iocar_dev> list = new List<tb_iocar_dev>();

                // Rebuild without schema initialisation, because type is 1.
                Setcache(1);

                object objModel2 = DataCache.GetCache(Macdata);
                list = objModel2 as List<Model.ElveDor.tb_iocar_dev>;

                var mac = list.Where(c => c.token.Equals(token)).FirstOrDefault();
                if (mac != null)
                {
                    modelNew = mac;

                }

            }
            // Stays null unless the token was found in the cache, or found after rebuilding an
            // empty cache.
            return modelNew;

        }

        /// <summary>
        /// 记录sn
        /// </summary>
        /// <param name="sn"></param>
        static void SaveSn(string sn)
        {
            // Any database error is swallowed, so recording a serial never breaks the lookup that
            // called it.
            try
            {
                //记录本次的sn
                string snSafe = (sn ?? "").Replace("'", "''");

                // Single quotes are doubled before insertion; sn "AB'1" becomes the SQL literal
                // 'AB''1'. The IF NOT EXISTS guard stores each cam_id only once.
                string sql = $@"if not exists(select 8 from dbo.tb_iocar_dev_sn where cam_id='{snSafe}') INSERT INTO dbo.tb_iocar_dev_sn ( cam_id )VALUES ( '{snSafe}' )";

                DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception ex)
            {

            }
        }


        //初始化sql
        public static void IniSql(string dbName, string SiteAndAttendance)
        {
            // Runs the DDL once per database name per process. A later call with the same name
            // returns without touching the database.
            if (!hasIniSqlDB.Contains(dbName))
            {
                string sql = "";

                try
                {
                    // The table prefix comes from dbName: "" gives plain dbo.tb_iocar_dev_sn, and
                    // "Park01" gives [Park01].dbo.tb_iocar_dev_sn.
                    sql = $@"IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'tb_iocar_dev_sn') AND type in (N'u'))
	                    BEGIN
		                   CREATE TABLE  {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_dev_sn
                            (
                            id INT NOT NULL IDENTITY,
                            cam_id VARCHAR(36) NOT NULL DEFAULT(''),
                            addtime DATETIME NOT NULL  DEFAULT(GETDATE())
                            )
	                    END";

                    DbHelperSQL.ExecuteSql(sql);
                }
                catch (Exception ex)
                { }

                // Each column addition sits in its own try block, so a missing table or a failed
                // statement does not stop the ones after it. Every check looks up syscolumns by
                // table and column name, so repeated runs add nothing.
                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'car_color' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD car_color  VARCHAR(32)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }


                try
                {
                    // Adding a NOT NULL column with a DEFAULT makes SQL Server fill the existing
                    // rows of tb_iocar_history with 1.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'HasIn' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD HasIn INT NOT NULL DEFAULT(1)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {
                    // DeptID is added as a nullable INT without a default, so existing rows get
                    // NULL.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'DeptID' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD DeptID INT 
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {
                    // Unlike the statements around it, this one changes t_carInOutBefore rather
                    // than tb_iocar_history.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='t_carInOutBefore') and name= 'totalStrHour' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.t_carInOutBefore ADD totalStrHour  VARCHAR(36)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'vehicle_type' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD vehicle_type  VARCHAR(32)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'plate_color' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD plate_color  VARCHAR(32)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {

                    // Existing history rows get is_whitelist = 1 from the default.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'is_whitelist' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD is_whitelist INT NOT NULL DEFAULT(1)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {

                    // Existing rows get isOnline = 1 (true) from the bit default.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'isOnline' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD isOnline bit NOT NULL DEFAULT(1)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='tb_iocar_history') and name= 'DevID' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.tb_iocar_history ADD DevID INT 
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                //新版 = Free+CarType+Longing+Fixed+Double+Month+Enterp+Power+Pro  分类汇总 预留字段
                try
                {
                    // The three AllCategory counters are NOT NULL with DEFAULT(0), so existing
                    // category rows start at zero.
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='AllCategory') and name= 'CLTotal' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.AllCategory ADD CLTotal INT NOT NULL DEFAULT(0)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                //新版 月卡续费 分类汇总 预留字段
                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='AllCategory') and name= 'ZCLTotal' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.AllCategory ADD ZCLTotal INT NOT NULL DEFAULT(0)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                //新版 =  LongTimeCLTotal 分类汇总 预留字段
                try
                {
                    sql = $@"IF NOT EXISTS (select * from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.syscolumns where id=(select id from {(dbName == "" ? "" : "[" + dbName + "].")}dbo.sysobjects where name='AllCategory') and name= 'LCLTotal' )
                        BEGIN
                        ALTER TABLE {(dbName == "" ? "" : "[" + dbName + "].")}dbo.AllCategory ADD LCLTotal INT NOT NULL DEFAULT(0)
                        END";

                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                // The name is recorded even if some statements failed, so failed statements are
                // not retried until the process restarts.
                hasIniSqlDB.Add(dbName);
            }
        }

        /// <summary>
        /// 获取数据库名，在ws_client下begin每次设置一次，就不会重取的
        /// </summary>
        /// <returns></returns>
        public static string GetDBName()
        {
            // Reads the name from the cache key "SiteDBName" and falls back to
            // DbHelperSQL.GetDBName when it is absent.
            string DBName = "";

            string keyName = "SiteDBName";
            object objModel = DataCache.GetCache(keyName);

            //2020每次设置一次，就不会重取，但是好像有时候会出现没有经过setsite的请求，那么就需要重取
            if (objModel != null && objModel.ToString() != "")
            {
                DBName = (string)objModel;
            }
            else
            {
                //默认值
                DBName = DbHelperSQL.GetDBName();

                // The queried name is cached for 3 hours with no sliding renewal.
                DataCache.SetCache(keyName, DBName, DateTime.Now.AddHours(3), TimeSpan.Zero);
            }

            return DBName;

        }

        /// <summary>
        /// Static dictionaries shared by the whole process. They are plain Dictionary instances, so
        /// callers must handle concurrent access themselves.
        /// </summary>
        public static class TimerTaskLock
        {
            //为了确保不会重入定时事务
            public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();

            /// <summary>
            /// Same shape as dbLock, a string key mapped to a bool, kept as a separate dictionary.
            /// </summary>
            public static Dictionary<string, bool> dbLockFK = new Dictionary<string, bool>();

            //缓存led计费上下文
            public static Dictionary<string, Model.ElveDorLocal.DecLedJob> ledContext = new Dictionary<string, Model.ElveDorLocal.DecLedJob>();

            //新架构5屏幕
            //缓存led计费上下文
            public static Dictionary<string, Model.ElveDorLocal.DecLedJob> ledJfContext = new Dictionary<string, Model.ElveDorLocal.DecLedJob>();
        }

        public static void RemoveCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            // Must build exactly the same key as GetCacheHasCommad, e.g. "1", 5, "Park01" gives
            // CacheComandElveDorLocal_1_5_Park01; otherwise the cached flag is not evicted.
            string key = string.Format("CacheComandElveDorLocal_{0}_{1}_{2}", rSiteAndAttendance, DeptID,rDBName);

            // Overwrites the entry with null and a past expiry, so GetCacheHasCommad no longer
            // finds a bool under this key and runs its count query again.
            LTP.Common.DataCache.SetCache(key, null, System.DateTime.Now.AddMinutes(-1), System.TimeSpan.Zero);
        }

        /// <summary>
        /// Reports whether pending commands exist for this mode, department and database. It caches
        /// the answer for 90 seconds under a key built from all three arguments, so each
        /// combination has its own flag.
        /// </summary>
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            string key = string.Format("CacheComandElveDorLocal_{0}_{1}_{2}", rSiteAndAttendance,DeptID,rDBName);

            object objModel = LTP.Common.DataCache.GetCache(key);
            // Starts as true. If the query throws, true is returned and nothing is cached, so the
            // next call queries again.
            bool result = true;
            if (objModel != null)
            {
                result =(bool) objModel;
            }
            else
            {
                try
                {
                    string rStrSql = "";
                    if (rSiteAndAttendance == "1")
                    {
                        // Adds two counts of commands with OperSing=0 and DoType=0. One counts
                        // commands for non-deleted devices whose connTime is within the last 6
                        // hours; a device with no connTime falls back to a fixed early date and is
                        // left out. The other counts commands whose park_id matches a non-deleted
                        // ParkType category. rDBName "Park01" becomes the prefix "Park01.",
                        // without brackets.
                        rStrSql = string.Format(@"SELECT sum  (n) AS n FROM (
                        SELECT count(*) AS n
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
                        where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
                        UNION
                        select
                        count(*)  AS n
                        from {0}dbo.tb_iocar_cmd A
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
                        where  F.Deleted=0 and A.OperSing=0 AND A.DoType=0
                        )t
                         ", (rDBName == "" ? "" : rDBName + "."));
                    }
                    else
                    {
                        rStrSql = string.Format(@"SELECT sum  (n) AS n FROM (
                        SELECT count(*) AS n
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
                        where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
                        UNION
                        select
                        count(*)  AS n
                        from {0}dbo.tb_iocar_cmd A
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
                        where  F.Deleted=0 and A.OperSing=0 AND A.DoType=0
                        )t
                         ", (rDBName == "" ? "" : rDBName + "."));
                    }

                    // GetSingle returns one scalar; a NULL sum or no row ends up as false below.
                    object objResult = DbHelperSQL.GetSingle(rStrSql);

                    // Example: counts of 2 and 0 give a sum of 2, so the result is true; counts of
                    // 0 and 0 give 0, so it is false.
                    if (objResult == null)
                    {
                        result = false;
                    }
                    else if (Convert.ToInt32(objResult) > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }


                    // Both true and false are cached for 90 seconds of absolute time. Callers see
                    // new commands only after expiry, or after RemoveCacheHasCommad with the same
                    // three arguments.
                    LTP.Common.DataCache.SetCache(key, result, System.DateTime.Now.AddSeconds(90), System.TimeSpan.Zero);

                }
                catch (Exception ex)
                {

                }
            }

            return result;


        }


        /// <summary>
        /// Generic helper that stores any object under the given name for 3 minutes of absolute
        /// expiry, with no sliding renewal.
        /// </summary>
        public static void SetCache(string CacheName, object obj)
        {
            LTP.Common.DataCache.SetCache(CacheName, obj, System.DateTime.Now.AddMinutes(3), System.TimeSpan.Zero);


        }
    }
}
