/*
 * Drives the WebSocket terminal protocols in-process. Ralsatia messages go straight into
 * DevRequest.DevHeart as JSON strings, in the order a device sends them: register, heartbeat,
 * command answer and uploads. The Fleck server is started and reached with two real sockets. Each
 * test uses a tick-based serial and runs in its own AppDomain.
 */
using System;
using Xunit;

using static BLL.Tests.Isolated;

namespace BLL.Tests
{
    /// <summary>The Ralsatia terminal channel, whose IIS handler Ralsatia/Message.ashx Mono cannot host, run
    /// through its message handling DevRequest.DevHeart; and the Fleck server, which nothing in the site starts.</summary>
    public class WebSocketTerminalTests
    {
        /// <summary>
        /// The tests write JSON with single quotes; these become double quotes before DevHeart sees
        /// the message, and DevHeart's reply comes back through ret.
        /// </summary>
        static string Heart(string json)
        {
            string ret = "";
            Ralsatia.DevRequest.DevHeart(json.Replace('\'', '"'), ref ret);
            return ret;
        }

        [Fact]
        public void RalsatiaRegisterHeartbeatCommandAnswerAndUpload() => Isolated.Run(() =>
        {
            string sn = "T16-R-" + DateTime.Now.Ticks % 1000000000, kqh = sn + "-P";
            DAL.cache.IniSql("", "2"); // the columns the site adds when it first lists its terminals (KqJLLS_temp.temperature ...)
            // CNTTimes is set to now at insert.
            Sql("INSERT INTO Machines (machine_sn, Area, devType, inout, InSchool, Deleted, CNTTimes) VALUES (@p0, 1, 103, 0, 0, 0, getdate())", sn);
            Sql("INSERT INTO EmpInfo (DeptID, Kaoqinhao, Name, Status) VALUES (0, @p0, @p0, 1)", kqh);
            // Queues command 114 for the terminal and person, and returns its ID, which the device
            // must answer with as req_id.
            int reboot = Convert.ToInt32(Sql("INSERT INTO MachineOperComm (MachineID, machine_sn, EmpID, kaoqinhao, CommandNum) SELECT m.ID, m.machine_sn, e.EmpId, e.Kaoqinhao, 114 " +
                "FROM Machines m, EmpInfo e WHERE m.machine_sn = @p0 AND e.Kaoqinhao = @p1; SELECT MAX(ID) FROM MachineOperComm", sn, kqh));
            Assert.Contains("Success", Heart("{'method':'heartBeat','req_id':9,'params':{'DeviceId':'" + sn + "-X'}}")); // an unknown device gets the bare ack

            Assert.Contains("'result':0,'errMsg':'Success'".Replace('\'', '"'), Heart("{'method':'registerDevice','req_id':1,'params':{'DeviceId':'" + sn + "','ProdType':'P','ProdName':'N','DeviceVersion':'V','DeviceVerDate':'2024-01-02'}}"));
            // The edition is ProdType.ProdName.DeviceVersion followed by the version date with its
            // dashes removed.
            Assert.Equal("P.N.V.20240102", Sql("SELECT edition FROM Machines WHERE machine_sn = @p0", sn));

            // A heartbeat from a known device with a pending command gets that command back, with
            // the command's ID as req_id and a delay of 10.
            Assert.Equal("{'req_id':" + reboot + ",'method':'pushRebootDevice','params':{'Delay':10}}", Heart("{'method':'heartBeat','req_id':2,'params':{'DeviceId':'" + sn + "'}}").Replace('"', '\''));
            // The device's answer to the command gets an empty reply and sets the command's
            // OperSing to 1.
            Assert.Equal("", Heart("{'method':'pushRebootDevice','req_id':" + reboot + ",'result':0,'errMsg':'','params':{'DeviceId':'" + sn + "'}}"));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT OperSing FROM MachineOperComm WHERE ID = @p0", reboot)));

            long t = DBUtility.Util.GetTimeStamp(DateTime.Now);
            // RecordTime is the Unix timestamp of now; the second upload uses a time two minutes
            // later, so the records differ.
            Assert.Contains("Success", Heart("{'method':'uploadRecords','req_id':3,'params':{'DeviceId':'" + sn + "','Records':[{'PersonID':'" + kqh + "','PersonName':'x','RecordTime':" + t + ",'RecordPicture':''}]}}"));
            // a message cut inside the last picture is closed by DevHeart and still recorded
            Heart("{'method':'uploadRecords','req_id':4,'params':{'DeviceId':'" + sn + "','Records':[{'PersonID':'" + kqh + "','PersonName':'x','RecordTime':" + (t + 120) + ",'RecordPicture':'");
            // Both uploads, including the one cut short, land in KqJLLS_temp.
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM KqJLLS_temp WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh)));
        });

        [Fact]
        public void FleckServerAnswersARegisterToEveryOpenSocket() => Isolated.Run(() =>
        {
            string sn = "T16-F-" + DateTime.Now.Ticks % 1000000000;
            Sql("INSERT INTO Machines (machine_sn, Area, devType, inout, InSchool, Deleted) VALUES (@p0, 1, 103, 0, 0, 0)", sn);
            // StartListening opens the server on the port that the two clients connect to.
            Alvotix.WSFleckService.StartListening();
            var got = new System.Collections.Concurrent.BlockingCollection<string>();
            using (var a = new WebSocketSharp.WebSocket("ws://127.0.0.1:8440/"))
            using (var b = new WebSocketSharp.WebSocket("ws://127.0.0.1:8440/"))
            {
                // Only b listens for messages, so the reply to a's register can be received only
                // if the server sends it to every open socket.
                b.OnMessage += (o, e) => got.Add(e.Data);
                a.Connect();
                b.Connect();
                // openSecret is built from the serial and the command name, so the server can tell
                // which terminal is registering.
                a.Send(Newtonsoft.Json.JsonConvert.SerializeObject(new { cmd = "register", headers = new { req_id = "f1" }, openSecret = Alvotix.Uti.getOpenSecret(sn, "register") }));
                // Waits up to ten seconds for the reply.
                Assert.True(got.TryTake(out string reply, 10000));
                // The reply echoes req_id and carries YFEncode of the serial as the token.
                Assert.Equal("{'headers':{'req_id':'f1'},'body':{'token':'" + DBUtility.Util.YFEncode(sn) + "'},'errcode':0,'errmsg':'ok'}", reply.Replace('"', '\''));
            }
        });
    }
}
