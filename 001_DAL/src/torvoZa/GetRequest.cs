/*
 * Turns pending rows of the MachineOperComm command table into JSON task messages for one device,
 * identified by serial number, and writes each command's outcome back to the database. The
 * LTPCache constructor loads up to 30 pending rows into dtCommand. Each Get/Do method then uses
 * DtSelectTop to take the rows for one CommandNum, serializes a task object and records the
 * interface name through SetTaskByNo. Except for GetAddempsItem, every one of them first calls
 * HasSend, which uses MacTaskLock.taskList to suppress a resend within two minutes. Person
 * registration, paged user queries and paged record downloads keep their progress in per-serial
 * lists (PersonRegistLock, MacPersonLock, AttendanceLock), so a later call resumes from that
 * cached state instead of dtCommand. Update, UpdateIn and UpdateSuccess set OperSing and a remark
 * and clear the HasSend key, while UpdateMacVer and WriteMacEmp store what the device reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using DBUtility;
using Model.torvoZa;
using static Model.torvoZa.personRegist;
using static Model.torvoZa.macperson;
using Model.torvoZa.macpersonPage;
using static Model.torvoZa.attendance;
using LTP.Common;
using Model;



namespace DAL.torvoZa
{
    /// <summary>
    /// Each instance serves one device. Ssn and DBName pick the device and database, dtCommand
    /// holds its pending rows, and count adds up the rows picked for person and record commands, so
    /// it should be built fresh for each batch of work.
    /// </summary>
    public class GetRequest
    {
        /// <summary>
        /// Matches exactly ten decimal digits and nothing else: "0012345678" matches, while "12345"
        /// and "12345678901" do not.
        /// </summary>
        public const string strRegexInt = "^\\d{10}$";
        /// <summary>
        /// Read once per instance from Util. "1" selects the single-site SQL, which has no database
        /// prefix in updates and an Area filter; "2", "3" and "4" select the multi-database SQL. In
        /// the LTPCache constructor any other value leaves dtCommand empty.
        /// </summary>
        private string SiteAndAttendance = Util.SiteAndAttendance;
        /// <summary>
        /// Row limit passed to DtSelectTop for person registration (105) and device information
        /// (119). Every other command asks for one row.
        /// </summary>
        private int TOPcount = 5;
        /// <summary>
        /// Set only by the LTPCache constructors. GetAddempsItem reads its edition, so with the
        /// first constructor that read throws inside the per-row try and the row is written back
        /// with OperSing 0.
        /// </summary>
        Model.LTPCache LTPCacheInfo;
        /// <summary>
        /// Public running total. GetAddempsItem adds every 105 row it selects, including rows it
        /// later rejects, and GetDownjl adds the 0 or 1 row it picks.
        /// </summary>
        public int count;
        /// <summary>
        /// Empty means the current database. Otherwise the load queries prefix tables with
        /// "DBName." and the updates with "[DBName]."; for example "Att01" gives
        /// Att01.dbo.MachineOperComm.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Device serial. It forms the HasSend and Update cache key "Ssn_comid" and fills the
        /// machine_sn parameter of UpdateMacVer and WriteMacEmp.
        /// </summary>
        protected string Ssn = "";
        /// <summary>
        /// Starts as an empty table with no columns and is never set to null. On such a table
        /// DtSelectTop returns no rows, so the Get methods return "" apart from resuming cached
        /// multi-step tasks.
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// 考勤机线程任务下发
        /// </summary>
        /// <param name="_DBName"></param>
        /// <param name="_Sn">kqj设备序列号</param>
        public GetRequest(string _DBName, string _Sn)
        {
            // This constructor loads no commands, so dtCommand stays empty and only the write
            // methods and cached continuations do any work.
            DBName = _DBName;
            Ssn = _Sn;
        }
        /// <summary>
        /// 智能终端任务下发
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            // The serial comes from the cache entry, so HasSend and Update keys for this instance
            // use the cache's machine_sn.
            Ssn = _LTPCacheInfo.machine_sn;
            // 单站点
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // The single-site table is queried only when cache.GetCacheHasCommad returns true
                // for this area and database; otherwise the empty table below is used and no query
                // runs.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))//替换SQL
                {
                    // Single-site load: the first 30 rows with OperSing=0 for this serial, device
                    // type and Area equal to DeptID, oldest ID first. start and endtime come back
                    // empty for DtSelectTop to fill in, FK is the constant 0, and there are no
                    // TimeID or time columns, which is why DtSelectTop tests for those columns
                    // before keeping them.
                    string sql = string.Format(@"SELECT top 30  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType, LTPCacheInfo.DeptID);
                    // machine_sn is bound as a parameter, with null sent as "". Tables[0] is the
                    // single result set of the SELECT.
                    dtCommand = DBUtility.DbHelperSQL.Query(sql, new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? "")).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;
                // Multi-database load. The INNER JOIN on EmpInfo drops commands that have no
                // matching employee, and the photo comes from RsEmpPhoto.ImageUrl. A null TimeID
                // becomes 1, and the six times are converted with style 108 to hh:mm:ss text. Rows
                // are ordered by FK descending, then by ID, so FK employees are handed out first.
                string sql = string.Format(@" SELECT top 30  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ImageUrl AS EmpPhotoNow,'' as finger_template,ma.yzfs AS enroll_type,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType={2}  
                order by   ef.FK desc,mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType);
                
                dtCommand = DBUtility.DbHelperSQL.Query(sql, new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? "")).Tables[0];
            }
            else
            {
                // Any other SiteAndAttendance value loads nothing, so every Get method finds no
                // rows.
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// 任务锁处理
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        /// <param name="bol"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo,bool bol)
        {
            // Used for lock handling only. Ssn is never set and stays "", so HasSend and Update
            // keys become "_comid", and UpdateMacVer and WriteMacEmp bind an empty serial.
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable();
        }

        #region 公共处理方法
        /// <summary>
        /// 数据裁剪
        /// </summary>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            // Returns at most TopItem rows whose CommandNum matches, in dtCommand order, with
            // columns pruned to what that message needs. The schema is cloned first so imported
            // rows fit it.
            DataTable gdTable = oDT.Clone();
            if (oDT == null)
            {
                gdTable = new DataTable();
                return gdTable;
            }
            if (oDT.Rows.Count == 0)
            {
                return gdTable;
            }
            // The filter compares the CommandNum column with the number written as a quoted
            // literal, for example CommandNum='105'.
            DataRow[] dtr = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
            int iLen = dtr.Length;
            DataRow dr = null;
            // The loop runs TopItem times but imports only rows that exist. With TopItem 5 and
            // three matches, three rows come back.
            for (int iCount = 0; iCount < TopItem; iCount++)
            {
                if (iCount <= iLen - 1)
                {
                    // dr refers to the row in oDT itself, so the start, endtime and comtype values
                    // set below also change the rows held in dtCommand.
                    dr = dtr[iCount];
                    string edition = dr["edition"].ToString();
                    if (CommandNum == 101)//注销
                    {
                        string endtime = dr["endtime"].ToString();
                        string start = dr["start"].ToString();
                        // Record deletion (101) covers the first day of the month six months back
                        // at 00:01:01 up to 23:59:59 tomorrow. For example, any day in the ninth
                        // month of a year gives a start on the 1st of the third month.
                        dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");
                        dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                        dtr[iCount]["comtype"] = 101;//使用扩展命令号区分删除命令和下发命令
                    }
                    else if (CommandNum == 102)//下载记录
                    {
                        string endtime = dr["endtime"].ToString();
                        string start = dr["start"].ToString();
                        // Record download (102) uses the same pattern over two months: the 1st of
                        // the month two months back through the end of tomorrow.
                        dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");
                        dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                    }
                    else if (CommandNum == 203)//推送历史记录
                    {
                        string endtime = dr["endtime"].ToString();
                        string start = dr["start"].ToString();
                        // History push (203) starts at 00:01:01 two days before today and ends at
                        // 23:59:59 tomorrow.
                        dr["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");
                        dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                        dtr[iCount]["comtype"] = 203;
                    }
                    // ImportRow copies the row, including the values just changed, into gdTable.
                    gdTable.ImportRow(dtr[iCount]);
                }
            }
            //用于取列剔除
            List<string> kcList = new List<string>();
            // kcList names the columns to keep, and every other column is removed below. A
            // CommandNum outside all of these groups, such as 152, leaves kcList empty, so all
            // columns stay.
            if (CommandNum == 107 || CommandNum == 100 || CommandNum == 114 || CommandNum == 119 || CommandNum == 133 || CommandNum == 117 || CommandNum == 201 || CommandNum == 111 || CommandNum == 150 || CommandNum == 151)
            {
                kcList.Add("comid");
                kcList.Add("comtype");
            }
            else if (CommandNum == 106 || CommandNum == 103)
            {
                kcList.Add("comid");
                kcList.Add("comtype");
                kcList.Add("name");
                kcList.Add("user_id");
            }
            else if (CommandNum == 102 || CommandNum == 101 || CommandNum == 203)
            {
                kcList.Add("comid");
                kcList.Add("comtype");
                kcList.Add("start");
                kcList.Add("endtime");
            }
            else if (CommandNum == 105)
            {
                kcList.Add("EmpID");
                kcList.Add("comid");
                kcList.Add("comtype");
                kcList.Add("name");
                kcList.Add("Status");
                kcList.Add("user_id");
                kcList.Add("ic");
                kcList.Add("id_card");
                kcList.Add("phone");
                kcList.Add("enroll_type");
                kcList.Add("face_template");
                kcList.Add("finger_template");
                kcList.Add("EmpPhotoNow");
                kcList.Add("Shenfenzheng");
                // FK and the TimeID columns exist only in the multi-database query, so they are
                // kept only when present.
                if (oDT.Columns.Contains("FK"))
                {
                    kcList.Add("FK");
                }
                if (oDT.Columns.Contains("TimeID"))
                {
                    kcList.Add("TimeID");
                    kcList.Add("bTime1");
                    kcList.Add("bTime2");
                    kcList.Add("bTime3");
                    kcList.Add("eTime1");
                    kcList.Add("eTime2");
                    kcList.Add("eTime3");
                }
            }
            if (kcList.Count > 0)
            {
                string colName = "";
                // Columns are removed from the end backwards so that each removal does not shift
                // columns not yet visited.
                for (int i = gdTable.Columns.Count - 1; i >= 0; i--)
                {
                    colName = gdTable.Columns[i].ColumnName;
                    if (!kcList.Contains(colName))
                    {
                        gdTable.Columns.Remove(colName);
                    }
                }
            }
            return gdTable;
        }
        /// <summary>
        /// 正则匹配
        /// </summary>
        /// <param name="value"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public bool Match(string value, string match)
        {
            // Succeeds if the pattern matches anywhere in value unless the pattern is anchored.
            // Match("0012345678", strRegexInt) is true.
            return Regex.Match(value, match).Success;
        }
        /// <summary>
        /// 格式化报文文本用占位符
        /// </summary>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            /// <param name="src">原字符串</param>
            /// <param name="len">总长度</param>
            /// <param name="addC">占位符</param>
            /// <param name="isAppend">是否往后添加</param>
            if (src == null || src == "")
            {
                src = "";
            }
            // Null or empty input pads from "". Input already len long or longer comes back
            // unchanged, because nLen is zero or negative and the loop never runs.
            string newStr = src;
            int nLen = len - newStr.Length;
            // Adds addC nLen times, at the end or the front. For example, formatTxt("7", 3, "0",
            // false) gives "007". With a two-character addC the result grows by two characters per
            // step and goes past len.
            for (int i = 0; i < nLen; i++)
            {
                if (isAppend)
                {
                    newStr += addC;
                }
                else
                {
                    newStr = addC + newStr;
                }
            }
            return newStr;
        }
        /// <summary>
        /// 获取当前任务
        /// </summary>
        /// <param name="taskNo"></param>
        /// <returns></returns>
        public string GetTaskByNo(string taskNo, string sn)
        {
            // The key pairs task number and serial, for example "TaskByNo_42_SN1". The method
            // returns "" when nothing is cached, and otherwise the interface name stored by
            // SetTaskByNo.
            string cache_Key = string.Format("TaskByNo_{0}_{1}", taskNo, sn);
            Object objTaskByNo = DataCache.GetCache(cache_Key);
            string strSend = "";
            if (objTaskByNo != null)
            {
                strSend = objTaskByNo.ToString();
            }
            return strSend;
        }
        /// <summary>
        /// 设置当前任务
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="sn"></param>
        public void SetTaskByNo(string taskNo, string sn, string taskName)
        {
            string cache_Key = string.Format("TaskByNo_{0}_{1}", taskNo, sn);
            Object sendValue = DataCache.GetCache(cache_Key);
            try
            {
                // Overwrites any earlier value with an expiry five minutes ahead. Cache errors are
                // swallowed, so the caller still sends its message even if the task name was not
                // recorded.
                DataCache.SetCache(cache_Key, taskName, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 人员下载,身份证和卡任选其一必须有,指纹和照片在注册时候只发送地址,从设备提取;
        /// <summary>
        /// Runs person registration as four steps per command: person, pass time, permission and
        /// face. Each call sends at most one message for the earliest cached command, and it
        /// returns "" when nothing is due or a step is skipped.
        /// </summary>
        public string GetAddempsItem(string sn)
        {
            string strSend = "";
            personRegistStep personRegist = null;
            List<personRegistStep> personRegists = new List<personRegistStep>();
            // While this device has cached registrations, they are resumed and dtCommand is not
            // read. New 105 rows are only picked up once the cached list is empty.
            if (PersonRegistLock.taskList.ContainsKey(sn) && PersonRegistLock.taskList[sn].Count > 0)
            {
                personRegists = PersonRegistLock.taskList[sn];
                personRegist = personRegists.OrderBy(c => c.comid).FirstOrDefault();

            }
            else
            {
                personRegist = new personRegistStep();

                #region 参数声明
                string passtime = "";
                string comid = "";
                int comType = 0;
                string ic = "";
                long lic = 0;
                string enroll_type = "";
                #endregion
                #region 人员对象声明
                //数据封装
                DataTable dt;
                #endregion

                // 单站点
                if (SiteAndAttendance.Equals("1"))
                {
                    // Takes up to five pending registrations (TOPcount) at once, and each one is
                    // checked and built separately.
                    dt = DtSelectTop(TOPcount, 105, dtCommand);
                    if (dt.Rows.Count > 0)
                    {
                        count += dt.Rows.Count;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            comid = dt.Rows[i]["comid"].ToString();
                            comType = int.Parse(dt.Rows[i]["comtype"].ToString());
                            ///处理错误日志记录
                            try
                            {
                                //生成报文对象 
                                personRegist = new personRegistStep();
                                // personRegist.comid is parsed from the row, so a non-numeric
                                // comid throws and the row ends in the catch below.
                                personRegist.comid = int.Parse(dt.Rows[i]["comid"].ToString());
                                personRegist.stepNum = 0;
                                // The key joins comid and database, for example "42_Att01".
                                personRegist.key = personRegist.comid + "_" + DBName;
                                personRegist.stepMsg = "人员注册";
                                personRegist.steup1 = false;
                                personRegist.steup2 = false;
                                personRegist.steup3 = false;
                                personRegist.steup4 = false;
                                personRegist.stepObj1 = new personObj();
                                personRegist.stepObj1.person = new personInfo();
                                personRegist.stepObj2 = new createPasstime();
                                personRegist.stepObj2.passtime = new passtimeInfo();
                                personRegist.stepObj3 = new permissionsCreate();
                                personRegist.stepObj4 = new face();
                                personRegist.stepObj1.person.id = dt.Rows[i]["user_id"].ToString().Trim();
                                personRegist.stepObj1.person.name = dt.Rows[i]["name"].ToString().Trim();
                                ic = dt.Rows[i]["ic"].ToString();
                                // A card value of "0" counts as having no card.
                                if (ic == "0")
                                {
                                    ic = "";
                                }
                                if (ic != "" && ic != "0")
                                {
                                    //身份证号长度的卡号直接置空
                                    if (!long.TryParse(ic, out lic) || ic.Length > 10)
                                    {
                                        // A card that is not a long or is longer than 10
                                        // characters is rejected with OperSing -100. The exception
                                        // is a length of 15 or 18, which is blanked so that
                                        // registration goes on without a card. For example,
                                        // "12345678901" is rejected and an 18-character value is
                                        // cleared.
                                        if (ic.Length == 15 || ic.Length == 18)
                                        {
                                            ic = "";
                                        }
                                        else
                                        {
                                            Update(-100, comid, string.Format("IC卡{0}必须为10位以内整数", ic));
                                            continue;
                                        }
                                    }
                                }
                                // In single-site mode any Status other than "1" rejects the row
                                // with -100.
                                if (dt.Rows[i]["Status"].ToString() != "1")//屏蔽
                                {
                                    //禁用删除
                                    Update(-100, comid, "人员已删除或离职");
                                    continue;
                                }
                                personRegist.stepObj1.person.idcardNum = ic;
                                personRegist.stepObj1.person.iDNumber = dt.Rows[i]["id_card"].ToString().Trim();
                                personRegist.stepObj1.person.phone = dt.Rows[i]["phone"].ToString().Trim();
                                //人员验证方式
                                enroll_type = dt.Rows[i]["enroll_type"].ToString();
                                // Defaults are facePermission and idCardPermission 2 and the rest
                                // 1. The enroll_type branches below change individual values.
                                personRegist.stepObj1.person.facePermission = 2;
                                personRegist.stepObj1.person.idCardPermission = 2;
                                personRegist.stepObj1.person.faceAndCardPermission = 1;
                                personRegist.stepObj1.person.iDPermission = 1;
                                personRegist.stepObj1.person.cardAndPasswordPermission = 1;
                                string EmpPhotoNow = dt.Rows[i]["EmpPhotoNow"].ToString();//人脸注册照
                                // enroll_type "0" needs a photo, "5" needs a card, "2" needs both
                                // and "3" needs at least one. A missing requirement rejects the
                                // row with -100, and any other enroll_type passes without checks.
                                if (enroll_type == "0")//人脸
                                {
                                    personRegist.stepObj1.person.idCardPermission = 1;
                                    if (string.IsNullOrEmpty(EmpPhotoNow))
                                    {
                                        Update(-100, comid, "验证方式为人脸，但无注册照");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "5")//卡
                                {
                                    personRegist.stepObj1.person.facePermission = 1;
                                    if (string.IsNullOrEmpty(ic))
                                    {
                                        Update(-100, comid, "验证方式为卡号，但无卡号");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "2")//卡和人脸
                                {
                                    personRegist.stepObj1.person.faceAndCardPermission = 2;
                                    if (string.IsNullOrEmpty(ic) || string.IsNullOrEmpty(EmpPhotoNow))
                                    {
                                        Update(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "3" && string.IsNullOrEmpty(ic) && string.IsNullOrEmpty(EmpPhotoNow))//人脸或者卡
                                {
                                    Update(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                                    continue;
                                }
                                personRegist.stepObj1.person.passwordPermission = 1;

                                //创建有效期对象
                                personRegist.stepObj3.time = "2099-12-31 23:59:59";
                                // Validity ends at a fixed far date and pass time is the whole
                                // day. Both are tied to the person by the same id.
                                personRegist.stepObj3.personId = personRegist.stepObj1.person.id;

                                //创建通行时间对象
                                personRegist.stepObj2.passtime.passtime = "00:00:00,23:59:59";
                                personRegist.stepObj2.passtime.personId = personRegist.stepObj1.person.id;

                                //创建人脸对象
                                if (EmpPhotoNow == "")
                                {
                                    // With no photo, stepObj4 is null and steup4 is already true,
                                    // so step 3 finishes the command without sending a face.
                                    personRegist.stepObj4 = null;
                                    personRegist.steup4 = true;
                                }
                                else
                                {
                                    personRegist.stepObj4.isEasyWay = false;
                                    // The URL is BSUrl, a slash and the stored path with no
                                    // trimming. The multi-database branch trims slashes first.
                                    personRegist.stepObj4.url = DBUtility.Util.BSUrl + "/" + EmpPhotoNow;
                                    //标准版才需要发送图片;图片转为base64嵌入报文中
                                    if (string.IsNullOrWhiteSpace(LTPCacheInfo.edition) || (!string.IsNullOrWhiteSpace(LTPCacheInfo.edition) && LTPCacheInfo.edition.StartsWith("GD-V8")))
                                    {
                                        // The image is embedded as base64 only when the device
                                        // edition is empty or starts with "GD-V8"; otherwise only
                                        // the url goes into the message.
                                        personRegist.stepObj4.imgBase64 = Util.UrlToBase64(personRegist.stepObj4.url);
                                    }
                                    personRegist.stepObj4.personId = personRegist.stepObj4.faceId = personRegist.stepObj1.person.id;
                                }

                                personRegists.Add(personRegist);
                            }
                            catch (Exception ex)
                            {
                                // Any exception writes OperSing 0 with the message. Because the
                                // load query selects OperSing=0, the command stays pending and is
                                // loaded again next time.
                                Update(0, comid, "人员下发异常:" + ex.Message);
                            }
                        }
                    }
                }
                else//SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4"
                {
                    // Multi-database path: same structure as above, with FK exemptions, TimeID
                    // pass-time ranges and slash trimming on photo paths.
                    dt = DtSelectTop(TOPcount, 105, dtCommand);
                    if (dt.Rows.Count > 0)
                    {
                        count += dt.Rows.Count;
                        int timeID = 0;
                        bool FK = false;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            comid = dt.Rows[i]["comid"].ToString();
                            comType = int.Parse(dt.Rows[i]["comtype"].ToString());
                            ///处理错误日志记录
                            try
                            {
                                // bool.Parse accepts only "True" or "False", which is the text a
                                // SQL bit column converts to. Any other text throws, and the row
                                // is written back with OperSing 0.
                                FK = bool.Parse(dt.Rows[i]["FK"].ToString());
                                //生成报文对象 
                                personRegist = new personRegistStep();

                                personRegist.comid = int.Parse(dt.Rows[i]["comid"].ToString());
                                personRegist.stepMsg = "人员注册";
                                personRegist.stepNum = 0;

                                personRegist.key = personRegist.comid + "_" + DBName;
                                personRegist.stepMsg = "人员注册";
                                personRegist.steup1 = false;
                                personRegist.steup2 = false;
                                personRegist.steup3 = false;
                                personRegist.steup4 = false;
                                personRegist.stepObj1 = new personObj();
                                personRegist.stepObj1.person = new personInfo();
                                personRegist.stepObj2 = new createPasstime();
                                personRegist.stepObj2.passtime = new passtimeInfo();
                                personRegist.stepObj3 = new permissionsCreate();
                                personRegist.stepObj4 = new face();
                                personRegist.stepObj1.person.id = dt.Rows[i]["user_id"].ToString().Trim();
                                personRegist.stepObj1.person.name = dt.Rows[i]["name"].ToString().Trim();
                                ic = dt.Rows[i]["ic"].ToString();
                                if (ic == "0")
                                {
                                    ic = "";
                                }
                                if (ic != "" && ic != "0")
                                {
                                    //设备直接转为超出长度删除了,但是对fk开头的卡号特殊处理
                                    if (!long.TryParse(ic, out lic) || ic.Length > 10)
                                    {
                                        // A card that fails the numeric and 10-character check is
                                        // blanked only for an FK employee whose card contains
                                        // "FK". For example, "FK123" with FK true is cleared,
                                        // while the same value without FK is rejected.
                                        if (FK && ic.IndexOf("FK") >= 0)
                                        {
                                            ic = "";
                                        }
                                        else
                                        {
                                            Update(-100, comid, string.Format("IC卡{0}必须为10位以内整数", ic));
                                            continue;
                                        }
                                    }
                                }
                                // An FK employee is registered even when Status is not "1"; all
                                // others are rejected with -100.
                                if (dt.Rows[i]["Status"].ToString() != "1" && !FK)//KD-1687新规范冻结还可以继续下发
                                {
                                    Update(-100, comid, "人员已删除或离职");
                                    continue;
                                }
                                personRegist.stepObj1.person.idcardNum = string.IsNullOrWhiteSpace(ic) ? "" : ic;
                                personRegist.stepObj1.person.iDNumber = dt.Rows[i]["id_card"].ToString().Trim();
                                personRegist.stepObj1.person.phone = dt.Rows[i]["phone"].ToString().Trim();
                                //人员验证方式
                                enroll_type = dt.Rows[i]["enroll_type"].ToString();
                                personRegist.stepObj1.person.facePermission = 2;
                                // Card permission is 2 only when a card value remains after the
                                // checks above.
                                personRegist.stepObj1.person.idCardPermission = string.IsNullOrWhiteSpace(ic) ? 1 : 2;
                                personRegist.stepObj1.person.passwordPermission = 1;
                                personRegist.stepObj1.person.fingerPermission = 1;
                                personRegist.stepObj1.person.cardAndPasswordPermission = 1;
                                personRegist.stepObj1.person.faceAndCardPermission = 1;
                                personRegist.stepObj1.person.iDPermission = 1;
                                personRegist.stepObj1.person.tag = "";
                                string EmpPhotoNow = dt.Rows[i]["EmpPhotoNow"].ToString();//人脸注册照
                                if (enroll_type == "0")//人脸
                                {
                                    personRegist.stepObj1.person.idCardPermission = 1;
                                    if (string.IsNullOrEmpty(EmpPhotoNow))
                                    {
                                        Update(-100, comid, "验证方式为人脸，但无注册照");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "5")//卡
                                {
                                    personRegist.stepObj1.person.facePermission = 1;
                                    if (string.IsNullOrEmpty(ic))
                                    {
                                        Update(-100, comid, "验证方式为卡号，但无卡号");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "2")//卡和人脸
                                {
                                    // In this branch, enroll_type "2" sets every listed permission
                                    // to 1, yet still needs both a card and a photo.
                                    personRegist.stepObj1.person.faceAndCardPermission = 1;
                                    personRegist.stepObj1.person.facePermission = 1;
                                    personRegist.stepObj1.person.idCardPermission = 1;
                                    personRegist.stepObj1.person.passwordPermission = 1;
                                    personRegist.stepObj1.person.fingerPermission = 1;

                                    if (string.IsNullOrEmpty(ic) || string.IsNullOrEmpty(EmpPhotoNow))
                                    {
                                        Update(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                                        continue;
                                    }
                                }
                                else if (enroll_type == "3" && string.IsNullOrEmpty(ic) && string.IsNullOrEmpty(EmpPhotoNow))//人脸或者卡
                                {
                                    Update(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                                    continue;
                                }
                                personRegist.stepObj1.person.passwordPermission = 1;

                                //创建有效期对象
                                personRegist.stepObj3.time = "2099-12-31 23:59:59";
                                personRegist.stepObj3.personId = personRegist.stepObj1.person.id;

                                //创建通行时间对象
                                timeID = int.Parse(dt.Rows[i]["TimeID"].ToString());
                                // TimeID 0 gives the one-second window 00:00:01 to 00:00:02, and 1
                                // gives the whole day. Values above 1 build up to three custom
                                // ranges, and other values keep the whole-day default.
                                passtime = "00:00:00,23:59:59";
                                if (timeID == 0)
                                {
                                    passtime = "00:00:01,00:00:02"; //无权限
                                }
                                else if (timeID == 1)
                                {
                                    passtime = "00:00:00,23:59:59"; //0点到24点
                                }
                                else if (timeID > 1)
                                {
                                    //自定义时段,开始和结束相同的时段不下发
                                    passtime = "";
                                    string bTime1 = dt.Rows[i]["bTime1"].ToString();
                                    string bTime2 = dt.Rows[i]["bTime2"].ToString();
                                    string bTime3 = dt.Rows[i]["bTime3"].ToString();
                                    string eTime1 = dt.Rows[i]["eTime1"].ToString();
                                    string eTime2 = dt.Rows[i]["eTime2"].ToString();
                                    string eTime3 = dt.Rows[i]["eTime3"].ToString();
                                    // A range is left out when begin equals end, including when
                                    // both are empty because the SQL times were null.
                                    if (bTime1 != eTime1)
                                    {
                                        passtime += string.Format("{0},{1},", bTime1, eTime1);
                                    }
                                    if (bTime2 != eTime2)
                                    {
                                        passtime += string.Format("{0},{1},", bTime2, eTime2);
                                    }
                                    if (bTime3 != eTime3)
                                    {
                                        passtime += string.Format("{0},{1},", bTime3, eTime3);
                                    }
                                }
                                if (passtime == "")
                                {
                                    passtime = "00:00:00,23:59:59";
                                }
                                // The trailing comma is trimmed. For example, 08:00:00-12:00:00
                                // and 13:00:00-18:00:00, with the second range empty, give
                                // "08:00:00,12:00:00,13:00:00,18:00:00".
                                personRegist.stepObj2.passtime.passtime = passtime.Trim(',');
                                personRegist.stepObj2.passtime.personId = personRegist.stepObj1.person.id;
                                //人脸地址为空时候不调用接口
                                if (EmpPhotoNow == "")
                                {
                                    personRegist.stepObj4 = null;
                                    personRegist.steup4 = true;
                                }
                                else
                                {
                                    personRegist.stepObj4.isEasyWay = false;
                                    // Slashes are trimmed from both ends of the stored path, so
                                    // "/p/1.jpg" becomes BSUrl + "/p/1.jpg".
                                    personRegist.stepObj4.url = DBUtility.Util.BSUrl + "/" + EmpPhotoNow.Trim('/');
                                    //标准版才需要发送图片
                                    if (string.IsNullOrWhiteSpace(LTPCacheInfo.edition) || (!string.IsNullOrWhiteSpace(LTPCacheInfo.edition) && LTPCacheInfo.edition.StartsWith("GD-V8")))
                                    {
                                        personRegist.stepObj4.imgBase64 = Util.UrlToBase64(personRegist.stepObj4.url);
                                    }
                                    personRegist.stepObj4.personId = personRegist.stepObj4.faceId = personRegist.stepObj1.person.id;

                                }

                                personRegists.Add(personRegist);
                            }
                            catch (Exception ex)
                            {
                                Update(0, comid, "人员下发异常:" + ex.Message);
                            }
                        }
                    }
                }

                // The lowest comid among the accepted rows goes first. If every row was rejected
                // this is null, nothing is sent and the cached list is left as it was.
                personRegist = personRegists.OrderBy(c => c.comid).FirstOrDefault();
            }

            //堆栈action对象组合报文
            if (personRegist != null)
            {
                // stepNum chooses the message. This method moves it forward only when steps 1 or 2
                // have nothing to send.
                if (personRegist.stepNum == 0)
                {
                    if (personRegist.stepObj1 != null)
                    {
                        // taskNo carries comid so that the device's reply can be matched to the
                        // command. interfaceName defaults to personcreate only if it is still
                        // blank.
                        personRegist.stepObj1.taskNo = personRegist.comid.ToString();
                        personRegist.stepObj1.result = true;
                        if (string.IsNullOrWhiteSpace(personRegist.stepObj1.interfaceName))
                        {
                            personRegist.stepObj1.interfaceName = TaskEnum.personcreate;
                        }
                        strSend = JsonConvert.SerializeObject(personRegist.stepObj1);
                        SetTaskByNo(personRegist.comid.ToString(), sn, personRegist.stepObj1.interfaceName);
                    }
                    else
                    {
                        // A registration with no person object is dropped from the list and its
                        // command is marked -1.
                        personRegists.Remove(personRegist);
                        Update(-1, personRegist.comid.ToString(), "人员无效");
                    }
                }
                else if (personRegist.stepNum == 1)
                {
                    //人员要为智慧屏,一卡通类型
                    //2018.6.22人员时段跳过
                    if ((personRegist.stepObj2 != null && personRegist.stepObj2.passtime != null) && !string.IsNullOrEmpty(personRegist.stepObj2.passtime.passtime))
                    {
                        // Sends the pass-time message when passtime text exists.
                        personRegist.stepObj2.taskNo = personRegist.comid.ToString();
                        personRegist.stepObj2.result = true;
                        personRegist.stepObj2.interfaceName = TaskEnum.createPasstime;
                        strSend = JsonConvert.SerializeObject(personRegist.stepObj2);
                        SetTaskByNo(personRegist.comid.ToString(), sn, TaskEnum.createPasstime);
                    }
                    else
                    {
                        // With no pass time, the step moves to 2 but nothing is sent on this call;
                        // the next call sends the permission message.
                        personRegist.stepNum = 2;
                    }
                }
                else if (personRegist.stepNum == 2)
                {
                    // Step 2 sends the validity record when it has a time; otherwise the step
                    // moves to 3 and this call returns "".
                    if ((personRegist.stepObj3 != null && !string.IsNullOrEmpty(personRegist.stepObj3.time)))
                    {
                        personRegist.stepObj3.taskNo = personRegist.comid.ToString();
                        personRegist.stepObj3.result = true;
                        personRegist.stepObj3.interfaceName = TaskEnum.permissionsCreate;
                        strSend = JsonConvert.SerializeObject(personRegist.stepObj3);
                        SetTaskByNo(personRegist.comid.ToString(), sn, TaskEnum.permissionsCreate);
                    }
                    else
                    {
                        personRegist.stepNum = 3;
                    }
                }
                else if (personRegist.stepNum == 3)
                {
                    //人员要为智慧屏,一卡通类型
                    //2018.6.22人员设置人脸增加isEasyWay参数修改
                    if (personRegist.stepObj4 != null)
                    {
                        // The face message gets the same comid as taskNo. interfaceName defaults
                        // to facecreate when blank, and SetTaskByNo records that name.
                        personRegist.stepObj4.taskNo = personRegist.comid.ToString();
                        personRegist.stepObj4.result = true;
                        if (string.IsNullOrWhiteSpace(personRegist.stepObj4.interfaceName))
                        {
                            personRegist.stepObj4.interfaceName = TaskEnum.facecreate;
                        }
                        strSend = JsonConvert.SerializeObject(personRegist.stepObj4);
                        SetTaskByNo(personRegist.comid.ToString(), sn, personRegist.stepObj4.interfaceName);
                    }
                    else
                    {
                        // With no face to send, step 3 marks the command successful and ends it.
                        UpdateSuccess(personRegist.comid.ToString());
                        personRegists.Remove(personRegist);
                    }
                }
                // The list is stored back under the serial even when this call sent nothing, so
                // the next call resumes from it.
                if (PersonRegistLock.taskList.ContainsKey(sn))
                {
                    PersonRegistLock.taskList[sn] = personRegists;
                }
                else
                {
                    PersonRegistLock.taskList.Add(sn, personRegists);
                }
            }
            return strSend;
        }
        /// <summary>
        /// 人员注册失败删除任务
        /// </summary>
        /// <param name="machine_sn"></param>
        /// <param name="comid"></param>
        public void RemoveEmpResTask(string machine_sn, string comid)
        {
            // Removes only the registration whose comid matches, compared as text; other
            // registrations for the device stay queued.
            if (PersonRegistLock.taskList.ContainsKey(machine_sn))
            {
                var list = PersonRegistLock.taskList[machine_sn];
                var pstep = list.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (pstep != null)
                {
                    PersonRegistLock.taskList[machine_sn].Remove(pstep);
                }
            }
        }
        #endregion

        #region 时间同步下发
        public string GetServertime(string sn)
        {
            string strSend = "";
            // Time sync is sent at most once per two minutes per command (HasSend). The timestamp
            // is UTC milliseconds since the Unix epoch.
            DataTable dt = DtSelectTop(1, 100, dtCommand);//获取服务器时间同步
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_setTime setTimeObj = new Model.torvoZa.taskInfo_setTime(comid, TaskEnum.setTime, true);
                setTimeObj.timestamp = CurrentUTCTimeStamp(true).ToString();
                strSend = JsonConvert.SerializeObject(setTimeObj);
                SetTaskByNo(comid, sn, TaskEnum.setTime);
            }
            return strSend;
        }
        /// <summary>
        /// 当前时间的UTC timestamp
        /// </summary>
        /// <returns>时间戳</returns>
        public long CurrentUTCTimeStamp(bool isMinseconds = false)
        {
            // Elapsed time since the Unix epoch at UTC midnight. Pass true for milliseconds, or
            // leave the default for seconds.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest whole number, with halves going to even, so
            // 2.5 seconds gives 2.
            long timeStamp = Convert.ToInt64(isMinseconds ? ts.TotalMilliseconds : ts.TotalSeconds);
            return timeStamp;
        }
        #endregion

        #region 重启
        public string GetStartdev(string sn, ref string comid)
        {
            // comid is cleared first, so the caller gets "" when no restart is pending. It is set
            // before HasSend, so a suppressed resend still returns the comid along with an empty
            // message.
            comid = "";
            string strSend = "";
            DataTable dt = DtSelectTop(1, 114, dtCommand);//设备启动重启
            if (dt.Rows.Count > 0)
            {
                comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_back setStartobj = new taskInfo_back(comid, TaskEnum.restartDevice, true);
                strSend = JsonConvert.SerializeObject(setStartobj);
                SetTaskByNo(comid, sn, TaskEnum.restartDevice);
            }
            return strSend;
        }
        #endregion

        #region 清空记录
        public string DeleteAllData(string sn)
        {
            string strSend = "";
            DataTable dt = DtSelectTop(1, 111, dtCommand);//清空设备记录
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_deleteAllData setDeleteobj = new taskInfo_deleteAllData(comid, TaskEnum.devicereset, true);
                // delete is sent as false in this reset message.
                setDeleteobj.delete = false;
                strSend = JsonConvert.SerializeObject(setDeleteobj);
                SetTaskByNo(comid, sn, TaskEnum.devicereset);
            }
            return strSend;
        }
        #endregion

        #region 开门函数
        public string DoOpen(string sn)
        {
            string strSend = "";
            DataTable dt = DtSelectTop(1, 150, dtCommand);//设备开门
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                Model.torvoZa.taskInfo_config<setConfig_switchMode> setConfig = new Model.torvoZa.taskInfo_config<setConfig_switchMode>(comid, TaskEnum.setConfig, true);
                setConfig.config = new setConfig_switchMode();
                // Open (150), close (151) and normally-open (152) differ only in switchMode, which
                // is 1, 0 or 2.
                setConfig.config.switchMode = 1;
                strSend = JsonConvert.SerializeObject(setConfig);
                SetTaskByNo(comid, sn, TaskEnum.setConfig);
            }
            return strSend;
        }
        public string DoColse(string sn)
        {
            string strSend = "";
            DataTable dt = DtSelectTop(1, 151, dtCommand);//设备关门
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                Model.torvoZa.taskInfo_config<setConfig_switchMode> setConfig = new Model.torvoZa.taskInfo_config<setConfig_switchMode>(comid, TaskEnum.setConfig, true);
                setConfig.config = new setConfig_switchMode();
                setConfig.config.switchMode = 0;
                strSend = JsonConvert.SerializeObject(setConfig);
                SetTaskByNo(comid, sn, TaskEnum.setConfig);
            }
            return strSend;
        }
        public string DoControl(string sn)
        {
            string strSend = "";
            // 152 is in no DtSelectTop keep list, so all columns come back; only comid is read.
            DataTable dt = DtSelectTop(1, 152, dtCommand);//设备门常开
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                Model.torvoZa.taskInfo_config<setConfig_switchMode> setConfig = new Model.torvoZa.taskInfo_config<setConfig_switchMode>(comid, TaskEnum.setConfig, true);
                setConfig.config = new setConfig_switchMode();
                setConfig.config.switchMode = 2;
                strSend = JsonConvert.SerializeObject(setConfig);
                SetTaskByNo(comid, sn, TaskEnum.setConfig);
            }
            return strSend;
        }
        #endregion

        #region 清空人员
        public string DeleteAllEmp(string sn)
        {
            string strSend = "";
            DataTable dt = DtSelectTop(1, 107, dtCommand);//清空设备人员
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_deleteAllEmp setDeleteobj = new taskInfo_deleteAllEmp(comid, TaskEnum.persondelete, true);
                // "-1" in both personId and id is the value this message sends for all persons.
                setDeleteobj.personId = setDeleteobj.id = "-1";
                strSend = JsonConvert.SerializeObject(setDeleteobj);
                SetTaskByNo(comid, sn, TaskEnum.persondelete);
            }
            return strSend;
        }
        /// <summary>
        /// 单删除人员
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string DeleteEmp(string sn)
        {
            string strSend = "";
            // One row is requested, so the comma-joined comid and user_id lists each hold a single
            // value. The joined comid is also the HasSend key, matching the key UpdateIn removes
            // for the same string.
            DataTable dt = DtSelectTop(1, 106, dtCommand);//单删除设备人员
            if (dt.Rows.Count > 0)
            {
                var comid = "";
                var userid = "";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    comid += "," + dt.Rows[0]["comid"].ToString();
                    userid += "," + dt.Rows[0]["user_id"].ToString();
                }
                comid = comid.Trim(',');
                userid = userid.Trim(',');
                if (HasSend(comid))
                {
                    return strSend;
                }
                // The comid string goes in as taskNo and user_id as both personId and id.
                taskInfo_deleteAllEmp setDeleteobj = new taskInfo_deleteAllEmp(comid.Trim(','), TaskEnum.persondelete, true);
                setDeleteobj.personId = setDeleteobj.id = userid.Trim(',');
                strSend = JsonConvert.SerializeObject(setDeleteobj);
                SetTaskByNo(comid, sn, TaskEnum.persondelete);
            }
            return strSend;
        }
        #endregion

        #region 开门消息 doopen接口
        public string GetOpenDoor(string sn)
        {
            string strSend = "";
            DataTable dt = DtSelectTop(1, 201, dtCommand);//开门推送
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_opendoor opendobj = new taskInfo_opendoor(comid, TaskEnum.opendoor, true);
                // Fixed display type 1 and greeting text for the open-door push.
                opendobj.type = 1;
                opendobj.content = "您好";
                strSend = JsonConvert.SerializeObject(opendobj);
                SetTaskByNo(comid, sn, TaskEnum.opendoor);
            }
            return strSend;
        }
        #endregion

        #region 获取设备信息
        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetDevsInform(string sn )
        {
            string strSend = "";
            // Up to TOPcount rows are selected, but only the first row's comid is sent and
            // guarded.
            DataTable dt = DtSelectTop(TOPcount, 119, dtCommand);//获取设备信息
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                if (HasSend(comid))
                {
                    return strSend;
                }
                taskInfo_back infoobj = new taskInfo_back(comid, TaskEnum.information, true);
                strSend = JsonConvert.SerializeObject(infoobj);
                SetTaskByNo(comid, sn, TaskEnum.information);
            }
            return strSend;
        }
        #endregion

        #region 系统识别查询全部人员 161接口,通过133web任务
        public void RemoveMacEmpPageTask(string machine_sn, string comid)
        {
            // Drops only the paged user query with the matching comid from this device's list.
            if (MacPersonLock.taskList.ContainsKey(machine_sn))
            {
                var list = MacPersonLock.taskList[machine_sn];
                var pstep = list.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (pstep != null)
                {
                    MacPersonLock.taskList[machine_sn].Remove(pstep);
                }
            }
        }
        /// <summary>
        /// Pages through the device's person list one message per call. The first call creates the
        /// state and each later call asks for the next page.
        /// </summary>
        public string GetDevsUser(string sn)
        {
            string strSend = "";
            macpersonPage emppage = null;
            List<macpersonPage> emppages = new List<macpersonPage>();
            if (MacPersonLock.taskList.ContainsKey(sn) && MacPersonLock.taskList[sn].Count > 0)
            {
                emppages = MacPersonLock.taskList[sn];
                emppage = emppages.OrderBy(c => c.comid).FirstOrDefault();
            }
            else
            {
                // Only one 133 command is started at a time, and only when no paged query is
                // cached for this serial.
                DataTable dt = DtSelectTop(1, 133, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    emppage = new macpersonPage();
                    emppage.comid = int.Parse(dt.Rows[0]["comid"].ToString());
                    emppage.key = emppage.comid + "_" + DBName;
                    // HasSend runs before anything is cached, so a suppressed call leaves no state
                    // behind.
                    if (HasSend(emppage.comid.ToString()))
                    {
                        return strSend;
                    }
                    emppage.index = 0;
                    emppage.totalPage = 100;
                    emppage.stepObj1 = new taskInfo_personfindByPage(emppage.comid.ToString(), TaskEnum.personfindByPage, true);
                    // Page size is 500, and index starts at -1 so the increment below makes the
                    // first request page 0.
                    emppage.length = emppage.stepObj1.length = 500;
                    emppage.stepObj1.personId = "-1";
                    emppage.stepObj1.index = -1;
                    emppages.Add(emppage);
                }

            }
            if (emppage != null)
            {
                //堆栈action对象组合报文
                if (emppage.stepObj1 != null)
                {
                    // Each call moves the page on by one (0, 1, 2, ...) and resends. The state
                    // stays until RemoveMacEmpPageTask removes it.
                    emppage.stepObj1.index += 1;
                    strSend = JsonConvert.SerializeObject(emppage.stepObj1);
                    SetTaskByNo(emppage.comid.ToString(), sn, emppage.stepObj1.interfaceName);
                }
                else
                {
                    // State without a request object is dropped and its command is marked -1.
                    emppages.Remove(emppage);
                    Update(-1, emppage.comid.ToString(), "分页查询识别");
                }
                if (MacPersonLock.taskList.ContainsKey(sn))
                {
                    MacPersonLock.taskList[sn] = emppages;
                }
                else
                {
                    MacPersonLock.taskList.Add(sn, emppages);
                }
            }
            return strSend;
        }
        #endregion

        #region 系统识别下载全部记录 162接口,158接口不适用

        public void RemoveDownJLPageTask(string machine_sn, string comid)
        {
            // Drops only the paged record download with the matching comid from this device's
            // list.
            if (AttendanceLock.taskList.ContainsKey(machine_sn))
            {
                var list = AttendanceLock.taskList[machine_sn];
                var pstep = list.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (pstep != null)
                {
                    AttendanceLock.taskList[machine_sn].Remove(pstep);
                }
            }
        }
        /// <summary>
        /// Paged record download. Download (102) takes precedence, then deletion (101), then
        /// history push (203), and each uses the start and end times DtSelectTop filled in.
        /// </summary>
        public string GetDownjl(string sn)
        {
            string strSend = "";
            attendancePage emppage = null;
            List<attendancePage> attendancePages = new List<attendancePage>();
            if (AttendanceLock.taskList.ContainsKey(sn) && AttendanceLock.taskList[sn].Count > 0)
            {
                attendancePages = AttendanceLock.taskList[sn];
                emppage = attendancePages.OrderBy(c => c.comid).FirstOrDefault();
            }
            else
            {
                // Only the first command type found is used in a call; the others wait for a later
                // call.
                DataTable dt = DtSelectTop(1, 102, dtCommand);
                if (dt.Rows.Count == 0)
                {
                    dt = DtSelectTop(1, 101, dtCommand);//屏蔽删除
                    if (dt.Rows.Count == 0)
                    {
                        dt = DtSelectTop(1, 203, dtCommand);
                    }
                }
                if (dt.Rows.Count > 0)
                {
                    emppage = new attendancePage();
                    emppage.comid = int.Parse(dt.Rows[0]["comid"].ToString());
                    emppage.key = emppage.comid + "_" + DBName;
                    emppage.stepObj1 = new taskInfo_attendancefindByPage(emppage.comid.ToString(), TaskEnum.newFindRecords, true);
                    // A command already sent within two minutes returns "" before its state is
                    // cached.
                    if (HasSend(emppage.comid.ToString()))
                    {
                        return strSend;
                    }
                    // The range comes from DtSelectTop, for example from the 1st of the month two
                    // months back through tomorrow for 102.
                    emppage.stepObj1.startTime = dt.Rows[0]["start"].ToString();
                    emppage.stepObj1.endTime = dt.Rows[0]["endtime"].ToString();
                    emppage.stepObj1.order = 1;
                    emppage.stepObj1.model = -1;
                    emppage.index = 0;
                    emppage.totalPage = 100000;
                    // Pages hold 50 records, and index starts at -1 so the first request sent is
                    // page 0.
                    emppage.length = emppage.stepObj1.length = 50;
                    emppage.stepObj1.personId = "-1";
                    emppage.stepObj1.index = -1;
                    attendancePages.Add(emppage);
                    strSend = JsonConvert.SerializeObject(emppage);
                }
                // Adds 0 or 1, the row count of the command type chosen.
                count += dt.Rows.Count;
            }
            if (emppage != null)
            {
                //堆栈action对象组合报文
                if (emppage.stepObj1 != null)
                {
                    // Each call asks for the next page of 50 until the entry is removed.
                    emppage.stepObj1.index += 1;
                    strSend = JsonConvert.SerializeObject(emppage.stepObj1);
                    SetTaskByNo(emppage.comid.ToString(), sn, emppage.stepObj1.interfaceName);
                }
                else
                {
                    attendancePages.Remove(emppage);
                    Update(-1, emppage.comid.ToString(), "分页查询识别");
                }
                if (AttendanceLock.taskList.ContainsKey(sn))
                {
                    AttendanceLock.taskList[sn] = attendancePages;
                }
                else
                {
                    AttendanceLock.taskList.Add(sn, attendancePages);
                }
            }
            return strSend;
        }
        #endregion



        #region 辅助函数
        /// <summary>
        /// 任务是否下发
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public bool HasSend(string comid)
        {
            // The default resend window is two minutes.
            return HasSend(comid, 2);
        }
        /// <summary>
        /// 任务是否下发
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public bool HasSend(string comid, int min)
        {
            try
            {
                // Keys join serial and command id, for example "SN1_42", so the same comid on
                // different devices is tracked separately.
                string key = string.Format("{0}_{1}", Ssn, comid);
                if (!MacTaskLock.taskList.ContainsKey(key))
                {
                    // First sight of a key registers it and returns false, which tells the caller
                    // to send.
                    MacTaskLock.taskList.Add(key, new MacTask(0));
                    return false;
                }
                MacTask task = MacTaskLock.taskList[key];
                //缓存任务中添加创建时间，根据每次建立任务的时间差做判断
                DateTime taskTime = task.createTime;
                //时间差超过指定分钟数
                double tsMin = new TimeSpan(DateTime.Now.Ticks - taskTime.Ticks).TotalMinutes;
                // Within min minutes of the stored createTime the method returns true and the
                // caller holds back. Once that time has passed, createTime is reset and the method
                // returns false. With min 2: sent at t, held at t+1 minute, sent again at t+3
                // minutes.
                if (tsMin > min)
                {
                    task.createTime = DateTime.Now;
                    MacTaskLock.taskList[key] = task;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged and treated as not sent, so the caller goes ahead and sends.
                LogManage.WriteLog11("HasSend任务执行判断异常", "HasSend任务执行判断异常" + ex.Message + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// 删除发送键
        /// </summary>
        public void RemoveSendKey(string key)
        {
            // The key uses the same "Ssn_comid" form that HasSend builds.
            if (MacTaskLock.taskList.ContainsKey(key))
            {
                MacTaskLock.taskList.Remove(key);
            }
        }
        /// <summary>
        /// 新的成功
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public int UpdateSuccess(string comid)
        {
            // OperSing 1 is the success value written by this method. Elsewhere -100 means
            // rejected, -1 invalid and 0 back to pending.
            return Update(1, comid.ToString(), "执行成功");
        }
        #endregion

        #region 02数据写入相关
        /// <summary>
        /// 考勤机写入设备版本
        /// </summary>
        /// <param name="edition"></param>
        /// <param name="usercount"></param>
        /// <param name="ip"></param>
        /// <param name="DeptID"></param>
        /// <returns></returns>
        public int UpdateMacVer(string edition, int usercount, string ip, int DeptID)
        {
            string sql = "";
            // 单站点
            if (SiteAndAttendance.Equals("1"))
            {
                // Single-site updates only the device row for this serial in the given Area. The
                // multi-database form has no Area condition, so @Area is bound but does not
                // filter.
                sql = @"UPDATE Machines SET edition=@edition,usercount=@usercount, ip=@ip WHERE machine_sn=@machine_sn and Area=@Area";
            }
            else
            {
                sql = string.Format(@"UPDATE [{0}].dbo.Machines SET edition=@edition,usercount=@usercount, ip=@ip WHERE machine_sn=@machine_sn", DBName);
            }
            SqlParameter[] parameters = {
                new SqlParameter("@edition", (object)edition ?? ""),
                new SqlParameter("@usercount", (object)usercount),
                new SqlParameter("@ip", (object)ip ?? ""),
                new SqlParameter("@machine_sn", (object)Ssn ?? ""),
                new SqlParameter("@Area", (object)DeptID.ToString())
            };
            // Returns the number of rows updated, which is 0 when the serial is not found.
            int num = DbHelperSQL.ExecuteSql(sql, parameters);
            return num;
        }
        /// <summary>
        /// 更新标记位
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public int Update(int newOperSing, string comid, string mge)
        {
            // A null message is stored as an empty remark.
            if (mge == null)
            {
                mge = "";
            }
            string sql = "";
            // 单站点
            if (SiteAndAttendance.Equals("1"))
            {
                // Single quotes are stripped from the remark because it sits inside quotes in the
                // SQL text. The row is chosen by the @ID parameter.
                sql = string.Format(@"UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID=@ID", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                sql = string.Format(@"UPDATE  [{4}].dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID=@ID", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            }
            int num = DbHelperSQL.ExecuteSql(sql, new SqlParameter("@ID", (object)comid ?? ""));
            string key = string.Format("{0}_{1}", Ssn, comid);
            // After an update the HasSend key is removed, so the Ssn_comid entry no longer holds
            // back sends for that command.
            if (num > 0 && MacTaskLock.taskList.ContainsKey(key))
            {
                MacTaskLock.taskList.Remove(key);
            }
            return num;
        }
        public int UpdateIn(int newOperSing, string comids, string mge)
        {
            if (mge == null)
            {
                mge = "";
            }
            string sql = "";
            List<SqlParameter> idParameters = new List<SqlParameter>();
            List<string> idNames = new List<string>();
            // Splits the comma list, skips blanks and binds each id as @ID0, @ID1, and so on. For
            // example, "5, 7,," gives ID in(@ID0,@ID1) with 5 and 7.
            foreach (string id in (comids ?? "").Split(','))
            {
                string idValue = id.Trim();
                if (idValue == "")
                {
                    continue;
                }
                string idName = "@ID" + idParameters.Count;
                idNames.Add(idName);
                idParameters.Add(new SqlParameter(idName, (object)idValue));
            }
            string idList = string.Join(",", idNames);
            // 单站点
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format(@"UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), idList);
            }
            else
            {
                sql = string.Format(@"UPDATE  [{4}].dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE   ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), idList, DBName);
            }
            LogManage.WriteLog11("sql", sql);
            int num = DbHelperSQL.ExecuteSql(sql, idParameters.ToArray());
            // The HasSend key is built from the whole comids string, so it matches the joined key
            // DeleteEmp registered.
            string key = string.Format("{0}_{1}", Ssn, comids);
            if (num > 0 && MacTaskLock.taskList.ContainsKey(key))
            {
                MacTaskLock.taskList.Remove(key);
            }
            return num;
        }
        /// <summary>
        /// 合并写入人员
        /// </summary>
        /// <param name="cmdID">任务号</param>
        /// <param name="list"></param>
        public void WriteMacEmp(string cmdID, int DeptID, int index, List<Model.torvoZa.macpersonPage.PersonInfos> list)
        {
            // Stores one page of persons reported by the device for command cmdID. The first item
            // of page 0 first deletes this device's rows left by other commands. An empty list
            // writes and deletes nothing.
            Model.torvoZa.macpersonPage.PersonInfos inf = null;
            string sql = "";
            string Kaoqinhao = "";
            string IC = "";
            string IdCard = "";
            int HasFace = -1;
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    inf = list[i];
                    Kaoqinhao = inf.id;
                    IC = inf.idcardNum;
                    IdCard = inf.iDNumber;
                    SqlParameter[] parameters = {
                        new SqlParameter("@machine_sn", (object)Ssn ?? ""),
                        new SqlParameter("@Kaoqinhao", (object)Kaoqinhao ?? ""),
                        new SqlParameter("@IC", (object)IC ?? ""),
                        new SqlParameter("@IdCard", (object)IdCard ?? ""),
                        new SqlParameter("@comid", (object)cmdID ?? "")
                    };
                    // 单站点
                    if (SiteAndAttendance == "1")
                    {
                        // The delete runs only for item 0 of page 0, so later pages of the same
                        // command add to the fresh set.
                        if (i == 0 && index == 0)
                        {
                            sql = string.Format(@"DELETE dbo.MachineEmp WHERE machine_sn=@machine_sn AND DeptID={1} AND ISNULL(comid,0) !=@comid ", Ssn, DeptID, cmdID);
                            DbHelperSQL.ExecuteSql(sql, new SqlParameter("@machine_sn", (object)Ssn ?? ""), new SqlParameter("@comid", (object)cmdID ?? ""));
                        }
                        // Single-site inserts every item, with DeptID, an empty name and hasface
                        // -1, and does not check for duplicates.
                        sql = string.Format(@"INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid) VALUES(@machine_sn,@Kaoqinhao,'{2}','{3}',@IC,@IdCard,'{6}','{7}',@comid)", Ssn, Kaoqinhao, "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IC, IdCard, DeptID, HasFace, cmdID);
                    }
                    else
                    {
                        if (i == 0 && index == 0)
                        {
                            sql = string.Format(@"DELETE [{1}].dbo.MachineEmp WHERE machine_sn=@machine_sn  AND ISNULL(comid,0) !=@comid", Ssn, DBName, cmdID);
                            DbHelperSQL.ExecuteSql(sql, new SqlParameter("@machine_sn", (object)Ssn ?? ""), new SqlParameter("@comid", (object)cmdID ?? ""));
                        }
                        // Multi-database inserts only when this serial has no row for the same
                        // Kaoqinhao, so a person repeated across pages is stored once.
                        sql = string.Format(@"
                                    IF NOT EXISTS(SELECT 8 FROM [{6}].dbo.MachineEmp WHERE Kaoqinhao =@Kaoqinhao AND machine_sn=@machine_sn)
                                    begin
                                    INSERT INTO [{6}].dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template) VALUES(@machine_sn,@Kaoqinhao,'{2}','{3}',@IC,@IdCard,'{7}',@comid,'{9}')
                                    end ", Ssn, Kaoqinhao, "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IC, IdCard, DBName, HasFace, cmdID, "");
                    }
                    DbHelperSQL.ExecuteSql(sql, parameters);
                }

            }
            catch (Exception e)
            {
                // An exception stops the remaining items of this page and is only logged, so rows
                // already inserted stay.
                LogManage.WriteLog11("yf任务接口-WriteMacEmp", "设备" + Ssn + "人员写入异常:" + e.Message);
            }
        }
        #endregion
    }
}
