/*
 * Drives the canteen endpoints of the running site over HTTP and checks both the replies and the
 * rows they leave in the database. Setup goes straight to the database through Sql. The static
 * RuleId initializer seeds shared rows and a new fee rule, and Device and Person then create a
 * terminal on that rule and a card holder for each test. Face posts recognition events to the
 * velvaRo handlers, while Heartbeat and Real speak the POS protocol; Signed checks POS replies for
 * an MD5 sign keyed by the rule's admin password. Times are built from today's local clock, so
 * each charge lands inside or outside a meal as the test intends.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static SiteHost;

// Canteen jobs against the started site in SiteAndAttendance mode 2: face charges (callBackCy,
// callBackCyHQ), the POS protocol (request/*). Each test gets devices and people of its own ("T10-...");
// meal periods C001 06:00-09:00, C002 11:00-13:30, C003 17:00-19:00, C004 20:00-22:00; class 7 pays 5.00.
public class CanteenTests
{
    /// <summary>
    /// Stored as the fee rule's admin_pwd, and used by Signed as the signing key.
    /// </summary>
    const string Pwd = "T10pwd";
    /// <summary>
    /// Appended to every serial and attendance number, so two made within one clock tick still
    /// differ.
    /// </summary>
    static int seq;
    /// <summary>
    /// Runs once, when the class is first used. The IF NOT EXISTS guards make the meal, class,
    /// parameter and canteen rows idempotent across runs, but each run inserts a new fee rule for
    /// classes 6, 7 and 8 with Pwd as its password. SCOPE_IDENTITY is the batch's only result set,
    /// so ExecuteScalar returns the new rule's id.
    /// </summary>
    static readonly int RuleId = Convert.ToInt32(Sql(@"
IF NOT EXISTS (SELECT 1 FROM cyCanCi WHERE XH='C001') INSERT INTO cyCanCi (XH, CCName, BeginTime, EndTime) VALUES ('C001', N'早餐', '06:00', '09:00')
IF NOT EXISTS (SELECT 1 FROM cyCanCi WHERE XH='C002') INSERT INTO cyCanCi (XH, CCName, BeginTime, EndTime) VALUES ('C002', N'午餐', '11:00', '13:30')
IF NOT EXISTS (SELECT 1 FROM cyCanCi WHERE XH='C003') INSERT INTO cyCanCi (XH, CCName, BeginTime, EndTime) VALUES ('C003', N'晚餐', '17:00', '19:00')
IF NOT EXISTS (SELECT 1 FROM cyCanCi WHERE XH='C004') INSERT INTO cyCanCi (XH, CCName, BeginTime, EndTime) VALUES ('C004', N'夜宵', '20:00', '22:00')
IF NOT EXISTS (SELECT 1 FROM cyCardClass WHERE ClassNO='7') INSERT INTO cyCardClass (ClassNO, ClassName, zk, dje1, dje2, dje3, dje4) VALUES ('7', N'T10职工', 10, 5, 5, 5, 5)
IF NOT EXISTS (SELECT 1 FROM cyCardClass WHERE ClassNO='8') INSERT INTO cyCardClass (ClassNO, ClassName, zk, dje2, wbyxjc, wbdkje2, CCCSLimit2) VALUES ('8', N'T10散客', 10, 5, 1, 1, 1)
IF NOT EXISTS (SELECT 1 FROM cyCardClass WHERE ClassNO='6') INSERT INTO cyCardClass (ClassNO, ClassName, zk, dje2, dje2Gs) VALUES ('6', N'T10公式', 10, 5, N'[如果]([消费次数][大于]1){8}[否则]{5}')
IF NOT EXISTS (SELECT 1 FROM SysParam WHERE SysType=0 AND ParaName='WebCustom') INSERT INTO SysParam (SysType, ParaName, ParaValue) VALUES (0, 'WebCustom', '')
IF NOT EXISTS (SELECT 1 FROM cyQiYu WHERE QyNO='T10Q') INSERT INTO cyQiYu (QyNO, JgNO, QyName) VALUES ('T10Q', 'T10J', N'T10区域')
IF NOT EXISTS (SELECT 1 FROM cyJG WHERE Jgbh='T10J') INSERT INTO cyJG (Jgbh, JgName) VALUES ('T10J', N'T10食堂')
INSERT INTO cyFaceFeeRule (Name, title, admin_pwd, groups, restart_time, disp_holding, repeat_face_time, free_card, qrcode_passtime, consume_type, fix_money,
  per_maxconsume, CCLimit1, CCLimit2, CCLimit3, CCLimit4, CCDE1, CCDE2, CCDE3, CCDE4, CCXFTye1, CCXFTye2, CCXFTye3, CCXFTye4, cosine_default,
  off_line_consum_enable, face_pay_enable, cloud_card_enable, card_enable, wx_enable, zfb_enable, restart_type, live_test, qrcode_switch, pot_test, qr_code_pass,
  enable_consume_password, realtime_to_offline_out_time, consume_communication_out_time, sys_dormancy_time, depth_perception)
VALUES ('T10', 'T10', @v, '6,7,8', '03:00', 3, 5, 0, 0, 0, 0, 100, 1, 1, 1, 1, 5, 5, 5, 5, 0, 0, 0, 0, 0.8, 1, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 3, 3, 0, 0)
SELECT SCOPE_IDENTITY()", Pwd));

    static object Sql(string sql, object v = null)
    {
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            cmd.Parameters.AddWithValue("@v", v ?? DBNull.Value);
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// Blocks on the request and returns the body whatever the status code, so an empty body is a
    /// real answer the tests can assert on.
    /// </summary>
    static string Post(string path, string body) =>
        Http.PostAsync(Site + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Lowercase hex of the MD5 hash over the UTF-8 bytes, the form the site uses in sign.
    /// </summary>
    static string Md5(string s) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

    /// <summary>
    /// Unix milliseconds of today's local hour and minute; for example, Ms(12, 0) is today's local
    /// noon. POS calls divide the result by 1000 to get seconds.
    /// </summary>
    static long Ms(int hour, int minute) => (long)(DateTime.Today.AddHours(hour).AddMinutes(minute).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

    /// <summary>A canteen terminal (devType 200) of its own, on the test's fee rule; returns its serial.</summary>
    static string Device(string use = "11", string qy = "T10Q")
    {
        // The serial is T10-, the ticks, a dash and seq. Through @v the same serial fills
        // DeviceNO, bak, machine_sn and MachineAlias, while use, RuleId and the canteen code are
        // formatted into the SQL. JH is the current maximum plus one.
        string sn = "T10-" + DateTime.Now.Ticks + "-" + ++seq;
        // the canteen row first: a terminal listing that runs in between (another test's unknown device reloads it) then
        // finds the terminal with its canteen, not without one for the five minutes its cyDEVICE lookup is cached
        Sql(string.Format(@"INSERT INTO cyDEVICE (JH, MacID, DeviceNO, PZNO, bak) SELECT ISNULL(MAX(JH), 0) + 1, 1, @v, '{2}', @v FROM cyDEVICE
INSERT INTO Machines (machine_sn, MachineAlias, devType, devTypeUse, inout, Deleted, PZNO, FeeRuleID) VALUES (@v, @v, 200, '{0}', 0, 0, '{2}', {1})", use, RuleId, qy), sn);
        return sn;
    }

    /// <summary>A person with an issued card of class 7 (or another) holding ye; returns (EmpId, Kaoqinhao, CardName).</summary>
    static (int id, string kqh, string card) Person(decimal ye, int level = 7)
    {
        // kqh is T10 followed by the ticks modulo one billion and then seq. The card name is the
        // last ten characters of kqh, and KH is the new EmpId. BZYE starts at 0, so Balance equals
        // ye at first.
        string kqh = "T10" + (DateTime.Now.Ticks % 1000000000) + ++seq;
        int id = Convert.ToInt32(Sql("INSERT INTO EmpInfo (Kaoqinhao, Gonghao, Name, Status, FK, DeptID) VALUES (@v, @v, N'T10员工', 1, 0, 1) SELECT SCOPE_IDENTITY()", kqh));
        string card = kqh.Substring(kqh.Length - 10);
        Sql(string.Format("INSERT INTO cyCard (empid, CardName, KH, State, YE, BZYE, CardLevel) VALUES ({0}, @v, {0}, 0, {1}, 0, {2})", id, ye, level), card);
        return (id, kqh, card);
    }

    /// <summary>
    /// Balance counts both purses, YE plus BZYE.
    /// </summary>
    static decimal Balance(string card) => Convert.ToDecimal(Sql("SELECT YE + BZYE FROM cyCard WHERE CardName=@v", card));

    /// <summary>
    /// deviceKey goes in both the query string and the body. personId carries the attendance
    /// number, and time carries local milliseconds as a string.
    /// </summary>
    static string Face(string handler, string sn, string kqh, long time) => Post("/velvaRo/" + handler + ".ashx?deviceKey=" + sn,
        "{\"deviceKey\":\"" + sn + "\",\"time\":\"" + time + "\",\"ip\":\"127.0.0.1\",\"event\":{\"eventType\":5,\"personId\":\"" + kqh + "\",\"result\":1}}");

    [Fact]
    public void FaceChargeBooksWithinBalanceAndIsRefusedBeyondItOrOutsideAMeal()
    {
        string sn = Device();
        var p = Person(8m);
        // At noon, which falls in C002, class 7 pays 5: 8 - 5 leaves 3, and there is one type-6
        // bill of 5.
        Assert.Contains("\"ttsModContent\":\"消费登记成功！\",\"displayModContent\":\"T10员工,消费登记成功！\",\"isOpenRelay\":1", Face("callBackCy", sn, p.kqh, Ms(12, 0)));
        Assert.Equal(3m, Balance(p.card));
        Assert.Equal(5m, Convert.ToDecimal(Sql("SELECT SUM(je) FROM cyBill WHERE type=6 AND CardName=@v", p.card)));
        // P_CyBill code 1; the handler's own period check comes before the procedure
        Assert.Contains("\"ttsModContent\":\"余额不足\",\"displayModContent\":\"T10员工,余额不足\",\"isOpenRelay\":0", Face("callBackCy", sn, p.kqh, Ms(12, 10)));
        // 15:00 lies between C002's end at 13:30 and C003's start at 17:00, so no meal applies.
        // Neither refusal changes the balance.
        Assert.Contains("\"ttsModContent\":\"无有效餐次！\"", Face("callBackCy", sn, p.kqh, Ms(15, 0)));
        Assert.Equal(3m, Balance(p.card));
    }

    [Fact]
    public void RemoteFaceChargeIsBookedOnTheCanteenServer()
    {
        string sn = Device();
        var p = Person(0m);
        // The local card holds 0, so this handler charges against the balance set on the canteen
        // server at port 18080. That server's bill list must show a single 0.1 charge for this
        // person and device; 0.15 - 0.1 leaves too little for the second charge. This handler
        // answers isOpenRelay with true or false, where callBackCy uses 1 or 0.
        Http.PostAsync("http://127.0.0.1:18080/stub/cyserver/balance", new StringContent("{\"EmpID\":" + p.id + ",\"Balance\":0.15}", Encoding.UTF8, "application/json")).Wait();
        Assert.Contains("\"ttsModContent\":\"T10员工消费成功\",\"displayModContent\":\"T10员工消费成功\",\"isOpenRelay\":true", Face("callBackCyHQ", sn, p.kqh, Ms(12, 0)));
        Assert.Contains("\"ttsModContent\":\"余额不足\",\"displayModContent\":\"余额不足\",\"isOpenRelay\":false", Face("callBackCyHQ", sn, p.kqh, Ms(12, 1)));
        string bills = Http.GetStringAsync("http://127.0.0.1:18080/stub/cyserver/bills").Result;
        Assert.Single(Regex.Matches(bills, "\"EmpID\":" + p.id + ",[^}]*\"Fee\":0.1,\"MacID\":\"" + sn + "\""));
    }

    /// <summary>
    /// records, when given, is a ready-made JSON member that starts with a comma.
    /// </summary>
    static string Heartbeat(string sn, string records = "") =>
        Post("/request/heartbeat", "{\"serialno\":\"" + sn + "\",\"transaction_id\":\"t10\",\"version\":\"1.0\",\"wallet_consume_mode\":\"0\"" + records + "}");

    /// <summary>The POS checks sign = md5(time + noncestr + admin_pwd), over the reply's own values unless given.</summary>
    static void Signed(string reply, string time = null, string nonce = null)
    {
        // When no time or nonce is given, both are read back from the reply, so the check covers
        // only whether sign agrees with them.
        time = time ?? Regex.Match(reply, "\"time\":(\\d+)").Groups[1].Value;
        nonce = nonce ?? Regex.Match(reply, "\"noncestr\":\"(\\w+)\"").Groups[1].Value;
        Assert.Contains("\"sign\":\"" + Md5(time + nonce + Pwd) + "\"", reply);
    }

    [Fact]
    public void PlainHeartbeatIsSignedWithTheRulePassword()
    {
        string r = Heartbeat(Device());
        Assert.Contains("\"api\":\"heartbeat\",\"records\":[],\"interval\":10000,\"result_code\":\"0\"", r);
        Signed(r);
        // An unknown serial gets an empty body.
        Assert.Equal("", Heartbeat("T10-NOSUCH"));
    }

    /// <summary>
    /// Each row gives the queued CommandNum, the api the heartbeat must deliver, the route the
    /// acknowledgement goes to, the device's result_code, and the OperSing and remark that must be
    /// stored. For addperson, codes 0 and 400 both count as success. Code 402 sent to
    /// getparameters, and delperson code 1, both settle as -100 with a message.
    /// </summary>
    [Theory]
    [InlineData(300, "parameters", "parameters", 0, 1, "执行成功")]
    [InlineData(105, "addperson", "addperson", 400, 1, "执行成功")]
    [InlineData(105, "addperson", "getparameters", 402, -100, "[402]:没有检测到人脸")]
    [InlineData(106, "delperson", "delperson", 0, 1, "执行成功")]
    [InlineData(106, "delperson", "delperson", 1, -100, "执行失败，错误码:1")]
    public void HeartbeatDeliversAPendingCommandAndTheAcknowledgementSettlesIt(int command, string api, string ack, int code, int operSing, string remark)
    {
        string sn = Device();
        var p = Person(8m);
        // Queues a command for this device and person. The new cyMacEmp ID becomes the
        // transaction_id the heartbeat must echo.
        string id = Sql(string.Format("INSERT INTO cyMacEmp (MachineID, EmpID, EmpName, CommandNum, machine_sn, kaoqinhao) SELECT ID, {0}, N'T10员工', {1}, machine_sn, '{2}' FROM Machines WHERE machine_sn=@v SELECT SCOPE_IDENTITY()", p.id, command, p.kqh), sn).ToString();
        string r = Heartbeat(sn);
        Assert.Contains("\"api\":\"" + api + "\"", r);
        Assert.Contains("\"transaction_id\":\"" + id + "\"", r);
        Signed(r);
        // The acknowledgement gets an empty reply; its result shows only in the row's OperSing and
        // remark.
        Assert.Equal("", Post("/request/" + ack, "{\"serialno\":\"" + sn + "\",\"transaction_id\":\"" + id + "\",\"whitelist\":[{\"emp_id\":\"" + p.kqh + "\",\"result_code\":" + code + "}]}"));
        Assert.Equal(operSing + " " + remark, Sql("SELECT CONVERT(varchar(10), OperSing) + ' ' + remark FROM cyMacEmp WHERE ID=" + id));
    }

    [Fact]
    public void HeartbeatBooksAnOnlineRecordAndParksAnOfflineOne()
    {
        string sn = Device();
        var p = Person(8m);
        // consume_money is in cents, so 500 is 5.00. start_time is in seconds at 12:0n, and
        // out_trade_id is the serial followed by n. result_code 0 gives the online record, and 1
        // the one that is parked.
        Func<int, string, string> rec = (n, code) => "{\"id\":" + n + ",\"emp_id\":\"" + p.kqh + "\",\"consume_money\":500,\"start_time\":" + Ms(12, n) / 1000
            + ",\"order_type\":0,\"out_trade_id\":\"" + sn + n + "\",\"result_code\":\"" + code + "\"}";
        string r = Heartbeat(sn, ",\"records\":[" + rec(1, "0") + "," + rec(2, "1") + "]");
        // Both ids are acknowledged. Only record 1 is charged (8 - 5 = 3, with bak 在线消费). Record 2
        // waits in cyBill_Mac with its JSON, doFlag -1 and doMsg 待写入.
        Assert.Contains("\"records\":[{\"id\":1},{\"id\":2}]", r);
        Signed(r);
        Assert.Equal(3m, Balance(p.card));
        Assert.Equal("在线消费", Sql("SELECT bak FROM cyBill WHERE type=6 AND CardName=@v", p.card));
        Assert.Equal("-1 待写入", Sql("SELECT CONVERT(varchar(5), doFlag) + ' ' + doMsg FROM cyBill_Mac WHERE ISNULL(recJson, '') <> '' AND out_trade_id=@v", sn + 2));
    }

    /// <summary>
    /// time is in Unix seconds. trade_id is the serial followed by time, so two calls with the same
    /// time resend the same trade. amount is in cents, and payMode 1 is used for top-ups.
    /// </summary>
    static string Real(string sn, string api, string payCode, long time, string amount = "500", int payMode = 0) =>
        Post("/request/real", "{\"api\":\"" + api + "\",\"serialno\":\"" + sn + "\",\"transaction_id\":\"t10\",\"time\":" + time + ",\"noncestr\":\"n10\",\"wallet_consume_mode\":0,"
            + "\"params\":{\"pay_mode\":" + payMode + ",\"pay_code\":\"" + payCode + "\",\"amount\":\"" + amount + "\",\"consume_mode\":0,\"trade_id\":\"" + sn + time + "\",\"sign_time\":" + time + ",\"like_id\":\"\"}}");

    [Fact]
    public void PosOnlineChargeBooksWithinBalanceAndIsRefusedBeyondItOrOutsideAMeal()
    {
        string sn = Device();
        var p = Person(8m);
        long noon = Ms(12, 0) / 1000;
        string q = Real(sn, "infoquery", p.id.ToString(), noon);
        // The balance comes back in cents (800 for 8.00), while tts shows yuan. POS replies are
        // signed over the request's time and its noncestr n10.
        Assert.Contains("\"result\":[{\"account_id\":\"" + p.id + "\",\"balance\":800}],\"tts\":\"卡余额:8.00\"", q);
        Signed(q, noon.ToString(), "n10");
        string ok = Real(sn, "posonline", p.id.ToString(), noon);
        Assert.Contains("\"result_code\":\"0\",\"result_msg\":\"成功\",\"result\":[{\"account_id\":\"" + p.id + "\"", ok);
        Assert.Contains("\"tts\":\"T10员工消费成功\"", ok);
        Signed(ok, noon.ToString(), "n10");
        Assert.Equal(3m, Balance(p.card));
        // P_CyBillSm_Valid codes 1 and 9
        Assert.Contains("\"result_code\":\"1\",\"result_msg\":\"余额不足\"", Real(sn, "posonline", p.id.ToString(), noon + 300));
        Assert.Contains("\"result_code\":\"1\",\"result_msg\":\"未在餐次时间\"", Real(sn, "posonline", p.id.ToString(), Ms(15, 0) / 1000));
        Assert.Equal(3m, Balance(p.card));
        // The page is fetched twice and the two bodies joined. The summary must count the one
        // successful charge.
        string page = Http.GetStringAsync(Site + "/request/sumonline.aspx?sn=" + sn).Result + Http.GetStringAsync(Site + "/request/sumonline.aspx?sn=" + sn).Result;
        Assert.Contains("本设备消费次数汇总:1次", page);
    }

    [Fact]
    public void ResentPosOnlineTradeIsChargedOnce()
    {
        string sn = Device();
        var p = Person(20m);
        Real(sn, "posonline", p.id.ToString(), Ms(12, 0) / 1000);
        Real(sn, "posonline", p.id.ToString(), Ms(12, 0) / 1000);   // same trade_id: P_CyBillSm keeps it for onlineCard's check
        // Both calls carry the same time and so the same trade_id. Only one 5.00 is taken: 20 - 5
        // = 15.
        Assert.Equal(15m, Balance(p.card));
    }

    [Fact]
    public void PreOrderedMealIsChargedWhatIsLeftToPayAndTaken()
    {
        string q = "T10Q" + DateTime.Now.Ticks;   // a canteen of its own: its pre-order list is cached per canteen
        // This canteen gets a set meal priced 12 in C002. The device uses devTypeUse 12 in that
        // canteen, and the person pre-orders one portion for today with 2 held back.
        Sql("INSERT INTO cyJG (Jgbh, JgName) VALUES (@v, N'T10食堂') INSERT INTO cyQiYu (QyNO, JgNO) VALUES (@v, @v) INSERT INTO CYTaocan (Shitang, Canci, Tcdm, Tcmc, Jiage) VALUES (@v, 'C002', 'T10', N'T10套餐', 12)", q);
        string sn = Device("12", q);
        var p = Person(20m);
        Sql("INSERT INTO cyDiancan (UserId, Riqi, TcId, Yukou, Fenshu) SELECT " + p.id + ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "', MAX(Id), 2, 1 FROM CYTaocan WHERE Shitang=@v", q);
        Assert.Contains("{\"line\":\"已点餐次:1份已消费成功\"}", Real(sn, "posonline", p.id.ToString(), Ms(12, 0) / 1000));
        Assert.Equal(10m, Balance(p.card));   // 12.00 less the 2.00 held back when ordering
        // Yiling records the portion as taken. With the single ordered portion used, a second
        // charge in the same meal is refused as not ordered.
        Assert.Equal(1, Convert.ToInt32(Sql("SELECT Yiling FROM cyDiancan WHERE UserId=" + p.id)));
        Assert.Contains("\"result_msg\":\"未报餐不允许就餐\"", Real(sn, "posonline", p.id.ToString(), Ms(12, 5) / 1000));
    }

    [Fact]
    public void WalkInChargesCountAgainstTheMealLimitOfTheClass()
    {
        // A class-8 card on a use-12 device pays 6 for the first charge. A second charge in the
        // same meal is refused by the class limit, and the balance stays at 14.
        string sn = Device("12");
        var p = Person(20m, 8);
        Assert.Contains("\"result_code\":\"0\"", Real(sn, "posonline", p.id.ToString(), Ms(12, 0) / 1000));
        Assert.Equal(14m, Balance(p.card));   // 5.00 and the 1.00 walk-in surcharge
        Assert.Contains("\"result_msg\":\"超过该餐次的可消费次数上限\"", Real(sn, "posonline", p.id.ToString(), Ms(12, 5) / 1000));
        Assert.Equal(14m, Balance(p.card));
    }

    [Fact]
    public void RepeatChargeInAMealIsPricedByTheClassFormula()
    {
        string sn = Device();
        var p = Person(20m, 6);
        // Class 6 prices by its formula on the meal's charge count: the first charge costs 5 and
        // the second 8, so 20 - 5 - 8 = 7.
        Real(sn, "posonline", p.id.ToString(), Ms(12, 0) / 1000);
        Assert.Contains("{\"line\":\"消费:8元\"}", Real(sn, "posonline", p.id.ToString(), Ms(12, 5) / 1000));   // CustomEval of the 2nd charge
        Assert.Equal(7m, Balance(p.card));
    }

    [Fact]
    public void TopUpByCardNumberFindsTheIssuedCard()
    {
        string sn = Device();
        var p = Person(8m);
        // With pay_mode 1 the pay_code is a card name. The reply names the issued card and its
        // attendance number, and an unknown card name gets 未发卡.
        Assert.Contains("\"result_code\":\"0\",\"result_msg\":\"成功\",\"result\":[{\"account_id\":\"" + p.card + "\",\"emp_id\":\"" + p.kqh + "\"", Real(sn, "rechargeonline", p.card, 1765800000, "500", 1));
        Assert.Contains("\"result_msg\":\"未发卡\"", Real(sn, "rechargeonline", "T10none", 1765800000, "500", 1));
    }

    [Theory]
    [InlineData("recordquery", "\"result_code\":\"1\",\"result_msg\":\"不支持查询功能\"")]
    [InlineData("getmoneyonline", "\"result_code\":\"1\",\"result_msg\":\"不支持取款功能\"")]
    [InlineData("rechargeonline", "\"result_code\":\"0\",\"result_msg\":\"成功\",\"result\":[{\"account_id\"")]
    [InlineData("sumonline", "\"result_code\":\"0\",\"result_msg\":\"\",\"result\":[],\"tts\":\"\",\"msg\":[{\"line\":")]
    [InlineData("sumonlinehtml", "\"url\":\"/request/sumonline.aspx?sn=")]
    public void OtherOnlineApisAnswerSigned(string api, string expected)
    {
        // Each api must reply with its expected fragment and a sign over the request's time and
        // n10. Here rechargeonline is sent with pay mode 0 and the EmpId as pay_code.
        string sn = Device();
        var p = Person(8m);
        string r = Real(sn, api, p.id.ToString(), 1765800000);
        Assert.Contains(expected, r);
        Signed(r, "1765800000", "n10");
    }
}
