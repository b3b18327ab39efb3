/*
 * Runs one pass of face-lock synchronisation across the cached device list. SetTask reads the
 * "Face_Locks" cache, splits it into one-row slices with GetTaskList, queues YunModelAction.Beta
 * on the thread pool for each slice, and blocks until the shared counter in YunModelAction signals
 * eventX. For each of its devices, Beta makes sure the device is bound to a lock, then pushes
 * pending key registrations and deletions through Locks. It mirrors each success into the
 * MachineEmp table, addressing either the dbo schema (mode "1") or the device's own database.
 * Static flag classes plus TaskSomeState and TaskList carry the shared state and slice bounds.
 */
using Model.FaceLock;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BLL.FaceLock
{
    public class TaskLock
    {
        /// <summary>
        /// Blocks its caller until every queued slice has reported completion, and clears
        /// FaceLockLk.Processing on each branch it reaches, so the caller's flag is released after
        /// the pass.
        /// </summary>
        public void SetTask(string ip, string deptid, string BStoken, string SiteAndAttendance)
        {
            List<Model.LTPCache> dtDevice = new List<Model.LTPCache>();
            var cacheObj = LTP.Common.DataCache.GetCache("Face_Locks");
            dtDevice = (List<Model.LTPCache>)cacheObj;
            // A missing cache entry triggers Locks.Setcache and a second read of the same key.
            if (dtDevice == null)
            {
                Locks.Setcache();
                dtDevice = (List<Model.LTPCache>)LTP.Common.DataCache.GetCache("Face_Locks");
            }

            int Cookie = 5;

            int counttt = dtDevice.Count;
            // GroupOrder is copied from the static field at the start of the pass, so every slice
            // of this pass sees the same value.
            int GroupOrder = FaceLockLk.GroupOrder;
            // group is 1, so each slice is a single device: 3 cached devices give slices (1,0,0),
            // (2,1,1), (3,2,2); an empty cache gives no slices and the pass ends at once.
            List<TaskList> taskList = GetTaskList(counttt, 1);
            if (taskList.Count > 0)
            {
                bool ok = false;
                // The slice count becomes YunModelAction's completion target, one count per
                // finished slice.
                Cookie = taskList.Count;
                ManualResetEvent eventX = new ManualResetEvent(false);
                YunModelAction fc = new YunModelAction(Cookie, ip, deptid, BStoken, SiteAndAttendance);
                fc.eventX = eventX;
                try
                {
                    // This first item carries no device list, so Beta returns before its
                    // completion count; only the slice items are counted, matching Cookie.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(fc.Beta), new TaskSomeState(0));
                    ok = true;
                }
                catch (Exception)
                {
                    ok = false;
                }
                // If even the first queueing throws, no slice work is queued and the wait is
                // skipped.
                if (ok)
                {
                    TaskList tl = null;
                    for (int i = 0; i < Cookie; i++)
                    {
                        tl = taskList[i];
                        // All slices share the same dtDevice list object; each work item reads
                        // only the rows between its own RowStart and RowEnd.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(fc.Beta), new TaskSomeState(
                            tl.Order
                            , dtDevice
                            , tl.RowStart, tl.RowEnd
                            , GroupOrder));
                    }
                    // Waits with no timeout; the pass continues only after Beta calls eventX.Set,
                    // which happens when iCount reaches iMaxCount.
                    eventX.WaitOne(-1, true);
                    FaceLockLk.Processing = false;
                }
                else
                {
                    FaceLockLk.Processing = false;
                }
            }
            else
            {
                FaceLockLk.Processing = false;
            }
        }
        /// <summary>
        /// Splits total rows into consecutive inclusive ranges of group rows, numbered from 1; the
        /// last range is shorter when total is not a multiple of group.
        /// </summary>
        private List<TaskList> GetTaskList(int total, int group)
        {
            int Count = group;
            // inte starts as the number of whole groups and gains one for a remainder, e.g. total
            // 7 and group 3 give 2 full groups plus 1, so 3 ranges.
            int inte = total / Count;
            int intm = total % Count;
            int RowS = 0;
            int RowE = 0;
            if (intm > 0)
            {
                inte++;
            }
            List<TaskList> listLog = new List<TaskList>();
            for (int x = 1; x <= inte; x++)
            {
                // Range x covers rows (x-1)*group through x*group-1, so with group 1 each range
                // holds just row x-1.
                RowS = (x - 1) * Count;
                RowE = x * Count - 1;
                if (RowE > total)
                {
                    RowE = total - 1;
                }
                listLog.Add(new TaskList(x, RowS, RowE));
            }
            return listLog;
        }

        /// <summary>
        /// Static flag whose Processing is cleared by Beta once all counted work items of a pass
        /// have finished.
        /// </summary>
        public static class YunLock
        {
            public static object objLock = new object();
            public static bool Processing = false;
        }

        /// <summary>
        /// Read from the DeptId app setting during type initialization, "" when the key is absent;
        /// Beta passes it to Locks.BindLock.
        /// </summary>
        public static string BDeptId = System.Configuration.ConfigurationManager.AppSettings["DeptId"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["DeptId"].ToString();
        /// <summary>
        /// Process-wide state for face-lock passes; SetTask clears Processing whenever a pass ends.
        /// </summary>
        public static class FaceLockLk
        {
            public static object objLock = new object();
            public static bool Processing = false;
            public static int GroupOrder = 0;

            public static bool hasSetYFUrl = false;
            public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();
            public static Dictionary<string, bool> dbHSUploadParaLock = new Dictionary<string, bool>();
        }

        #region YunModelAction
        /// <summary>
        /// One instance serves a whole pass: it holds the request context shared by every slice and
        /// the counters that decide when SetTask may continue.
        /// </summary>
        public class YunModelAction
        {
            public static string infotxt;
            /// <summary>
            /// Tally of Beta calls per pool thread, keyed by the thread object's hash code; written
            /// under HashCount.SyncRoot because slices run concurrently.
            /// </summary>
            public Hashtable HashCount;
            public ManualResetEvent eventX;
            /// <summary>
            /// iCount is raised by each finished Beta call and compared with iMaxCount, the number
            /// set at construction.
            /// </summary>
            public int iCount;
            public int iMaxCount;

            private string ip;
            private string deptid;
            private string BStoken;
            private string SiteAndAttendance;

            public YunModelAction(int MaxCount, string _ip, string _deptid, string _BStoken, string _SiteAndAttendance)
            {
                // MaxCount only sizes the tally table and sets the completion target; the four
                // strings are reused for every device in the pass.
                HashCount = new Hashtable(MaxCount);
                iMaxCount = MaxCount;
                iCount = 0;

                ip = _ip;
                deptid = _deptid;
                BStoken = _BStoken;
                SiteAndAttendance = _SiteAndAttendance;
            }

            /// <summary>
            /// Thread-pool entry point: checks the state, tallies the call, works through the
            /// device rows of its slice, then pauses and counts itself finished. An exception in
            /// the work still reaches the count, but an early return for missing state does not.
            /// </summary>
            public void Beta(object state)
            {
                try
                {
                    // Returning here leaves the method before the pause and count at the end, so a
                    // state without devices never adds to iCount.
                    TaskSomeState fClass = (TaskSomeState)state;
                    if (fClass == null)
                    {
                        return;
                    }
                    if (fClass.dt == null)
                    {
                        return;
                    }
                    List<Model.LTPCache> dt = fClass.dt;
                    int RowStart = fClass.RowStart;
                    int RowEnd = fClass.RowEnd;
                    int GroupOrder = fClass.GroupOrder;
                    DateTime SDate = DateTime.Now;
                    #region 计时器
                    try
                    {

                        // Each pool thread gets its own key on first use and the count under it
                        // grows by one per call, so a thread reused for several slices shows them
                        // all.
                        lock (HashCount.SyncRoot)
                        {
                            if (!HashCount.ContainsKey(Thread.CurrentThread.GetHashCode()))
                            {
                                HashCount.Add(Thread.CurrentThread.GetHashCode(), 0);
                            }
                            HashCount[Thread.CurrentThread.GetHashCode()] = (int)HashCount[Thread.CurrentThread.GetHashCode()] + 1;
                        }
                    }
                    catch (Exception)
                    {
                        // The tally is only a statistic; a failure here does not stop the device work.
                    }
                    #endregion

                    if (dt != null)
                    {
                        string dbname = "";
                        string machine_sn = "";
                        Model.LTPCache info = null;
                        // A slice is processed only when RowEnd does not exceed the list's Count;
                        // otherwise the whole slice is skipped.
                        if (RowEnd <= dt.Count)
                        {
                            for (int i = RowStart; i <= RowEnd; i++)
                            {
                                info = dt[i];
                                // DBName and machine_sn are trimmed before being spliced into
                                // table names or passed as parameters.
                                dbname = info.DBName.ToString().Trim();
                                machine_sn = info.machine_sn.ToString().Trim();

                                string sqlDevice = "";
                                string sql = "";
                                DataTable dtTemp = null;
                                SqlParameter[] paras = null;
                                // Mode "1" addresses tables in the connection's own dbo schema;
                                // any other value prefixes them with the device's database name.
                                string siteattendance = SiteAndAttendance;
                                switch (siteattendance)
                                {
                                    case "1":
                                        // The bindinglock column is added on demand before it is
                                        // queried, so a database without it does not make the
                                        // lookup below fail.
                                        sqlDevice = "IF NOT EXISTS (select * from syscolumns where id=(select id from sysobjects where name='machines') and name= 'bindinglock' ) ALTER TABLE dbo.machines ADD bindinglock varchar(20)";
                                        DBUtility.DbHelperSQL.ExecuteSql(sqlDevice);
                                        // The device counts as bound only when a live (Deleted=0)
                                        // devType 94 row with this serial carries the bound marker
                                        // in bindinglock.
                                        sqlDevice = "select * from dbo.machines where machine_sn=@machine_sn and devType=94 and bindinglock='是' and Deleted=0";
                                        break;
                                    default:
                                        sqlDevice = "IF NOT EXISTS (select * from " + dbname + ".dbo.syscolumns where id=(select id from " + dbname + ".dbo.sysobjects where name='machines') and name= 'bindinglock' ) ALTER TABLE " + dbname + ".dbo.machines ADD bindinglock varchar(20)";
                                        DBUtility.DbHelperSQL.ExecuteSql(sqlDevice);
                                        sqlDevice = "select * from " + dbname + ".dbo.machines where machine_sn=@machine_sn and devType=94 and bindinglock='是' and Deleted=0";
                                        break;
                                }
                                // machine_sn goes in as a parameter, while the database name is
                                // part of the statement text.
                                DataTable dtDevice2 = DBUtility.DbHelperSQL.Query(sqlDevice, Para("@machine_sn", machine_sn)).Tables[0];
                                // No such row means not yet bound, so the lock is bound through
                                // the service on every pass until the marker is saved.
                                if (dtDevice2 == null || dtDevice2.Rows.Count <= 0)
                                {
                                    string yunreqsub = "";
                                    Locks.BindLock(machine_sn, ip, BDeptId, BStoken, ref yunreqsub);
                                    // An empty yunreqsub means the bind call reported no error;
                                    // only then is the marker written, otherwise the reply is
                                    // logged and binding is tried again on the next pass.
                                    if (string.IsNullOrEmpty(yunreqsub))
                                    {
                                        switch (siteattendance)
                                        {
                                            case "1":
                                                sqlDevice = "update dbo.machines set bindinglock='是' where machine_sn=@machine_sn and devType=94 and Deleted=0";
                                                break;
                                            default:
                                                sqlDevice = "update " + dbname + ".dbo.machines set bindinglock='是' where machine_sn=@machine_sn and devType=94 and Deleted=0";
                                                break;
                                        }
                                        // The marker update is limited to the same live devType 94
                                        // rows that the lookup checks.
                                        DBUtility.DbHelperSQL.ExecuteSql(sqlDevice, Para("@machine_sn", machine_sn));
                                    }
                                    else
                                    {
                                        LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), machine_sn + "绑定锁失败：" + yunreqsub);
                                    }
                                }

                                try
                                {
                                    //上传至人脸锁
                                    DAL.FaceLock.GetRequest hsdal = new DAL.FaceLock.GetRequest(info);
                                    // Pending additions for this device come from the data layer;
                                    // each is registered and its outcome written back through
                                    // hsdal.Updata.
                                    List<RegBody> addbody = hsdal.GetAddempsItem(info.machine_sn, info.devType);
                                    if (addbody.Count > 0)
                                    {
                                        string yunreq = "";
                                        // Each key has its own try, so one failed registration is
                                        // logged with the serial and the loop moves on to the next
                                        // key.
                                        for (int j = 0; j < addbody.Count; j++)
                                        {
                                            try
                                            {
                                                // yunreq is filled by RegKey through ref, and an
                                                // empty value is taken as success.
                                                RegData yunRegData = Locks.RegKey(machine_sn, ip, addbody[j], BStoken, ref yunreq);
                                                LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), "注册钥匙参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(addbody[j]));
                                                if (string.IsNullOrEmpty(yunreq))
                                                {
                                                    sqlDevice = "";
                                                    paras = null;
                                                    switch (siteattendance)
                                                    {
                                                        case "1":
                                                            {
                                                                // On success the employee is looked up by Empid
                                                                // taken from userFlag, active (status=1) rows only.
                                                                // With no match sqlDevice stays "" and no MachineEmp
                                                                // row is written, though the item is still reported
                                                                // as done.
                                                                sql = "select Kaoqinhao,Gonghao,Name,DeptID,Empid from EmpInfo where status=1 and Empid=@Empid";
                                                                dtTemp = DBUtility.DbHelperSQL.Query(sql, Para("@Empid", addbody[j].userFlag)).Tables[0];
                                                                if (dtTemp.Rows.Count > 0)
                                                                {
                                                                    // Finds this employee's active (isstate>0)
                                                                    // MachineEmp rows on live devType 94 machines in the
                                                                    // same DeptID, matching on Kaoqinhao or EmpID,
                                                                    // oldest AddTime first.
                                                                    sql = "SELECT a.machine_sn,a.IC FROM dbo.MachineEmp a INNER JOIN dbo.Machines b ON a.machine_sn=b.machine_sn WHERE b.devType=94 and b.Deleted=0 and a.isstate>0 AND DeptID=@DeptID AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID) order by AddTime";
                                                                    DataTable dtMachineEmp = DBUtility.DbHelperSQL.Query(sql, Para("@DeptID", dtTemp.Rows[0]["DeptID"]), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"])).Tables[0];
                                                                    if (dtMachineEmp.Rows.Count > 0)
                                                                    {
                                                                        // Only the oldest row is compared. If it belongs to
                                                                        // another machine, a new row is inserted for this
                                                                        // one; if it belongs to this machine, the matching
                                                                        // rows are refreshed.
                                                                        if (dtMachineEmp.Rows[0]["machine_sn"].ToString() != machine_sn)
                                                                        {
                                                                            sqlDevice = "INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid,EmpID,isstate) VALUES(@machine_sn,@Kaoqinhao,@MacEmpName,@AddTime,@IC,'',@DeptID,'1',@comid,@EmpID,1)";
                                                                            paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@MacEmpName", dtTemp.Rows[0]["Name"]), Para("@AddTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), Para("@IC", yunRegData.keyCode), Para("@DeptID", dtTemp.Rows[0]["DeptID"])
                                                                                , Para("@comid", addbody[j].ID), Para("@EmpID", dtTemp.Rows[0]["Empid"]) };
                                                                        }
                                                                        else
                                                                        {
                                                                            // The refresh bumps isstate by one and stores the
                                                                            // new key code, command ID and key info, so repeated
                                                                            // registrations on one machine show as a higher
                                                                            // isstate.
                                                                            sqlDevice = "update dbo.MachineEmp set isstate=isstate+1,AddTime=getdate(),IC=@IC,comid=@comid,face_template=@face_template WHERE machine_sn=@machine_sn and isstate>0 AND DeptID=@DeptID AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID) ";
                                                                            paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@DeptID", dtTemp.Rows[0]["DeptID"]), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"]), Para("@IC", yunRegData.keyCode), Para("@comid", addbody[j].ID), Para("@face_template", addbody[j].keyInfo) };
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // No active row anywhere: a first row is inserted
                                                                        // with isstate 1, hasface '1', an empty IdCard and
                                                                        // the returned keyCode as IC.
                                                                        sqlDevice = "INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid,EmpID,isstate) VALUES(@machine_sn,@Kaoqinhao,@MacEmpName,@AddTime,@IC,'',@DeptID,'1',@comid,@EmpID,1)";
                                                                        paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@MacEmpName", dtTemp.Rows[0]["Name"]), Para("@AddTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), Para("@IC", yunRegData.keyCode), Para("@DeptID", dtTemp.Rows[0]["DeptID"])
                                                                                 , Para("@comid", addbody[j].ID), Para("@EmpID", dtTemp.Rows[0]["Empid"]) };
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        default:
                                                            {
                                                                // The other modes repeat the same choice inside the
                                                                // device's own database, without the DeptID filter,
                                                                // and also store keyInfo as face_template on insert.
                                                                sql = string.Concat("select Kaoqinhao,Gonghao,Name,Empid from ", dbname, ".dbo.EmpInfo where status=1 and Empid=@Empid");
                                                                dtTemp = DBUtility.DbHelperSQL.Query(sql, Para("@Empid", addbody[j].userFlag)).Tables[0];


                                                                if (dtTemp.Rows.Count > 0)
                                                                {
                                                                    sql = "SELECT a.machine_sn,a.IC FROM " + dbname + ".dbo.MachineEmp a INNER JOIN " + dbname + ".dbo.Machines b ON a.machine_sn=b.machine_sn WHERE b.devType=94 and b.Deleted=0 and a.isstate>0 AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID) order by AddTime";
                                                                    DataTable dtMachineEmp = DBUtility.DbHelperSQL.Query(sql, Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"])).Tables[0];

                                                                    if (dtMachineEmp.Rows.Count > 0)
                                                                    {
                                                                        if (dtMachineEmp.Rows[0]["machine_sn"].ToString() != machine_sn)
                                                                        {
                                                                            sqlDevice = "INSERT INTO [" + dbname + "].dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template,EmpID,isstate) VALUES(@machine_sn,@Kaoqinhao,@MacEmpName,@AddTime,@IC,'','1',@comid,@face_template,@EmpID,1)";
                                                                            paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@MacEmpName", dtTemp.Rows[0]["Name"]), Para("@AddTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), Para("@IC", yunRegData.keyCode)
                                                                                 , Para("@comid", addbody[j].ID), Para("@face_template", addbody[j].keyInfo), Para("@EmpID", dtTemp.Rows[0]["Empid"]) };
                                                                        }
                                                                        else
                                                                        {
                                                                            sqlDevice = "update " + dbname + ".dbo.MachineEmp set isstate=isstate+1,AddTime=getdate(),IC=@IC,comid=@comid,face_template=@face_template WHERE machine_sn=@machine_sn and isstate>0 AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID) ";
                                                                            paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"]), Para("@IC", yunRegData.keyCode), Para("@comid", addbody[j].ID), Para("@face_template", addbody[j].keyInfo) };
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        sqlDevice = "INSERT INTO [" + dbname + "].dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template,EmpID,isstate) VALUES(@machine_sn,@Kaoqinhao,@MacEmpName,@AddTime,@IC,'','1',@comid,@face_template,@EmpID,1)";
                                                                        paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@MacEmpName", dtTemp.Rows[0]["Name"]), Para("@AddTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), Para("@IC", yunRegData.keyCode)
                                                                                 , Para("@comid", addbody[j].ID), Para("@face_template", addbody[j].keyInfo), Para("@EmpID", dtTemp.Rows[0]["Empid"]) };
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                    }
                                                    // paras was reset along with sqlDevice, so a
                                                    // statement never runs with the previous key's
                                                    // parameters.
                                                    if (sqlDevice != "")
                                                    {
                                                        DBUtility.DbHelperSQL.ExecuteSql(sqlDevice, paras);
                                                    }
                                                    // Success and failure both report through Updata
                                                    // with the same first argument, differing only in
                                                    // the message text; on success the reply is included
                                                    // as JSON.
                                                    hsdal.Updata(1, addbody[j].comtype, addbody[j].ID,
                                                        "注册钥匙成功:" + Newtonsoft.Json.JsonConvert.SerializeObject(yunRegData));

                                                    LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), "注册钥匙成功");
                                                }
                                                else
                                                {
                                                    // A service error is recorded against the item and
                                                    // logged; MachineEmp is left untouched.
                                                    hsdal.Updata(1, addbody[j].comtype, addbody[j].ID, "注册钥匙失败：" + yunreq);
                                                    LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), "注册钥匙失败：" + yunreq);
                                                }
                                            }
                                            catch (Exception exDel)
                                            {
                                                LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), string.Format("设备-{0}注册钥匙异常:{1}", machine_sn, exDel.Message + exDel.StackTrace));
                                            }
                                        }
                                    }

                                    //删除人脸锁
                                    List<Delquery> delbody = hsdal.GetDeleteempsItem(info.machine_sn, info.devType);
                                    // Deletions follow the same pattern: one try per key, the
                                    // service call first, and the local table changed only when
                                    // the reply carries no error text.
                                    if (delbody.Count > 0)
                                    {
                                        string yunreq = "";
                                        for (int j = 0; j < delbody.Count; j++)
                                        {
                                            try
                                            {
                                                // DelKey gets the same serial, device ip and token
                                                // as registration; its reply is kept only for the
                                                // success message.
                                                RegData yunRegData = Locks.DelKey(machine_sn, ip, delbody[j], BStoken, ref yunreq);
                                                // Null, empty or whitespace error text counts as
                                                // success.
                                                if (string.IsNullOrWhiteSpace(yunreq))
                                                {
                                                    sqlDevice = "";
                                                    paras = null;
                                                    switch (siteattendance)
                                                    {
                                                        case "1":
                                                            {
                                                                sql = "select Kaoqinhao,Gonghao,Name,DeptID,Empid from dbo.EmpInfo where status=1 and Empid=@Empid";
                                                                dtTemp = DBUtility.DbHelperSQL.Query(sql, Para("@Empid", delbody[j].userFlag)).Tables[0];
                                                                if (dtTemp.Rows.Count > 0)
                                                                {
                                                                    // Rows are marked removed with isstate -1 rather
                                                                    // than deleted. Only rows still active (isstate>0)
                                                                    // on this machine for this employee are changed, and
                                                                    // in mode "1" they must also match this DeptID.
                                                                    sqlDevice = "update dbo.MachineEmp set isstate=-1,AddTime=getdate() WHERE machine_sn=@machine_sn AND DeptID=@DeptID and isstate>0 AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID)";
                                                                    paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@DeptID", dtTemp.Rows[0]["DeptID"]), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"])
                                                                        };
                                                                }

                                                            }
                                                            break;
                                                        default:
                                                            {
                                                                sql = "select Kaoqinhao,Gonghao,Name,DeptID,Empid from " + dbname + ".dbo.EmpInfo where status=1 and Empid=@Empid";
                                                                dtTemp = DBUtility.DbHelperSQL.Query(sql, Para("@Empid", delbody[j].userFlag)).Tables[0];
                                                                if (dtTemp.Rows.Count > 0)
                                                                {
                                                                    // The default mode drops the DeptID condition and
                                                                    // works in the device's own database.
                                                                    sqlDevice = "update [" + dbname + "].dbo.MachineEmp set isstate=-1,AddTime=getdate() WHERE machine_sn=@machine_sn and isstate>0 AND (Kaoqinhao =@Kaoqinhao or EmpID=@EmpID)";
                                                                    paras = new SqlParameter[] { Para("@machine_sn", machine_sn), Para("@Kaoqinhao", dtTemp.Rows[0]["Kaoqinhao"]), Para("@EmpID", dtTemp.Rows[0]["Empid"])
                                                                        };
                                                                }
                                                            }
                                                            break;
                                                    }

                                                    if (sqlDevice != "")
                                                    {
                                                        DBUtility.DbHelperSQL.ExecuteSql(sqlDevice, paras);
                                                    }
                                                    hsdal.Updata(1, delbody[j].comtype, delbody[j].ID,
                                                        "删除钥匙成功:"+Newtonsoft.Json.JsonConvert.SerializeObject(yunRegData)
                                                        );

                                                    LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), "删除钥匙成功");
                                                }
                                                else
                                                {
                                                    hsdal.Updata(1, delbody[j].comtype, delbody[j].ID, "删除钥匙失败：" + yunreq);
                                                    LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), "删除钥匙失败：" + yunreq);
                                                }
                                            }
                                            catch (Exception exDel)
                                            {
                                                LogManage.WriteLog11(Model.AccessLog.AllLogType.HttpAPI.ToString(), string.Format("设备-{0}删除钥匙异常:{1}", machine_sn, exDel.Message + exDel.StackTrace));
                                            }
                                        }
                                    }
                                }
                                catch (Exception exe)
                                {
                                    // Any error outside the per-key handlers, e.g. from loading
                                    // the pending items, ends this device's work only; the loop
                                    // goes on with the next row of the slice.
                                    LogManage.WriteLog(Model.AccessLog.AllLogType.HttpAPI.ToString(), string.Format("人脸锁{0}-{1}W接口对接异常，信息如下:{2}", machine_sn, dbname, exe.Message + exe.StackTrace), dbname);
                                }

                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the per-device handler, such as in the bind step, end the
                    // whole slice but still fall through to the completion count.
                    LogManage.WriteLog(Model.AccessLog.AllLogType.HttpAPI.ToString(), string.Format("人脸锁接口服务异常，信息如下:{0}", ex.Message + ex.StackTrace));
                }

                // Every work item that gets this far holds its pool thread for two seconds before
                // counting, so a pass lasts at least that long.
                Thread.Sleep(2000);
                #region 统计完成数量
                // Interlocked keeps concurrent increments from being lost; an item that sees
                // iCount equal to iMaxCount clears the flag and sets eventX, waking SetTask.
                Interlocked.Increment(ref iCount);
                if (iCount == iMaxCount)
                {
                    YunLock.Processing = false;
                    eventX.Set();
                }
                #endregion
            }

            /// <summary>
            /// Every parameter is sent as a string: null becomes "", and other values, including
            /// DateTime text and DataRow fields, go through ToString, so a DBNull field also
            /// becomes "".
            /// </summary>
            private static SqlParameter Para(string name, object value)
            {
                return new SqlParameter(name, value == null ? "" : value.ToString());
            }

        }
        #endregion


        #region TaskSomeState
        /// <summary>
        /// Work-item payload for Beta: the shared device list with the row range of one slice; the
        /// one-argument form leaves dt null, which Beta treats as no work.
        /// </summary>
        public class TaskSomeState
        {
            public int Cookie;
            public List<Model.LTPCache> dt;
            public DataTable dtDept;
            /// <summary>
            /// RowStart and RowEnd are inclusive; Beta reads dt[RowStart] through dt[RowEnd].
            /// </summary>
            public int RowStart;
            public int RowEnd;
            public int GroupOrder;
            /// <summary>
            /// 计数
            /// </summary>
            /// <param name="_Cookie"></param>
            public TaskSomeState(int _Cookie, List<Model.LTPCache> _dt
                , int _RowStart, int _RowEnd, int _GroupOrder)
            {
                this.Cookie = _Cookie;
                this.dt = _dt;
                this.RowStart = _RowStart;
                this.RowEnd = _RowEnd;
                this.GroupOrder = _GroupOrder;
            }
            public TaskSomeState(int _Cookie)
            {
                this.Cookie = _Cookie;

            }
        }
        #endregion

        #region TaskList
        /// <summary>
        /// One slice from GetTaskList: Order counts from 1, and RowStart and RowEnd are inclusive
        /// zero-based indexes into the device list.
        /// </summary>
        public class TaskList
        {
            private int _Order;
            private int _RowStart;

            private int _RowEnd;
            public TaskList(int _Order
               , int _RowStart, int _RowEnd)
            {
                this.Order = _Order;
                this.RowStart = _RowStart;
                this.RowEnd = _RowEnd;
            }
            public int Order
            {
                set { _Order = value; }
                get { return _Order; }
            }
            public int RowStart
            {
                set { _RowStart = value; }
                get { return _RowStart; }
            }
            public int RowEnd
            {
                set { _RowEnd = value; }
                get { return _RowEnd; }
            }
        }
        #endregion
    }
}
