/*
 * Registers cameras together with the parks and lanes they belong to, and reads a camera back with
 * its park and lane details. Parks and lanes are AllCategory rows in the groups 'ParkType' and
 * 'ParkLane'. Each is looked up by CategoryCode and, when missing, inserted with select
 * @@IDENTITY, after which the AllCategory cache for that group is reset. Device registration first
 * resolves or creates the park and the lane. It then passes the model to Add(tb_iocar_dev), which
 * turns the park code into its CategoryID and inserts the camera unless its cam_id is blank or
 * already stored. GetModelByCache joins a camera to both categories and caches the mapped model
 * for 30 minutes.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using System.Collections.Generic;
using Model;
using LTP.Common;
using System.Linq;

namespace DAL.ElveDor
{
    /// <summary>
    /// 数据访问类:tb_iocar_dev
    /// </summary>
    public class tb_iocar_dev
    {

        /// <summary>
        /// Table-name prefix placed in front of every table in this class's SQL; it stays empty
        /// when no database name is given, so tables resolve in the connection's default database.
        /// </summary>
        public string ThisDBName = "";
        /// <summary>
        /// Raw database name as passed in, without the bracket and schema wrapping; this is the
        /// form handed to the DAL.AllCategory constructor.
        /// </summary>
        private string ThisDBNameOld = "";
        public tb_iocar_dev(string _ThisDBName)
        {
            ThisDBNameOld = _ThisDBName;
            ThisDBName = _ThisDBName;
            // Wraps a bare name, so "ParkA" becomes "[ParkA].dbo.". A value that already contains
            // "dbo" is kept as given, and a null or empty name leaves the prefix empty.
            if (!string.IsNullOrEmpty(ThisDBName) && ThisDBName.IndexOf("dbo") < 0)
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// Turns null into an empty string so the lookups and inserts below compare or store ""
        /// rather than a null parameter value.
        /// </summary>
        private static string ToText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Checks for a live (Deleted=0) ParkType category; parkingId is matched against
        /// CategoryCode, not CategoryID.
        /// </summary>
        public bool Exists(string parkingId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("SELECT  count(1)     FROM {0}AllCategory WHERE GroupName='ParkType' and Deleted=0 and CategoryCode=@parkingId", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@parkingId", ToText(parkingId))			};
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 是否存在该设备
        /// </summary>
        public bool ExistsDev(string cam_id)
        {
            StringBuilder strSql = new StringBuilder();
            // Matches cam_id against every row, deleted or not, so Add(tb_iocar_dev) refuses a
            // cam_id that is present even in a soft-deleted row.
            strSql.AppendFormat("SELECT  count(1)     FROM {0}tb_iocar_dev WHERE cam_id=@cam_id", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@cam_id", ToText(cam_id))			};

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// Returns the CategoryID of the park whose CategoryCode equals parkingId, inserting the
        /// park first when none exists; returns null when the insert yields no identity.
        /// </summary>
        public string Add(Model.ElveDor.get_parkingLot.Data parkingInfo)
        {
            string ParkTypeID = "0";
            StringBuilder strSql = null;
            string TypeCheck = string.Format(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted 
                FROM {0}AllCategory WHERE GroupName='ParkType' and Deleted=0 and CategoryCode=@CategoryCode", ThisDBName);
            //车场类型检查
            DataTable dtt = DbHelperSQL.Query(TypeCheck, new SqlParameter[] { new SqlParameter("@CategoryCode", ToText(parkingInfo.parkingId)) }).Tables[0];
            // Only the first row is used if several live categories share the code.
            if (dtt.Rows.Count >= 1)
            {
                ParkTypeID = dtt.Rows[0]["CategoryID"].ToString();
            }
            else
            {
                //车场类型添加
                strSql = new StringBuilder();
                // M1 and M2 hold the total and free space counts; GetModelByCache reads them back
                // as total and totalsy and runs int.Parse on them, so the text stored here must be
                // numeric for that read to succeed.
                strSql.Append(string.Format(@"INSERT INTO {0}AllCategory(CategoryCode, CategoryName,M1,M2, GroupName, Remark) VALUES(@CategoryCode,@CategoryName,@M1,@M2,'ParkType','车场同步生成');select @@IDENTITY", ThisDBName));
                SqlParameter[] parameters = {
                    new SqlParameter("@CategoryCode", ToText(parkingInfo.parkingId)),
                    new SqlParameter("@CategoryName", ToText(parkingInfo.parkingName)),
                    new SqlParameter("@M1", ToText(parkingInfo.totalParkingNumber)),
                    new SqlParameter("@M2", ToText(parkingInfo.freeSpaces))
                    };
                object objParkType = DbHelperSQL.GetSingle(strSql.ToString(), parameters);//车场类型
                if (objParkType == null) { return null; }
                // The cache reset runs only after a successful insert; a failed insert returns
                // null before the cache is touched.
                new DAL.AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.ParkType.ToString());
                ParkTypeID = objParkType.ToString();
            }
            return ParkTypeID;
        }

        /// <summary>
        /// Same lookup-or-create as the park overload, but for the ParkLane group keyed by laneId;
        /// returns the lane's CategoryID as text, or null when the insert gives no identity.
        /// </summary>
        public string Add(Model.ElveDor.get_lane.Data parkingInfo)
        {
            string lane_id = "0";
            StringBuilder strSql = null;
            string TypeCheck = string.Format(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM "+ThisDBName+"AllCategory WHERE GroupName='ParkLane' and Deleted=0 and CategoryCode=@CategoryCode ");
            //车道类型检查
            DataTable dtt = DbHelperSQL.Query(TypeCheck, new SqlParameter[] { new SqlParameter("@CategoryCode", ToText(parkingInfo.laneId)) }).Tables[0];
            
            if (dtt.Rows.Count >= 1)
            {
                lane_id = dtt.Rows[0]["CategoryID"].ToString();
            }
            else
            {
                //车道类型添加
                strSql = new StringBuilder();
                // M1 links the lane to its park code, and M2 stores the direction, which
                // GetModelByCache returns as inout after parsing it as an int.
                strSql.Append(string.Format(@"INSERT INTO "+ThisDBName+"AllCategory(CategoryCode, CategoryName, GroupName, Remark,M1,M2) VALUES(@CategoryCode,@CategoryName,'ParkLane','车场通道自动生成',@M1,@M2);select @@IDENTITY"));
                SqlParameter[] parameters = {
                    new SqlParameter("@CategoryCode", ToText(parkingInfo.laneId)),
                    new SqlParameter("@CategoryName", ToText(parkingInfo.laneName)),
                    new SqlParameter("@M1", ToText(parkingInfo.parkingId)),
                    new SqlParameter("@M2", ToText(parkingInfo.direction))
                    };
                object objParkType = DbHelperSQL.GetSingle(strSql.ToString(), parameters);//车道类型
                if (objParkType == null) { return null; }
                new DAL.AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                lane_id = objParkType.ToString();
            }
            return lane_id;
        }



        /// <summary>
        /// 设备注册
        /// </summary>
        public Model.ElveDor.tb_iocar_dev Add(Model.ElveDor.get_device.Data DevregInfo,int produceType)
        {
            // park_id holds the park's CategoryCode at this point, not its ID; Add(tb_iocar_dev)
            // swaps it for the CategoryID just before the insert.
            Model.ElveDor.tb_iocar_dev model = new Model.ElveDor.tb_iocar_dev()
            {
                id = 0,
                cam_name = DevregInfo.deviceName,
                cam_id = DevregInfo.deviceId,
                cam_ip = DevregInfo.deviceIp,
                version = "云相机",
                remark = "车场编号:" + DevregInfo.parkingId.ToString(),
                addtime = DateTime.Now,
                produceType = produceType,
                token=DevregInfo.token,
                ConnTime=DateTime.Now
            };


            StringBuilder strSql = null;
            string ParkTypeID = "0", ParkLaneID = "0";
            //车场类型检查
            string TypeCheck = string.Format(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkType' and Deleted=0 and CategoryCode=@CategoryCode");
            DataTable dtt = DbHelperSQL.Query(TypeCheck, new SqlParameter[] { new SqlParameter("@CategoryCode", ToText(DevregInfo.parkingId)) }).Tables[0];
            // Both branches leave park_id set to the code, because the code is what the lookup in
            // Add(tb_iocar_dev) matches against.
            if (dtt.Rows.Count >= 1)
            {
                ParkTypeID = dtt.Rows[0]["CategoryID"].ToString();
                model.park_id = DevregInfo.parkingId;
            }
            else
            {

                //车场类型添加
                strSql = new StringBuilder();
                // A park created here uses its code as its name as well and leaves M1 and M2
                // unset.
                strSql.Append(string.Format(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName, GroupName, Remark) VALUES(@CategoryCode,@CategoryCode,'ParkType','车场自动生成');select @@IDENTITY"));
                SqlParameter[] parkParameters = {
                    new SqlParameter("@CategoryCode", ToText(DevregInfo.parkingId))
                    };
                object objParkType = DbHelperSQL.GetSingle(strSql.ToString(), parkParameters);//车场类型
                if (objParkType == null) { return null; }
                new DAL.AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.ParkType.ToString());
                ParkTypeID = objParkType.ToString();
                model.park_id = DevregInfo.parkingId;
            }
            //车道检查
            TypeCheck = string.Format(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkLane' and Deleted=0 and CategoryCode=@CategoryCode");
            dtt = DbHelperSQL.Query(TypeCheck, new SqlParameter[] { new SqlParameter("@CategoryCode", ToText(DevregInfo.laneId)) }).Tables[0];
            // Unlike park_id, lane_id receives the CategoryID directly and is stored as it is.
            if (dtt.Rows.Count >= 1)
            {
                ParkLaneID = dtt.Rows[0]["CategoryID"].ToString();
                model.lane_id = ParkLaneID;
            }
            else if(produceType!=2)
            {
                //车道添加
                strSql = new StringBuilder();
                // Lanes created during device registration use laneId as their name and an empty
                // M2 direction.
                strSql.Append(string.Format(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName, GroupName, Remark,M1,M2) VALUES(@CategoryCode,@CategoryName,'ParkLane','车场通道自动生成',@M1,@M2);select @@IDENTITY"));
                SqlParameter[] laneParameters = {
                    new SqlParameter("@CategoryCode", ToText(DevregInfo.laneId)),
                    new SqlParameter("@CategoryName", ToText(DevregInfo.laneId)),
                    new SqlParameter("@M1", ToText(DevregInfo.parkingId)),
                    new SqlParameter("@M2", "")
                    };
                object objParkType = DbHelperSQL.GetSingle(strSql.ToString(), laneParameters);//车道
                // A failed category insert stops registration with null before any device row is
                // written.
                if (objParkType == null) { return null; }
                new DAL.AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.ParkLane.ToString());
                ParkLaneID = objParkType.ToString();
                model.lane_id = ParkLaneID;
            }



            // Add replaces park_id on this model by the park's CategoryID before inserting. id stays
            // 0 when the device is skipped.
            model.id = Add(model); ;
            return model;
        }



        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.ElveDor.tb_iocar_dev model)
        {
            // Returns 0 without writing for a blank cam_id or one already stored; a 0 also comes
            // back when the insert yields no identity, so callers see 0 whenever no row was added.
            if (String.IsNullOrWhiteSpace(model.cam_id)) { return 0; }
            if (this.ExistsDev(model.cam_id)) { return 0; }
            DAL.AllCategory dccategory = new AllCategory(ThisDBNameOld);
            // On entry park_id must hold a CategoryCode. It is matched against the CategoryCode of
            // each ParkType category from GetModelList and replaced with that category's
            // CategoryID, or with "0" when none matches. Example: park_id "P01" whose category has
            // CategoryID 12 is stored as "12".
            List<Model.AllCategory> listcategory = dccategory.GetModelList("ParkType");
            Model.AllCategory parkTypeModel = listcategory.Where(c => c.CategoryCode.Equals(model.park_id)).FirstOrDefault();
            if (parkTypeModel != null)
            {
                model.park_id = parkTypeModel.CategoryID.ToString();
            }
            else
            {
                model.park_id = "0";
            }
            // lane_id keeps the lane the caller set; "0" where none was set.
            if (string.IsNullOrEmpty(model.lane_id)) { model.lane_id = "0"; }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into "+ThisDBName+"tb_iocar_dev(");
            strSql.Append("addtime,park_id,cam_name,cam_id,cam_ip,version,remark,produceType,connTime,token,lane_id");
            strSql.Append(") values (");
            strSql.Append("@addtime,@park_id,@cam_name,@cam_id,@cam_ip,@version,@remark,@produceType,@connTime,@token,@lane_id");
            strSql.Append(") ");
            strSql.Append(";select @@IDENTITY");
            SqlParameter[] parameters = {
					new SqlParameter("@addtime", SqlDbType.DateTime),
					new SqlParameter("@park_id", SqlDbType.VarChar,50),
					new SqlParameter("@cam_name", SqlDbType.VarChar,36),
					new SqlParameter("@cam_id", SqlDbType.VarChar,50),
					new SqlParameter("@cam_ip", SqlDbType.VarChar,36),
					new SqlParameter("@version", SqlDbType.VarChar,50),
					new SqlParameter("@remark", SqlDbType.VarChar,100),
                    new SqlParameter("@produceType", SqlDbType.Int,4),
                    new SqlParameter("@connTime", SqlDbType.DateTime),
                    new SqlParameter("@token", SqlDbType.VarChar,36),
                    new SqlParameter("@lane_id",SqlDbType.VarChar,50)
                    };
            parameters[0].Value = model.addtime;
            parameters[1].Value = model.park_id;
            parameters[2].Value = model.cam_name;
            parameters[3].Value = model.cam_id;
            parameters[4].Value = model.cam_ip;
            parameters[5].Value = model.version;
            parameters[6].Value = model.remark;
            parameters[7].Value = model.produceType;
            // connTime is stamped with the current application time here rather than taken from
            // model.ConnTime.
            parameters[8].Value = DateTime.Now;
            parameters[9].Value = model.token;
            parameters[10].Value = model.lane_id;

            // The batch ends with select @@IDENTITY, so the single value returned is the new row's
            // id.
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 设备更新
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="cam_id">相机ID</param>
        public void Update(string token, string cam_id, string dbName)
        {
            // Targets the database named by dbName, not ThisDBName: "" means the default database,
            // and any other value becomes "[dbName].dbo.".
            try
            {
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("update {0}tb_iocar_dev set ", dbName == "" ? "":"["+dbName+"].dbo.");
                // connTime takes the server clock through getdate(), whereas Add(tb_iocar_dev)
                // stamps it with the application's clock.
                strSql.Append(" connTime = getdate() , ");
                strSql.Append(" token = @token  ");
                // Every row with this cam_id is updated, deleted ones included.
                strSql.Append(" where cam_id=@cam_id ");
                SqlParameter[] parameters = {
					new SqlParameter("@token", SqlDbType.VarChar,36){Value=token},
                    new SqlParameter("@cam_id", SqlDbType.VarChar,36){Value=cam_id}
 };
                DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                
                // Failures are written to the log with the camera id, the message and the stack
                // trace and are not rethrown, so the caller gets no sign that the update failed.
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.WebSerException.ToString(), string.Format("{0}-设备时间更新异常:{1}{2}", cam_id, ex.Message, ex.StackTrace));
            }
        }

        #region 根据缓存获取相机信息
        /// <summary>
        /// 根据缓存获取相机信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public Model.ElveDor.tb_iocar_dev GetModelByCache(int id, string dbName)
        {
            // The key joins id and dbName with no separator; for id 5 and dbName "ParkA" it is
            // "GetModelByCache_iocar_dev_5ParkA".
            string cachekey = "GetModelByCache_iocar_dev_" + id.ToString() + dbName;
            object objModel = DataCache.GetCache(cachekey);
            Model.ElveDor.tb_iocar_dev model = null;
            if (objModel != null)
            {
                model = (Model.ElveDor.tb_iocar_dev)objModel;
            }
            else
            {
                // Any failure, including an int.Parse error inside RowToModel, is swallowed: the
                // method returns null and nothing is cached for the key.
                try
                {
                    StringBuilder strSql = new StringBuilder();
                    // The INNER JOINs return a camera only when its text lane_id and park_id equal
                    // the CategoryID of a ParkLane and of a ParkType category; soft-deleted
                    // cameras are left out. The joined rows supply park_code, lane_code, inout and
                    // the park's total and totalsy.
                    strSql.AppendFormat(@"SELECT a.*,c.CategoryCode AS park_code, b.CategoryCode as lane_code, b.M2 AS inout ,c.M1 AS total,c.M2 AS totalsy FROM {0}tb_iocar_dev a 
            INNER JOIN {0}AllCategory b ON a.lane_id=CAST( b.CategoryID AS VARCHAR(50))  AND b.GroupName='ParkLane'
            INNER JOIN {0}AllCategory c ON a.park_id=CAST( c.CategoryID AS VARCHAR(50))  AND c.GroupName='ParkType'
            WHERE id={1} AND a.deleted=0  ", dbName == "" ? "" : "[" + dbName + "].dbo.", id);
                    DataSet ds = DbHelperSQL.Query(strSql.ToString());
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        model = RowToModel(ds.Tables[0].Rows[0], dbName);
                    }
                    // The entry has an absolute expiry of 30 minutes and no sliding window; this
                    // line also runs when no row matched, with model still null.
                    DataCache.SetCache(cachekey, model, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
                }
                catch (Exception)
                {
                }
            }
            return model;
        }
        /// <summary>
        /// 获取相机信息
        /// </summary>
        public Model.ElveDor.tb_iocar_dev RowToModel(DataRow dr, string dbName)
        {
            // Expects the column set of the GetModelByCache query, including the aliases
            // lane_code, park_code, inout, total and totalsy; the DataRow indexer throws if any of
            // them is absent.
            Model.ElveDor.tb_iocar_dev model = new Model.ElveDor.tb_iocar_dev();
            // Numeric and date columns are parsed only when non-empty, so a DBNull keeps the
            // model's default; text columns become "" for DBNull.
            if (dr["id"].ToString() != "")
            {
                model.id = int.Parse(dr["id"].ToString());
            }
            if (dr["addtime"].ToString() != "")
            {
                model.addtime = DateTime.Parse(dr["addtime"].ToString());
            }
            model.lane_id = dr["lane_id"].ToString();
            model.lane_code = dr["lane_code"].ToString();
            model.park_id = dr["park_id"].ToString();
            model.park_code = dr["park_code"].ToString();
            model.cam_name = dr["cam_name"].ToString();
            model.cam_id = dr["cam_id"].ToString();
            model.cam_ip = dr["cam_ip"].ToString();
            model.version = dr["version"].ToString();
            model.remark = dr["remark"].ToString();
            if (dr["produceType"].ToString() != "")
            {
                model.produceType = int.Parse(dr["produceType"].ToString());
            }
            if (dr["inout"].ToString() != "")
            {
                model.inout = int.Parse(dr["inout"].ToString());
            }
            if (dr["total"].ToString() != "")
            {
                model.total = int.Parse(dr["total"].ToString());
            }
            if (dr["totalsy"].ToString() != "")
            {
                model.totalsy = int.Parse(dr["totalsy"].ToString());
            }
            if (dr["deleted"].ToString() != "")
            {
                // deleted counts as true for "1" or "true" in any case; a bit column reads as
                // "True", which the lowercase comparison catches.
                if ((dr["deleted"].ToString() == "1") || (dr["deleted"].ToString().ToLower() == "true"))
                {
                    model.deleted = true;
                }
                else
                {
                    model.deleted = false;
                }
            }
            // DBNameStr gets the same "[name].dbo." form the constructor builds; with an empty
            // dbName both properties stay unset.
            if (!string.IsNullOrEmpty(dbName))
            {
                model.DBNameStr = string.Format("[{0}].dbo.", dbName);
                model.DBName = dbName;
            }
            return model;
        }
        #endregion
    }
}
