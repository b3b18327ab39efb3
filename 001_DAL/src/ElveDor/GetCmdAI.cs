/*
 * Loads up to ten pending rows (OperSing=0) from tb_iocar_cmd for one device, park or lane when an
 * instance is constructed, and keeps them in dtCommand. The public command methods then pick rows
 * by CommandNum: 101 and 103 send white_vip add and delete requests, and 201 and 200 send
 * operate_liftrod open and close requests. Each request body is signed by GetSign with the row's
 * token and posted as JSON through GenHttpJson to a path under Util.MitenixUrlAI. Each row's
 * outcome is written back through Updata as OperSing 1 on a reported success or -100 on any
 * failure, together with a remark. The static Updata, UpdataForAdd and UpdataHasAdd overloads
 * update the same table by ID list or by machine without a loaded instance, and turn comma lists
 * into parameters through BuildInParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using RestSharp;
using Newtonsoft.Json;
using Model;
using System.Data.OleDb;


namespace DAL.ElveDor
{
    /// <summary>
    /// An instance works on one batch. The query runs once in the constructor, so rows it marks as
    /// processed stay in dtCommand until a new instance is built.
    /// </summary>
    public class GetCmdAI
    {
        /// <summary>
        /// Device row given to the constructor. It supplies DBName, cam_id, park_id and lane_id for
        /// the query filters.
        /// </summary>
        private Model.ElveDor.tb_iocar_dev LTPCacheInfo;
        /// <summary>
        /// mac设备的个数
        /// </summary>
        public int count = 0;

        /// <summary>
        /// Read from Util when the instance is created. It chooses the query shape in the
        /// constructor and the table prefix in the instance Updata. Values other than 1 to 4 leave
        /// dtCommand empty.
        /// </summary>
        private string SiteAndAttendance = Util.SiteAndAttendance;

        /// <summary>
        /// Upper limit fed into each SELECT TOP. Rows are ordered by mp.ID, so any further pending
        /// commands are left for a later instance.
        /// </summary>
        int TOPcount = 10;

        /// <summary>
        /// Prefix for table names in the queries. When it is empty, the constructor queries use the
        /// connection's default database.
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// Starts as an empty table, so the Rows.Count check in each command method returns early
        /// when no query ran.
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        /// <summary>
        ///  白名单新增
        /// </summary>
        private string strwhiteCarAddUrl = "/public/vip/white";


        /// <summary>
        /// Shared by OpenDoor and CloseDoor. The operate field in the body tells them apart.
        /// </summary>
        private string strgateControlUrl = "/public/gate/liftrod";

        private string gateControl = "/public/visitor/do";
        private string strBlackCarAddUrl = "/public/vip/downBlack";

        /// <summary>
        /// Queries the database at once. CmdType matters only when SiteAndAttendance is 2, 3 or 4:
        /// 0 filters by mp.cam_id, 1 by park_id alone, and 2 by park_id and lane_id. Only these
        /// three values build a query.
        /// </summary>
        public GetCmdAI(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, Int32 CmdType)
        {
            LTPCacheInfo = _LTPCacheInfo;

            // Mode 1 reads park_id, cam_id and token from the device table itself and fills
            // chepaitype with fixed text. It selects no park_code column and no lane columns,
            // although the command methods read them.
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;

                // The database is queried only when Mac.GetCacheHasCommad reports pending
                // commands. Mode 1 passes the parsed cam_id, so a non-numeric cam_id throws
                // FormatException here.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {
                    // CONVERT to VARCHAR(16) with style 120 cuts the dates to "yyyy-mm-dd hh:mi".
                    // AddChepai and DeleteChepai later read this text back with DateTime.Parse.
                    string strSql = string.Format(@"SELECT top {1}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=2 AND mc.deleted=0  and mc.cam_id=@cam_id  and mp.OperSing=0
                order by  mp.ID"
                   , DBName == "" ? "" : DBName + "."//0
                   , TOPcount//1
                   , LTPCacheInfo.DeptID);

                    // cam_id is bound as a string parameter and is not formatted into the SQL
                    // text.
                    SqlParameter[] parameters = { new SqlParameter("@cam_id", _LTPCacheInfo.cam_id + "") };

                    dtCommand = DbHelperSQL.Query(strSql, parameters).Tables[0];
                }
                else
                {
                    // Reset to an empty table so the command methods return without doing
                    // anything.
                    dtCommand = new DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;

                // Modes 2 to 4 pass 0 instead of a camera id to the pending-command check.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, 0, DBName))
                {
                    string strSql = "";
                    SqlParameter[] parameters = new SqlParameter[0];
                    if (CmdType == 0) //摄像机
                    {
                        // Camera query. The token and park_code come from the ParkType category
                        // row joined on mp.park_id (its M3 and CategoryCode). The filter requires
                        // mc.produceType=2, yet the result reports produceType as the constant 1.
                        strSql = string.Format(@"SELECT top {1}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,F.CategoryCode as park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE mc.produceType=2 AND F.deleted=0  and mp.cam_id=@cam_id  and mp.OperSing=0
                    order by  mp.ID"
                        , DBName == "" ? "" : DBName + "."//0
                        , TOPcount);//1
                        // Only @cam_id is needed, because the database prefix is already formatted
                        // into the SQL.
                        parameters = new SqlParameter[] { new SqlParameter("@cam_id", _LTPCacheInfo.cam_id + "") };
                    }
                    else if (CmdType == 1)  //停车场
                    {
                        // Park query. It has no device join, so it matches commands for every
                        // device in the park and returns cam_id as an empty string.
                        strSql = string.Format(@"SELECT top {1}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,F.CategoryCode as park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id=@park_id  and mp.OperSing=0
                    order by  mp.ID"
                     , DBName == "" ? "" : DBName + "."//0
                     , TOPcount);//1
                        parameters = new SqlParameter[] { new SqlParameter("@park_id", _LTPCacheInfo.park_id + "") };
                    }
                    else if (CmdType == 2) // 通道
                    {
                        // Lane query. The extra ParkLane category join supplies lane_code and
                        // lane_name, which OpenDoor and CloseDoor read. None of the other query
                        // shapes returns these columns.
                        strSql = string.Format(@"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,F.CategoryCode as park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code,H.CategoryName AS lane_name
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE mc.produceType=2 AND F.deleted=0  and mp.park_id=@park_id  and mc.lane_id=@lane_id AND  mp.OperSing=0
                        order by  mp.ID"
                         , DBName == "" ? "" : DBName + "."//0
                         , TOPcount//1
                      );
                        parameters = new SqlParameter[] {
                            new SqlParameter("@park_id", _LTPCacheInfo.park_id + ""),
                            new SqlParameter("@lane_id", _LTPCacheInfo.lane_id + "")
                        };
                    }

                    // Tables[0] holds the single result set of the SELECT.
                    dtCommand = DbHelperSQL.Query(strSql, parameters).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else
            {
                // Unknown site mode: there is nothing to process.
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// Leaves dtCommand as the empty table it was initialized with, and leaves LTPCacheInfo
        /// null. The command methods therefore return at once on this instance.
        /// </summary>
        public GetCmdAI(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, bool bol)
        {

        }

        /// <summary>
        /// Posts paramData as a JSON body to postUrl and returns the raw response content. When an
        /// exception occurs, the inner catch returns the exception message itself. Callers then try
        /// to deserialize that text as JSON, which throws, and their own catch marks the row -100.
        /// </summary>
        private string GenHttpJson(string postUrl, string paramData)
        {
            string ret = string.Empty;
            try
            {
                try
                {
                    var client = new RestClient(postUrl);

                    var request = new RestRequest(Method.POST);

                    // A RequestBody parameter with a JSON content type makes RestSharp send
                    // paramData unchanged as the body.
                    request.AddParameter("application/json", paramData, ParameterType.RequestBody);
                    request.AddHeader("Content-Type", "application/json");
                    // execute the request
                     IRestResponse response = client.Execute(request);
                    
                    ret = response.Content;

                    return ret;
                    
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            catch (Exception ex)
            {
                ret = string.Format("{{\"code\": -2,\"msg\" : \"{0}\"}}", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 白名单新增
        /// </summary>
        public void AddChepai()
        {
            string comid = "";
            string park_code = "";
            string token = "";
            string begin_time = "";
            string end_time = "";

            // Returns early when the constructor loaded no rows.
            if (dtCommand.Rows.Count == 0) return;

            // DataTable.Select filters on the CommandNum column, and 101 selects add requests. The
            // rows keep their table order, which is by mp.ID.
            DataRow[] dsCards = dtCommand.Select(string.Format(" CommandNum='{0}'", 101));
            if (dsCards.Length > 0)
            {
                // These defaults are used only when a row has no date. They are replaced below
                // whenever Start_date or End_date has text.
                long begin_time_def = 1577808000;//2020-1-1  00:00
                long end_time_def = 	2556115140;//2050-12-30 12:59
                Model.GarbeNix.white_vip.Root root = null;
                Model.GarbeNix.white_vip.Data data = null;


                Model.GarbeNix.RequestBackBase ret = null;

                // Adds and deletes post to the same white_vip path. Only operate_type differs
                // between them.
                string postUrl = Util.MitenixUrlAI + strwhiteCarAddUrl;

                for (int iRow = 0; iRow < dsCards.Length; iRow++)
                {

                    // comid is read before the try so the catch can mark the same row as failed.
                    comid = dsCards[iRow]["comid"].ToString().Trim();
                    try
                    {
                        park_code = dsCards[iRow]["park_code"].ToString().Trim();

                        root = new Model.GarbeNix.white_vip.Root();
                        root.service_name = "white_vip";
                        root.park_id = park_code;
                        data = new Model.GarbeNix.white_vip.Data();
                        // Here operate_type 1 means add. DeleteChepai sends 3 to the same
                        // endpoint.
                        data.operate_type = 1;
                        data.card_id = dsCards[iRow]["EmpID"].ToString().Trim();
                        token = dsCards[iRow]["token"].ToString().Trim();

                        // A row without a token cannot be signed. It is marked -100 and skipped,
                        // and no request is sent.
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }
                        data.car_number = dsCards[iRow]["Chepai"].ToString().Trim();
                        data.user_name = dsCards[iRow]["name"].ToString().Trim();
                        data.mobile = dsCards[iRow]["ShoujiHaoma"].ToString().Trim();
                        data.car_location = "";
                        data.end_type = 1;

                        data.e_time = end_time_def;
                        end_time = dsCards[iRow]["End_date"].ToString().Trim();
                        data.b_time = begin_time_def;
                        begin_time = dsCards[iRow]["Start_date"].ToString().Trim();

                        if (string.IsNullOrWhiteSpace(begin_time))
                        {
                            data.b_time = begin_time_def;
                        }
                        // When Start_date has text, it is parsed and turned into a timestamp by
                        // DateTimeUtil, replacing the default. Text that cannot be parsed throws,
                        // and the catch marks the row -100.
                        if (!string.IsNullOrWhiteSpace(begin_time))
                        {
                            data.b_time = DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(begin_time));
                        }
                        // End_date works the same way. An empty value keeps end_time_def.
                        if (!string.IsNullOrWhiteSpace(end_time))
                        {
                            data.e_time = DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(end_time));
                        }
                        data.auth_pass_id = "";


                        // The plate is checked only after the dates are parsed. A row with no
                        // plate and a bad date is therefore reported as an exception rather than
                        // as a missing plate.
                        if (data.car_number == "")
                        {
                            Updata(-100, comid, "车牌号不能为空");
                            continue;
                        }


                        root.data = data;
                        // The signature covers only the serialized data object, not the Root
                        // wrapper. data is not changed after signing, so the serialized root
                        // carries the same values that were signed.
                        root.sign = GetSign(token, JsonConvert.SerializeObject(data));
                        string strRet = JsonConvert.SerializeObject(root);


                        string ret_json = GenHttpJson(postUrl, strRet);



                        // Non-JSON text, such as an exception message from GenHttpJson, makes
                        // deserialization throw. An empty response gives null, and then reading
                        // ret.state throws. In both cases the catch marks the row.
                        ret = JsonConvert.DeserializeObject<Model.GarbeNix.RequestBackBase>(ret_json);


                        // Only state 1 counts as success. Any other state stores errmsg, or a
                        // fixed failure text when errmsg is blank.
                        if (ret.state == 1)
                        {
                            Updata(1, comid, "上传成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(ret.errmsg) ? "失败" : ret.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and a fixed remark is stored. The row moves to
                        // -100, which the OperSing=0 filter excludes, so it is not fetched again.
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.出入记录信息上报异常.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// 白名单删除
        /// </summary>
        public void DeleteChepai()
        {
            string comid = "";
            string park_code = "";
            string token = "";
            string begin_time = "";
            string end_time = "";

            if (dtCommand.Rows.Count == 0) return;

            // 103 selects delete requests. Each body is built exactly as in AddChepai, including
            // the dates and the plate check, but with operate_type 3.
            DataRow[] dsCards = dtCommand.Select(string.Format(" CommandNum='{0}'", 103));
            if (dsCards.Length > 0)
            {
                long begin_time_def = 1577808000;//2020-1-1  00:00
                long end_time_def = 2556115140;//2050-12-30 12:59
                Model.GarbeNix.white_vip.Root root = null;
                Model.GarbeNix.white_vip.Data data = null;


                Model.GarbeNix.RequestBackBase ret = null;

                // Deletes go to the same path as adds.
                string postUrl = Util.MitenixUrlAI + strwhiteCarAddUrl;

                for (int iRow = 0; iRow < dsCards.Length; iRow++)
                {

                    comid = dsCards[iRow]["comid"].ToString().Trim();
                    try
                    {
                        park_code = dsCards[iRow]["park_code"].ToString().Trim();

                        root = new Model.GarbeNix.white_vip.Root();
                        root.service_name = "white_vip";
                        root.park_id = park_code;
                        data = new Model.GarbeNix.white_vip.Data();
                        // Here operate_type 3 means delete on the white_vip service.
                        data.operate_type = 3;
                        data.card_id = dsCards[iRow]["EmpID"].ToString().Trim();
                        token = dsCards[iRow]["token"].ToString().Trim();

                        // As in AddChepai, a row with no token is marked -100 and gets no request.
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }
                        data.car_number = dsCards[iRow]["Chepai"].ToString().Trim();
                        data.user_name = dsCards[iRow]["name"].ToString().Trim();
                        data.mobile = dsCards[iRow]["ShoujiHaoma"].ToString().Trim();
                        data.car_location = "";
                        data.end_type = 1;

                        data.e_time = end_time_def;
                        end_time = dsCards[iRow]["End_date"].ToString().Trim();
                        data.b_time = begin_time_def;
                        begin_time = dsCards[iRow]["Start_date"].ToString().Trim();

                        if (string.IsNullOrWhiteSpace(begin_time))
                        {
                            data.b_time = begin_time_def;
                        }
                        if (!string.IsNullOrWhiteSpace(begin_time))
                        {
                            data.b_time = DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(begin_time));
                        }
                        if (!string.IsNullOrWhiteSpace(end_time))
                        {
                            data.e_time = DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(end_time));
                        }
                        data.auth_pass_id = "";


                        // Deletes without a plate are rejected as well.
                        if (data.car_number == "")
                        {
                            Updata(-100, comid, "车牌号不能为空");
                            continue;
                        }


                        root.data = data;
                        root.sign = GetSign(token, JsonConvert.SerializeObject(data));
                        string strRet = JsonConvert.SerializeObject(root);


                        string ret_json = GenHttpJson(postUrl, strRet);


                        ret = JsonConvert.DeserializeObject<Model.GarbeNix.RequestBackBase>(ret_json);


                        // The success test and remark rules match AddChepai.
                        if (ret.state == 1)
                        {
                            Updata(1, comid, "上传成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(ret.errmsg) ? "失败" : ret.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.出入记录信息上报异常.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }

        /// <summary>
        /// 开闸操作
        /// </summary>
        public void OpenDoor()
        {
            string comid = "";
            string token = "";
            string park_code = "";

            if (dtCommand.Rows.Count == 0) return;

            // 201 selects open-gate commands.
            DataRow[] dsOpen = dtCommand.Select(string.Format(" CommandNum='{0}'", 201));

            if (dsOpen.Length > 0)
            {
                // A single Root is reused for every row. Each pass sets every field that is sent
                // before the root is serialized.
                Model.GarbeNix.operate_liftrod.Root root = new Model.GarbeNix.operate_liftrod.Root();
                Model.GarbeNix.operate_liftrod.Data data = null;



                Model.GarbeNix.RequestBackBase ret = null;
                string postUrl = Util.MitenixUrlAI + strgateControlUrl;
                for (int j = 0; j < dsOpen.Length; j++)
                {
                    comid = dsOpen[j]["comid"].ToString().Trim();
                    try
                    {
                        data = new Model.GarbeNix.operate_liftrod.Data();
                        token = dsOpen[j]["token"].ToString().Trim();

                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }
                        park_code = dsOpen[j]["park_code"].ToString().Trim();
                        data.channel_name = dsOpen[j]["lane_name"].ToString().Trim();
                        // lane_code must parse as an int. A row that lacks the lane columns, or
                        // has non-numeric text, throws here and the catch marks it -100.
                        data.channel_id = int.Parse(dsOpen[j]["lane_code"].ToString().Trim());
                        data.device_id = dsOpen[j]["cam_id"].ToString().Trim();
                        // operate 1 opens the gate. CloseDoor sends 2 to the same path.
                        data.operate = 1;
                        // liftrod_id carries the command row's ID.
                        data.liftrod_id = comid;
                        root.data = data;
                        root.park_id = park_code;
                        root.service_name = "operate_liftrod";
                        root.sign = GetSign(token, JsonConvert.SerializeObject(data));
                        string strRet = JsonConvert.SerializeObject(root);


                        string ret_json = GenHttpJson(postUrl, strRet);


                        ret = JsonConvert.DeserializeObject<Model.GarbeNix.RequestBackBase>(ret_json);


                        

                        // Only state 1 is recorded as a successful remote open.
                        if (ret.state == 1)
                        {
                            Updata(1, comid, "远程开闸成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(ret.errmsg) ? "失败" : ret.errmsg);
                        }

                    }
                    catch (Exception ex)
                    {
                        // The open failure is logged, and the row gets the same fixed remark as
                        // the other methods.
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.出入记录信息上报异常.ToString(), "远程开闸异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");

                    }
                }
            }
        }



        /// <summary>
        /// 关闸操作
        /// </summary>
        public void CloseDoor()
        {
            string comid = "";
            string token = "";
            string park_code = "";

            if (dtCommand.Rows.Count == 0) return;

            // 200 selects close-gate commands. Apart from the operate value, the flow matches
            // OpenDoor.
            DataRow[] dsOpen = dtCommand.Select(string.Format(" CommandNum='{0}'", 200));

            if (dsOpen.Length > 0)
            {
                Model.GarbeNix.operate_liftrod.Root root = new Model.GarbeNix.operate_liftrod.Root();
                Model.GarbeNix.operate_liftrod.Data data = null;


                Model.GarbeNix.RequestBackBase ret = null;

                string postUrl = Util.MitenixUrlAI + strgateControlUrl;

                for (int j = 0; j < dsOpen.Length; j++)
                {
                    root.data = new Model.GarbeNix.operate_liftrod.Data();

                    comid = dsOpen[j]["comid"].ToString().Trim();
                    try
                    {
                        data = new Model.GarbeNix.operate_liftrod.Data();
                        token = dsOpen[j]["token"].ToString().Trim();

                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }
                        park_code = dsOpen[j]["park_code"].ToString().Trim();
                        data.channel_name = dsOpen[j]["lane_name"].ToString().Trim();
                        // The same lane_code requirement as in OpenDoor applies here.
                        data.channel_id = int.Parse(dsOpen[j]["lane_code"].ToString().Trim());
                        data.device_id = dsOpen[j]["cam_id"].ToString().Trim();
                        // operate 2 means close.
                        data.operate = 2;
                        data.liftrod_id = comid;
                        root.data = data;
                        root.park_id = park_code;
                        root.service_name = "operate_liftrod";
                        root.sign = GetSign(token, JsonConvert.SerializeObject(data));
                        string strRet = JsonConvert.SerializeObject(root);


                        string ret_json = GenHttpJson(postUrl, strRet);


                        ret = JsonConvert.DeserializeObject<Model.GarbeNix.RequestBackBase>(ret_json);


                        // Only state 1 is recorded as a successful remote close.
                        if (ret.state == 1)
                        {
                            Updata(1, comid, "远程关闸成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(ret.errmsg) ? "失败" : ret.errmsg);
                        }

                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.出入记录信息上报异常.ToString(), "远程关闸异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }




        /// <summary>
        /// Appends "key=" and the token directly after the JSON text, with no separator, then
        /// hashes it with Util.GetMD5LowerCode and upper-cases the hex. Example: data {"a":1} with
        /// token T hashes the string {"a":1}key=T.
        /// </summary>
        private string GetSign(string ukey, string jsonData)
        {

            var tmpConvert = jsonData + "key=" + ukey;
            var tmpMD5 = Util.GetMD5LowerCode(tmpConvert).ToUpper();
            return tmpMD5;

        }



        #region 标记
        /// <summary>
        /// 更新命令表的工作结果
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public int Updata(int newOperSing, string comid, string mge)
        {
            // A null message is stored as an empty remark.
            if (mge == null) mge = "";

            string cmdSql = "";
            // Mode 1 updates the connection's default database. Other modes qualify the table with
            // the bracketed DBName.
            if (SiteAndAttendance.Equals("1"))
            {
                // OperSing and the current time are formatted into the SQL text. The remark and ID
                // are bound as parameters, with single quotes removed from the remark.
                cmdSql = string.Format("UPDATE  dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@ID", newOperSing
                    , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                cmdSql = string.Format("UPDATE  [{2}].dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@ID", newOperSing
                    , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    , DBName);
            }
            SqlParameter[] parameters = {
                new SqlParameter("@remark", mge.Replace("'", "")),
                new SqlParameter("@ID", comid)
            };
            // Returns the number of affected rows, which is 0 when the ID matches nothing.
            int result = DbHelperSQL.ExecuteSql(cmdSql, parameters);
            return result;

        }

        /// <summary>
        /// 更新命令表的工作结果
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {

            // Any failure returns 0, the same value as no matching row.
            try
            {
                string cmdSql = "";
                if (mge == null) mge = "";
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                // IndexOf greater than 0 means there is a comma after the first character.
                // Example: "5,'7', 9" becomes ID in(@ID0,@ID1,@ID2) with values 5, 7 and 9. A
                // string that starts with a comma falls to the single-ID branch.
                if (comid.IndexOf(',') > 0)
                {
                    cmdSql = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID in({2}) ", newOperSing
                   , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                   , BuildInParameters(comid, "@ID", parameters)
                   , DBName == "" ? "" : "[" + DBName + "]."
                   );
                }
                else
                {
                    cmdSql = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID={2}", newOperSing
                  , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                  , "@ID"
                  , DBName == "" ? "" : "[" + DBName + "]."
                  );
                    // Outer spaces and quotes are trimmed, so "'12'" binds as 12.
                    parameters.Add(new SqlParameter("@ID", comid.Trim().Trim('\'').Trim()));
                }
                int result = DbHelperSQL.ExecuteSql(cmdSql, parameters.ToArray());
                return result;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 更新命令表的工作结果
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {

            try
            {
                string cmdSql = "";
                if (mge == null) mge = "";
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                // Same as the static Updata, but it also sets HasAdd: 1 when newOperSing is 1 and
                // 0 for any other value.
                if (comid.IndexOf(',') > 0)
                {
                    cmdSql = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={4} WHERE  ID in({2}) ", newOperSing
                   , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                   , BuildInParameters(comid, "@ID", parameters)
                   , DBName == "" ? "" : "[" + DBName + "]."
                   , newOperSing == 1 ? 1 : 0
                   );
                }
                else
                {
                    // Single-ID form. HasAdd follows the same rule, so a failure code such as -100
                    // leaves HasAdd at 0.
                    cmdSql = string.Format("UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={4}  WHERE  ID={2}", newOperSing
                  , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                  , "@ID"
                  , DBName == "" ? "" : "[" + DBName + "]."
                  , newOperSing == 1 ? 1 : 0);
                    parameters.Add(new SqlParameter("@ID", comid.Trim().Trim('\'').Trim()));
                }
                int result = DbHelperSQL.ExecuteSql(cmdSql, parameters.ToArray());
                return result;
            }
            catch (Exception)
            {
                // As in Updata, an exception and a miss both give 0.
                return 0;
            }
        }


        /// <summary>
        /// 更新已下载状态为0
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <param name="Chepai"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            // Sets HasAdd to 0 for this machine's rows whose Chepai is in the comma list.
            // MachineID is an int, so formatting it into the SQL adds only digits.
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The plate list is expanded into @Chepai0, @Chepai1 and so on by
                // BuildInParameters.
                string cmdSql = string.Format("UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ", DBName == "" ? "" : "[" + DBName + "]."
                , 0
                 , MachineID
                   , BuildInParameters(Chepai, "@Chepai", parameters)
                   );
                int result = DbHelperSQL.ExecuteSql(cmdSql, parameters.ToArray());
                return result;
            }
            catch (Exception)
            {
                return 0;
            }
        }



        /// <summary>
        /// 更新已下载状态为0
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {
                // Resets HasAdd on every command row of the machine, whatever the plate.
                string cmdSql = string.Format("UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ", DBName == "" ? "" : "[" + DBName + "]."
                , 0
                 , MachineID);
                int result = DbHelperSQL.ExecuteSql(cmdSql);
                return result;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static string BuildInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in values.Split(','))
            {
                // The name is taken from the count before the item is added, so numbering starts
                // at 0 and names are unique within one call.
                string name = prefix + names.Count;
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'').Trim()));
                names.Add(name);
            }
            return string.Join(",", names);
        }
        #endregion
    }
}
