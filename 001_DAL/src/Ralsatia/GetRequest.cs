/*
 * Turns the lowest-ID pending command queued for one device in MachineOperComm into a JSON request
 * for that device, or closes it as rejected. The first constructor reads at most one row with
 * OperSing = 0 into dtCommand, choosing the query by the global SiteAndAttendance mode. Each Get
 * method then filters that table by its own CommandNum code, so at most one of them finds the row.
 * Person uploads also pass person data and status through the cache class. Updata writes the
 * outcome back to the command row: 100 while the command is being sent, -100 when it is rejected.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using DBUtility;
using Model;

namespace DAL.Ralsatia
{
    /// <summary>
    /// Each instance holds a snapshot of one device's pending command, taken at construction; later
    /// Updata calls change the database but not dtCommand.
    /// </summary>
    public class GetRequest
    {
        private LTPCache LTPCacheInfo;

        /// <summary>
        /// Copied from DBUtility.Util once per instance by this field initializer, before either
        /// constructor body runs. "1", "3" and all other values take different branches in the
        /// person upload methods, and the first constructor loads nothing for values outside "1" to
        /// "4".
        /// </summary>
        private string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;

        public int count;

        /// <summary>
        /// Database name used to qualify table names; an empty name leaves tables unqualified. In
        /// modes other than "1", Updata wraps it in brackets.
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// Holds at most one command row because both queries use TOP 1. It is never null, since
        /// every constructor path assigns a table, which is empty when nothing is pending.
        /// </summary>
        protected System.Data.DataTable dtCommand = new System.Data.DataTable();

        public GetRequest(LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;

            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;

                // In mode "1" the cache check gates the query: when it returns false, no SQL runs
                // and the instance holds no command. Area goes through int.Parse, so a non-numeric
                // Area throws FormatException.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // {0} becomes DBName plus a dot, so DBName "Kq" gives
                    // "Kq.dbo.MachineOperComm", or nothing when the name is empty. MachineRight is
                    // remapped so that stored 2, 3 and 4 become 1, 2 and 3, and NULL or any other
                    // value becomes 1; this keeps the later int.Parse of that column valid.
                    // EmpInfo and MachineUser are left joins here, so a command with no employee
                    // still comes back with null person columns. The row must also match the
                    // device's area.
                    string strSql = string.Format(
@"SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {0}dbo.MachineOperComm mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType AND mc.Area=@area
                order by  mp.ID"
                        , DBName == "" ? "" : DBName + ".");
                    // A null machine_sn is sent as an empty string. A null devType becomes SQL
                    // NULL, which the "=" comparison never matches, so no row comes back in that
                    // case.
                    SqlParameter[] parameters = {
                        new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                        new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value),
                        new SqlParameter("@area", (object)Convert.ToString(LTPCacheInfo.DeptID) ?? "")
                    };
                    // Only the first result table is kept; because of TOP 1, the Get methods see a
                    // single command at most.
                    dtCommand = DbHelperSQL.Query(strSql, parameters).Tables[0];
                }
                else
                {
                    dtCommand = new System.Data.DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {

                DBName = _LTPCacheInfo.DBName;
                // Unlike mode "1", EmpInfo is an inner join, so commands without an employee row
                // never come back. Face template bytes come from RsEmpPhoto, and wmAcTime time
                // windows are converted to HH:mm:ss text (style 108). Ordering by ef.FK desc puts
                // commands for flagged employees ahead of older unflagged ones. The card number
                // comes from EmpInfo.cardnumber, and there is no area filter.
                string strSql = string.Format(
                    @" SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight, 
                r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,ef.EmpPhotoNow,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {0}dbo.MachineOperComm mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {0}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {0}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType  
                order by   ef.FK desc,mp.ID"
                    , DBName == "" ? "" : DBName + ".");
                SqlParameter[] parameters = {
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value)
                };

                dtCommand = DbHelperSQL.Query(strSql, parameters).Tables[0];
            }
            else
            {
                // Any other mode leaves an empty table, so every Get method returns an empty
                // string.
                dtCommand = new System.Data.DataTable();
            }
        }



        /// <summary>
        /// Builds an instance with no command loaded and no database read. Because dtCommand is
        /// empty, the Get methods return empty strings, but Updata still works against DBName.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo, bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new System.Data.DataTable();
        }

        /// <summary>
        /// Builds a loadPersonInfo request whose req_id is the command ID. It passes status code 3
        /// to GetCacheEmpStatus and the command ID to GetCacheEmpComid, both keyed by device serial
        /// and trimmed person ID. The ID is trimmed only for the cache calls and is sent as given;
        /// a null ID throws at Trim.
        /// </summary>
        public string HasEpsItem(string sn, string PersonID, int comid)
        {
            Model.Ralsatia.loadPersonInfo.Root model = new Model.Ralsatia.loadPersonInfo.Root();

            model.method = "loadPersonInfo";

            model.req_id = comid;
            model.@params = new Model.Ralsatia.loadPersonInfo.Params();

            model.@params.PersonID = PersonID;

            cache.GetCacheEmpStatus(sn, PersonID.Trim(), 3);
            cache.GetCacheEmpComid(sn, comid, PersonID.Trim());//获取上传指令的comid
            string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            return strJson;
        }

        /// <summary>
        /// Handles command 105 according to a status read from the cache for this device and
        /// person. Status 0 returns the loadPersonInfo JSON from HasEpsItem and stores the full
        /// BasePersons record in the cache under "DBName|PersonID" instead of sending it. Status 1
        /// sends a pushChangePersons insert, status 2 an update, and any other status returns an
        /// empty string. Unlike GetAddempsItemNew, this method never marks the row as in progress.
        /// </summary>
        public string GetAddempsItem(string sn)
        {
            string strJson = "";
            // The row is matched on CommandNum text "105". With at most one row loaded, AddDrs
            // holds zero or one entries, and only index 0 is read.
            System.Data.DataRow[] AddDrs = dtCommand.Select(string.Format("CommandNum='{0}'", "105"));
            if (AddDrs.Length > 0)
            {
                Model.Ralsatia.pushChangePersons.Root model = new Model.Ralsatia.pushChangePersons.Root();

                var BSPath = DBUtility.Util.BSPath;
                string PhotoNow = string.Empty;

                Model.Ralsatia.BasePersons data = null;

                Model.Ralsatia.pushChangePersons.InsertPersons InsertPersons = new Model.Ralsatia.pushChangePersons.InsertPersons();

                Model.Ralsatia.pushChangePersons.RemovePersons model_da = new Model.Ralsatia.pushChangePersons.RemovePersons();

                Model.Ralsatia.pushChangePersons.UpdatePersons model_up = new Model.Ralsatia.pushChangePersons.UpdatePersons();



                int status = 0;
                string num = AddDrs[0]["remark"].ToString();
                status = cache.GetCacheEmpStatus(sn, AddDrs[0]["user_id"].ToString().Trim(), 0);
                string IC = string.Empty;
                string ListItem = string.Empty;

                if (SiteAndAttendance.Equals("1"))//专用消费机
                {
                    model.method = "pushChangePersons";
                    model.@params = new Model.Ralsatia.pushChangePersons.Params();

                    model.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    model.@params.SyncMode = 2;
                    var _comid = int.Parse(AddDrs[0]["comid"].ToString());
                    model.req_id = _comid;
                    //判断更新类型
                    if (status == 0)
                    {
                        data = new Model.Ralsatia.BasePersons();
                        data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        // For status 0, this loadPersonInfo JSON is the message returned; the
                        // fields filled after it go only into the cached record.
                        strJson = this.HasEpsItem(sn, data.PersonID, _comid);//查询指令上传超时
                        data.PersonType = 1;
                        data.PersonName = AddDrs[0]["name"].ToString().Trim();
                        data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                        IC = AddDrs[0]["IC"].ToString().Trim();
                        // An IC value of exactly 15 or 18 characters is not used as the card ID:
                        // an 18-character value gives ICCardID "", while a 10-character value is
                        // sent unchanged.
                        if (IC.Length == 15 || IC.Length == 18)
                        {
                            data.ICCardID = "";
                        }
                        else
                        {
                            data.ICCardID = IC;
                        }

                        data.Password = AddDrs[0]["Password"].ToString().Trim();
                        data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                        PhotoNow = AddDrs[0]["EmpPhotoNow"].ToString();

                        // The stored photo path uses forward slashes. It is switched to
                        // backslashes and appended to BSPath, so BSPath "D:\site" with
                        // "photo/1.jpg" reads "D:\site\photo\1.jpg" and sends its Base64 content.
                        var path = PhotoNow.Replace("/", "\\");
                        string abpath = DBUtility.Util.GetBase64FromImage(BSPath + "\\" + path);
                        data.PersonPicture = abpath;

                        // The cache key joins database and person ID, so DBName "Kq" and PersonID
                        // "0012" give "Kq|0012"; the same person ID in two databases keeps
                        // separate entries.
                        ListItem = string.Format("{0}|{1}", DBName, data.PersonID);
                        cache.GetCacheEmp(ListItem, data);
                    }
                    else if (status == 1)
                    {
                        InsertPersons.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        InsertPersons.PersonType = 1;
                        model.@params.InsertPersons.Add(InsertPersons);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }
                    else if (status == 2)
                    {
                        //修改人员数据
                        model_up.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        model_up.PersonType = 1;
                        model.@params.UpdatePersons.Add(model_up);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return strJson;

                }
                else if (SiteAndAttendance.Equals("3"))//上传卡机
                {

                    // This branch takes the same steps as mode "1", but its row comes from the
                    // mode 2–4 query. The picture is still read from the EmpPhotoNow file on disk,
                    // not from the face_template bytes that query also returns.
                    model.method = "pushChangePersons";
                    model.@params = new Model.Ralsatia.pushChangePersons.Params();

                    model.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    model.@params.SyncMode = 2;
                    var _comid = int.Parse(AddDrs[0]["comid"].ToString());
                    model.req_id = _comid;
                    //判断更新类型
                    if (status == 0)
                    {
                        data = new Model.Ralsatia.BasePersons();
                        data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        strJson = this.HasEpsItem(sn, data.PersonID, _comid);//查询指令上传超时
                        data.PersonType = 1;
                        data.PersonName = AddDrs[0]["name"].ToString().Trim();
                        data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                        IC = AddDrs[0]["IC"].ToString().Trim();
                        if (IC.Length == 15 || IC.Length == 18)
                        {
                            data.ICCardID = "";
                        }
                        else
                        {
                            data.ICCardID = IC;
                        }

                        data.Password = AddDrs[0]["Password"].ToString().Trim();
                        data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                        PhotoNow = AddDrs[0]["EmpPhotoNow"].ToString();

                        var path = PhotoNow.Replace("/", "\\");
                        string abpath = DBUtility.Util.GetBase64FromImage(BSPath + "\\" + path);
                        data.PersonPicture = abpath;

                        ListItem = string.Format("{0}|{1}", DBName, data.PersonID);
                        cache.GetCacheEmp(ListItem, data);
                    }
                    else if (status == 1)
                    {
                        InsertPersons.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        InsertPersons.PersonType = 1;
                        model.@params.InsertPersons.Add(InsertPersons);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }
                    else if (status == 2)
                    {
                        //修改人员数据
                        model_up.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        model_up.PersonType = 1;
                        model.@params.UpdatePersons.Add(model_up);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return strJson;
                }
                else//门禁
                {
                    // Reached for every mode other than "1" and "3".
                    model.method = "pushChangePersons";
                    model.@params = new Model.Ralsatia.pushChangePersons.Params();

                    model.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    model.@params.SyncMode = 2;
                    var comid = int.Parse(AddDrs[0]["comid"].ToString());
                    model.req_id = comid;
                    //判断更新类型
                    if (status == 0)
                    {
                        // FK must hold boolean text such as True or False. A DBNull value prints
                        // as an empty string, and bool.Parse then throws FormatException.
                        bool FK = bool.Parse(AddDrs[0]["FK"].ToString());

                        // A person whose Status is not "1" is rejected unless FK is set. The
                        // command gets OperSing -100 with the reason text, and an empty string is
                        // returned, so nothing is sent.
                        if (AddDrs[0]["Status"].ToString() != "1" && !FK)
                        {
                            Updata(-100, comid, "人员已删除或离职");
                            return strJson;
                        }

                        data = new Model.Ralsatia.BasePersons();
                        data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        strJson = this.HasEpsItem(sn, data.PersonID, comid);//查询指令上传超时
                        data.PersonType = 1;
                        data.PersonName = AddDrs[0]["name"].ToString().Trim();
                        data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                        IC = AddDrs[0]["IC"].ToString().Trim();
                        if (IC.Length == 15 || IC.Length == 18)
                        {
                            data.ICCardID = "";
                        }
                        else
                        {
                            data.ICCardID = IC;
                        }

                        //标记为补卡操作
                        if (IC.IndexOf("FK") >= 0)
                        {
                            // When the card value contains "FK" and the employee is flagged, no
                            // card ID is sent. The same marker without the flag is sent as is,
                            // unless its length is 15 or 18.
                            if (FK)
                            {
                                data.ICCardID = "";
                            }
                        }

                        data.Password = AddDrs[0]["Password"].ToString().Trim();
                        data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                        // DBNull.ToString() is empty, so a person with no RsEmpPhoto row keeps
                        // PersonPicture unset. A byte[] value prints its non-empty type name, so
                        // the cast below runs only when bytes are present.
                        string ast_face_template = AddDrs[0]["face_template"].ToString();
                        if (ast_face_template != "")
                        {
                            byte[] face_templateByte = (byte[])AddDrs[0]["face_template"];
                            data.PersonPicture = System.Convert.ToBase64String(face_templateByte);
                        }

                        ListItem = string.Format("{0}|{1}", DBName, data.PersonID);
                        cache.GetCacheEmp(ListItem, data);
                    }
                    else if (status == 1)
                    {
                        InsertPersons.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        InsertPersons.PersonType = 1;
                        model.@params.InsertPersons.Add(InsertPersons);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }
                    else if (status == 2)
                    {
                        //修改人员数据
                        model_up.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                        model_up.PersonType = 1;
                        model.@params.UpdatePersons.Add(model_up);
                        strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    }

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return strJson;
                }
            }

            return strJson;
        }


        /// <summary>
        /// 新接口上传人员
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetAddempsItemNew(string sn)
        {
            // Sends the whole person record in a single pushPerson message, with DeviceId set to
            // the serial and req_id as a string. It reads no cache status, so a pending 105 row
            // always yields a message unless the door-branch check rejects it.
            string strJson = "";
            System.Data.DataRow[] AddDrs = dtCommand.Select(string.Format("CommandNum='{0}'", "105"));
            if (AddDrs.Length > 0)
            {
                Model.Ralsatia.pushPerson.Root model = new Model.Ralsatia.pushPerson.Root();
                var BSPath = DBUtility.Util.BSPath;
                string IC = string.Empty;

                Model.Ralsatia.BasePersons data = null;

                int _comid = int.Parse(AddDrs[0]["comid"].ToString());
                string num = AddDrs[0]["remark"].ToString();

                if (SiteAndAttendance.Equals("1"))//专用消费机
                {
                    model.method = "pushPerson";
                    model.@params = new Model.Ralsatia.pushPerson.@params();
                    model.req_id = _comid.ToString();

                    data = new Model.Ralsatia.BasePersons();
                    data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                    // Called for its cache calls; the JSON it returns is replaced by the
                    // pushPerson serialization below.
                    strJson = this.HasEpsItem(sn, data.PersonID, _comid);//查询指令上传超时

                    data.PersonType = 1;
                    data.PersonName = AddDrs[0]["name"].ToString().Trim();
                    data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                    IC = AddDrs[0]["IC"].ToString().Trim();
                    if (IC.Length == 15 || IC.Length == 18)
                    {
                        data.ICCardID = "";
                    }
                    else
                    {
                        data.ICCardID = IC;
                    }

                    data.Password = AddDrs[0]["Password"].ToString().Trim();
                    data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                    string PhotoNow = AddDrs[0]["EmpPhotoNow"].ToString();

                    var path = PhotoNow.Replace("/", "\\");
                    string abpath = DBUtility.Util.GetBase64FromImage(BSPath + "\\" + path);
                    data.PersonPicture = abpath;

                    model.@params.Person = data;
                    model.@params.DeviceId = sn;
                    strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else if (SiteAndAttendance.Equals("3"))//考勤机
                {

                    model.method = "pushPerson";
                    model.@params = new Model.Ralsatia.pushPerson.@params();
                    model.req_id = _comid.ToString();

                    data = new Model.Ralsatia.BasePersons();
                    data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                    strJson = this.HasEpsItem(sn, data.PersonID, _comid);//查询指令上传超时

                    data.PersonType = 1;
                    data.PersonName = AddDrs[0]["name"].ToString().Trim();
                    data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                    IC = AddDrs[0]["IC"].ToString().Trim();
                    if (IC.Length == 15 || IC.Length == 18)
                    {
                        data.ICCardID = "";
                    }
                    else
                    {
                        data.ICCardID = IC;
                    }

                    data.Password = AddDrs[0]["Password"].ToString().Trim();
                    data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                    string PhotoNow = AddDrs[0]["EmpPhotoNow"].ToString();

                    var path = PhotoNow.Replace("/", "\\");
                    string abpath = DBUtility.Util.GetBase64FromImage(BSPath + "\\" + path);
                    data.PersonPicture = abpath;

                    model.@params.Person = data;
                    model.@params.DeviceId = sn;
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                }
                else//门禁
                {

                    model.method = "pushPerson";
                    model.@params = new Model.Ralsatia.pushPerson.@params();
                    model.req_id = _comid.ToString();
                    bool FK = bool.Parse(AddDrs[0]["FK"].ToString());

                    // Same rejection rule as in GetAddempsItem. Returning here also skips the
                    // in-progress update at the end of the method.
                    if (AddDrs[0]["Status"].ToString() != "1" && !FK)
                    {
                        Updata(-100, _comid, "人员已删除或离职");
                        return strJson;
                    }

                    data = new Model.Ralsatia.BasePersons();
                    data.PersonID = AddDrs[0]["user_id"].ToString().Trim();
                    strJson = this.HasEpsItem(sn, data.PersonID, _comid);//查询指令上传超时

                    data.PersonType = 1;
                    data.PersonName = AddDrs[0]["name"].ToString().Trim();
                    data.IDCardNo = AddDrs[0]["id_card"].ToString().Trim();
                    IC = AddDrs[0]["IC"].ToString().Trim();
                    if (IC.Length == 15 || IC.Length == 18)
                    {
                        data.ICCardID = "";
                    }
                    else
                    {
                        data.ICCardID = IC;
                    }

                    //标记为补卡操作
                    if (IC.IndexOf("FK") >= 0)
                    {
                        if (FK)
                        {
                            data.ICCardID = "";
                        }
                    }

                    data.Password = AddDrs[0]["Password"].ToString().Trim();
                    data.Authority = int.Parse(AddDrs[0]["MachineRight"].ToString());
                    string ast_face_template = AddDrs[0]["face_template"].ToString();
                    if (ast_face_template != "")
                    {
                        byte[] face_templateByte = (byte[])AddDrs[0]["face_template"];
                        data.PersonPicture = System.Convert.ToBase64String(face_templateByte);
                    }

                    model.@params.Person = data;
                    model.@params.DeviceId = sn;
                    strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                // Setting the row to 100 with "执行中..." takes it out of the constructor's OperSing
                // = 0 filter, so the next poll for this device does not send the same person
                // again.
                if (strJson != "")
                {
                    Updata(100, _comid,"执行中...");
                }
            }
            return strJson;
        }

        /// <summary>
        /// addEmp和setUserInfo 字符串处理
        /// </summary>
        /// <param name="src"></param>
        /// <param name="len"></param>
        /// <param name="addC"></param>
        /// <param name="isAppend"></param>
        /// <returns></returns>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {

            // Pads src to len characters by adding addC once per missing character: at the end
            // when isAppend is true, at the front otherwise. For example, ("12", 5, "0", false)
            // gives "00012". A src that is already len or longer comes back unchanged because l is
            // zero or negative. Null becomes "" first, and a multi-character addC makes the result
            // longer than len.
            if (src == null || src == "")
            {
                src = "";
            }
            string txt = src;

            int l = len - txt.Length;

            for (int i = 0; i < l; i++)
            {

                if (isAppend)
                {
                    txt += addC;
                }
                else
                {
                    txt = addC + txt;
                }
            }
            return txt;
        }

        /// <summary>
        /// Command 106 becomes a pushChangePersons removal carrying the untrimmed user_id. The
        /// command row's OperSing is left as it is.
        /// </summary>
        public string GetDeleteempsItem(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "106"));
            if (drs.Length > 0)
            {
                Model.Ralsatia.pushChangePersons.Root model = new Model.Ralsatia.pushChangePersons.Root();

                model.method = "pushChangePersons";
                model.req_id = int.Parse(drs[0]["comid"].ToString());
                Model.Ralsatia.pushChangePersons.RemovePersons modelData = new Model.Ralsatia.pushChangePersons.RemovePersons();
                modelData.PersonID = drs[0]["user_id"].ToString();
                modelData.PersonType = 1;

                model.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                model.@params.SyncMode = 2;
                model.@params.RemovePersons.Add(modelData);

                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                return strJson;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 107 is sent as one RemovePersons entry whose PersonID is "-1", not as a list of
        /// real IDs.
        /// </summary>
        public string GetDeleteallemps(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "107"));
            if (drs.Length > 0)
            {
                Model.Ralsatia.pushChangePersons.Root model = new Model.Ralsatia.pushChangePersons.Root();

                model.method = "pushChangePersons";
                model.req_id = int.Parse(drs[0]["comid"].ToString());

                model.@params.Timestamp = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                model.@params.SyncMode = 2;
                Model.Ralsatia.pushChangePersons.RemovePersons modelData = new Model.Ralsatia.pushChangePersons.RemovePersons();
                modelData.PersonID = "-1";
                modelData.PersonType = 1;

                model.@params.RemovePersons.Add(modelData);

                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                return strJson;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 114 becomes a pushRebootDevice request with Delay fixed at 10.
        /// </summary>
        public string GetStartdev(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "114"));
            if (drs.Length > 0)
            {
                Model.Ralsatia.pushRebootDevice.Root model = new Model.Ralsatia.pushRebootDevice.Root();

                model.method = "pushRebootDevice";
                model.req_id = int.Parse(drs[0]["comid"].ToString());
                model.@params = new Model.Ralsatia.pushRebootDevice.Params();
                model.@params.Delay = 10;

                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                return strJson;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Closes commands 102, 101 and 203 with OperSing -100 and "设备不支持此指令", checked in that
        /// order. It returns an empty string in every case, so nothing is sent for them.
        /// </summary>
        public string GetDownjl(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "102"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            var dr = dtCommand.Select(string.Format("CommandNum='{0}'", "101"));
            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            var _dr = dtCommand.Select(string.Format("CommandNum='{0}'", "203"));
            if (_dr.Length > 0)
            {
                Updata(-100, int.Parse(_dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            var __dr = dtCommand.Select(string.Format("CommandNum='{0}'", "203"));
            if (__dr.Length > 0)
            {
                Updata(-100, int.Parse(__dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            return "";
        }

        /// <summary>
        /// Command 133 becomes a pushGetAllPersonID request carrying only the method name and the
        /// command ID.
        /// </summary>
        public string GetDevsUser(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "133"));
            if (drs.Length > 0)
            {
                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(new Model.Ralsatia.pushGetAllPersonID()
                {
                    method = "pushGetAllPersonID",
                    req_id = int.Parse(drs[0]["comid"].ToString())
                });
                return strJson;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 119 is closed with -100 and a reason instead of being sent; the method returns
        /// an empty string either way.
        /// </summary>
        public string GetDevsInform(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "119"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备注册时已获取相关信息");
                return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Closes a pending 119 row with -100 and the unsupported-command text; nothing is sent.
        /// </summary>
        public string GetOpenDoor(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "119"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 111 is closed with -100 as unsupported and produces no message.
        /// </summary>
        public string GetDeleteAll(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "111"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 117 is closed with -100 as unsupported and produces no message.
        /// </summary>
        public string upgradedevs(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "117"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Command 100 is closed with -100 and a note that the heartbeat keeps device time in sync,
        /// instead of being sent.
        /// </summary>
        public string GetdevTime(string sn)
        {
            var drs = dtCommand.Select(string.Format("CommandNum='{0}'", "100"));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备心跳会实时同步时间");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the new OperSing, the reason text and the current local time, as yyyy-MM-dd
        /// HH:mm:ss, to the row with the given ID. The callers here use 100 for a command being
        /// sent and -100 for one closed without sending. In mode "1" the table name is unqualified;
        /// otherwise it is prefixed with [DBName].
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            if (mge == null)
            {
                mge = "";
            }
            string strSql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                strSql = string.Format("UPDATE  dbo.MachineOperComm SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID={2}", newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                strSql = string.Format("UPDATE  [{3}].dbo.MachineOperComm SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID={2}", newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            }
            // Only the remark goes in as a parameter, with null turned into "" and single quotes
            // removed, so "it's" is stored as "its". ExecuteSql's result is returned unchanged.
            return DbHelperSQL.ExecuteSql(strSql, new SqlParameter("@remark", mge.Replace("'", "")));
        }
    }
}
