using System;
using System.Collections.Generic;
using System.Linq;
using DBUtility;
using DAL.WelleTra;
using System.Data;
using Model.Ralsatia;

namespace DAL
{
    /// <summary>
    /// Process-wide lookups for terminals, employees and settings, held in the application cache
    /// through LTP.Common.DataCache and shared by all requests.
    /// </summary>
    public static class cache
    {

        /// <summary>
        /// Key of the terminal list shared by Setcache, ReSetMacCache and GetCache.
        /// </summary>
        static readonly string Macdata = "Macdata";

        #region Mac
        /// <summary>
        /// Rebuilds the terminal list for the current SiteAndAttendance mode and stores it under
        /// Macdata for eight minutes. Modes 3 and 4 read every tenant database through vv_machines
        /// and attach each enterprise Code. Modes 1 and 2 use the site database.
        /// </summary>
        public static void Setcache()
        {
            string SiteAndAttendance = GetSiteAndAttendance();
            string SiteDBName = GetDBName();
            List<Model.LTPCache> Machinelist = new List<Model.LTPCache>();
            string sql = "";
            string sqlDB = "";
            DataTable dtCustom = null;
            if (SiteAndAttendance == "1")
            {
                // Every mode's query must return the same column names, because the loop below
                // reads them by name for all modes. Columns a mode lacks are filled with
                // constants.
                sql = @"SELECT  m.Area,m.AreaName,m.devType,m.IP,
                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,'' AS QyNO,-1 AS MacYzfs,
                    m.MachineAlias,m.Id,'' AS PZNO,'machines'AS FromTable,0 as EnableFk,0 as FeeRuleID,'' as edition
                    FROM  machines  AS m  WHERE m.ID>0  and m.Deleted=0  AND m.devType>=103  AND m.devType !=104  AND m.devType !=106 ";

            }
            else if (SiteAndAttendance == "2")
            {
                // The union's second branch adds wmMjDevice rows tagged 'wmMjDevice'. Their
                // MachineNumber is cast to text so it matches like any other machine_sn.
                sql = @"SELECT  m.Area,m.AreaName,m.devType,m.IP,
                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,c.QyNO,m.MacYzfs,
                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable,m.EnableFk, FeeRuleID,edition
                    FROM  machines  AS m left  JOIN cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0  AND m.devType>=100  AND m.devType !=104  AND m.devType !=106 
                    UNION ALL
                    SELECT Area_bh AS Area,DeviceName AS AreaName,devType,'' AS IP ,'' AS devTypeUse ,
                    0 AS inout,0 AS InSchool,cast(MachineNumber as varchar(50)) AS machine_sn,
                    '' AS QyNO,-1 AS MacYzfs,MachineAlias,ID,'' AS PZNO,'wmMjDevice' AS FromTable,EnableFk,0 as FeeRuleID,'' as edition
                    FROM wmMjDevice WHERE ID>0 ";

            }
            else if (SiteAndAttendance == "3")
            {   //云服务器通过服务方式CHECK  （DBName,Machines.Area,Machines.machine_sn）
                // Modes 3 and 4 differ in the excluded db_name, and in which of InSchool, MacYzfs
                // and EnableFk come from the view rather than from constants.
                sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,m.IP,
                    m.devTypeUse,inout,InSchool,m.machine_sn,'' asQyNO,-1 AS MacYzfs,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk,FeeRuleID, edition
                    from vv_machines m where [db_name] !='S1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType !=106  ";
                // Maps each tenant DBName to its enterprise Code. Terminals whose database has no
                // row here are dropped below.
                sqlDB = "select Code,DBName from dbo.Enterprise";
                dtCustom = DbHelperSQL.Query(sqlDB).Tables[0];
            }
            else if (SiteAndAttendance == "4")
            {
                //云服务器通过网页API推送  （DBName,Machines.Area,Machines.machine_sn）
                sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,m.IP,
                    m.devTypeUse, inout,0  as InSchool,m.machine_sn,'' asQyNO, MacYzfs,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable, EnableFk, FeeRuleID, edition
                    from vv_machines m where [db_name] !='E1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType !=106  ";
                sqlDB = "select Code,DBName from dbo.Enterprise";
                dtCustom = DbHelperSQL.Query(sqlDB).Tables[0];
            }

            DataTable dt = null;
            try
            {
                dt = DbHelperSQL.Query(sql).Tables[0];
            }
            catch (Exception e1)
            {
                // On a failed query in modes 1 and 2, the site database is given the missing
                // columns so the next rebuild can succeed. dt stays null, so an empty list is
                // cached and GetCache rebuilds on its next call.
                if (SiteAndAttendance != "3" && SiteAndAttendance != "4")
                {   //3和4方式 数据库的结构可能和其他方式不一样
                    IniSql("", SiteAndAttendance);
                }
            }
            DataRow drow = null;
            DataRow[] drArr = null;
            if (dt != null && dt.Rows.Count > 0)
            {
                Model.LTPCache info = new Model.LTPCache();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    drow = dt.Rows[i];
                    info = new Model.LTPCache();
                    info.Area = drow["Area"].ToString();
                    info.AreaName = drow["AreaName"].ToString();
                    // Mode 1 requires Area to hold an integer. This parse and the others outside
                    // the inner try are not caught, so one bad row aborts the whole rebuild and
                    // nothing is cached.
                    if (SiteAndAttendance.Equals("1")) { info.DeptID = int.Parse(info.Area); }

                    info.devType = int.Parse(drow["devType"].ToString());
                    info.devTypeUse = drow["devTypeUse"].ToString();
                    if (!SiteAndAttendance.Equals("2"))
                    {
                        info.inout = int.Parse(drow["inout"].ToString());
                        // Outside mode 2, terminals with devTypeUse "5" also carry PZNO as wz.
                        if (info.devTypeUse.Equals("5"))
                        { info.wz = drow["PZNO"].ToString(); }
                    }
                    info.EnableFk = drow["EnableFk"].ToString();
                    info.edition = drow["edition"].ToString();

                    info.IP = drow["IP"].ToString();
                    info.MacYzfs = int.Parse(drow["MacYzfs"].ToString());
                    info.inout = int.Parse(drow["inout"].ToString());
                    info.machine_sn = drow["machine_sn"].ToString();
                    info.MachineAlias = drow["MachineAlias"].ToString();
                    info.PZNO = drow["PZNO"].ToString();
                    info.ID = int.Parse(drow["ID"].ToString());
                    info.InSchool = int.Parse(drow["InSchool"].ToString());
                    info.FromTable = drow["FromTable"].ToString();

                    info.CustomCode = "";

                    info.SiteAndAttendance = SiteAndAttendance;
                    if (dtCustom != null && (SiteAndAttendance == "4" || SiteAndAttendance == "3"))
                    {
                        info.DBName = drow["db_name"].ToString();
                        drArr = dtCustom.Select(string.Format("DBName='{0}'", info.DBName));
                        if (drArr.Length > 0)
                        {
                            info.CustomCode = drArr[0]["Code"].ToString();
                        }
                        else
                        {
                            // A tenant database with no Enterprise row is skipped entirely. Its
                            // serials are then missing from the cache, and GetCache records them
                            // as unknown.
                            continue;
                        }
                    }
                    else
                    {
                        // Modes 1 and 2 attach every terminal to the site database name.
                        info.DBName = SiteDBName;
                    }
                    if (!string.IsNullOrEmpty(info.DBName))
                    {
                        // Builds the prefix for cross-database queries, e.g. DBName Site01 gives
                        // "[Site01].dbo.". With an empty DBName the prefix is left unset.
                        info.DBNameStr = string.Format("[{0}].dbo.", info.DBName);
                    }

                    if (Util.IsYuFan(info.machine_sn))
                    {
                        info.MachinesProduct = Model.EnuMachinesProduct.裕帆.ToString();
                    }


                    // Failures while loading canteen details or upgrading columns are swallowed,
                    // so the terminal is still added with the fields set so far.
                    try
                    {
                        if (SiteAndAttendance == "2" || SiteAndAttendance == "3"|| SiteAndAttendance == "4")
                        {
                            if (info.devType == 200)
                            {
                                DAL.WelleTra.cyDEVICE bllCyDevice = new DAL.WelleTra.cyDEVICE(info.DBName);
                                info.smCyDEVICE = bllCyDevice.GetModelCache60(info.machine_sn);
                                // A NULL FeeRuleID reads as an empty string and is skipped. Only a
                                // positive ID loads a rule.
                                if (drow["FeeRuleID"].ToString() != "")
                                {
                                    info.FeeRuleID = int.Parse(drow["FeeRuleID"].ToString());
                                    if (info.FeeRuleID > 0)
                                    {
                                        DAL.WelleTra.cyFaceFeeRule bllCyFaceFeeRule = new DAL.WelleTra.cyFaceFeeRule(info.DBName);
                                        info.smCyFaceFeeRule = bllCyFaceFeeRule.GetModelCache60(info.FeeRuleID);
                                    }
                                }
                                if (info.smCyDEVICE != null)
                                {
                                    // Shitang is set only when the cyDEVICE record was found.
                                    info.Shitang = info.smCyDEVICE.JgNO;
                                }
                            }

                        }
                        // IniSql runs at most once per database name per process, so only the
                        // first terminal of each database pays for the column checks.
                        IniSql(info.DBName, SiteAndAttendance);

                    }
                    catch (Exception)
                    {


                    }

                    Machinelist.Add(info);
                }

            }
            // Absolute expiry only. A terminal added to the database shows up after eight minutes,
            // or sooner when GetCache misses on its serial.
            LTP.Common.DataCache.SetCache(Macdata, Machinelist, DateTime.Now.AddMinutes(8), TimeSpan.Zero);
        }

