/*
 * Runs the background work for terminal last-seen times and for the WO cloud sync inside the test
 * process. Each test runs in its own AppDomain through Isolated.Run and keys its rows by a
 * tick-based serial. The WO test follows the sync's own order: push the device, push the person
 * and face, queue commands, send them, open the door. It then checks what the cloud service
 * recorded against the database rows.
 */
using System;
using System.Net;
using Xunit;

using static BLL.Tests.Isolated;

namespace BLL.Tests
{
    /// <summary>The Global timers' work called in-process. The WO cloud is the stand-in of
    /// stubs/Clouds/WoCloud.cs (started by start.sh; its host name reaches it through App.config's defaultProxy).</summary>
    public class TorvoZaWoTests
    {
        /// <summary>The settings the WO work reads, and the cache's mode.</summary>
        static void Settings()
        {
            // Settings fails early if App.config gives no proxy for the WO host, because without
            // one the calls would never reach the local service.
            Assert.NotNull(DBUtility.DbHelperSQL.connectionString);
            Assert.NotNull(LogManage.listLog);
            Assert.NotNull(WebRequest.DefaultWebProxy.GetProxy(new Uri("http://wo-api.uni-ubi.com/")));
            // The mode is fixed at "1" here, whatever App.config says.
            LTP.Common.DataCache.SetCache("SiteAndAttendance", "1", DateTime.Now.AddHours(6), TimeSpan.Zero);
        }

        [Fact]
        public void MacTimeTimerWritesTheLastSeenTimeOfAFlaggedTerminal() => Isolated.Run(() =>
        {
            Settings();
            string sn = "T14-MT-" + DateTime.Now.Ticks;
            // Sql binds its extra arguments in order as @p0, @p1 and so on.
            Sql("INSERT INTO Machines (machine_sn, Deleted) VALUES (@p0, 0)", sn);
            // The flag set by AddMacTime is what makes UpdateConTime write CNTTimes for this
            // terminal.
            MacTime.AddMacTime(new Model.LTPCache { machine_sn = sn });
            MacTime.UpdateConTime();
            Assert.NotEqual(DBNull.Value, Sql("SELECT CNTTimes FROM Machines WHERE machine_sn = @p0", sn));
        });

        [Fact]
        public void WoSyncPushesADeviceAndAPersonWithItsFaceThenAuthorisesThePersonAndOpensTheDoor() => Isolated.Run(() =>
        {
            Settings();
            string sn = "T14-WO-" + DateTime.Now.Ticks;
            // The department id is taken from the ticks and its name is the serial, so the EmpInfo
            // insert can find it by name.
            Sql("INSERT INTO DeptInfo (DeptID, DeptName, ParentID, Deleted) VALUES (@p0, @p1, 0, 0)", (int)(DateTime.Now.Ticks % 100000000), sn);
            Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, InSchool, Deleted) VALUES (@p0, @p0, '1', 110, '0', 0, 0, 0)", sn);
            // Name and identity number are the serial plus "N" and "I", which the assertions use
            // to recognise them in the cloud service's record.
            Sql("INSERT INTO EmpInfo (DeptID, Kaoqinhao, Name, Status, Shenfenzheng) SELECT DeptID, @p0, @p0 + 'N', 1, @p0 + 'I' FROM DeptInfo WHERE DeptName = @p0", sn);
            // The face bytes are attached through RsEmpPhoto to the employee just inserted.
            Sql("INSERT INTO RsEmpPhoto (EmpID, ByteData) SELECT EmpId, @p1 FROM EmpInfo WHERE Kaoqinhao = @p0", sn, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            DAL.cache.IniSql("", "2"); // the columns the site adds when it first lists its terminals
            var wo = new WO.WOBLL("T14-KEY", "T14-SECRET", "T14-APP", "", "2");
            // The constructor has already fetched a token from the cloud service.
            Assert.NotEqual("", wo.token);
            wo.PushDevicAdd();
            // Pushing the person stores its cloud guid in EmpInfo.UP_GuID_WO, which is read next.
            wo.PushEmpAdd();
            string guid = Sql("SELECT UP_GuID_WO FROM EmpInfo WHERE Kaoqinhao = @p0", sn).ToString();
            // Three commands (105, 201 and 133) for this terminal and person, all still pending
            // with OperSing 0.
            foreach (int c in new[] { 105, 201, 133 })
                Sql("INSERT INTO MachineOperComm (MachineID, machine_sn, EmpID, EmpName, kaoqinhao, CommandNum, OperSing) SELECT m.ID, m.machine_sn, e.EmpId, e.Name, e.Kaoqinhao, @p1, 0 FROM Machines m, EmpInfo e WHERE m.machine_sn = @p0 AND e.Kaoqinhao = @p0", sn, c);
            // The pending commands are collected and sent, and all three end up with OperSing 1.
            wo.SendMacCommand(wo.GetAllCommand(new Model.LTPCache { machine_sn = sn, devType = 110 }));
            wo.GetOpenDoor();

            // The local service lists every request it has received, as text.
            string held = new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:18080/stub/wo");
            Assert.Contains("{\"deviceKey\":\"" + sn + "\",\"name\":\"" + sn + "\",\"tag\":\"" + sn + "\",\"recType\":1,\"state\":1,\"persons\":[\"" + guid + "\"]}", held);
            Assert.Contains("{\"guid\":\"" + guid + "\",\"name\":\"" + sn + "N\",\"cardNo\":\"\",\"idCardNo\":\"" + sn + "I\",\"phone\":\"\",\"tag\":\"" + sn + "\",\"faces\":[{\"guid\":", held);
            // The open-door request shows its JSON with escaped quotes.
            Assert.Contains(sn + " interactive {\\u0022type\\u0022:1}", held);
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT COUNT(*) FROM MachineOperComm WHERE machine_sn = @p0 AND OperSing = 1", sn)));
            // the device's person list (133): the person's attendance and ID numbers
            Assert.Equal(sn + "|" + sn + "I|" + sn + "N", Sql("SELECT Kaoqinhao + '|' + IdCard + '|' + MacEmpName FROM MachineEmp WHERE machine_sn = @p0", sn));
        });
    }
}
