/*
 * Turns the pending commands queued for one device (MachineOperComm rows with OperSing 0) into the
 * JSON payloads handed to that device. The constructor fills the shared dtCommand table once,
 * using a query chosen by the SiteAndAttendance mode read from the cache. Each Get method then
 * asks DtSelectTop for the rows of a single CommandNum, shapes them into JSON and adds the number
 * of rows taken to the public count. Commands that cannot be delivered are written back through
 * Updata with OperSing -100 and a remark, and Add separately inserts a FaceBlacklist row. The Get
 * methods only return data when the querying constructor was used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Model;
using Newtonsoft.Json;

namespace DAL
{
    /// <summary>
    /// Serves one device per instance: the serial, device type, database and area all come from the
    /// LTPCache passed in, and every Get method reads the same dtCommand snapshot.
    /// </summary>
    public class GetRequest
    {
        /// <summary>
        /// Device context used for the database name, DeptID, serial, device type and MacYzfs
        /// override; it is set by both constructors before anything else runs.
        /// </summary>
        private LTPCache LTPCacheInfo;
        /// <summary>
        /// Deployment mode string ("1", "2", "3", "4") that picks the query in the constructor, the
        /// payload shape in GetAddempsItem and the table prefix in Updata and Add. Field
        /// initializers run before either constructor body, so it is always set by the time the
        /// constructor inspects it.
        /// </summary>
        private readonly string SiteAndAttendance = cache.GetSiteAndAttendance();

        /// <summary>
        /// Batch size passed to DtSelectTop by most Get methods, read from the "count" appSetting.
        /// Construction throws if the key is missing or is not an integer.
        /// </summary>
        private readonly int TOPcount =
            int.Parse(ConfigurationManager.AppSettings["count"].ToString());

        /// <summary>
        /// Database name used as a "DBName." prefix in the constructor queries and as "[DBName]" in
        /// Updata and Add; an empty value means the connection's default database.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Running total of command rows taken by the Get methods on this instance. It counts every
        /// selected row, including those that Updata then rejects and that never reach the payload.
        /// </summary>
        public int count;
        /// <summary>
        /// Snapshot of pending commands shared by all Get methods. It starts empty, so an instance
        /// whose constructor skipped the query yields "[]" or empty JSON from every method.
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        /// <summary>
        /// Loads the pending-command snapshot for the device. Mode "1" queries only when the cache
        /// reports commands (up to 20 rows, filtered by area). Modes "2", "3" and "4" always query
        /// (up to 7 rows, with face bytes and time windows). Any other mode leaves the table empty.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;

            // Mode "1" reads the photo path EmpPhotoNow and a constant FK of 0, and has no TimeID
            // or bTime/eTime columns. The later branches rely on this column layout.
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;

                // Area is parsed as an integer here, so a non-numeric Area throws before any query
                // runs. When the check is false, no database round trip is made.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // The serial is bound as @machine_sn. The database prefix, device type and
                    // DeptID are spliced into the text, and DeptID is compared with mc.Area as a
                    // string. The start and endtime columns are empty placeholders that
                    // DtSelectTop fills for record-download commands.
                    var str =
                        string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType,
                            LTPCacheInfo.DeptID);
                    // Query returns a DataSet, and the first table becomes the snapshot. A null
                    // serial is bound as an empty string, so it matches no machine rather than
                    // failing.
                    dtCommand = DBUtility.DbHelperSQL.Query(str,
                        new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? "")).Tables[0];
                }
                else
                {
                    // Resets to a fresh empty table so the Get methods see no commands when the
                    // cache reports none.
                    dtCommand = new DataTable();
                }

                // Returns early so the mode "2"/"3"/"4" query below cannot overwrite the mode "1"
                // result.
                return;
            }

            // These modes join EmpInfo with an INNER JOIN, so commands whose employee row is gone
            // are dropped by the query itself. They also add the face bytes from RsEmpPhoto and
            // the wmAcTime windows.
            if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;

                // isnull(TimeID,1) turns a command without a time profile into profile 1 (all day
                // in GetAddempsItem). CONVERT style 108 gives hh:mm:ss text for the window bounds.
                // Ordering by FK desc puts FK employees first within the top 7.
                var str2 =
                    string.Format(@" SELECT top 7  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,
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
                order by   ef.FK desc,mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : DBName + ".",
                        _LTPCacheInfo.devType);
                // Same binding as the mode "1" query; the first result table becomes the shared
                // snapshot.
                dtCommand = DBUtility.DbHelperSQL.Query(str2,
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? "")).Tables[0];

                return;
            }

            // Any other mode value gets an empty snapshot, so no commands are ever served.
            dtCommand = new DataTable();
        }

        /// <summary>
        /// Builds an instance without querying. dtCommand stays empty, so the Get methods return
        /// nothing, but Updata and Add still work with the context's DBName.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo, bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable();
        }

        /// <summary>
        /// Returns at most TopItem rows whose CommandNum matches, copied into a new table with the
        /// source schema, then trims the columns to those the device expects for that command.
        /// Record-download commands (101, 102, 203, 234) also get their start/endtime window filled
        /// in. A null source gives an empty schema-less table, and an empty source gives an empty
        /// clone.
        /// </summary>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            // Clone copies only the columns, not the rows, so rows are added one by one with
            // ImportRow below.
            var originalTable = oDT == null ? null : oDT.Clone();

            if (oDT == null)
            {
                originalTable = new DataTable();
                return originalTable;
            }

            if (oDT.Rows.Count == 0)
            {
                return originalTable;
            }

            // Select returns the source table's own rows, so the start, endtime and comtype writes
            // below also change dtCommand. That is harmless for later calls because matching is by
            // CommandNum, not comtype.
            var drs = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
            var drsCount = drs.Length;
            DataRow dr = null;
            var edition = "";

            // Takes min(TopItem, matches) rows. With TopItem 5 and 3 matching rows, i = 0..2
            // import rows and i = 3..4 are skipped by the bounds check.
            for (var i = 0; i < TopItem; i++)
            {
                if (i <= drsCount - 1)
                {
                    dr = drs[i];
                    edition = dr["edition"].ToString();
                    // 101 asks for about six months of records. If today is the 15th of a month,
                    // start is the 1st of the month six months earlier and endtime is the 16th of
                    // this month. Devices for which IsYuFan is true and whose edition contains
                    // "67" get full timestamps; all others get bare dates.
                    if (CommandNum == 101)
                    {
                        if (DBUtility.Util.IsYuFan(dr["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                            dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        // Commands 101, 203 and 234 are sent to the device with comtype 102, so
                        // the device receives one record-download type whatever window was asked
                        // for.
                        drs[i]["comtype"] = 102;
                    }
                    else if (CommandNum == 102)
                    {
                        // 102 uses the same rule as 101 with a two-month look-back: start is the
                        // 1st of the month two months back. comtype already reads 102 because the
                        // query takes it from CommandNum.
                        if (DBUtility.Util.IsYuFan(dr["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                            dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }
                    }
                    else if (CommandNum == 203)
                    {
                        // 203 looks back five days from today instead of to a month start, for
                        // example the 10th through the 16th when today is the 15th. The
                        // device-dependent format choice is the same as above.
                        if (DBUtility.Util.IsYuFan(dr["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                dr["start"] = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd 00:01:01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            dr["start"] = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");
                            dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        drs[i]["comtype"] = 102;
                    }
                    else if (CommandNum == 234)
                    {
                        // 234 ignores today and sends a fixed literal ten-day window, in the same
                        // two formats.
                        if (DBUtility.Util.IsYuFan(dr["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                dr["start"] = "2000-01-01 00:01:01";
                                dr["endtime"] = "2000-01-10 23:59:59";
                            }
                            else
                            {
                                dr["start"] = "2000-01-01";
                                dr["endtime"] = "2000-01-10";
                            }
                        }
                        else
                        {
                            dr["start"] = "2000-01-01";
                            dr["endtime"] = "2000-01-10";
                        }

                        drs[i]["comtype"] = 102;
                    }

                    // ImportRow copies the edited row into the result table, which has the full
                    // source schema at this point.
                    originalTable.ImportRow(drs[i]);
                }
            }
            // Lists the columns to keep for each command family. Command numbers not listed here,
            // such as 600 and 601, leave the list empty, so every column survives; AddPsUrl and
            // AddPsPara need that to read TimeID.
            var list = new List<string>();
            // Control commands keep only the comid and comtype identifiers.
            if (CommandNum == 107 || CommandNum == 100 || CommandNum == 114 || CommandNum == 119 || CommandNum == 133 ||
                CommandNum == 117 || CommandNum == 201 || CommandNum == 111)
            {
                list.Add("comid");
                list.Add("comtype");
            }
            else if (CommandNum == 106 || CommandNum == 103)
            {
                list.Add("comid");
                list.Add("comtype");
                list.Add("name");
                list.Add("user_id");
            }
            else if (CommandNum == 102 || CommandNum == 101 || CommandNum == 203 || CommandNum == 234)
            {
                list.Add("comid");
                list.Add("comtype");
                list.Add("start");
                list.Add("endtime");
            }
            else if (CommandNum == 105)
            {
                list.Add("EmpID");
                list.Add("comid");
                list.Add("comtype");
                list.Add("name");
                list.Add("Status");
                list.Add("user_id");
                list.Add("ic");
                list.Add("phone");
                list.Add("id_card");
                list.Add("enroll_type");
                list.Add("face_template");
                list.Add("finger_template");
                list.Add("EmpPhotoNow");
                if (oDT.Columns.Contains("FK"))
                {
                    list.Add("FK");
                }

                if (oDT.Columns.Contains("TimeID"))
                {
                    list.Add("TimeID");
                    list.Add("bTime1");
                    list.Add("bTime2");
                    list.Add("bTime3");
                    list.Add("eTime1");
                    list.Add("eTime2");
                    list.Add("eTime3");
                }
            }

            // Walks the columns from last to first so that removing one does not shift the indexes
            // still to be visited.
            if (list.Count > 0)
            {
                var name = "";
                for (var i = originalTable.Columns.Count - 1; i >= 0; i--)
                {
                    name = originalTable.Columns[i].ColumnName;
                    if (!list.Contains(name))
                    {
                        originalTable.Columns.Remove(name);
                    }
                }
            }

            return originalTable;
        }

        /// <summary>
        /// Builds the add-employee payload (command 105) as a JSON array, using a different layout
        /// for mode "1", mode "3" and the remaining modes. Rows that fail a check are marked -100
        /// through Updata and left out of the array. When nothing is selected the result is "[]";
        /// the fallthrough branch yields "[]" for unknown modes because their snapshot is empty.
        /// </summary>
        public string GetAddempsItem(string sn, int devtype)
        {
            var e = new AddempsItem();
            var lstAddempsItem = new List<AddempsItem>();
            var BSPath = DBUtility.Util.BSPath;
            var Para = "[]";
            // Card numbers are left-padded to ten characters unless the device takes them unpadded
            // (see the P-serial branches).
            var len = 10;
            var sIC = "";

            // Mode "1": the face comes from a photo file on disk, and the verification type is
            // checked against the available card and face.
            if (SiteAndAttendance.Equals("1"))
            {
                var dtNew = DtSelectTop(TOPcount, 105, dtCommand);

                if (dtNew.Rows.Count > 0)
                {
                    // The count includes rows rejected below, not just those placed in the
                    // payload.
                    count += dtNew.Rows.Count;
                    for (var i = 0; i < dtNew.Rows.Count; i++)
                    {
                        e = new AddempsItem();
                        e.empid = dtNew.Rows[i]["EmpID"].ToString();
                        e.comid = dtNew.Rows[i]["comid"].ToString();
                        e.comtype = dtNew.Rows[i]["comtype"].ToString();
                        e.phone = dtNew.Rows[i]["phone"].ToString();
                        // In mode "1" any Status other than "1" is rejected outright; the FK
                        // exemption used by the other modes does not apply here.
                        if (dtNew.Rows[i]["Status"].ToString() != "1")
                        {
                            Updata(-100, int.Parse(e.comid), "人员已删除或离职");
                            continue;
                        }

                        e.name = dtNew.Rows[i]["name"].ToString().Trim();
                        e.user_id = dtNew.Rows[i]["user_id"].ToString().Trim();
                        e.id_card = dtNew.Rows[i]["id_card"].ToString().Trim();
                        sIC = dtNew.Rows[i]["IC"].ToString().Trim();
                        if (e.ic.Length == 15 || sIC.Length == 18)
                        {
                            e.ic = "";
                        }

                        if (sn.StartsWith("P") && sn.Length > 10)
                        {
                            // Serials that start with "P" and are longer than ten characters get
                            // the card without padding. A ten-character card has its leading
                            // zeros trimmed, so "0000012345" becomes "12345".
                            e.ic = sIC.Length == 10 ? sIC.TrimStart('0') : sIC;
                        }
                        else
                        {
                            // formatTxt pads to ten with leading zeros, so an employee with no
                            // card becomes "0000000000". The enroll checks below treat that value
                            // as "no card".
                            e.ic = formatTxt(dtNew.Rows[i]["IC"].ToString(), len, "0", false).Trim();
                        }

                        e.finger_template = "";
                        e.enroll_type = dtNew.Rows[i]["enroll_type"].ToString();
                        // A missing verification type defaults to "0", which requires a face
                        // photo.
                        if (e.enroll_type == "")
                        {
                            e.enroll_type = "0";
                        }

                        // EmpPhotoNow is a relative path with forward slashes. It is converted to
                        // backslashes and joined to BSPath, and the image is read as base64. An
                        // empty result means no usable photo.
                        var EmpPhotoNow = dtNew.Rows[i]["EmpPhotoNow"].ToString();
                        var sphotoPath = EmpPhotoNow.Replace("/", "\\");
                        var photobase64str = DBUtility.Util.GetBase64FromImage(BSPath + @"\" + sphotoPath);
                        e.face_template = photobase64str;

                        // Verification type rules: "0" needs a face; "5" needs a real card; "2"
                        // needs both; "3" needs at least one. Any other type passes unchecked.
                        // Each rejected row is marked -100 with a remark and skipped.
                        if (e.enroll_type == "0")
                        {
                            if (string.IsNullOrEmpty(e.face_template))
                            {
                                Updata(-100, int.Parse(e.comid), "验证方式为人脸，但无注册照");
                                continue;
                            }
                        }
                        else if (e.enroll_type == "5")
                        {
                            if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000")
                            {
                                Updata(-100, int.Parse(e.comid), "验证方式为卡号，但无卡号");
                                continue;
                            }
                        }
                        else if (e.enroll_type == "2")
                        {
                            if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000" || string.IsNullOrEmpty(e.face_template))
                            {
                                Updata(-100, int.Parse(e.comid), "验证方式为人脸卡号，无卡号或人脸");
                                continue;
                            }
                        }
                        else if (e.enroll_type == "3")
                        {
                            // Type "3" is rejected only when the card is missing and the face is
                            // also missing.
                            if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000")
                            {
                                if (string.IsNullOrEmpty(e.face_template))
                                {
                                    Updata(-100, int.Parse(e.comid), "验证方式为人脸或卡号，无卡号和人脸");
                                    continue;
                                }
                            }
                        }

                        lstAddempsItem.Add(e);
                    }

                    Para = JsonConvert.SerializeObject(lstAddempsItem);
                    // In mode "1" the cache command check is called again with DeptID after a
                    // non-empty batch; its return value is not used here.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }

                return Para;
            }

            // Mode "3": the face is the stored RsEmpPhoto bytes, a pass-time window is attached,
            // and the verification type is not validated.
            if (SiteAndAttendance.Equals("3"))
            {
                var dtNew = DtSelectTop(TOPcount, 105, dtCommand);
                if (dtNew.Rows.Count > 0)
                {
                    count += dtNew.Rows.Count;
                    int Ftype = 0;
                    for (var i = 0; i < dtNew.Rows.Count; i++)
                    {
                        e = new AddempsItem();
                        e.empid = dtNew.Rows[i]["EmpID"].ToString();
                        e.comid = dtNew.Rows[i]["comid"].ToString();
                        e.comtype = dtNew.Rows[i]["comtype"].ToString();
                        // Inactive employees are kept when FK is true. bool.Parse needs FK to read
                        // "True" or "False", so any other text throws here.
                        if (dtNew.Rows[i]["Status"].ToString() != "1" &&
                            !bool.Parse(dtNew.Rows[i]["FK"].ToString()))
                        {
                            Updata(-100, int.Parse(e.comid), "人员已删除或离职");
                            continue;
                        }

                        e.name = dtNew.Rows[i]["name"].ToString();
                        e.user_id = dtNew.Rows[i]["user_id"].ToString();
                        e.id_card = dtNew.Rows[i]["id_card"].ToString();
                        sIC = dtNew.Rows[i]["IC"].ToString().Trim();
                        if (sn.StartsWith("P") && sn.Length > 10)
                        {
                            e.ic = sIC.Length == 10 ? sIC.TrimStart('0') : sIC;
                        }
                        else
                        {
                            e.ic = formatTxt(dtNew.Rows[i]["IC"].ToString(), len, "0", false).Trim();
                        }

                        e.phone = dtNew.Rows[i]["phone"].ToString();
                        e.finger_template = "";
                        e.enroll_type = dtNew.Rows[i]["enroll_type"].ToString();
                        if (e.enroll_type == "")
                        {
                            e.enroll_type = "0";
                        }

                        // A null ByteData reads as "" through ToString and leaves face_template
                        // unset; otherwise the value must be a byte array for the cast.
                        var face_template = dtNew.Rows[i]["face_template"].ToString();
                        if (face_template != "")
                        {
                            var data = (byte[]) (dtNew.Rows[i]["face_template"]);
                            e.face_template = Convert.ToBase64String(data);
                        }

                        // TimeID selects the pass window. 0 gives a window of one second (00:00:01
                        // to 00:00:02), 1 gives all day, and a larger value builds up to three
                        // begin/end pairs. A negative value leaves passtime null, which becomes ""
                        // further down.
                        Ftype = int.Parse(dtNew.Rows[i]["TimeID"].ToString());
                        if (Ftype == 0)
                        {
                            e.passtime = "00:00:01,00:00:02";
                        }
                        else if (Ftype == 1)
                        {
                            e.passtime = "00:00:00,23:59:59";
                        }
                        else if (Ftype > 1)
                        {
                            // Pairs whose begin equals their end are skipped, which also covers
                            // all-empty pairs from a missing wmAcTime row. With 08:00:00–12:00:00,
                            // an empty second pair and 13:00:00–18:00:00, the result is
                            // "08:00:00,12:00:00,13:00:00,18:00:00".
                            e.passtime = "";
                            var time1b = dtNew.Rows[i]["bTime1"].ToString();
                            var time2b = dtNew.Rows[i]["bTime2"].ToString();
                            var time3b = dtNew.Rows[i]["bTime3"].ToString();
                            var time1e = dtNew.Rows[i]["eTime1"].ToString();
                            var time2e = dtNew.Rows[i]["eTime2"].ToString();
                            var time3e = dtNew.Rows[i]["eTime3"].ToString();
                            if (time1b != time1e)
                            {
                                e.passtime += string.Format("{0},{1},", time1b, time1e);
                            }

                            if (time2b != time2e)
                            {
                                e.passtime += string.Format("{0},{1},", time2b, time2e);
                            }

                            if (time3b != time3e)
                            {
                                e.passtime += string.Format("{0},{1},", time3b, time3e);
                            }

                            // Removes the trailing comma left by the last pair. If no pair
                            // survived, the window falls back to all day.
                            e.passtime = e.passtime.Trim(',');
                            if (e.passtime == "")
                            {
                                e.passtime = "00:00:00,23:59:59";
                            }
                        }

                        // Guarantees passtime is never null in the JSON, for the negative-TimeID
                        // case.
                        e.passtime = e.passtime ?? "";
                        lstAddempsItem.Add(e);
                    }

                    Para = JsonConvert.SerializeObject(lstAddempsItem);
                }

                return Para;
            }

            // Modes "2" and "4" combine both rule sets: the stored face bytes, the per-device
            // verification override, the enroll checks and the pass-time window.
            var dt = DtSelectTop(TOPcount, 105, dtCommand);
            if (dt.Rows.Count > 0)
            {
                count += dt.Rows.Count;
                var Ftype = 0;
                var sFK = false;
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    e = new AddempsItem();
                    // FK is parsed up front for every row, so a value other than "True" or "False"
                    // throws even for active employees.
                    sFK = bool.Parse(dt.Rows[i]["FK"].ToString());
                    e.empid = dt.Rows[i]["EmpID"].ToString();
                    e.comid = dt.Rows[i]["comid"].ToString();
                    e.comtype = dt.Rows[i]["comtype"].ToString();
                    if (dt.Rows[i]["Status"].ToString() != "1" &&
                        !bool.Parse(dt.Rows[i]["FK"].ToString()))
                    {
                        Updata(-100, int.Parse(e.comid), "人员已删除或离职");
                        continue;
                    }

                    e.name = dt.Rows[i]["name"].ToString();
                    e.user_id = dt.Rows[i]["user_id"].ToString();
                    e.id_card = dt.Rows[i]["id_card"].ToString();
                    sIC = dt.Rows[i]["IC"].ToString().Trim();
                    if (sFK && e.ic.IndexOf("FK") >= 0)
                    {
                        sIC = "";
                    }

                    e.phone = dt.Rows[i]["phone"].ToString();
                    if (sn.StartsWith("P") && sn.Length > 10)
                    {
                        e.ic = sIC.Length == 10 ? sIC.TrimStart('0') : sIC;
                    }
                    else
                    {
                        e.ic = formatTxt(dt.Rows[i]["IC"].ToString(), len, "0", false).Trim();
                    }

                    e.finger_template = "";
                    e.enroll_type = dt.Rows[i]["enroll_type"].ToString();
                    if (e.enroll_type == "")
                    {
                        e.enroll_type = "0";
                    }

                    var face_template = dt.Rows[i]["face_template"].ToString();
                    if (face_template != "")
                    {
                        var data = (byte[]) (dt.Rows[i]["face_template"]);
                        e.face_template = Convert.ToBase64String(data);
                    }

                    // A device-level verification type other than -1 replaces each employee's own
                    // type before the checks, so the whole batch is validated against the device's
                    // mode.
                    if (LTPCacheInfo.MacYzfs != -1)
                    {
                        e.enroll_type = LTPCacheInfo.MacYzfs.ToString();
                    }

                    // Same verification checks as mode "1", applied after the override. A card of
                    // ten zeros from padding counts as missing.
                    if (e.enroll_type == "0")
                    {
                        if (string.IsNullOrEmpty(e.face_template))
                        {
                            Updata(-100, int.Parse(e.comid), "验证方式为人脸，但无注册照");
                            continue;
                        }
                    }
                    else if (e.enroll_type == "5")
                    {
                        if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000")
                        {
                            Updata(-100, int.Parse(e.comid), "验证方式为卡号，但无卡号");
                            continue;
                        }
                    }
                    else if (e.enroll_type == "2")
                    {
                        if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000" || string.IsNullOrEmpty(e.face_template))
                        {
                            Updata(-100, int.Parse(e.comid), "验证方式为人脸卡号，无卡号或人脸");
                            continue;
                        }
                    }
                    else if (e.enroll_type == "3")
                    {
                        if (string.IsNullOrEmpty(e.ic) || e.ic == "0000000000")
                        {
                            if (string.IsNullOrEmpty(e.face_template))
                            {
                                Updata(-100, int.Parse(e.comid), "验证方式为人脸或卡号，无卡号和人脸");
                                continue;
                            }
                        }
                    }

                    // Pass-window construction identical to mode "3", applied only to rows that
                    // passed the enroll checks.
                    Ftype = int.Parse(dt.Rows[i]["TimeID"].ToString());
                    if (Ftype == 0)
                    {
                        e.passtime = "00:00:01,00:00:02";
                    }
                    else if (Ftype == 1)
                    {
                        e.passtime = "00:00:00,23:59:59";
                    }
                    else if (Ftype > 1)
                    {
                        e.passtime = "";
                        var time1b = dt.Rows[i]["bTime1"].ToString();
                        var time2b = dt.Rows[i]["bTime2"].ToString();
                        var time3b = dt.Rows[i]["bTime3"].ToString();
                        var time1e = dt.Rows[i]["eTime1"].ToString();
                        var time2e = dt.Rows[i]["eTime2"].ToString();
                        var time3e = dt.Rows[i]["eTime3"].ToString();
                        if (time1b != time1e)
                        {
                            e.passtime += string.Format("{0},{1},", time1b, time1e);
                        }

                        if (time2b != time2e)
                        {
                            e.passtime += string.Format("{0},{1},", time2b, time2e);
                        }

                        if (time3b != time3e)
                        {
                            e.passtime += string.Format("{0},{1},", time3b, time3e);
                        }

                        e.passtime = e.passtime.Trim(',');
                        if (e.passtime == "")
                        {
                            e.passtime = "00:00:00,23:59:59";
                        }
                    }

                    e.passtime = e.passtime ?? "";
                    lstAddempsItem.Add(e);
                }

                Para = JsonConvert.SerializeObject(lstAddempsItem);
            }

            return Para;
        }

        /// <summary>
        /// Pads src with addC to len characters, in front when isAppend is false and at the end
        /// when it is true. Null or empty input is treated as "". A source already len or longer is
        /// returned unchanged. Example: "12345", 10, "0", false gives "0000012345". A
        /// multi-character addC is added once per missing character, so the result can exceed len.
        /// </summary>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            if (src == null || src == "")
            {
                src = "";
            }

            var Rsult = src;
            // cha is negative or zero for a long enough source, so the loop does not run.
            var cha = len - Rsult.Length;
            for (var i = 0; i < cha; i++)
            {
                if (isAppend)
                {
                    Rsult = Rsult + addC;
                }
                else
                {
                    Rsult = addC + Rsult;
                }
            }

            return Rsult;
        }

        /// <summary>
        /// Returns pending delete-employee commands (106) as JSON, keeping comid, comtype, name and
        /// user_id.
        /// </summary>
        public string GetDeleteempsItem(string sn, int devtype)
        {
            var dt = DtSelectTop(TOPcount, 106, dtCommand);
            if (dt.Rows.Count > 0)
            {
                // The cache command check is repeated only when at least one delete is handed out.
                cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
            }

            count += dt.Rows.Count;

            return DBUtility.Util.getJsonStr(dt);
        }

        /// <summary>
        /// Returns delete-all-employees commands (107) with only comid and comtype.
        /// </summary>
        public string GetDeleteallemps(string sn, int devtype)
        {
            var dt = DtSelectTop(TOPcount, 107, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Returns command 103 rows with comid, comtype, name and user_id, as DtSelectTop keeps for
        /// 103.
        /// </summary>
        public string GetDownempsItem(string sn, int devtype)
        {
            var dt = DtSelectTop(TOPcount, 103, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Answers at most one time-sync command (100) with the server's local clock in yyyy-MM-dd
        /// HH:mm:ss; the JSON is built by hand.
        /// </summary>
        public string GetServertime(string sn, int devtype)
        {
            var Para = "[]";
            var dt = DtSelectTop(1, 100, dtCommand);
            if (dt.Rows.Count > 0)
            {
                var comid = dt.Rows[0]["comid"].ToString();
                var comtype = dt.Rows[0]["comtype"].ToString();
                var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Para = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"time\": \"{2}\"}}]", comid, comtype,
                    time);
            }

            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Sends at most one restart command (114) and marks it OperSing 1 once placed in the
        /// payload.
        /// </summary>
        public string GetStartdev(string sn, int devtype)
        {
            var Para = "[]";
            var dt = DtSelectTop(1, 114, dtCommand);
            if (dt.Rows.Count > 0)
            {
                // Sixteen-character serials beginning with 'P' get "[]". The command stays pending
                // because Updata is not called, but count is not increased either, since this
                // returns before the count line.
                if (sn.Length == 16 && sn.IndexOf('P') == 0)
                {
                    return Para;
                }

                var comid = dt.Rows[0]["comid"].ToString();
                var comtype = dt.Rows[0]["comtype"].ToString();
                Para = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"start\": \"true\"}}]", comid, comtype);
                Updata(1, int.Parse(comid), "重启已下发");
            }

            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Hands out one record-download command, trying 102 first, then 101, 203 and 234. Only the
        /// first type with a pending row is served per call.
        /// </summary>
        public string GetDownjl(string sn, int devtype)
        {
            var dt = DtSelectTop(1, 102, dtCommand);
            if (dt.Rows.Count == 0)
            {
                dt = DtSelectTop(1, 101, dtCommand);
            }

            if (dt.Rows.Count == 0)
            {
                dt = DtSelectTop(1, 203, dtCommand);
            }

            if (dt.Rows.Count == 0)
            {
                dt = DtSelectTop(1, 234, dtCommand);
            }

            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Returns command 133 rows with comid and comtype as JSON.
        /// </summary>
        public string GetDevsUser(string sn, int devtype)
        {
            var dt = DtSelectTop(TOPcount, 133, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Reads the cache for this serial, then returns command 119 rows with comid and comtype.
        /// </summary>
        public string GetDevsInform(string sn, int devtype)
        {
            cache.GetCache(sn);
            var dt = DtSelectTop(TOPcount, 119, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Reads the cache for this serial, then returns door-open commands (201) with comid and
        /// comtype.
        /// </summary>
        public string GetOpenDoor(string sn, int devtype)
        {
            cache.GetCache(sn);
            var dt = DtSelectTop(TOPcount, 201, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Reads the cache for this serial, then returns command 111 rows with comid and comtype.
        /// </summary>
        public string GetDeleteAll(string sn, int devtype)
        {
            cache.GetCache(sn);
            var dt = DtSelectTop(TOPcount, 111, dtCommand);
            var Para = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Builds an upgrade command (117) from the first selected row and the configured
        /// DownloadUrl. With no URL the command is marked -100 and "[]" is returned. count still
        /// adds every selected row, though only the first appears in the payload.
        /// </summary>
        public string upgradedevs(string sn, int devtype)
        {
            var Para = "[]";
            var dt = DtSelectTop(TOPcount, 117, dtCommand);
            if (dt.Rows.Count > 0)
            {
                var comid = dt.Rows[0]["comid"].ToString();
                var comtype = dt.Rows[0]["comtype"].ToString();
                var url = DBUtility.Util.DownloadUrl;
                if (string.IsNullOrEmpty(url))
                {
                    Updata(-100, int.Parse(comid), "未设置升级地址");
                }
                else
                {
                    Para = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"url\": \"{2}\"}}]", comid, comtype,
                        url);
                }
            }

            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Command 600: TimeID is reused as the id of a parameter set loaded through
        /// MachinesPsPara. The device gets the set's url and wsurl, provided both are non-empty.
        /// </summary>
        public string AddPsUrl(string sn, int devtype)
        {
            var Para = "[]";
            var dt = DtSelectTop(TOPcount, 600, dtCommand);
            if (dt.Rows.Count > 0)
            {
                var comid = dt.Rows[0]["comid"].ToString();
                var comtype = dt.Rows[0]["comtype"].ToString();
                var parid = 0;
                // TryParse leaves parid at 0 for empty or non-numeric text, so those rows fall to
                // the "no parameter" rejection below.
                int.TryParse(dt.Rows[0]["TimeID"].ToString(), out parid);
                if (parid > 0)
                {
                    var model = new MachinesPsPara(LTPCacheInfo.DBName).GetModelCache60(parid);
                    if (null == model)
                    {
                        Updata(-100, int.Parse(comid), "设置的参数无效");
                    }
                    else if (model.wsurl == "" || model.url == "")
                    {
                        Updata(-100, int.Parse(comid), "未设置轮询地址和WS地址");
                    }
                    else
                    {
                        var item = new Model.AddPsUrl();
                        item.comid = comid;
                        item.comtype = comtype;
                        item.url = model.url;
                        item.wsurl = model.wsurl;
                        Para = "[" + JsonConvert.SerializeObject(item) + "]";
                    }
                }
                else
                {
                    Updata(-100, int.Parse(comid), "未设置参数");
                }
            }

            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Command 601: same TimeID lookup as AddPsUrl, but it copies the whole device parameter
        /// set into the payload and needs no URL check.
        /// </summary>
        public string AddPsPara(string sn, int devtype)
        {
            var Para = "[]";
            var dt = DtSelectTop(TOPcount, 601, dtCommand);
            if (dt.Rows.Count > 0)
            {
                var comid = dt.Rows[0]["comid"].ToString();
                var comtype = dt.Rows[0]["comtype"].ToString();
                var parid = 0;
                int.TryParse(dt.Rows[0]["TimeID"].ToString(), out parid);
                if (parid > 0)
                {
                    var model = new MachinesPsPara(LTPCacheInfo.DBName).GetModelCache60(parid);
                    if (null == model)
                    {
                        Updata(-100, int.Parse(comid), "设置的参数无效");
                    }
                    else
                    {
                        var item = new Model.AddPsPara();
                        item.comid = comid;
                        item.comtype = comtype;
                        item.txfs = model.txfs;
                        item.txfsgs = model.txfsgs;
                        item.sbjl = model.sbjl;
                        item.gjglypsd = model.gjglypsd;
                        item.glypsd = model.glypsd;
                        item.mjjspsd = model.mjjspsd;
                        item.htjc = model.htjc;
                        item.dbfz = model.dbfz;
                        item.kzfz = model.kzfz;
                        item.htfz = model.htfz;
                        item.chdfz = model.chdfz;
                        item.zlfz = model.zlfz;
                        Para = "[" + JsonConvert.SerializeObject(item) + "]";
                    }
                }
                else
                {
                    Updata(-100, int.Parse(comid), "未设置参数");
                }
            }

            count += dt.Rows.Count;
            return Para;
        }

        /// <summary>
        /// Writes a command's outcome: the new OperSing (-100 for rejected, 1 for delivered
        /// restart), a remark and the current local time. It returns the number of affected rows
        /// reported by ExecuteSql.
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            if (mge == null)
            {
                mge = "";
            }

            var str = "";
            // Single quotes are stripped from the remark because the text is placed inside a
            // quoted SQL literal. Mode "1" updates the default database; other modes prefix the
            // table with [DBName].
            if (SiteAndAttendance.Equals("1"))
            {
                str = string.Format(
                    "UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}",
                    newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                str = string.Format(
                    "UPDATE  [{4}].dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}",
                    newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            }

            return DBUtility.DbHelperSQL.ExecuteSql(str);
        }

        /// <summary>
        /// Records a face blacklist hit. In mode "1" the row goes to the default database with
        /// DeptID added; in other modes it goes to [DBName] without DeptID. Returns true when at
        /// least one row was inserted.
        /// </summary>
        public Boolean Add(BlacklistContentItem model)
        {
            var strSql = new StringBuilder();
            if (SiteAndAttendance.Equals("1"))
            {
                strSql.AppendFormat(
                    "insert into FaceBlacklist(sn,recog_time,photo,DeptID) values (@sn,@recog_time,@photo,{0})",
                    LTPCacheInfo.DeptID);
            }
            else
            {
                strSql.AppendFormat(
                    "insert into [{0}].dbo.FaceBlacklist(sn,recog_time,photo) values (@sn,@recog_time,@photo)",
                    DBName);
            }

            // Column values are bound as typed parameters (sn up to 50 characters, photo up to
            // 300), so they are not spliced into the SQL text.
            var parameters = new[]
            {
                new SqlParameter("@sn", SqlDbType.VarChar, 50),
                new SqlParameter("@recog_time", SqlDbType.DateTime),
                new SqlParameter("@photo", SqlDbType.VarChar, 300)
            };
            parameters[0].Value = model.sn;
            parameters[1].Value = model.recog_time;
            parameters[2].Value = model.photo;

            // Any affected-row count above zero counts as success; zero returns false.
            var rows = DBUtility.DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }

            return false;
        }
    }
}
