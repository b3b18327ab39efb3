/*
 * Per-tenant worker callbacks run on thread-pool threads for YunModel.SetTask and SetOpenTask.
 * Each Beta call takes a TaskSomeState, walks its inclusive row range of the tenant table and, for
 * each row, builds a WOBLL for the row's DBName and runs the job's remote calls, logging failures
 * per tenant so the loop goes on to the next row. After a two-second pause the call increments
 * iCount; the call that brings it to iMaxCount clears the job's Processing flag and sets eventX,
 * which releases the waiting SetTask or SetOpenTask. YunModelAction also uses the shared
 * dictionaries in YunModelLock to skip a tenant whose earlier pass is still marked busy and to do
 * one-time setup per database.
 */
using System;
using System.Data;
using System.Threading;

namespace BLL.WO
{
    /// <summary>
    /// One instance serves every item of a single SetTask run, so its counters and HashCount are
    /// shared by all those pool threads.
    /// </summary>
    public class YunModelAction
    {
        public static string infotxt;
        /// <summary>
        /// 用于记录线程占用情况,Hashtable 无重复的元素hash 避免线程数量并发的情况 出现包括显示CurrentThread.ManagedThreadId 
        /// </summary>
        public System.Collections.Hashtable HashCount;
        /// <summary>
        /// Assigned by the caller after construction and before any item is queued; Beta calls Set
        /// on it when the last slice counts in.
        /// </summary>
        public ManualResetEvent eventX;
        /// <summary>
        /// Number of items that reached the end of Beta; early returns never add to it.
        /// </summary>
        public int iCount;
        /// <summary>
        /// Slice count from the caller; the item queued first with no table is not part of it.
        /// </summary>
        public int iMaxCount;
        private string yf_AppKey, yf_AppSecret, yf_AppId;
        private string photoPath, yf_Url1, yf_Url2, yf_Url3;
        private string token, SiteAndAttendance;


        /// <summary>
        /// HashCount starts with room for MaxCount entries; the other arguments are stored for the
        /// WOBLL built per tenant.
        /// </summary>
        public YunModelAction(int MaxCount, string _yf_AppKey, string _yf_AppSecret, string _yf_AppId, string _photoPath, string _SiteAndAttendance, string _yf_Url1, string _yf_Url2, string _yf_Url3, string _token)
        {
            HashCount = new System.Collections.Hashtable(MaxCount);
            iMaxCount = MaxCount;
            iCount = 0;
            yf_AppKey = _yf_AppKey;
            yf_AppSecret = _yf_AppSecret;
            yf_AppId = _yf_AppId;
            photoPath = _photoPath;
            SiteAndAttendance = _SiteAndAttendance;
            yf_Url1 = _yf_Url1;
            yf_Url2 = _yf_Url2;
            yf_Url3 = _yf_Url3;
            token = _token;
        }

