/*
 * Reads pending commands for one machine from MachineOperComm and turns them into request payloads
 * for that device. The constructor loads unsent rows (OperSing 0) into dtCommand once, and the
 * SiteAndAttendance mode decides which query runs. Each Get* method then calls DtSelectTop to take
 * up to TOPcount rows of one command number, trimmed to that command's columns, and adds the
 * number of rows it took to count. Commands that cannot be sent are closed at once through Updata
 * with -100 and a remark. Because the load reads only OperSing 0, any non-zero state keeps a
 * command from being read again.
 */
using DBUtility;
using Model;
using Model.FaceLock;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;
using System.Configuration;
namespace DAL.FaceLock
{
    public class GetRequest
    {
        Model.LTPCache LTPCacheInfo;
        
        /// <summary>
        /// Mode value that selects the load query, the table prefix used by Updata, and the branch
        /// taken in GetAddempsItem. Only "1" to "4" load anything.
        /// </summary>
        private string SiteAndAttendance = cache.GetSiteAndAttendance();

        /// <summary>
        /// Read once per instance. A missing or non-numeric "count" setting makes construction
        /// throw.
        /// </summary>
        private int TOPcount =int.Parse( System.Configuration.ConfigurationManager.AppSettings["count"].ToString());
        protected string DBName = "";

        /// <summary>
        /// 命令
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// Running total of command rows taken by the Get* methods on this instance, including rows
        /// that were rejected and closed through Updata.
        /// </summary>
        public int count;
        /// <summary>
        /// 读取命令
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            SqlParameter[] paras = new SqlParameter[]{
                      new SqlParameter("@machine_sn",SqlDbType.VarChar)
                    };
            // Only the machine serial is sent as a parameter. The database prefix, devType, Area
            // and DeptID are formatted into the SQL text.
            paras[0].Value = string.Format("{0}", _LTPCacheInfo.machine_sn);
            if (SiteAndAttendance == "1")
            {
                this.DBName = _LTPCacheInfo.DBName;
                // In mode 1 the query runs only when the cache reports pending commands for this
                // area. Otherwise dtCommand is left empty and no database read happens.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), this.DBName))
                {
                // Reads at most 20 rows, filtered by machine, devType and mc.Area equal to DeptID.
                // The left joins keep commands whose employee row is missing, FK is the constant
                // 0, and no time-zone columns are selected.
                string sql = string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,'' as url,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", _LTPCacheInfo.machine_sn, this.DBName == "" ? "" : this.DBName + ".", _LTPCacheInfo.devType, LTPCacheInfo.DeptID);
                this.dtCommand = DBUtility.DbHelperSQL.Query(sql, paras).Tables[0];
                return;
                }
                else
                {
                    this.dtCommand = new DataTable(); 
                    return;
                }

            }
            // Modes 2 to 4 read at most 7 rows. The inner join on EmpInfo drops commands whose
            // employee no longer exists. Ordering by ef.FK desc puts rows with FK set ahead of the
            // rest, and the joined wmAcTime supplies the bTime/eTime columns as HH:mm:ss text.
            if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                this.DBName = _LTPCacheInfo.DBName;
                string sql = string.Format(@" SELECT top 7  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,r.ImageUrl as url,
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
                order by   ef.FK desc,mp.ID", _LTPCacheInfo.machine_sn, this.DBName == "" ? "" : this.DBName + ".", _LTPCacheInfo.devType);

                this.dtCommand = DBUtility.DbHelperSQL.Query(sql, paras).Tables[0];
                return;
            }
            // Any other mode leaves an empty table, so every Get* method returns nothing.
            this.dtCommand = new DataTable();

        }

