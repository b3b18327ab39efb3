/*
 * Receives a device's JSON report on how earlier server-issued commands turned out, and turns it
 * into per-command status updates and database rows. ProcessRequest reads the raw body,
 * deserializes it into Model.FeedBack and looks up the device by serial number. The cached entry
 * then supplies the database name, machine ids and flags that every statement below uses. The
 * report's content holds one list per command kind. The lists are handled in a fixed order, and
 * each entry reports its comid's outcome through DAL.GetRequest.Updata. Attendance-record lists
 * also write photo files and insert rows whose tables depend on the site type read from DAL.cache,
 * and every request gets a JSON result code back with cross-origin headers.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Model;
using DAL;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Services;
using DBUtility;

namespace Site_Interface.DevService
{
    /// <summary>
    /// HTTP handler for device feedback; it has no fields, so all state for a request lives in the
    /// locals of ProcessRequest.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class FeedBack : IHttpHandler
    {

        /// <summary>
        /// Handles one feedback POST from start to finish. An exception that escapes a section is
        /// logged and rethrown, so it reaches the outer catch, which skips every later section and
        /// answers result -1. Sections already processed keep their database writes and status
        /// calls, since no transaction is opened here.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
           
            // Set before the try, but the finally block clears headers and output again, so what
            // the device actually receives is decided there.
            context.Response.ContentType = "text/plain";
            // Stays empty unless one of the paths below sets it; the finally block turns an empty
            // value into the success reply.
            string Result_sw = "";
            // Declared outside the try so the outer catch can log the raw request even when
            // deserialization or lookup fails.
            string body = "";
            // Site type code, read once per request. Its value picks the SQL layout in the record,
            // user-list and device-info sections: "1" writes to unqualified table names, "3"
            // qualifies tables with the cached DBName and fans records out by devTypeUse, and any
            // value without its own case uses that switch's default branch.
            string comType = DAL.cache.GetSiteAndAttendance();
            try
            {
                // Reads the whole body in one Read call into a buffer sized from the stream
                // length; Length is cast to int for the read.
                System.IO.Stream s = System.Web.HttpContext.Current.Request.InputStream;
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                // The body is decoded as UTF-8 before JSON parsing and kept in body for the debug
                // and error logs.
                body = Encoding.UTF8.GetString(b);
                // Properties missing from the JSON keep their defaults, so every command list the
                // device did not send is null below; a null info or info.content makes the
                // following lines throw into the outer catch, giving result -1.
                Model.FeedBack info = JsonConvert.DeserializeObject<Model.FeedBack>(body);

           
                // Looks up the device by serial number. The cache entry supplies DBName,
                // machine_sn, ID, Area, DeptID, inout, CustomCode, devTypeUse and InSchool to the
                // SQL below; when there is no entry, nothing is processed and the reply is result
                // -2.
                Model.LTPCache ltp = DAL.cache.GetCache(info.sn);
                if (ltp != null)
                {
                    // With debug logging on, the full raw body goes to the WriteLog11 log before
                    // any section runs, so a later failure can be matched to its input.
                    if (Global.WriteDebugLog)
                    {
                        BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack-body】{0}", body));
                    }

                    string sn = info.sn;
                    // Every command outcome is reported through this object's Updata(status,
                    // comid, msg). This method uses the codes 1 for success and -100 for failure,
                    // plus 0 in the full-record download when the device says an earlier fetch is
                    // still running.
                    DAL.GetRequest request = new DAL.GetRequest(ltp, false);
                    //处理设备操作回馈信息
                    //上传指定用户

                    List<AcceptAddempsItem> addempsList = new List<AcceptAddempsItem>();
                    // Each assignment replaces the freshly built empty list with the deserialized
                    // one, which may be null. The sections below therefore test for null first:
                    // null only produces an optional debug log, and an empty list does nothing.
                    addempsList = info.content.addemps;
                    //删除指定用户
                    List<AcceptDeleteempsItem> deleteempsList = new List<AcceptDeleteempsItem>();
                    deleteempsList = info.content.deleteemps;
                    //删除全部用户
                    List<AcceptDeleteallemps> deleteallempsList = new List<AcceptDeleteallemps>();
                    deleteallempsList = info.content.deleteallemps;
                    //下载指定用户记录
                    List<AcceptDownempsItem> downempsList = new List<AcceptDownempsItem>();
                    downempsList = info.content.downemps;
                    //下载全部记录
                    List<AcceptDownjl> downjlList = new List<AcceptDownjl>();
                    downjlList = info.content.downjl;
                    //同步时间
                    List<AcceptServertime> servertimeList = new List<AcceptServertime>();
                    servertimeList = info.content.servertime;
                    //重启设备
                    List<AcceptStartdev> startdevList = new List<AcceptStartdev>();
                    startdevList = info.content.startdev;
                    //获取设备内用户信息
                    List<GetDevsUser> getuserList = new List<GetDevsUser>();
                    getuserList = info.content.getdevsuser;
                    //获取设备信息
                    List<GetDevsInform> getdevsinformList = new List<GetDevsInform>();
                    getdevsinformList = info.content.getdevsinform;
                    //升级固件
                    List<upgradedevs> updagradedevsList = new List<upgradedevs>();
                    updagradedevsList = info.content.upgradedevs;
                    //远程开门
                    List<opendoors> opendoorList = new List<opendoors>();
                    opendoorList = info.content.opendoor;
                    //清空所有数据
                    List<AcceptStartdev> deleteAllList = new List<AcceptStartdev>();
                    deleteAllList = info.content.deleteAll;

                    // These two lists are deserialized like the others; their sections sit under
                    // regions marked as no longer used, but each entry still gets its status
                    // reported.
                    List<opendoors> addPsUrlList = new List<opendoors>();
                    addPsUrlList = info.content.addPsUrl;

                    List<opendoors> addPsParaList = new List<opendoors>();
                    addPsParaList = info.content.addPsPara;

                    //处理设备操作返回：上传指定用户，在卡,删除指定用户，在卡        Result：0：成功  －1：失败
                    //   deleteempsList Msg：表达的是操作信息    
                    #region 上传指定用户
                    if (addempsList == null)
                    {
                        // A null list is not an error, only the absence of upload-user results, so
                        // it is logged in debug mode and processing continues.
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回上传指定用户消息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (addempsList.Count > 0)
                    {
                        // Any exception in the loop, such as a null result or a comid that is not
                        // a number, is logged and rethrown. Entries after the failing one then get
                        // no status, and the remaining sections are skipped.
                        try
                        {
                            // One Updata per entry, in list order. Result "0" maps to status 1;
                            // any other value, "-1" included, maps to -100. The device's msg is
                            // passed through unchanged, so {"comid":"12","result":"-1"} becomes
                            // Updata(-100, 12, msg).
                            for (int k = 0; k < addempsList.Count; k++)
                            {
                                AcceptAddempsItem aa = new AcceptAddempsItem();
                                aa = addempsList[k]; //提交上传全部用户指令
                                if (aa.result.Equals("0"))
                                {
                                    // int.Parse needs comid to be a plain integer string such as
                                    // "12"; "12a" or null throws and ends the section through the
                                    // catch below.
                                    request.Updata(1, int.Parse(aa.comid), aa.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(aa.comid), aa.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回上传指定用户消息异常：{1} ",info.sn, er.ToString()), ltp.DBName);
                            // Rethrowing hands the failure to the outer catch, which replies -1 to
                            // the device.
                            throw er;
                        }
                    }
                    #endregion

                    #region 删除指定用户                  
                    // Delete-specified-user results follow the same null, empty and per-entry
                    // pattern as the upload section.
                    if (deleteempsList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回删除指定用户集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (deleteempsList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < deleteempsList.Count; k++)
                            {
                                AcceptDeleteempsItem bb = new AcceptDeleteempsItem();
                                bb = deleteempsList[k]; //提交删除指定用户指令
                                if (bb.result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(bb.comid), bb.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(bb.comid), bb.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回删除指定用户消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }
                    #endregion

                    #region 删除全部用户                  
                    // Delete-all-users results; entries are read by index straight from the list
                    // and mapped to statuses exactly as above.
                    if (deleteallempsList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回删除全部用户集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (deleteallempsList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < deleteallempsList.Count; k++)
                            {
                                // Equals on a null result throws NullReferenceException, which the
                                // catch below logs and rethrows.
                                if (deleteallempsList[k].result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(deleteallempsList[k].comid), deleteallempsList[k].msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(deleteallempsList[k].comid), deleteallempsList[k].msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回删除全部用户消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    #region 下载指定用户记录

                    // Results for downloading a given user's attendance records. Unlike the simple
                    // sections, each entry is a record that is stored before any status is sent.
                    // Failures are remembered instead of stopping the loop, and the command's
                    // final status is settled after the loop.
                    if (downempsList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回下载指定用户集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (downempsList.Count > 0)
                    {
                        try
                        {


                            // Root folder for saved recognition photos, read from appSettings. If
                            // the key is missing, the value is null: concatenation in the "1" and
                            // "2" branches then starts paths with a backslash, while TrimEnd in
                            // the "3" branch throws, and the per-entry catch records that as a
                            // failure.
                            string photopath1 = System.Configuration.ConfigurationManager.AppSettings["HRServerPhotoPath"];
                            string photopath2 = "";
                            string pathStr = "";
                            string picName = "";
                            string errMsg = "";
                            // comidlb starts true and turns false at the first failing entry;
                            // comid and errMsg then hold the most recent failing entry's id and
                            // message for the single -100 sent after the loop.
                            bool comidlb = true;
                            string comid = "";
                            // empId, temperatureDec and recogtime are declared outside the loop,
                            // so each entry overwrites them; recogtime is assigned only in the "3"
                            // branch, just before it is used.
                            int empId = 0;
                            decimal temperatureDec = new decimal(0);
                            DateTime recogtime = new DateTime();
                            for (int k = 0; k < downempsList.Count; k++)
                            {
                                AcceptDownempsItem downempsItem = new AcceptDownempsItem();
                                downempsItem = downempsList[k];//提交下载规定用户记录信息给服务端
                                // A msg containing "成功" (success) forces result to "0" whatever
                                // the device sent. This test runs outside the per-entry try, so a
                                // null msg throws straight to the section catch and the request
                                // ends with -1.
                                if (downempsItem.msg.IndexOf("成功") >= 0)
                                {
                                    downempsItem.result = "0";
                                }

                                //前提：当下载相应的指定记录成功 && 指定记录包含用户编号(user_id)的值 && 返回的result值不为0，那么result值就为0
                                if ((!string.IsNullOrWhiteSpace(downempsItem.user_id)) && (!string.IsNullOrWhiteSpace(downempsItem.comid)) && string.IsNullOrWhiteSpace(downempsItem.result))
                                {
                                    // A second normalization counts an entry that has both user_id
                                    // and comid but a blank result as a success. For example,
                                    // {"user_id":"1001","comid":"40","result":""} becomes "0",
                                    // while an explicit "-1" is left alone.
                                    downempsItem.result = "0";
                                }
                                // Per-entry guard: exceptions here are logged and recorded as the
                                // command's failure, and the loop continues with the next entry.
                                try
                                {
                                    // A lone successful entry with a comid but no user_id means
                                    // the device has no records. The command is closed with status
                                    // 1 and the message "无数据" (no data), and nothing is stored.
                                    if (downempsList[k].result.Equals("0") && string.IsNullOrEmpty(downempsList[k].user_id) && downempsList.Count == 1 && !string.IsNullOrEmpty(downempsList[k].comid))
                                    {
                                        request.Updata(1, int.Parse(downempsItem.comid), "无数据");

                                    }
                                    else if (downempsItem.result.Equals("0"))
                                    {
                                        // Temperature is normalized before any insert. A value
                                        // that is missing, unparsable or not above 34 becomes
                                        // "-1", both in the string used in SQL text and in
                                        // temperatureDec. For example, "36.5" stays "36.5", while
                                        // "34" and "abc" both become "-1".
                                        if (string.IsNullOrEmpty(downempsItem.temperature) || !decimal.TryParse(downempsItem.temperature, out temperatureDec))
                                        {
                                            downempsItem.temperature = "-1";
                                            temperatureDec = -1.0m;
                                        }
                                        else if (temperatureDec <= new decimal(34))
                                        {
                                            downempsItem.temperature = "-1";
                                            temperatureDec = -1.0m;
                                        }
                                        // Each case stores the record in the layout of its site
                                        // type. An unknown comType stores nothing for the record,
                                        // but the entry still reaches the last-entry success check
                                        // below.
                                        switch (comType)//还要加上下载下下别人的记录，所以以userid为准，而不是以sn为准
                                        {
                                            case "1"://表示中控minipro
                                                //将照片保存到照片目录
                                                if (downempsItem.photo != "")
                                                {
                                                    // Photo row for site type "1", with ltp.Area in its
                                                    // DeptID column. The test compares only against the
                                                    // empty string, so a null photo also reaches the
                                                    // image conversion.
                                                    string strsql1 = "INSERT INTO [kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],[DeptID])" +
                                                    "  VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";

                                                    // Folder and file names use the server clock, not
                                                    // the recognition time, in the form
                                                    // root\yyyyMMdd\yyyyMMddHHmmssfff-user_id.JPEG;
                                                    // SafeFileName keeps separators in user_id from
                                                    // turning into folder levels.
                                                    photopath2 = photopath1 + "\\" + DateTime.Now.ToString("yyyyMMdd");
                                                    picName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downempsItem.user_id) + ".JPEG";
                                                    pathStr = photopath2 + "\\" + picName;
                                                    // Writes the image to pathStr under photopath2; the
                                                    // photo row is inserted only when the call returns
                                                    // non-null.
                                                    var bmp1 = DBUtility.Util.Base64StringToImage(downempsItem.photo, photopath2, pathStr);
                                                    if (bmp1 != null)
                                                    {
                                                        // Placeholders by position: {0} user_id, {1}
                                                        // recog_time, {2} folder, {3} file name, {4}
                                                        // machine_sn, {5} Area for DeptID.
                                                        string strsql2 = string.Format(strsql1, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                    photopath2, SqlLiteral(picName), ltp.machine_sn, ltp.Area);
                                                        DbHelperSQL.ExecuteSql(strsql2);
                                                    }
                                                }
                                                // The attendance row is written whether or not a
                                                // photo came with the record. DeptID reuses
                                                // placeholder {3}, so it equals AreaID; in this
                                                // section cardid and door are empty and inout is 0.
                                                string strsql22 = "insert into [KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,cardid,door,inout,DeptID)" +
                                                "values ('{0}','{1}',0,4,{2},{3},'{4}','{5}','{6}',{7},{3})";
                                                string strsql12 = string.Format(strsql22, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time), ltp.ID,
                                                    ltp.Area, ltp.machine_sn, "", "",0);
                                                DbHelperSQL.ExecuteSql(strsql12);
                                                break;
                                            // Site type "2" writes the same photo and attendance
                                            // rows as "1", but without the DeptID, cardid, door
                                            // and inout columns.
                                            case "2":
                                                if (downempsItem.photo != "")
                                                {
                                                    string strsql1 = "INSERT INTO [kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip])" +
                                                    "  VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1')";

                                                    photopath2 = photopath1 + "\\" + DateTime.Now.ToString("yyyyMMdd");
                                                    picName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downempsItem.user_id) + ".JPEG";
                                                    pathStr = photopath2 + "\\" + picName;
                                                    var bmp1 = DBUtility.Util.Base64StringToImage(downempsItem.photo, photopath2, pathStr);
                                                    if (bmp1 != null)
                                                    {
                                                        string strsql2 = string.Format(strsql1, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                    photopath2, SqlLiteral(picName), ltp.machine_sn, ltp.Area);
                                                        DbHelperSQL.ExecuteSql(strsql2);
                                                    }
                                                }
                                                string strsql1222 = "insert into [KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn)" +
                                                "values ('{0}','{1}',0,4,{2},{3},'{4}')";
                                                string strsql121 = string.Format(strsql1222, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time), ltp.ID,
                                                    ltp.Area, ltp.machine_sn);
                                                DbHelperSQL.ExecuteSql(strsql121);
                                                break;
                                            // Site type "3" resolves the employee id first. It
                                            // then stores the photo under the site's CustomCode
                                            // and the recognition date, and fans the record out to
                                            // the tables listed in devTypeUse.
                                            case "3":
                                                empId = BLL.EmpInfo.GetEmpID(ltp, downempsItem.user_id);
                                                // Unlike "1" and "2", this branch tests for null,
                                                // and a null photo is the only way an entry is
                                                // marked -100 here; no record rows are written for
                                                // it at all.
                                                if (downempsItem.photo != null)
                                                {
                                                    // DateTime.Parse throws on a missing or unreadable
                                                    // recog_time, and the per-entry catch turns that
                                                    // into a failure for this comid.
                                                    recogtime = DateTime.Parse(downempsItem.recog_time);
                                                    // temperature is placed unquoted as {5}, which is
                                                    // why it was normalized above to a number string or
                                                    // -1.
                                                    string strsql1 = @"INSERT INTO [" + ltp.DBName + @"].dbo.[kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],temperature)  
                                                                            VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";
                                                    // With root R\ and CustomCode C01, the folder
                                                    // becomes R\C01\ followed by the recognition date as
                                                    // yyyyMMdd; the trailing backslash is trimmed first
                                                    // so it is not doubled.
                                                    photopath2 = (photopath1.TrimEnd('\\')) + "\\" + ltp.CustomCode + "\\" + recogtime.ToString("yyyyMMdd");
                                                    // The file name is prefixed with DBName and stamped
                                                    // with the recognition time down to milliseconds,
                                                    // not with the server clock.
                                                    picName = ltp.DBName + "-" + recogtime.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downempsItem.user_id) + ".JPEG";
                                                    pathStr = photopath2 + "\\" + picName;
                                                    var bmp1 = DBUtility.Util.Base64StringToImage(downempsItem.photo, photopath2, pathStr);
                                                    if (bmp1 != null)
                                                    {
                                                        string strsql2 = string.Format(strsql1, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                    photopath2, SqlLiteral(picName), ltp.machine_sn, downempsItem.temperature);

                                                        DbHelperSQL.ExecuteSql(strsql2);
                                                    }
                                                    // devTypeUse is a comma list of usage codes such as
                                                    // "0,4". Each code adds a row to its own table, and
                                                    // empty or unknown codes add nothing. The order of
                                                    // "5" and "0" matters because of isInsKqjlss.
                                                    string[] keys = ltp.devTypeUse.Split(',');
                                                    // Makes sure only one KqJLLS_temp row is written per
                                                    // record. With "5,0", the "5" row without photo
                                                    // columns is written, and "0" skips its insert but
                                                    // still updates EmpInfo. With "0,5", the "0" row
                                                    // with photo columns wins.
                                                    bool isInsKqjlss = false;


                                                    for (var i = 0; i < keys.Length; i++)
                                                    {
                                                        switch (keys[i])
                                                        {

                                                            //会议室考勤，加入记录表
                                                            case "4":
                                                                // Meeting-room attendance row with checktype 4, the
                                                                // resolved empId and the cached inout direction.
                                                                string strsql2mrc = @"INSERT INTO [" + ltp.DBName + @"].dbo.SSRoomKqJl ( badgenumber,checktime,checktype,machine_sn ,machineID,AreaID,empid,inout)VALUES(
 '{0}','{1}',4,'{2}', '{3}', '{4}',{5},{6})";
                                                                string strsqlinsJLSSmc1 = string.Format(strsql2mrc, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                                    ltp.machine_sn, ltp.ID, ltp.Area, empId, ltp.inout);

                                                                DbHelperSQL.ExecuteSql(strsqlinsJLSSmc1);
                                                                break;

                                                            case "3":
                                                                // Here {5} is inout and {6} is EmpID, the reverse of
                                                                // the SSRoomKqJl statement above.
                                                                string strsql2MeUserp = "insert into  [" + ltp.DBName + "].dbo.MeetingAttenJL (badgenumber,checktime,checktype,machine_sn,MachineID,AreaID,flag,inout,EmpID)  VALUES('{0}','{1}',4,'{2}','{3}','{4}',0,{5},{6})";
                                                                string strsqlinsJLSSMe = string.Format(strsql2MeUserp, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                                    ltp.machine_sn, ltp.ID, ltp.Area, ltp.inout, empId);

                                                                DbHelperSQL.ExecuteSql(strsqlinsJLSSMe);
                                                                break;

                                                            case "5":
                                                                if (isInsKqjlss) break;

                                                                // Attendance row with temperature but no photo
                                                                // columns; everyday is the server's current date as
                                                                // yyyyMMdd, placed unquoted.
                                                                string strsqlKqupp = "insert into [" + ltp.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,temperature)
                                values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},{6})";
                                                                string strsqlinsUpp = string.Format(strsqlKqupp, SqlLiteral(downempsItem.user_id), SqlLiteral(downempsItem.recog_time),
                                                                    ltp.ID, ltp.Area, ltp.machine_sn, DateTime.Now.ToString("yyyyMMdd"), downempsItem.temperature);

                                                                DbHelperSQL.ExecuteSql(strsqlinsUpp);
                                                                isInsKqjlss = true;
                                                                break;
                                                            case "0":
                                                                if (!isInsKqjlss)
                                                                {
                                                                    // Attendance row including photo folder and name;
                                                                    // photopath2 and picName are always set earlier in
                                                                    // this branch, whether or not the photo row itself
                                                                    // was inserted.
                                                                    string strsqlKqjlss = "insert into [" + ltp.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,photopath,photoname,temperature)
                                                    values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},'{6}','{7}',{8})";
                                                                    string strsqlinsKqjlss = string.Format(strsqlKqjlss, SqlLiteral(downempsItem.user_id),
                                                           SqlLiteral(downempsItem.recog_time), ltp.ID, ltp.Area, ltp.machine_sn, DateTime.Now.ToString("yyyyMMdd"), photopath2, SqlLiteral(picName), downempsItem.temperature);

                                                                    DbHelperSQL.ExecuteSql(strsqlinsKqjlss);
                                                                    isInsKqjlss = true;
                                                                }
                                                                // For InSchool sites, the employee's current
                                                                // direction and last time move forward. The lasttime
                                                                // comparison keeps an older record that arrives late
                                                                // from overwriting a newer state.
                                                                if (ltp.InSchool.Equals("1"))
                                                                {
                                                                    string kqh1 = downempsItem.user_id;
                                                                    //更新最后开门和时间
                                                                    string sql1 = string.Format("UPDATE [" + ltp.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}' and lasttime<'{1}'",
                                                                        ltp.inout, SqlLiteral(downempsItem.recog_time), SqlLiteral(kqh1));//考虑下载的记录最后开门和时间，一开始为空 ，新下载的时间自然大于:lasttime<'{1}
                                                                    DbHelperSQL.ExecuteSql(sql1);
                                                                }
                                                                break;
                                                            case "1"://中控或易语言
                                                                 //将只更新用户所属的记录（考勤机只管用户的上下班打卡数据）
                                                                string MjjlsqlInsPP = "INSERT INTO [" + ltp.DBName + "].dbo.wmMjjl(checktime,type,DevSN,badgenumber,FromTable,EmpID,InOut)" +
                                                                  "VALUES ( '{0}',4,'{1}','{2}','{3}',{4},{5})";

                                                                // In this door-record row recog_time is {0} and
                                                                // user_id is {2}, unlike the other statements, and
                                                                // FromTable is always "Machines".
                                                                string strsqlinsPP = string.Format(MjjlsqlInsPP, SqlLiteral(downempsItem.recog_time), ltp.machine_sn, SqlLiteral(downempsItem.user_id), "Machines",
                                                                    empId, ltp.inout);
                                                                DbHelperSQL.ExecuteSql(strsqlinsPP);
                                                                if (ltp.InSchool.Equals("1"))
                                                                {
                                                                    string kqh1 = downempsItem.user_id;
                                                                    //更新最后开门和时间
                                                                    string sql1 = string.Format("UPDATE [" + ltp.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}'  and lasttime<'{1}'",
                                                                        ltp.inout, SqlLiteral(downempsItem.recog_time), SqlLiteral(kqh1));//考虑下载的记录最后开门和时间，一开始为空 ，新下载的时间自然大于
                                                                    DbHelperSQL.ExecuteSql(sql1);
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    // Per-record success inside site type "3". The last
                                                    // entry may also get a second status-1 call from the
                                                    // check after the switch.
                                                    request.Updata(1, int.Parse(downempsItem.comid), downempsItem.msg);
                                                }
                                                else
                                                {
                                                    request.Updata(-100, int.Parse(downempsItem.comid), downempsItem.msg);
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        // After the last entry, success is reported for its comid
                                        // only if no earlier entry failed. Example with three
                                        // entries where the second fails: the third entry's
                                        // success call here is skipped, and the -100 after the
                                        // loop carries the second entry's comid and message.
                                        if (downempsList.Count - 1 == k)
                                        {
                                            if (comidlb)
                                            {
                                                request.Updata(1, int.Parse(downempsItem.comid), downempsItem.msg);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A result other than "0", after normalization, is not
                                        // stored; it is remembered as the command's failure.
                                        errMsg = downempsItem.msg;
                                        comid = downempsItem.comid;
                                        comidlb = false;
                                    }
                                }
                                catch (Exception er)
                                {
                                    // The exception is logged and recorded just like a
                                    // device-reported failure, so the loop keeps going.
                                    BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】下载指定用户打卡记录异常：{0}", er.ToString()), ltp.DBName);
                                    errMsg = er.Message;
                                    comid = downempsItem.comid;
                                    comidlb = false;
                                }
                            }
                            //返回错误状态码的要放在最后，不然会被更新成成功状态非 -100
                            if (!comidlb)
                            {
                                // Sent once, after all success calls, so it is the last status
                                // written for this command in this section.
                                request.Updata(-100, int.Parse(comid), errMsg);
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】下载指定用户打卡记录异常：{0}", er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    #region 下载全部记录                  
                    // Full record download results. Unlike the per-user download, the device may
                    // report that an earlier fetch is still running, the default site type stores
                    // visitor records separately, and the failure status after the loop is sent in
                    // only one case.
                    if (downjlList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回下载全部记录集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (downjlList.Count > 0)
                    {
                        try
                        {

                            string photopath1 = System.Configuration.ConfigurationManager.AppSettings["HRServerPhotoPath"];
                            string photopath2 = "";
                            string strsql1upd = "";
                            string pathStr = "";
                            string picName = "";
                            string errMsg = "";
                            bool comidlb = true;
                            // isserverError marks that the loop stopped early on a still-running
                            // or time-less entry. assortiCompletedData marks, per record, that a
                            // visitor row already exists, so the photo-less insert below is
                            // skipped.
                            bool isserverError = false;
                            bool assortiCompletedData = false;
                            string comid = "";
                            // Starts at -1 and is set only by the "3" branch, the only place that
                            // uses it.
                            int empId = -1;
                            decimal temperatureDec = new decimal(0);
                            DateTime recogtime = new DateTime();
                            // Logged on every call, not only in debug mode; the count and the
                            // first entry's comid and comtype identify the batch. An empty list
                            // never gets here because of the Count test above.
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}下载{1}条记录指令编号{2}-{3}：", info.sn,downjlList.Count,downjlList[0].comid,downjlList[0].comtype), ltp.DBName);

                            for (int k = 0; k < downjlList.Count; k++)
                            {
                                AcceptDownjl downjlItem = new AcceptDownjl();
                                downjlItem = downjlList[k];//提交下载全部记录信息给服务端
                                try
                                {
                                    // A single entry whose msg contains "无数据" (no data) and which
                                    // has no recog_time closes the command with status 1. msg has
                                    // no null check here or at the success test below, so a null
                                    // msg throws inside the per-entry try and counts as a failure.
                                    if (downjlList.Count == 1 && downjlItem.msg.IndexOf("无数据") >= 0 && downjlItem.recog_time == null)
                                    {
                                        request.Updata(1, int.Parse(downjlItem.comid), "无数据");
                                        continue;
                                    }

                                    // recogtime changes only when this entry has a time. Entries
                                    // without one stop the loop at the still-running check below,
                                    // before recogtime would be used.
                                    if (!string.IsNullOrEmpty(downjlItem.recog_time))
                                    {
                                        recogtime = DateTime.Parse(downjlItem.recog_time);
                                    }
                                    // Reset for each record, so one record's visitor insert does
                                    // not suppress the next record's.
                                    assortiCompletedData = false;


                                    // As in the per-user download, a msg containing "成功" (success)
                                    // forces result to "0".
                                    if (downjlItem.msg.IndexOf("成功") >= 0)
                                    {
                                        downjlItem.result = "0";
                                    }
                                    // The block is skipped only for a lone successful entry that
                                    // has a comid but no recog_time. That case falls to the else
                                    // branch as a failure, and the whole body is logged.
                                    if (!downjlItem.result.Equals("0")
                                        || !string.IsNullOrEmpty(downjlItem.recog_time) || downjlList.Count != 1 || string.IsNullOrEmpty(downjlItem.comid))//如果当只下载第一笔记录，如果是“无数据”,如果记录时间不为空
                                    {
                                        // A msg of "上一次获取还未完成" (previous fetch not yet finished),
                                        // or a record without a time, sets status 0 for the comid
                                        // and stops the loop; later entries in the list are not
                                        // processed.
                                        if (downjlItem.msg== "上一次获取还未完成" || string.IsNullOrEmpty(downjlItem.recog_time))
                                        {
                                            isserverError = true;
                                            request.Updata(0, int.Parse(downjlItem.comid), downjlItem.msg);
                                            break;
                                        }
                                        // An entry with a time but a result other than "0" is
                                        // neither stored nor counted as a failure; it is simply
                                        // passed over.
                                        if (downjlItem.result.Equals("0"))
                                        {
                                            if (string.IsNullOrEmpty(downjlItem.temperature) || !decimal.TryParse(downjlItem.temperature, out temperatureDec))
                                            {
                                                downjlItem.temperature = "-1";
                                                temperatureDec = -1.0m;
                                            }
                                            else if (temperatureDec <= new decimal(34))
                                            {
                                                downjlItem.temperature = "-1";
                                                temperatureDec = -1.0m;
                                            }
                                            // Only "1" and "3" have their own branches here; every
                                            // other site type, "2" included, goes to the default
                                            // branch.
                                            switch (comType)//还要加上下载下下别人的记录，所以以userid为准，而不是以sn为准
                                            {
                                                case "1":
                                                    //将照片保存到照片目录
                                                    if (downjlItem.photo != "")
                                                    {
                                                        string strsql1 = "INSERT INTO [kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],[DeptID])" +
                                                        "VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";

                                                        photopath2 = photopath1 + "\\" + DateTime.Now.ToString("yyyyMMdd");
                                                        picName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downjlItem.user_id) + ".JPEG";
                                                        pathStr = photopath2 + "\\" + picName;
                                                        var bmp1 = DBUtility.Util.Base64StringToImage(downjlItem.photo, photopath2, pathStr);
                                                        if (bmp1 != null)
                                                        {
                                                            string strsql2 = string.Format(strsql1, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                        photopath2, SqlLiteral(picName), ltp.machine_sn, ltp.Area);
                                                            DbHelperSQL.ExecuteSql(strsql2);
                                                        }
                                                    }
                                                    string strsql22 = "insert into [KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,cardid,door,inout,DeptID)" +
                                                    "values ('{0}','{1}',0,4,{2},{3},'{4}','{5}','{6}',{7},{3})";
                                                    // Here door is "0" and inout comes from the cached
                                                    // device, whereas the per-user download writes an
                                                    // empty door and inout 0.
                                                    string strsql12 = string.Format(strsql22, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time), ltp.ID,
                                                        ltp.Area, ltp.machine_sn, "", "0", ltp.inout);
                                                    DbHelperSQL.ExecuteSql(strsql12);
                                                    break;
                                                case "3":
                                                    // Follows the per-user download's site type "3"
                                                    // handling table for table, including the devTypeUse
                                                    // fan-out and the -100 on a null photo, so a change
                                                    // to one usually belongs in both.
                                                    empId = BLL.EmpInfo.GetEmpID(ltp, downjlItem.user_id);
                                                    if (downjlItem.photo != null)
                                                    {                                                     
                                                        recogtime = DateTime.Parse(downjlItem.recog_time);
                                                        string strsql1 = @"INSERT INTO [" + ltp.DBName + @"].dbo.[kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],temperature)  
                                                                            VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";
                                                        photopath2 = (photopath1.TrimEnd('\\')) + "\\" + ltp.CustomCode + "\\" + recogtime.ToString("yyyyMMdd");
                                                        picName = ltp.DBName + "-" + recogtime.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downjlItem.user_id) + ".JPEG";
                                                        pathStr = photopath2 + "\\" + picName;
                                                        var bmp1 = DBUtility.Util.Base64StringToImage(downjlItem.photo, photopath2, pathStr);
                                                        if (bmp1 != null)
                                                        {
                                                            string strsql2 = string.Format(strsql1, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                        photopath2, SqlLiteral(picName), ltp.machine_sn, downjlItem.temperature);

                                                            DbHelperSQL.ExecuteSql(strsql2);
                                                        }
                                                        string[] keys = ltp.devTypeUse.Split(',');
                                                        bool isInsKqjlss = false;

                                                        for (var i = 0; i < keys.Length; i++)
                                                        {
                                                            switch (keys[i])
                                                            {
                                                                //会议室考勤，加入记录表
                                                                case "4":
                                                                    string strsql2mrc = @"INSERT INTO [" + ltp.DBName + @"].dbo.SSRoomKqJl ( badgenumber,checktime,checktype,machine_sn ,machineID,AreaID,empid,inout)VALUES(
 '{0}','{1}',4,'{2}', '{3}', '{4}',{5},{6})";
                                                                    string strsqlinsJLSSmc1 = string.Format(strsql2mrc, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                                        ltp.machine_sn, ltp.ID, ltp.Area, empId, ltp.inout);

                                                                    DbHelperSQL.ExecuteSql(strsqlinsJLSSmc1);
                                                                    break;
                                                                case "3":
                                                                    string strsql2MeUserp = "insert into  [" + ltp.DBName + "].dbo.MeetingAttenJL (badgenumber,checktime,checktype,machine_sn,MachineID,AreaID,flag,inout,EmpID)  VALUES('{0}','{1}',4,'{2}','{3}','{4}',0,{5},{6})";
                                                                    string strsqlinsJLSSMe = string.Format(strsql2MeUserp, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                                        ltp.machine_sn, ltp.ID, ltp.Area, ltp.inout, empId);

                                                                    DbHelperSQL.ExecuteSql(strsqlinsJLSSMe);
                                                                    break;
                                                                case "5":
                                                                    if (isInsKqjlss) break;

                                                                    string strsqlKqupp = "insert into [" + ltp.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,temperature)
                                values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},{6})";
                                                                    string strsqlinsUpp = string.Format(strsqlKqupp, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                                        ltp.ID, ltp.Area, ltp.machine_sn, DateTime.Now.ToString("yyyyMMdd"), downjlItem.temperature);

                                                                    DbHelperSQL.ExecuteSql(strsqlinsUpp);
                                                                    isInsKqjlss = true;
                                                                    break;
                                                                case "0":
                                                                    if (!isInsKqjlss)
                                                                    {
                                                                        string strsqlKqjlss = "insert into [" + ltp.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,photopath,photoname,temperature)
                                                    values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},'{6}','{7}',{8})";
                                                                        string strsqlinsKqjlss = string.Format(strsqlKqjlss, SqlLiteral(downjlItem.user_id),
                                                               SqlLiteral(downjlItem.recog_time), ltp.ID, ltp.Area, ltp.machine_sn, DateTime.Now.ToString("yyyyMMdd"), photopath2, SqlLiteral(picName), downjlItem.temperature);

                                                                        DbHelperSQL.ExecuteSql(strsqlinsKqjlss);
                                                                        isInsKqjlss = true;
                                                                    }
                                                                    if (ltp.InSchool.Equals("1"))
                                                                    {
                                                                        string kqh1 = downjlItem.user_id;
                                                                        //更新最后开门和时间
                                                                        string sql1 = string.Format("UPDATE [" + ltp.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}' and lasttime<'{1}'",
                                                                            ltp.inout, SqlLiteral(downjlItem.recog_time), SqlLiteral(kqh1));//考虑下载的记录最后开门和时间，一开始为空 ，新下载的时间自然大于:lasttime<'{1}
                                                                        DbHelperSQL.ExecuteSql(sql1);
                                                                    }
                                                                    break;
                                                                case "1":
                                                                    //将只更新用户所属的记录（考勤机只管用户的上下班打卡数据）
                                                                    string MjjlsqlInsPP = "INSERT INTO [" + ltp.DBName + "].dbo.wmMjjl(checktime,type,DevSN,badgenumber,FromTable,EmpID,InOut)" +
                                                                      "VALUES ( '{0}',4,'{1}','{2}','{3}',{4},{5})";

                                                                    string strsqlinsPP = string.Format(MjjlsqlInsPP, SqlLiteral(downjlItem.recog_time), ltp.machine_sn, SqlLiteral(downjlItem.user_id), "Machines",
                                                                        empId, ltp.inout);
                                                                    DbHelperSQL.ExecuteSql(strsqlinsPP);
                                                                    if (ltp.InSchool.Equals("1"))
                                                                    {
                                                                        string kqh1 = downjlItem.user_id;
                                                                        //更新最后开门和时间
                                                                        string sql1 = string.Format("UPDATE [" + ltp.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}'  and lasttime<'{1}'",
                                                                            ltp.inout, SqlLiteral(downjlItem.recog_time), SqlLiteral(kqh1));//考虑下载的记录最后开门和时间，一开始为空 ，新下载的时间自然大于
                                                                        DbHelperSQL.ExecuteSql(sql1);
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                        request.Updata(1, int.Parse(downjlItem.comid), downjlItem.msg);
                                                    }
                                                    else
                                                    {
                                                        request.Updata(-100, int.Parse(downjlItem.comid), downjlItem.msg);
                                                    }
                                                    break;
                                                // Default branch. Photos go under the root and the
                                                // recognition date, with CustomCode added only for
                                                // site type "4". Visitors (user_id containing "FK")
                                                // go to FKEmpInOut; everyone else goes to
                                                // kqphotoes_temp and KqJLLS_temp.
                                                default:
                                                    // The test compares only against the empty string,
                                                    // so a null photo reaches the conversion, as in site
                                                    // type "1".
                                                    if (downjlItem.photo != "")
                                                    {
                                                        if (comType == "4")
                                                        {
                                                            photopath2 = (photopath1.TrimEnd('\\')) + "\\" + ltp.CustomCode + "\\" + recogtime.ToString("yyyyMMdd");
                                                        }
                                                        else
                                                        {
                                                            photopath2 = (photopath1.TrimEnd('\\')) + "\\" + recogtime.ToString("yyyyMMdd");
                                                        }
                                                        // recogtime is this entry's parsed recog_time, so
                                                        // both folder and file name follow the recognition
                                                        // moment, not the server clock.
                                                        picName = ltp.DBName + "-" + recogtime.ToString("yyyyMMddHHmmssfff") + "-" + SafeFileName(downjlItem.user_id) + ".JPEG";
                                                        pathStr = photopath2 + "\\" + picName;
                                                        var bmp1 = DBUtility.Util.Base64StringToImage(downjlItem.photo, photopath2, pathStr);
                                                        if (bmp1 != null)
                                                        {
                                                            // IndexOf finds "FK" anywhere in user_id, for
                                                            // example "FK1001" or "A-FK2"; a null user_id throws
                                                            // and the entry is recorded as failed.
                                                            if (downjlItem.user_id.IndexOf("FK") >= 0)//外来人员 
                                                            {
                                                                // IF NOT EXISTS on Kaoqinhao and Checktime means
                                                                // downloading the same visitor record again inserts
                                                                // nothing the second time.
                                                                strsql1upd = @"IF NOT exists(SELECT 8 FROM [" + ltp.DBName + @"].dbo.[FKEmpInOut] WHERE Kaoqinhao='{5}' AND Checktime='{0}')
                                                begin
                                                    INSERT INTO [" + ltp.DBName + @"].dbo.FKEmpInOut(Checktime, Photopath, Photoname, EveryDay, MachineID, Kaoqinhao,  temperature,recordInOrOut)
                                                    VALUES('{0}','{1}','{2}',{3},{4},'{5}',{6},{7})
                                                end";
                                                                // Placeholders: {0} time, {1} folder, {2} file, {3}
                                                                // recognition date as a number, {4} device ID, {5}
                                                                // user_id, {6} temperature, {7} recordInOrOut from
                                                                // ltp.inout.
                                                                string strsql2inUpdateKqjlssFK = string.Format(strsql1upd, SqlLiteral(downjlItem.recog_time),
                                                            photopath2, SqlLiteral(picName), recogtime.ToString("yyyyMMdd"), ltp.ID, SqlLiteral(downjlItem.user_id), downjlItem.temperature,ltp.inout);

                                                                DbHelperSQL.ExecuteSql(strsql2inUpdateKqjlssFK);

                                                                // Records that the visitor row with photo now
                                                                // exists, so the photo-less insert below is skipped
                                                                // for this record.
                                                                assortiCompletedData = true;
                                                            }
                                                            else
                                                            {
                                                                strsql1upd = @"INSERT INTO [" + ltp.DBName + @"].dbo.[kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],temperature)  
                                                                            VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";
                                                                string strsql2inUpdate = string.Format(strsql1upd, SqlLiteral(downjlItem.user_id), SqlLiteral(downjlItem.recog_time),
                                                            photopath2, SqlLiteral(picName), ltp.machine_sn, downjlItem.temperature);

                                                                DbHelperSQL.ExecuteSql(strsql2inUpdate);
                                                            }

                                                        }
                                                    }
                                                    // Every visitor record gets an FKEmpInOut row. The
                                                    // photo-less insert here covers an empty photo or a
                                                    // conversion that returned null.
                                                    if (downjlItem.user_id.IndexOf("FK") >= 0)//外来人员 
                                                    {
                                                        if (!assortiCompletedData)
                                                        {
                                                            strsql1upd = @"IF NOT exists(SELECT 8 FROM [" + ltp.DBName + @"].dbo.[FKEmpInOut] WHERE Kaoqinhao='{5}' AND Checktime='{0}')
                                             begin
                                                INSERT INTO [" + ltp.DBName + @"].dbo.FKEmpInOut(Checktime, Photopath, Photoname, EveryDay, MachineID, Kaoqinhao,  temperature,recordInOrOut)
                                                VALUES('{0}','{1}','{2}',{3},{4},'{5}',{6},{7})
                                            end";
                                                            string strsql2inUpdateKqjlssFK = string.Format(strsql1upd, SqlLiteral(downjlItem.recog_time),
                                                        "", "", recogtime.ToString("yyyyMMdd"), ltp.ID, SqlLiteral(downjlItem.user_id), downjlItem.temperature, ltp.inout);

                                                            DbHelperSQL.ExecuteSql(strsql2inUpdateKqjlssFK);

                                                            assortiCompletedData = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Non-visitor records get a KqJLLS_temp row tagged
                                                        // with the command's comid. The database name is
                                                        // placeholder {5} here rather than concatenated into
                                                        // the text.
                                                        string strsqlKqjlssTelreVex = "insert into [{5}].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,comid)" +
                                                "values ('{0}','{1}',0,4,{2},{3},'{4}','{6}')";

                                                        string strsqlinsKqjlssTelreVex = string.Format(strsqlKqjlssTelreVex, SqlLiteral(downjlItem.user_id),
                                               SqlLiteral(downjlItem.recog_time), ltp.ID, ltp.Area, ltp.machine_sn,ltp.DBName,SqlLiteral(downjlItem.comid));

                                                        DbHelperSQL.ExecuteSql(strsqlinsKqjlssTelreVex);
                                                    }
                                                    break;
                                            }
                                            // Same last-entry success as in the per-user download.
                                            // It sits inside the result test, so a last entry that
                                            // broke out of the loop or was passed over sends
                                            // nothing here.
                                            if (downjlList.Count - 1 == k)
                                            {
                                                if (comidlb)
                                                {
                                                    request.Updata(1, int.Parse(downjlItem.comid), downjlItem.msg);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Reached only in the lone success-without-time case
                                            // described above; the raw body goes to WriteLog11 for
                                            // diagnosis.
                                            errMsg = downjlItem.msg;
                                            comid = downjlItem.comid;
                                            comidlb = false;
                                            BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}下载记录result错误JSON：{1}", info.sn, body));
                                        }
                                    }
                                }
                                catch (Exception er)
                                {
                                    // Parse errors, null fields and SQL failures end up here. The
                                    // entry counts as failed, and the loop continues with the next
                                    // one.
                                    BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】下载全部记录异常：{0}", er.ToString()), ltp.DBName);
                                    errMsg = er.Message;
                                    comid = downjlItem.comid;
                                    comidlb = false;
                                }
                            }
                            // -100 is sent only when some entry failed and the loop also ended on
                            // a status-0 entry; a failure without that early stop sends no failure
                            // status for this command.
                            if (!comidlb)
                            {
                                if (isserverError)
                                {
                                    request.Updata(-100, int.Parse(comid), errMsg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回下载全部记录消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }
                    #endregion

                    #region 同步时间  
                    // Time-sync results. On success a null msg becomes an empty string before
                    // Updata; the failure path passes msg unchanged.
                    if (servertimeList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回同步时间消息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (servertimeList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < servertimeList.Count; k++)
                            {
                                if (servertimeList[k].result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(servertimeList[k].comid), servertimeList[k].msg == null ? "" : servertimeList[k].msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(servertimeList[k].comid), servertimeList[k].msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回同步时间消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    #region 重启设备  
                    // Restart results, mapped one to one to status 1 or -100 as in the upload
                    // section.
                    if (startdevList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回重启设备消息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (startdevList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < startdevList.Count; k++)
                            {
                                if (startdevList[k].result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(startdevList[k].comid), startdevList[k].msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(startdevList[k].comid), startdevList[k].msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回重启设备消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    #region 清空所有数据
                    // Clear-all-data results. As with time sync, the success path replaces a null
                    // msg with an empty string.
                    if (deleteAllList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回清空所有数据消息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (deleteAllList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < deleteAllList.Count; k++)
                            {
                                if (deleteAllList[k].result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(deleteAllList[k].comid), deleteAllList[k].msg == null ? "" : deleteAllList[k].msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(deleteAllList[k].comid), deleteAllList[k].msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回同步时间消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    #region 远程开门  
                    // Remote door-open results, mapped one to one to status 1 or -100.
                    if (opendoorList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回远程开门消息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (opendoorList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < opendoorList.Count; k++)
                            {
                                if (opendoorList[k].result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(opendoorList[k].comid), opendoorList[k].msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(opendoorList[k].comid), opendoorList[k].msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回远程开门设备消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }

                    #endregion

                    //处理设备操作返回：获取设备用户信息 获取设备信息      Result：0：成功  －1：失败



                    #region 获取设备内用户信息
                    if (getuserList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回获取设备用户信息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (getuserList.Count > 0)
                    {
                        // Device user-list results: each successful entry becomes a MachineEmp
                        // row. strsql is declared outside the try so the catch can log the last
                        // SQL text built.
                        string strsql = "";
                        try
                        {
                            for (int k = 0; k < getuserList.Count; k++)
                            {
                                GetDevsUser gg = new GetDevsUser();
                                gg = getuserList[k];//提交获取设备内用户信息指令
                                // As in the per-user download, a lone successful entry without
                                // user_id means the device holds no users. The command closes with
                                // "无数据" (no data), and the stored user list is left untouched.
                                if (gg.result.Equals("0") && string.IsNullOrEmpty(gg.user_id) && getuserList.Count == 1 && !string.IsNullOrEmpty(gg.comid))
                                {
                                    request.Updata(1, int.Parse(gg.comid), "无数据");
                                }
                                else if (gg.result.Equals("0"))
                                {
                                    // hasface defaults to "-1" when absent.
                                    if (string.IsNullOrEmpty(gg.hasface))
                                    {
                                        gg.hasface = "-1";
                                    }
                                    // An IC value of ten zeros is stored as an empty string.
                                    if (gg.ic == "0000000000") gg.ic = "";
                                    switch (comType)//还要加上下载下下别人的记录，所以以userid为准，而不是以sn为准
                                    {
                                        case "1":
                                            // Only the first entry of a request deletes the
                                            // device's stored users, and only rows whose comid
                                            // differs from this command's (null counts as 0). If
                                            // comid 57 arrives in two requests, the first removes
                                            // older commands' rows and adds users tagged 57, and
                                            // the second keeps them. A failing first entry runs no
                                            // delete.
                                            if (k == 0)
                                            {
                                                // Scoped by the entry's own sn and the cached
                                                // DeptID, with the table left unqualified.
                                                strsql = string.Format("DELETE dbo.MachineEmp WHERE machine_sn='{0}' AND DeptID={1} AND ISNULL(comid,0) !={2} ", SqlLiteral(gg.sn), ltp.DeptID,int.Parse(gg.comid));//新增人员时将原本设备的用户全部删除
                                                DbHelperSQL.ExecuteSql(strsql);
                                            }
                                            string strsql1 = "INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})";
                                            // The insert text is only built here and runs after
                                            // the switch; its comid column ties the row to this
                                            // command for the delete above.
                                            strsql = string.Format(strsql1, SqlLiteral(gg.sn), SqlLiteral(gg.user_id), SqlLiteral(gg.name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlLiteral(gg.ic), SqlLiteral(gg.Idcard), ltp.DeptID, SqlLiteral(gg.hasface),int.Parse(gg.comid));

                                            break;
                                        default:
                                            if (k == 0)
                                            {
                                                strsql = string.Format("DELETE [{1}].dbo.MachineEmp WHERE machine_sn='{0}'  AND ISNULL(comid,0) !={2}", SqlLiteral(gg.sn), ltp.DBName,int.Parse(gg.comid));//新增人员时将原本设备的用户全部删除
                                                DbHelperSQL.ExecuteSql(strsql);
                                            }
                                            // The default layout qualifies the table with DBName
                                            // and also stores face_template.
                                            string strsql12 = "INSERT INTO [{6}].dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{7}',{8},'{9}')";
                                            strsql = string.Format(strsql12, SqlLiteral(gg.sn), SqlLiteral(gg.user_id), SqlLiteral(gg.name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlLiteral(gg.ic), SqlLiteral(gg.Idcard), ltp.DBName, SqlLiteral(gg.hasface), int.Parse(gg.comid), SqlLiteral(gg.face_template));

                                            break;
                                    }

                                    // Runs the insert, then reports success for this entry. An SQL
                                    // failure throws to the catch, which logs this SQL and ends
                                    // the section.
                                    DbHelperSQL.ExecuteSql(strsql);
                                    request.Updata(1, int.Parse(gg.comid), gg.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(gg.comid), gg.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            // The first log entry holds message, stack and the failing SQL; the
                            // second holds the full exception text.
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回获取设备用户信息异常：{1} ,Sql:{2} ", info.sn, er.Message + er.StackTrace.ToString(),strsql), ltp.DBName);
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回获取设备用户信息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }
                    #endregion

                    #region 获取设备内信息
                    // Device-info results update this device's Machines row with its user count,
                    // firmware edition and, when sent, its IP.
                    if (getdevsinformList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回获取设备信息集合为NULL：", info.sn), ltp.DBName);
                        }
                    }
                    else if (getdevsinformList.Count > 0)
                    {
                        try
                        {
                            // The full body is logged for every device-info report, not only in
                            // debug mode.
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】获取设备信息-{0}", body), ltp.DBName);
                            for (int k = 0; k < getdevsinformList.Count; k++)
                            {
                                GetDevsInform gi = new GetDevsInform();
                                gi = getdevsinformList[k];//提交获取设备信息指令
                                if (gi.result.Equals("0"))
                                {
                                    // A device that reports appVersion instead of ver still fills
                                    // the edition column.
                                    if (string.IsNullOrEmpty(gi.ver) && !string.IsNullOrEmpty(gi.appVersion)){
                                        gi.ver = gi.appVersion;
                                    }
                                    string strsql = "";
                                    switch (comType)//还要加上下载下下别人的记录，所以以userid为准，而不是以sn为准
                                    {
                                        case "1":
                                            if (!string.IsNullOrWhiteSpace(gi.ip))//会议设备需要更新IP地址
                                            {
                                                // Site type "1" matches the Machines row by
                                                // machine_sn and an Area column compared with the
                                                // cached DeptID. count must parse as an integer, or
                                                // the section throws.
                                                strsql = string.Format("UPDATE Machines SET usercount={0},edition='{3}',IP='{4}' WHERE machine_sn='{1}' and Area='{2}'", int.Parse(gi.count), ltp.machine_sn, ltp.DeptID, SqlLiteral(gi.ver), SqlLiteral(gi.ip));
                                            }
                                            else {
                                                strsql = string.Format("UPDATE Machines SET usercount={0},edition='{3}' WHERE machine_sn='{1}' and Area='{2}'", int.Parse(gi.count), ltp.machine_sn, ltp.DeptID, SqlLiteral(gi.ver));
                                            }
                                            break;
                                        default:
                                            if (!string.IsNullOrWhiteSpace(gi.ip))//会议设备需要更新IP地址
                                            {
                                                // Other site types qualify the table with DBName and
                                                // match by machine_sn only.
                                                strsql = string.Format("UPDATE [{2}].dbo.Machines SET usercount={0},edition='{3}',IP='{4}' WHERE machine_sn='{1}'", int.Parse(gi.count), ltp.machine_sn, ltp.DBName, SqlLiteral(gi.ver), SqlLiteral(gi.ip));
                                            }
                                            else {
                                                strsql = string.Format("UPDATE [{2}].dbo.Machines SET usercount={0},edition='{3}' WHERE machine_sn='{1}'", int.Parse(gi.count), ltp.machine_sn, ltp.DBName , SqlLiteral(gi.ver));
                                            }
                                            break;
                                    }
                                    DbHelperSQL.ExecuteSql(strsql);
                                    request.Updata(1, int.Parse(gi.comid), gi.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(gi.comid), gi.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回获取设备消息异常：{1}", info.sn, er.ToString()), ltp.DBName);
                            throw er;
                        }
                    }
                    #endregion

                    #region 升级固件
                    // Firmware upgrade results, mapped one to one. The null log and the exception
                    // log here are written without the device's DBName argument.
                    if (updagradedevsList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回升级固件消息集合为NULL：", info.sn));
                        }
                    }
                    else if (updagradedevsList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < updagradedevsList.Count; k++)
                            {
                                upgradedevs gs = new upgradedevs();
                                gs = updagradedevsList[k];//提交获取设备升级固件
                                if (gs.result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(gs.comid), gs.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(gs.comid), gs.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回升级固件消息异常：{1}", info.sn, er.ToString()));
                            throw er;
                        }
                    }
                    #endregion

                    #region 被弃用
                    // PS polling-address results under a region marked as no longer used; entries
                    // are still mapped to status 1 or -100.
                    if (addPsUrlList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回PS轮询地址同步消息集合为NULL：", info.sn));
                        }
                    }
                    else if (addPsUrlList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < addPsUrlList.Count; k++)
                            {
                                opendoors gs = addPsUrlList[k];
                                if (gs.result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(gs.comid), gs.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(gs.comid), gs.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回PS轮询地址同步消息异常：{1}", info.sn, er.ToString()));
                            throw er;
                        }
                    }
                    #endregion

                    #region 被弃用
                    // PS parameter results, handled exactly like the polling-address list.
                    if (addPsParaList == null)
                    {
                        if (Global.WriteDebugLog)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回PS参数同步消息集合为NULL：", info.sn));
                        }
                    }
                    else if (addPsParaList.Count > 0)
                    {
                        try
                        {
                            for (int k = 0; k < addPsParaList.Count; k++)
                            {
                                opendoors gs = addPsParaList[k];
                                if (gs.result.Equals("0"))
                                {
                                    request.Updata(1, int.Parse(gs.comid), gs.msg);
                                }
                                else
                                {
                                    request.Updata(-100, int.Parse(gs.comid), gs.msg);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备-{0}返回PS参数同步消息异常：{1}", info.sn, er.ToString()));
                            throw er;
                        }
                    }
                    #endregion
                    // Reached only when every section finished without rethrowing; result "0"
                    // tells the device that the server has recorded its feedback.
                    Result_sw = string.Format("{{\"result\": \"0\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "设备操作后回馈消息给服务端执行成功");//记录该笔消息的回馈状态已被服务器返回了
                }
                else
                {
                    BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("设备操作后反馈消息时设备序列号为{0}的设备在系统中不存在！", info.sn));
                    // Unknown serial number: nothing is stored, and result "-2" is returned.
                    Result_sw = string.Format("{{\"result\": \"-2\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "设备序列号在系统中不存在");
                }
            }
            catch (Exception e)
            {
                // A rethrown section exception or a parse failure ends up here. The reply carries
                // result "-1" with the exception text as Msg, and the body is logged alongside it.
                Result_sw = string.Format("{{\"result\": \"-1\",\"Content\": \"\",\"Msg\": \"{0}\"}}", e.ToString());
                BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备返回消息错误：{0}", e.ToString()));
                BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.FeedBack.ToString(), string.Format("【FeedBack】设备返回消息错误：{0}  ,{1}", e.ToString(),body));
            }
            finally
            {
                // Output and headers are cleared before the reply is built, so nothing written
                // earlier in the request reaches the device.
                context.Response.Clear();
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];  
                // The cross-origin headers echo the caller's Origin and requested headers, or "*"
                // when the request sent none; only POST and OPTIONS are advertised.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string reqHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(reqHeaders) ? "*" : reqHeaders);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                // Clears the output buffer again after the headers are appended; the appended
                // headers stay in place.
                context.Response.Clear();
                // When no path set Result_sw, the device still gets the success reply.
                if (string.IsNullOrEmpty(Result_sw)) {
                    Result_sw = string.Format("{{\"result\": \"0\",\"Content\": \"\",\"Msg\": \"{0}\"}}", "设备操作后回馈消息给服务端执行成功"); 
                }
                // The reply is always one JSON object shaped as result code, empty Content and a
                // Msg text.
                context.Response.Write(Result_sw);
                // Ends the response right after the write, so nothing more is appended.
                context.Response.End();
            }
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL string by doubling each quote, so O'Neil
        /// becomes O''Neil. Null stays null, and string.Format renders null as empty text, which
        /// gives '' in the statement.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Replaces every character the platform forbids in file names with '_', so "a/b" becomes
        /// "a_b". Null is returned unchanged and concatenates as empty, which gives names that end
        /// in "-.JPEG".
        /// </summary>
        private static string SafeFileName(string value)
        {
            if (value == null) return value;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(c, '_');
            }
            return value;
        }

        /// <summary>
        /// false makes ASP.NET create a new handler instance for each request instead of reusing
        /// this one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Public parameterless constructor, which ASP.NET uses to create the handler.
        /// </summary>
        public FeedBack()
        {
        }
    }
}
