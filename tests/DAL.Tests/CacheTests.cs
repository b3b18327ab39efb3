/*
 * Makes sure a SQL Server endpoint is listening on the port in the connection string, and starts
 * one from the repository build when none is. The tests in collection "db" share that server and
 * check DAL.cache machine and employee lookups, the MachineYzList inserts, IniSql's added columns
 * and the parking space recount. Every test inserts rows under random serials or codes, so runs
 * and tests never find each other's data. InMode switches the cached site mode for one block and
 * always puts App.config's mode back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using DAL;
using DBUtility;
using Xunit;

// Starts the SQL Server stand-in on the connection string's port (14330) unless one already listens there
// (tests/run.sh starts it).
public class StandIn : IDisposable
{
    /// <summary>
    /// proc and data are set only when this fixture started the server, so Dispose leaves a server
    /// started elsewhere running.
    /// </summary>
    Process proc; string data;
    /// <summary>
    /// DataSource has the form "host,port", and the part after the comma is the port; a DataSource
    /// without a comma makes this throw.
    /// </summary>
    static readonly int Port = int.Parse(new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString).DataSource.Split(',')[1]);
    /// <summary>SiteAndAttendance of App.config.</summary>
    public static string Mode;
    public StandIn()
    {
        // Under Mono, once HttpRuntime (behind LTP.Common.DataCache) is touched outside a web host,
        // ConfigurationManager reads the web configuration, which holds no settings here. So the
        // settings are read now, before that, as the site's Web.config would give them: the
        // connection string by DbHelperSQL itself, the cached settings into DAL.cache's keys.
        Assert.NotNull(DBUtility.DbHelperSQL.connectionString);
        Mode = System.Configuration.ConfigurationManager.AppSettings["SiteAndAttendance"];
        string photo = System.Configuration.ConfigurationManager.AppSettings["HRServerPhotoPath"];
        LTP.Common.DataCache.SetCache("SiteAndAttendance", Mode, DateTime.Now.AddHours(6), TimeSpan.Zero);
        LTP.Common.DataCache.SetCache("HRServerPhotoPath", photo, DateTime.Now.AddHours(6), TimeSpan.Zero);
        // The cache keys are set even when a server is already running, so the tests get them
        // either way.
        if (Listening()) return;
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Site_Interface.slnx"))) root = Path.GetDirectoryName(root);
        // A new data folder per run, which Dispose deletes.
        data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
        // Arguments in order: the server dll, the port ({3}), the schema file ({1}) and the data
        // folder ({2}).
        proc = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {3} \"{1}\" \"{2}\"",
            Path.Combine(root, "stubs/SqlServer/bin/Release/net10.0/SqlServer.dll"), Path.Combine(root, "005_SiteInterface/src/App_Data/schema.sql"), data, Port)) { UseShellExecute = false });
        // Polls up to 100 times with 200 ms between tries, about 20 seconds, and moves on even if
        // the port is still closed.
        for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(200);
    }
    /// <summary>
    /// Any accepted TCP connection counts as a server listening.
    /// </summary>
    static bool Listening() { try { using (new TcpClient("127.0.0.1", Port)) return true; } catch { return false; } }
    public void Dispose()
    {
        if (proc == null) return;
        // The process is killed and given up to five seconds to exit.
        if (!proc.HasExited) { proc.Kill(); proc.WaitForExit(5000); }
        // Failing to delete the folder does not fail the run.
        try { Directory.Delete(data, true); } catch { }
    }
}

/// <summary>
/// xUnit builds one StandIn for every class in collection "db" and disposes it after the last of
/// them.
/// </summary>
[CollectionDefinition("db")] public class DbCollection : ICollectionFixture<StandIn> { }

/// <summary>DAL.cache and DAL.MachineYzList against the stand-in and the shipped schema.</summary>
[Collection("db")]
public class CacheTests
{
    /// <summary>
    /// Ten hex characters from a new Guid, used to keep serials and codes unique.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N").Substring(0, 10);

    static int Count(string sql, string value) => Convert.ToInt32(DbHelperSQL.GetSingle(sql, new SqlParameter("@v", SqlDbType.VarChar, 50) { Value = value }));

    static int AddMachine(string sn, string area, int inSchool = 0) => Convert.ToInt32(DbHelperSQL.GetSingle(
        "insert into Machines(machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,InSchool,IP,edition,Deleted,PZNO,EnableFk) values(@sn,N'东门一号',@Area,N'一区',110,'0',0,@InSchool,'127.0.0.1','v1',0,'',1);select @@IDENTITY",
        new SqlParameter("@sn", SqlDbType.VarChar, 50) { Value = sn }, new SqlParameter("@Area", SqlDbType.VarChar, 50) { Value = area }, new SqlParameter("@InSchool", inSchool)));

    /// <summary>Runs body with cache.GetSiteAndAttendance() answering mode, then goes back to App.config's mode.</summary>
    static void InMode(string mode, Action body)
    {
        LTP.Common.DataCache.SetCache("SiteAndAttendance", mode, DateTime.Now.AddHours(1), TimeSpan.Zero);
        // Clears the machines cached under the previous mode before the body runs; the finally
        // block does the same after restoring the mode, even when an assertion fails.
        cache.ReSetMacCache();
        try { body(); }
        finally { LTP.Common.DataCache.SetCache("SiteAndAttendance", StandIn.Mode, DateTime.Now.AddHours(6), TimeSpan.Zero); cache.ReSetMacCache(); }
    }

    [Fact]
    public void GetCache_KnownSerial_ReadsMachinesOfTheSiteDatabase()
    {
        var sn = "DT" + U();
        int id = AddMachine(sn, "7");
        // Dropped from the cache so that the new row is read from the table.
        cache.ReSetMacCache();
        var mac = cache.GetCache(sn);
        Assert.NotNull(mac);
        Assert.Equal(id, mac.ID);
        Assert.Equal(7, mac.DeptID);
        Assert.Equal("东门一号", mac.MachineAlias);
        Assert.Equal("machines", mac.FromTable);
        Assert.Equal("main", cache.GetDBName());
        Assert.Equal("main", mac.DBName);
        Assert.Equal("[main].dbo.", mac.DBNameStr);
        // A second lookup returns the very same cached object.
        Assert.Same(mac, cache.GetCache(sn));
        // A known serial is never written to Machines_sn.
        Assert.Equal(0, Count("select count(1) from Machines_sn where machine_sn=@v", sn));
    }

    [Fact]
    public void GetCache_UnknownSerial_IsNullAndLandsOnceInMachinesSn()
    {
        AddMachine("DT" + U(), "7");
        var sn = "UNK" + U();
        Assert.Null(cache.GetCache(sn));
        Assert.Null(cache.GetCache(sn));
        // An unknown serial looked up twice gives null both times and leaves only one Machines_sn
        // row.
        Assert.Equal(1, Count("select count(1) from dbo.Machines_sn where machine_sn=@v", sn));
    }

    [Fact]
    public void GetCache_OtherModes_ReadTheirTables()
    {
        // Adds the mode-2 columns before the mode-2 lookups run.
        cache.IniSql("", "2");
        var sn = "DT" + U();
        int id = AddMachine(sn, "8", 1);
        int number = new Random().Next(100000000, 999999999);
        // The terminal's number is a random nine-digit MachineNumber in wmMjDevice, which a mode-2
        // lookup finds by that number.
        DbHelperSQL.ExecuteSql("insert into wmMjDevice(Area_bh,DeviceName,devType,MachineNumber,MachineAlias,EnableFk) values('8',N'二号门',110,@n,N'二号门',0)", new SqlParameter("@n", number));
        var code = "C" + U();
        // An active Enterprise row that maps a new code to database main.
        DbHelperSQL.ExecuteSql("insert into dbo.Enterprise(Code,DBName,Status) values(@c,'main',1)", new SqlParameter("@c", code));

        InMode("2", () =>
        {
            // In mode 2 a serial from Machines is still found there, while a numeric serial is
            // found in wmMjDevice.
            Assert.Equal("machines", cache.GetCache(sn).FromTable);
            var dev = cache.GetCache(number.ToString());
            Assert.Equal("wmMjDevice", dev.FromTable);
            Assert.Equal("main", dev.DBName);
        });
        foreach (var mode in new[] { "3", "4" })
            InMode(mode, () =>
            {
                var mac = cache.GetCache(sn);
                Assert.Equal(id, mac.ID);
                Assert.Equal("main", mac.DBName);
                // The row was added with InSchool 1; mode 3 reports it as 1 and mode 4 reports 0.
                Assert.Equal(mode == "3" ? 1 : 0, mac.InSchool);
                Assert.False(string.IsNullOrEmpty(mac.CustomCode));
                // The machine's CustomCode is the code that getDBName_Code gives for this mode and
                // database main.
                Assert.Equal(mac.CustomCode, cache.getDBName_Code(mode, "main"));
            });
    }

    [Fact]
    public void EmployeeLookup_ByAttendanceNumber_AndByIdNumber()
    {
        // A random department, so the lookups by department cannot match other tests' employees.
        int dept = new Random().Next(800000, 900000);
        var kqh = "K" + U();
        // An 18-character identity number: "350102", eight random digits and "1234".
        var sfz = "350102" + new Random().Next(10000000, 99999999) + "1234";
        int empId = Convert.ToInt32(DbHelperSQL.GetSingle("insert into EmpInfo(DeptID,Gonghao,Kaoqinhao,Shenfenzheng,Name,Status,cardnumber) values(@d,@g,@k,@s,N'张三',1,'')" +
            ";select SCOPE_IDENTITY()", new SqlParameter("@d", dept), new SqlParameter("@g", "G" + kqh), new SqlParameter("@k", kqh), new SqlParameter("@s", sfz)));

        int id = 0; string s = "", name = "";
        cache.GetGongDiEmp(dept, kqh, ref id, ref s, ref name);
        Assert.Equal(empId, id); Assert.Equal(sfz, s); Assert.Equal("张三", name);

        int id2 = 0; string gonghao = "", k = "", name2 = "";
        cache.GetGongDiEmpByShenFenzheng(dept, sfz, ref id2, ref gonghao, ref k, ref name2);
        Assert.Equal(empId, id2); Assert.Equal(kqh, k); Assert.Equal("G" + kqh, gonghao);

        Assert.Equal(empId, cache.GetEmpByUserID(kqh, cache.GetDBName()).EmpID);
        int none = 0;
        cache.GetGongDiEmp(dept, "NOPE" + U(), ref none, ref s, ref name);
        // An attendance number that is not found sets the id to -1.
        Assert.Equal(-1, none);
    }

    [Fact]
    public void MachineYzList_Add_And_AddHS()
    {
        var sn = "YZ" + U();
        AddMachine(sn, "9");
        cache.ReSetMacCache();
        var mac = cache.GetCache(sn);
        var dal = new DAL.MachineYzList(mac);
        var m = new Model.MachineYzList { YzType = 2, CheckTime = new DateTime(2024, 5, 1, 8, 30, 0), Shenfenzheng = "350102199001011234", Name = "李四", temperature = 36.5m,
            DeptID = mac.DeptID, machine_sn = mac.machine_sn, MachineID = mac.ID, InSchool = mac.InSchool, AllowOpen = true, CompareResult = 1, EmpID = 12 };
        int first = dal.Add(m);
        m.region = "福建"; m.nucleicAcidTest = "阴性"; m.vaccineStatus = "已接种3针"; m.nucleicAcidTime = new DateTime(2024, 4, 30, 9, 0, 0);
        // AddHS inserts a second row, with the health fields, and its ID is larger than the first.
        int second = dal.AddHS(m);
        Assert.True(first > 0 && second > first);

        var t = DbHelperSQL.Query("select ID,Name,EmpID,AllowOpen,temperature,YzType,nucleicAcidTest,vaccineStatus,nucleicAcidTime from [main].dbo.MachineYzList where machine_sn=@sn order by ID",
            new SqlParameter("@sn", sn)).Tables[0];
        Assert.Equal(2, t.Rows.Count);
        Assert.Equal(first, Convert.ToInt32(t.Rows[0]["ID"]));
        Assert.Equal("李四", t.Rows[0]["Name"]);
        Assert.Equal("12", t.Rows[0]["EmpID"].ToString());
        Assert.True((bool)t.Rows[0]["AllowOpen"]);
        Assert.Equal(36.5m, Convert.ToDecimal(t.Rows[0]["temperature"]));
        // The first row, written by Add, has no nucleic-acid value, and DBNull reads as an empty
        // string.
        Assert.Equal("", t.Rows[0]["nucleicAcidTest"].ToString());
        Assert.Equal("阴性", t.Rows[1]["nucleicAcidTest"]);
        Assert.Equal("已接种3针", t.Rows[1]["vaccineStatus"]);
        Assert.Equal(new DateTime(2024, 4, 30, 9, 0, 0), t.Rows[1]["nucleicAcidTime"]);
    }

    [Fact]
    public void IniSql_ColumnGuards_RunTwiceWithoutError()
    {
        // Reflection reads the private static list of databases that IniSql has already handled.
        var done = (System.Collections.Generic.List<string>)typeof(cache).GetField("hasIniSqlDB", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        string[][] added = {
            new[] { "MachineOperComm", "TimeID" }, new[] { "MachineYzList", "EmpID" }, new[] { "MachineEmp", "hasface" }, new[] { "MachineEmp", "comid" },
            new[] { "MachineEmp", "face_template" }, new[] { "KqJLLS", "temperature" }, new[] { "kqphotoes1Days", "temperature" }, new[] { "EmpInfo", "FK" },
            new[] { "KqJLLS_temp", "photopath" }, new[] { "KqJLLS_temp", "comid" }, new[] { "cyBill_Mac", "recJson" }, new[] { "cyCardClass", "cc4TimeE" },
            new[] { "Machines", "FeeRuleID" }, new[] { "Machines", "MacYzfs" } };
        foreach (var db in new[] { "main", "" })
        {
            // Taking the name out of the list makes IniSql run its column guards again, so each
            // guard runs twice in total.
            done.Remove(db);
            cache.IniSql(db, "2");
            Assert.Contains(db, done);
            foreach (var c in added)
                Assert.Equal(1, Convert.ToInt32(DbHelperSQL.GetSingle("select count(*) from [main].dbo.syscolumns where id=(select id from [main].dbo.sysobjects where name=@t) and name=@c",
                    new SqlParameter("@t", c[0]), new SqlParameter("@c", c[1]))));
        }
        // A machine added after IniSql gets the new columns' defaults, -99 for FeeRuleID and -1
        // for MacYzfs.
        var row = DbHelperSQL.Query("select FeeRuleID,MacYzfs from Machines where ID=" + AddMachine("DT" + U(), "7")).Tables[0].Rows[0];
        Assert.Equal("-99|-1", row["FeeRuleID"] + "|" + row["MacYzfs"]);
    }

    [Fact]
    public void ParkRecount_AParkWhoseLastCarLeftHasAllItsSpacesFree()
    {
        // A park with 10 spaces in total, stored as 3 and 7 between ZCLTotal and LCLTotal.
        int park = Convert.ToInt32(DbHelperSQL.GetSingle("insert into AllCategory(CategoryCode,CategoryName,GroupName,Deleted,CLTotal,ZCLTotal,LCLTotal) values(@v,@v,'ParkType',0,10,3,7);select @@IDENTITY",
            new SqlParameter("@v", U())));
        DbHelperSQL.ExecuteSql("insert into tb_ParkCarDetail(park_id,intout,Chepai) values(" + park + ",1,'T-A')");
        var p = DAL.ElveDorLocal.ParkCarDetail.GetPark("", park.ToString());
        // With the park's only detail row marked intout 1, GetPark recounts and reports 0 and 10
        // instead of the stored 3 and 7.
        Assert.Equal("0|10", p.ZCLTotal + "|" + p.LCLTotal);
    }
}
