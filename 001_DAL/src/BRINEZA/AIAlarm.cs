/*
 * Stores AI alarm records and, when enabled, queues broadcast tasks for them. Add inserts a row
 * into the AIAlarm table under the dbNameStr prefix only if its DataID is new. It reads back the
 * identity and passes that ID, the machine alias and the alarm type to SendBroDevTask.
 * SendBroDevTask checks a system switch and looks for a matching enabled category. It then builds
 * announcement text and adds one BroDevTask row per broadcast device linked to the machine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using Model;

namespace DAL.BRINEZA
{
    /// <summary>
    /// 数据访问类:AIAlarm
    /// </summary>
    public class AIAlarm
    {
        public AIAlarm()
        { }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.BRINEZA.AIAlarm model, Model.LTPCache macTD, string dbNameStr)
        {
            StringBuilder strSql = new StringBuilder();
            // The existence check and the insert run as one batch, so a repeated DataID skips both
            // the insert and its identity select, and no value is returned.
            strSql.Append("if not exists (select 8 from " + dbNameStr + "AIAlarm where DataID=@DataID) ");
            strSql.Append("begin ");
            strSql.Append("insert into " + dbNameStr + "AIAlarm(");
            strSql.Append("DataID,MachineID,DeptID,CheckTime,AlarmType,AlarmPicture1,AlarmPicture2) ");
            strSql.Append(" values ( ");
            strSql.Append("@DataID,@MachineID,@DeptID,@CheckTime,@AlarmType,@AlarmPicture1,@AlarmPicture2) ");
            strSql.Append(";select SCOPE_IDENTITY(); ");
            strSql.Append("end ");
            SqlParameter[] parameters = {
					new SqlParameter("@DataID", SqlDbType.VarChar,50),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@DeptID", SqlDbType.Int,4),
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@AlarmType", SqlDbType.VarChar,100),
					new SqlParameter("@AlarmPicture1", SqlDbType.VarChar,350),
					new SqlParameter("@AlarmPicture2", SqlDbType.VarChar,350)};
            parameters[0].Value = model.DataID;
            parameters[1].Value = model.MachineID;
            parameters[2].Value = model.DeptID;
            parameters[3].Value = model.CheckTime;
            parameters[4].Value = model.AlarmType;
            parameters[5].Value = model.AlarmPicture1;
            parameters[6].Value = model.AlarmPicture2;

            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // A null result, as for an existing DataID, gives 0 and triggers no broadcast.
            if (obj == null)
            {
                return 0;
            }
            else {

                int rID = Convert.ToInt32(obj);
                // Broadcasting runs only after a new row exists, so rID can be stored as the
                // task's sourceID.
                SendBroDevTask(rID, macTD.MachineAlias, model.MachineID.ToString(), model.AlarmType, dbNameStr);

                return rID;
            }
        }


        /// <summary>
        /// 触发AI广播
        /// </summary>
        void SendBroDevTask(int rID, string macName, string MachineID, string AlarmType, string dbNameStr)
        {
            // Every failure below is caught and dropped, so Add still returns the new ID.
            try
            {
                DAL.WelleTra.SysParam sysDal = new DAL.WelleTra.SysParam(dbNameStr);
                Dictionary<string, string> dicSys = sysDal.GetModelCache60((int)SysParam.SysGroup.设备);
                // Nothing is queued unless the device parameter AI_Open_BroadCast is exactly "1".
                if (dicSys.ContainsKey("AI_Open_BroadCast")
                && dicSys["AI_Open_BroadCast"] == "1")
                {
                    var isOk = false;
                    AllCategory dalAll = new AllCategory(dbNameStr);

                    List<Model.AllCategory> dlist = dalAll.GetModelList(Model.AllCategory.CategoryGroup.设备.ToString(), 60, ref isOk);
                    // The first category whose name equals AlarmType, whose M1 is "启用" and whose
                    // M2 is non-empty supplies the message text; if no category matches, no task
                    // is added.
                    Model.AllCategory categoryModel = dlist.Where(c => c.CategoryName.Equals(AlarmType) && c.M1.Equals("启用") && !string.IsNullOrEmpty(c.M2)).FirstOrDefault();
                    if (categoryModel != null)
                    {
                        // Inserts one task per BroDev row whose AIMacIDS list contains MachineID,
                        // with fixed volume 15 and one play; for example, if split turns "3,7,12"
                        // into 3, 7 and 12, MachineID "7" matches.
                        string strSql = string.Format(@" INSERT INTO {0}BroDevTask
                    (
                    taskType, srcId, deviceId, txtInfo, volume, palyerType, palyerCount, token, sourceTable, sourceID, createID, addtime
                    )
                    SELECT 'AI触发' AS taskType,0 AS srcId,deviceId,@txtInfo AS txtInfo,
                    15 AS volume,0 as palyerType,1 as palyerCount, '' AS token,'AIAlarm' AS  sourceTable, 
                    @sourceID AS sourceID,-1 AS  createID,GETDATE() as addtime
                    FROM {0}BroDev WHERE @MachineID in (select short_str FROm {0}[split](AIMacIDS, ','))", dbNameStr);

                        string text = categoryModel.M2;
                        // {MacName} becomes the machine alias, so "{MacName} alarm" with alias
                        // "Gate1" gives "Gate1 alarm".
                        if (!string.IsNullOrWhiteSpace(text))
                            text = text.Replace("{MacName}", macName);


                        SqlParameter[] parameters = {
					                        new SqlParameter("@MachineID", SqlDbType.VarChar,50),
					                        new SqlParameter("@sourceID", SqlDbType.Int,4),
					                        new SqlParameter("@txtInfo", SqlDbType.VarChar,200)};
                        // MachineID is sent as text so it can be compared with the split strings.
                        parameters[0].Value = MachineID;
                        parameters[1].Value = rID;
                        parameters[2].Value = text;
                        DbHelperSQL.ExecuteSql(strSql, parameters);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