        public void Beta(Object state)
        {
            try
            {
                TaskSomeState ts = (TaskSomeState)state;
                // The TaskSomeState(0) item has no table and returns here; returning from inside
                // the try skips the pause and the count at the end of the method.
                if (ts == null) { return; }
                if (ts.dt == null) { return; }
                DataTable modelData = ts.dt;
                int rowStart = ts.RowStart, rowEnd = ts.RowEnd;
                try
                {
                    // Counts items run per thread, keyed by the thread's hash code, under the
                    // table's SyncRoot; if this throws, the item returns uncounted.
                    lock (HashCount.SyncRoot)
                    {
                        if (!HashCount.ContainsKey(System.Threading.Thread.CurrentThread.GetHashCode())) //不存在则添加
                        {
                            HashCount.Add(System.Threading.Thread.CurrentThread.GetHashCode(), 0);
                        }
                        HashCount[System.Threading.Thread.CurrentThread.GetHashCode()] = (int)HashCount[System.Threading.Thread.CurrentThread.GetHashCode()] + 1;
                    }
                }
                catch (Exception)
                {
                    return;
                }

                if (modelData != null)
                {
                    string sn = "";
                    string server_id = "";
                    DataRow modelMac = null;
                    // With one-row slices rowEnd is itself a row index, so this holds for any row
                    // of the table.
                    if (rowEnd <= modelData.Rows.Count)
                    {
                        bool execOT = false;
                        for (int iPos = rowStart; iPos <= rowEnd; iPos++) //第一次、第二次、第三次互不干扰启动服务
                        {
                            execOT = false;
                            // Each row supplies DBName, used as the tenant key and passed to
                            // WOBLL, and Code, used only in log text.
                            modelMac = modelData.Rows[iPos];
                            sn = modelMac["DBName"].ToString().Trim(); //数据库
                            server_id = modelMac["Code"].ToString().Trim(); //账套名
                            #region 设备在线平台
                            try
                            {
                                try
                                {
                                    // dbLock maps DBName to a free flag: true means free and false
                                    // means a pass is running. A DBName seen for the first time is
                                    // added as free.
                                    if (YunModelLock.dbLock.ContainsKey(sn))
                                    {
                                        execOT = YunModelLock.dbLock[sn]; //返回对应状态
                                    }
                                    else
                                    {
                                        execOT = true;
                                        YunModelLock.dbLock.Add(sn, execOT);  //赋值状态
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动{0}-{1}WO平台接口服务异常，exe1信息如下:{2}",
                                      server_id, sn, ex1.Message + ex1.StackTrace), sn);
                                }
                                if (execOT)
                                {
                                    // Taking the tenant: writing false makes any other item
                                    // reading this DBName skip it until the finally below writes
                                    // true again.
                                    YunModelLock.dbLock[sn] = false; //占有锁
                                    WOBLL bll = new WOBLL(yf_AppKey, yf_AppSecret, yf_AppId, photoPath, SiteAndAttendance, sn, token);
                                    try
                                    {
                                        try
                                        {
                                            if (!YunModelLock.dbHSUploadParaLock.ContainsKey(sn))
                                            {
                                                // Runs once per DBName per process; the entry is
                                                // added only after CreateHSUpload returns, so a
                                                // throw leaves it to be tried again on the next
                                                // pass.
                                                bll.CreateHSUpload(sn);//仅在服务开启后执行第一次
                                                YunModelLock.dbHSUploadParaLock.Add(sn, true);   
                                            }
                                        }
                                        catch (Exception ex1)  
                                        {
                                            LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动{0}-{1}WO平台接口服务异常，exe2信息如下:{2}",
                                      server_id, sn, ex1.Message + ex1.StackTrace), sn);
                                        }

                                        // With an empty token no remote calls are made for this
                                        // tenant, but the finally still releases it.
                                        if (bll.token != "")
                                        {
                                            // continue skips only this tenant; finally still
                                            // releases the tenant lock.
                                            if (!bll.HSUploadOpen(sn)) { continue; }
                                            // Device changes are pushed before employee changes,
                                            // each in add, update, delete order.
                                            bll.PushDevicAdd(); //添加设备
                                            bll.PushDevicUpdate(); //更新设置
                                            bll.PushDevicDelete(); //删除设备
                                            // Reads the wall clock, so the online query runs only
                                            // on passes that fall in seconds 0 to 14 of a minute.
                                            if (DateTime.Now.Second < 15) //15秒执行一次
                                            {
                                                bll.GetDevicOnline();  //在线设备
                                            }
                                            bll.PushEmpAdd();
                                            bll.PushEmpUpdate();
                                            bll.PushEmpDelete();
                                            //批量设置云平台推送地址
                                            if (!YunModelLock.hasSetYFUrl)
                                            {
                                                // Runs only for the first tenant to get here in the
                                                // process; the flag is set only if PushUrl returns,
                                                // so after a throw the next tenant tries again.
                                                bll.PushUrl(1, yf_Url1);
                                                YunModelLock.hasSetYFUrl = true;
                                            }
                                            //执行指令发送
                                            bll.SendMacCommand();
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        // A failure in any push step skips the remaining steps for
                                        // this tenant only; the loop goes on to the next row.
                                        LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动{0}-{1}WO平台接口服务异常，exe3信息如下:{2}",
                                      server_id, sn, ex2.Message + ex2.StackTrace), sn);
                                    }
                                    finally
                                    {
                                        // Runs on normal finish, on the continue above and after a
                                        // logged exception, so each of these paths frees the
                                        // tenant.
                                        YunModelLock.dbLock[sn] = true;  //释放锁
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动{0}-{1}WO平台接口服务异常，信息如下:{2}",
                                    server_id, sn, ex.Message + ex.StackTrace), sn);
                            }
                            #endregion

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the per-row handling, such as a failed cast of state;
                // the pause and count below still run.
                LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动WO平台接口服务异常，信息如下:{0}",
                    ex.Message + ex.StackTrace));
            }
            // Every counted item waits two seconds first, so a run through SetTask lasts at least
            // that long.
            System.Threading.Thread.Sleep(2000);  //直接关闭程序会导致任务中止
            // Interlocked makes each increment atomic; the item whose increment makes iCount equal
            // iMaxCount clears YunLock.Processing and releases SetTask.
            Interlocked.Increment(ref iCount);
            if (iCount == iMaxCount)
            {
                YunLock.Processing = false;
                eventX.Set();
            }
        }

    }

    /// <summary>
    /// Same counting and signalling scheme as YunModelAction, for SetOpenTask; for each tenant it
    /// only calls GetOpenDoor and reads no dbLock entry, so a tenant marked busy by the device pass
    /// is not skipped here.
    /// </summary>
    public class YunModelOpenDoorAction
    {
        public static string infotxt;
        /// <summary>
        /// 用于记录线程占用情况,Hashtable 无重复的元素hash 避免线程数量并发的情况 出现包括显示CurrentThread.ManagedThreadId 
        /// </summary>
        public System.Collections.Hashtable HashCount;
        /// <summary>
        /// Set by SetOpenTask before queuing; signalled when the last slice counts in.
        /// </summary>
        public ManualResetEvent eventX;
        public int iCount;
        public int iMaxCount;
        private string yf_AppKey, yf_AppSecret, yf_AppId;
        private string photoPath, yf_Url1, yf_Url2, yf_Url3;
        private string token, SiteAndAttendance;


        public YunModelOpenDoorAction(int MaxCount, string _yf_AppKey, string _yf_AppSecret, string _yf_AppId, string _photoPath, string _SiteAndAttendance, string _yf_Url1, string _yf_Url2, string _yf_Url3, string _token)
        {
            HashCount = new System.Collections.Hashtable(MaxCount);
            iMaxCount = MaxCount;
            iCount = 0;
            yf_AppKey = _yf_AppKey;
            yf_AppSecret = _yf_AppSecret;
            yf_AppId = _yf_AppId;
            photoPath = _photoPath;
            SiteAndAttendance = _SiteAndAttendance;
            yf_Url1 = _yf_Url1;
            yf_Url2 = _yf_Url2;
            yf_Url3 = _yf_Url3;
            token = _token;
        }

        public void Beta(Object state)
        {
            try
            {
                TaskSomeState ts = (TaskSomeState)state;
                // Same early returns as YunModelAction.Beta: the item with no table exits without
                // counting.
                if (ts == null) { return; }
                if (ts.dt == null) { return; }
                DataTable modelData = ts.dt;
                int rowStart = ts.RowStart, rowEnd = ts.RowEnd;
                // Per-thread item count keyed by the thread's hash code.
                if (!HashCount.ContainsKey(System.Threading.Thread.CurrentThread.GetHashCode())) //不存在则添加
                {
                    HashCount.Add(System.Threading.Thread.CurrentThread.GetHashCode(), 0);
                }
                HashCount[System.Threading.Thread.CurrentThread.GetHashCode()] = (int)HashCount[System.Threading.Thread.CurrentThread.GetHashCode()] + 1;

                if (modelData != null)
                {
                    string sn = "";
                    string server_id = "";
                    DataRow modelMac = null;
                    if (rowEnd <= modelData.Rows.Count)
                    {
                        for (int iPos = rowStart; iPos <= rowEnd; iPos++) //第一次、第二次、第三次互不干扰启动服务
                        {
                            modelMac = modelData.Rows[iPos];
                            sn = modelMac["DBName"].ToString().Trim(); //数据库
                            server_id = modelMac["Code"].ToString().Trim(); //账套名
                            #region 设备在线平台
                            try
                            {
                                // One WOBLL per row; a failure is logged with Code and DBName, and
                                // the loop moves on to the next tenant.
                                WOBLL bll = new WOBLL(yf_AppKey, yf_AppSecret, yf_AppId, photoPath, SiteAndAttendance, sn, token);
                                if (bll.token != "")
                                {
                                    bll.GetOpenDoor();  //获取远程开门
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("{1}-{2} 启动WO平台远程开门接口服务异常，信息如下:{0}",
                                    ex.Message + ex.StackTrace, server_id, sn));
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("启动WO平台远程开门接口服务异常，信息如下:{0}",
                    ex.Message + ex.StackTrace));
            }
            System.Threading.Thread.Sleep(2000);  //直接关闭程序会导致任务中止
            Interlocked.Increment(ref iCount);
            // The item that brings iCount to iMaxCount clears YunOpenDoorLock.Processing and
            // releases SetOpenTask.
            if (iCount == iMaxCount)
            {
                YunOpenDoorLock.Processing = false;
                eventX.Set();
            }
        }

    }

}
