/*
 * Each test inserts its own device and people with direct SQL, seeds the platform stubs, and
 * drives one or more handlers with JSON bodies. It then checks both the reply text and the rows
 * the site wrote. Face, Card and Qr build the three request shapes, and Health appends a
 * device-read health record to any of them. Records and Checks count rows for a single serial
 * number, so every assertion is scoped to the test's own device. All tests share the cloud stub,
 * so a test that switches the platform off must switch it back on.
 */
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using Xunit;
using static SiteHost;

// Health-code checks against the started site in SiteAndAttendance mode 2. Terminals and gates are played by
// plain POSTs; the FJM/ZT platform (stubs/Clouds/FjmHealth.cs) and the JKM service (stubs/Clouds/JkmHealth.cs) on
// 127.0.0.1:18080 are seeded with the people each test makes ("T8-...", ID numbers of their own).
public class HealthCodeTests
{
    const string Cloud = "http://127.0.0.1:18080";
    static int seq;
    /// <summary>
    /// Builds the unique string used for serials, attendance numbers and QR codes. For example,
    /// Ticks ending in 12345678 with seq rising to 4 gives "T8-12345678-4". The counter keeps two
    /// calls in the same tick distinct.
    /// </summary>
    static string Tag() => "T8-" + DateTime.Now.Ticks % 100000000 + "-" + ++seq;
    /// <summary>
    /// The precedence here is (Ticks % 10^12) * 100 + (++seq % 100), which is below 10^14 and so
    /// always fills the D14 format. For example, 123456789012 with seq at 3 gives
    /// "350112345678901203", which is 18 characters.
    /// </summary>
    static string IdNo() => "3501" + (DateTime.Now.Ticks % 1000000000000 * 100 + ++seq % 100).ToString("D14");

    static int Count(string sql, params object[] v) => Convert.ToInt32(Sql("SELECT COUNT(*) FROM " + sql, v));

