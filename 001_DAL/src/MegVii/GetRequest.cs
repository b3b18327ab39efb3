/*
 * Reads one pending device command from the MachineOperComm table and turns it into raw HTTP
 * request text for the device's REST API, or closes it as unsupported or invalid. The constructor
 * runs a top-1 query and stores the row in dtCommand; the query's shape depends on the
 * SiteAndAttendance setting. Each Get* method filters dtCommand by its own CommandNum. On a match
 * it builds a JSON body, wraps it with GetRetStr and writes a new OperSing and remark through
 * Updata. The queries only pick OperSing=0 rows, so writing any other value takes the command out
 * of later polls. Two cache helpers keep per-device, per-command state for a few minutes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DBUtility;
using LTP.Common;
using Model.MegVii;
using static Model.MegVii.persons;
using Newtonsoft.Json;

namespace DAL.MegVii
{
    /// <summary>
    /// Holds the one command read in the constructor, so an instance serves a single poll; a new
    /// instance is needed to see the next pending command.
    /// </summary>
    public class GetRequest
    {
        /// <summary>
        /// Device context taken from the cache: the constructor and the add-user path read DBName,
        /// machine_sn, devType, Area, DeptID and MacYzfs from it.
        /// </summary>
        private Model.LTPCache LTPCacheInfo;

        public int count;
        /// <summary>
        /// Mode switch read from DBUtility.Util when the instance is created. "1" to "4" select the
        /// constructor query. "1" and "3" have their own add-user branches, and every other value
        /// falls to the third branch.
        /// </summary>
        private string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;

        /// <summary>
        /// Database name that qualifies table names; when it is empty, the queries reference the
        /// tables unqualified.
        /// </summary>
        protected String DBName = "";


        /// <summary>
        /// Starts empty, so every Get* method sees zero rows and returns "" unless the constructor
        /// fills it.
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        /// <summary>
        /// Chooses the command query by mode and fills dtCommand with at most one row, since every
        /// query here uses top 1.
        /// </summary>
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;


            if (SiteAndAttendance == "1")//单门禁
            {
                DBName = _LTPCacheInfo.DBName;

                // In mode "1" the database is queried only when cache.GetCacheHasCommad reports
                // pending work for this area, so a poll with nothing pending costs no query.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), 1, DBName))
                {
                    // Argument {1} becomes "name." or nothing, so DBName "X" yields
                    // X.dbo.MachineOperComm. Left joins on EmpInfo and MachineUser keep commands
                    // whose employee row is absent. The CASE folds MachineRight 2, 3, 4 to 1, 2,
                    // 3, and anything else, including null, to 1. Ordering by mp.ID takes the
                    // oldest pending command first.
                    String Sql2 = String.Format(@"SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,ma.yzfs AS enroll_type,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType AND mc.Area=@Area
                order by  mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".");
                    // Null cache values are sent as DBNull so every parameter stays declared; the
                    // @Area filter is bound to DeptID.
                    dtCommand = DbHelperSQL.Query(Sql2,
                        new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? DBNull.Value),
                        new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value),
                        new SqlParameter("@Area", (object)LTPCacheInfo.DeptID ?? DBNull.Value)).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
                // Returns early so the mode "2"–"4" query below does not also run.
                return;
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // Modes "2", "3" and "4" always query, with no cache pre-check. Here EmpInfo is
                // inner-joined, so a command whose employee row is missing never appears. Face
                // bytes come from RsEmpPhoto, and time windows come from wmAcTime as HH:mm:ss text
                // (style 108). Ordering by ef.FK descending before mp.ID puts rows with the larger
                // FK value ahead of older commands.
                DBName = _LTPCacheInfo.DBName;
                //人证机,启明星不允许离职人员，已删除的人不允许上传 
                //FK   是否是访客
                String Sql2 = String.Format(@" SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight, 
                r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,ef.RuzhiRq,ef.LiZhiRq,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType  
                order by   ef.FK desc,mp.ID",
                    _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".");
                // Only serial and device type filter this query; unlike mode "1", no area is
                // bound.
                dtCommand = DbHelperSQL.Query(Sql2,
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? DBNull.Value),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value)).Tables[0];
            }
            else
            {
                // Any other mode leaves no command, so every Get* method returns "".
                dtCommand = new DataTable();
            }
        }

        /// <summary>
        /// 重载 用于更新 请求指令成功之后修改不了
        /// </summary>
        public GetRequest(Model.LTPCache _LTPCacheInfo, bool bol)//用于人脸更新
        {
            // Runs no query, and the flag is not read. With dtCommand empty every Get* method
            // returns "" at once, so an instance built here is only useful for Updata and the two
            // cache helpers.
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable();
        }

        /// <summary>
        /// Builds a loadPersonInfo request carrying only the method name, comid as req_id and
        /// params.PersonID as given; PersonID.Trim() throws if PersonID is null.
        /// </summary>
        public string HasEpsItem(string sn, string PersonID, int comid)
        {
            Model.Ralsatia.loadPersonInfo.Root RootList = new Model.Ralsatia.loadPersonInfo.Root();
            RootList.method = "loadPersonInfo";
            RootList.req_id = comid;

            RootList.@params = new Model.Ralsatia.loadPersonInfo.Params();
            RootList.@params.PersonID = PersonID;
            int CacheStatus = cache.GetCacheEmpStatus(sn, PersonID.Trim(), 3);
            string Id = cache.GetCacheEmpComid(sn, comid, PersonID.Trim());

            string json = JsonConvert.SerializeObject(RootList);


            return json;
        }

        /// <summary>
        /// Turns a pending LW_INIT_USER command into a POST /api/persons/item request. comid is
        /// copied from the row as soon as the command is found, so the caller receives it even when
        /// validation then rejects the person. When the enroll type's credential is missing, the
        /// command is marked -100 with a reason and "" is returned. On success the body is cached
        /// and wrapped, and the command is marked 100.
        /// </summary>
        public string GetAddempsItem(string sn, ref int comid)
        {
            // This guard also covers instances from the overload constructor, whose table is
            // always empty.
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            string json = "";
            string id = "";
            string base64 = "";
            string enroll_type = "";
            // The CommandNum filter decides whether this handler applies; with a top 1 query at
            // most one row can match, so dr[0] is the only candidate.
            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.LW_INIT_USER) +
                                      "");
            if (dr.Length > 0)
            {
                Model.MegVii.persons.Root_Add RootList = new Model.MegVii.persons.Root_Add();
                // Every person is placed in group "1", the same group that GetDevsUser lists.
                RootList.group_list = new List<string>();
                RootList.group_list.Add("1");
                RootList.face_list = new List<Face_listItem>();
                string BsPath = DBUtility.Util.BSPath;

                comid = int.Parse(dr[0]["comid"].ToString());
                string card;
                string photo;
                // Mode "1" reads the face from an image file on disk; mode "3" and the last branch
                // read it from the RsEmpPhoto bytes in the row.
                if (SiteAndAttendance.Equals("1"))//单门禁
                {
                    // user_id (mp.kaoqinhao) fills id, person_id and person_code alike; the local
                    // id is kept for the cache entry written after serialization.
                    id = RootList.id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_code = dr[0]["user_id"].ToString().Trim();
                    RootList.recognition_type = "staff";
                    RootList.person_name = dr[0]["name"].ToString().Trim();
                    // "IC" finds the query's "ic" alias because DataTable column lookup falls back
                    // to a case-insensitive match.
                    card = dr[0]["IC"].ToString().Trim();
                    // A trimmed value of 15 or 18 characters is not sent as card_number; the
                    // enroll checks below still test card itself.
                    if (card.Length == 15 || card.Length == 18)//人证机 
                    {
                        RootList.card_number = "";
                    }
                    else
                    {
                        RootList.card_number = card;
                    }
                    RootList.password = "";
                    // The query's CASE has already folded MachineRight into 1–3 and replaced null.
                    // Raw 2, or no right, gives 1 and is_admin false; raw 3 or 4 gives 2 or 3 and
                    // is_admin true.
                    int right = int.Parse(dr[0]["MachineRight"].ToString());
                    if (right == 0 || right == 1)
                    {
                        RootList.is_admin = false;
                    }
                    else
                    {
                        RootList.is_admin = true;
                    }
                    photo = dr[0]["EmpPhotoNow"].ToString();
                    // EmpPhotoNow uses forward slashes; they become backslashes under BSPath, so
                    // "a/b.jpg" is read from BSPath\a\b.jpg. An empty result from
                    // Util.GetBase64FromImage leaves face_list empty.
                    string path = photo.Replace("/", "\\");
                    base64 = Util.GetBase64FromImage(BsPath + "\\" + path);
                    if (!string.IsNullOrWhiteSpace(base64))
                    {
                        RootList.face_list.Add(new Face_listItem()
                        {
                            idx = 0,
                            data = base64,
                        });
                    }
                    enroll_type = dr[0]["enroll_type"].ToString();
                    // A missing enroll type falls back to "3", face or card.
                    if (enroll_type == "")
                    {
                        enroll_type = "3";
                    }


                    // enroll_type maps to auth_mode: "0" gives 1, "5" gives 6, "2" gives 3 and "3"
                    // gives 2. Any other value sets no auth_mode here and still uploads. Each case
                    // first checks its credentials, and "0000000000" counts as no card.
                    if (enroll_type == "0")//人脸
                    {
                        if (string.IsNullOrEmpty(base64))
                        {
                            // Writing -100 moves the command off OperSing 0 so it is not polled
                            // again; the returned "" means nothing is sent to the device.
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 1;
                        }
                    }
                    else if (enroll_type == "5")//卡
                    {
                        if (string.IsNullOrEmpty(card) || card == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 6;
                        }
                    }
                    else if (enroll_type == "2")//人脸加卡
                    {
                        if ((string.IsNullOrEmpty(card) || card == "0000000000") || string.IsNullOrEmpty(base64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 3;
                        }
                    }
                    else if (enroll_type == "3")//人脸或卡
                    {
                        // Face or card needs at least one of them: with no card, the command is
                        // rejected only if the photo is missing as well.
                        if ((string.IsNullOrEmpty(card) || card == "0000000000"))
                        {
                            if (string.IsNullOrEmpty(base64))
                            {
                                Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                                return "";
                            }
                        }
                        // Reached whenever one credential exists, so a card holder with no photo
                        // uploads with an empty face_list.
                        RootList.auth_mode = 2;
                    }


                    // The serialized Root_Add is the body that GetRetStr wraps later. The cache
                    // call after it passes DeptID as its area argument, and its result is not
                    // used.
                    json = JsonConvert.SerializeObject(RootList);
                    //启明星下发人员信息
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else if (SiteAndAttendance.Equals("3"))//人证机
                {
                    // Mode "3" repeats the mode "1" mapping, except that the face comes from the
                    // face_template bytes instead of a file.
                    id = RootList.id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_code = dr[0]["user_id"].ToString().Trim();
                    RootList.recognition_type = "staff";
                    RootList.person_name = dr[0]["name"].ToString().Trim();
                    card = dr[0]["IC"].ToString().Trim();
                    if (card.Length == 15 || card.Length == 18)//人证机 
                    {
                        RootList.card_number = "";
                    }
                    else
                    {
                        RootList.card_number = card;
                    }


                    RootList.password = "";
                    int right = int.Parse(dr[0]["MachineRight"].ToString());
                    if (right == 0 || right == 1)
                    {
                        RootList.is_admin = false;
                    }
                    else
                    {
                        RootList.is_admin = true;
                    }

                    // When the left join finds no photo, face_template is DBNull, whose ToString()
                    // is "". The byte[] cast therefore runs only when a value exists, and a real
                    // byte array never prints as "".
                    photo = dr[0]["face_template"].ToString();
                    if (photo != "")
                    {
                        byte[] bytes = (byte[]) dr[0]["face_template"];
                        base64 = Convert.ToBase64String(bytes);
                        if (!string.IsNullOrWhiteSpace(base64))
                        {
                            RootList.face_list.Add(new Face_listItem()
                            {
                                idx = 0,
                                data = base64,
                            });
                        }
                    }

                    enroll_type = dr[0]["enroll_type"].ToString();
                    if (enroll_type == "")
                    {
                        enroll_type = "3";
                    }

                    // Same enroll_type to auth_mode mapping, with the same rejections, as in mode
                    // "1".
                    if (enroll_type == "0")//人脸
                    {
                        if (string.IsNullOrEmpty(base64))
                        {
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 1;
                        }
                    }
                    else if (enroll_type == "5")//卡
                    {
                        if (string.IsNullOrEmpty(card) || card == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 6;
                        }
                    }
                    else if (enroll_type == "2")//人脸加卡
                    {
                        if ((string.IsNullOrEmpty(card) || card == "0000000000") || string.IsNullOrEmpty(base64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 3;
                        }
                    }
                    else if (enroll_type == "3")//人脸或卡
                    {
                        if ((string.IsNullOrEmpty(card) || card == "0000000000"))
                        {
                            if (string.IsNullOrEmpty(base64))
                            {
                                Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                                return "";
                            }
                        }
                        RootList.auth_mode = 2;
                    }

                    //下发考勤机
                    json = JsonConvert.SerializeObject(RootList);


                    //启明星下发人员信息
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else //启明星门禁和考勤
                {
                    // Modes "2" and "4", and any other value, land here. This branch adds a
                    // visitor window, an employment status check and a device-level override of
                    // the verification mode.
                    id = RootList.id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_id = dr[0]["user_id"].ToString().Trim();
                    RootList.person_code = dr[0]["user_id"].ToString().Trim();


                    RootList.person_name = dr[0]["name"].ToString().Trim();


                    // bool.Parse accepts only "True" or "False" (case ignored), so any other FK
                    // text throws.
                    bool IsVisit = bool.Parse(dr[0]["FK"].ToString());

                    // A non-visitor must have Status "1", or the command is closed with -100
                    // before anything is built; visitors skip this check.
                    if (dr[0]["Status"].ToString() != "1" && !IsVisit)
                    {
                        Updata(-100, int.Parse(dr[0]["comid"].ToString()), "人员已删除或离职");
                        return "";
                    }


                    // The visit window runs from the start of RuzhiRq to the last second of
                    // LiZhiRq. A fixed +08:00 offset is appended to whatever text the dates
                    // convert to.
                    if (IsVisit)
                    {
                        RootList.recognition_type = "visitor";
                        RootList.visit_begin_time = dr[0]["RuzhiRq"].ToString().Trim() + "T00:00:00+08:00";
                        RootList.visit_end_time = dr[0]["LiZhiRq"].ToString().Trim() + "T23:59:59+08:00";
                    }
                    else
                    {
                        RootList.recognition_type = "staff";
                        RootList.visit_begin_time = "";
                        RootList.visit_end_time = "";
                    }


                    // In this branch "ic" is ef.cardnumber, not MachineUser.EmpCard as in mode
                    // "1".
                    card = dr[0]["IC"].ToString().Trim();

                    if (card.Length == 15 || card.Length == 18)//人证机 
                    {
                        RootList.card_number = "";
                    }
                    else
                    {
                        RootList.card_number = card;
                    }

                    // Both pass and password are sent empty.
                    RootList.pass = "";
                    RootList.password = "";
                    int right = int.Parse(dr[0]["MachineRight"].ToString());
                    if (right == 0 || right == 1)
                    {
                        RootList.is_admin = false;
                    }
                    else
                    {
                        RootList.is_admin = true;
                    }

                    RootList.enabled = false; //默认1:N

                    photo = dr[0]["face_template"].ToString();
                    if (photo != "")
                    {
                        byte[] bytes = (byte[]) dr[0]["face_template"];
                        base64 = Convert.ToBase64String(bytes);
                        if (!string.IsNullOrWhiteSpace(base64))
                        {
                            RootList.face_list.Add(new Face_listItem()
                            {
                                idx = 0,
                                data = base64,
                            });
                        }
                    }

                    enroll_type = dr[0]["enroll_type"].ToString();
                    if (enroll_type == "")
                    {
                        enroll_type = "3";
                    }

                    // A device MacYzfs other than -1 replaces the person's own enroll type. For
                    // example, MacYzfs 5 forces the card check even for someone enrolled for face.
                    if (LTPCacheInfo.MacYzfs != -1)
                        //如果设备有验证方式  就采用设备的验证方式
                    {
                        enroll_type = LTPCacheInfo.MacYzfs.ToString();
                    }

                    if (enroll_type == "0")//人脸
                    {
                        if (string.IsNullOrEmpty(base64))
                        {
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 1;
                        }
                    }
                    else if (enroll_type == "5")//卡
                    {
                        if (string.IsNullOrEmpty(card) || card == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 6;
                        }
                    }
                    else if (enroll_type == "2")//人脸加卡
                    {
                        if ((string.IsNullOrEmpty(card) || card == "0000000000") || string.IsNullOrEmpty(base64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        else
                        {
                            RootList.auth_mode = 3;
                        }
                    }
                    else if (enroll_type == "3")//人脸或卡
                    {
                        if ((string.IsNullOrEmpty(card) || card == "0000000000"))
                        {
                            if (string.IsNullOrEmpty(base64))
                            {
                                Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                                return "";
                            }
                        }
                        RootList.auth_mode = 2;
                    }


                    json = JsonConvert.SerializeObject(RootList);

                    //启明星下发人员信息
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
            }

            // Empty json means there was no LW_INIT_USER row or validation failed; in either case
            // nothing is cached, wrapped or marked.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Caches "id*|*json" for this device and command, so a later lookup by sn and
                // comid can split the user ID back off at "*|*".
                SetGetUserJosn(sn, comid, id + "*|*" + json);
                // The comid leads the request line before "&": comid 57 gives "57&POST
                // /api/persons/item HTTP/1.1".
                json = GetRetStr(comid + "&POST /api/persons/item HTTP/1.1\r\n",
                    json);
                // The command leaves OperSing 0 only after the request text is ready.
                Updata(100, comid, "上传中请稍后");
            }
            return json;
        }


        /// <summary>
        /// Cache accessor keyed by device serial and command ID. An empty bodyJson reads and any
        /// other value writes. A read of a missing or expired entry returns null. A write stores
        /// the text with a two-minute absolute expiry and returns it.
        /// </summary>
        public string SetGetUserJosn(string sn, int comid, string bodyJson)
        {
            string key = string.Format("GetUserJosn_{0}_{1}", sn, comid);
            string ret = null;
            var o = DataCache.GetCache(key);
            // Returns early only when an entry exists and no body was given; an empty body with no
            // entry falls through and returns null.
            if (o != null && bodyJson == "")
            {
                ret = o.ToString();
                return ret;
            }

            // ret is assigned before SetCache, so if the cache write throws, the exception is
            // swallowed and the body is still returned.
            try
            {
                if (bodyJson != "")
                {
                    ret = bodyJson;
                    DataCache.SetCache(key, bodyJson, DateTime.Now.AddMinutes(2), TimeSpan.Zero);
                }
            }
            catch (Exception ex)
            {
            }


            return ret;
        }


        /// <summary>
        /// Pads src to len by adding addC repeatedly at the end when isAppend is true, or at the
        /// front otherwise; ("7", 3, "0", false) returns "007". Null becomes "", and a src already
        /// at or over len comes back unchanged. A multi-character addC is added whole each time, so
        /// the result can exceed len.
        /// </summary>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            if (src == null || src.Equals(""))
            {
                src = "";
            }
            string fString = src;
            int addL = len - fString.Length;
            for (int i = 0; i < addL; i++)
            {
                if (isAppend)
                {
                    fString += addC;
                }
                else
                {
                    fString = addC + fString;
                }
            }
            return fString;
        }


        /// <summary>
        /// Turns a pending LW_DELETE_USER command into a DELETE /api/persons/item request naming
        /// one person: user_id "1001" gives {"person_list":[{"id":"1001"}]}.
        /// </summary>
        public string GetDeleteempsItem(string sn, ref int comid)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }


            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.LW_DELETE_USER) +
                                      "");
            string json2 = "";
            if (dr.Length > 0)
            {
                string PIN = dr[0]["user_id"].ToString().Trim();
                comid = int.Parse(dr[0]["comid"].ToString());
                string json = string.Format("{{\"person_list\":[{{\"id\":\"{0}\"}}]}}", PIN);

                json2 = GetRetStr(comid + string.Format("&DELETE /api/persons/item HTTP/1.1\r\n", PIN),
                    json);
                // Marks 100 as soon as the request text is built and returned.
                Updata(100, comid, "执行中");
                return json2;
            }

            return "";
        }

        /// <summary>
        /// LW_CLEAR_USER produces no request: a matching command is closed with -100 and nothing is
        /// sent.
        /// </summary>
        public string GetDeleteallemps(string sn)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.LW_CLEAR_USER) +
                                      "");

            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }


            return "";
        }

        /// <summary>
        /// LW_RESTART becomes GET /api/devices/reboot with an empty body (Content-Length:0). The
        /// command is marked 1 when the text is built, before the device answers.
        /// </summary>
        public string GetStartdev(string sn)
        {
            string retJson = "";
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.LW_RESTART) + "");

            if (dr.Length > 0)
            {
                int comid = int.Parse(dr[0]["comid"].ToString());


                retJson = GetRetStr(comid + "&GET /api/devices/reboot HTTP/1.1\r\n",
                    "");
                Updata(1, comid, "设备重启成功");
                return retJson;
            }

            return "";
        }

        public string GetDownjl(string sn, ref int comid)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            string retJson = "";
            string JsonFormat1 = "";
            string JsonFormat2 = "";
            // Page size shared by both bodies and by the stored task.
            int limit = 10;
            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.GET_ALLLOG_DATA) + "");
            if (dr.Length > 0)
            {
                comid = int.Parse(dr[0]["comid"].ToString());

                // The format pins the day to 01, so in month M the window starts at midnight on
                // day 1 of M-2 and ends at 23:59:59 tomorrow.
                string begin_time = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01T00:00:00");
                string end_time = DateTime.Today.AddDays(1).ToString("yyyy-MM-ddT23:59:59");
                // request_id is Util.GetMD5LowerCode of the comid text, so both bodies of one
                // command carry the same ID.
                JsonFormat1 =
                    string.Format(
                        "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                        Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);

                // Differs from JsonFormat1 only in offset, which holds the literal @offset@ and is
                // not valid JSON until replaced.
                JsonFormat2 =
                    string.Format(
                        "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                        Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);
                Updata(100, int.Parse(dr[0]["comid"].ToString()), "执行中");
            }

            // A later command type is examined only if no earlier one produced a body.
            if (JsonFormat1 == "")
            {
                dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.GET_NEWLOG_DATA) + "");
                if (dr.Length > 0)
                {
                    comid = int.Parse(dr[0]["comid"].ToString());

                    // The new-log window reaches three months back, starting on the first of that
                    // month.
                    string begin_time = DateTime.Today.AddMonths(-3).ToString("yyyy-MM-01T00:00:00");
                    string end_time = DateTime.Today.AddDays(1).ToString("yyyy-MM-ddT23:59:59");
                    JsonFormat1 =
                        string.Format(
                            "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                            Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);

                    JsonFormat2 =
                        string.Format(
                            "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                            Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);
                    Updata(100, int.Parse(dr[0]["comid"].ToString()), "执行中");
                }
            }
            if (JsonFormat1 == "")
            {
                dr = dtCommand.Select(String.Format("CommandNum='{0}'",
                    (int) DevSDK.DevCommand.GET_TODAYLOG_DATA) + "");
                if (dr.Length > 0)
                {
                    comid = int.Parse(dr[0]["comid"].ToString());

                    // Day 01 is taken from the date three days back, so in the first three days of
                    // a month the window starts on the first of the previous month.
                    string begin_time = DateTime.Today.AddDays(-3).ToString("yyyy-MM-01T00:00:00");
                    string end_time = DateTime.Today.AddDays(1).ToString("yyyy-MM-ddT23:59:59");
                    JsonFormat1 =
                        string.Format(
                            "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                            Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);

                    JsonFormat2 =
                        string.Format(
                            "{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}",
                            Util.GetMD5LowerCode(comid.ToString()), begin_time, end_time, limit);
                    Updata(100, int.Parse(dr[0]["comid"].ToString()), "执行中");
                }
            }
            // comid > 0 also blocks a row whose comid parsed to zero or less.
            if (JsonFormat1 != "" && comid > 0)
            {
                // Offset and total start at 0 to match the first page sent below.
                var reqhelp = new Model.MegVii.SubscribePush_Down.DownJLTask();
                reqhelp.limit = limit;
                reqhelp.offset = 0;
                reqhelp.total = 0;
                reqhelp.JsonFormat = JsonFormat2;


                retJson = GetRetStr(comid + string.Format("&POST /api/passes/query HTTP/1.1\r\n"),
                    JsonFormat1);

                // Stores the task for eight minutes under this device and command.
                GetJLFomrat(sn, comid, reqhelp);

                Updata(100, comid, "执行中");
            }


            return retJson;
        }


        /// <summary>
        /// Same read/write pattern as SetGetUserJosn, but with an object value. A null downTask
        /// reads the cached DownJLTask, or null if it is absent or expired. A non-null one is
        /// stored for eight minutes and returned, even if the write throws.
        /// </summary>
        public Model.MegVii.SubscribePush_Down.DownJLTask GetJLFomrat(string sn, int comid,
            Model.MegVii.SubscribePush_Down.DownJLTask downTask)
        {
            string key = string.Format("GetJLFomrat_{0}_{1}", sn, comid);
            //调用缓存
            var o = DataCache.GetCache(key);
            Model.MegVii.SubscribePush_Down.DownJLTask ret = null;

            if (o != null && downTask == null)
            {
                ret =
                    (Model.MegVii.SubscribePush_Down.DownJLTask) o;
                return ret;
            }

            try
            {
                if (downTask != null)
                {
                    ret = downTask;
                    DataCache.SetCache(key, downTask, DateTime.Now.AddMinutes(8), TimeSpan.Zero);
                }
            }
            catch (Exception ex)
            {
            }

            return ret;
        }


        /// <summary>
        /// GET_USER_INDEX becomes GET /api/groups/item/1/person with an empty body, listing group
        /// "1", where every added person is placed.
        /// </summary>
        public string GetDevsUser(string sn, ref int comid)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }


            var dr = dtCommand.Select(string.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.GET_USER_INDEX) +
                                      "");
            string retJson = "";
            if (dr.Length > 0)
            {
                comid = int.Parse(dr[0]["comid"].ToString());
                string id = "";

                //批量查询人员名称
                retJson = GetRetStr(comid + string.Format("&GET /api/groups/item/1/person HTTP/1.1\r\n"),
                    id);
                Updata(100, comid, "执行中");
                return retJson;
            }

            return "";
        }

        /// <summary>
        /// A matching SEND_SET_NORMAL_DOOR_TIME command is closed with -100 and nothing is sent.
        /// </summary>
        public string GetDevsInform(string sn, ref int comid)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'",
                (int) DevSDK.DevCommand.SEND_SET_NORMAL_DOOR_TIME) + "");
            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }

            return "";
        }

        /// <summary>
        /// A matching SEND_SET_NORMAL_DOOR_TIME command is closed with -100 and no request is
        /// produced.
        /// </summary>
        public string GetOpenDoor(string sn)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'",
                (int) DevSDK.DevCommand.SEND_SET_NORMAL_DOOR_TIME) + "");
            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }

            return "";
        }

        /// <summary>
        /// SEND_CLEAR_LOG produces no request; a matching command is closed with -100.
        /// </summary>
        public string GetDeleteAll(string sn)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'",
                (int) DevSDK.DevCommand.SEND_CLEAR_LOG) + "");
            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }

            return "";
        }

        /// <summary>
        /// UPGRADE_DEVICE produces no request; a matching command is closed with -100.
        /// </summary>
        public string upgradedevs(string sn)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.UPGRADE_DEVICE) +
                                      "");

            if (dr.Length > 0)
            {
                Updata(-100, int.Parse(dr[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }

            return "";
        }

        /// <summary>
        /// GET_DEVICE_TIME is answered by pushing the server clock: PUT /api/devices/time with
        /// local_time set to now, a fixed +08:00 offset and NTP mode off. The command is marked 1
        /// when the text is built.
        /// </summary>
        public string GetdevTime(string sn)
        {
            if (dtCommand == null || dtCommand.Rows.Count == 0)
            {
                return "";
            }

            string retJson = "";
            var dr = dtCommand.Select(String.Format("CommandNum='{0}'", (int) DevSDK.DevCommand.GET_DEVICE_TIME) +
                                      "");
            if (dr.Length > 0)
            {
                int comid = int.Parse(dr[0]["comid"].ToString());

                string json =
                    string.Format(
                        "{{\"local_time\":\"{0}\",\"ntp\":{{\"mode\":false,\"time_zone\":\"GMT+08:00:00\",\"server_port\":123,\"sync_interval\":60,\"server_address\":\"cn.pool.ntp.org\"}}}}",
                        DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss+08:00"));


                retJson = GetRetStr(comid + string.Format("&PUT /api/devices/time HTTP/1.1\r\n"), json);
                Updata(1, comid, "执行成功");
                return retJson;
            }

            return "";
        }

        /// <summary>
        /// Appends fixed Host and Content-Type headers and a blank line to the request line, which
        /// already carries the comid and "&amp;". Content-Length counts UTF-8 bytes, not
        /// characters, so a single CJK character in the body counts as 3. An empty body gives
        /// Content-Length:0.
        /// </summary>
        private string GetRetStr(string retUrl, string retJson)
        {
            string json = "";
            if (retJson != "")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(retJson);
                json = retUrl +
                       "Host:localhost\r\nContent-Length:" + bytes.Length.ToString() + "\r\nContent-Type:application/json\r\n\r\n" +
                       retJson;
            }
            else
            {
                json = retUrl +
                       "Host:localhost\r\nContent-Length:" + retJson.Length.ToString() + "\r\nContent-Type:application/json\r\n\r\n" +
                       retJson;
            }

            return json;
        }

        /// <summary>
        /// Writes the new OperSing, the current time and the reason text, with single quotes
        /// removed, to the MachineOperComm row with this ID. Any value other than 0 drops the row
        /// from the constructor queries. Returns what DbHelperSQL.ExecuteSql returns.
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            if (mge == null)
                mge = "";

            string strSql = "";

            // Mode "1" updates the unqualified table. Other modes wrap DBName in brackets and
            // double any "]" inside it, so a]b becomes [a]]b].
            if (SiteAndAttendance.Equals("1"))//单门禁
            {
                strSql =
                    "UPDATE  dbo.MachineOperComm SET OperSing=" + newOperSing +
                    ",remark='" + mge.Replace("'", "") +
                    "',OperTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    "' WHERE  ID=" + comid + "";
            }
            else
            {
                strSql =
                    "UPDATE  [" + (DBName ?? "").Replace("]", "]]") +
                    "].dbo.MachineOperComm SET OperSing=" + newOperSing +
                    ",remark='" + mge.Replace("'", "") +
                    "',OperTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    "' WHERE  ID=" + comid + "";
            }

            return DbHelperSQL.ExecuteSql(strSql);
        }
    }
}
