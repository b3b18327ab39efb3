/*
 * Receives a device's report on how a queued task ended, finds which command that task number
 * stood for, and records the outcome. The POST body is parsed into an envelope that holds a device
 * key, a task number and a nested JSON result string. The device key selects cached device info,
 * and that info seeds the GetRequest used for every task-store write. Each command kind parses the
 * nested result into its own shape and then marks the task done or failed, moves or drops steps of
 * a person registration held in PersonRegistLock.taskList, or stores paged person and record data.
 * Every path, errors included, ends in the finally block, which writes CORS headers and a
 * serialized heartbeat_back.
 */
using BLL;
using DAL;
using DAL.torvoZa;
using Model;
using Model.torvoZa;
using static Model.torvoZa.attendance;
using Model.torvoZa.attendancePage;
using static Model.torvoZa.macperson;
using Model.torvoZa.macpersonPage;
using static Model.torvoZa.personRegist;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using GetRequest = DAL.torvoZa.GetRequest;


namespace Site_Interface.torvoZa
{
    /// <summary>
    /// taskInfoResult 基础接口
    /// </summary>
    public class taskInfoResult : IHttpHandler
    {

        /// <summary>
        /// Handles one device callback and keeps no state between requests. All progress shared
        /// across callbacks lives in the static task lists and in the task store reached through
        /// GetRequest.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string jsonString = "";
            // Starts as false, and each handled branch replaces it with a true instance as its
            // last step. So an exception thrown inside a branch, an unknown device, or an
            // interfaceName that no branch matches all answer false.
            heartbeat_back heartbeat_back = new heartbeat_back(false);
            try
            {

                // The request body is read from the current context, which is the same request as
                // the context parameter. It is buffered into one array sized from the stream
                // length and decoded as UTF-8 before any parsing.
                Stream s = System.Web.HttpContext.Current.Request.InputStream;
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                string postStr = Encoding.UTF8.GetString(b);

                // The raw body is logged before parsing, so a payload that fails to deserialize is
                // still on record.
                LogManage.WriteLog11("taskInfoResult", postStr);
                // An empty body skips all task handling and answers true through the else branch
                // at the end.
                if (!string.IsNullOrEmpty(postStr))
                {

                    // The envelope's result field is itself a JSON string, and each branch below
                    // parses it again into the type its command returns. Invalid JSON, or a body
                    // of null that leaves obj null, throws into the catch block, and the reply is
                    // false.
                    Model.torvoZa.taskInfoResult obj = JsonConvert.DeserializeObject<Model.torvoZa.taskInfoResult>(postStr);
                    // The cached device info supplies machine_sn, which keys the static step and
                    // page lists, and DeptID, which is used when device data is written.
                    LTPCache miInfo = cache.GetCache(obj.deviceKey);
                    if (miInfo == null)
                    {
                        // For a device key not in the cache, this logs and returns, but finally
                        // still runs and replies false.
                        LogManage.WriteLog11("yf任务接口-taskInfoResult", string.Format("{0}设备未添加", obj.deviceKey));
                        return;
                    }
                    // A single GetRequest bound to this device performs every task update and
                    // removal in the branches below.
                    var dal = new GetRequest(miInfo);
                   // The command name is resolved from the task number together with the device
                   // key. It is then tested against TaskEnum values in order, and the first equal
                   // value picks the branch.
                   string interfaceName= dal.GetTaskByNo(obj.taskNo, obj.deviceKey);
                    if (interfaceName == TaskEnum.opendoor)
                    {
                        // Success needs both result == 1 and success true. For example, result 1
                        // with success false counts as a failure, and the device's msg is stored
                        // with status -1.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }

                    else if (interfaceName == TaskEnum.information)
                    { 
                        // The information result carries a data object with the device's version,
                        // person count and IP.
                        taskInfoResult_Data<information>  postBack = JsonConvert.DeserializeObject<taskInfoResult_Data<information>>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                            // UpdateSuccess runs first. If data were null, this line would throw
                            // into the outer catch, and the task would stay marked successful
                            // while the reply is false.
                            dal.UpdateMacVer(postBack.data.version, postBack.data.personCount, postBack.data.ip, miInfo.DeptID);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.setTime)
                    {
                        // setTime, restartDevice, newDeleteRecords and devicereset follow the same
                        // open-door shape: success or a -1 record carrying the device message.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }


                    else if (interfaceName == TaskEnum.restartDevice)
                    {
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #region 门禁-删除
                    else if (interfaceName == TaskEnum.persondelete)
                    {
                        // Person deletion goes through UpdateIn on both outcomes, with status 1
                        // and a fixed success message, or status -1 and the device message, not
                        // through UpdateSuccess.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateIn(1, obj.taskNo, "成功");
                        }
                        else
                        {
                            dal.UpdateIn(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.newDeleteRecords)
                    {
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #endregion



                    else if (interfaceName == TaskEnum.devicereset)
                    {
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.setConfig)
                    {
                        // setConfig parses into Root_Base, which exposes the same result, success
                        // and msg fields tested here.
                        Root_Base postBack = JsonConvert.DeserializeObject<Root_Base>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #region 人员注册
                    else if (interfaceName == TaskEnum.personcreate)
                    {
                        // Person creation is step 1 of a registration. On success, the matching
                        // personRegistStep in this machine's list gets steup1 set and stepNum 1.
                        // If the machine has no list or no matching step, nothing changes, yet the
                        // reply is still true.
                        taskInfoResult_Data<personInfo> postBack = JsonConvert.DeserializeObject<taskInfoResult_Data<personInfo>>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        { 
                            // Steps are matched by turning comid into a string and comparing it
                            // with the task number. FirstOrDefault means that when comids repeat,
                            // only the first matching step changes.
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    step.steup1 = true;
                                    step.stepNum = 1;
                                }
                            }
                        }
                        else if (postBack.code == "LAN_EXP-3005")
                        {//已有该人数据时 则进行更新
                            // For LAN_EXP-3005, the command on stepObj1, cast to taskInfo_back, is
                            // changed to personupdate. steup1, stepNum and the task record stay as
                            // they were, so the step stays pending with an update command in place
                            // of a create. A stepObj1 of another type would throw into the outer
                            // catch.
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    ((taskInfo_back)step.stepObj1).interfaceName = TaskEnum.personupdate;
                                }
                            }
                        }
                        else
                        {
                            // Any other failure records -1 with the device message and removes the
                            // whole registration step from the machine's list.
                            dal.Update(-1, obj.taskNo, postBack.msg);
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    PersonRegistLock.taskList[miInfo.machine_sn].Remove(step);//删除该人注册+已经失败
                                }
                            }
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.personupdate)
                    {
                        // Person update shares creation's success handling, which sets step 1
                        // done, but it has no duplicate-code branch: every failure removes the
                        // step.
                        taskInfoResult_Data<personInfo> postBack = JsonConvert.DeserializeObject<taskInfoResult_Data<personInfo>>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    step.steup1 = true;
                                    step.stepNum = 1;
                                }
                            }
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    PersonRegistLock.taskList[miInfo.machine_sn].Remove(step);//删除该人注册+已经失败
                                }
                            }
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.createPasstime)
                    {
                        // Setting the pass time is step 2: success sets steup2 and stepNum 2.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    step.steup2 = true;
                                    step.stepNum = 2;
                                }
                            }
                        }
                        else
                        {
                            // On failure the stored message is fixed, saying the person was
                            // registered but the time-slot setting failed. The device's own msg is
                            // not stored, and the step is removed.
                            dal.Update(-1, obj.taskNo, "人员注册成功，时段设置失败");
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    PersonRegistLock.taskList[miInfo.machine_sn].Remove(step);//删除该人注册+失败 添加时段失败
                                }
                            }
                        }

                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.permissionsCreate)
                    {
                        // Creating permissions is step 3: success sets steup3 and stepNum 3.
                        // Failure stores a fixed message saying registration and time slot
                        // succeeded but the validity period failed, then removes the step.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    step.steup3 = true;
                                    step.stepNum = 3;
                                }
                            }
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, "人员注册成功，时段设置成功，有效期设置失败");
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    PersonRegistLock.taskList[miInfo.machine_sn].Remove(step);//删除该人注册+失败+添加时段成功+有效期失败
                                }
                            }
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }




                    else if (interfaceName == TaskEnum.facecreate)
                    {
                        // Face creation records the outcome and calls RemoveEmpResTask for this
                        // machine and task number, both on success and on a plain failure.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                            dal.RemoveEmpResTask(miInfo.machine_sn, obj.taskNo);
                        }
                        else if (postBack.code == "LAN_EXP-4007")
                        {//已有该人数据时 则进行更新
                            // For LAN_EXP-4007, no record is written and RemoveEmpResTask is not
                            // called. The command on stepObj4 is switched to facedelete instead,
                            // so the step stays with a delete queued.
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if(step != null)
                                {
                                    ((taskInfo_back)step.stepObj4).interfaceName = TaskEnum.facedelete;

                                }
                            }
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                            dal.RemoveEmpResTask(miInfo.machine_sn, obj.taskNo);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.faceupdate)
                    {
                        // Face update removes its entry through RemoveEmpResTask whatever the
                        // outcome, after recording success or -1.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            dal.UpdateSuccess(obj.taskNo);
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        dal.RemoveEmpResTask(miInfo.machine_sn, obj.taskNo);
                        heartbeat_back = new heartbeat_back(true);
                    }
                    else if (interfaceName == TaskEnum.facedelete)
                    {
                        // A successful face delete switches stepObj4 back to facecreate. Together
                        // with the 4007 branch, this cycles create, then delete when the face
                        // already exists, then create again. Failure only records -1, and
                        // RemoveEmpResTask runs on both outcomes.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (PersonRegistLock.taskList.ContainsKey(miInfo.machine_sn))
                            {
                                List<personRegistStep> addList = PersonRegistLock.taskList[miInfo.machine_sn];
                                var step = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                if (step != null)
                                {
                                    ((taskInfo_back)step.stepObj4).interfaceName = TaskEnum.facecreate;
                                }
                            }
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                        }
                        dal.RemoveEmpResTask(miInfo.machine_sn, obj.taskNo);
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #endregion

                    #region 门禁批量人员
                    else if (interfaceName == TaskEnum.personfindByPage)
                    {
                        // Each person-list callback carries one page: pageInfo with index, size
                        // and length, plus the personInfos on that page.
                        taskInfoResult_Data<Model.torvoZa.macpersonPage.Root> postBack = JsonConvert.DeserializeObject<taskInfoResult_Data<Model.torvoZa.macpersonPage.Root>>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (postBack.data != null && postBack.data.pageInfo != null && postBack.data.personInfos != null)
                            {
                                // A page counts as the last one when index + 1 equals size, when
                                // index exceeds size, or when it holds fewer persons than length.
                                // With size 5 and length 100: index 4 is last; index 2 with 100
                                // persons is not; index 2 with 37 persons is last.
                                if (postBack.data.pageInfo.index + 1 == postBack.data.pageInfo.size || postBack.data.pageInfo.index > postBack.data.pageInfo.size || postBack.data.personInfos.Count < postBack.data.pageInfo.length)
                                {
                                    // On the last page, the task is marked done and its paging
                                    // entry is removed through RemoveMacEmpPageTask.
                                    dal.UpdateSuccess(obj.taskNo);                                    
                                    dal.RemoveMacEmpPageTask(miInfo.machine_sn, obj.taskNo);
                                }
                                else
                                {
                                    // On an earlier page, the task is marked done too, but the
                                    // paging entry is left in place.
                                    dal.UpdateSuccess(obj.taskNo);
                                    if (MacPersonLock.taskList.ContainsKey(miInfo.machine_sn))
                                    {
                                        List<macpersonPage> addList = MacPersonLock.taskList[miInfo.machine_sn];
                                        var macpersonPage = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                    }
                                }
                                // The persons from this page are written on both the last and
                                // earlier pages, tagged with the task number, DeptID and page
                                // index.
                                dal.WriteMacEmp(obj.taskNo, miInfo.DeptID, postBack.data.pageInfo.index, postBack.data.personInfos);

                            }
                            else
                            {
                                // A successful reply with no data, pageInfo or person list is
                                // stored with status 1 and a no-data message, and paging stops.
                                dal.Update(1, obj.taskNo, "无数据");
                                dal.RemoveMacEmpPageTask(miInfo.machine_sn, obj.taskNo);
                            }
                        }
                        else
                        {
                            // A failed reply records -1 with the device message and also stops
                            // paging.
                            dal.Update(-1, obj.taskNo, postBack.msg);
                            dal.RemoveMacEmpPageTask(miInfo.machine_sn, obj.taskNo);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #endregion
                    #region 门禁新记录
                    else if (interfaceName == TaskEnum.newFindRecords)
                    {
                        // Record queries use the same paging rule and cleanup as the person list,
                        // with RemoveDownJLPageTask in place of RemoveMacEmpPageTask.
                        taskInfoResult_Data<Model.torvoZa.attendancePage.Root> postBack = JsonConvert.DeserializeObject<taskInfoResult_Data<Model.torvoZa.attendancePage.Root>>(obj.result);
                        if (postBack.result == 1 && postBack.success)
                        {
                            if (postBack.data != null && postBack.data.pageInfo != null && postBack.data.records != null)
                            {
                                if (postBack.data.pageInfo.index + 1 == postBack.data.pageInfo.size || postBack.data.pageInfo.index > postBack.data.pageInfo.size || postBack.data.records.Count < postBack.data.pageInfo.length)
                                {
                                    dal.UpdateSuccess(obj.taskNo);                                  
                                    dal.RemoveDownJLPageTask(miInfo.machine_sn, obj.taskNo);
                                }
                                else
                                {
                                    dal.UpdateSuccess(obj.taskNo);
                                    if (AttendanceLock.taskList.ContainsKey(miInfo.machine_sn))
                                    {
                                        List<attendancePage> addList = AttendanceLock.taskList[miInfo.machine_sn];
                                        var attendancePage = addList.Where(c => c.comid.ToString().Equals(obj.taskNo)).FirstOrDefault();
                                    }
                                }
                                #region 写入服务端
                                // The records are uploaded one at a time. The error string is
                                // passed by ref and shared across all records in the loop.
                                var records = postBack.data.records;
                                attendanceInfo info = null;
                                string error = "";
                                for (int i = 0; i < records.Count; i++)
                                {
                                    info = records[i];
                                    // The try is per record: a record that throws is logged and
                                    // skipped, and the loop goes on with the rest.
                                    try
                                    {
                                        // each record carries its own time (ms timestamp); now only where it has none
                                        long recTime;
                                        // A time that is null or not a whole number fails TryParse
                                        // and falls back to the current server time.
                                        DateTime dtRec = long.TryParse(info.time, out recTime) ? DBUtility.DateTimeUtil.LongTimeStampToDateTime(recTime) : DateTime.Now;
                                        // Each record carries the person id, the photo as base64
                                        // and the temperature. It is uploaded with
                                        // Global.interType as a string and the HR server photo
                                        // path.
                                        KqJLUpload.AddJL(miInfo, info.personId, info.base64, dtRec, Global.interType.ToString(), Global.HRServerPhotoPath, info.temperature, ref error);

                                    }
                                    catch (Exception ex)
                                    {
                                        LogManage.WriteLog11("yf任务接口-taskInfoResult-newFindRecords 记录查询写入异常", ex.Message);
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                // A success with no records, or with no pageInfo, is stored with
                                // status 1 and a no-data message, and the download paging entry is
                                // removed.
                                dal.Update(1, obj.taskNo, "无数据");
                                dal.RemoveDownJLPageTask(miInfo.machine_sn, obj.taskNo);
                            }
                        }
                        else
                        {
                            dal.Update(-1, obj.taskNo, postBack.msg);
                            dal.RemoveDownJLPageTask(miInfo.machine_sn, obj.taskNo);
                        }
                        heartbeat_back = new heartbeat_back(true);
                    }
                    #endregion

                    else if (string.IsNullOrEmpty(interfaceName) && !string.IsNullOrEmpty(obj.taskNo))
                    {
                        // A task number whose command name could not be resolved is closed through
                        // UpdateIn with -1 and the device message. The reply stays false. A
                        // non-empty name that matches no branch writes nothing at all.
                        taskInfoResult_OpenDoor postBack = JsonConvert.DeserializeObject<taskInfoResult_OpenDoor>(obj.result);
                        dal.UpdateIn(-1, obj.taskNo, postBack.msg);
                    }
                } 
                else
                {
                    heartbeat_back = new heartbeat_back(true);
                }



            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Because every branch sets the true reply
                // as its last step, a failure inside a branch leaves the reply false.
                LogManage.WriteLog11("yf任务接口-taskInfoResult", ex.Message);
            }
            finally
            {

                //追加响应Http头
                context.Response.Clear();
                // Clearing the content and headers drops anything written before, so the reply
                // holds only the CORS headers and the JSON below.
                context.Response.ClearHeaders();
                string origin = context.Request.Headers["Origin"];
                // The caller's Origin is echoed back, with * when the request has none. Requested
                // headers are handled the same way on the next lines.
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);
                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");

                context.Response.Clear();
                // The serialized heartbeat_back is the whole response body, sent on every path,
                // including the early return for an unknown device.
                jsonString = JsonConvert.SerializeObject(heartbeat_back);
                context.Response.Write(jsonString);
                context.Response.End();

            }

        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
