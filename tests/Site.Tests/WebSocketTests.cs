/*
 * Drives the site's WebSocket terminal servers with websocket-sharp clients: the gate protocol on
 * 8443, MegVii on 8444 and Ralsatia on 8445. Tests insert their own Machines, EmpInfo and
 * MachineOperComm rows, then speak the protocol through a Terminal, whose inbox turns every frame
 * into a string so that Ask can pair a request with the next frame. Gate signs requests with Sign
 * and parses the replies. MegVii performs the challenge, login and first ping before a test uses
 * the terminal. State reads how far a queued command has got: the tests expect 100 while an answer
 * is awaited and 1 once it is handed over or answered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using WebSocketSharp;
using Xunit;
using static SiteHost;

// WebSocket terminals against the servers of the started site (SiteAndAttendance 2): the QR/gate
// terminal server Global starts on WSServicePort, the MegVii one on WSMegViiPort and the Ralsatia one that
// Ralsatia/Test.aspx starts (RalsatiaWSUrl). The terminal is a websocket-sharp client. Rows are "T16-...".
public class WebSocketTests
{
    static int seq;
    static string Id() => "T16-" + DateTime.Now.Ticks % 100000000 + "-" + ++seq;
    /// <summary>
    /// The result is "16" followed by up to six digits, and leading zeros are lost. Example:
    /// ticks/1000 + seq = 2034567 gives 34567, so the card is "1634567".
    /// </summary>
    static string Card() => "16" + (DateTime.Now.Ticks / 1000 + ++seq) % 1000000;

    static string Device()
    {
        string sn = Id();
        Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, Deleted) VALUES (@p0, @p0, 1, 101, '0', 0, 0)", sn);
        return sn;
    }

    static string Person(string card)
    {
        string k = Id();
        // One Id value serves as Gonghao, Kaoqinhao and Name, so the add-person request can be
        // checked against it for both id and person_name.
        Sql("INSERT INTO EmpInfo (DeptID, Gonghao, Kaoqinhao, Name, Status, cardnumber) VALUES (0, @p0, @p0, @p0, 1, @p1)", k, card);
        return k;
    }

    /// <summary>
    /// Queues one command by joining the device and person rows, then returns the highest ID for
    /// this serial, which is the new row as long as IDs grow. If either row is missing, nothing is
    /// inserted.
    /// </summary>
    static int Queue(string sn, string kqh, int cmd) => Convert.ToInt32(Sql(
        "INSERT INTO MachineOperComm (MachineID, machine_sn, EmpID, EmpName, kaoqinhao, CommandNum) SELECT m.ID, m.machine_sn, e.EmpId, e.Name, e.Kaoqinhao, @p2 " +
        "FROM Machines m, EmpInfo e WHERE m.machine_sn = @p0 AND e.Kaoqinhao = @p1; SELECT MAX(ID) FROM MachineOperComm WHERE machine_sn = @p0", sn, kqh, cmd));

    static int State(int comid) => Convert.ToInt32(Sql("SELECT OperSing FROM MachineOperComm WHERE ID = @p0", comid));

    static Dictionary<string, object> Json(string s) => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(s);

    /// <summary>A terminal: whatever the server sends, text or binary, lands in the inbox.</summary>
    class Terminal : IDisposable
    {
        /// <summary>
        /// Exposed so that tests can send raw frames and pings.
        /// </summary>
        public readonly WebSocket Ws;
        readonly BlockingCollection<string> inbox = new BlockingCollection<string>();
        public Terminal(string url)
        {
            Ws = new WebSocket(url);
            // Binary frames are decoded as UTF-8, so every answer, including MegVii pong frames,
            // can be compared as text.
            Ws.OnMessage += (s, e) => inbox.Add(e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data);
            Ws.Connect();
        }
        /// <summary>
        /// Waits at most 15 s, so a silent server fails the test instead of hanging it.
        /// </summary>
        public string Next() { Assert.True(inbox.TryTake(out string m, 15000), "no answer"); return m; }
        /// <summary>
        /// Returns the first frame that arrives, so the reply pairs with this text only while
        /// nothing else is waiting in the inbox.
        /// </summary>
        public string Ask(string text) { Ws.Send(text); return Next(); }
        public void Dispose() => Ws.Close();
    }

    // QR/gate terminal: the sign is AES(key of DeviceRequest.cs) of the ordinally sorted sn, cmd, timestamp, nonce
    static string Sign(string sn, string cmd, string ts, string nonce)
    {
        var a = new[] { sn, cmd, ts, nonce };
        // Ordinal order compares character codes: digits sort before capitals, and capitals before
        // lower case. So nonce "123456", timestamp "1765000000000", sn "T16-1-1" and cmd "ping"
        // produce "[123456, 1765000000000, T16-1-1, ping]".
        Array.Sort(a, StringComparer.Ordinal);
        using (var aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY!");
            // ECB with no IV is deterministic: the same four values always give the same sign,
            // which the open_door check relies on.
            aes.Mode = CipherMode.ECB;
            byte[] b = Encoding.UTF8.GetBytes(string.Format("[{0}, {1}, {2}, {3}]", a));
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(b, 0, b.Length));
        }
    }

    /// <summary>
    /// Sends a gate frame with a fixed timestamp and nonce. The sign defaults to the correct one
    /// and can be overridden to test refusals.
    /// </summary>
    static Dictionary<string, object> Gate(Terminal t, string cmd, string sn, string body = "{}", string sign = null) => Json(t.Ask(
        "{'cmd':'" + cmd + "','headers':{'req_id':'r16'},'openSecret':{'sn':'" + sn + "','timestamp':'1765000000000','nonce':'123456','sign':'" +
        (sign ?? Sign(sn, cmd, "1765000000000", "123456")) + "'},'body':" + body + "}"));

    /// <summary>
    /// Upper-case hex. The gate token must equal it, while the MegVii session id is compared with
    /// its lower-case form.
    /// </summary>
    static string Md5(string s) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));

    [Fact]
    public void GateTerminalRegistersSubscribesAndItsPingHandsOverAQueuedOpenDoor()
    {
        string sn = Device();
        // Command 201 for this terminal is already queued before it connects.
        int open = Queue(sn, Person(""), 201);
        using (var t = new Terminal("ws://127.0.0.1:8443/"))
        {
            var reg = Gate(t, "register", sn);
            Assert.Equal(0, reg["errcode"]);
            string token = (string)((Dictionary<string, object>)reg["body"])["token"];
            Assert.Equal(Md5(sn), token);
            Assert.Equal(0, Gate(t, "subscribe_group", sn, "{'token':'" + token + "'}")["errcode"]);

            // With a command pending, the ping is answered by the command itself, and the reply
            // echoes the request's req_id.
            var cmd = Gate(t, "ping", sn);
            Assert.Equal("open_door", cmd["cmd"]);
            Assert.Equal("r16", ((Dictionary<string, object>)cmd["headers"])["req_id"]);
            var secret = (Dictionary<string, object>)cmd["openSecret"];
            // The server signs with the same scheme over its own timestamp and nonce, so
            // recomputing the sign checks that both sides agree.
            Assert.Equal(Sign(sn, "open_door", (string)secret["timestamp"], (string)secret["nonce"]), secret["sign"]);
            Assert.Equal(1, State(open));
            // The queue is now empty, so the next ping gets a plain errcode 0 reply.
            Assert.Equal(0, Gate(t, "ping", sn)["errcode"]);
        }
    }

    [Fact]
    public void GateTerminalScanOpensForAKnownCardWithARecordAndRefusesAnUnknownOne()
    {
        string sn = Device(), card = Card(), kqh = Person(card);
        using (var t = new Terminal("ws://127.0.0.1:8443/"))
        {
            // The QR code is the person's card number.
            var ok = Gate(t, "scan_qrcode", sn, "{'qrcode':'" + card + "'}");
            Assert.Equal(0, ok["errcode"]);
            Assert.Equal("1", ((Dictionary<string, object>)ok["body"])["isOpenRelay"]);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM KqJLLS_temp WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh)));

            // A fresh Card() value belongs to nobody.
            var no = Gate(t, "scan_qrcode", sn, "{'qrcode':'" + Card() + "'}");
            Assert.Equal(600005, no["errcode"]);
            Assert.Equal("pass_err", no["errmsg"]);
            Assert.Equal("0", ((Dictionary<string, object>)no["body"])["isOpenRelay"]);
            Assert.Equal("二维码不存在", ((Dictionary<string, object>)no["body"])["displayModContent"]);
        }
    }

    [Fact]
    public void GateTerminalRefusesABadSignAnUnknownDeviceAndAWrongToken()
    {
        string sn = Device();
        using (var t = new Terminal("ws://127.0.0.1:8443/"))
        {
            // The sign covers nonce 654321, but the frame carries 123456, so the sign no longer
            // matches.
            var bad = Gate(t, "register", sn, sign: Sign(sn, "register", "1765000000000", "654321"));
            Assert.Equal(600004, bad["errcode"]);
            Assert.Equal("sign_err", bad["errmsg"]);
            Assert.Equal(600004, Gate(t, "ping", sn, sign: "x")["errcode"]);
            // A fresh Id has no Machines row.
            var unknown = Gate(t, "register", Id());
            Assert.Equal(600001, unknown["errcode"]);
            Assert.Equal("BUSINESS_NOT_REGISTERED", unknown["errmsg"]);
            // The token is the MD5 of a string other than the serial.
            var token = Gate(t, "subscribe_group", sn, "{'token':'" + Md5(sn + "x") + "'}");
            Assert.Equal(600002, token["errcode"]);
            Assert.Equal("token_err", token["errmsg"]);
        }
    }

    // MegVii terminal: frames are "<random>&<HTTP request or status line>\r\n<headers>\r\n\r\n<json>"
    static Terminal MegVii(string sn)
    {
        var t = new Terminal("ws://127.0.0.1:8444/api/websocket?sn=" + sn);
        // Frame id 7 is echoed in the reply.
        string random = t.Ask("7&POST /api/auth/login/challenge HTTP/1.1\r\nContent-Type: application/json\r\n\r\n{\"serial_no\":\"" + sn + "\"}");
        Assert.StartsWith("7&HTTP/1.1 200 OK", random);
        Assert.EndsWith("{\"random\":7}", random);
        string login = t.Ask("8&POST /api/auth/login HTTP/1.1\r\nContent-Type: application/json\r\n\r\n{\"serial_no\":\"" + sn + "\",\"password\":\"x\"}");
        // The session id is the lower-case MD5 of the serial.
        Assert.EndsWith("{\"status\":200,\"session_id\":\"" + Md5(sn).ToLower() + "\"}", login);
        t.Ws.Ping();
        Assert.Equal("\n\0\0\0", t.Next()); // the first ping only starts the clock
        return t;
    }

    [Fact]
    public void MegViiPingHandsAKnownTerminalItsPendingAddPersonWhoseAnswerMarksItAndAnUnknownOneAPong()
    {
        string sn = Device(), kqh = Person(Card());
        // Command 105 is the add-person request the heartbeat ping should deliver.
        int add = Queue(sn, kqh, 105);
        using (var t = MegVii(sn))
        using (var u = MegVii(Id()))
        {
            Thread.Sleep(11000); // a heartbeat needs more than 10 s since the last one
            t.Ws.Ping();
            string req = t.Next();
            // The frame id is the command's ID, which ties the terminal's answer sent below back
            // to that row.
            Assert.StartsWith(add + "&POST /api/persons/item HTTP/1.1\r\n", req);
            var person = Json(req.Substring(req.IndexOf("\r\n\r\n") + 4));
            Assert.Equal(kqh, person["id"]);
            Assert.Equal(kqh, person["person_name"]);
            // 100 marks the command as sent and waiting for the terminal's answer.
            Assert.Equal(100, State(add));

            t.Ws.Send(add + "&HTTP/1.1 201 Created\r\nContent-Type: application/json\r\n\r\n{\"msg\":\"Created\",\"code\":0,\"id\":1}");
            // The answer is handled after Send returns, so this polls up to 50 × 100 ms, about 5
            // s.
            for (int i = 0; i < 50 && State(add) != 1; i++) Thread.Sleep(100);
            Assert.Equal(1, State(add));

            // A terminal whose serial has no Machines row still gets a pong after the wait.
            u.Ws.Ping();
            Assert.Equal("\n\0\0\0", u.Next());
        }
    }

    [Fact]
    public void RalsatiaTestPageStartsItsServerOnTheConfiguredAddress()
    {
        // The page is requested only to start the server, and its status must be a success.
        new HttpClient().GetAsync(Site + "/Ralsatia/Test.aspx").Result.EnsureSuccessStatusCode();
        // Retries with a fresh client each time, for about 5 s, until one connection is alive.
        for (int i = 0; i < 50; i++)
        {
            using (var ws = new WebSocket("ws://127.0.0.1:8445/api"))
            {
                ws.Connect();
                if (ws.IsAlive) return;
            }
            Thread.Sleep(100);
        }
        Assert.Fail("no Ralsatia server");
    }
}
