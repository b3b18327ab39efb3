/*
 * Loads the pending command rows for one device from tb_iocar_cmd, then turns one command into the
 * JSON string the device receives, and writes the command's outcome back to the database. The
 * constructor fills dtCommand once, either through a cache gate or after deleting some command
 * numbers, depending on SiteAndAttendance. A caller then invokes one builder: AddChepai,
 * UpdateChepai, DeleteChepai, DeleteAllChepai, OpenDoor or RS485. Each builder filters dtCommand
 * by its CommandNum, builds a whitelist or gpio/rs485 root object and serializes it with
 * Newtonsoft.Json. It then marks the used rows through Updata or UpdataForAdd, and for deletes
 * clears HasAdd with UpdataHasAdd. The comma-separated command IDs are handed back through the ref
 * comids argument. The static updaters prefix tables with a bracketed database name and pass IDs
 * and remarks as SqlParameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using DBUtility;
using System.Linq;
using Model.ElveDorLocal;

namespace DAL.ElveDorLocal
{
    /// <summary>
    /// 控制命令类
    /// </summary>
    public class GetCmd
    {
        /// <summary>
        /// Device record given to the first constructor; its DBName, id, DeptID and cam_id are read
        /// again by the builders when they validate permissions and reset the cache.
        /// </summary>
        Model.ElveDor.tb_iocar_dev LTPCacheInfo;
        public int count;
        /// <summary>
        /// Read once per instance; "1" and "2"/"3"/"4" pick the constructor's loading branch, and
        /// "1" also makes the instance Updata skip the database prefix.
        /// </summary>
        private string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;//0 表示停车场
        protected string DBName = "";
        /// <summary>
        /// Starts as an empty table, so a builder that runs when no branch loaded rows sees zero
        /// rows and returns "".
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="LTPCacheInfo">设备信息</param>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo)
        {
            // topCount feeds "top {2}" in both queries, so at most one pending row (the lowest
            // mp.ID) is loaded per instance.
            LTPCacheInfo = _LTPCacheInfo; int topCount = 1;
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // The select only runs when Mac.GetCacheHasCommad returns true for this cam_id and
                // database; otherwise dtCommand is replaced by an empty table.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {
                    // {0} becomes "DBName." or nothing. Style 120 cut to VARCHAR(16) yields
                    // yyyy-mm-dd hh:mi with no seconds. Only rows with OperSing=0 on a non-deleted
                    // device with produceType 0 and a matching cam_id qualify.
                    string sql = string.Format("SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,mp.MachineID,\r\n"+
                "                mp.CommandNum,mc.park_id,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,\r\n"+
                "                ef.Status,mp.Chepai ,EF.Shenfenzheng,\r\n" +
                "                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma\r\n" +
                "                FROM {0}dbo.tb_iocar_cmd mp \r\n" +
                "                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID\r\n" +
                "                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId \r\n" +
                "                WHERE mc.produceType=0 AND mc.deleted=0  and mc.cam_id=@cam_id  and mp.OperSing=0\r\n" +
                "                order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, topCount, LTPCacheInfo.DeptID);
                    // cam_id goes in as a parameter rather than being formatted into the text; a
                    // null cam_id is sent as "".
                    dtCommand = DbHelperSQL.Query(sql, new SqlParameter("@cam_id", _LTPCacheInfo.cam_id ?? "")).Tables[0];
                }
                else { dtCommand = new DataTable(); }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")//数据库找单独5个数据库
            {
                DBName = _LTPCacheInfo.DBName;
                // Runs on every construction in these modes, before the select, so commands 105,
                // 106 and 200 are removed and never reach a builder.
                string sql = string.Format("  DELETE FROM {0}dbo.tb_iocar_cmd WHERE CommandNum IN('105','106','200')", DBName == "" ? "" : DBName + ".");
                DbHelperSQL.ExecuteSql(sql);
                // Same query as the "1" branch, except there is no cache gate and VARCHAR(19)
                // keeps the seconds, giving yyyy-mm-dd hh:mi:ss.
                sql = string.Format("SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,mp.MachineID,\r\n                mp.CommandNum,mc.park_id,mc.cam_id,mc.token,CONVERT(VARCHAR(19), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(19), mp.End_date,120) AS End_date,\r\n                ef.Status,mp.Chepai ,EF.Shenfenzheng,\r\n                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma\r\n                FROM {0}dbo.tb_iocar_cmd mp \r\n                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID\r\n                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId \r\n                WHERE mc.produceType=0 AND mc.deleted=0  and mc.cam_id=@cam_id  and mp.OperSing=0\r\n                order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, topCount);
                // Takes the first result table; with top 1 it holds zero or one row.
                dtCommand = DbHelperSQL.Query(sql, new SqlParameter("@cam_id", _LTPCacheInfo.cam_id ?? "")).Tables[0];
            }
            else
            {
                // Any other SiteAndAttendance value loads nothing, so every builder returns "".
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// Leaves LTPCacheInfo null and dtCommand empty, so each builder returns "" at its
        /// empty-table check before it touches the device record.
        /// </summary>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, bool bol)
        {
        }

        #region     /添加//修改/删除车牌--命令转换成 设置/处理json格式字符串3种情况  命令包括操作成功与否都会修改------------------------------------------------------20160627

        /// <summary>
        /// 添加车牌情况--命令转换成 设置/处理json格式字符串  命令包括操作成功与否都会修改
        /// </summary>
        /// <returns></returns>
        public string AddChepai(ref string comids)
        {
            // ret stays "" unless a 101 row exists, so callers can use "" to mean nothing to send.
            string ret = "";
            string comid = "";
            // Cleared up front so the caller never keeps stale IDs when no row qualifies.
            comids = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0) { return ret; }
            // DataTable.Select filter that keeps only rows whose CommandNum equals "101".
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "101"));
            List<Gpio_dataItem.whitelist_data1> whitelist_dataList = new List<Gpio_dataItem.whitelist_data1>();
            Gpio_dataItem.whitelist_data1 whitelist_data = new Gpio_dataItem.whitelist_data1();
            Gpio_dataItem.Root_emplist Root = new Gpio_dataItem.Root_emplist();


            // If there are no 101 rows, the method neither serializes nor updates anything and
            // returns "".
            if (dr.Length > 0)//查询有记录
            {
                bool HasAdd = false;
                for (int i1 = 0; i1 < dr.Length; i1++)
                {
                    whitelist_data = new Gpio_dataItem.whitelist_data1();
                    comid = dr[i1]["comid"].ToString().Trim();
                    whitelist_data.PlateNumber = dr[i1]["Chepai"].ToString().Trim();
                    whitelist_data.Type = "W";
                    // Dashes become slashes, so yyyy-mm-dd hh:mi turns into yyyy/mm/dd hh:mi.
                    whitelist_data.Start = dr[i1]["Start_date"].ToString().Replace("-", "/");
                    whitelist_data.End = dr[i1]["End_date"].ToString().Replace("-", "/");
                    // An empty start defaults to today at 00:00:00, and an empty end defaults to
                    // the fixed far date on the next line.
                    if (string.IsNullOrWhiteSpace(whitelist_data.Start)) { whitelist_data.Start = System.DateTime.Today.ToString("yyyy/MM/dd 00:00:00"); }
                    if (string.IsNullOrWhiteSpace(whitelist_data.End)) { whitelist_data.End = "2050/12/30 23:59:59"; }
                    // bool.Parse accepts only "True"/"False" (any case); a DBNull HasAdd gives ""
                    // and throws FormatException.
                    HasAdd = bool.Parse(dr[i1]["HasAdd"].ToString());

                    //添加限制判断
                    Model.ElveDor.tb_iocar_dev carDev = new DAL.ElveDor.tb_iocar_dev(LTPCacheInfo.DBName).GetModelByCache(LTPCacheInfo.id, LTPCacheInfo.DBName);
                    // Looks up the employee by the row's EmpID, which must parse as int, in the
                    // device's database.
                    Model.tb_iocar_emp carEmp = tb_iocar_emp.GetModel(int.Parse(dr[i1]["EmpID"].ToString()), LTPCacheInfo.DBName);
                    // The park check applies only when both records exist and both park fields are
                    // non-blank. For example, ParkTypeIDS "3,5" with park_code "5" passes, while
                    // park_code "35" fails because Split compares whole items.
                    if (carDev != null && carEmp != null && !string.IsNullOrWhiteSpace(carEmp.ParkTypeIDS) && !string.IsNullOrWhiteSpace(carDev.park_code))
                    {
                        if (!carEmp.ParkTypeIDS.Split(',').Contains(carDev.park_code))
                        {
                            // The rejected command is marked OperSing -100 with a remark, and
                            // continue moves on to the next row, so nothing is sent for it.
                            Updata(-100, comid, "车牌号无进出该车场权限");
                            continue;
                        }
                    }
                    // Rows already pushed to the device (HasAdd true) are sent as "update", others
                    // as "add".
                    whitelist_data.Action = HasAdd ? "update" : "add";

                    // A plate that is empty or shorter than 7 characters is marked -100; the loop
                    // then tries the next row.
                    if (whitelist_data.PlateNumber == "" || whitelist_data.PlateNumber.Length < 7) Updata(-100, comid, "车牌号不能为空或格式有误");
                    else
                    {
                        whitelist_dataList.Add(whitelist_data);
                        comids = comids + comid + ",";
                        // Stops at the first valid row, so the payload carries at most one plate
                        // per call.
                        break;
                    }
                }

                // If every row was rejected, the list is empty and ret still becomes a JSON object
                // while comids stays "".
                Root.whitelist_data = whitelist_dataList;
                Root.error_num = 0;
                Root.error_str = "";
                // Removes the trailing comma added per accepted ID, for example "12," becomes
                // "12".
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                //重置创建时间
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                // Marks the accepted command done (OperSing 1) and sets HasAdd to 1. Later
                // commands for this plate then go out as "update".
                if (comids != "") { UpdataForAdd(1, comids, "执行成功", true, LTPCacheInfo.DBName); }
            }
            return ret;

        }
        /// <summary>
        /// 修改车牌情况--命令转换成 设置/处理json格式字符串 命令包括操作成功与否都会修改
        /// </summary>
        /// <param name="comids">命令ID集</param>
        /// <returns></returns>
        public string UpdateChepai(ref string comids)
        {
            string ret = "";
            string comid = "";
            comids = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            { return ret; }
            // Same flow as AddChepai but for CommandNum "102". Here HasAdd is parsed only after
            // the park check passes.
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "102"));
            List<Gpio_dataItem.whitelist_data1> whitelist_dataList = new List<Gpio_dataItem.whitelist_data1>();
            Gpio_dataItem.whitelist_data1 whitelist_data = new Gpio_dataItem.whitelist_data1();
            Gpio_dataItem.Root_emplist Root = new Gpio_dataItem.Root_emplist();

            if (dr.Length > 0)//查询有记录
            {
                bool HasAdd = false;

                for (int i1 = 0; i1 < dr.Length; i1++)
                {
                    whitelist_data = new Gpio_dataItem.whitelist_data1();
                    comid = dr[i1]["comid"].ToString().Trim();
                    whitelist_data.PlateNumber = dr[i1]["Chepai"].ToString().Trim();
                    whitelist_data.Type = "W";
                    whitelist_data.Start = dr[i1]["Start_date"].ToString().Replace("-", "/");
                    whitelist_data.End = dr[i1]["End_date"].ToString().Replace("-", "/");
                    if (string.IsNullOrWhiteSpace(whitelist_data.Start)) { whitelist_data.Start = System.DateTime.Today.ToString("yyyy/MM/dd 00:00:00"); }
                    if (string.IsNullOrWhiteSpace(whitelist_data.End)) { whitelist_data.End = "2050/12/30 23:59:59"; }
                    //添加限制判断
                    Model.ElveDor.tb_iocar_dev carDev = new DAL.ElveDor.tb_iocar_dev(LTPCacheInfo.DBName).GetModelByCache(LTPCacheInfo.id, LTPCacheInfo.DBName);
                    Model.tb_iocar_emp carEmp = tb_iocar_emp.GetModel(int.Parse(dr[i1]["EmpID"].ToString()), LTPCacheInfo.DBName);
                    if (carDev != null && carEmp != null && !string.IsNullOrWhiteSpace(carEmp.ParkTypeIDS) && !string.IsNullOrWhiteSpace(carDev.park_code))
                    {
                        if (!carEmp.ParkTypeIDS.Split(',').Contains(carDev.park_code))
                        {
                            Updata(-100, comid, "车牌号无进出该车场权限");
                            continue;
                        }
                    }
                    HasAdd = bool.Parse(dr[i1]["HasAdd"].ToString());
                    whitelist_data.Action = HasAdd ? "update" : "add";
                    // Same 7-character minimum and -100 marking as the add path.
                    if (whitelist_data.PlateNumber == "" || whitelist_data.PlateNumber.Length < 7) Updata(-100, comid, "车牌号不能为空或格式有误");
                    else
                    {
                        whitelist_dataList.Add(whitelist_data);
                        comids = comids + comid + ",";
                        break;
                    }
                }

                Root.whitelist_data = whitelist_dataList;
                Root.error_num = 0;
                Root.error_str = "";
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                //重置创建时间
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                // As in AddChepai, the accepted row is set to OperSing 1 and HasAdd 1.
                if (comids != "") { UpdataForAdd(1, comids, "执行成功", true, LTPCacheInfo.DBName); }
            }
            return ret;

        }

        /// <summary>
        /// 删除车牌情况--命令转换成 设置/处理json格式字符串  命令包括操作成功与否都会修改
        /// </summary>
        /// <param name="comids">命令ID集</param>
        /// <returns></returns>
        public string DeleteChepai(ref string comids)
        {
            string ret = "";
            string comid = "";
            comids = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            { return ret; }
            // Delete path for CommandNum "103". It has no park check, and the dates are passed
            // through unchanged with no defaults.
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "103"));
            List<Gpio_dataItem.whitelist_data1> whitelist_dataList = new List<Gpio_dataItem.whitelist_data1>();
            Gpio_dataItem.whitelist_data1 whitelist_data = new Gpio_dataItem.whitelist_data1();
            Gpio_dataItem.Root_emplist Root = new Gpio_dataItem.Root_emplist();

            if (dr.Length > 0)
            {
                bool HasAdd = false;
                // MachineID stays 0 unless a valid row is accepted, and the updates at the end are
                // gated on it.
                int MachineID = 0;
                for (int i1 = 0; i1 < dr.Length; i1++)
                {
                    whitelist_data = new Gpio_dataItem.whitelist_data1();
                    comid = dr[i1]["comid"].ToString().Trim();
                    whitelist_data.PlateNumber = dr[i1]["Chepai"].ToString().Trim();

                    whitelist_data.Type = "W";
                    whitelist_data.Start = dr[i1]["Start_date"].ToString();
                    whitelist_data.End = dr[i1]["End_date"].ToString();
                    HasAdd = bool.Parse(dr[i1]["HasAdd"].ToString());
                    whitelist_data.Action = "delete";
                    if (whitelist_data.PlateNumber == "" || whitelist_data.PlateNumber.Length < 7) Updata(-100, comid, "车牌号不能为空或格式有误");
                    else
                    {
                        // MachineID must parse as int; it identifies which device's rows get
                        // HasAdd cleared.
                        MachineID = int.Parse(dr[i1]["MachineID"].ToString());
                        whitelist_dataList.Add(whitelist_data);
                        comids = comids + comid + ",";
                        break;
                    }
                }

                Root.whitelist_data = whitelist_dataList;

                Root.error_num = 0;
                Root.error_str = "";
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                //重置创建时间
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                // Both conditions fail together when no valid row was found, so no status or
                // HasAdd is written.
                if (comids != "" && MachineID > 0)
                {
                    Updata(1, comids, "执行成功", LTPCacheInfo.DBName);
                    // whitelist_data still refers to the accepted item because the loop broke
                    // right after adding it. HasAdd is cleared on every command of this machine
                    // with that plate.
                    UpdataHasAdd(1, MachineID, whitelist_data.PlateNumber, LTPCacheInfo.DBName);
                }
            }
            return ret;

        }
        /// <summary>
        /// 删除车牌情况--命令转换成 设置/处理json格式字符串  命令包括操作成功与否都会修改
        /// </summary>
        /// <param name="comids">命令ID集</param>
        /// <returns></returns>
        public string DeleteAllChepai(ref string comids)
        {
            string ret = "";
            string comid = "";
            comids = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0) { return ret; }
            // CommandNum "203" rows carry no plate check; the first row is always taken.
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "203"));
            List<Gpio_dataItem.whitelist_data1> whitelist_dataList = new List<Gpio_dataItem.whitelist_data1>();
            Gpio_dataItem.whitelist_data1 whitelist_data = new Gpio_dataItem.whitelist_data1();
            Gpio_dataItem.Root_emplist Root = new Gpio_dataItem.Root_emplist();
            if (dr.Length > 0)
            {
                int MachineID = 0;
                for (int i1 = 0; i1 < dr.Length; i1++)
                {
                    whitelist_data = new Gpio_dataItem.whitelist_data1();
                    comid = dr[i1]["comid"].ToString().Trim();
                    var camid = dr[i1]["cam_id"].ToString().Trim();
                    whitelist_data.PlateNumber = dr[i1]["Chepai"].ToString().Trim();
                    whitelist_data.Type = "W";
                    MachineID = int.Parse(dr[i1]["MachineID"].ToString());
                    // "deleteAll" is sent with whatever Chepai the row holds, even an empty one.
                    whitelist_data.Action = "deleteAll";
                    whitelist_dataList.Add(whitelist_data);
                    comids = comids + comid + ",";
                    break;
                }

                Root.whitelist_data = whitelist_dataList;
                Root.error_num = 0;
                Root.error_str = "";
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                //重置创建时间
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                if (comids != "" && MachineID > 0)
                {
                    Updata(1, comids, "执行成功", LTPCacheInfo.DBName);
                    // This overload clears HasAdd on every command row of the machine, not just
                    // one plate.
                    UpdataHasAdd(1, MachineID, LTPCacheInfo.DBName);
                }
            }
            return ret;

        }
        #endregion

        #region  开门//设置485参数--------------------------------------------20160627
        /// <summary>
        /// /开门
        /// </summary>
        /// <param name="comids">命令ID集</param>
        /// <returns></returns>
        public string OpenDoor(ref string comids)
        {
            string ret = "";
            string comid = "";
            comids = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0) { return ret; }
            // Door command "201"; only the first matching row, dr[0], is used.
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "201"));

            if (dr.Length > 0)
            {
                comid = dr[0]["comid"].ToString().Trim();

                Gpio_dataItem.Root Root = new Gpio_dataItem.Root();
                Root.error_str = "";
                Root.error_num = 0;
                //控制电平
                Root.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                // Sets gpio io1 to "on"; RS485 below sends "off" for the same pin.
                Root.gpio_data.Add(new Gpio_dataItem.Gpio_dataItem1() { action = "on", ionum = "io1" });
                //console输出
                string rs485_console = "";
                string rs485_zhuwa = "";
                string rs485_Voic = "";
                // OpenRight fills the two strings through ref; they are sent in the order console,
                // zhuwa, then the voice string.
                OpenRight.GetDeafult(ref rs485_console, ref rs485_zhuwa);
                Root.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_console, encodetype = "hex2string" });
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_zhuwa, encodetype = "hex2string" });
                //Voic输出
                OpenRight.GetDeafultVoic(ref rs485_Voic);
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_Voic, encodetype = "hex2string" });

                // A single ID, so Trim only matters if the stored comid itself has edge commas.
                comids = comid;
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                if (comids != "")
                {
                    // OpenDoor marks its command done right after serializing, whether or not the
                    // device later receives it.
                    Updata(1, comids, "执行成功", LTPCacheInfo.DBName);
                }
            }
            return ret;

        }

        /// <summary>
        /// /设置485参数
        /// </summary>
        /// <param name="comids">命令ID集</param>
        /// <returns></returns>
        public string RS485(ref string comids)
        {
            string ret = "";
            string comid = "";
            // comids is not cleared in this method, so on an empty table or no "204" rows it keeps
            // the caller's value.
            if (dtCommand == null || dtCommand.Rows.Count == 0) { return ret; }
            DataRow[] dr = dtCommand.Select(string.Format(" CommandNum='{0}'", "204"));

            if (dr.Length > 0)
            {
                comid = dr[0]["comid"].ToString().Trim();

                Gpio_dataItem.Root Root = new Gpio_dataItem.Root();
                Root.error_str = "";
                Root.error_num = 0;
                //控制电平
                Root.gpio_data = new List<Gpio_dataItem.Gpio_dataItem1>();
                // Turns io1 "off" while sending the three RS485 payloads.
                Root.gpio_data.Add(new Gpio_dataItem.Gpio_dataItem1() { action = "off", ionum = "io1" });
                //console输出
                string rs485_console = "";
                string rs485_zhuwa = "";
                string rs485_59 = "";
                OpenRight.GetGDDeafult(ref rs485_console, ref rs485_zhuwa);
                OpenRight.GetGDQXDeafult(ref rs485_59);
                Root.rs485_data = new List<Gpio_dataItem.rs485_data1>();
                // Payload order is rs485_59 first, then console, then zhuwa, which differs from
                // OpenDoor's order.
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_59, encodetype = "hex2string" });
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_console, encodetype = "hex2string" });
                Root.rs485_data.Add(new Gpio_dataItem.rs485_data1() { data = rs485_zhuwa, encodetype = "hex2string" });
                comids = comid;
                comids = comids.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(Root);
                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);

                Mac.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                if (comids != "")
                {
                    // Marks command "204" done with OperSing 1.
                    Updata(1, comids, "执行成功", LTPCacheInfo.DBName);
                }
            }
            return ret;

        }


        #endregion

        #region    /修改设备操作状态----------------------------------------------20160627

        /// <summary>
        /// 修改设备操作状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public int Updata(int newOperSing, string comid, string mge)
        {
            // A null remark becomes "" so the Replace below cannot throw.
            if (mge == null) { mge = ""; }
            var s = "";
            // In mode "1" the table is unprefixed, so the connection's default database is used.
            // Other modes use the bracketed DBName of this instance.
            if (SiteAndAttendance.Equals("1"))
            {
                // OperTime is the local clock formatted into the SQL text as yyyy-MM-dd HH:mm:ss.
                s = string.Format("UPDATE  dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@id", newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else { s = string.Format("UPDATE  [{2}].dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@id", newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), QuoteName(DBName)); }
            // Single quotes are stripped from the remark before it is bound. comid is bound as one
            // @id, so this overload updates a single command.
            return DbHelperSQL.ExecuteSql(s, new SqlParameter("@remark", mge.Replace("'", "")), new SqlParameter("@id", comid ?? ""));
        }

        private static string QuoteName(string name)
        {
            // Doubles every ']' so the name can sit inside [ ]; for example, a]b becomes a]]b.
            // Null becomes "".
            return (name ?? "").Replace("]", "]]");
        }

        /// <summary>
        /// Turns a comma-separated ID string into parameter placeholders for an IN list, adding the
        /// values to parameters.
        /// </summary>
        private static string BuildIdList(string comid, List<SqlParameter> parameters)
        {
            var names = new List<string>();
            // Empty entries are dropped, so "12,,15," yields two IDs, and each ID is trimmed.
            foreach (var id in comid.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Names continue from the current list size. With @remark already present at index
                // 0, "12,15" becomes "@id1,@id2", avoiding a clash with existing names.
                string name = "@id" + parameters.Count;
                parameters.Add(new SqlParameter(name, id.Trim()));
                names.Add(name);
            }
            return string.Join(",", names);
        }
        /// <summary>
        /// 修改设备操作状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string s = "";
                if (mge == null) { mge = ""; }
                var parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                // The IN form is used only when a comma appears after the first character. "12,15"
                // takes the IN branch, while "12" or ",12" is bound whole as @cmdid.
                if (comid.IndexOf(',') > 0)
                {
                    // {3} is "[name]." from QuoteName, or nothing when DBName is "".
                    s = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID in({2}) ",
                        newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BuildIdList(comid, parameters), DBName == "" ? "" : "[" + QuoteName(DBName) + "].");
                }
                else
                {
                    s = string.Format("UPDATE  {2}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@cmdid",
                        newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DBName == "" ? "" : "[" + QuoteName(DBName) + "].");
                    parameters.Add(new SqlParameter("@cmdid", comid));
                }
                return DbHelperSQL.ExecuteSql(s, parameters.ToArray());
            }
            catch (Exception)
            {
                // Any exception, including a null comid hitting IndexOf, is caught and reported as
                // 0 instead of being thrown.
                return 0;
            }

        }
        /// <summary>
        /// 修改设备操作状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, bool HasAdd, string DBName)
        {
            try
            {
                string s = "";
                if (mge == null) { mge = ""; }
                var parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                if (comid.IndexOf(',') > 0)
                {
                    // Same as the static Updata, plus HasAdd written as a literal 1 or 0 from the
                    // bool argument.
                    s = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={4} WHERE  ID in({2}) ",
                        newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BuildIdList(comid, parameters), DBName == "" ? "" : "[" + QuoteName(DBName) + "].", HasAdd ? 1 : 0);
                }
                else
                {
                    s = string.Format("UPDATE  {2}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={3}  WHERE  ID=@cmdid",
                        newOperSing, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DBName == "" ? "" : "[" + QuoteName(DBName) + "].", HasAdd ? 1 : 0);
                    parameters.Add(new SqlParameter("@cmdid", comid));
                }
                return DbHelperSQL.ExecuteSql(s, parameters.ToArray());
            }
            catch (Exception)
            {
                // Failures are swallowed and return 0, as in Updata.
                return 0;
            }

        }
        /// <summary>
        ///  修改设备操作状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <param name="Chepai"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            try
            {
                // The HasAdd value is the literal 0, so newOperSing does not reach the SQL. The
                // plate is bound as @Chepai, with null sent as "". MachineID is an int formatted
                // directly into the text.
                string s = string.Format("UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai=@Chepai ",
                    DBName == "" ? "" : "[" + DBName + "].", 0, MachineID);
                return DbHelperSQL.ExecuteSql(s, new SqlParameter("@Chepai", Chepai ?? ""));
            }
            catch (Exception)
            {
                // Any exception is swallowed and 0 returned.
                return 0;
            }

        }
        /// <summary>
        ///  修改设备操作状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {
                // Clears HasAdd on every command row for the machine, whatever its plate or
                // status.
                string s = string.Format("UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ",
                   (DBName == "" ? "" : "[" + DBName + "].") , 0, MachineID);
                return DbHelperSQL.ExecuteSql(s);
            }
            catch (Exception)
            {
                // Any exception is swallowed and 0 returned, so callers see the same result for a
                // failure as for a zero return.
                return 0;
            }

        }

        #endregion

    }
}