        /// <summary>
        /// Replaces the list with an empty one that is already past its expiry. Whether or not the
        /// cache keeps it, GetCache treats an empty or missing list as a miss and rebuilds.
        /// </summary>
        public static void ReSetMacCache()
        {
            List<Model.LTPCache> Machinelist = new List<Model.LTPCache>();
            LTP.Common.DataCache.SetCache(Macdata, Machinelist, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }

        /// <summary>
        /// Looks up a terminal by exact, case-sensitive serial. An unknown serial forces a full
        /// rebuild from the database on every call and is recorded in Machines_sn. Null is returned
        /// if the rebuilt list still lacks the serial.
        /// </summary>
        public static Model.LTPCache GetCache(string sn)
        {
            string SiteAndAttendance = GetSiteAndAttendance();
            string SiteDBName = GetDBName();
            List<Model.LTPCache> Machinelist = new List<Model.LTPCache>();
            object obj = LTP.Common.DataCache.GetCache(Macdata);
            Machinelist = (List<Model.LTPCache>)obj;
            Model.LTPCache info;
            if (Machinelist != null && Machinelist.Count > 0)
            {
                // If two rows share a serial, the first one in the list wins.
                Model.LTPCache info2 = Machinelist.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                if (info2 != null)
                {
                    info = info2;
                }
                else
                {
                    // Rebuilding before the second lookup lets a terminal registered since the
                    // last build be found without waiting for expiry. In this branch SaveSn runs
                    // even when the rebuilt list does contain the serial.
                    Setcache();
                    SaveSn(sn);
                    Machinelist = (List<Model.LTPCache>)LTP.Common.DataCache.GetCache(Macdata);
                    info = Machinelist == null ? null : Machinelist.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                }
            }
            else
            {
                Machinelist = new List<Model.LTPCache>();
                Setcache();
                obj = LTP.Common.DataCache.GetCache(Macdata);
                Machinelist = (List<Model.LTPCache>)obj;
                Model.LTPCache info1 = Machinelist.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                if (info1 != null)
                {
                    info = info1;
                }
                else
                {
                    // Here the serial is recorded only when the fresh list lacks it.
                    SaveSn(sn);
                    info = null;
                }

            }

            return info;
        }

        /// <summary>
        /// Records a serial once in Machines_sn, storing a null serial as an empty string. Errors
        /// are swallowed so the lookup still returns.
        /// </summary>
        private static void SaveSn(string sn)
        {
            try
            {
                string sql = string.Format("if not exists(select 8 from dbo.Machines_sn where machine_sn='{0}') INSERT INTO dbo.Machines_sn ( machine_sn )VALUES ( '{0}' )", (sn ?? "").Replace("'", "''"));
                DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception e1)
            {


            }
        }


        #endregion

        #region emp
        public static BasePersons GetCacheEmp(string key, BasePersons info)
        {
            string key1 = string.Format("GetCacheEmp_{0}", key);
            object obj = LTP.Common.DataCache.GetCache(key1);
            BasePersons info1 = null;
            if (obj != null)
            {
                info1 = (BasePersons)obj;
            }
            else
            {
                try
                {
                    // Get-or-add: the argument is stored only when no entry exists, so an existing
                    // cached employee is returned even if it differs from the argument. A null
                    // argument on a miss returns null and caches nothing.
                    if (info != null)
                    {
                        info1 = info;
                        LTP.Common.DataCache.SetCache(key1, info, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                    }
                }
                catch (Exception e1)
                {

                }

            }


            return info1;
        }

        public static int GetCacheEmpStatus(string sn, string userid, int newStatus)
        {
            string key1 = string.Format("GetCacheEmpStatus_{0}_{1}", sn, userid);
            object obj = LTP.Common.DataCache.GetCache(key1);
            int res = 0;
            if (obj != null)
            {
                // A cached status of 1 or 2 is sticky: it comes back unchanged until it expires or
                // RemoveCacheEmpStatus resets it. A newStatus outside 0 to 3 never replaces an
                // existing entry. Example: with 1 cached, a call with newStatus 0 returns 1.
                if (!(newStatus == 0 || newStatus == 3 || newStatus == 1 || newStatus == 2)
                    || obj.ToString() == "1" || obj.ToString() == "2")
                {
                    // The cast relies on the value being a boxed int. That holds because only this
                    // method and RemoveCacheEmpStatus write this key, and both write ints.
                    res = (int)obj;
                    return res;
                }
            }
            try
            {
                // Reached when there is no entry, or when newStatus is 0 to 3 and the cached value
                // is not 1 or 2. A write happens on a miss, for newStatus 1 or 2, or when 0 is
                // cached. Otherwise the result is 0 and the cache is left alone. Example: with 3
                // cached, newStatus 0 returns 0 and 3 stays cached; with 0 cached, newStatus 3
                // stores and returns 3.
                if (obj == null || newStatus == 1 || newStatus == 2 || obj.ToString() == "0")
                {
                    res = newStatus;
                    // Each write restarts the five-minute absolute expiry for this terminal and
                    // user.
                    LTP.Common.DataCache.SetCache(key1, newStatus, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
            }
            catch (Exception e1)
            {

            }


            return res;
        }

        public static void RemoveCacheEmpStatus(string sn, string userid)
        {
            string key1 = string.Format("GetCacheEmpStatus_{0}_{1}", sn, userid);
            object obj = LTP.Common.DataCache.GetCache(key1);

            try
            {
                if (obj != null)
                {
                    // Writes 0 with an expiry of now instead of removing the key. Either way, the
                    // next GetCacheEmpStatus sees no entry or a 0, and both let the next status be
                    // stored.
                    LTP.Common.DataCache.SetCache(key1, 0, DateTime.Now.AddMinutes(0), TimeSpan.Zero);
                }
            }
            catch (Exception e1)
            {

            }
        }


        public static string GetCacheEmpComid(string sn, int comid, string userid11)
        {
            string key1 = string.Format("GetCacheEmpComid_{0}_{1}", sn, comid);
            object obj = LTP.Common.DataCache.GetCache(key1);
            string res = "";
            // The first non-empty user ID cached for this terminal and comid wins for five
            // minutes; later IDs get the cached one back. Example: "A" is stored, then "B" returns
            // "A", and "" also returns "A".
            if (obj != null && obj.ToString() != "" && userid11 != "")
            {
                res = (string)obj;
            }
            else
            {
                try
                {
                    if (obj != null && obj.ToString() != "" && userid11 == "")
                    {
                        res = (string)obj;
                    }
                    else
                    {
                        // Reached when nothing non-empty is cached. An empty cached value counts
                        // as a miss, and the incoming value is stored even when it is empty.
                        res = userid11;
                        LTP.Common.DataCache.SetCache(key1, userid11, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                    }
                }
                catch (Exception e1)
                {

                }

            }


            return res;
        }


        #endregion

        #region sql

        /// <summary>
        /// Database names already upgraded in this process. "" stands for the connection's default
        /// database, used with no prefix.
        /// </summary>
        static List<string> hasIniSqlDB = new List<string>();
        /// <summary>
        /// Adds missing columns to one database. Each ALTER is guarded by a syscolumns check, so
        /// running it again is harmless. Each also sits in its own try, so a missing table or a
        /// refused ALTER does not stop the rest.
        /// </summary>
        public static void IniSql(string dbName, string SiteAndAttendance)
        {
            try
            {
                if (!hasIniSqlDB.Contains(dbName))
                {

                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineOperComm') and name= 'TimeID' )
	                    BEGIN
		                    ALTER TABLE {0}dbo.MachineOperComm ADD TimeID int 
	                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineYzList') and name= 'EmpID' )
	                    BEGIN
		                    ALTER TABLE {0}dbo.MachineYzList ADD EmpID int  NOT NULL DEFAULT(-100)
	                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'hasface' )
                    BEGIN
                    ALTER TABLE {0}dbo.MachineEmp ADD hasface INT NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }

                    // Mode 1 skips the attendance log, photo, EmpInfo and canteen tables.
                    if (SiteAndAttendance != "1")
                    {

                        #region KqJLLS
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS1Days') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS1Days ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS_temp ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }

                        #endregion


                        #region kqphotoes
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes_temp') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes_temp ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes1Days') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes1Days ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }

                        #endregion

                        #region EmpInfo

                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='EmpInfo') and name= 'FK' )
                    BEGIN
                    ALTER TABLE {0}dbo.EmpInfo ADD FK BIT NOT NULL DEFAULT(0)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        #endregion

                        #region KqJLLS
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'photoname' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS Add photoname VARCHAR(250)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'photopath' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS Add photopath VARCHAR(300)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'photoname' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp Add photoname VARCHAR(250)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'photopath' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp Add photopath VARCHAR(300)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        #endregion

                        #region CY
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill1Days') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill1Days ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc1TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc1TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc1TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc1TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc2TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc2TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc2TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc2TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc3TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc3TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc3TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc3TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc4TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc4TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc4TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc4TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'doFlag' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD doFlag INT NOT NULL DEFAULT(0)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'doMsg' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD doMsg VARCHAR(200)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'doTime' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD doTime DATETIME
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }
                        try
                        {
                            string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'recJson' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD recJson VARCHAR(800)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(sql);
                        }
                        catch (Exception e1)
                        {

                        }

                        #endregion
                    }
                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD comid int
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSqlLongTime(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD comid int
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        string sql = string.Format(@" IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'face_template' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD face_template nvarchar(max)
                        END  ", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp ADD comid nvarchar(20)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }




                    try
                    {
                        // Setcache loads a fee rule only for a positive FeeRuleID, so the -99
                        // default leaves existing terminals without one.
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='Machines') and name= 'FeeRuleID' )
                        BEGIN
                        ALTER TABLE {0}dbo.Machines ADD FeeRuleID INT NOT NULL DEFAULT(-99)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }
                    try
                    {
                        // Setcache parses MacYzfs as an integer in mode 2, so the column is added
                        // NOT NULL with -1 for existing rows.
                        string sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='Machines') and name= 'MacYzfs' )
                        BEGIN
                        ALTER TABLE {0}dbo.Machines ADD MacYzfs INT NOT NULL DEFAULT(-1)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(sql);
                    }
                    catch (Exception e1)
                    {

                    }




                    // The name is recorded even when every step failed, so failed steps are not
                    // retried until the process restarts or the list is cleared.
                    hasIniSqlDB.Add(dbName);

                }




            }
            catch (System.IndexOutOfRangeException e1)
            {
                // Clearing makes every database run the checks again on its next call.
                hasIniSqlDB.Clear();

            }
            catch (Exception e1)
            {


            }
        }
        #endregion

        #region SiteAndAttendance
        /// <summary>
        /// Reads the SiteAndAttendance app setting and caches it for six hours. The setting must
        /// exist; a missing key throws here and nothing is cached.
        /// </summary>
        public static string GetSiteAndAttendance()
        {
            string res = "";
            string key = "SiteAndAttendance";
            object obj = LTP.Common.DataCache.GetCache(key);
            if (obj != null)
            {
                res = (string)obj;
            }
            else
            {
                res = System.Configuration.ConfigurationManager.AppSettings["SiteAndAttendance"].ToString();
                LTP.Common.DataCache.SetCache(key, res, DateTime.Now.AddHours(6), TimeSpan.Zero);
            }
            return res;

        }
        public static string GetHRServerPhotoPath()
        {
            string res = "";
            string key = "HRServerPhotoPath";
            object obj = LTP.Common.DataCache.GetCache(key);
            if (obj != null)
            {
                res = (string)obj;
            }
            else
            {
                // The HRServerPhotoPath setting must exist; a missing key throws here and nothing
                // is cached.
                res = System.Configuration.ConfigurationManager.AppSettings["HRServerPhotoPath"].ToString();
                LTP.Common.DataCache.SetCache(key, res, DateTime.Now.AddHours(6), TimeSpan.Zero);
            }
            return res;

        }

        public static string GetDBName()
        {
            string res = "";
            string key = "SiteDBName";
            object obj = LTP.Common.DataCache.GetCache(key);
            // An empty cached name counts as a miss, so an empty result from DbHelperSQL.GetDBName
            // is fetched again on every call.
            if (obj != null && obj.ToString() != "")
            {
                res = (string)obj;
            }
            else
            {
                res = DbHelperSQL.GetDBName();
                LTP.Common.DataCache.SetCache(key, res, DateTime.Now.AddHours(3), TimeSpan.Zero);
            }
            return res;
        }
        #endregion


        #region HasCommand
        public static void RemoveCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {

            // Same key format as GetCacheHasCommad, so removing it forces the next call to query
            // again.
            string key1 = string.Format("CacheComand_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            System.Web.HttpRuntime.Cache.Remove(key1);
        }
        /// <summary>
        /// Uses a two-minute cache.
        /// </summary>
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            return GetCacheHasCommad(rSiteAndAttendance, DeptID, 2, rDBName);
        }
        /// <summary>
        /// Tells whether any pending command (OperSing 0) exists for recently active terminals. The
        /// default is true: if the query throws, true is returned and nothing is cached, so the
        /// next call tries again.
        /// </summary>
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, int cacheMin, string rDBName)
        {
            string key1 = string.Format("CacheComand_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            object obj = LTP.Common.DataCache.GetCache(key1);
            bool res = true;
            if (obj != null)
            {
                res = (bool)obj;
            }
            else
            {
                try
                {
                    string sql = "";
                    // Mode 1 counts only terminals whose Area equals DeptID. Other modes leave
                    // DeptID out of the query but still keep it in the cache key.
                    if (rSiteAndAttendance == "1")
                    {
                        // rDBName is used as-is before ".dbo.", so a name that needs brackets must
                        // arrive bracketed. A terminal counts only within six hour boundaries of
                        // its last contact. DATEDIFF counts boundaries, so both 08:59 to 14:01 and
                        // 08:01 to 14:59 give 6 and are included. A NULL CNTTimes falls back to
                        // 2020-01-01 and is excluded.
                        sql = string.Format(@"SELECT count(*)
            FROM {1}dbo.MachineOperComm mp 
            INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
            where mp.OperSing=0 and mc.devType>=100 AND mc.Area={0}  and mc.Deleted=0 and mc.machine_sn not like 'Mobile-face%'  and DATEDIFF(HOUR,ISNULL(mc.CNTTimes,'2020-01-01') ,GETDATE())<=6  ", DeptID, rDBName == "" ? "" : rDBName + ".");
                    }
                    else
                    {
                        sql = string.Format(@"SELECT count(*)
            FROM {0}dbo.MachineOperComm mp 
            INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
            where mp.OperSing=0 and mc.devType>=100 and mc.Deleted=0 and mc.machine_sn not like 'Mobile-face%'  and DATEDIFF(HOUR,ISNULL(mc.CNTTimes,'2020-01-01') ,GETDATE())<=6 ", rDBName == "" ? "" : rDBName + ".");
                    }
                    object obj1 = DbHelperSQL.GetSingle(sql);
                    if (obj1 == null)
                    {
                        res = false;
                    }
                    else if (Convert.ToInt32(obj1) > 0)
                    {
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                    LTP.Common.DataCache.SetCache(key1, res, DateTime.Now.AddMinutes(cacheMin), TimeSpan.Zero);
                }
                catch (Exception e1)
                {


                }

            }

            return res;

        } 
        #endregion

        #region Code
        public static string getDBName_Code(string SiteAndAttendance, string DBName)
        {
            string res = "";
            string key = string.Format("Code_{0}_{1}", SiteAndAttendance, DBName);
            object obj = LTP.Common.DataCache.GetCache(key);
            if (obj != null)
            {
                res = obj.ToString();
            }
            else
            {
                DataTable dtCustom = DbHelperSQL.Query("select Code from dbo.Enterprise where DBName = '" + (DBName ?? "").Replace("'", "''") + "'").Tables[0];
                // Only a found Code is cached, for two hours. An unknown DBName returns "" and
                // queries Enterprise on every call.
                if (dtCustom.Rows.Count > 0)
                {
                    res = dtCustom.Rows[0]["Code"].ToString();
                    LTP.Common.DataCache.SetCache(key, res, DateTime.Now.AddHours(2), TimeSpan.Zero);
                }
            }
            return res;
        } 
        #endregion

        #region WO

        /// <summary>
        /// Finds an active employee whose Kaoqinhao equals user_id. The result is null unless
        /// exactly one row matches, so duplicates count as not found; errors also give null.
        /// </summary>
        public static EmpBaseInfo GetEmpByUserID(string user_id, string dbName)
        {
            EmpBaseInfo info = null;
            try
            {
                string sql = "";
                if (dbName == "")
                {   //用户号也存储在考勤号字段
                    sql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from empinfo where Status=1 and Kaoqinhao='{0}'", (user_id ?? "").Replace("'", "''"));
                }
                else
                {   //用户号也存储在考勤号字段
                    // dbName is placed before ".dbo." without brackets.
                    sql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from {0}.dbo.empinfo where Status=1 and Kaoqinhao='{1}'", dbName, (user_id ?? "").Replace("'", "''"));
                }
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo();
                    info.EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    info.Gonghao = dt.Rows[0]["Gonghao"].ToString();
                    info.Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString();
                    info.Name = dt.Rows[0]["Name"].ToString();
                    info.cardnumber = dt.Rows[0]["cardnumber"].ToString();
                  
                }
            }
            catch (Exception e1)
            {


            }
            return info;

        }

        //工地系列
        public static void RemoveGDEmpCache(int DeptID)
        {
            // Same key as GetGongDiEmp, so the next lookup reloads the department.
            string key1 = ("GetGongDiEmp_" + DeptID);
            System.Web.HttpRuntime.Cache.Remove(key1);
        }

        /// <summary>
        /// Active employees of one department in the default database, cached for fifteen minutes
        /// per DeptID. Callers get the cached list itself and must not change it. If loading fails,
        /// an empty list is returned and nothing is cached, so the next call tries again.
        /// </summary>
        public static List<EmpBaseInfo> GetGongDiEmp(int DeptID)
        {
            List<EmpBaseInfo> list = new List<EmpBaseInfo>();
            string cachkey = ("GetGongDiEmp_" + DeptID);
            object obj = LTP.Common.DataCache.GetCache(cachkey);
            if (obj != null)
            {
                list = (List<EmpBaseInfo>)obj;
            }
            else
            {
                try
                {
                    string sql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO,matchRule,violation,cardnumber from empinfo where Status=1 and DeptID={0}", DeptID);
                    DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        list.Add(new EmpBaseInfo
                        {
                            DeptID = DeptID,
                            EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                            Gonghao = dt.Rows[i]["Gonghao"].ToString(),
                            Shenfenzheng = dt.Rows[i]["Shenfenzheng"].ToString(),
                            Name = dt.Rows[i]["Name"].ToString(),
                            Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString(),
                            matchRule = dt.Rows[i]["matchRule"].ToString(),
                            violation = dt.Rows[i]["violation"].ToString(),
                            UP_GuID_WO = dt.Rows[i]["UP_GuID_WO"].ToString(), 
                            cardnumber = dt.Rows[i]["cardnumber"].ToString()
                        });
                    }

                    LTP.Common.DataCache.SetCache(cachkey, list, DateTime.Now.AddMinutes(15), TimeSpan.Zero);
                }
                catch (Exception e1)
                {


                }
            }

            return list;
        }


        public static void GetGongDiEmpByCardnum(int DeptID, string cardnumber, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                // -1 means not found. It is set first, so every path without a single match,
                // including an exception, leaves -1.
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // An empty card number never matches. More than one match makes SingleOrDefault
                // throw, and the catch turns a duplicated card into not found, leaving the other
                // refs at their input values.
                EmpBaseInfo info = list.Where(c => cardnumber != "" && c.cardnumber.Equals(cardnumber)).SingleOrDefault(); //卡号
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                }
            }
            catch (Exception e1)
            {


            }
        }

        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // The value is compared with Kaoqinhao and Shenfenzheng, not with the Gonghao
                // column.
                EmpBaseInfo info = list.Where(c => Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao))).SingleOrDefault(); //工号或身份证号
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                }
                else
                {
                    // The database fallback runs only when the cached list has no match. It reads
                    // fresh data, so an employee added within the fifteen-minute cache window can
                    // still be found. A 19-character value skips it. A duplicate match in the list
                    // throws first and skips the fallback. A null Gonghao throws here and leaves
                    // EmpID at -1.
                    if (Gonghao.Length <= 18)   //尝试用户号，长度有限制
                    {
                        info = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                        }
                    }
                }
            }
            catch (Exception e1)
            {


            }
        }

        //记Name
        public static void GetGongDiEmpByName(int DeptID, string Name, ref int EmpID, ref string Shenfenzheng, ref string Kaoqinhao)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // Only the cached list is searched, and two employees with the same name count as
                // not found.
                EmpBaseInfo info = list.Where(c => Name != "" && c.Name.Equals(Name)).SingleOrDefault(); //姓名
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    Kaoqinhao = info.Kaoqinhao;
                }
            }
            catch (Exception e1)
            {


            }
        }

        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name, ref string matchRule, ref string violation)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // Same matching and fallback as the shorter overload, also returning matchRule and
                // violation.
                EmpBaseInfo info = list.Where(c => Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao))).SingleOrDefault(); //工号或身份证号
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    matchRule = info.matchRule;
                    violation = info.violation;
                }
                else
                {
                    if (Gonghao.Length <= 18)   //尝试用户号，长度有限制
                    {
                        info = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            matchRule = info.matchRule;
                            violation = info.violation;
                        }
                    }
                }
            }
            catch (Exception e1)
            {


            }
        }

        public static EmpBaseInfo GetGongDiEmpByUserID(int DeptID, string user_id)
        {
            EmpBaseInfo info = null;
            try
            {
                // Direct query on Kaoqinhao within one department of the default database. The
                // result is null unless exactly one active row matches.
                string sql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber,matchRule,violation from dbo.empinfo where  DeptID={0} and Status=1 and Kaoqinhao='{1}'", DeptID, (user_id ?? "").Replace("'", "''"));
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo();
                    info.EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    info.Gonghao = dt.Rows[0]["Gonghao"].ToString();
                    info.Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString();
                    info.Name = dt.Rows[0]["Name"].ToString();
                    info.cardnumber = dt.Rows[0]["cardnumber"].ToString();
                    info.matchRule = dt.Rows[0]["matchRule"].ToString();
                    info.violation = dt.Rows[0]["violation"].ToString();
                }
            }
            catch (Exception e1)
            {


            }
            return info;

        }

        /// <summary>
        /// HR采集
        /// </summary>
        /// <param name="DeptID"></param>
        /// <param name="Shenfenzheng"></param>
        /// <returns></returns>
        public static EmpBaseInfo GetGongDiEmpBySfz(int DeptID, string Shenfenzheng)
        {
            EmpBaseInfo info = null;
            try
            {
                // The result is null unless exactly one active row in the department has this
                // Shenfenzheng. Unlike GetGongDiEmpByUserID, it also fills Kaoqinhao.
                string sql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber,matchRule,violation from dbo.empinfo where DeptID={0} and Status=1 and Shenfenzheng='{1}'", DeptID, (Shenfenzheng ?? "").Replace("'", "''"));
                DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo();
                    info.EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    info.Gonghao = dt.Rows[0]["Gonghao"].ToString();
                    info.Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                    info.Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString();
                    info.Name = dt.Rows[0]["Name"].ToString();
                    info.cardnumber = dt.Rows[0]["cardnumber"].ToString();
                    info.matchRule = dt.Rows[0]["matchRule"].ToString();
                    info.violation = dt.Rows[0]["violation"].ToString();
                }
            }
            catch (Exception e1)
            {


            }
            return info;
        }

        /// <summary>
        /// HR采集 身份证当工号
        /// </summary>
        /// <param name="DeptID"></param>
        /// <param name="Shenfenzheng"></param>
        public static void GetGongDiEmpByShenFenzheng(int DeptID, string Shenfenzheng, ref int EmpID, ref string Gonghao, ref string Kaoqinhao, ref string Name)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                EmpBaseInfo info = list.Where(c => Shenfenzheng != "" && c.Shenfenzheng.Equals(Shenfenzheng)).SingleOrDefault(); //身份证号
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    Gonghao = info.Gonghao;
                    Kaoqinhao = info.Kaoqinhao;
                }
                else
                {
                    // The database is tried only for an 18-character value. A value of any other
                    // length that is missing from the list is not found.
                    if (Shenfenzheng.Length == 18)   //尝试身份证号，长度有限制
                    {
                        info = GetGongDiEmpBySfz(DeptID, Shenfenzheng);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            Gonghao = info.Gonghao;
                            Kaoqinhao = info.Kaoqinhao;
                        }

                    }
                }
            }
            catch (Exception e1)
            {


            }
        }

        public static void GetGongDiEmpByShenFenzheng(int DeptID, string Shenfenzheng, ref int EmpID, ref string Gonghao, ref string Kaoqinhao, ref string Name, ref string matchRule, ref string violation)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // Same matching and fallback as the shorter overload, also returning matchRule and
                // violation.
                EmpBaseInfo info = list.Where(c => Shenfenzheng != "" && c.Shenfenzheng.Equals(Shenfenzheng)).SingleOrDefault(); //身份证号
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    Gonghao = info.Gonghao;
                    Kaoqinhao = info.Kaoqinhao;
                    matchRule = info.matchRule;
                    violation = info.violation;
                }
                else
                {
                    if (Shenfenzheng.Length == 18)   //尝试身份证号，长度有限制
                    {
                        info = GetGongDiEmpBySfz(DeptID, Shenfenzheng);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            Gonghao = info.Gonghao;
                            Kaoqinhao = info.Kaoqinhao;
                            matchRule = info.matchRule;
                            violation = info.violation;
                        }

                    }
                }
            }
            catch (Exception e1)
            {


            }
        }

        public static void GetGongDiEmpWO(int DeptID, string UP_GuID_WO, ref int EmpID, ref string Shenfenzheng, ref string Name, ref string BadgeNumber)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // Matches on UP_GuID_WO. EmpID stays -1 when there is no match or more than one.
                EmpBaseInfo info = list.Where(c => UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO)).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    BadgeNumber = info.Kaoqinhao;
                }
            }
            catch (Exception e1)
            {


            }
        }
        public static void GetGongDiEmpWO(int DeptID, string UP_GuID_WO, ref int EmpID)
        {
            try
            {
                List<EmpBaseInfo> list = GetGongDiEmp(DeptID);
                // This overload does not reset EmpID, so the caller's value survives when nothing,
                // or more than one employee, matches.
                EmpBaseInfo info = list.Where(c => UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO)).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                }
            }
            catch (Exception e1)
            {


            }
        }

        /// <summary>
        /// Employees with a non-empty UP_GuID_WO across all departments of one database, cached for
        /// thirty minutes per dbName. No Status filter is applied.
        /// </summary>
        public static List<EmpBaseInfo> GetBSEmpWO(string dbName, string UP_GuID_WO)
        {
            List<EmpBaseInfo> list = new List<EmpBaseInfo>();
            string cachkey = ("GetBSEmpWO" + dbName);
            object obj = LTP.Common.DataCache.GetCache(cachkey);
            if (obj != null)
            {
                list = (List<EmpBaseInfo>)obj;
            }
            else
            {
                try
                {
                    string sql = string.Format("select EmpID,DeptID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from {0}empinfo where isnull(UP_GuID_WO,'')<>''", dbName == "" ? "" : "[" + dbName + "].dbo.");
                    // dbName may be a bare name, which is wrapped as "[name].dbo.", or a prefix
                    // that already contains brackets, which is used as-is. "Site01" and
                    // "[Site01].dbo." both read [Site01].dbo.empinfo.
                    if (dbName.IndexOf("[") >= 0 && dbName.IndexOf("]") >= 0)
                    {
                        sql = string.Format("select EmpID,DeptID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from {0}empinfo where isnull(UP_GuID_WO,'')<>''", dbName);
                    }
                    DataTable dt = DbHelperSQL.Query(sql).Tables[0];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        list.Add(new EmpBaseInfo
                        {
                            DeptID = int.Parse(dt.Rows[i]["DeptID"].ToString()),
                            EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                            Gonghao = dt.Rows[i]["Gonghao"].ToString(),
                            Shenfenzheng = dt.Rows[i]["Shenfenzheng"].ToString(),
                            Name = dt.Rows[i]["Name"].ToString(),
                            Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString(),
                            UP_GuID_WO = dt.Rows[i]["UP_GuID_WO"].ToString()
                        });
                    }

                    LTP.Common.DataCache.SetCache(cachkey, list, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
                }
                catch (Exception e1)
                {


                }
            }

            return list;
        }

        public static void GetBSEmpWO(string dbName, string UP_GuID_WO, ref string Shenfenzheng, ref string Name, ref string BadgeNumber)
        {
            try
            {
                List<EmpBaseInfo> list = GetBSEmpWO(dbName, UP_GuID_WO);
                // The refs are left unchanged when nothing, or more than one employee, matches.
                EmpBaseInfo info = list.Where(c => UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO)).SingleOrDefault();
                if (info != null)
                {
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    BadgeNumber = info.Kaoqinhao;
                }
            }
            catch (Exception e1)
            {


            }
        }
        #endregion
    }
}
