/*
 * Plays a face and ID-card terminal against the running site. Each test inserts its own Machines
 * and EmpInfo rows through Sql, posts one terminal event to a callback endpoint, then checks the
 * reply text and the rows the endpoint left behind. Id gives every row a fresh key, so tests never
 * share terminals or people. Face and Card build the event bodies, and Post returns the raw reply.
 * Records and Checks count the attendance and pass-check rows a terminal produced. Replies are
 * matched by substring, so field order and spacing in the reply matter.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;
using static SiteHost;

// Face and ID-card pass checks against the started site in SiteAndAttendance mode 2; the terminal is played
// by plain POSTs. Each test gets a terminal and people of its own ("T7-...").
public class VelvaRoTests
{
    /// <summary>
    /// Shared counter for Id. The pre-increment keeps two calls in the same tick distinct: ticks
    /// ending 12345678 give "T7-12345678-1" and then "T7-12345678-2".
    /// </summary>
    static int seq;
    static string Id() => "T7-" + DateTime.Now.Ticks % 100000000 + "-" + ++seq;

    /// <summary>
    /// Blocks on both the send and the read. PostAsync does not throw on an error status, so a
    /// refusal still arrives as body text for the assertions.
    /// </summary>
    static string Post(string path, string body) =>
        Http.PostAsync(Site + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    static string Device()
    {
        string sn = Id();
        // Registers the serial as both machine_sn and alias with Deleted 0, so callbacks addressed
        // with it find a device. The theory below shows what an unregistered serial gets.
        Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, Deleted) VALUES (@p0, @p0, 1, 101, '0', 1, 0)", sn);
        return sn;
    }

    /// <summary>An employee (attendance number = personId); returns the attendance number.</summary>
    static string Person(string name, string idNumber = "", string gonghao = "", string tag = "")
    {
        string k = Id();
        // The returned key is stored as Kaoqinhao. Face events pass it as personId, the FK test
        // finds the person by Shenfenzheng alone, and the ZQ test links the person to a battery
        // row through cardnumber_dw.
        Sql("INSERT INTO EmpInfo (DeptID, Gonghao, Kaoqinhao, Name, Shenfenzheng, Status, cardnumber_dw) VALUES (1, @p1, @p0, @p2, @p3, 1, @p4)", k, gonghao, name, idNumber, tag);
        return k;
    }

    /// <summary>
    /// Written with single quotes that become double quotes afterwards, which holds only while
    /// personId and Png contain no apostrophe. Result 1 is the outcome the passing face tests send.
    /// </summary>
    static string Face(string personId) =>
        ("{'event':{'eventType':5,'personId':'" + personId + "','img':'" + Png + "','temperature':'36.5','result':1}}").Replace('\'', '"');

    /// <summary>
    /// Doubled braces are literal braces for string.Format, and result goes in unquoted as a
    /// number. Example: Card("X","Y",2,"K") yields
    /// ...'personId':'K',...,'result':2,'data':{'idNumber':'X','name':'Y'} before the quotes are
    /// swapped.
    /// </summary>
    static string Card(string idNumber, string name, int result, string personId = "") =>
        string.Format("{{'event':{{'eventType':5,'personId':'{3}','img':'{4}','temperature':'36.5','result':{2},'data':{{'idNumber':'{0}','name':'{1}'}}}}}}",
            idNumber, name, result, personId, Png).Replace('\'', '"');

    // attendance rows of a terminal, staged or already moved by the P_KqJLDeal timer
    static int Records(string sn, string kqh) => Convert.ToInt32(Sql(
        "SELECT COUNT(*) FROM (SELECT BadgeNumber, machine_sn FROM KqJLLS_temp UNION ALL SELECT BadgeNumber, machine_sn FROM KqJLLS) t WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh));

    /// <summary>
    /// Counts pass checks logged for the terminal with the given decision. In these tests each
    /// decided post adds exactly one such row.
    /// </summary>
    static int Checks(string sn, bool open) => Convert.ToInt32(Sql("SELECT COUNT(*) FROM MachineYzList WHERE machine_sn = @p0 AND AllowOpen = @p1", sn, open));

    [Fact]
    public void CallBackOpensForAKnownFaceWithItsRecordsAndRefusesAnUnknownOne()
    {
        string sn = Device(), k = Person("七甲");
        string r = Post("/velvaRo/callBack.ashx?deviceKey=" + sn, Face(k));
        Assert.Contains("\"ttsModContent\":\"七甲,请通行\",\"displayModContent\":\"七甲,请通行\",\"isOpenRelay\":true,\"displayModColor\":\"green\"", r);
        Assert.Equal(1, Records(sn, k));
        string photo = (string)Sql("SELECT photopath + '/' + photoname FROM (SELECT photopath, photoname, machine_sn FROM kqphotoes_temp UNION ALL SELECT photopath, photoname, machine_sn FROM kqphotoes) t WHERE machine_sn = @p0", sn);
        // Backslashes in the stored path become forward slashes before the file check, and the
        // path itself serves as the failure message.
        Assert.True(File.Exists(photo.Replace('\\', '/')), photo);
        Assert.Equal(1, Checks(sn, true));

        // "T7-nobody" is never inserted as a Kaoqinhao, so it acts as an unknown face. The refusal
        // adds a row with AllowOpen false while the allowed count stays at one.
        r = Post("/velvaRo/callBack.ashx?deviceKey=" + sn, Face("T7-nobody"));
        Assert.Contains("\"ttsModContent\":\"非法用户,禁止通行\",\"displayModContent\":\"非法用户,禁止通行\",\"isOpenRelay\":false,\"displayModColor\":\"red\"", r);
        Assert.Equal(1, Checks(sn, false));
    }

    [Fact]
    public void CallBackFKOpensForAKnownIdCardWithTheTemperatureAndRefusesAFailedComparison()
    {
        // The same Id value is used as the ID number, so the first card event, which names no
        // person, can only match by Shenfenzheng.
        string sn = Device(), id = Id(), k = Person("七乙", id);
        string r = Post("/velvaRo/callBackFK.ashx?deviceKey=" + sn, Card(id, "七乙", 1));
        Assert.Contains("\"ttsModContent\":\"七乙36.5度,请通行\",\"displayModContent\":\"七乙36.5度请通行\",\"isOpenRelay\":true,\"displayModColor\":\"green\"", r);
        Assert.Equal(1, Records(sn, k));

        // The person and ID number match, yet result 2 is refused, so the outcome field alone
        // decides.
        r = Post("/velvaRo/callBackFK.ashx?deviceKey=" + sn, Card(id, "七乙", 2, k));
        Assert.Contains("\"ttsModContent\":\"人证比对失败,禁止通行\",\"displayModContent\":\"人证比对失败,禁止通行\",\"isOpenRelay\":false,\"displayModColor\":\"red\"", r);
        Assert.Equal(1, Checks(sn, true));
        Assert.Equal(1, Checks(sn, false));
    }

    [Fact]
    public void CallBackBlackListRefusesABlacklistedIdNumberAndNotesWhenItWasSeen()
    {
        // The blacklisted ID number belongs to no EmpInfo row, so the refusal comes from
        // wmMjHeimindan alone.
        string sn = Device(), black = Id();
        Sql("INSERT INTO wmMjHeimindan (Shenfenzheng) VALUES (@p0)", black);
        string r = Post("/velvaRo/callBackBlackList.ashx?deviceKey=" + sn, Card(black, "七丙", 1));
        Assert.Contains("\"ttsModContent\":\"人脸比对不符\",\"displayModContent\":\"人脸比对不符\",\"isOpenRelay\":false,\"displayModColor\":\"red\"", r);
        // The insert leaves LastTime unset, so a non-null value proves the callback wrote it.
        Assert.NotEqual(DBNull.Value, Sql("SELECT LastTime FROM wmMjHeimindan WHERE Shenfenzheng = @p0", black));
        Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM MachineYzList WHERE machine_sn = @p0 AND IsBlack = 1 AND AllowOpen = 0", sn)));

        // A fresh ID number is neither blacklisted nor an employee, yet it passes. The displayed
        // text carries the name from the card data.
        r = Post("/velvaRo/callBackBlackList.ashx?deviceKey=" + sn, Card(Id(), "七丁", 1));
        Assert.Contains("\"ttsModContent\":\"请通行\",\"displayModContent\":\"七丁请通行\",\"isOpenRelay\":true", r);
    }

    [Fact]
    public void CallBackQJAnswersWithTheLeaveProcedureInBothForms()
    {
        string sn = Device(), k = Person("七戊");
        // The leave runs from one hour before to one hour after the database clock, so the
        // server's current time falls inside it. EmpId is read from the person just inserted, via
        // its Kaoqinhao.
        Sql("INSERT INTO KqJiaQinList (EmpID, QjType, BeginTime, EndTime) SELECT EmpId, N'事假', DATEADD(hour, -1, GETDATE()), DATEADD(hour, 1, GETDATE()) FROM EmpInfo WHERE Kaoqinhao = @p0", k);
        string r = Post("/velvaRo/callBackQJ.ashx?deviceKey=" + sn, Face(k));
        Assert.Contains("\"ttsModContent\":\"事假中\",\"displayModContent\":\"您今天事假，请注意\",\"isOpenRelay\":true", r);
        Assert.Equal(1, Records(sn, k));

        // The E7 endpoint replies with the same texts, but isOpenRelay is a number: 1 for open and
        // 2 for refused.
        r = Post("/velvaRo/callBackQJE7.ashx?deviceKey=" + sn, Face(k));
        Assert.Contains("\"ttsModContent\":\"事假中\",\"displayModContent\":\"您今天事假，请注意\",\"isOpenRelay\":1,", r);
        r = Post("/velvaRo/callBackQJE7.ashx?deviceKey=" + sn, Face("T7-nobody"));
        Assert.Contains("\"ttsModContent\":\"非法用户,禁止通行\",\"displayModContent\":\"非法用户,禁止通行\",\"isOpenRelay\":2,", r);
        // Each endpoint's known-face post adds one row. The unknown face is not counted here,
        // because the query filters by this person's badge.
        Assert.Equal(2, Records(sn, k));
    }

    [Fact]
    public void CallBackZQLetsThroughByTheTagBattery()
    {
        string sn = Device(), full = Id(), low = Id(), flat = Id();
        // Three tag battery rows: a full one, a low one with islxsign '0', and a low one with
        // islxsign '1'. inoutTimes starts at 0 so a pass on the low tag can be counted.
        Sql("INSERT INTO Zq_EmpElec (deviceNo, electric, islxsign, inoutTimes, lowEleTime) VALUES (@p0, '75%以上', '0', 0, NULL), (@p1, N'低电量请充电', '0', 0, GETDATE()), (@p2, N'低电量请充电', '1', 0, GETDATE())", full, low, flat);
        string k = Person("七己", tag: full);
        string r = Post("/velvaRo/callBackZQ.ashx?event=5&deviceKey=" + sn, Face(k));
        Assert.Contains("\"ttsModContent\":\"七己,请通行\",\"displayModContent\":\"七己,请通行\",\"isOpenRelay\":true", r);
        Assert.Equal(1, Records(sn, k));

        r = Post("/velvaRo/callBackZQ.ashx?event=5&deviceKey=" + sn, Face(Person("七庚", tag: low)));
        Assert.Contains("\"ttsModContent\":\"请充电，即将不能使用\",\"displayModContent\":\"七庚定位卡电量不足\",\"isOpenRelay\":true", r);
        // The low tag is let through with a warning, and its inoutTimes goes from 0 to 1.
        Assert.Equal(1, Convert.ToInt32(Sql("SELECT inoutTimes FROM Zq_EmpElec WHERE deviceNo = @p0", low)));

        // The battery text is the same as for the low tag, but islxsign '1' turns the answer into
        // a refusal.
        r = Post("/velvaRo/callBackZQ.ashx?event=5&deviceKey=" + sn, Face(Person("七辛", tag: flat)));
        Assert.Contains("\"ttsModContent\":\"定位卡电量不足禁止通行\",\"displayModContent\":\"七辛定位卡电量不足\",\"isOpenRelay\":false", r);
    }

    [Fact]
    public void CallbackDKLimitGrantsOneCollectionAndRefusesTheNext()
    {
        string sn = Device(), k = Person("七壬", gonghao: "HL" + Id());
        // This endpoint reads the serial from the body. Replace makes deviceKey the first
        // property, e.g. {"deviceKey":"T7-...","event":{...}}.
        string body = Face(k).Replace("{\"event\"", "{\"deviceKey\":\"" + sn + "\",\"event\"");
        Assert.Contains("\"ttsModContent\":\"七壬领取成功\",\"displayModContent\":\"七壬领取成功\",\"isOpenRelay\":1,", Post("/velvaRoNew/callbackDKLimit", body));
        Assert.Contains("\"ttsModContent\":\"七壬今日已超领请勿多领\",\"displayModContent\":\"七壬您今日已领取，请勿再领\",\"isOpenRelay\":2,", Post("/velvaRoNew/callbackDKLimit", body));
        // Flag true is the grant and false the refusal, so each appears once after the two posts.
        string rows = "SELECT COUNT(*) FROM EmpDKLimit d JOIN EmpInfo e ON e.EmpId = d.EmpID WHERE e.Kaoqinhao = @p0 AND Flag = @p1";
        Assert.Equal(1, Convert.ToInt32(Sql(rows, k, true)));
        Assert.Equal(1, Convert.ToInt32(Sql(rows, k, false)));

        // This person differs from the first only in Gonghao ("W7" instead of the "HL" prefix) and
        // is refused as an outside person.
        body = Face(Person("七癸", gonghao: "W7")).Replace("{\"event\"", "{\"deviceKey\":\"" + sn + "\",\"event\"");
        Assert.Contains("\"ttsModContent\":\"外部人员,请勿领用\",\"displayModContent\":\"外部人员,请勿领用\",\"isOpenRelay\":2,", Post("/velvaRoNew/callbackDKLimit", body));
    }

    [Theory]
    [InlineData("/velvaRo/callBack.ashx?deviceKey=", "验证异常")]
    [InlineData("/velvaRo/callBackQJ.ashx?deviceKey=", "验证异常")]
    [InlineData("/velvaRo/callBackFK.ashx?deviceKey=T7-unknown", "设备未添加")]
    [InlineData("/velvaRo/callBackBlackList.ashx?deviceKey=T7-unknown", "设备未添加")]
    [InlineData("/velvaRo/callBackZQ.ashx?event=5&deviceKey=T7-unknown", "设备未添加")]
    [InlineData("/velvaRoNew/callbackDKLimit?deviceKey=T7-unknown", "设备未授权")]
    public void AnEmptyBodyOrAnUnknownTerminalIsRefused(string path, string text)
    {
        // an unknown serial gets a face event, a known one an empty body
        string r = path.EndsWith("=") ? Post(path + Device(), "") : Post(path, Face("T7-nobody"));
        Assert.Contains("\"ttsModContent\":\"" + text + "\"", r);
        // The DKLimit endpoint answers a refusal with 2, the other endpoints with false.
        Assert.Contains("\"isOpenRelay\":" + (path.Contains("DKLimit") ? "2" : "false"), r);
    }
}
