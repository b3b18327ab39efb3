/*
 * Keeps a static in-memory cache of parking-lot space counts and updates it on each car event, so
 * callers can read lot occupancy without querying the database every time. SetPark adds an event's
 * count to a lot's occupied total and recomputes the remaining total. When remaining falls to zero
 * or below, it recounts from tb_ParkCarDetail and logs any mismatch. Each update stamps the lot
 * through ChangeTime, and HasChange lets each device ask whether a lot changed since that device
 * last got a true answer. The dictionaries and list are static and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DBUtility;

namespace DAL.ElveDorLocal
{
    public class ParkCarDetail
    {
        /// <summary>
        /// Removes rows whose intout is 0 and whose lasttime is more than 30 days before the server
        /// date. _ThisDBName is joined directly in front of the table name, and failures are logged
        /// rather than thrown.
        /// </summary>
        public static void DeleteLast(string _ThisDBName)
        {
            try
            {
                string strSql = string.Format(@"delete from {0}tb_ParkCarDetail WHERE intout=0 AND DATEDIFF(DAY,lasttime,GETDATE())>30",
                        _ThisDBName);
                DbHelperSQL.ExecuteSql(strSql);

                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "删除tb_ParkCarDetail超过30天还在场的车辆成功");
            }
            catch (System.Exception ex)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "删除tb_ParkCarDetail超过30天还在场的车辆异常:" + ex.Message + ex.StackTrace);
            }

        }
        /// <summary>
        /// 缓存的车位是否有改变
        /// </summary>
        /// <param name="strParkID"></param>
        /// <param name="devID"></param>
        /// <returns></returns>
        public static bool HasChange(string strParkID, int devID)
        {
            bool res = false;
            try
            {
                // A device seen for the first time starts at 2000-01-01, so its first call reports
                // a change for any lot already stamped in ParkHasChange.
                DateTime devTime = new DateTime(2000, 1, 1);
                if (ParkDev.ContainsKey(devID))
                {
                    devTime = ParkDev[devID];
                }
                else
                {
                    ParkDev.Add(devID, devTime);
                }

                if (ParkHasChange.ContainsKey(strParkID))
                {
                    var model = ParkHasChange[strParkID];
                    // The device time is set to now after a true result, so later calls return
                    // false until ChangeTime stamps the lot again. ParkDev holds one time per
                    // device, not per lot, so this also moves the baseline for every other lot
                    // that device polls.
                    if (devTime <= model.changeTime)
                    {
                        res = true;
                        ParkDev[devID] = DateTime.Now;
                    }
                }
                else
                {
                    // A lot never stamped by ChangeTime counts as unchanged, and any exception
                    // also leaves the result false.
                    res = false;
                }
            }
            catch (System.Exception )
            { 
                
            }
            return res;
        }

        /// <summary>
        /// 设置改变的缓存车位情况
        /// </summary>
        /// <param name="strParkID"></param>
        public static void ChangeTime(string strParkID)
        {
            try
            {
                DateTime now = DateTime.Now;
                if (ParkHasChange.ContainsKey(strParkID))
                {
                    // Only changeTime is moved here, and an existing sendTime is kept.
                    ParkHasChange[strParkID].changeTime = now;//改变时间
                }
                else
                {
                    ParkChangeTime model = new ParkChangeTime(strParkID, now, now);
                    ParkHasChange[strParkID] = model;
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static Model.AllCategory GetPark(string _ThisDBName, string strParkID)
        {
            Model.AllCategory park = null;
            try
            {
                int parkID = 0;
                // A non-numeric strParkID skips the lookup, so null is returned.
                if (int.TryParse(strParkID, out parkID))
                {
                    bool isNew = false;
                    List<Model.AllCategory> lst = new DAL.AllCategory(_ThisDBName).
                        GetModelListForCW(Model.AllCategory.CategoryGroup.ParkType.ToString(), 30, ref isNew);
                    // The fetched list replaces the cache only when isNew comes back false or the
                    // cache is empty. Otherwise the cached counts, which SetPark may have
                    // adjusted, are kept.
                    if (!isNew || ParkCar.Count == 0)
                    {

                        ParkCar = lst;
                    }
                    park = ParkCar.Where(c => c.CategoryID.Equals(parkID)).FirstOrDefault();
                }
            }
            catch (System.Exception ex)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "GetPark-" + strParkID + "获取车位情况异常:" + ex.Message + ex.StackTrace);
            }
            return park;
        }

        /// <summary>
        /// Holds the last event time for each plate so SetPark can spot a repeat event. Entries are
        /// only added or overwritten.
        /// </summary>
        private static Dictionary<string, DateTime> hasInCar = new Dictionary<string, DateTime>();

        /// <summary>
        /// Holds the cached category rows, where LCLTotal is kept as CLTotal minus ZCLTotal.
        /// </summary>
        public static List<Model.AllCategory> ParkCar = new List<Model.AllCategory>();

        public static Dictionary<string, ParkChangeTime> ParkHasChange = new Dictionary<string, ParkChangeTime>();

        public static Dictionary<int, DateTime> ParkDev = new Dictionary<int, DateTime>();

        public static Model.AllCategory SetPark(string _ThisDBName, string strParkID, string CarPlate, DateTime ioTime, int count)
        {
            Model.AllCategory park = null;
            try
            {
                bool isRepeat = false;
                if (hasInCar.ContainsKey(CarPlate))
                {
                    DateTime tmpIn = hasInCar[CarPlate];
                    // Seconds from the plate's previous event to this one. An ioTime older than
                    // the stored time gives a negative value, which also counts as a repeat.
                    double totalSecond = new TimeSpan(ioTime.Ticks - tmpIn.Ticks).TotalSeconds;
                    if (totalSecond < 120)
                    {
                        isRepeat = true;
                    }
                }
                // The stored time moves forward even for a repeat, so events that each arrive
                // within 120 s of the previous one keep being skipped.
                if (hasInCar.ContainsKey(CarPlate))
                {
                    hasInCar[CarPlate] = ioTime;
                }
                else
                {
                    hasInCar.Add(CarPlate, ioTime);
                }

                int parkID = 0;
                if (int.TryParse(strParkID, out parkID))
                {
                    bool isNew = false;
                    // Unlike GetPark, this loads the list only when the cache is empty.
                    if (ParkCar.Count == 0)
                    {
                        List<Model.AllCategory> lst = new DAL.AllCategory(_ThisDBName).
                           GetModelListForCW(Model.AllCategory.CategoryGroup.ParkType.ToString(), 30, ref isNew);
                        ParkCar = lst;
                    }
                    AllCategory acDal = new AllCategory(_ThisDBName);
                    string strSql = "";
                    for (int i = 0; i < ParkCar.Count; i++)
                    {
                        if (ParkCar[i].CategoryID == parkID)
                        {
                            if (!isRepeat)
                            {
                                // count is added as given, for example CLTotal 100, ZCLTotal 99,
                                // count 1 gives ZCLTotal 100 and LCLTotal 0, which triggers the
                                // recount below.
                                ParkCar[i].ZCLTotal = ParkCar[i].ZCLTotal + count;
                                ParkCar[i].LCLTotal = ParkCar[i].CLTotal - ParkCar[i].ZCLTotal;
                            }
                            park = ParkCar[i];
                            if (park != null && park.LCLTotal <= 0 )
                            {
                                try
                                {
                                    var model = acDal.GetModel(park.CategoryID);//数据库从新获取缓存
                                    strSql = string.Format("select count(*) from {0}tb_ParkCarDetail where park_id={1}  AND intout=0 ",
                                        acDal.ThisDBName, parkID);
                                    var oCount = DbHelperSQL.GetSingle(strSql);
                                    int reCount = Convert.ToInt32(oCount);
                                    // count is added to the database count of rows with intout 0
                                    // before comparing. With CLTotal 100, 97 rows and count 1,
                                    // reCount is 98, so LCLTotal becomes 2 instead of 0.
                                    if (reCount >= 0)
                                    {
                                        reCount = reCount + count;
                                        if (park.LCLTotal != park.CLTotal - reCount)
                                        {
                                            LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "SetPark1-" + string.Format("缓存车场-{0}，总车位：{1}，已停车位：{2}，剩余车位：{3}； ", park.CategoryName + "-" + CarPlate, park.CLTotal, park.ZCLTotal, park.LCLTotal));
                                            park.ZCLTotal = reCount;
                                            park.LCLTotal = park.CLTotal - reCount;
                                            LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "SetPark2-" + park.CategoryName + "车位情况缓存中和数据库不一致");
                                            LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "SetPark3-" + string.Format("数据库车场-{0}，总车位：{1}，已停车位：{2}，剩余车位：{3}； ", park.CategoryName + "-" + CarPlate, park.CLTotal, park.ZCLTotal, park.LCLTotal));
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(),
                                                "SetPark4-" + string.Format("车场-{0}，车位重新计算异常：{1}； ",
                                                 park.CategoryName + "-" + CarPlate,ex.Message+ex.StackTrace));

                                }
                            }
                            // Only the first row with a matching CategoryID is used.
                            break;
                        }
                    }
                    // The lot is stamped whenever the ID parses, even for repeats or when no
                    // cached row matches.
                    ChangeTime(strParkID);
                }
            }
            catch (System.Exception ex)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.MyLog.ToString(), "SetPark-" + CarPlate + "进出场在场情况异常:" + ex.Message + ex.StackTrace);
            }
            // Returns null when the ID is non-numeric, has no cached row, or an exception occurs
            // before the row is found.
            return park;
        }
    }
}
