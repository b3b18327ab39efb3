/*
 * Links face-lock devices to the database and to the lock platform's HTTP interface. GetCache and
 * Setcache keep a five-minute cached list of lock machines, read by site-dependent SQL.
 * BackMachine uses that list to find the database of each device that pushes a message and records
 * the message there. The static request methods call the platform with a bearer token that
 * GetToken fetches and caches per serial number until the server's expiry. Each request method
 * runs the same steps: reuse or fetch the token, prefix it with "Bearer ", send the body, and
 * deserialize the reply. On a false result it fills msg and returns an empty object.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BLL.FaceLock
{
    public class Locks
    {
        /// <summary>
        /// Cache key under which Setcache stores the List&lt;Model.LTPCache&gt; and GetCache reads
        /// it back, so both must keep using this same key.
        /// </summary>
        static string Macdata = "Face_Locks";
        /// <summary>
        /// Returns the cached machine record whose machine_sn equals sn, or null. A miss on a
        /// non-empty list forces a rebuild, so a device added to the database within the last five
        /// minutes is still found. An empty or expired cache is rebuilt before the first lookup. In
        /// the non-empty branch SaveSn runs after every rebuild, even when the serial then turns
        /// up. In the empty branch SaveSn runs only when the serial is still missing.
        /// </summary>
        public static Model.LTPCache GetCache(string sn)
        {
            string str_site = DAL.cache.GetSiteAndAttendance();
            string str_dbname = DAL.cache.GetDBName();

            List<Model.LTPCache> cache_this = new List<Model.LTPCache>();

            // A null or empty result sends control to the rebuild branch below.
            cache_this = (List<Model.LTPCache>)LTP.Common.DataCache.GetCache(Macdata);
            if (cache_this != null && cache_this.Count > 0)
            {
                // machine_sn on cached records comes from ToString in Setcache, so it is never
                // null here. string.Equals is an ordinal, case-sensitive compare, so "AB12" and
                // "ab12" are different devices.
                Model.LTPCache model = cache_this.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                if (model != null) return model;
                else
                {
                    Setcache();
                    SaveSn(sn);
                    // Re-read after Setcache replaced the cached list; FirstOrDefault gives null
                    // if the rebuilt list still lacks sn.
                    cache_this = (List<Model.LTPCache>)LTP.Common.DataCache.GetCache(Macdata);
                    return cache_this.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                }
            }
            else
            {
                List<Model.LTPCache> cache_new = new List<Model.LTPCache>();
                // Nothing usable was cached, so the list is built first and then searched once.
                Setcache();
                cache_new = (List<Model.LTPCache>)LTP.Common.DataCache.GetCache(Macdata);
                Model.LTPCache bak_model = cache_new.Where(c => c.machine_sn.Equals(sn)).FirstOrDefault();
                if (bak_model != null) return bak_model;
                else
                {
                    // The serial is unknown even to a fresh query, so it is recorded in
                    // Machines_sn and the caller gets null; BackMachine treats that null as a
                    // missing device.
                    SaveSn(sn);
                    return null;
                }
            }
        }
        /// <summary>
        /// Records an unrecognised serial in dbo.Machines_sn once: the NOT EXISTS guard makes
        /// repeated calls for the same serial insert nothing more. Any database error is swallowed,
        /// so GetCache still returns its result. A null sn is stored as an empty string.
        /// </summary>
        static void SaveSn(string sn)
        {
            try
            {
                string sql = "if not exists(select 8 from dbo.Machines_sn where machine_sn=@sn) INSERT INTO dbo.Machines_sn ( machine_sn )VALUES ( @sn )";
                DBUtility.DbHelperSQL.ExecuteSql(sql, new System.Data.SqlClient.SqlParameter("@sn", (object)sn ?? ""));
            }
            catch (Exception es)
            {
            }
        }
        /// <summary>
        /// Rebuilds the whole machine list from the database and stores it under Macdata, replacing
        /// whatever was cached. The query depends on the site value, and the Enterprise table is
        /// loaded only for multi-database sites. Each row becomes one LTPCache, and its DBName
        /// tells BackMachine where to write that device's messages.
        /// </summary>
        public static void Setcache()
        {
            string str_site = DAL.cache.GetSiteAndAttendance();
            string str_dbname = DAL.cache.GetDBName();

            List<Model.LTPCache> cache_this = new List<Model.LTPCache>();
            //获取机器信息
            string sql = "";
            string sql_db = "";
            System.Data.DataTable dt_dbname = null;
            // The site value from DAL.cache.GetSiteAndAttendance picks the query. "1" reads device
            // type 94 from machines. "2" does the same joined to cyQiYu and appends wmMjDevice
            // rows, whose FromTable is 'wmMjDevice' and whose MachineNumber serves as machine_sn.
            // "3" and "4" read the view vv_machines across databases, each excluding one db_name.
            switch (str_site)
            {
                case "1":
                    sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,'' AS QyNO,
                    m.MachineAlias,m.Id,'' AS PZNO,'machines'AS FromTable,0 as EnableFk
                    FROM  machines  AS m  WHERE m.ID>0  and m.Deleted=0   AND m.devType =94  ";
                    break;
                case "2":
                    sql = @"SELECT  m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0 AS inout,0 AS InSchool,m.machine_sn,c.QyNO,
                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable,m.EnableFk
                    FROM  machines  AS m left  JOIN cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0   AND m.devType =94 
                    UNION ALL
                    SELECT Area_bh AS Area,DeviceName AS AreaName,devType,'' AS devTypeUse ,
                    0 AS inout,0 AS InSchool,cast(MachineNumber as varchar(50)) AS machine_sn,
                    '' AS QyNO,MachineAlias,ID,'' AS PZNO,'wmMjDevice' AS FromTable,EnableFk
                    FROM wmMjDevice WHERE ID>0 ";
                    break;

                case "3":
                    sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,inout,InSchool,m.machine_sn,'' asQyNO,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk
                    from vv_machines m where [db_name] !='S1000' AND m.devType =94   and m.Deleted=0 ";
                    // Code and DBName pairs let the loop below give each view row its CustomCode;
                    // dt_dbname stays null on every other site.
                    sql_db = "select Code,DBName from dbo.Enterprise";
                    dt_dbname = DBUtility.DbHelperSQL.Query(sql_db).Tables[0];
                    break;
                case "4":
                    sql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,0  as inout,0  as InSchool,m.machine_sn,'' asQyNO,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk
                    from vv_machines m where [db_name] !='E1000' AND m.devType=94   and m.Deleted=0 ";
                    sql_db = "select Code,DBName from dbo.Enterprise";
                    dt_dbname = DBUtility.DbHelperSQL.Query(sql_db).Tables[0];
                    break;
                default:
                    break;
            }
            // Every row must give numeric text for devType, inout, ID and InSchool, and for Area
            // on site "1", because int.Parse throws otherwise. The rebuild then fails before
            // SetCache runs.
            System.Data.DataTable dt_this = DBUtility.DbHelperSQL.Query(sql).Tables[0];
            System.Data.DataRow dr = null;
            System.Data.DataRow[] dr2 = null;
            if (dt_this.Rows.Count > 0)
            {
                Model.LTPCache model = new Model.LTPCache();

                for (int i = 0; i < dt_this.Rows.Count; i++)
                {
                    dr = dt_this.Rows[i];
                    model = new Model.LTPCache();
                    model.Area = dr["Area"].ToString();
                    model.AreaName = dr["AreaName"].ToString();
                    // Only site "1" derives DeptID, by parsing Area; an Area of "12" gives DeptID
                    // 12.
                    if (str_site.Equals("1")) model.DeptID = int.Parse(model.Area);
                    model.devType = int.Parse(dr["devType"].ToString());
                    model.devTypeUse = dr["devTypeUse"].ToString();
                    // On sites other than "2", wz is taken from PZNO only for devTypeUse "5"; site
                    // "2" supplies inout as 0 in its query, and inout is read again below for all
                    // sites.
                    if (!str_site.Equals("2"))
                    {
                        model.inout = int.Parse(dr["inout"].ToString());
                        if (model.devTypeUse.Equals("5")) model.wz = dr["PZNO"].ToString();
                    }
                    model.EnableFk = dr["EnableFk"].ToString();
                    model.inout = int.Parse(dr["inout"].ToString());
                    model.machine_sn = dr["machine_sn"].ToString();
                    model.MachineAlias = dr["MachineAlias"].ToString();
                    model.PZNO = dr["PZNO"].ToString();
                    model.ID = int.Parse(dr["ID"].ToString());
                    model.InSchool = int.Parse(dr["InSchool"].ToString());
                    model.FromTable = dr["FromTable"].ToString();
                    //不同的平台读取不同的数据库
                    if (dt_dbname != null)
                    {
                        if (str_site == "4" || str_site == "3")
                        {
                            model.DBName = dr["db_name"].ToString();
                            // Finds the Enterprise row for this record's database. A record whose
                            // db_name has no Enterprise entry is dropped from the list entirely,
                            // so GetCache can never find its serial.
                            dr2 = dt_dbname.Select(string.Format("DBName='{0}'", model.DBName));
                            if (dr2.Length <= 0) continue;

                            model.CustomCode = dr2[0]["Code"].ToString();
                        }
                        else
                        {
                            // This branch is reached only when the Enterprise table is loaded on
                            // another site, which the switch above never does; it uses the
                            // configured database name like the branch below.
                            model.DBName = str_dbname;
                        }
                    }
                    else
                    {
                        model.DBName = str_dbname;
                    }
                    // DBNameStr is a prefix for qualifying table names: DBName "X01" gives
                    // "[X01].dbo.". It stays unset when DBName is empty.
                    if (!string.IsNullOrEmpty(model.DBName)) model.DBNameStr = string.Format("[{0}].dbo.", model.DBName);
                    cache_this.Add(model);

                }
            }
            // Absolute expiry five minutes from now, after which GetCache rebuilds on its next
            // call. An empty list is cached as well, and GetCache treats it like a miss and
            // rebuilds again.
            LTP.Common.DataCache.SetCache(Macdata, (object)cache_this, DateTime.Now.AddMinutes(5));

        }
        /// <summary>
        /// Maps a pushed message type code to the display name stored with it by BackMachine. Codes
        /// not in the switch fall back to their decimal text, so 0x0702 yields "1794".
        /// </summary>
        public string msgTypeName(int msgType)
        {
            string msgTypeName = msgType.ToString();
            switch (msgType)
            {
                case 0X0701:
                    msgTypeName = "NB通用属性信息";
                    break;
                case 0X0711:
                    msgTypeName = "开门记录信息";
                    break;
                case 0X15145:
                    msgTypeName = "低电量报警信息";
                    break;
                case 0X0707:
                    msgTypeName = "唤醒状态信息";
                    break;
                case 0X870A:
                    msgTypeName = "添加钥匙响应";
                    break;
                case 0X871C:
                    msgTypeName = "删除钥匙响应";
                    break;
                case 0X8710:
                    msgTypeName = "启停钥匙响应";
                    break;
                case 0X8714:
                    msgTypeName = "设置属性响应";
                    break;
                case 0X8712:
                    msgTypeName = "远程执行响应";
                    break;
                case 0X8910:
                    msgTypeName = "通用增改钥匙响应";
                    break;
                case 0X03E8:
                    msgTypeName = "推送包数";
                    break;
                case 0X8716:
                    msgTypeName = "批量修改锁租期";
                    break;
                default:
                    break;
            }
            return msgTypeName;
        }
        /// <summary>
        /// Stores one pushed device message and returns an error text, which is empty on success.
        /// The device is found by deviceCode through GetCache, and its DBName chooses the target
        /// database on every site but "1". The insert and the power update share one try block, so
        /// a failed insert skips the update. Errors are logged and returned, never thrown.
        /// </summary>
        public string BackMachine(Model.FaceLock.MachineBack mb, string JSON)
        {
            var msgName = msgTypeName(mb.msgType);
            Model.FaceLock.Centent t = mb.content;
            string errmsg = "";
            Model.LTPCache Cache = GetCache(mb.deviceCode);
            // A null record means the serial is unknown even after a rebuild. Nothing is written,
            // and "设备不存在" is logged and returned.
            if (Cache != null)
            {
                try
                {
                    string dbname = Cache.DBName;
                    string site = DAL.cache.GetSiteAndAttendance();
                    string sql = "";
                    string sql1 = "";
                    // Site "1" writes to the connection's default database. Other sites qualify
                    // the table with the cached DBName, so "X01" targets [X01].dbo.BackMachine.
                    switch (site)
                    {
                        case "1":
                            // NOT EXISTS on MsgId plus DeviceCode makes a resent message with the
                            // same id a no-op, so repeated pushes leave one row.
                            sql = @"if NOT EXISTS (SELECT * FROM BackMachine WHERE MsgId=@MsgId AND DeviceCode=@DeviceCode) 
INSERT INTO BackMachine(MsyTypeID,MsyTypeName,DeviceCode,CreateTime,Content,MsgId) VALUES(@MsyTypeID,@MsyTypeName,@DeviceCode,@CreateTime,@Content,@MsgId)";
                            break;
                        default:
                            sql = string.Format(@"if NOT EXISTS (SELECT * FROM [{0}].dbo.BackMachine WHERE MsgId=@MsgId AND DeviceCode=@DeviceCode) 
INSERT INTO [{0}].dbo.BackMachine(MsyTypeID,MsyTypeName,DeviceCode,CreateTime,Content,MsgId) VALUES(@MsyTypeID,@MsyTypeName,@DeviceCode,@CreateTime,@Content,@MsgId)",
                                dbname);
                            break;
                    }
                    // Null deviceCode and createTime are sent as empty strings and a null msgid as
                    // DBNull; JSON goes into Content unchanged.
                    System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                    {
                        new System.Data.SqlClient.SqlParameter("@MsyTypeID", (object)mb.msgType),
                        new System.Data.SqlClient.SqlParameter("@MsyTypeName", (object)msgName ?? ""),
                        new System.Data.SqlClient.SqlParameter("@DeviceCode", (object)mb.deviceCode ?? ""),
                        new System.Data.SqlClient.SqlParameter("@CreateTime", (object)mb.createTime ?? ""),
                        new System.Data.SqlClient.SqlParameter("@Content", (object)JSON ?? ""),
                        new System.Data.SqlClient.SqlParameter("@MsgId", (object)mb.msgid ?? DBNull.Value)
                    };
                    DBUtility.DbHelperSQL.ExecuteSql(sql, parameters);
                    // Only message type 0x0701 updates Power. The row updated is the non-deleted
                    // machine whose serial equals content.device_id, taken from the message body
                    // rather than from deviceCode.
                    if (mb.msgType == 0X0701)
                    {
                        int power = t.power;
                        string device_id = t.device_id;
                        switch (site)
                        {
                            case "1":
                                sql1 = "UPDATE Machines set Power=@Power,ModifyTime=getdate() where Deleted=0 AND machine_sn=@machine_sn\r\n";
                                break;
                            default:
                                sql1 = string.Format("UPDATE [{0}].dbo.Machines set Power=@Power,ModifyTime=getdate() where Deleted=0 AND machine_sn=@machine_sn", dbname);
                                break;
                        }
                        DBUtility.DbHelperSQL.ExecuteSql(sql1,
                            new System.Data.SqlClient.SqlParameter("@Power", (object)power),
                            new System.Data.SqlClient.SqlParameter("@machine_sn", (object)device_id ?? ""));
                    }
                }
                catch (Exception ex)
                {
                    // Any database error in the insert or the update ends here, and its text is
                    // both logged and returned to the caller.
                    errmsg = ex.Message;
                    LogManage.WriteLog11("人脸锁-设备推送信息", ex.Message);
                }
            }
            else
            {
                errmsg = "设备不存在";
                LogManage.WriteLog11("人脸锁-设备推送信息", "设备：" + mb.deviceCode + "不存在");
            }
            return errmsg;
        }
        /// <summary>
        /// Converts a Unix timestamp in seconds to local time by adding it to 1970-01-01 passed
        /// through ToLocalTime, so 86400 gives one day after that start. Seconds become
        /// 100-nanosecond ticks by multiplying by 10,000,000 in long arithmetic, which keeps large
        /// stamps from overflowing int.
        /// </summary>
        DateTime GetDateTime(int timeStamp)
        {
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));//当地时区
            long lTime = ((long)timeStamp * 10000000);
            TimeSpan toNow = new TimeSpan(lTime);
            var time = dateTimeStart.Add(toNow);
            if (string.IsNullOrEmpty(time.ToString()))
            {
                time = DateTime.Now;
            }
            return time;
        }
        #region 对外接口
        //绑定锁
        public static Model.FaceLock.BindLock BindLock(string sn, string ip, string deptid,string BASICTOKEN, ref string msg)
        {
            // Binds lock sn to department deptid by PUTting {"deptId":...} to the BindLock URL on
            // host ip. The bearer token is cached per serial under "FaceLock_Token_" + sn, and on
            // a miss GetToken fetches and caches it using BASICTOKEN. A false result sets msg and
            // returns an empty BindLock, and any exception sets msg and is rethrown. Unlike the
            // other request methods it returns the whole reply, not its data.
            try
            {
                string ermsg = "";
                string Token = "";

                Model.FaceLock.BindLock returndata = new Model.FaceLock.BindLock();
                // The key includes the serial, so locks on the same host each fetch and cache
                // their own token.
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                // The cache holds the raw access_token, so the "Bearer " prefix must be added here
                // on every call and never before caching.
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.BindLock(ip, sn);
                string JSON = "{\"deptId\":\"" + deptid + "\"}";
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, JSON, "PUT", Token, "application/json");
                // The reply must be JSON: invalid text makes DeserializeObject throw, and an empty
                // body gives null, so result.result throws; both end in the catch block.
                Model.FaceLock.BindLock result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.BindLock>(param);
                if (result.result)
                {
                    return result;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        // A reply with code 500 and a blank msg leaves msg as "500:未知错误 需联系设备端".
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // Every failure, whatever its type, reaches the caller as TimeoutException, while
                // the original text is left in msg.
                throw new TimeoutException(string.Format("绑定锁异常", ex.Message));
            }

        }

        /// <summary>
        /// Registers a key on lock sn by POSTing the serialized RegBody to the Keys URL. Token
        /// reuse, reply checking and exception wrapping match BindLock. Returns the reply's data,
        /// or an empty RegData with msg set when result is false.
        /// </summary>
        public static Model.FaceLock.RegData RegKey(string sn, string ip, Model.FaceLock.RegBody body, string BASICTOKEN, ref string msg)
        {
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.Keys(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("注册锁异常", ex.Message));
            }

        }
        //修改授权信息
        public static Model.FaceLock.RegData UpdKey(string sn, string ip, Model.FaceLock.UpdBody body, string BASICTOKEN, ref string msg)
        {
            // PUTs the serialized UpdBody to the same Keys URL that RegKey posts to; only the HTTP
            // method tells the two requests apart. Returns the reply's data, or an empty RegData
            // with msg set.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.Keys(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "PUT", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("更新锁异常", ex.Message));
            }

        }
        // 修改授权租期
        public static Model.FaceLock.RegData UpdZq(string sn, string ip, Model.FaceLock.UpdZqBody body, string BASICTOKEN, ref string msg)
        {
            // POSTs the serialized UpdZqBody to the UpdZq URL, with the same token, reply and
            // exception flow as RegKey.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.UpdZq(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("更新租期异常", ex.Message));
            }

        }
        //删除钥匙
        public static Model.FaceLock.RegData DelKey(string sn, string ip, Model.FaceLock.Delquery body, string BASICTOKEN, ref string msg)
        {
            // Sends an HTTP DELETE with no body and no content type. The filter travels in the
            // query string, built from the public properties of the Delquery object.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.Keys(ip, sn) + "?";
                Type t = body.GetType();
                System.Reflection.PropertyInfo[] pi = t.GetProperties();
                // Each property whose text is neither empty nor "0" adds name=value&, so a numeric
                // zero counts as unset. Properties A="k1", B=0 and C=7 give "?A=k1&C=7" once the
                // last & is removed. Values are appended as their plain text with no URL encoding.
                foreach (System.Reflection.PropertyInfo p in pi)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(p.GetValue(body))) && Convert.ToString(p.GetValue(body)) != "0")
                    {
                        url = url + p.Name + "=" + p.GetValue(body) + "&";
                    }
                }
                // Removes the trailing &. If no property qualified there is no &, LastIndexOf
                // returns -1 and Remove throws, so the call ends in the TimeoutException path.
                url = url.Remove(url.LastIndexOf("&"), 1);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, "", "DELETE", Token, "");
                // The reply is read as RegRoot like the other key calls, so a successful delete
                // returns its data.
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("删除钥匙异常", ex.Message));
            }

        }

        //挂失授权
        public static Model.FaceLock.RegData RemUnLock(string sn, string ip, Model.FaceLock.RemUnLockBody body, string BASICTOKEN, ref string msg)
        {
            // POSTs the serialized RemUnLockBody to the RemUnLock URL with the shared token flow
            // and returns the reply's data. Its exception text is the same as UpdKey's, so the
            // wrapped exception alone does not tell the two calls apart.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.RemUnLock(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("更新锁异常", ex.Message));
            }

        }
        //启停钥匙
        public static Model.FaceLock.RegData StartStop(string sn, string ip, Model.FaceLock.StartStopBody body, string BASICTOKEN, ref string msg)
        {
            // POSTs the serialized StartStopBody to the StartStop URL. Token reuse, reply checking
            // and exception wrapping are the same as RegKey.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.StartStop(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("启停钥匙异常", ex.Message));
            }
        }
        //属性设置
        public static Model.FaceLock.RegData Attribute(string sn, string ip, Model.FaceLock.Attribute body, string BASICTOKEN, ref string msg)
        {
            // POSTs the serialized Attribute settings to the Attribute URL and returns the reply's
            // RegData, following RegKey's token and error flow.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.RegData returndata = new Model.FaceLock.RegData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.Attribute(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.RegRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.RegRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("属性设置异常", ex.Message));
            }
        }
        //动态密码
        public static Model.FaceLock.QdsData QdsPassword(string sn, string ip, Model.FaceLock.QdsPassword body, string BASICTOKEN, ref string msg)
        {
            // POSTs the QdsPassword request to the GetdyPassWord URL. The reply is read as
            // QdsRoot, so success returns its QdsData, and a false result returns an empty QdsData
            // with msg set.
            try
            {
                string ermsg = "";
                string Token = "";
                Model.FaceLock.QdsData returndata = new Model.FaceLock.QdsData();
                var CacheKey = "FaceLock_Token_" + sn;
                var cache =  LTP.Common.DataCache.GetCache(CacheKey);
                if (cache == null)
                {
                    GetToken(CacheKey, ip, BASICTOKEN, ref ermsg, ref Token);
                    if (!string.IsNullOrWhiteSpace(ermsg))
                    {
                        msg = ermsg;
                        return returndata;
                    }
                }
                else
                {
                    Token = cache.ToString();
                }
                Token = "Bearer " + Token;
                string url = Model.FaceLock.Url.GetdyPassWord(ip, sn);
                //创建请求
                string param = DBUtility.Util.HttpRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(body), "POST", Token, "application/json");
                Model.FaceLock.QdsRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.QdsRoot>(param);
                if (result.result)
                {
                    return result.data;
                }
                else
                {
                    msg = result.msg;
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = result.code + ":未知错误 需联系设备端";
                    }
                    return returndata;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                throw new TimeoutException(string.Format("获取动态密码异常", ex.Message));
            }

        }
        #endregion

        /// <summary>
        /// Fetches an access token from the platform at ip with an empty POST, passing BASICTOKEN
        /// where the other calls pass the bearer token. The raw access_token is returned through
        /// Token. It is cached under CacheKey for expires_in seconds, so 7200 keeps it for two
        /// hours. On any failure ermsg is filled and a TimeoutException naming CacheKey is thrown,
        /// so callers never go on without a token.
        /// </summary>
        public static void GetToken(string CacheKey, string ip, string BASICTOKEN, ref string ermsg, ref string Token)
        {
            try
            {
                //创建请求
                string url = Model.FaceLock.Url.GetToken(ip);
                string param = DBUtility.Util.HttpRequest(url, "", "POST", BASICTOKEN, "");
                Model.FaceLock.GetToken result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.FaceLock.GetToken>(param);
                Token = result.access_token;
                // The expiry comes from the server's reply, so a token is reused only as long as
                // the platform says it is valid.
                LTP.Common.DataCache.SetCache(CacheKey, Token, DateTime.Now.AddSeconds(result.expires_in));
            }
            catch (Exception ex)
            {
                ermsg = ex.Message;
                throw new TimeoutException(string.Format("获取{0}token异常：" + ermsg, CacheKey));
            }
        }
    }
}
