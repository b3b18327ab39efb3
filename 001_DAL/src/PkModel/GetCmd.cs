/*
 * Reads pending vehicle-access commands from the tb_iocar_cmd table and writes their processing
 * results back. The main constructor checks DBUtility.Util.SiteAndAttendance and the device record
 * it is given, then loads up to ten unprocessed rows (OperSing=0) into dtCommand, oldest ID first.
 * The key for the lookup is the camera, the park, or the park and lane. The static Updata variants
 * later mark those rows by ID, optionally setting HasAdd as well. The UpdataHasAdd overloads reset
 * HasAdd for one machine's rows, either for all of them or only for listed plates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Model;
namespace DAL.PkModel
{
    /// <summary>
    /// 数据访问类:tb_iocar_cmd
    /// </summary>
    public class GetCmd 
    {
        /// <summary>
        /// Device record whose camera, park, lane, DeptID and database name drive the query in the
        /// main constructor.
        /// </summary>
        Model.ElveDor.tb_iocar_dev LTPCacheInfo=null;
        public int count=0;
        string SiteAndAttendance =DBUtility.Util.SiteAndAttendance;
        /// <summary>
        /// Row cap substituted into every SELECT's TOP clause.
        /// </summary>
        int TOPcount = 10;////每次获取最多10个指令
        /// <summary>
        /// Database prefix used to qualify table names; the string constructor sets it directly and
        /// the instance Updata uses it outside mode "1".
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Holds the command rows loaded by the main constructor; it stays an empty table when no
        /// query runs.
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// CmdType only matters in modes "2", "3" and "4": 0 selects by camera, 1 by park, and 2 by
        /// park and lane.
        /// </summary>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo,int CmdType)
        {
            LTPCacheInfo = _LTPCacheInfo;
            // In mode "1", cam_id must parse as an integer or int.Parse throws before any query
            // runs.
            if (SiteAndAttendance == "1") {//classic
                DBName = _LTPCacheInfo.DBName;
                // The query runs only when GetCacheHasCommad reports that commands are waiting;
                // otherwise dtCommand is reset to an empty table.
                if (DAL.ElveDor.Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {        
                    // {0} becomes DBName plus a dot, so "ParkA" gives ParkA.dbo.tb_iocar_cmd and
                    // "" gives dbo.tb_iocar_cmd; {2} becomes TOPcount, and the camera value
                    // travels as @cam_id.
                    string commanstr=string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=1 AND mc.deleted=0  and mc.cam_id=@cam_id  and mp.OperSing=0
                order by  mp.ID", (DBName=="" ? "" : DBName+"."),_LTPCacheInfo.cam_id,TOPcount, LTPCacheInfo.DeptID);//根据相机ID获取指令
                    // A null cam_id is sent as DBNull, so the comparison matches no rows instead
                    // of failing.
                    dtCommand = DBUtility.DbHelperSQL.Query(commanstr, new SqlParameter("@cam_id", (object)_LTPCacheInfo.cam_id ?? DBNull.Value)).Tables[0];
                }
                else { dtCommand = new DataTable(); }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;
                // In these modes the waiting-command check is made with id 0, not with a camera
                // id.
                if (DAL.ElveDor.Mac.GetCacheHasCommad(SiteAndAttendance, 0, DBName))
                {
                    string commanstr = "";
                    SqlParameter[] cmdParams = new SqlParameter[0];
                    if (CmdType == 0)
                    {
                        // Selects by camera through tb_iocar_dev and takes the token from the
                        // park's ParkType category column M3, using '' when it is null.
                        commanstr = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.cam_id=@cam_id  and mp.OperSing=0
                    order by  mp.ID", (DBName == "" ? "" : DBName + "."), _LTPCacheInfo.cam_id, TOPcount);//根据相机ID获取指令
                        cmdParams = new SqlParameter[] { new SqlParameter("@cam_id", (object)_LTPCacheInfo.cam_id ?? DBNull.Value) };
                    }
                    else if (CmdType == 1)//ParkCode
                    {
                        // Selects by park only; there is no join to tb_iocar_dev, so cam_id is
                        // returned as an empty string.
                        commanstr = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id=@park_id  and mp.OperSing=0
                    order by  mp.ID", (DBName == "" ? "" : DBName + "."), _LTPCacheInfo.park_id, TOPcount);//根据车场ID获取指令
                        cmdParams = new SqlParameter[] { new SqlParameter("@park_id", (object)_LTPCacheInfo.park_id ?? DBNull.Value) };
                    }
                    else if (CmdType == 2)////上传图片
                    {
                        // Here {1} is TOPcount. Both category joins are INNER, so a command whose
                        // park or lane has no ParkType or ParkLane entry is skipped.
                        commanstr = string.Format(@"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE F.deleted=0  and mp.park_id=@park_id  and mc.lane_id=@lane_id AND  mp.OperSing=0
                        order by  mp.ID", (DBName == "" ? "" : DBName + "."), TOPcount, 
                        _LTPCacheInfo.park_id, _LTPCacheInfo.lane_id);//根据车场和通道获取指令,
                        cmdParams = new SqlParameter[] {
                            new SqlParameter("@park_id", (object)_LTPCacheInfo.park_id ?? DBNull.Value),
                            new SqlParameter("@lane_id", (object)_LTPCacheInfo.lane_id ?? DBNull.Value) };
                    }
                    dtCommand = DBUtility.DbHelperSQL.Query(commanstr, cmdParams).Tables[0];
                }
                else { dtCommand = new DataTable(); }
            }
            else {
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// Creates an instance for issuing updates against the given database prefix only;
        /// dtCommand stays empty.
        /// </summary>
        public GetCmd(string dbNameStr)
        {
            DBName = dbNameStr;
        }

        /// <summary>
        /// Sets OperSing, remark and OperTime on one command row. A null message becomes an empty
        /// remark, and single quotes are removed from the remark. comid is trimmed before it is
        /// bound.
        /// </summary>
        public int Updata(int newOperSing, string comid, string mge)
        {
            if (mge == null) { mge = ""; }
            string commanstr = "";
            if (SiteAndAttendance.Equals("1"))
            {
                // In mode "1" the table is always dbo.tb_iocar_cmd, whatever DBName holds.
                commanstr = string.Format(@"UPDATE  dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}' WHERE  ID=@comid",
                newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                // DBName is placed directly before the table name, so any separator must already
                // be part of it.
                commanstr = string.Format(@"UPDATE  {4}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}' WHERE  ID=@comid",
                newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid,DBName);
            }
            return DBUtility.DbHelperSQL.ExecuteSql(commanstr,
                new SqlParameter("@remark", mge.Replace("'", "")),
                new SqlParameter("@comid", (object)(comid == null ? null : comid.Trim()) ?? DBNull.Value));
        }
        private static string AddListParameters(string values, string prefix, List<SqlParameter> parms)
        {
            string[] items = values.Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                names[i] = "@" + prefix + i;
                parms.Add(new SqlParameter(names[i], items[i].Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }
        /// <summary>
        /// Static form of the status update. It accepts one ID or a comma-separated list and
        /// returns 0 on any exception, including a null comid.
        /// </summary>
        public static int Updata(int newOperSing,string comid,string mge,string DBName)
         {
            try
             {
            string commanstr = "";
            if (mge == null) { mge = ""; }
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@remark", mge.Replace("'", "")));
            // A comma at index 0 or none at all takes the single-ID branch. That branch still
            // binds through AddListParameters, so the result is ID=@comid0.
            if (comid.IndexOf(',') > 0)
            {
                commanstr = string.Format(@"UPDATE  {4}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}' WHERE  ID in({3}) ",
            newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), AddListParameters(comid, "comid", parms),DBName);
            }
            else
            {
                commanstr = string.Format(@"UPDATE  {4}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}' WHERE  ID={3}",
                    newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), AddListParameters(comid, "comid", parms),DBName);
            }
            return DBUtility.DbHelperSQL.ExecuteSql(commanstr, parms.ToArray());
             }
             catch (Exception ex) { return 0; }
         }
        /// <summary>
        /// Same as the static Updata, but it also sets HasAdd to 1 when newOperSing is 1 and to 0
        /// otherwise. "dbo." follows the DBName prefix here.
        /// </summary>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string commanstr = "";
                if (mge == null) { mge = ""; }
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                if (comid.IndexOf(',') > 0)
                {
                    commanstr = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}',HasAdd={5} WHERE  ID in({3}) ",
                newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), AddListParameters(comid, "comid", parms), DBName, newOperSing==1?1:0);
                }
                else
                {
                    commanstr = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{2}',HasAdd={5}  WHERE  ID={3}",
                        newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), AddListParameters(comid, "comid", parms), DBName, newOperSing == 1 ? 1 : 0);
                }
                return DBUtility.DbHelperSQL.ExecuteSql(commanstr, parms.ToArray());
            }
            catch (Exception ex) { return 0; }
        }
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            try
            {
                 
                List<SqlParameter> parms = new List<SqlParameter>();
                string commanstr = string.Format(@"UPDATE  {0}tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ",
               DBName,0,MachineID, AddListParameters(Chepai, "chepai", parms));
                return DBUtility.DbHelperSQL.ExecuteSql(commanstr, parms.ToArray());
            }
            catch (Exception ex) { return 0; }
        }
        /// <summary>
        /// Resets HasAdd to 0 on every row of the given machine. Any exception gives 0.
        /// </summary>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {

                string commanstr = string.Format(@"UPDATE  {0}tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ",
               DBName, 0, MachineID);
                return DBUtility.DbHelperSQL.ExecuteSql(commanstr);
            }
            catch (Exception ex) { return 0; }
        }
    }
}