    /// <summary>
    /// Bodies are written with single quotes and turned into double quotes here, so no value may
    /// contain a single quote of its own. Paths starting with "/" go to the site. Full URLs, such
    /// as the cloud stubs, are posted unchanged.
    /// </summary>
    static string Post(string url, string body) => Http.PostAsync(url.StartsWith("/") ? Site + url : url,
        new StringContent(body.Replace('\'', '"'), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Area defaults to 1 and is passed through ToString, so both an int and the identity value
    /// from SCOPE_IDENTITY work. fk sets EnableFk. The returned serial is what the bodies send as
    /// deviceKey or deviceIndexCode.
    /// </summary>
    static string Device(object area = null, int fk = 0)
    {
        string sn = Tag();
        Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, Deleted, EnableFk) VALUES (@p0, @p0, @p1, 101, '0', 1, 0, @p2)", sn, (area ?? 1).ToString(), fk);
        return sn;
    }

    /// <summary>An employee (attendance number = personId) the platform holds with a green or red code.</summary>
    static string Emp(string name, string idNo, bool green, string card = "")
    {
        // The returned attendance number is what Face sends as personId, while the platform record
        // is keyed by the ID number.
        string k = Tag();
        Sql("INSERT INTO EmpInfo (DeptID, Kaoqinhao, Name, Shenfenzheng, cardnumber, Status) VALUES (1, @p0, @p1, @p2, @p3, 1)", k, name, idNo, card);
        Platform(idNo, name, green);
        return k;
    }
    /// <summary>
    /// A green person gets checkFlag "TX" and any other person gets "HX". A null qr is interpolated
    /// as empty text, so the person then carries an empty QR code.
    /// </summary>
    static void Platform(string idNo, string name, bool green, string qr = null) =>
        Post(Cloud + "/stub/fjm/person", $"{{'idCard':'{idNo}','name':'{name}','qrCode':'{qr}','checkFlag':'{(green ? "TX" : "HX")}'}}");

    /// <summary>
    /// health is spliced in just before the event object closes, so a Health fragment becomes part
    /// of event.
    /// </summary>
    static string Face(string sn, string personId, string health = "") =>
        $"{{'deviceKey':'{sn}','event':{{'eventType':5,'personId':'{personId}','img':'{Png}','temperature':'36.5','result':1{health}}}}}";
    /// <summary>
    /// personId is empty unless given, and health lands inside event after the data object.
    /// </summary>
    static string Card(string sn, string idNo, string name, string personId = "", string health = "") =>
        $"{{'deviceKey':'{sn}','ip':'127.0.0.1','event':{{'eventType':5,'personId':'{personId}','img':'{Png}','temperature':'36.5','result':1,'data':{{'idNumber':'{idNo}','name':'{name}'}}{health}}}}}";
    static string Qr(string sn, string qr, string health = "") => $"{{'deviceKey':'{sn}','QRdata':'{qr}','temperature':'36.5','img':''{health}}}";
    /// <summary>
    /// Starts with a comma so it can follow the last field of any body. The fixed nucleicStatus '1'
    /// and vaccinate '3' are the values the ID-card test expects to see as text.
    /// </summary>
    static string Health(string idNo, string name, string status) =>
        $",'idNumber':'{idNo}','healthInfo':{{'idCard':'{idNo}','name':'{name}','qrCodeStatus':'{status}','nucleicStatus':'1','nucleicDateTime':'1765000000000','vaccinate':'3'}}";

    /// <summary>
    /// Counts the temporary table and the main attendance table together, so the result does not
    /// depend on which table the site wrote to.
    /// </summary>
    static int Records(string sn, string kqh) => Count("(SELECT BadgeNumber, machine_sn FROM KqJLLS_temp UNION ALL SELECT BadgeNumber, machine_sn FROM KqJLLS) t WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh);
    static int Checks(string sn, bool open) => Count("MachineYzList WHERE machine_sn = @p0 AND AllowOpen = @p1", sn, open);
    const string Open = "\"isOpenRelay\":true", Shut = "\"isOpenRelay\":false";

    [Fact]
    public void QrReaderPassesCardHoldersAndGreenOnlineCodes()
    {
        // The card number is a run-unique "C" plus digits, and the two online codes differ only by
        // their Tag.
        string sn = Device(), id = IdNo(), card = "C" + DateTime.Now.Ticks % 100000000, green = "MZTJKM+" + Tag() + "/green", red = "MZTJKM-" + Tag() + "-red";
        string kqh = Emp("张绿", id, true, card);
        // The JKM stub answers code '0' for the green string and '1' for the red one. The red code
        // belongs to a fresh ID number that has no employee.
        Post(Cloud + "/stub/jkm/code", $"{{'qrstr':'{green}','idcard':'{id}','name':'张绿','code':'0'}}");
        Post(Cloud + "/stub/jkm/code", $"{{'qrstr':'{red}','idcard':'{IdNo()}','name':'李红','code':'1'}}");
        const string url = "/velvaRo/QRCodeCallback.ashx?event=5";

        // Sending the card number as QR data makes the reader treat it as a card swipe, which
        // writes an attendance row and a check row with the holder's name and ID number.
        string r = Post(url, Qr(sn, card));
        Assert.Contains("张绿请通行", r); // the holder's name is spoken, not the ID number
        Assert.Equal(1, Records(sn, kqh));
        Assert.Equal(1, Count("MachineYzList WHERE machine_sn = @p0 AND Name = @p1 AND Shenfenzheng = @p2", sn, "张绿", id));
        // "C0" matches no card and no code prefix, so it is rejected as invalid.
        Assert.Contains("二维码无效禁止通行", Post(url, Qr(sn, "C0")));
        r = Post(url, Qr(sn, green));
        Assert.Contains("绿码请通行", r); Assert.Contains(Open, r);
        r = Post(url, Qr(sn, red));
        Assert.Contains("黄码禁止通行", r); Assert.Contains(Shut, r);
        Assert.Contains("健康码校验失败", Post(url, Qr(sn, "MZTJKM-unknown-" + Tag())));
        // a check is recorded as allowed exactly when the gate opened
        Assert.Equal(2, Checks(sn, true));
        Assert.Equal(3, Checks(sn, false));
    }

    [Theory]
    [InlineData("/velvaRo/callBackQRcodeFJM.ashx")]
    [InlineData("/velvaRo/callBackQRCodeZT.ashx")]
    public void FujianQrCodeIsCheckedOnThePlatform(string url)
    {
        // Both codes are seeded on the platform under new ID numbers that have no employee, so the
        // decision rests on the platform alone.
        string sn = Device(), green = "FJQRJKM" + Tag(), red = "FJQRJKM" + Tag();
        Platform(IdNo(), "张绿", true, green);
        Platform(IdNo(), "李红", false, red);
        string r = Post(url, Qr(sn, green));
        Assert.Contains("36.5度绿码请通行", r); Assert.Contains(Open, r);
        r = Post(url, Qr(sn, red));
        Assert.Contains("黄码禁止通行", r); Assert.Contains(Shut, r);
        // A code with the right prefix that the platform does not hold fails the check. A code
        // with another prefix is answered with a request for the Fujian code.
        Assert.Contains("健康码检验失败", Post(url, Qr(sn, "FJQRJKM" + Tag())));
        Assert.Contains("请用福建健康码", Post(url, Qr(sn, "MZTJKM_" + Tag())));
        // Only the green code counts as an allowed check.
        Assert.Equal(1, Checks(sn, true));
    }

    [Fact]
    public void FaceOrIdCardPassesOnTheHoldersPlatformCode()
    {
        string sn = Device(), idG = IdNo(), idR = IdNo(), idN = IdNo(), idU = IdNo();
        string kqG = Emp("张绿", idG, true), kqR = Emp("李红", idR, false);
        Platform(idN, "赵新", true);
        Platform(idU, "钱外", true);

        // The face event carries the attendance number, and a green pass also writes one
        // attendance row for this device.
        string r = Post("/velvaRo/callbackHealthFJM.ashx", Face(sn, kqG));
        Assert.Contains("绿码请通行", r); Assert.Contains(Open, r);
        Assert.Equal(1, Records(sn, kqG));
        r = Post("/velvaRo/callbackHealthFJM.ashx", Face(sn, kqR));
        Assert.Contains("黄码禁止通行", r); Assert.Contains(Shut, r);
        // The ZT handler takes the ID-card body, whose data holds the ID number and the name.
        Assert.Contains(Open, Post("/velvaRo/callbackHealthZT.ashx", Card(sn, idG, "张绿")));
        Assert.Contains("黄码禁止通行", Post("/velvaRo/callbackHealthZT.ashx", Card(sn, idR, "李红")));
        // Changing result from 1 to 2 makes the face-to-ID comparison fail, so the request is
        // refused before the code is looked at.
        Assert.Contains("人证比对失败", Post("/velvaRo/callbackHealthFJM.ashx", Card(sn, idG, "张绿", "x").Replace("'result':1", "'result':2")));

        // an unknown holder with a green code who passes the face match is added as an employee
        Assert.Contains(Open, Post("/velvaRo/callbackHealthFJMAddEmp.ashx", Card(sn, idN, "赵新", "x")));
        // The added employee is recognised by the Memo text the AddEmp handler writes.
        Assert.Equal(1, Count("EmpInfo WHERE Shenfenzheng = @p0 AND Memo = @p1", idN, "人证比对录入"));
        // and its face handed on to the management system (BSUrl: stubs/Clouds/BsSystem.cs)
        Assert.Contains("\"" + Sql("SELECT EmpId FROM EmpInfo WHERE Shenfenzheng = @p0", idN) + "\":{", Http.GetStringAsync(Cloud + "/stub/bs/faces").Result);

        // the FK variant lets only employees through and answers a yellow code with status 01
        Assert.Contains("非法用户", Post("/velvaRo/callbackHealthFJMFK.ashx", Card(sn, idU, "钱外")));
        // idR is an employee with a red platform code, so the FK handler keeps the gate shut and
        // reports qrCodeStatus "01".
        r = Post("/velvaRo/callbackHealthFJMFK.ashx", Card(sn, idR, "李红"));
        Assert.Contains(Shut, r); Assert.Contains("\"qrCodeStatus\":\"01\"", r);
        Assert.Contains(Open, Post("/velvaRo/callbackHealthFJMFK.ashx", Card(sn, idG, "张绿")));
    }

    [Fact]
    public void FactoryZoneGateLetsRegisteredVisitorsWithAGreenCodeIn()
    {
        // The zone name is what each visitor row names in FKCQ. num is also the prefix of the
        // child area's number.
        string zone = "T8厂区" + Tag(), num = Tag(), idV = IdNo(), idW = IdNo();
        Sql("INSERT INTO MachinesArea (AreaNum, AreaName) VALUES (@p0, @p1)", num, zone);
        // The child area's number is the parent's number plus "01". Its identity becomes the
        // device's Area, and the device is created with EnableFk 1.
        object child = Sql("INSERT INTO MachinesArea (AreaNum, AreaName) VALUES (@p0, @p1); SELECT SCOPE_IDENTITY()", num + "01", "东门");
        string sn = Device(child, 1), kqE = Emp("张员", IdNo(), true);
        // Two enabled visitors are created, valid from one day before now to one day after, one
        // seeded green and one red.
        foreach (var v in new[] { new[] { idV, "赵访" }, new[] { idW, "钱访" } })
            Sql("INSERT INTO FKInfo (Kaoqinhao, FKYXkssj, FKYXjssj, SFZHM, Name, enable, isOk, FKCQ, isSuiCong, status) VALUES (@p0, @p1, @p2, @p3, @p4, 1, 1, @p5, 0, 1)",
                "FK" + Tag(), DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), v[0], v[1], zone);
        Platform(idV, "赵访", true);
        Platform(idW, "钱访", false);

        foreach (string url in new[] { "/velvaRo/callbackHealthHL.ashx", "/velvaRo/callbackHealthHLBS.ashx", "/velvaRo/callbackHealthHLE7.ashx", "/velvaRoNew/callbackHealthHLBS.ashx" })
        {
            // The E7 handler reports a shut gate as isOpenRelay 2 instead of false.
            string shut = url.Contains("E7") ? "\"isOpenRelay\":2" : Shut;
            Assert.Contains("赵访请通行", Post(url, Card(sn, idV, "赵访")));
            string r = Post(url, Card(sn, idW, "钱访"));
            Assert.Contains("黄码禁止通行", r); Assert.Contains(shut, r);
            // An ID number that is neither a visitor, an employee nor on the platform fails the
            // check.
            Assert.Contains("健康码检验失败", Post(url, Card(sn, IdNo(), "孙陌")));
        }
        // The four handler rounds leave exactly four visitor in-out rows for this device.
        Assert.Equal(4, Count("FKEmpInOut WHERE MachineID = (SELECT ID FROM Machines WHERE machine_sn = @p0)", sn));
        // An employee's face on the same zone device still passes by name and writes an attendance
        // row.
        Assert.Contains("张员请通行", Post("/velvaRo/callbackHealthHL.ashx", Face(sn, kqE)));
        Assert.Equal(1, Records(sn, kqE));
    }

    [Fact]
    public void DecisionOnTheHealthCodeTheDeviceRead()
    {
        string sn = Device(), idG = IdNo(), idR = IdNo(), idN = IdNo();
        // Both employees are green on the platform. kqR is refused below only because the health
        // record in the request says "10", so the decision follows the code the device read.
        string kqG = Emp("张绿", idG, true), kqR = Emp("李红", idR, true);

        string r = Post("/velvaRoNew/callbackHealthFJM.ashx", Face(sn, kqG, Health(idG, "张绿", "00")));
        Assert.Contains("绿码请通行", r); Assert.Contains(Open, r);
        Assert.Contains("红禁止通行", Post("/velvaRoNew/callbackHealthFJM.ashx", Face(sn, kqR, Health(idR, "李红", "10"))));
        // Without a health record, the request is answered as an invalid code, even though kqG is
        // green on the platform.
        Assert.Contains("健康码无效", Post("/velvaRoNew/callbackHealthFJM.ashx", Face(sn, kqG)));
        Assert.Contains(Open, Post("/velvaRoNew/callbackHealthFJMAddEmp.ashx", Card(sn, idN, "赵新", "x", Health(idN, "赵新", "00"))));
        Assert.Equal(1, Count("EmpInfo WHERE Shenfenzheng = @p0", idN));
        // The velvaRoNew FJM handler leaves no attendance row after its pass. The FK variant below
        // writes one.
        Assert.Equal(0, Records(sn, kqG));

        Assert.Contains(Open, Post("/velvaRoNew/callbackHealthFJMFK.ashx", Face(sn, kqG, Health(idG, "张绿", "00"))));
        Assert.Equal(1, Records(sn, kqG));
        Assert.Contains("非绿码禁止通行", Post("/velvaRoNew/callbackHealthFJMFK.ashx", Face(sn, kqR, Health(idR, "李红", "01"))));

        // This QR handler reads the health record from an event object. Substring(1) drops the
        // leading comma so that the fragment fits inside 'event':{...}.
        Assert.Contains(Open, Post("/velvaRoNew/callBackQRCodeFJM.ashx", Qr(sn, "FJQRJKM" + Tag(), ",'event':{" + Health(idG, "张绿", "00").Substring(1) + "}")));
        Assert.Contains("非绿码禁止通行", Post("/velvaRoNew/callBackQRCodeFJM.ashx", Qr(sn, "FJQRJKM" + Tag(), ",'event':{" + Health(idR, "李红", "01").Substring(1) + "}")));
    }

    [Fact]
    public void RefusedCodeOnAnIdCardCheckWritesBothRowsWithTheNucleicAndVaccineText()
    {
        string sn = Device(), idR = IdNo();
        Emp("李红", idR, true);
        // A single refused ID-card request through the FK handler is expected to leave two check
        // rows.
        Assert.Contains("非绿码禁止通行", Post("/velvaRoNew/callbackHealthFJMFK.ashx", Card(sn, idR, "李红", "x", Health(idR, "李红", "01"))));
        Assert.Equal(2, Count("MachineYzList WHERE machine_sn = @p0", sn));
        // Both rows carry the nucleic and vaccine texts derived from nucleicStatus '1' and
        // vaccinate '3' in the Health fragment.
        Assert.Equal(2, Count("MachineYzList WHERE machine_sn = @p0 AND nucleicAcidTest = N'阴性' AND vaccineStatus = N'已接种3针'", sn));
    }

    [Fact]
    public void GateControllerGetsItsDecision()
    {
        // The card number is the tick remainder zero-padded to eight digits.
        string sn = Device(), id = IdNo(), card = (DateTime.Now.Ticks % 100000000).ToString("D8"), green = "MZTJKM" + Tag() + "green", red = "MZTJKM" + Tag() + "red";
        string kqh = Emp("张绿", id, true, card);
        Post(Cloud + "/stub/jkm/code", $"{{'qrstr':'{green}','idcard':'{id}','name':'张绿','code':'0'}}");
        Post(Cloud + "/stub/jkm/code", $"{{'qrstr':'{red}','idcard':'{IdNo()}','name':'李红','code':'1'}}");
        // Every call sends the employee's ID number as id, whatever authMsg holds.
        string Check(int type, string msg) => Post("/callback/healthCodeCheck", $"{{'eventId':'e1','deviceIndexCode':'{sn}','authType':{type},'authMsg':'{msg}','id':'{id}','authTempture':'36.5'}}");

        // The three outcomes use three distinct openGate values: 0 for a green code, 2 for a red
        // code and 1 for a card.
        Assert.Contains("\"openGate\":0", Check(1, green));
        Assert.Contains("\"openGate\":2", Check(1, red));
        Assert.Equal(1, Checks(sn, true)); // the green code is recorded as allowed, the yellow one as refused
        Assert.Equal(1, Checks(sn, false));
        Assert.Contains("\"openGate\":1", Check(1, card));
        Assert.Equal(1, Records(sn, kqh)); // the card holder's attendance number, not the ID number sent
        // A serial with no device row is answered with a device-not-found message.
        Assert.Contains("设备不存在", Post("/callback/healthCodeCheck", "{'deviceIndexCode':'T8-none','authType':1,'authMsg':'x'}"));
        // The QR-check endpoint answers a fixed text for a registered device and a seeded code.
        Assert.Equal("Hello World", Post("/callback/qrCodeCheck.ashx", $"{{'qrData':'{green}','sn':'{sn}','time':1,'ip':'127.0.0.1'}}"));
    }

    [Theory]
    [InlineData("/velvaRo/callbackHealthFJM.ashx")]
    [InlineData("/velvaRo/callBackQRcodeFJM.ashx")]
    [InlineData("/velvaRo/callbackHealthHLE7.ashx")]
    [InlineData("/velvaRoNew/callbackHealthFJMFK.ashx")]
    public void UnknownDeviceIsRefused(string url)
    {
        // QRdata is inserted before deviceKey, so both the QR handlers and the face handlers find
        // their field. The serial is never inserted as a device.
        string r = Post(url, Face("T8-nosuch", "1").Replace("'deviceKey'", "'QRdata':'FJQRJKM1','deviceKey'"));
        Assert.Contains("设备未授权", r);
        // A refusal must use neither the true form nor the 1 form of opening.
        Assert.DoesNotContain(Open, r); Assert.DoesNotContain("\"isOpenRelay\":1", r);
    }

    [Fact]
    public void PlatformOutOfServiceKeepsTheGateShut()
    {
        // The QR code is seeded under a different ID number from the employee's.
        string sn = Device(), id = IdNo(), qr = "FJQRJKM" + Tag();
        string kqh = Emp("张绿", id, true);
        Platform(IdNo(), "张绿", true, qr);
        // While the stub is down, every call in the try block must leave the gate shut.
        Post(Cloud + "/stub/fjm/down?d=true", "");
        try
        {
            Assert.Contains(Shut, Post("/velvaRo/callbackHealthFJM.ashx", Face(sn, kqh)));
            string r = Post("/velvaRo/callbackHealthFJMFK.ashx", Card(sn, id, "张绿"));
            Assert.Contains("请求异常", r); Assert.Contains(Shut, r);
            Assert.Contains(Shut, Post("/velvaRo/callBackQRcodeFJM.ashx", Qr(sn, qr)));
        }
        finally { Post(Cloud + "/stub/fjm/down?d=false", ""); }
        // The same face opens once the stub is back, which ties the refusals above to the outage.
        Assert.Contains(Open, Post("/velvaRo/callbackHealthFJM.ashx", Face(sn, kqh)));
    }
}
