/*
 * Calls the background housekeeping methods directly: moving staged attendance records and photos,
 * the heartbeat's address and last-seen updates, the one-minute flush of queued faces and log
 * lines, and emptying a watermark folder. Each database test builds its own rows under a
 * tick-based key and reads them back with One. Settings seeds the cache mode before the code under
 * test reads it. Parallel runs are turned off for the whole assembly, because the staging move
 * takes every staged row.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using DBUtility;
using Xunit;

// P_KqJLDeal moves every staged record, so no test that reads KqJLLS_temp may run beside DealKqJl's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BLL.Tests
{
    /// <summary>
    /// The Global.asax timer methods, each called directly, against the SQL stand-in; each test in an AppDomain of its
    /// own (Isolated.Run).
    /// </summary>
    public class HousekeepingTests
    {
        /// <summary>The site's mode (Web.config's SiteAndAttendance) put into the cache, as the site does.</summary>
        static void Settings()
        {
            // Reading these statics first makes them load their settings from App.config before
            // DataCache is touched (see StandIn's constructor).
            Assert.NotNull(DbHelperSQL.connectionString);
            Assert.NotNull(LogManage.listLog);
            LTP.Common.DataCache.SetCache("SiteAndAttendance", ConfigurationManager.AppSettings["SiteAndAttendance"], DateTime.Now.AddHours(6), TimeSpan.Zero);
        }

        static object One(string sql, string v) => DbHelperSQL.GetSingle(sql, new SqlParameter("@v", v));

        [Fact]
        public void DealKqJl_MovesTheStagedRecordsAndPhotosOfADatabaseThatReceivedRecords() => Isolated.Run(() =>
        {
            Settings();
            string badge = "T17-" + DateTime.Now.Ticks % 1000000000;
            // One staged punch and one staged photo for the same badge, both from terminal T17-SN.
            DbHelperSQL.ExecuteSql("insert into KqJLLS_temp(BadgeNumber,CheckTime,CheckType,MachineID,AreaID,machine_sn) values(@v,getdate(),0,1,1,'T17-SN')", new SqlParameter("@v", badge));
            DbHelperSQL.ExecuteSql("insert into kqphotoes_temp(badgenumber,checktime,photopath,photoname,machine_sn) values(@v,getdate(),'/p','a.jpg','T17-SN')", new SqlParameter("@v", badge));
            // Records that database main has received records, before DealKqJl runs.
            KqJLDeal.AddDBTime(new Model.LTPCache { DBName = "main", machine_sn = "T17-SN" });
            KqJLDeal.DealKqJl();
            // The punch now sits in both KqJLLS and KqJLLS1Days, the photo in kqphotoes, and both
            // staging tables hold nothing for the badge.
            Assert.Equal(1, Convert.ToInt32(One("select count(1) from KqJLLS where BadgeNumber=@v", badge)));
            Assert.Equal(1, Convert.ToInt32(One("select count(1) from KqJLLS1Days where BadgeNumber=@v", badge)));
            Assert.Equal("a.jpg", One("select photoname from kqphotoes where badgenumber=@v", badge));
            Assert.Equal(0, Convert.ToInt32(One("select count(1) from KqJLLS_temp where BadgeNumber=@v", badge)));
            Assert.Equal(0, Convert.ToInt32(One("select count(1) from kqphotoes_temp where badgenumber=@v", badge)));
        });

        /// <summary>The heartbeat's UpdateIp stores the device's address; UpdateConTime writes CNTTimes of a device that called in.</summary>
        [Fact]
        public void UpdateConTime_WritesCNTTimesAndUpdateIpStoresTheNewAddress() => Isolated.Run(() =>
        {
            string sn = "T17-" + DateTime.Now.Ticks % 1000000000;
            DbHelperSQL.ExecuteSql("insert into Machines(machine_sn,Area,devType,inout,InSchool,IP,edition,Deleted) values(@v,'7',110,0,0,'10.0.0.1','v1',0)", new SqlParameter("@v", sn));
            Model.LTPCache mac = new Model.LTPCache { machine_sn = sn, DeptID = 7, DBName = "main", edition = "v2" };
            // Passes a user count of "12", an edition and the new address; the address and
            // usercount are checked below.
            MacTime.UpdateIp(mac, "12", "v3", "10.0.0.9");
            Assert.Equal("10.0.0.9", One("select IP from Machines where machine_sn=@v", sn));
            Assert.Equal(12, Convert.ToInt32(One("select usercount from Machines where machine_sn=@v", sn)));
            Settings();
            // AddMacTime flags the terminal as having called in, and UpdateConTime writes CNTTimes
            // for flagged terminals and clears the flag again.
            MacTime.AddMacTime(mac);
            MacTime.UpdateConTime();
            // CNTTimes must be within two minutes of now.
            Assert.True(Math.Abs((DateTime.Now - Convert.ToDateTime(One("select CNTTimes from Machines where machine_sn=@v", sn))).TotalMinutes) < 2);
            Assert.False(MacTime.dicMac[sn].update);
        });

        /// <summary>The B3 flush: a queued face and ID photo are saved with their FKUserDetail row, a queued log line lands in SysLog.</summary>
        [Fact]
        public void OneMinuteFlush_SavesTheQueuedFaceAndWritesTheQueuedLogToSysLog() => Isolated.Run(() =>
        {
            string id = "35017" + DateTime.Now.Ticks % 10000000000000;
            // the ID photo the terminal serves on its port 8090: stubs/Clouds answers there with the files under data/bs
            string zj = "/T17/" + id + ".png", bs = AppDomain.CurrentDomain.BaseDirectory + "/../../../../../data/bs";
            Directory.CreateDirectory(bs + "/T17");
            // The bytes are put where the zj path points under data/bs, so the terminal's port can
            // serve them as the ID photo.
            File.WriteAllBytes(bs + zj, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAFUlEQVR42mNgWMVAGhrVMKph+GoAAGJMqgF7Car7AAAAAElFTkSuQmCC"));
            // With arguments, WriteData queues one face (four bytes, base64) together with the ID
            // photo path; the call without arguments then flushes the queue.
            FKUserDetail.WriteData("127.0.0.1", id, "张三", zj, Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }), "", new Model.LTPCache { SiteAndAttendance = "2" });
            FKUserDetail.WriteData();
            string url = "/Resources/RsEmpPhoto/FKUserDetail/" + id;
            // The face is saved as <id>.jpg and the ID photo as <id>ZJ.jpg, both under BSPath and
            // both recorded in the FKUserDetail row.
            Assert.Equal(url + ".jpg", One("select ImageUrl from FKUserDetail where Shenfenzheng=@v", id));
            Assert.True(File.Exists(ConfigurationManager.AppSettings["BSPath"] + url + ".jpg"));
            Assert.Equal(url + "ZJ.jpg", One("select ImageZJUrl from FKUserDetail where Shenfenzheng=@v", id));
            Assert.True(File.Exists(ConfigurationManager.AppSettings["BSPath"] + url + "ZJ.jpg"));
            Assert.Empty(FKUserDetail.listLog);
            Settings();
            // The two-argument call queues a line. The one-argument call, given the base
            // directory, writes the queue to SysLog with LogType SYS and leaves listLog empty.
            LogManage.WriteLog("T17", "T17 log " + id);
            LogManage.WriteLog(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal("SYS", One("select LogType from SysLog where Message=@v", "T17 log " + id));
            Assert.Empty(LogManage.listLog);
        });

        [Fact]
        public void DeletePic_EmptiesTheWatermarkFolder()
        {
            // A unique temporary parent folder, so runs never share a Watermark folder.
            string dir = Path.Combine(Path.GetTempPath(), "T17-" + Guid.NewGuid().ToString("N"), "Watermark");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.jpg"), "x");
            File.WriteAllText(Path.Combine(dir, "sub", "b.jpg"), "x");
            Util.DeletePic(dir);
            // DeletePic removes files and subfolders but keeps the folder itself, so it can still
            // be listed.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