        /// <summary>
        /// 读取命令
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo, bool bol)
        {
            // Runs no query: dtCommand starts empty and every Get* method returns no items. Only
            // DBName is kept, for Updata.
            LTPCacheInfo = _LTPCacheInfo; this.DBName = _LTPCacheInfo.DBName;
            this.dtCommand = new DataTable();
        }
        /// <summary>
        /// 检索符合条件的记录，并将返回的记录重新封装在DataTable中
        /// </summary>
        /// <param name="TopItem"></param>
        /// <param name="CommandNum"></param>
        /// <param name="oDT"></param>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            // A null source gives a table with no columns. An empty source gives an empty copy of
            // its schema.
            if (oDT == null) return new DataTable();
            //复制表架构
            DataTable newDt = oDT.Clone();
            if (oDT.Rows.Count == 0) return newDt;
            //检索表中的每一行
            DataRow[] drs = oDT.Select(string.Format("CommandNum='{0}'",CommandNum));
            // The rows come from oDT.Select, so they belong to oDT, and the edits below change the
            // source table as well as the copy.
            int dLength = drs.Length;
            DataRow row = null;
            string edition = "";
            // Takes at most TopItem rows in ascending order. With fewer matches, the extra loop
            // turns do nothing.
            for (int i = 0; i < TopItem; i++)
            {
                if (i <= dLength - 1)
                {
                    row = drs[i];
                    edition = row["edition"].ToString();
                    // For 101 the start is the 1st of the month six months back. If the current
                    // month is M, start is the 1st of M-6 and endtime is tomorrow. When IsYuFan is
                    // true and edition contains "67", time parts 00:01:01 and 23:59:59 are added.
                    if (CommandNum == 101)
                    {
                        if (DBUtility.Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                row["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                row["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            row["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        // The row is sent as comtype 102 while keeping its own comid, and the
                        // change also applies to the row in dtCommand.
                        drs[i]["comtype"] = 102;

                    }
                    else if (CommandNum == 102)
                    {
                        if (DBUtility.Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                row["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                row["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            row["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }
                       
                    
                    }
                    else if (CommandNum == 203)
                    {
                        if (DBUtility.Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (edition.IndexOf("67") >= 0)
                            {
                                row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }
                        drs[i]["comtype"] = 102;
                    }
                    // ImportRow copies the row, including its edited values, into the cloned
                    // schema.
                    newDt.ImportRow(drs[i]);
                }
            }

            // Whitelist of columns each command number sends. Command numbers not listed here keep
            // every column.
            List<string> filedList = new List<string>();
            if (CommandNum == 107 || CommandNum == 100 || CommandNum == 114 || CommandNum == 119 || CommandNum == 133 || CommandNum == 117 || CommandNum == 201||CommandNum==111)
            {
                filedList.Add("comid");
                filedList.Add("comtype");
            }
            else if (CommandNum == 106 ||  CommandNum == 103)
            {
                filedList.Add("comid");
                filedList.Add("comtype");
                filedList.Add("name");
                filedList.Add("user_id");
                filedList.Add("EmpID");
            }
            else if (CommandNum == 102 || CommandNum == 101 || CommandNum == 203)
            {
            filedList.Add("comid");
                filedList.Add("comtype");
                filedList.Add("start");
                filedList.Add("endtime");
            }
            else if (CommandNum == 105)
            {
                filedList.Add("EmpID");
                filedList.Add("comid");
                filedList.Add("comtype");
                filedList.Add("name");
                filedList.Add("Status");
                filedList.Add("user_id");
                filedList.Add("ic");
                filedList.Add("phone");
                filedList.Add("id_card");
                filedList.Add("enroll_type");
                filedList.Add("face_template");
                filedList.Add("finger_template");
                filedList.Add("EmpPhotoNow");
                filedList.Add("url");
                // FK and the time-zone columns are kept only when the loading query selected them,
                // so mode-1 tables without them still pass.
                if (oDT.Columns.Contains("FK"))
                {
                    filedList.Add("FK");
                }
                if (oDT.Columns.Contains("TimeID"))
                {
                    filedList.Add("TimeID");//门禁的才有数据
                    filedList.Add("bTime1");
                    filedList.Add("bTime2");
                    filedList.Add("bTime3");
                    filedList.Add("eTime1");
                    filedList.Add("eTime2");
                    filedList.Add("eTime3");
                }
            }
            if (filedList.Count > 0)
            {
                string dcColumnsname = "";
                // The loop runs backwards because removing a column shifts the indexes of the ones
                // after it.
                for (int i = newDt.Columns.Count - 1; i >= 0; i--)
                {
                    dcColumnsname = newDt.Columns[i].ColumnName;
                    if (!filedList.Contains(dcColumnsname))
                    {
                        newDt.Columns.Remove(dcColumnsname);
                    }
                }
            }


            //返回包含有效记录的DataTable
            return newDt;

        }
 
        /// <summary>
        /// 生成个人信息
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public List<RegBody> GetAddempsItem(string sn, int devtype)
        {
            RegBody addinfo = new RegBody();
            List<RegBody> ls = new List<RegBody>();
           // The photo path from the row is appended to this base address, so BSUrl must end where
           // the path can follow it directly.
           string domainIp= System.Configuration.ConfigurationManager.AppSettings["BSUrl"].ToString();
            if (SiteAndAttendance.Equals("1"))
            {
              
                // Mode 1 takes the face image from EmpInfo.EmpPhotoNow and rejects any employee
                // whose Status is not "1".
                DataTable dt = DtSelectTop(TOPcount, 105, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // EmpID and comid must be integers. A blank EmpID from the left join makes
                        // int.Parse throw.
                        addinfo = new RegBody(); addinfo.userFlag = int.Parse(dt.Rows[i]["EmpID"].ToString());
                        addinfo.userRole = 1;
                         addinfo.keyType = 27;
               
                        string url = dt.Rows[i]["EmpPhotoNow"].ToString();
                        addinfo.ID = int.Parse(dt.Rows[i]["comid"].ToString());
                        addinfo.comtype = int.Parse(dt.Rows[i]["comtype"].ToString());
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            addinfo.keyInfo = domainIp + url;
                        }
                        // Rejected commands are written back with -100 and a remark, which removes
                        // them from later loads, but they still count toward count.
                        if (dt.Rows[i]["Status"].ToString() != "1")
                        {
                            Updata(-100, addinfo.comtype, addinfo.ID, "人员已删除或离职");
                        }
                        else
                        {
                            addinfo.registerType = 1;
                            addinfo.forceAdd = "true"; //钥匙不存在是否强制添加
                            if (string.IsNullOrEmpty(url))
                            {
                                Updata(-100, addinfo.comtype, addinfo.ID, "注册钥匙无人脸照");
                            }
                            else
                            {
                                ls.Add(addinfo);
                            }
                        }

                    }
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                return ls;
            }


            // Modes 2 to 4 take the image from RsEmpPhoto.ImageUrl. A row is rejected for status
            // only when Status is not "1" and FK is also false, so rows with FK set are sent
            // whatever their Status.
            DataTable Mdt = DtSelectTop(TOPcount, 105, dtCommand);
            if (Mdt.Rows.Count > 0)
            {
                count += Mdt.Rows.Count;
                for (int i = 0; i < Mdt.Rows.Count; i++)
                {
                    addinfo = new RegBody(); addinfo.userFlag = int.Parse(Mdt.Rows[i]["EmpID"].ToString());
                    addinfo.userRole = 1;
                    addinfo.keyType = 27;
                   
                    addinfo.ID = int.Parse(Mdt.Rows[i]["comid"].ToString());
                    addinfo.comtype = int.Parse(Mdt.Rows[i]["comtype"].ToString());
                    // bool.Parse needs the FK text to be True or False, and any other value
                    // throws.
                    if (Mdt.Rows[i]["Status"].ToString() != "1" && !bool.Parse(Mdt.Rows[i]["FK"].ToString()))
                    {
                        Updata(-100, addinfo.comtype, addinfo.ID, "人员已删除或离职");
                    }
                    else
                    {
                        addinfo.registerType = 1;
                        addinfo.forceAdd = "true"; //钥匙不存在是否强制添加
                        string url = Mdt.Rows[i]["url"].ToString();
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            addinfo.keyInfo = domainIp + url;
                        }
                        else
                        {
                            // A command with no image path is closed and skipped, so only rows
                            // with a usable keyInfo reach the list.
                            Updata(-100, addinfo.comtype, addinfo.ID, "注册钥匙无人脸照");
                            continue;
                        }

                        ls.Add(addinfo);
                    }

                }
            }
            return ls;
        }

        /// <summary>
        /// 将字符串补齐到指定长度
        /// </summary>
        /// <param name="src"></param>
        /// <param name="len"></param>
        /// <param name="addC"></param>
        /// <param name="isAppend"></param>
        /// <returns></returns>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            // Null and empty input are both treated as an empty string.
            if (src == null || src == "")
            {
                src = "";
            }
            string result = src;
            // Adds addC padCount times at the end or the front. For example, ("12", 5, "0", false)
            // adds three zeros in front to give "00012". When src is already len or longer,
            // padCount is zero or negative and src comes back unchanged. When addC has several
            // characters, the result grows past len.
            int padCount = len - result.Length;
            for (int i = 0; i < padCount; i++)
            {
                if (isAppend)
                {
                    result += addC;
                }
                else
                {
                    result = addC + result;
                }
            }
            return result;
        }

        public List<Delquery> GetDeleteempsItem(string sn, int devtype)
        {
            // Delete commands (106) keep comid, comtype, name, user_id and EmpID. Each row becomes
            // a deleteType 1 request keyed by the integer EmpID.
            DataTable dt = DtSelectTop(TOPcount, 106, dtCommand);
            List<Delquery> ls = new List<Delquery>();
            Delquery addinfo = new Delquery();
            if (dt.Rows.Count > 0)
            {

                count += dt.Rows.Count;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    addinfo = new Delquery();
                    addinfo.ID = int.Parse(dt.Rows[i]["comid"].ToString());
                    addinfo.comtype = int.Parse(dt.Rows[i]["comtype"].ToString());
                    addinfo.deleteType = 1; addinfo.userFlag = int.Parse(dt.Rows[i]["EmpID"].ToString());
                 
                    ls.Add(addinfo);
                }
                cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
            }
            return ls;
        }

        public string GetOpenDoor(string sn, int devtype)
        {
           
            cache.GetCache(sn);
            // Only comid and comtype survive for 201, so the JSON holds just those two fields per
            // row.
            DataTable dt = DtSelectTop(TOPcount, 201, dtCommand);
            string str= DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return str;
        }
        public string GetDeleteAll(string sn, int devtype)
        {
            cache.GetCache(sn);
            // 111 is trimmed to comid and comtype in the same way and serialised as JSON.
            DataTable dt = DtSelectTop(TOPcount, 111, dtCommand);
            string str = DBUtility.Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return str;
        }
     
    
        /// <summary>
        /// 执行成功后更改状态
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="CommandNum"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <returns></returns>
        public int Updata(int newOperSing, int CommandNum, int comid, string mge)
        {
            // Apostrophes are stripped from the remark so the text stays inside its quoted SQL
            // literal. A null remark becomes empty.
            if (mge == null) mge = "";
            string setParam = "";
            // Mode 1 updates MachineOperComm without a database prefix, even though DBName was set
            // in the constructor. The other modes write to the bracketed DBName database.
            if(SiteAndAttendance.Equals("1")){
                 setParam = string.Format(@"UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'",""),DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),comid);
            }else
            {
                  setParam = string.Format(@"UPDATE  [{4}].dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid,DBName);
            }
          

            // Returns whatever DbHelperSQL.ExecuteSql reports for the update. The stored OperTime
            // is the local time formatted to the second.
            return DBUtility.DbHelperSQL.ExecuteSql(setParam);
        }
    }
}
