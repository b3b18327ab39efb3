/*
 * Pulls pending parking-gate commands from the tb_iocar_cmd table and pushes each one to a remote
 * parking HTTP API as JSON, then writes the outcome back onto the command row. The constructor
 * runs one SQL query, chosen by DBUtility.Util.SiteAndAttendance and CmdType, and keeps the result
 * in dtCommand. Each public action method (whitelist add/delete, group add/delete, gate
 * open/close) filters that shared table by its own CommandNum and posts one request per row
 * through GenHttpJson. The reply's code then decides, through Updata, whether the row gets
 * OperSing 1 or -100. The constructor must run first, because every action method returns at once
 * when dtCommand has no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using static Model.AccessLog;
using RestSharp;

using Newtonsoft.Json;
namespace DAL.ElveDor
{
    /// <summary>
    /// 停车场标准接口
    /// </summary>
    public class GetCmd
    {

        #region 变量

        /// <summary>
        /// Device record passed to the constructor; its cam_id, park_id, lane_id and DBName pick
        /// which command rows are loaded.
        /// </summary>
        private Model.ElveDor.tb_iocar_dev LTPCacheInfo;

        public int count;

        /// <summary>
        /// 系统是否为园区模式，如果等于2，表示园区模式
        /// </summary>
        private string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
        /// <summary>
        /// 每次执行的时候取此类命令的最大条数
        /// </summary>
        private int TOPcount = 10;
        /// <summary>
        /// 园区模式下的数据库连接名称
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// 需要取的命令内容
        /// </summary>
        protected DataTable dtCommand = new DataTable();


        /// <summary>
        /// These relative paths are only joined to DBUtility.Util.MitenixUrl inside each action
        /// method, so a change to the base URL takes effect for every request.
        /// </summary>
        private string strwhiteCarAddUrl = @"/insideOpen/api/blackWhiteCar/whiteCar/add";
        private string strwhiteCarDeleteUrl = @"/insideOpen/api/blackWhiteCar/whiteCar/delete";
        private string strgateControlUrl = @"/insideOpen/api/device/gateControl";
        private string strwhiteCarGroupAddUrl = @"/insideOpen/api/fixedCar/add";
        private string strwhiteCarGroupDeleteUrl = @"/insideOpen/api/fixedCar/delete";
        private string gateControl = @"/insideOpen/api/device/gateControl";
        #endregion

        /// <summary>
        /// 读取命令到LTPCacheInfo
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        /// <param name="CmdType">0=所有命令，1车场返回，2车道返回</param>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, int CmdType)
        {
            // The query must run here, because dtCommand is the only data source the action
            // methods read; nothing reloads it later.
            LTPCacheInfo = _LTPCacheInfo;
            //单停车场模式
            if (SiteAndAttendance == "1")
            {
                // In mode "1", DBName is both passed to Mac.GetCacheHasCommad and used as the
                // "DBName." table prefix; an empty DBName gives unprefixed table names.
                DBName = _LTPCacheInfo.DBName;
                // The table is loaded only when Mac.GetCacheHasCommad returns true. Otherwise
                // dtCommand is replaced with an empty table and every action method does nothing.
                // CmdType is not consulted in this mode.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {
                    // Loads at most TOPcount pending rows (OperSing=0) for this camera, oldest ID
                    // first. Once Updata sets OperSing to 1 or -100, a row no longer matches and
                    // drops out of the next batch. The token comes from the device row. chepaitype
                    // is fixed to '白名单', which AddChepaiGroup maps to the default charge type "2".
                    // lane_code comes from a left join, so it may be DBNull, which ToString turns
                    // into an empty string.
                    string sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mp.park_code,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype,H.CategoryCode AS lane_code
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=1 AND  mc.deleted=0  and mc.cam_id='{1}'  and mp.OperSing=0
                order by  mp.ID", DBName == "" ? "" : DBName + ".", SqlText(_LTPCacheInfo.cam_id), TOPcount, LTPCacheInfo.DeptID);
                    // Takes only the first result table; the columns selected above are the ones
                    // the action methods index by name.
                    dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            //园区模式-停车场模式
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3"||SiteAndAttendance == "4")
            {
                // Modes "2", "3" and "4" share one path. The cache check below passes 0 instead of
                // a camera id, and DBName again becomes the table prefix.
                DBName =_LTPCacheInfo.DBName;

                if (Mac.GetCacheHasCommad(SiteAndAttendance, 0, DBName))
                {
                    // sql is filled only for CmdType 0, 1 or 2.
                    string sql = "";

                    if (CmdType == 0)
                    {
                        // CmdType 0 selects by the command's own cam_id and takes the token from
                        // the park category's M3, turned into '' when missing. This table has no
                        // lane_code column, so OpenDoor and CloseDoor fail on the column lookup
                        // inside their try block and mark such rows -100.
                        sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE mc.produceType=1 AND F.deleted=0  and mp.cam_id='{1}'  and mp.OperSing=0
                    order by  mp.ID", DBName == "" ? "" : DBName + ".",
                        SqlText(_LTPCacheInfo.cam_id), TOPcount);
                    }
                    else if (CmdType == 1)
                    {
                        // CmdType 1 selects by park_id only, with no device join, and returns an
                        // empty cam_id. Like CmdType 0 it has no lane_code column, so gate
                        // commands loaded this way end in the catch path.
                        sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id='{1}'  and mp.OperSing=0
                    order by  mp.ID", DBName == "" ? "" : DBName + ".",
                        SqlText(_LTPCacheInfo.park_id), TOPcount);
                    }
                    else if (CmdType == 2)
                    {
                        // CmdType 2 selects by park_id and lane_id. The ParkLane join is an INNER
                        // join here, so a command whose device has no matching lane category is
                        // never loaded. Its placeholders are numbered differently from the other
                        // queries: {1} is the row limit and {2}/{3} are park and lane.
                        sql = string.Format(@"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE mc.produceType=1 AND F.deleted=0  and mp.park_id='{2}'  and mc.lane_id='{3}' AND  mp.OperSing=0
                        order by  mp.ID", DBName == "" ? "" : DBName + ".",
                     TOPcount, SqlText(_LTPCacheInfo.park_id), SqlText(_LTPCacheInfo.lane_id));
                    }
                    // Runs whichever query was built and keeps only its first result table as the
                    // shared command set.
                    dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                }
                else
                {
                    // Cache check returned false, so nothing is processed this cycle.
                    dtCommand = new DataTable();
                }
            }
            else
            {
                // Any other SiteAndAttendance value leaves the command set empty, so all action
                // methods return at once.
                dtCommand = new DataTable();
            }
        }

        /// <summary>
        /// 读取命令到LTPCacheInfo
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        /// <param name="bol"></param>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, bool bol)
        {
        }

        /// <summary>
        /// Prepares a value for a quoted SQL literal by doubling single quotes. Example: O'Neil
        /// becomes O''Neil. A null value gives an empty string, which then matches only rows whose
        /// column is ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Posts paramData as a JSON body to postUrl and returns the raw response text. The callers
        /// always deserialize the return value, so an exception message or empty body returned here
        /// makes that step fail or yield null. The caller's catch then marks the command -100.
        /// </summary>
        private string GenHttpJson(string postUrl, string paramData)
        {


            string result = string.Empty;
            try
            {
                // A new client is created for each call; nothing is shared between requests.
                var client = new RestClient(postUrl);
                var request = new RestRequest(Method.POST);
                request.AddParameter("application/json", paramData, ParameterType.RequestBody);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);
                result = response.Content;
                return result;
            }
            catch (Exception ex)
            {
                // The exception text is returned in place of a response instead of being thrown,
                // so the caller's error comes from parsing this text rather than from the network
                // failure.
                return ex.Message;
            }
        }

        /// <summary>
        /// 白名单新增
        /// </summary>
        public void AddChepai()
        {
            // id is declared outside the loop so the catch block can still mark the row that
            // failed.
            string id = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Keeps only rows with CommandNum 101; other command kinds in the same batch are left
            // for their own methods.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 101));

            if (drCmd.Length > 0)
            {

                Model.ElveDor.whiteCar reqest = null;
                Model.ElveDor.PostResult Results = null;
                // The full URL is built once per batch from the configured base URL and the
                // whitelist-add path.
                string strurl = DBUtility.Util.MitenixUrl + strwhiteCarAddUrl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    // The command id is read before the try, so even a failure while building the
                    // request updates the right row.
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        reqest = new Model.ElveDor.whiteCar();
                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        // The token is checked before the plate. A row missing both is recorded
                        // with the token message only and skipped without any HTTP call.
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }
                        reqest.plateNumber = drCmd[i]["Chepai"].ToString().Trim();
                        reqest.remark = drCmd[i]["name"].ToString().Trim();
                        // An owner name, when present, is sent with a fixed prefix in the remark;
                        // an empty name leaves the remark empty.
                        if (reqest.remark != "")
                        {
                            reqest.remark = "车主:" + reqest.remark;
                        }
                        if (reqest.plateNumber == "")
                        {
                            Updata(-100, id, "车牌号不能为空");
                            continue;
                        }
                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        // If jsonstr is not valid JSON this throws; if it is empty, Results is
                        // null and the next line throws. Both cases end in the catch below.
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        // The API signals success with code 0. Any other code stores the API's
                        // msg, or the fallback "失败" when msg is blank, as the row's remark.
                        if (Results.code == 0)
                        {
                            Updata(1, id, "上传成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The detailed exception goes only to the network log; the command row
                        // gets a generic message pointing to that log.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// 白名单删除
        /// </summary>
        public void DeleteChepai()
        {
            string id = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Same flow as AddChepai, but for rows with CommandNum 103, posted to the
            // whitelist-delete path.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 103));

            if (drCmd.Length > 0)
            {

                Model.ElveDor.whiteCar reqest = null;
                Model.ElveDor.PostResult Results = null;
                string strurl = DBUtility.Util.MitenixUrl + strwhiteCarDeleteUrl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        reqest = new Model.ElveDor.whiteCar();
                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        // An empty token is rejected before any request is sent, as in the other
                        // action methods.
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }
                        reqest.plateNumber = drCmd[i]["Chepai"].ToString().Trim();
                        reqest.remark = drCmd[i]["name"].ToString().Trim();
                        if (reqest.remark != "")
                        {
                            reqest.remark = "车主:" + reqest.remark;
                        }
                        // An empty plate is rejected here too, even though the delete request is
                        // identified by plate.
                        if (reqest.plateNumber == "")
                        {
                            Updata(-100, id, "车牌号不能为空");
                            continue;
                        }
                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        // A code of 0 marks the row 1 with the delete success text; any other code
                        // marks it -100.
                        if (Results.code == 0)
                        {
                            Updata(1, id, "车牌删除成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged to the network log and the row is marked -100, so it
                        // is not picked up again.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "车辆出记录信息删除异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }


        /// <summary>
        /// 白名单组新增
        /// </summary>
        public void AddChepaiGroup()
        {
            // These locals are reused across rows, but each one is reassigned before use in every
            // iteration, so no value leaks from one row to the next.
            string id = "";
            string chargeTypeId = "";
            string in_time = "";
            string out_time = "";
            string startTime = "";
            string endTime = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Handles rows with CommandNum 104. Each row becomes one fixed-car group request that
            // holds a single car.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 104));

            if (drCmd.Length > 0)
            {
                Model.ElveDor.fixedCar.Root_Add reqest = null;
                Model.ElveDor.fixedCar.CarsItem carModel = null;
                Model.ElveDor.PostResult Results = null;
                string strurl = DBUtility.Util.MitenixUrl + strwhiteCarGroupAddUrl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        // A fresh request and car object are built for each row, so a row skipped
                        // by continue never leaves data in the next request.
                        reqest = new Model.ElveDor.fixedCar.Root_Add();
                        reqest.cars = new List<Model.ElveDor.fixedCar.CarsItem>();
                        carModel = new Model.ElveDor.fixedCar.CarsItem();

                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }

                        carModel.plateNumber = drCmd[i]["Chepai"].ToString().Trim();
                        if (carModel.plateNumber == "")
                        {
                            Updata(-100, id, "车牌号不能为空");
                            continue;
                        }
                        // ShoujiHaoma is already turned into '' by the query's isnull, so an owner
                        // without a phone sends an empty string.
                        carModel.ownerPhone = drCmd[i]["ShoujiHaoma"].ToString().Trim();
                        carModel.ownerName = drCmd[i]["name"].ToString().Trim();
                        carModel.ownerAddress = "";

                        //勾选目标车场的收费模式
                        chargeTypeId = drCmd[i]["chepaitype"].ToString().Trim();
                        // Maps the Chinese vehicle-type label to the API's charge type id. 业主车 and
                        // any unknown label, including the fixed '白名单' from mode-"1" queries, fall
                        // back to "2", the same id as 月租车.
                        if (chargeTypeId == "贵宾车")
                        {
                            //VIP
                            chargeTypeId = "1";
                        }
                        else if (chargeTypeId == "月租车")
                        {
                            //月租
                            chargeTypeId = "2";
                        }
                        else if (chargeTypeId == "临时车")
                        {
                            //临时
                            chargeTypeId = "3";
                        }
                        else if (chargeTypeId == "储值车")
                        {
                            //储值
                            chargeTypeId = "4";
                        }
                        else if (chargeTypeId == "免费车")
                        {
                            // 免费车 maps to "5".
                            chargeTypeId = "5";
                        }
                        else if (chargeTypeId == "亲属车")
                        {
                            // 亲属车 maps to "6".
                            chargeTypeId = "6";
                        }
                        else if (chargeTypeId == "访客车")
                        {
                            // 访客车 maps to "7".
                            chargeTypeId = "7";
                        }
                        else if (chargeTypeId == "业主车")
                        {
                            // 业主车 shares id "2" with 月租车.
                            chargeTypeId = "2";
                        }
                        else
                        {
                            //其它
                            chargeTypeId = "2";
                        }
                        // Empty laneIds and a fixed car type are sent for every group.
                        reqest.laneIds = "";
                        reqest.chargeTypeId = chargeTypeId;
                        carModel.carType = "小型车";
                        reqest.remark = "";
                        // The group name is built as "[EmpID]plate". For example, EmpID 15 with
                        // plate A12345 gives "[15]A12345". DeleteChepaiGroup rebuilds the same
                        // string to find the group, so both formats must stay in step.
                        reqest.groupName = string.Format("[{0}]{1}", drCmd[i]["EmpID"].ToString().Trim(), carModel.plateNumber);

                        //开始时间结束时间换算，优先改窗口授权时间
                        in_time = drCmd[i]["RuzhiRq"].ToString().Trim();
                        // When the window grant dates are present they take priority; the
                        // employee's entry and leave dates are used only when those are blank.
                        out_time = drCmd[i]["LiZhiRq"].ToString().Trim();
                        startTime = drCmd[i]["Start_date"].ToString().Trim();
                        endTime = drCmd[i]["End_date"].ToString().Trim();
                        if (startTime != "")
                        {
                            // Start_date arrives as a 16-character "yyyy-MM-dd HH:mm" string from
                            // CONVERT style 120, so re-formatting adds ":00" seconds. A value
                            // DateTime.Parse cannot read throws, and the row is marked -100.
                            reqest.startTime = DateTime.Parse(startTime).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (in_time != "")
                        {
                            reqest.startTime = DateTime.Parse(in_time).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            // Falls back to a fixed early start when neither date source has a
                            // value.
                            reqest.startTime = "2020-01-01 00:00:00";
                        }
                        if (endTime != "")
                        {
                            reqest.endTime = DateTime.Parse(endTime).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (out_time != "")
                        {
                            reqest.endTime = DateTime.Parse(out_time).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            // Falls back to a fixed far-future end when neither date source has a
                            // value.
                            reqest.endTime = "2050-01-01 00:00:00";
                        }

                        // The car is added only after every validation above has passed.
                        reqest.cars.Add(carModel);

                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        // A code of 0 marks the row 1; anything else stores the API message, or
                        // "失败" when it is blank, with OperSing -100.
                        if (Results.code == 0)
                        {
                            Updata(1, id, "上传成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception detail is logged; the row gets the generic
                        // integration-error remark and OperSing -100.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// 白名单组删除
        /// </summary>
        public void DeleteChepaiGroup()
        {
            string id = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Handles rows with CommandNum 105, sending only the park, token and group name.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 105));

            if (drCmd.Length > 0)
            {

                Model.ElveDor.fixedCar.Root_Delete reqest = null;
                Model.ElveDor.PostResult Results = null;
                string strurl = DBUtility.Util.MitenixUrl + strwhiteCarGroupDeleteUrl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        reqest = new Model.ElveDor.fixedCar.Root_Delete();
                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }
                        // Rebuilds the "[EmpID]plate" name in the same way AddChepaiGroup does.
                        // Unlike the other methods there is no plate check here, so a blank plate
                        // sends "[EmpID]" alone.
                        reqest.groupName = string.Format("[{0}]{1}", drCmd[i]["EmpID"].ToString().Trim(), drCmd[i]["Chepai"].ToString().Trim());
                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        // A code of 0 marks the row 1 with the group delete success text; any
                        // other code marks it -100.
                        if (Results.code == 0)
                        {
                            Updata(1, id, "车牌组删除成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged and marked -100 like the other action methods.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "车辆出记录信息删除异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// 远程开闸
        /// </summary>
        public void OpenDoor()
        {
            string id = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Rows with CommandNum 201 are open-gate commands.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 201));

            if (drCmd.Length > 0)
            {

                Model.ElveDor.gateControl reqest = null;
                Model.ElveDor.PostResult Results = null;
                string strurl = DBUtility.Util.MitenixUrl + gateControl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        reqest = new Model.ElveDor.gateControl();
                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        // lane_code exists only in tables loaded in mode "1" or with CmdType 2.
                        // For other tables this lookup throws, and the catch marks the row -100.
                        reqest.laneId = drCmd[i]["lane_code"].ToString().Trim();
                        // operateType "1" is what separates this request from CloseDoor's, which
                        // uses the same endpoint.
                        reqest.operateType = "1";
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        // The empty-token check comes after the lane lookup, so a missing
                        // lane_code column fails first, through the catch.
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }

                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        if (Results.code == 0)
                        {
                            // A code of 0 marks the command 1 with the open-gate success text.
                            Updata(1, id, "远程开闸成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exception detail goes to the network log and the row is marked -100.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "远程开闸异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// 远程关闸
        /// </summary>
        public void CloseDoor()
        {
            string id = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // Rows with CommandNum 200 are close-gate commands.
            DataRow[] drCmd = dtCommand.Select(string.Format(" CommandNum='{0}'", 200));

            if (drCmd.Length > 0)
            {

                Model.ElveDor.gateControl reqest = null;
                Model.ElveDor.PostResult Results = null;
                string strurl = DBUtility.Util.MitenixUrl + gateControl;
                for (int i = 0; i < drCmd.Length; i++)
                {
                    id = drCmd[i]["comid"].ToString().Trim();
                    try
                    {
                        reqest = new Model.ElveDor.gateControl();
                        reqest.parkingId = drCmd[i]["park_code"].ToString().Trim();
                        // The same lane_code rule as OpenDoor applies: this column lookup throws
                        // for tables that lack it.
                        reqest.laneId = drCmd[i]["lane_code"].ToString().Trim();
                        // operateType "2" is the only field that differs from OpenDoor's request
                        // body.
                        reqest.operateType = "2";
                        reqest.token = drCmd[i]["token"].ToString().Trim();
                        if (reqest.token == "")
                        {
                            Updata(-100, id, "车场Token不能为空");
                            continue;
                        }
                        string paramD = Newtonsoft.Json.JsonConvert.SerializeObject(reqest);
                        string jsonstr = GenHttpJson(strurl, paramD);
                        Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(jsonstr);
                        if (Results.code == 0)
                        {
                            // A code of 0 marks the command 1 with the close-gate success text.
                            Updata(1, id, "远程关闸成功");
                        }
                        else
                        {
                            Updata(-100, id, string.IsNullOrWhiteSpace(Results.msg) ? "失败" : Results.msg);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exception detail goes to the network log and the row is marked -100.
                        DBUtility.LogManage.WriteLog11(AllLogType.NetWork.ToString(), "远程关闸异常:" + ex.Message);
                        Updata(-100, id, "对接异常,请查看服务日志");
                    }
                }
            }
        }




        #region 数据库修改


        /// <summary>
        /// Writes the result of one command back to its row. It sets OperSing, the remark and the
        /// current time, and returns the affected row count from ExecuteSql. In mode "1" the table
        /// has no database prefix; in every other mode it is prefixed with [DBName]. Any value
        /// other than 0 takes the row out of the constructor's OperSing=0 selection.
        /// </summary>
        public int Updata(int newOperSing, string comid, string mge)
        {
            // A null message becomes empty; single quotes are removed, not doubled, so "it's" is
            // stored as "its".
            if (mge == null) mge = "";
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                sql = @"UPDATE  dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                // comid is placed into the statement as it stands, so it must be a plain numeric
                // id such as the comid values read from dtCommand.
                sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                sql = @"UPDATE  [{4}].dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            }
            return DBUtility.DbHelperSQL.ExecuteSql(sql);
        }



        /// <summary>
        /// Static version for callers outside this class. It takes the database name explicitly,
        /// brackets it only when it is not empty, and returns 0 instead of throwing when anything
        /// fails, including a null comid.
        /// </summary>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {
            string sql;
            int result = 0;
            try
            {
                sql = "";
                if (mge == null) mge = "";
                // A comma after the first character switches to an IN list. Example: "12,13" gives
                // ID in(12,13), while "12" gives ID=12. A string that starts with a comma has
                // IndexOf 0 and takes the single-id branch.
                if (comid.IndexOf(',') > 0)
                {


                    sql = @"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3}) ";
                    sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
                }
                else
                {
                    sql = @"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                    sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
                }
                result = DBUtility.DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception) { result = 0; }
            // This is ExecuteSql's count, or 0 after a caught exception, so callers cannot tell a
            // failure apart from a statement that matched no rows.
            return result;
        }
        /// <summary>
        /// 上传后调用，修改命令状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {
            string sql;
            int result = 0;
            try
            {
                sql = "";
                if (mge == null) mge = "";
                // Uses the same comma rule as Updata to choose between an IN list and a single id.
                if (comid.IndexOf(',') > 0)
                {
                    sql = @"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5} WHERE  ID in({3}) ";
                    sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].", newOperSing == 1 ? 1 : 0);
                }
                else
                {
                    sql = @"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5}  WHERE  ID={3}";
                    sql = string.Format(sql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].", newOperSing == 1 ? 1 : 0);
                }
                result = DBUtility.DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception) { result = 0; }
            // Returns the affected row count, or 0 when an exception was caught.
            return result;
        }
        /// <summary>
        /// 增加后，删除车场，将指定车牌的命令状态修改为未操作
        /// </summary>
        /// <param name="MachineID"></param>
        /// <param name="Chepai"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            try
            {
                string sql = @"UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ";
                // The HasAdd value written is the literal 0 passed here, not newOperSing.
                sql = string.Format(sql, DBName == "" ? "" : "[" + DBName + "].", 0, MachineID, Chepai);
                return DBUtility.DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                // Any exception, such as a malformed Chepai list, is turned into a return value of
                // 0.
                return 0;
            }
        }
        /// <summary>
        /// 增加后，删除车场，将命令状态修改为未操作
        /// </summary>
        /// <param name="MachineID"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID,  string DBName)
        {
            try
            {
                string sql = @"UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ";
                // As in the plate overload, the literal 0 is what gets written to HasAdd.
                sql = string.Format(sql, DBName == "" ? "" : "[" + DBName + "].", 0, MachineID);
                return DBUtility.DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                // Failures return 0, the same value as a statement that matched no rows.
                return 0;
            }
        }



        #endregion
    }
}
