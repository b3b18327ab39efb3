/*
 * Drives the recurring per-tenant cloud work. GetAllMac loads the active tenant list (Code and
 * DBName) from the Enterprise table and caches it for five minutes. GetTaskList cuts its rows into
 * numbered slices. SetTask and SetOpenTask queue one thread-pool item per slice on a shared action
 * object, block until that object signals that every slice has counted in, and then clear their
 * job's Processing flag. The constructor only stores the credentials, photo path and URLs that are
 * handed on to each action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using LTP.Common;
using DBUtility;

namespace BLL.WO
{ 
    public class YunModel
    {
        private string yf_AppKey, yf_AppSecret, yf_AppId;
        private string photoPath, yf_Url1, yf_Url2, yf_Url3;
        private string SiteAndAttendance;
        
        public YunModel(string _yf_AppKey, string _yf_AppSecret, string _yf_AppId, string _photoPath, string _SiteAndAttendance, string _yf_Url1, string _yf_Url2, string _yf_Url3)
        {
            yf_AppKey = _yf_AppKey;
            yf_AppSecret = _yf_AppSecret;
            yf_AppId = _yf_AppId;
            photoPath = _photoPath;
            SiteAndAttendance = _SiteAndAttendance;
            yf_Url1 = _yf_Url1;
            yf_Url2 = _yf_Url2;
            yf_Url3 = _yf_Url3;
        }

        /// <summary>
        /// 获取所有公司数据库-正式使用
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllMac(bool bol) //云平台服务
        {
            // One cache entry shared by SetTask and SetOpenTask, so both work from the same tenant
            // list.
            string cacheKey = "YunModel_MacHS";
            DataTable dt = new DataTable();
            Object objModel = DataCache.GetCache(cacheKey);
            // Passing true skips the cache and reloads from the database, refreshing the cached
            // copy.
            if (objModel != null && !bol)
            {
                dt = ((DataTable)objModel);
            }
            else
            {
                try
                {
                    // Active tenants only: Status 1 with the current date inside RegDate to
                    // EndDate. Code 'ralsatia' is included whatever its status or dates.
                    string strSql = "select  Code,DBName from  Enterprise where (Status=1 and GETDATE()>=RegDate and GETDATE()<=EndDate) or code ='ralsatia' ";
                    dt = DbHelperSQL.Query(strSql).Tables[0];
                    // Cached for five minutes from loading; within that window a reload happens
                    // only when bol is true.
                    DataCache.SetCache(cacheKey, dt, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                catch (Exception exec)
                {
                    // On failure the table stays new and empty and nothing is cached, so the next
                    // call queries again; callers see zero rows and queue nothing.
                    LogManage.WriteLog(Model.AccessLog.AllLogType.ERROR.ToString(), string.Format("获取云账套信息异常，信息如下:{0}", exec.Message));
                }
            }
            return dt;
        }

        /// <summary>
        /// 设置发序队列方案
        /// </summary>
        /// <param name="total">表记录条数</param>
        /// <param name="group">每次最多分组组数</param>
        private List<TaskList> GetTaskList(int total, int group)
        {
            int _group = group;//分组处理
            // Integer division plus the remainder check below round up: total 5 in groups of 2
            // gives 2 full groups and 1 left over, so 3 slices.
            int _taskcnt = total / _group;          //分成几组
            int _left = total % _group; //分组后剩余设备数量
            int _RowStart = 0, _RowEnd = 0;

            if (_left > 0)
            {
                _taskcnt = _taskcnt + 1;
            }
            List<TaskList> taskList = new List<TaskList>();
            for (int i = 1; i <= _taskcnt; i++)
            {
                // Slice i covers rows (i-1)*group to i*group-1; for example, total 4 with group 2
                // gives (1, 0, 1) and (2, 2, 3).
                _RowStart = (i - 1) * _group;
                _RowEnd = i * _group - 1;
                // An end beyond total is pulled back to total - 1.
                if (_RowEnd > total) //最后一组人员情况
                {
                    _RowEnd = total - 1;
                }

                taskList.Add(new TaskList(i, _RowStart, _RowEnd));
            }
            // A total of 0 yields an empty list.
            return taskList;
        }

        /// <summary>
        /// 使用线程队列获取设备在线方法，测试成功
        /// </summary>
        public void SetTask(string token)
        {
            // false uses the cached tenant list when present.
            DataTable dt = GetAllMac(false);
            int MaxCount = 5; int iTotal = dt.Rows.Count;
            int i_groupOrder = YunModelLock.GroupOrder;

            // A group size of 1 gives one slice per tenant row, so each tenant is handled by its
            // own pool item.
            List<TaskList> taskList = GetTaskList(iTotal, 1);
            if (taskList.Count > 0)
            {
                bool SS = false;
                // The action's finish count equals the number of slices; the extra item queued
                // first is not counted.
                MaxCount = taskList.Count;
                ManualResetEvent eventX = new ManualResetEvent(false);
                YunModelAction ta = new YunModelAction(MaxCount, yf_AppKey, yf_AppSecret, yf_AppId, photoPath, SiteAndAttendance, yf_Url1, yf_Url2, yf_Url3, token);
                ta.eventX = eventX;
                try
                {
                    // This first item has no table, so Beta returns at once without counting; its
                    // only effect here is that a throw from QueueUserWorkItem leaves SS false and
                    // nothing else is queued.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ta.Beta), new TaskSomeState(0));
                    SS = true;
                }
                catch (Exception)
                {
                    SS = false;
                }
                if (SS)
                {
                    TaskList modelT = null;
                    for (int jj = 0; jj < MaxCount; jj++)
                    {
                        modelT = taskList[jj];
                        // Every slice shares the same DataTable instance and action object;
                        // i_groupOrder is copied from YunModelLock.GroupOrder when the run starts.
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ta.Beta), new TaskSomeState(modelT.Order, dt, modelT.RowStart, modelT.RowEnd, i_groupOrder));
                    }
                    // Blocks this thread with no timeout until the slice whose count reaches
                    // MaxCount calls eventX.Set; a slice that returns before counting keeps it
                    // waiting.
                    eventX.WaitOne(Timeout.Infinite, true);
                    // Cleared only after all slices have counted in.
                    YunModelLock.Processing = false;
                }
                else
                {
                    YunModelLock.Processing = false;
                }
            }
            else { YunModelLock.Processing = false; }

        }

        /// <summary>
        /// 使用线程队列获取远程开门方法
        /// </summary>
        public void SetOpenTask(string token)
        {
            // Same queueing and waiting scheme as SetTask, using YunModelOpenDoorAction and
            // clearing YunOpenDoorLock.Processing instead.
            DataTable dt = GetAllMac(false);
            int MaxCount = 5; int iTotal = dt.Rows.Count;
            int i_groupOrder = YunModelLock.GroupOrder;

            List<TaskList> taskList = GetTaskList(iTotal, 1);
            if (taskList.Count > 0)
            {
                bool SS = false;
                MaxCount = taskList.Count;
                ManualResetEvent eventX = new ManualResetEvent(false);
                YunModelOpenDoorAction ta = new YunModelOpenDoorAction(MaxCount, yf_AppKey, yf_AppSecret, yf_AppId, photoPath, SiteAndAttendance, yf_Url1, yf_Url2, yf_Url3, token);
                ta.eventX = eventX;
                try
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ta.Beta), new TaskSomeState(0));
                    SS = true;
                }
                catch (Exception)
                {
                    SS = false;
                }
                if (SS)
                {
                    TaskList modelT = null;
                    for (int jj = 0; jj < MaxCount; jj++)
                    {
                        modelT = taskList[jj];
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ta.Beta), new TaskSomeState(modelT.Order, dt, modelT.RowStart, modelT.RowEnd, i_groupOrder));
                    }
                    eventX.WaitOne(Timeout.Infinite, true);
                    YunOpenDoorLock.Processing = false;
                }
                else
                {
                    YunOpenDoorLock.Processing = false;
                }
            }
            else { YunOpenDoorLock.Processing = false; }
        }

    }
}
