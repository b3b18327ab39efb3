/*
 * Integration tests run DbHelperSQL against a server on loopback port 14330 that is loaded from
 * the site's schema script. StandIn is an xUnit collection fixture: one instance is built before
 * the first test of the "db" collection and disposed after the last, so all DatabaseTests share
 * one server and run one at a time. Tests never delete what they write. Each tags its rows with a
 * fresh suffix from U(), so repeated runs against the same data don't collide. The assertions also
 * fix server behaviour the helpers rely on: loose name and string matching, databases addressed by
 * prefix, output parameters and transaction rollback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using DBUtility;
using Xunit;

// Starts the SQL Server stand-in on 14330 unless one already listens there (tests/run.sh starts it).
public class StandIn : IDisposable
{
    /// <summary>
    /// proc stays null when a server was already listening, which tells Dispose there is nothing of
    /// its own to stop. data is a fresh temporary directory for the started server's files.
    /// </summary>
    Process proc; string data;
    public StandIn()
    {
        if (Listening()) return;
        // Walks up from the test binaries to the directory holding the solution file. That
        // directory is the root for both the server build and the schema script.
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Site_Interface.slnx"))) root = Path.GetDirectoryName(root);
        data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
        // The started server takes three arguments: the port, the schema script and the data
        // directory.
        proc = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" 14330 \"{1}\" \"{2}\"",
            Path.Combine(root, "stubs/SqlServer/bin/Release/net10.0/SqlServer.dll"), Path.Combine(root, "005_SiteInterface/src/App_Data/schema.sql"), data)) { UseShellExecute = false });
        // Polls every 200 ms for at most 100 tries, about 20 seconds, until the port accepts
        // connections.
        for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(200);
    }
    /// <summary>
    /// Any failure to connect, including a refused connection, counts as not listening.
    /// </summary>
    static bool Listening() { try { using (new TcpClient("127.0.0.1", 14330)) return true; } catch { return false; } }
    public void Dispose()
    {
        if (proc == null) return;
        // Kills the server it started, waits up to five seconds for it to exit, then removes its
        // data directory and ignores a failed delete.
        if (!proc.HasExited) { proc.Kill(); proc.WaitForExit(5000); }
        try { Directory.Delete(data, true); } catch { }
    }
}

[CollectionDefinition("db")] public class DbCollection : ICollectionFixture<StandIn> { }

[Collection("db")]
public class DatabaseTests
{
    /// <summary>
    /// Ten hex characters of a new GUID, so serials and codes are unique per test and per run.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void InsertWithParametersThenIdentity_QueryIntoDataSet()
    {
        var sn = "SN" + U();
        // GetSingle returns the first value the batch produces, here the @@IDENTITY of the insert.
        // devType is sent as an untyped int parameter, while the other parameters carry explicit
        // SQL types.
        var id = Convert.ToInt32(DbHelperSQL.GetSingle("insert into Machines(machine_sn,MachineAlias,devType,Area,CNTTimes) values(@sn,@alias,@devType,@Area,@t);select @@IDENTITY",
            new SqlParameter("@sn", SqlDbType.VarChar, 50) { Value = sn }, new SqlParameter("@alias", "门禁一号"), new SqlParameter("@devType", 94),
            new SqlParameter("@Area", SqlDbType.VarChar, 50) { Value = "5" }, new SqlParameter("@t", SqlDbType.DateTime) { Value = new DateTime(2024, 5, 1, 8, 30, 0) }));
        Assert.True(id > 0);
        // The row is found although the table name is lower case, devType is compared with a
        // string, and the serial is lowered and padded with two spaces. So the server's
        // comparisons ignore case and trailing spaces.
        var t = DbHelperSQL.Query("select top 1 ID,machine_sn,MachineAlias,CNTTimes,EnableFk,CONVERT(VARCHAR(16),CNTTimes,120) AS t16 from dbo.machines where ID=" + id + " and devType='94' and machine_sn=@sn",
            new SqlParameter("@sn", sn.ToLower() + "  ")).Tables[0];
        Assert.Equal(1, t.Rows.Count);
        // "machinealias" reaches the MachineAlias column because DataTable column lookup ignores
        // case. EnableFk was not inserted, so its default reads as 0. Style 120 cut to 16
        // characters keeps the value only down to minutes.
        Assert.Equal("门禁一号", t.Rows[0]["machinealias"]);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), t.Rows[0]["CNTTimes"]);
        Assert.Equal("0", t.Rows[0]["EnableFk"].ToString());
        Assert.Equal("2024-05-01 08:30", t.Rows[0]["t16"]);
        // ExecuteSql returns the affected row count. The [main] prefix names the default database,
        // and the next query confirms that CNTTimes now lies within six hours of the server clock.
        Assert.Equal(1, DbHelperSQL.ExecuteSql("UPDATE [main].dbo.Machines SET CNTTimes=GETDATE() WHERE ID=@ID", new SqlParameter("@ID", id)));
        Assert.Equal(1, DbHelperSQL.Query("select ID from Machines where ID=@ID and DATEDIFF(HOUR,ISNULL(CNTTimes,'2020-01-01'),GETDATE())<=6", new SqlParameter("@ID", id)).Tables[0].Rows.Count);
    }

    [Fact]
    public void GetSingleAndExists()
    {
        var sn = "SN" + U();
        // The batch selects the new identity only when the serial is absent. On the repeat call no
        // result set comes back, so GetSingle gives null.
        const string add = "if not exists(select 8 from dbo.Machines_sn where machine_sn=@sn) begin INSERT INTO dbo.Machines_sn ( machine_sn )VALUES ( @sn );select @@IDENTITY end";
        Assert.NotNull(DbHelperSQL.GetSingle(add, new SqlParameter("@sn", sn)));
        Assert.Null(DbHelperSQL.GetSingle(add, new SqlParameter("@sn", sn)));
        // Exists reads the count and is true only when it is nonzero. The last line shows that a
        // query matching no rows makes GetSingle return null.
        Assert.True(DbHelperSQL.Exists("select count(1) from Machines_sn where machine_sn=@sn", new SqlParameter("@sn", sn)));
        Assert.False(DbHelperSQL.Exists("select count(1) from Machines_sn where machine_sn=@sn", new SqlParameter("@sn", "none" + sn)));
        Assert.Null(DbHelperSQL.GetSingle("select machine_sn from Machines_sn where machine_sn='none'"));
    }

    [Fact]
    public void ExecuteReaderTypedColumns()
    {
        var code = "P" + U();
        DbHelperSQL.ExecuteSql("INSERT INTO AllCategory(CategoryCode,CategoryName,GroupName,M1) VALUES(@c,N'停车场','ParkType','100')", new SqlParameter("@c", code));
        // Remark, Deleted and Rank were not inserted, so the reader sees their defaults: an empty
        // string, false and 0. The second Read is false because the unique code matches one row,
        // and the using closes the reader.
        using (var r = DbHelperSQL.ExecuteReader("select CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank from AllCategory where CategoryCode=@c", new SqlParameter("@c", code)))
        {
            Assert.True(r.Read());
            Assert.True(r.GetInt32(0) > 0);
            Assert.Equal(code, r.GetString(1));
            Assert.Equal("停车场", r.GetString(2));
            Assert.Equal("", r.GetString(4));
            Assert.False(r.GetBoolean(5));
            Assert.Equal(0, r.GetInt32(6));
            Assert.False(r.Read());
        }
    }

    [Fact]
    public void RuntimeColumnGuardRunsTwice()
    {
        // Two guarded schema changes run in one batch. Each IF checks syscolumns first, so running
        // the batch a second time changes nothing; the second guard goes through [main] and
        // matches the table name in lower case.
        const string sql = "IF NOT EXISTS (select * from syscolumns where id=(select id from sysobjects where name='MachineOperComm') and name='TimeID') ALTER TABLE MachineOperComm ADD TimeID int\n" +
            "if not exists (select * from [main].dbo.syscolumns where id=(select id from [main].dbo.sysobjects where name='machines') and name='MacYzfs') begin alter table [main].dbo.Machines add MacYzfs INT NOT NULL DEFAULT(-1) end";
        DbHelperSQL.ExecuteSqlLongTime(sql);
        DbHelperSQL.ExecuteSqlLongTime(sql);
        // A row inserted after the change gets -1 in MacYzfs from the NOT NULL default. The
        // unguarded ALTER then fails because TimeID already exists.
        var id = Convert.ToInt32(DbHelperSQL.GetSingle("insert into Machines(machine_sn) values('guard');select SCOPE_IDENTITY()"));
        Assert.Equal(-1, Convert.ToInt32(DbHelperSQL.GetSingle("select MacYzfs from Machines where ID=" + id)));
        Assert.Throws<SqlException>(() => DbHelperSQL.ExecuteSql("ALTER TABLE MachineOperComm ADD TimeID int"));
    }

    [Fact]
    public void SecondDatabaseByPrefix()
    {
        var sn = "T" + U();
        // A row written with the [tenant1] prefix lands only in that database: it is counted once
        // there and not at all in the default database. tenant1's view vv_machines reports
        // "tenant1" as db_name.
        Assert.Equal(1, DbHelperSQL.ExecuteSql("INSERT [tenant1].dbo.[Machines] ([machine_sn],[devType]) VALUES (@sn, 79)", new SqlParameter("@sn", sn)));
        Assert.Equal(1, Convert.ToInt32(DbHelperSQL.GetSingle("select count(1) from tenant1.dbo.Machines where machine_sn=@sn", new SqlParameter("@sn", sn))));
        Assert.Equal(0, Convert.ToInt32(DbHelperSQL.GetSingle("select count(1) from dbo.Machines where machine_sn=@sn", new SqlParameter("@sn", sn))));
        Assert.Equal("tenant1", DbHelperSQL.GetSingle("select top 1 [db_name] from [tenant1].dbo.vv_machines where machine_sn=@sn", new SqlParameter("@sn", sn)));
    }

    [Fact]
    public void ProceduresWithOutputParameters()
    {
        var card = U();
        // Meal period C001 spans the whole day, so DateTime.Now always falls inside it. The card
        // starts at YE 10 plus BZYE 2, which is 12 in all.
        DbHelperSQL.ExecuteSql("insert into cyCanCi(XH,CCName,BeginTime,EndTime) values('C001',N'全天','00:00','23:59');" +
            "insert into cyCard(empid,CardName,KH,State,YE,BZYE,CardLevel) values(7,@c,1,0,10,2,1)", new SqlParameter("@c", card));
        // Charges fee through P_CyBill and returns the @Result output, read through ps[7]. The
        // input value 100 is replaced by the procedure's code.
        Func<decimal, int> pay = fee =>
        {
            var ps = new[] { new SqlParameter("@CardName", SqlDbType.VarChar, 50) { Value = card }, new SqlParameter("@Fee", SqlDbType.Decimal) { Value = fee },
                new SqlParameter("@MacID", SqlDbType.VarChar, 50) { Value = "M1" }, new SqlParameter("@czyID", SqlDbType.Int) { Value = -1 },
                new SqlParameter("@type", SqlDbType.Int) { Value = 1 }, new SqlParameter("@jyrq", SqlDbType.DateTime) { Value = DateTime.Now },
                new SqlParameter("@macStream", SqlDbType.Int) { Value = 0 }, new SqlParameter("@Result", SqlDbType.Int) { Value = 100, Direction = ParameterDirection.Output },
                new SqlParameter("@bak", SqlDbType.VarChar) { Value = "后台验证模式" } };
            DbHelperSQL.RunProcedure("[main].dbo.P_CyBill", ps);
            return int.Parse(ps[7].Value.ToString());
        };
        // A fee of 100 exceeds 12 and is refused with code 1. A fee of 3.5 succeeds with 0 and
        // leaves 12 - 3.5 = 8.5. Exactly one type-6 bill exists, so the refused charge wrote no
        // bill.
        Assert.Equal(1, pay(100m));
        Assert.Equal(0, pay(3.5m));
        Assert.Equal(8.5m, Convert.ToDecimal(DbHelperSQL.GetSingle("select YE+BZYE from cyCard where CardName=@c", new SqlParameter("@c", card))));
        Assert.Equal(1, Convert.ToInt32(DbHelperSQL.GetSingle("select count(1) from cyBill where CardName=@c and type=6 and je=3.5", new SqlParameter("@c", card))));

        // The leave record for employee 77 covers @Now, so the procedure answers with the leave
        // text and sets @open to true.
        DbHelperSQL.ExecuteSql("insert into KqJiaQinList(EmpID,QjType,BeginTime,EndTime) values(77,N'事假','2024-01-01','2024-01-02 23:59')");
        var q = new[] { new SqlParameter("@EmpId", SqlDbType.Int, 4) { Value = 77 }, new SqlParameter("@ttsModContent", SqlDbType.VarChar, 500) { Direction = ParameterDirection.Output },
            new SqlParameter("@displayModContent", SqlDbType.VarChar, 500) { Direction = ParameterDirection.Output },
            new SqlParameter("@open", SqlDbType.Bit, 1) { Direction = ParameterDirection.Output }, new SqlParameter("@Now", SqlDbType.DateTime) { Value = new DateTime(2024, 1, 2, 9, 0, 0) } };
        int rows;
        // This overload also returns the affected row count through rows. The output values are
        // read from the array after the call.
        DbHelperSQL.RunProcedure("P_CallBackQJ", q, out rows);
        Assert.Equal("事假中", q[1].Value.ToString());
        Assert.True(bool.Parse(q[3].Value.ToString()));
    }

    [Fact]
    public void TransactionWithIdentity()
    {
        var plate = "P" + U();
        // Every insert uses RecID 9, and both copies are kept, so RecID is not unique in this
        // table.
        Func<string, CommandInfo> ins = p => new CommandInfo { CommandText = "insert into tb_iocar_minfee(RecID,plateNumber,EveryDay,minTotal) values(@RecID,@p,@d,@m)",
            Parameters = new[] { new SqlParameter("@RecID", 9), new SqlParameter("@p", p), new SqlParameter("@d", SqlDbType.VarChar, 10) { Value = "2024-05-01" }, new SqlParameter("@m", 2.5m) } };
        // A delete and two inserts run in one transaction. The plate's earlier rows are cleared
        // first, so exactly two rows remain.
        DbHelperSQL.ExecuteSqlTranWithIndentity(new List<CommandInfo> { new CommandInfo { CommandText = "delete from tb_iocar_minfee where plateNumber=@p; ", Parameters = new[] { new SqlParameter("@p", plate) } }, ins(plate), ins(plate) });
        Assert.Equal(2, DbHelperSQL.Query("select * from tb_iocar_minfee where plateNumber=@p and EveryDay=@d", new SqlParameter("@p", plate), new SqlParameter("@d", "2024-05-01")).Tables[0].Rows.Count);
        // The second transaction deletes the plate's rows and then fails on an unknown column. The
        // exception reaches the caller, and the count is still 2, so the delete was rolled back
        // with the failed insert.
        Assert.ThrowsAny<Exception>(() => DbHelperSQL.ExecuteSqlTranWithIndentity(new List<CommandInfo> { new CommandInfo { CommandText = "delete from tb_iocar_minfee where plateNumber=@p", Parameters = new[] { new SqlParameter("@p", plate) } },
            new CommandInfo { CommandText = "insert into tb_iocar_minfee(NoSuchColumn) values(1)", Parameters = new SqlParameter[0] } }));
        Assert.Equal(2, Convert.ToInt32(DbHelperSQL.GetSingle("select count(1) from tb_iocar_minfee where plateNumber=@p", new SqlParameter("@p", plate))));
    }
}
