/*
 * Turns face-recognition and sign-in records from a device into attendance rows, photo files and
 * health-code entries. AddJLFjKq and the smaller AddJL overloads each wrap one record into a list
 * of AcceptLogsItem, and all of them end in the list-based AddJL. That method filters each record
 * by id, leave check, 60-second repeat and device serial, and normalizes the temperature. It can
 * also watermark the photo, then writes by SiteAndAttendance mode: "1" into the current database,
 * "3" by device type codes, and anything else into the tables of mac.DBName. Each saved photo
 * yields imagUrl through GetBsPhotoUrl, and health data goes through AddHealth. The static
 * jlSpanTime dictionary is shared by all calls and keeps the last accepted time per device and
 * user.
 */
using DBUtility;
using Model;
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Diagnostics;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// 手机签到签退考勤记录上传服务器通用方法
    /// </summary>
    public class KqJLUpload
    {
        /// <summary>
        /// 识别记录考勤功能
        /// HTTP通用方法
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="workerCode"></param>
        /// <param name="workerName"></param>
        /// <param name="photoes"></param>
        /// <param name="dtNow"></param>
        /// <param name="SiteAndAttendance"></param>
        /// <param name="HRServerPhotoPath"></param>
        public static void AddJLFjKq(LTPCache mac, string workerCode, string workerName, string photoes, DateTime dtNow, string SiteAndAttendance, string HRServerPhotoPath)
        {
            try
            {
                //考勤记录
                List<AcceptLogsItem> Items_New = new List<AcceptLogsItem>();
                string strImgName = "";
                string strGonghao = "";
                string ShenfenZheng = "";
                string Name = "";
                int EmpID = 0;
                DAL.EmpInfo emp = new DAL.EmpInfo();
                // Looks the employee up by workerCode within the device's department. EmpID stays
                // 0 when nothing is found, which sends control to the name lookup below.
                DAL.cache.GetGongDiEmp(mac.DeptID, workerCode, ref EmpID, ref ShenfenZheng, ref Name);
                //先根据工号，获取员工姓名
                if (EmpID > 0)
                {
                    strGonghao = workerCode;
                }
                else
                {
                    //根据姓名获取员工号
                    DAL.cache.GetGongDiEmpByName(mac.DeptID, workerName, ref EmpID, ref ShenfenZheng, ref strGonghao);
                    if (EmpID > 0)
                    {
                        Name = workerName;
                        // The strGonghao filled by the name lookup is replaced by workerCode, so
                        // the uploaded record carries the code just written to the employee row.
                        strGonghao = workerCode ?? "";
                        // The SET clause copies the old Gonghao into Memo before overwriting
                        // Gonghao and Kaoqinhao, because SQL Server evaluates every right-hand
                        // side against the row's values before the update. Single quotes in
                        // workerCode are doubled so the code stays a valid literal, and a null
                        // code becomes an empty string.
                        string strUpdEmpGonghao = string.Format(@"UPDATE EmpInfo SET Memo=Gonghao, Gonghao='{0}',Kaoqinhao='{0}' WHERE EmpId={1} and   DeptID={2}", (workerCode ?? "").Replace("'", "''"), EmpID, mac.DeptID);

                        DbHelperSQL.ExecuteSql(strUpdEmpGonghao);
                    }
                }
                // When neither lookup matched, nothing is recorded and no exception is raised.
                if (EmpID > 0)
                {
                    // photoes must hold at least 23 characters. Substring drops the first 23 and
                    // throws ArgumentOutOfRangeException on a shorter string, which the catch
                    // rethrows. The time is formatted as yyyy-MM-dd HH:mm:ss, the form that
                    // DateTime.Parse reads back in the list-based AddJL.
                    Items_New.Add(new AcceptLogsItem() { photo = "", photoes = photoes.Substring(23, photoes.Length - 23), recog_time = dtNow.ToString("yyyy-MM-dd HH:mm:ss"), recog_type = 1, sn = mac.machine_sn, temperature = "0", user_id = strGonghao });
                    // Passing the resolved EmpID, ID card and name lets the list-based AddJL use
                    // them instead of its own employee lookup. The photo URL returned into
                    // strImgName is discarded.
                    AddJL(mac, Items_New, EmpID, ShenfenZheng, Name, SiteAndAttendance, HRServerPhotoPath, ref strImgName);
                }
            }
            catch (Exception)
            {

                // Rethrows with the original stack trace, so callers see every exception from the
                // lookups, the update or the upload.
                throw;
            }
        }

        /// <summary>
        /// 手机签到签退考勤记录上传服务器通用方法
        /// </summary>
        /// <param name="Kaoqinhao">考勤号/工号</param>
        public static void AddJL(LTPCache mac, int EmpID, string Shenfenzheng, string Name, string Kaoqinhao, string photoes, DateTime dtNow, string SiteAndAttendance, string HRServerPhotoPath, string temperature, ref string imagUrl)
        {
            List<AcceptLogsItem> Items_New = new List<AcceptLogsItem>();
            // Builds one record with the caller's identity already resolved. Unlike the overload
            // below, the literal text "null" in photoes or temperature is passed on unchanged; the
            // list-based AddJL then turns a non-numeric temperature into -1.
            Items_New.Add(new AcceptLogsItem() { photo = "", photoes = photoes, recog_time = dtNow.ToString("yyyy-MM-dd HH:mm:ss"), recog_type = 1, sn = mac.machine_sn, temperature = temperature, user_id = Kaoqinhao });
            AddJL(mac, Items_New, EmpID, Shenfenzheng, Name, SiteAndAttendance, HRServerPhotoPath, ref imagUrl);

        }

        /// <summary>
        /// 手机签到签退考勤记录上传服务器通用方法
        /// </summary>
        /// <param name="Kaoqinhao">考勤号/工号</param>
        public static void AddJL(LTPCache mac,string Kaoqinhao, string photoes, DateTime dtNow, string SiteAndAttendance, string HRServerPhotoPath, string temperature, ref string imagUrl)
        {
            List<AcceptLogsItem> Items_New = new List<AcceptLogsItem>();
            // Both the text "null" and a null or empty value become "". The list-based AddJL then
            // treats the record as having no photo, and for temperature it stores -1.
            if (photoes == "null" || string.IsNullOrEmpty(photoes))
            {
                photoes = "";
            }

            if (temperature == "null" || string.IsNullOrEmpty(temperature))
            {
                temperature = "";
            }
            Items_New.Add(new AcceptLogsItem() { photo = "", photoes = photoes, recog_time = dtNow.ToString("yyyy-MM-dd HH:mm:ss"), recog_type = 1, sn = mac.machine_sn, temperature = temperature, user_id = Kaoqinhao });
            // EmpID -1 with an empty ID card and name makes the list-based AddJL resolve the
            // employee itself from Kaoqinhao; in mode "1" it does this via GetGongDiEmp.
            AddJL(mac, Items_New,-1, "", "", SiteAndAttendance, HRServerPhotoPath, ref imagUrl);

        }

        /// <summary>
        /// 手机签到签退考勤记录上传服务器通用方法
        /// </summary>
        public static void AddJL(LTPCache mac, List<AcceptLogsItem> list, string SiteAndAttendance, string HRServerPhotoPath, ref string imagUrl)
        {
            // Uses the same defaults as the single-record overload: the whole list is processed
            // with no pre-resolved employee.
            AddJL(mac, list, -1, "", "", SiteAndAttendance, HRServerPhotoPath, ref imagUrl);
        }
        /// <summary>
        /// 手机签到签退考勤记录上传服务器通用方法
        /// </summary>
        public static void AddJL(LTPCache mac, List<AcceptLogsItem> list,int EmpID, string Shenfenzheng,string Name,string SiteAndAttendance,string HRServerPhotoPath,ref string imagUrl)
        {
            // Called before the empty-list check, so it runs once per call even when no record is
            // written.
            KqJLDeal.AddDBTime(mac);
            DAL.GetRequest gr = new DAL.GetRequest(mac, false);
            if (list.Count > 0)
            {
                string strPath = "";
                string strImgName = "";
                string strName = "";
                string strbase64 = "";

                // Employee id used in the SQL for the current record. It is reset from EmpID on
                // every record that passes the serial check, and -1 means unknown.
                int EmpIDJianGuan = -1;
                // Parsed temperature of the current record. -1 marks a reading that is missing,
                // unparsable or discarded.
                decimal DecTemp = -1.0M;
                // Set once a visitor row has been written for the current record, so the photo
                // path and the no-photo path in the default mode do not both insert it. It is
                // cleared at the start of each record.
                bool isFKEmpInOut = false;

                string FKbeginsql = "";
                string FKsql = "";

                for (int i = 0; i < list.Count; i++)
                {
                    AcceptLogsItem repsonsedata = new AcceptLogsItem();
                    repsonsedata = list[i];
                    strPath = "";
                    strImgName = "";

                    // Takes the alternate field photos when photoes is blank, so later code only
                    // reads photoes.
                    if (string.IsNullOrWhiteSpace(repsonsedata.photoes) && !string.IsNullOrWhiteSpace(repsonsedata.photos))
                    {
                        repsonsedata.photoes = repsonsedata.photos;
                    }

                    // Ids longer than 20 characters or containing a single quote are dropped,
                    // because user_id is placed inside quoted SQL literals throughout the switch
                    // below.
                    if (repsonsedata.user_id.Length > 20 || repsonsedata.user_id.Contains("'"))
                    {
                        //卡号长度过长或含非法字符
                        //执行下一行
                        continue;
                    }

                    // recog_time must parse as a date. A bad value throws out of the method and
                    // stops the rest of the list.
                    DateTime dttmp = DateTime.Parse(repsonsedata.recog_time);

                    isFKEmpInOut = false;
                    bool isWFQJ = false;
                    // In the attendance edition, records from a device whose inout is not 0 are
                    // kept only when ValidHasQJ returns true. Any lookup failure counts as false
                    // and drops the record.
                    if (Util.WebCustom == Model.WebCustom.考勤.ToString() && mac.inout != 0)
                    {
                        //0为签到 1为签退
                        //签到没做过请假，放次流水
                        isWFQJ = ValidHasQJ(mac, repsonsedata.user_id, dttmp);
                        if (!isWFQJ)
                        {
                            continue;
                        }

                    }

                    // Repeat filtering applies only in mode "1".
                    if (SiteAndAttendance == "1")
                    {
                        //防止设备短时间异常重复识别记录
                        try
                        {
                            // In mode "1", strangers and empty ids are dropped entirely, not just
                            // left out of the time comparison.
                            if (repsonsedata.user_id == "STRANGERBABY" || repsonsedata.user_id == "-1" || repsonsedata.user_id == "")
                            {
                                //识别陌生人无法做时间对比
                                continue;
                            }
                            else
                            {
                                // The key joins the device serial and the user id, for example
                                // "SN01_1005", so the same person on two devices is tracked
                                // separately.
                                string keyRecog = string.Format("{0}_{1}", mac.machine_sn, repsonsedata.user_id);
                                // jlSpanTime is static, so the window spans all calls for the life
                                // of the process.
                                if (jlSpanTime.ContainsKey(keyRecog))
                                {
                                    DateTime dtTmp = jlSpanTime[keyRecog];
                                    // Only a newer time is compared. A record at or before the
                                    // stored time passes through without changing the stored time.
                                    if (dttmp > dtTmp)
                                    {
                                        TimeSpan ts1 = new TimeSpan(dttmp.Ticks);
                                        TimeSpan ts2 = new TimeSpan(dtTmp.Ticks);
                                        TimeSpan ts = ts1.Subtract(ts2).Duration();
                                        double diffNum = ts.TotalSeconds;
                                        // Example: with 08:00:00 stored, a record at 08:00:45 is
                                        // 45 seconds later and is skipped without updating the
                                        // key. A record at 08:01:30 is 90 seconds after the stored
                                        // 08:00:00, so it is accepted and becomes the new stored
                                        // time.
                                        if (diffNum < 60)
                                        {
                                            //60秒内重复识别排掉
                                            continue;
                                        }
                                        else
                                        {
                                            jlSpanTime[keyRecog] = dttmp;
                                        }
                                    }
                                }
                                else
                                {
                                    // The first record for a device and user is always accepted
                                    // and starts the window.
                                    jlSpanTime.Add(keyRecog, dttmp);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // If the repeat check throws, the error is logged and the record goes
                            // on as if it were not a repeat.
                            LogManage.WriteLog(Model.AccessLog.AllLogType.TEST.ToString(), string.Format("设备12秒钟短时间同个人重复识别排重异常，结果集user_id：{0}，recog_time：{1},sn:{2},DateTime.Now：{3}；异常信息如下:{4}"
                               , repsonsedata.user_id, repsonsedata.recog_time, repsonsedata.sn, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), ex.Message), mac.DBName);
                        }
                    }

                    // TryParse both checks the reading and stores it in DecTemp. For example,
                    // "36.5" keeps 36.5, while "abc" or "" becomes -1.
                    if (string.IsNullOrEmpty(repsonsedata.temperature) || !decimal.TryParse(repsonsedata.temperature, out DecTemp))
                    {
                        repsonsedata.temperature = "-1";
                        DecTemp = -1.0M;

                    }
                    else
                    {
                        //34度以下体温异常，不采集
                        if (DecTemp <= 34M)
                        {
                            // A reading of 34 or below is discarded the same way, so "33.9"
                            // becomes -1. The "-1" string is still a valid number in the
                            // statements that insert temperature unquoted.
                            repsonsedata.temperature = "-1";
                            DecTemp = -1.0M;
                        }
                    }

                    // Records whose sn differs from the serial of the device handling the upload
                    // are only logged, and nothing is written for them.
                    if (repsonsedata.sn != mac.machine_sn)
                    {
                        LogManage.WriteLog(Model.AccessLog.AllLogType.TEST.ToString(), string.Format("接受设备识别结果repsonsedata.sn：{0}，model.sn：{1},mac.machine_sn:{2}", mac.machine_sn, repsonsedata.sn, mac.machine_sn), mac.DBName);
                    }
                    else
                    {
                        // Times older than twelve months, or more than one day ahead, are logged
                        // but still written.
                        if (dttmp < DateTime.Now.AddMonths(-12) || dttmp > DateTime.Now.AddDays(1))
                        {
                            LogManage.WriteLog(Model.AccessLog.AllLogType.TEST.ToString(), string.Format("设备识别记录时间异常，结果集user_id：{0}，recog_time：{1},sn:{2},DateTime.Now：{3}"
                                , repsonsedata.user_id, repsonsedata.recog_time, repsonsedata.sn, DateTime.Now.ToString("yyyy-MM-dd HH:mm")), mac.DBName);
                        }

                        // A caller-supplied EmpID is reused for every record in the list.
                        // Otherwise -1 leaves the lookup to the mode-specific code.
                        if (EmpID>0)
                        {
                            EmpIDJianGuan = EmpID;
                        }
                        else
                        {
                            EmpIDJianGuan = -1;
                        }

                        // Each record gets one new GUID, which is handed to the watermark routine.
                        Guid suidphoto = Guid.NewGuid();
                        string strWaterGUID = suidphoto.ToString();

                        // xsType is written to NerifyCode: "4" when the record has a photo and "2"
                        // when it has none. It is decided before watermarking.
                        string xsType = "4";
                        if (string.IsNullOrEmpty(repsonsedata.photoes))
                        {
                            xsType = "2";
                        }

                        if (SiteAndAttendance == "1")
                        {
                            //考勤非健康码使用此方法

                            if (EmpIDJianGuan == -1)
                            {
                                // Resolves the employee from user_id so the watermark and the
                                // health-code entry can use the ID card and name. The temperature
                                // row below also needs EmpIDJianGuan to be above 0.
                                DAL.cache.GetGongDiEmp(mac.DeptID, repsonsedata.user_id, ref EmpIDJianGuan, ref Shenfenzheng, ref Name);
                            }

                            //生成水印                            
                            if (repsonsedata.photoes != "" && Util.Watermark)
                            {
                                strbase64 = Util.Base64GenImagePath_Watermark(Shenfenzheng, Name, repsonsedata.photoes, strWaterGUID, repsonsedata.recog_time, mac.inout.ToString());
                                if (strbase64 != "")
                                {
                                    repsonsedata.photoes = strbase64;
                                }
                            }
                        }
                        else if (repsonsedata.photoes != "" && Util.Watermark)
                        {
                            //生成水印
                            strbase64 = Util.Base64GenImagePath_Watermark(repsonsedata.user_id, "", repsonsedata.photoes, strWaterGUID, repsonsedata.recog_time, mac.inout.ToString());
                            if (strbase64 != "")
                            {
                                repsonsedata.photoes = strbase64;
                            }
                        }

                        #region 多种识别记录流入方式

                        #region  标准考勤管理软件识别记录流入组件服务，kqphotoes_temp(冗余照片记录表),KqJLLS(流水记录表)
                        // Mode "1" writes to the current database, "3" spreads the record over
                        // tables by device type code, and every other value writes into the tables
                        // of mac.DBName.
                        switch (SiteAndAttendance)
                        {
                            case "1":
                                //标准的考勤管理软件识别记录流入方式
                                //人脸识别抓拍图片流入组件服务
                                if (repsonsedata.photoes != "")
                                {
                                    // Photos go into one folder per recognition day: "D:\photoes\"
                                    // becomes "D:\photoes" plus a backslash and yyyyMMdd. TrimEnd
                                    // prevents a doubled backslash.
                                    strPath = string.Concat(HRServerPhotoPath.TrimEnd('\\'), @"\", dttmp.ToString("yyyyMMdd"));

                                    // The file name is built from DeptID, the recognition time to
                                    // the millisecond and user_id, for example
                                    // "12-<yyyyMMddHHmmssfff>-1005.JPEG".
                                    strImgName = mac.DeptID + "-" + dttmp.ToString("yyyyMMddHHmmssfff") + "-" + repsonsedata.user_id + ".JPEG";
                                    strName = strPath + @"\" + strImgName;

                                    // imagUrl is set before the image is written, so the caller
                                    // gets a URL even when Base64StringToImage returns null.
                                    imagUrl = GetBsPhotoUrl(strName);
                                    string result = Util.Base64StringToImage(repsonsedata.photoes, strPath, strName);
                                    // A null result from the image write skips both the photo row
                                    // and the temperature row.
                                    if (result != null)
                                    {
                                        string psql2 = string.Format(@"insert into [kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],[DeptID],[temperature])  
                                VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5},'{6}')", repsonsedata.user_id, repsonsedata.recog_time, strPath, strImgName, repsonsedata.sn, mac.Area, repsonsedata.temperature);
                                        DbHelperSQL.ExecuteSql(psql2);

                                        ///将温度入库
                                        if (!string.IsNullOrEmpty(repsonsedata.temperature) && decimal.TryParse(repsonsedata.temperature, out DecTemp)
                                            && EmpIDJianGuan > 0 && DecTemp > 30.0M)
                                        {
                                            // Readings of 34 or below were already turned into -1,
                                            // so the DecTemp > 30 test in effect admits only
                                            // readings above 34, and only for a resolved employee.
                                            // IF NOT EXISTS keeps one row per employee and check
                                            // time.
                                            string psqlTemp = string.Format(@"IF NOT EXISTS(SELECT 8 FROM KqTemperature WHERE EmpID={0} AND checktime='{4}')
                                                begin
                                                INSERT INTO KqTemperature( EmpID, MachineID, Area, Temperature, checktime, photopath, photoname, EveryDay)
                                                VALUES({0},{1},{2},{3},'{4}','{5}','{6}',{7})
                                                end",
                                                    EmpIDJianGuan, mac.ID, mac.Area, repsonsedata.temperature, repsonsedata.recog_time, strPath, strImgName,
                                                    dttmp.ToString("yyyyMMdd"));
                                            DbHelperSQL.ExecuteSql(psqlTemp);
                                        }
                                    }

                                }


                                //考勤识别记录流入组件服务
                                string psql = string.Format(@"IF NOT EXISTS(SELECT 8 FROM KqJLLS1Days WHERE BadgeNumber='{0}' AND CheckTime='{1}' AND AreaID={3})
                                     begin
                                    insert into [KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,cardid,door,inout,DeptID,Sensorid,[temperature])
                                    values ('{0}','{1}',0,'{9}',{2},{3},'{4}','{5}','{6}',{7},{3},'{8}','{10}')
                                    end",
                                        repsonsedata.user_id, repsonsedata.recog_time, mac.ID, mac.Area,
                                        mac.machine_sn, "", 0, mac.inout, mac.devTypeUse, xsType, repsonsedata.temperature);

                                // The attendance row goes into KqJLLS_temp only if KqJLLS1Days has
                                // no row with the same badge, time and area. A record uploaded
                                // twice is therefore written once, and it is written even when the
                                // photo could not be saved.
                                DbHelperSQL.ExecuteSql(psql);

                                //健康码使用
                                //健康码模块实体
                                if (repsonsedata.healthInfo != null && Shenfenzheng != "")
                                {
                                    // When the employee lookup found someone, their ID card and
                                    // name replace the values the device sent in the health-code
                                    // data.
                                    repsonsedata.healthInfo.idCard = Shenfenzheng;
                                    repsonsedata.healthInfo.name = Name;
                                }

                                // AddHealth logs and swallows its own errors, so a health-code
                                // failure does not stop the loop.
                                AddHealth(mac, SiteAndAttendance, repsonsedata);

                                break;
                            case "3":
                                //工作圈标准识别考勤记录流入方式
                                //人脸识别抓拍图片流入组件服务
                                EmpIDJianGuan = EmpInfo.GetEmpID(mac, repsonsedata.user_id);
                                // Only a null photoes skips this block. An empty string is still
                                // passed to Base64StringToImage.
                                if (repsonsedata.photoes != null)
                                {
                                    string psqlTran = @"INSERT INTO [" + mac.DBName + @"].dbo.[kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],temperature)  
                                            VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";
                                    // Folders here are per customer code and per day under
                                    // HRServerPhotoPath.
                                    strPath = string.Concat(HRServerPhotoPath.TrimEnd('\\'), @"\", mac.CustomCode, @"\", dttmp.ToString("yyyyMMdd"));

                                    // The name mixes DBName, the recognition time of day and the
                                    // current server time to the millisecond, so it is not tied to
                                    // the recognition date alone.
                                    strImgName = mac.DBName + "-" + dttmp.ToString("HHmmss") + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + repsonsedata.user_id + ".JPEG";
                                    strName = strPath + @"\" + strImgName;
                                    imagUrl = GetBsPhotoUrl(strName);
                                    string result = Util.Base64StringToImage(repsonsedata.photoes, strPath, strName);
                                    if (result != null)
                                    {

                                        // temperature fills an unquoted slot and relies on the -1
                                        // default when no reading exists.
                                        string psqlInsTran = string.Format(psqlTran, repsonsedata.user_id, repsonsedata.recog_time, strPath, strImgName, repsonsedata.sn,repsonsedata.temperature);
                                        DbHelperSQL.ExecuteSql(psqlInsTran);
                                    }
                                }

                                // devTypeUse is a comma-separated list of type codes, for example
                                // "0,4". Each known code adds a write to its own table, and
                                // unknown codes are ignored.
                                string[] strXstype = mac.devTypeUse.Split(',');
                                bool isClink = false;
                                for (int p = 0; p < strXstype.Length; p++)
                                {
                                    string strType = strXstype[p];
                                    switch (strType)
                                    {
                                        case "4":
                                            // Code 4 writes to SSRoomKqJl with the device inout
                                            // and the looked-up employee id.
                                            string psqlYTXTemp = string.Concat(" INSERT INTO [" + mac.DBName + "].dbo.SSRoomKqJl ( badgenumber,checktime,checktype,machine_sn ,machineID,AreaID,empid,inout)",
      "VALUES(\r\n '{0}','{1}',4,'{2}', '{3}', '{4}',{5},{6})");


                                            string glSqlTemp = string.Format(psqlYTXTemp,
                                           repsonsedata.user_id, repsonsedata.recog_time, repsonsedata.sn, mac.ID, mac.Area, EmpIDJianGuan, mac.inout);

                                            DbHelperSQL.ExecuteSql(glSqlTemp);
                                            break;
                                        case "3":
                                            // Code 3 writes to MeetingAttenJL with flag 0, the
                                            // device inout and the employee id.
                                            string psqlKHTemp = "insert into  [" + mac.DBName + "].dbo.MeetingAttenJL (badgenumber,checktime,checktype,machine_sn,MachineID,AreaID,flag,inout,EmpID)  VALUES('{0}','{1}',4,'{2}','{3}','{4}',0,{5},{6})";

                                            string glSqlKHTemp = string.Format(psqlKHTemp, repsonsedata.user_id, repsonsedata.recog_time, mac.machine_sn, mac.ID, mac.Area, mac.inout, EmpIDJianGuan);

                                            DbHelperSQL.ExecuteSql(glSqlKHTemp);
                                            break;
                                        case "5":
                                            // Codes 5 and 0 both write to KqJLLS_temp, and isClink
                                            // lets only the first of them in the list insert. For
                                            // example, "5,0" writes the row without photo fields,
                                            // while "0,5" writes it with strPath and strImgName.
                                            if (!isClink)
                                            {
                                                string psqlCLTemp = string.Concat("insert into [" + mac.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,temperature)
                                values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},{6})");
                                                string glSqlCLTemp = string.Format(psqlCLTemp, repsonsedata.user_id, repsonsedata.recog_time, mac.ID, mac.Area, mac.machine_sn, dttmp.ToString("yyyyMMdd"), repsonsedata.temperature);

                                                DbHelperSQL.ExecuteSql(glSqlCLTemp);
                                                isClink = true;
                                            }
                                            break;
                                        case "0":
                                            if (!isClink)
                                            {
                                                // Unlike code 5, this row also stores the photo
                                                // folder and file name, which stay empty when
                                                // photoes was null.
                                                string psqlCLTemp = @"insert into [" + mac.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,flag,everyday,photopath,photoname,temperature)
                                                    values ('{0}','{1}',0,4,{2},{3},'{4}',0,{5},'{6}','{7}',{8})";
                                                string glsql = string.Format(psqlCLTemp, repsonsedata.user_id, repsonsedata.recog_time, mac.ID, mac.Area,
                                               mac.machine_sn, dttmp.ToString("yyyyMMdd"), strPath, strImgName, repsonsedata.temperature);

                                                // The full statement is logged before it runs.
                                                LogManage.WriteLog(Model.AccessLog.AllLogType.TEST.ToString(), glsql);

                                                DbHelperSQL.ExecuteSql(glsql);

                                                isClink = true;
                                            }

                                            // When InSchool is 1, the employee's current inout and
                                            // lasttime are updated, but only if this record is
                                            // newer than lasttime, so late uploads cannot move the
                                            // status backwards. This update runs even when isClink
                                            // already blocked the insert.
                                            if (mac.InSchool.ToString().Equals("1"))
                                            {
                                                string sqlsjtqd = @"UPDATE [" + mac.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}' and lasttime<'{1}'";

                                                string strUpqdemp = string.Format(sqlsjtqd, mac.inout, repsonsedata.recog_time, repsonsedata.user_id);

                                                DbHelperSQL.ExecuteSql(strUpqdemp);
                                            }
                                            break;
                                        case "1": //门禁,需要计算出门次数
                                            // Code 1 writes an access-control row tagged with
                                            // FromTable "Machines", the employee id and the device
                                            // inout.
                                            string gzsql = "INSERT INTO [" + mac.DBName + "].dbo.wmMjjl(checktime,type,DevSN,badgenumber,FromTable,EmpID,InOut)VALUES ( '{0}',4,'{1}','{2}','{3}',{4},{5})";
                                            string gzsqlIns = string.Format(gzsql, repsonsedata.recog_time, mac.machine_sn, repsonsedata.user_id, "Machines", EmpIDJianGuan, mac.inout);
                                            DbHelperSQL.ExecuteSql(gzsqlIns);

                                            // Same conditional status update as for code 0.
                                            if (mac.InSchool.ToString().Equals("1"))
                                            {
                                                string sqlsjtqd2 = @"UPDATE [" + mac.DBName + "].dbo.EmpInfo SET inout='{0}',lasttime='{1}' WHERE Kaoqinhao='{2}'  and lasttime<'{1}'";

                                                string strUpqdemp2 = string.Format(sqlsjtqd2, mac.inout, repsonsedata.recog_time, repsonsedata.user_id);

                                                DbHelperSQL.ExecuteSql(strUpqdemp2);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                                break;
                            default:
                                // The default branch covers every mode other than "1" and "3".
                                if (repsonsedata.photoes != "")
                                {
                                    //避免高并发同秒生成相同文件名
                                    Random RandomID = new Random();
                                    // Next(100, 999) gives a value from 100 to 998, which is added
                                    // to the file name.
                                    int intIndex1 = RandomID.Next(100, 999);

                                    // Mode "4" adds a customer-code folder level; any other value
                                    // uses only the day folder.
                                    if (SiteAndAttendance == "4")
                                    {
                                        strPath = string.Concat(HRServerPhotoPath.TrimEnd('\\'), @"\", mac.CustomCode, @"\", dttmp.ToString("yyyyMMdd"));
                                    }
                                    else
                                    {
                                        strPath = string.Concat(HRServerPhotoPath.TrimEnd('\\'), @"\", dttmp.ToString("yyyyMMdd"));
                                    }

                                    // Example name: DBName, a two-digit-year timestamp to the
                                    // millisecond, user_id and the random suffix, such as
                                    // "db-<yyMMddHHmmssfff>-1005-437.JPEG".
                                    strImgName = mac.DBName + "-" + dttmp.ToString("yyMMddHHmmssfff") + "-" + repsonsedata.user_id + "-" + intIndex1.ToString() + ".JPEG";
                                    strName = strPath + @"\" + strImgName;
                                    imagUrl = GetBsPhotoUrl(strName);
                                    string result = Util.Base64StringToImage(repsonsedata.photoes, strPath, strName);
                                    if (result != null)
                                    {
                                        // Ids containing "FK" go to FKEmpInOut instead of the
                                        // photo table. IF NOT EXISTS on Kaoqinhao and Checktime
                                        // keeps one row per visitor and time.
                                        if (repsonsedata.user_id.IndexOf("FK") >= 0)
                                        {
                                            FKbeginsql = @"IF NOT exists(SELECT 8 FROM [" + mac.DBName + @"].dbo.[FKEmpInOut] WHERE Kaoqinhao='{5}' AND Checktime='{0}')
                                                begin
                                                    INSERT INTO [" + mac.DBName + @"].dbo.FKEmpInOut(Checktime, Photopath, Photoname, EveryDay, MachineID, Kaoqinhao,  temperature,recordInOrOut)
                                                    VALUES('{0}','{1}','{2}',{3},{4},'{5}',{6},{7})
                                                end";

                                            FKsql = string.Format(FKbeginsql, repsonsedata.recog_time, strPath, strImgName, dttmp.ToString("yyyyMMdd"), mac.ID, repsonsedata.user_id, repsonsedata.temperature, mac.inout);
                                            DbHelperSQL.ExecuteSql(FKsql);

                                            // Marks the visitor row as written, so the fallback
                                            // below does not insert it again without a photo.
                                            isFKEmpInOut = true;
                                        }
                                        else
                                        {
                                            string psqlPhoto = @"INSERT INTO [" + mac.DBName + @"].dbo.[kqphotoes_temp]([badgenumber] ,[checktime] ,[photopath],[photoname],[machine_sn],[flag],[webip],temperature)  
                                            VALUES('{0}','{1}' ,'{2}','{3}','{4}',0,'127.0.0.1',{5})";
                                            string sqlPhoto = string.Format(psqlPhoto, repsonsedata.user_id, repsonsedata.recog_time, strPath, strImgName, repsonsedata.sn, repsonsedata.temperature);
                                            DbHelperSQL.ExecuteSql(sqlPhoto);
                                        }
                                    }
                                }

                                // Fallback for FK ids that had no photo or whose photo was not
                                // saved: the visitor row is written with an empty path and file
                                // name.
                                if (repsonsedata.user_id.IndexOf("FK") >= 0)
                                {
                                    if (!isFKEmpInOut)
                                    {
                                        FKbeginsql = @"IF NOT exists(SELECT 8 FROM [" + mac.DBName + @"].dbo.[FKEmpInOut] WHERE Kaoqinhao='{5}' AND Checktime='{0}')
                                             begin
                                                INSERT INTO [" + mac.DBName + @"].dbo.FKEmpInOut(Checktime, Photopath, Photoname, EveryDay, MachineID, Kaoqinhao,  temperature,recordInOrOut)
                                                VALUES('{0}','{1}','{2}',{3},{4},'{5}',{6},{7})
                                            end";
                                        FKsql = string.Format(FKbeginsql, repsonsedata.recog_time, "", "", dttmp.ToString("yyyyMMdd"), mac.ID, repsonsedata.user_id, repsonsedata.temperature, mac.inout);

                                        DbHelperSQL.ExecuteSql(FKsql);
                                        isFKEmpInOut = true;
                                    }
                                }
                                else
                                {
                                    // Non-visitor records always reach KqJLLS_temp. strPath and
                                    // strImgName are reset for each record, so they are empty when
                                    // the record had no photo.
                                    string psqlJL = @"insert into[" + mac.DBName + @"].dbo.[KqJLLS_temp] (BadgeNumber,CheckTime,CheckType,NerifyCode,MachineID,AreaID,machine_sn,temperature, Photopath, Photoname)
                                values ('{0}','{1}',0,'{8}',{2},{3},'{4}',{5},'{6}','{7}')";
                                    string sqlJL = string.Format(psqlJL, repsonsedata.user_id, repsonsedata.recog_time, mac.ID, mac.Area,
                                           mac.machine_sn, repsonsedata.temperature, strPath, strImgName, xsType);
                                    DbHelperSQL.ExecuteSql(sqlJL);
                                }
                                //健康码使用
                                AddHealth(mac, SiteAndAttendance, repsonsedata);
                                break;
                        }
                        #endregion
                        #endregion

                    }
                }
            }
        }

        /// <summary>
        /// Writes a health-code entry for one record through MachineYzList.AddJKM and picks the
        /// verification type from user_id. It does nothing unless healthInfo is present with code
        /// "1000".
        /// </summary>
        public static void AddHealth(LTPCache mac,string SiteAndAttendance,AcceptLogsItem model)
        {
            try
            {
                #region 健康码分析记录代码
                if (model.healthInfo != null && model.healthInfo.code == "1000")
                    {
                        //健康码实体
                        Model.MachineYzList _machineYzList = new Model.MachineYzList();

                        // HealthApi receives the device, the mode and the global photo path, and
                        // its modelAddHs gets the nucleic acid details built below.
                        MachineYzList HealthApi = new MachineYzList(mac, SiteAndAttendance, Util.HRServerPhotoPath);

                        string qrCodeStatus = model.healthInfo.qrCodeStatus;
                        // Maps qrCodeStatus "00" to Wu, "10" to Hong, and "01" or "11" to Lv. Any
                        // other value, including null, maps to Error.
                        EnumJKM jkmStatus = qrCodeStatus == "00" ? EnumJKM.Wu : qrCodeStatus == "10" ? EnumJKM.Hong : (qrCodeStatus == "01" || qrCodeStatus == "11") ? EnumJKM.Lv : EnumJKM.Error;

                        _machineYzList.vaccineStatus = model.healthInfo.vaccinate;
                        _machineYzList.nucleicAcidOrgan = "";
                        _machineYzList.nucleicAcidTest = model.healthInfo.nucleicStatus;
                        long LongTemp = 0;
                        // nucleicDateTime is read as milliseconds and divided by 1000 before
                        // conversion, so 1700000000000 becomes 1700000000 seconds. An empty or
                        // unparsable value leaves 0, and no time is set from it.
                        if(!string.IsNullOrWhiteSpace(model.healthInfo.nucleicDateTime)){
                            long.TryParse(model.healthInfo.nucleicDateTime, out LongTemp);
                                }

                        if (LongTemp > 0)
                        {
                            DateTime DTTemp = Util.TicksToDateBySeconds(LongTemp / 1000);
                            _machineYzList.nucleicAcidTime = DTTemp;
                        }


                        if (!string.IsNullOrEmpty(model.healthInfo.nucleicDate))
                        {

                            // A non-empty nucleicDate overrides the time taken from
                            // nucleicDateTime. DateTime.Parse throws on a bad value; the catch
                            // logs it and no health entry is written.
                            _machineYzList.nucleicAcidTime = DateTime.Parse(model.healthInfo.nucleicDate);
                        }


                        HealthApi.modelAddHs = _machineYzList;

                        EnumYzType IDCardType = EnumYzType.WuTp;

                        // user_id "qrCode" selects Code with no photo. "IDCARD" selects Card, or
                        // CardTp with the photo and 1 when a photo exists. Any other id selects
                        // WuTp and passes the photo as a positional argument.
                        if (model.user_id == "qrCode")
                        {
                            IDCardType = EnumYzType.Code;
                            HealthApi.AddJKM(IDCardType, DateTime.Parse(model.recog_time), model.healthInfo.idCard, model.healthInfo.name, model.temperature,
                                true, "", jkmStatus);
                        }
                        else if (model.user_id == "IDCARD")
                        {
                            if (string.IsNullOrWhiteSpace(model.photoes))
                            {
                                //无抓拍照片
                                IDCardType = EnumYzType.Card;
                                HealthApi.AddJKM(IDCardType, DateTime.Parse(model.recog_time), model.healthInfo.idCard, model.healthInfo.name, model.temperature,
                                  true, "", jkmStatus);
                            }
                            else
                            {
                                //实题模式，有抓拍照片
                                IDCardType = EnumYzType.CardTp;
                                HealthApi.AddJKM(IDCardType, DateTime.Parse(model.recog_time), model.healthInfo.idCard,
                                model.healthInfo.name, model.temperature, true, "",
                                model.photoes, 1, jkmStatus);
                            }
                        }
                        else
                        {
                            IDCardType = EnumYzType.WuTp;
                            HealthApi.AddJKM(IDCardType, DateTime.Parse(model.recog_time), model.healthInfo.idCard, model.healthInfo.name, model.temperature,
                                true, model.photoes, jkmStatus);
                        }
                    }
                #endregion
            }
            catch (Exception ex)
            {

                // Errors, including failures to parse recog_time, are logged with the stack trace
                // and swallowed, so the caller's loop continues.
                LogManage.WriteLog(Model.AccessLog.AllLogType.TEST.ToString(), string.Format("设备sn:{0}健康码写入异常：{1}", model.sn,ex.Message + ex.StackTrace), mac.DBName);
                
            }
        }

        /// <summary>
        /// 生成BS系统图片URL
        /// </summary>
        /// <param name="fullPath">原C/S程序物理文件位置 D:/photoes/a.JPEG显示BS的照片URL</param>
        /// <returns></returns>
        public static string GetBsPhotoUrl(string fullPath)
        {
            string phostoUrl = "";

            try
            {
                // Example: "D:\photoes\x\a.JPEG" gives disk "D" and path "photoes\x\a.JPEG", and
                // the URL becomes Util.BSUrl + "/Dphotoes/x/a.JPEG".
                string disk = fullPath.Substring(0, fullPath.IndexOf(':'));
                // Without "\photoes", IndexOf returns -1 and startIndex + 1 is 0, so the whole
                // path is kept: "D:\x\a.JPEG" becomes "DD:/x/a.JPEG".
                int startIndex = fullPath.IndexOf("\\photoes");
                string path = fullPath.Substring(startIndex + 1, fullPath.Length - startIndex - 1);
                string urlpath = disk + path.Replace("\\", "/");
                phostoUrl = Util.BSUrl + "/" + urlpath;

            }
            catch (Exception)
            {
            }

            // Returns "" when the path has no colon, because Substring then throws and the catch
            // keeps the initial value.
            return phostoUrl;
        }

        /// <summary>
        /// 超出打卡时间，是否请假
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="Kaoqinhao"></param>
        /// <param name="CheckTime"></param>
        /// <returns></returns>
        private static bool ValidHasQJ(LTPCache mac, string Kaoqinhao, DateTime CheckTime)
        {
            // Defaults to false, so an unknown Kaoqinhao or any exception counts as no leave.
            bool isValiQJ = false;
            bool isWorked = false;
            string empid = "";
            string Shenfenzheng = "";
            string Name = "";
            string ManualFlagNote = "";
            string workOutTime = "";
            string QJFlagNote = "";
            try
            {
                // Only empid is used from this lookup; the other ref values are discarded.
                EmpInfo.GetEmpByKaoqinhao(mac, Kaoqinhao, ref empid, ref Shenfenzheng, ref Name, ref ManualFlagNote, ref isWorked);

                if (!string.IsNullOrEmpty(empid))
                {
                    // DealKqJiaQinList sets the result through isValiQJ for that employee and
                    // check time. If int.Parse fails, control falls into the catch and the result
                    // stays false.
                    KqJiaQinList.DealKqJiaQinList(mac, int.Parse(empid), CheckTime, ref workOutTime, ref QJFlagNote, ref isValiQJ);
                }

            }
            catch (Exception)
            {

            }
            return isValiQJ;

        }

        /// <summary>
        /// 识别记录时间重复
        /// </summary>
        public static Dictionary<string, DateTime> jlSpanTime = new Dictionary<string, DateTime>();
    }
}
