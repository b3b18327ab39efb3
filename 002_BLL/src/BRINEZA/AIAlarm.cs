/*
 * Resolves camera-channel device records and stores AI alarm events with their pictures. GenMac
 * builds a per-channel serial from a parent record and a channel ID, inserts a Machines row for it
 * if none exists, and reads it back with a site-dependent query. The result is cached for 60
 * minutes under its own key. GetCache instead looks serials up in a shared list that Setcache
 * rebuilds from the database for eight minutes under the Macdata key, and logs unknown serials
 * through SaveSn. Add ties these together: it resolves the channel through GenMac, converts the
 * event into a Model.BRINEZA.AIAlarm, writes up to two Base64 pictures to disk and hands the row
 * to the DAL.
 */
using DAL;
using DBUtility;
using Model;
using Model.BRINEZA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LTP.Common;
using Model.BRINEZA.AramEvertInfo;


namespace BLL.BRINEZA
{
    /// <summary>
    /// AI警报
    /// </summary>
    public class AIAlarm
    {
        /// <summary>
        /// 获取缓存信息
        /// </summary>
        /// <param name="macZJ"></param>
        /// <param name="channelID"></param>
        /// <param name="channelName"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static LTPCache GenMac(LTPCache macZJ, string channelID, string channelName, string ip)
        {

            // Resolves the record for one channel of a parent device, creating its Machines row on
            // first use, and returns the cached copy on later calls. The site code returned by
            // cache.GetSiteAndAttendance picks which SELECT reads the row back.
            string site = cache.GetSiteAndAttendance();
            LTPCache mac = new LTPCache();
            // The channel serial is the parent serial plus the channel ID, e.g. parent "X9" and
            // channel "3" give "X9_3", which is stored as machine_sn.
            string sn = macZJ.machine_sn + "_" + channelID;
            // Each channel has its own cache entry, separate from the Macdata list used by
            // GetCache.
            string AddYS_Sn = "AddYS_Sn_" + sn;
            object sndata = DataCache.GetCache(AddYS_Sn);//机器SN
            if (sndata == null)
            {
                try
                {
                    // The product type ID is looked up by its fixed product name in the parent's
                    // database and written into ProduceKind of the new row.
                    string sql2 = string.Format("SELECT ID FROM  [{0}].dbo.MachinesProduct WHERE Name='AI.YS盒子通道'", macZJ.DBName);
                    int productType = Convert.ToInt32(DbHelperSQL.GetSingle(sql2));

                    #region 添加通道
                    // The insert runs only when no undeleted row has this serial, so repeated
                    // cache misses do not duplicate the channel. Text values go through SqlText
                    // because they are placed inside quoted literals.
                    sql2 = string.Format(@"if not exists(select * from [{5}].dbo.Machines where  machine_sn='{1}' and Deleted=0)
                begin
                    INSERT [{5}].dbo.[Machines] ([MachineAlias],[ConnectType],[MachineNumber],[ProduceKind],[AUTODEL],[devType],[Area],[AreaName],[machine_sn],[ErrorDelay],[Delay],[ResLogDay],[ResLogDelCount],[ResLogCount],[TransTimes],[TransInterval],[TransFlag],[Realtime],[Encrypt],[UserStamp],[TempStamp],[webport],[webport_bianface],[devTypeUse],[Deleted],[IP])
                    VALUES (N'{0}',1,N'1000',{4},1,79,N'{2}',N'{3}',N'{1}',30,30,18250,10000,50000,N'00:00;14:05;16:41',1,1000000000,1,0,0,0,82,6690,1,0,'{6}')
                end", SqlText(channelName), SqlText(sn), SqlText(macZJ.Area), SqlText(macZJ.AreaName), productType, macZJ.DBName, SqlText(ip));
                    DbHelperSQL.ExecuteSql(sql2);
                    #endregion


                    DataTable dt;
                    switch (site)
                    {
                        case "1":
                            sql2 = string.Format("select top 1 [ID],[MachineAlias],[Area],[AreaName],[machine_sn],[CNTTimes],devTypeUse,inout,0 as InSchool,'machines'AS FromTable from [{1}].dbo.Machines where machine_sn='{0}' and Deleted=0 ", SqlText(sn), macZJ.DBName);
                            break;
                        case "2":
                            // For this WebCustom value the query also returns FKZYAddress, which
                            // is copied into the record further down.
                            if (DBUtility.Util.WebCustom == WebCustom.quadarel.ToString())
                            {
                                sql2 = string.Format("select top 1 [ID],[MachineAlias],[Area],[AreaName],[machine_sn],[CNTTimes],devTypeUse,inout,0 as InSchool,'machines'AS FromTable,FKZYAddress from [{1}].dbo.Machines where machine_sn='{0}' and Deleted=0 ", SqlText(sn), macZJ.DBName);
                            }
                            else
                            {
                                sql2 = string.Format(@"select top 1 [ID],[MachineAlias],[Area],[AreaName],[machine_sn],[CNTTimes],devTypeUse,inout,0 as InSchool,'machines'AS FromTable from [{1}].dbo.Machines where machine_sn='{0}' and Deleted=0 ", SqlText(sn), macZJ.DBName);
                            }
                            break;
                        case "3":
                            // Site "3" takes InSchool from the table. The other branches return a
                            // constant 0.
                            sql2 = string.Format("select top 1 [ID],[MachineAlias],[Area],[AreaName],[machine_sn],[CNTTimes],devTypeUse,inout,InSchool,'machines'AS FromTable from [{1}].dbo.Machines where machine_sn='{0}' and Deleted=0 ", SqlText(sn), macZJ.DBName);
                            break;
                        case "4":

                            sql2 = string.Format("select top 1 [ID],[MachineAlias],[Area],[AreaName],[machine_sn],[CNTTimes],devTypeUse,inout,0 as InSchool,'machines'AS FromTable from [{1}].dbo.Machines where machine_sn='{0}' and Deleted=0 ", SqlText(sn), macZJ.DBName);
                            break;

                    }
                    dt = DbHelperSQL.Query(sql2).Tables[0];
                    // If no row comes back, mac stays an empty LTPCache and is still cached below.
                    // A channel that is not found is then not queried again until the entry
                    // expires.
                    if (dt.Rows.Count > 0)
                    {
                        mac = new LTPCache();
                        mac.machine_sn = dt.Rows[0]["machine_sn"].ToString();
                        mac.Area = dt.Rows[0]["Area"].ToString();
                        mac.AreaName = dt.Rows[0]["AreaName"].ToString();
                        mac.MachineAlias = dt.Rows[0]["MachineAlias"].ToString();
                        mac.FromTable = dt.Rows[0]["FromTable"].ToString();
                        mac.devTypeUse = dt.Rows[0]["devTypeUse"].ToString();
                        mac.ID = int.Parse(dt.Rows[0]["ID"].ToString());
                        // The column check is needed because only the site "2" branch for this
                        // WebCustom value selects FKZYAddress. An empty value leaves the field
                        // unset.
                        if (DBUtility.Util.WebCustom == WebCustom.quadarel.ToString() && dt.Columns.Contains("FKZYAddress") && dt.Rows[0]["FKZYAddress"].ToString() != "")
                        {
                            mac.FKZYAddress = int.Parse(dt.Rows[0]["FKZYAddress"].ToString());
                        }
                        // With no stored connection time, the current time is used, formatted to
                        // the minute.
                        if (dt.Rows[0]["CNTTimes"].ToString() == "")
                        {
                            mac.ConnTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        }
                        else
                        {
                            mac.ConnTime = dt.Rows[0]["CNTTimes"].ToString();
                        }

                        // The database name and custom code come from the parent record, not the
                        // channel row. DBNameStr becomes a prefix such as "[DB1].dbo." for
                        // qualifying table names.
                        mac.DBName = macZJ.DBName;
                        if (!string.IsNullOrEmpty(mac.DBName))
                        {
                            mac.DBNameStr = string.Format("[{0}].dbo.", mac.DBName);
                        }
                        mac.CustomCode = macZJ.CustomCode;
                        mac.inout = int.Parse(dt.Rows[0]["inout"].ToString());
                        mac.InSchool = int.Parse(dt.Rows[0]["InSchool"].ToString());
                    }
                    //加入到缓存,有效时间60分钟
                    int time = 60;
                    // The entry lives for 60 minutes from now, with no sliding expiration.
                    DataCache.SetCache(AddYS_Sn, mac, DateTime.Now.AddMinutes(time), TimeSpan.Zero);


                }
                catch
                {
                    // Any failure in the lookup, including SQL or parse errors, is rethrown as a
                    // TimeoutException that names the channel serial. The original exception is
                    // not kept.
                    throw new System.TimeoutException(string.Format("获取设备序列号为{0}的设备异常", sn));
                }
            }
            else
            {
                mac = (LTPCache)sndata;
            }
            return mac;
        }
        /// <summary>
        /// 获取缓存信息
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static LTPCache GetCache(string sn)
        {
            // Finds a device by serial in the shared list cached under Macdata. On a miss it
            // rebuilds the list with Setcache and searches again, returning null when the serial
            // is still unknown.
            string site = cache.GetSiteAndAttendance();
            string MCacheTable = cache.GetDBName();

            LTPCache mac = new LTPCache();
            List<LTPCache> lstMachines = new List<LTPCache>();

            object obj = DataCache.GetCache(Macdata);//机器SN
            lstMachines = (List<LTPCache>)obj;
            if (lstMachines != null && lstMachines.Count > 0)
            {
                // The serial match is exact and case-sensitive through string.Equals, and the
                // first match wins.
                LTPCache data = lstMachines.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();//全部机器
                if (data != null)
                {
                    mac = data;

                }
                else
                {
                    // When the list exists but lacks the serial, it is reloaded and the serial is
                    // recorded in Machines_sn, then the fresh list is searched.
                    Setcache();
                    SaveSn(sn);
                    // If the reloaded cache entry is missing, the older list is searched again, so
                    // mac may end up null.
                    lstMachines = (List<LTPCache>)DataCache.GetCache(Macdata) ?? lstMachines;
                    mac = lstMachines.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();//全部机器
                }
            }
            else
            {
                List<LTPCache> lstcache = new List<LTPCache>();
                // No usable list was cached, so it is built first and then read back from the
                // cache.
                Setcache();

                object obj2 = DataCache.GetCache(Macdata);//机器SN
                lstcache = (List<LTPCache>)obj2;
                LTPCache mac2 = lstcache.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();//全部机器
                if (mac2 != null)
                {
                    mac = mac2;
                }
                else
                {
                    // An unknown serial is logged for later and null is returned to the caller.
                    SaveSn(sn);
                    mac = null;
                }
            }
            return mac;

        }

        /// <summary>
        /// Records a serial in dbo.Machines_sn unless it is already there. Any exception is
        /// swallowed, so logging a serial never fails the caller's lookup.
        /// </summary>
        private static void SaveSn(string sn)
        {
            try
            {
                string sql = $"if not exists(select 8 from dbo.Machines_sn where machine_sn='{SqlText(sn)}') INSERT INTO dbo.Machines_sn ( machine_sn )VALUES ( '{SqlText(sn)}' )";


                DbHelperSQL.ExecuteSql(sql);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal: a'b becomes a''b.
        /// Null is returned as null, which string.Format renders as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds the device list from the database and caches it under Macdata for eight
        /// minutes. Each site's query returns the same column names so a single loop can map every
        /// row, and only device types 113 and 79 are taken from machines.
        /// </summary>
        public static void Setcache()
        {
            string site = cache.GetSiteAndAttendance();
            string tabelname = cache.GetDBName();
            List<LTPCache> lstMachines = new List<LTPCache>();
            string sql = "";
            string sql2 = "";
            DataTable dt2 = null;
            switch (site)
            {
                case "1":
                    sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,'' AS QyNO,
                    m.MachineAlias,m.Id,'' AS PZNO,'machines'AS FromTable,0 as EnableFk
                    FROM  machines  AS m  WHERE m.ID>0  and m.Deleted=0   AND m.devType IN(113,79)  ";
                    break;
                case "2":
                    // Site "2" also appends wmMjDevice rows. Their MachineNumber is cast to text
                    // as machine_sn and FromTable is set to 'wmMjDevice' so callers can tell the
                    // source apart.
                    sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0 AS inout,0 AS InSchool,m.machine_sn,c.QyNO,
                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable,m.EnableFk
                    FROM  machines  AS m left  JOIN cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0   AND m.devType IN(113,79) 
                    UNION ALL
                    SELECT Area_bh AS Area,DeviceName AS AreaName,devType,'' AS devTypeUse ,
                    0 AS inout,0 AS InSchool,cast(MachineNumber as varchar(50)) AS machine_sn,
                    '' AS QyNO,MachineAlias,ID,'' AS PZNO,'wmMjDevice' AS FromTable,EnableFk
                    FROM wmMjDevice WHERE ID>0 ";
                    break;
                case "3":
                    // Sites "3" and "4" read vv_machines across databases, excluding one database
                    // name each. They also load the Enterprise table so each row's database can be
                    // mapped to a customer code.
                    sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,inout,InSchool,m.machine_sn,'' asQyNO,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk
                    from vv_machines m where [db_name] !='S1000'   AND m.devType IN(113,79)  and m.Deleted=0 ";
                    sql2 = "select Code,DBName from dbo.Enterprise";
                    dt2 = DbHelperSQL.Query(sql2).Tables[0];
                    break;
                case "4":
                    sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0  as inout,0  as InSchool,m.machine_sn,'' asQyNO,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk
                    from vv_machines m where [db_name] !='E1000'   AND m.devType IN(113,79)  and m.Deleted=0 ";
                    sql2 = "select Code,DBName from dbo.Enterprise";
                    dt2 = DbHelperSQL.Query(sql2).Tables[0];
                    break;

            }
            DataTable dt = DbHelperSQL.Query(sql).Tables[0];

            DataRow dr = null;
            DataRow[] drs = null;
            if (dt.Rows.Count > 0)
            {
                LTPCache mac = new LTPCache();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dr = dt.Rows[i];
                    mac = new LTPCache();


                    mac.Area = dr["Area"].ToString();
                    mac.AreaName = dr["AreaName"].ToString();
                    if (site.Equals("1"))
                    {
                        // At site "1" the Area column must hold an integer, since it is parsed
                        // into DeptID. A non-numeric value throws and aborts the whole rebuild.
                        mac.DeptID = int.Parse(mac.Area);
                    }
                    mac.devType = int.Parse(dr["devType"].ToString());
                    mac.devTypeUse = dr["devTypeUse"].ToString();
                    // Outside site "2", rows with devTypeUse "5" also get wz from PZNO.
                    if (!site.Equals("2"))
                    {
                        mac.inout = int.Parse(dr["inout"].ToString());
                        if (mac.devTypeUse.Equals("5"))
                        {
                            mac.wz = dr["PZNO"].ToString();
                        }
                    }

                    mac.EnableFk = dr["EnableFk"].ToString();
                    // Every row's inout must parse as an integer. The site "2" query returns a
                    // constant 0 for it.
                    mac.inout = int.Parse(dr["inout"].ToString());
                    mac.machine_sn = dr["machine_sn"].ToString();
                    mac.MachineAlias = dr["MachineAlias"].ToString();
                    mac.PZNO = dr["PZNO"].ToString();
                    mac.ID = int.Parse(dr["ID"].ToString());
                    mac.InSchool = int.Parse(dr["InSchool"].ToString());
                    mac.FromTable = dr["FromTable"].ToString();

                    if (dt2 != null)
                    {
                        // Rows whose db_name has no matching Enterprise entry are skipped, so
                        // devices of unregistered databases never reach the cached list. For the
                        // rest, CustomCode comes from the first match.
                        if (site == "4" || site == "3")
                        {
                            mac.DBName = dr["db_name"].ToString();
                            drs = dt2.Select(string.Format("DBName='{0}'", mac.DBName));
                            if (drs.Length <= 0)
                            {
                                continue;
                            }
                            mac.CustomCode = drs[0]["Code"].ToString();
                        }
                    }
                    else
                    {
                        // Sites without the Enterprise table use the current database name from
                        // cache.GetDBName for every row.
                        mac.DBName = tabelname;
                    }
                    if (!string.IsNullOrEmpty(mac.DBName))
                    {
                        mac.DBNameStr = string.Format("[{0}].dbo.", mac.DBName);
                    }

                    // The list is cached even when empty, so GetCache finds an empty list until
                    // the eight minutes pass and then rebuilds again.
                    lstMachines.Add(mac);
                }
            }
            //基础资料8分钟数据库中拿
            DataCache.SetCache(Macdata, lstMachines, DateTime.Now.AddMinutes(8), TimeSpan.Zero);
        }

        /// <summary>
        /// AI预警类型转换
        /// </summary>
        /// <param name="AlarmType"></param>
        /// <returns></returns>
        private static string AIAlarmType(string AlarmType)
        {
            // Maps an alarm type code to its display name. Both helmet codes map to the same name,
            // and an unrecognised code is returned unchanged.
            string aIlaramName = AlarmType;

            switch (AlarmType)
            {
                //安全帽
                case "ChefHatAlarm":
                    aIlaramName = "安全帽检测预警";
                    break;
                case "SafetyHelmetAlarm":
                    aIlaramName = "安全帽检测预警";
                    break;
                //烟火
                case "ConflagrationAlarm":
                    aIlaramName = "烟火检测预警";
                    break;
                //吸烟
                case "SmokingAlarm":
                    aIlaramName = "吸烟检测预警";
                    break;
                //打电话
                case "TelephoningAlarm":
                    aIlaramName = "打电话检测预警";
                    break;
                //工作服
                case "WorkClothesAlarm":
                    aIlaramName = "工作服检测预警";
                    break;
                //快速人员检测
                case "FastMoving":
                    aIlaramName = "快速移动检测预警";
                    break;
            }
            return aIlaramName;
        }

        /// <summary>
        /// Cache key shared by Setcache, which writes the device list, and GetCache, which reads
        /// it.
        /// </summary>
        private static string Macdata = "AI.YS";

        /// <summary>
        /// AI报警事件保存到数据库
        /// </summary>
        /// <param name="model"></param>
        /// <param name="macZJ"></param>
        /// <param name="rootPath"></param>
        public static void Add(Model.BRINEZA.AramEvertInfo.Root model, LTPCache macZJ, string rootPath)
        {

            // Stores one AI alarm event. The channel record comes from GenMac, using the event's
            // SourceID as the channel ID and SourceName as the alias for a newly created row, with
            // an empty IP.
            DAL.BRINEZA.AIAlarm idal = new DAL.BRINEZA.AIAlarm();


            LTPCache macCach = GenMac(macZJ, model.SourceID.ToString(), model.SourceName, "");
            if (macCach != null)
            {
                string siteType = cache.GetSiteAndAttendance();
                Model.BRINEZA.AIAlarm mo = new Model.BRINEZA.AIAlarm();


                // The department comes from the parent record, while MachineID is the channel
                // row's ID.
                mo.DeptID = macZJ.DeptID;
                mo.MachineID = macCach.ID;
                mo.CheckTime = DBUtility.Util.TicksToDateBySeconds(model.TimeStamp);
                mo.AlarmType = AIAlarmType(model.AlarmType);
                // DataID joins sequence and timestamp, e.g. Seq 12 and TimeStamp 1700000000 give
                // "12_1700000000". It also prefixes the picture file names.
                mo.DataID = string.Format("{0}_{1}", model.Seq, model.TimeStamp);
  
   
                // Picture paths default to empty, and stay empty when no image is supplied or
                // writing it fails.
                mo.AlarmPicture1 = "";
                mo.AlarmPicture2 = "";
                //保存人员照片
                if (model.AlarmPicture.ImageInfoList != null)
                {
                    // The first image is saved when the list has at least one entry with non-empty
                    // Data.
                    if (model.AlarmPicture.ImageInfoList.Count >= 1 &&!string.IsNullOrEmpty(model.AlarmPicture.ImageInfoList[0].Data))
                    {
                        string filename = mo.DataID + "_1.JPEG";
                        string filePath = "", rootPath2 = "";
                        // The folder depends on the site: a DeptID subfolder for "1", a CustomCode
                        // subfolder for "3" and "4", and Resources\AI itself otherwise.
                        if (siteType == "1")
                        {
                            rootPath2 = "\\Resources\\AI\\" + macZJ.DeptID.ToString();
                            filePath = "\\Resources\\AI\\" + macZJ.DeptID.ToString() + "\\" + filename;
                        }
                        else if (siteType == "3" || siteType == "4")
                        {
                            rootPath2 = "\\Resources\\AI\\" + macZJ.CustomCode.ToString();
                            filePath = "\\Resources\\AI\\" + macZJ.CustomCode.ToString() + "\\" + filename;
                        }
                        else
                        {
                            rootPath2 = "\\Resources\\AI";
                            filePath = "\\Resources\\AI\\" + filename;
                        }
                        // The disk path is rootPath plus the relative path, while rootPath2
                        // becomes the full folder passed to the image writer.
                        string savepath = rootPath + filePath;
                        rootPath2 = rootPath + rootPath2;

                        // A null result from Base64StringToImage is treated as failure, leaving
                        // AlarmPicture1 empty.
                        if (DBUtility.Util.Base64StringToImage(model.AlarmPicture.ImageInfoList[0].Data, rootPath2, savepath) != null)
                        {
                            // The stored path is relative with forward slashes, e.g.
                            // "/Resources/AI/5/12_1700000000_1.JPEG" for department 5.
                            mo.AlarmPicture1 = filePath.Replace("\\", "/");
                        }
                    }

                    // The second image is saved only when the list has exactly two entries, so
                    // with three or more only the first picture is kept.
                    if (model.AlarmPicture.ImageInfoList.Count == 2 && !string.IsNullOrEmpty(model.AlarmPicture.ImageInfoList[1].Data))
                    {
                        string filename = mo.DataID + "_2.JPEG";
                        string filePath = "", rootPath2 = "";
                        if (siteType == "1")
                        {
                            rootPath2 = "\\Resources\\AI\\" + macZJ.DeptID.ToString();
                            filePath = "\\Resources\\AI\\" + macZJ.DeptID.ToString() + "\\" + filename;
                        }
                        else if (siteType == "3" || siteType == "4")
                        {
                            rootPath2 = "\\Resources\\AI\\" + macZJ.CustomCode.ToString();
                            filePath = "\\Resources\\AI\\" + macZJ.CustomCode.ToString() + "\\" + filename;
                        }
                        else
                        {
                            filePath = "\\Resources\\AI\\" + filename;
                            rootPath2 = "\\Resources\\AI";
                        }
                        string savepath = rootPath + filePath;
                        rootPath2 = rootPath + rootPath2;

                        if (DBUtility.Util.Base64StringToImage(model.AlarmPicture.ImageInfoList[1].Data, rootPath2, savepath) != null)
                        {
                            mo.AlarmPicture2 = filePath.Replace("\\", "/");
                        }
                    }
                }

                // The row is written through the DAL into the parent's database, using the
                // "[name].dbo." prefix from macZJ.
                idal.Add(mo, macZJ, macZJ.DBNameStr);


            }
        }

    }
}
