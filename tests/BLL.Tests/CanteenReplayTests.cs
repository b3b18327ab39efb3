/*
 * Replays offline canteen bills: the test parks two records for a fresh terminal the way the
 * heartbeat does, runs cyBill.DoTask once, and checks that the funded card is charged while the
 * empty one is refused. The AppDomain is set up in a fixed order: the mode goes into the cache,
 * IniSql adds the extra canteen columns, the shared reference rows are made sure of, and then the
 * bills are parked.
 */
using System;
using System.Data.SqlClient;
using Xunit;

namespace BLL.Tests
{
    /// <summary>The canteen bill replay (Global timer B4) run in-process on the test database, in an AppDomain of its own
    /// (Isolated.Run).</summary>
    public class CanteenReplayTests
    {
        static object Sql(string sql, string v) => DBUtility.DbHelperSQL.GetSingle(sql, new SqlParameter("@v", v));

        [Fact]
        public void DoTaskBooksABillParkedTodayAndRefusesOneBeyondTheBalance()
        {
            Isolated.Run(ReplayBody);
        }

        static void ReplayBody()
        {
            Assert.NotNull(DBUtility.DbHelperSQL.connectionString);
            Assert.NotNull(LogManage.listLog);
            Assert.False(DBUtility.Util.FaceCyRealWrite);
            // The mode has to be in the cache before IniSql or DoTask reads it.
            LTP.Common.DataCache.SetCache("SiteAndAttendance", System.Configuration.ConfigurationManager.AppSettings["SiteAndAttendance"], DateTime.Now.AddHours(6), TimeSpan.Zero);
            DAL.cache.IniSql("", "2");   // the canteen columns the site adds outside mode 1 (cyBill_Mac.doFlag, recJson ...)
            // Serial, attendance number and card name all come from the current ticks so they are
            // new on each run; the card name is the last ten characters of kqh.
            string sn = "T10-R" + DateTime.Now.Ticks, kqh = "T10R" + DateTime.Now.Ticks % 100000000, card = kqh.Substring(kqh.Length - 10);
            // Noon today in local time as Unix seconds, matching the start_time written into the
            // parked record's JSON.
            long noon = (long)(DateTime.Today.AddHours(12).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // The IF NOT EXISTS guards let the meal period and card class be reused across runs,
            // while the terminal row is new each time.
            Sql(@"IF NOT EXISTS (SELECT 1 FROM cyCanCi WHERE XH='C002') INSERT INTO cyCanCi (XH, CCName, BeginTime, EndTime) VALUES ('C002', N'午餐', '11:00', '13:30')
IF NOT EXISTS (SELECT 1 FROM cyCardClass WHERE ClassNO='7') INSERT INTO cyCardClass (ClassNO, ClassName, zk, dje2) VALUES ('7', N'T10职工', 10, 5)
INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, InSchool, Deleted) VALUES (@v, @v, '1', 200, '11', 0, 0, 0)", sn);
            Action<string, string, int, string> park = (k, c, ye, trade) =>
            {
                int emp = Convert.ToInt32(Sql("INSERT INTO EmpInfo (Kaoqinhao, Name, Status, FK) VALUES (@v, N'T10员工', 1, 0) SELECT SCOPE_IDENTITY()", k));
                // YE is the card balance: 8 for the first card and 0 for the second, against a
                // bill of 5 each.
                Sql("INSERT INTO cyCard (empid, CardName, KH, State, YE, BZYE, CardLevel) VALUES (" + emp + ", @v, 1, 0, " + ye + ", 0, 7)", c);
                // as the heartbeat parks an offline record (BLL.WelleTra.cyBill.onlineCard2)
                new DAL.WelleTra.cyBill("main").AddCyBill_Mac(k, 5m, 500, sn, 0, 7, DateTime.Today.AddHours(12), false, trade, -1, "待写入",
                    "{\"emp_id\":\"" + k + "\",\"consume_money\":500,\"start_time\":" + noon + ",\"id\":7,\"order_type\":0,\"out_trade_id\":\"" + trade + "\",\"result_code\":\"1\"}");
            };
            park(kqh, card, 8, sn);
            park(kqh + "z", "z" + card.Substring(1), 0, sn + "z");   // a card with nothing on it

            // A single DoTask pass handles both parked records.
            BLL.WelleTra.cyBill.DoTask();

            Func<string, object> done = trade => Sql("SELECT CONVERT(varchar(5), doFlag) + ' ' + doMsg FROM cyBill_Mac WHERE out_trade_id=@v", trade);
            // 8 − 5 leaves 3 on the card, the record is marked done with doFlag 0, and a cyBill
            // row of type 6 is written.
            Assert.Equal("0 写入成功", done(sn));
            Assert.Equal(3m, Convert.ToDecimal(Sql("SELECT YE FROM cyCard WHERE CardName=@v", card)));
            Assert.Equal("离线消费", Sql("SELECT bak FROM cyBill WHERE type=6 AND CardName=@v", card));
            // The empty card's record is marked with doFlag 1 for insufficient balance, and no
            // cyBill row is written for it.
            Assert.Equal("1 余额不足", done(sn + "z"));
            Assert.Null(Sql("SELECT bak FROM cyBill WHERE CardName=@v", "z" + card.Substring(1)));
        }
    }
}
