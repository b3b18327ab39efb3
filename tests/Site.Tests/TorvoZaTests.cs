/*
 * Exercises the face-terminal endpoints by posting what a terminal would send, then reading the
 * machine, employee, attendance, check and command tables directly. Each test creates its own
 * device and person through Device and Person, whose keys come from Id. The counting helpers look
 * in both the temp and the main record tables, since a record may sit in either. The task test
 * runs the whole command queue: it seeds MachineOperComm, polls for tasks, answers each one, and
 * checks both the order they were handed out in and what the answers stored.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static SiteHost;

// Face terminals on the torvoZa protocol against the started site (SiteAndAttendance 2); the terminal is
// played by plain POSTs, its own HTTP interface on :8090 by stubs/Clouds/FaceTerminal.cs. Rows are "T14-...".
public class TorvoZaTests
{
    static int seq;
    /// <summary>
    /// Combines the last eight digits of the tick count with a counter, so two ids taken in the
    /// same tick still differ, e.g. T14-23456789-1 then T14-23456789-2.
    /// </summary>
    static string Id() => "T14-" + DateTime.Now.Ticks % 100000000 + "-" + ++seq;

    static string Post(string path, string body) =>
        Http.PostAsync(Site + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
    /// <summary>
    /// Lets JSON be written with single quotes, so no value can contain an apostrophe.
    /// </summary>
    static string Q(string json) => json.Replace('\'', '"');

    /// <summary>
    /// Registers a terminal whose serial and alias are the same id.
    /// </summary>
    static string Device()
    {
        string sn = Id();
        Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, Deleted, IP) VALUES (@p0, @p0, 1, 105, '0', 0, 0, '127.0.0.1')", sn);
        return sn;
    }

    /// <summary>An employee with a card; returns the attendance number (the terminal's personId).</summary>
    static string Person(string name, string card = "")
    {
        string k = Id();
        // Gonghao and Kaoqinhao both take the id; cardnumber defaults to empty.
        Sql("INSERT INTO EmpInfo (DeptID, Gonghao, Kaoqinhao, Name, Status, cardnumber) VALUES (1, @p0, @p0, @p1, 1, @p2)", k, name, card);
        return k;
    }

    /// <summary>
    /// A record may still sit in the temp table or may already have moved to the main one, so both
    /// are counted.
    /// </summary>
    static int Records(string sn, string kqh) => Convert.ToInt32(Sql(
        "SELECT COUNT(*) FROM (SELECT BadgeNumber, machine_sn FROM KqJLLS_temp UNION ALL SELECT BadgeNumber, machine_sn FROM KqJLLS) t WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh));
    /// <summary>
    /// Counts the device's pass checks by whether the door was allowed to open.
    /// </summary>
    static int Checks(string sn, bool open) => Convert.ToInt32(Sql("SELECT COUNT(*) FROM MachineYzList WHERE machine_sn = @p0 AND AllowOpen = @p1", sn, open));

    [Fact]
    public void HeartbeatStoresVersionCountAndIpOfAKnownTerminalAndRefusesAnUnknownOne()
    {
        string sn = Device();
        // A known deviceKey gets true, and its version, person count and IP are written to the
        // machine.
        Assert.Equal("{\"result\":true}", Post("/torvoZa/heartbeat.ashx", Q("{'deviceKey':'" + sn + "','version':'GD-V8.1','personCount':'3','ip':'127.0.0.7'}")));
        Assert.Equal("GD-V8.1|3|127.0.0.7", Sql("SELECT edition + '|' + CAST(usercount AS varchar(10)) + '|' + IP FROM Machines WHERE machine_sn = @p0", sn));
        // An unknown key is refused.
        Assert.Equal("{\"result\":false}", Post("/torvoZa/heartbeat.ashx", Q("{'deviceKey':'T14-nodevice','version':'GD-V8.1'}")));
    }

    [Fact]
    public void AttendanceBecomesARecordWithItsPhoto()
    {
        string sn = Device(), k = Person("十四甲");
        // The time query value is epoch milliseconds; the photo arrives as base64 and is saved as
        // a file.
        string r = Post("/torvoZa/attendance.ashx?deviceKey=" + sn + "&time=1765800000000&ip=127.0.0.1&event=1", Q("{'model':0,'personId':'" + k + "','base64':'" + Png + "','temperature':'36.5'}"));
        Assert.Equal("{\"result\":1,\"success\":true}", r);
        Assert.Equal(1, Records(sn, k));
        string photo = (string)Sql("SELECT photopath + '/' + photoname FROM (SELECT photopath, photoname, machine_sn FROM kqphotoes_temp UNION ALL SELECT photopath, photoname, machine_sn FROM kqphotoes) t WHERE machine_sn = @p0", sn);
        // Backslashes in the stored path become slashes before the file check.
        Assert.True(File.Exists(photo.Replace('\\', '/')), photo);
    }

    [Fact]
    public void EventOpensForAKnownPersonWithItsRecordAndRefusesAnUnknownPersonAnOtherEventAndAnUnknownDevice()
    {
        string sn = Device(), k = Person("十四乙");
        // Builds an event post for a device, a person and an event type, putting the type in both
        // the query and the body.
        Func<string, string, int, string> ev = (dev, p, type) => Post("/torvoZa/event.ashx?deviceKey=" + dev + "&event=" + type,
            Q("{'deviceKey':'" + dev + "','time':1765800000000,'event':{'eventType':" + type + ",'personId':'" + p + "','temperature':'36.4'}}"));
        // Type 5 for a known person opens the door with the person's name in both texts and stores
        // one record and one allowed check.
        Assert.Equal("{\"ttsModContent\":\"十四乙请通行\",\"displayModContent\":\"十四乙请通行\",\"isOpenRelay\":true}", ev(sn, k, 5));
        Assert.Equal(1, Records(sn, k));
        Assert.Equal(1, Checks(sn, true));
        // An unknown person is refused and logged as a check that was not allowed.
        Assert.Contains("\"二维码无效禁止通行\",\"isOpenRelay\":false", ev(sn, "T14-nobody", 5));
        Assert.Equal(1, Checks(sn, false));
        // Other event types are refused even for a known person.
        Assert.Contains("\"无效事件\",\"isOpenRelay\":false", ev(sn, k, 1));
        Assert.Contains("\"设备不存在\",\"isOpenRelay\":false", ev("T14-nodevice", k, 5));
    }

    [Fact]
    public void QrCodeCallbackOpensForAShortCardCodeAndRefusesAnUnknownCodeAndAHealthCode()
    {
        // card is numeric text, used both as the person's cardnumber and as the QR code.
        string sn = Device(), card = (DateTime.Now.Ticks % 100000000).ToString(), k = Person("十四丙", card);
        Func<string, string> qr = code => Post("/torvoZa/qrCodeCallback.asmx?deviceKey=" + sn, Q("{'QRdata':'" + code + "','time':1765800000000,'temperature':'36.5'}"));
        Assert.Equal("{\"ttsModContent\":\"十四丙请通行\",\"displayModContent\":\"十四丙请通行\",\"isOpenRelay\":true}", qr(card));
        Assert.Equal(1, Records(sn, k));
        // Putting 9 in front gives a code that no card matches.
        Assert.Contains("\"二维码无效禁止通行\",\"isOpenRelay\":false", qr("9" + card));
        Assert.Equal(1, Checks(sn, false));
        // A code of this form gets its own refusal.
        Assert.Contains("\"系统暂不支持健康码\",\"isOpenRelay\":false", qr("FJQRJKM0123456789012345678"));
    }

    [Fact]
    public void TaskQueueHandsOutEachCommandOnceInTheCodesOrderAndItsResultMarksItAndStoresItsData()
    {
        string sn = Device(), k = Person("十四丁");
        DateTime taken = DateTime.Today.AddDays(-1).AddHours(8);   // a record of the day before, downloaded now
        // Epoch milliseconds are taken from UTC, while the later assert compares CheckTime with
        // local taken, so the site converts back to local time.
        long takenMs = (long)(taken.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        // Queues one MachineOperComm row per command by joining the device with the person;
        // OperSing 0 marks it as pending.
        Action<int> queue = c => Sql("INSERT INTO MachineOperComm (MachineID, machine_sn, EmpID, EmpName, kaoqinhao, CommandNum, OperSing) SELECT m.ID, m.machine_sn, e.EmpId, e.Name, e.Kaoqinhao, @p2, 0 FROM Machines m, EmpInfo e WHERE m.machine_sn = @p0 AND e.Kaoqinhao = @p1", sn, k, c);
        // Thirteen commands; the expected sequence below follows the site's order, not this
        // insertion order, and has fifteen tasks because some commands yield more than one.
        foreach (int c in new[] { 150, 151, 152, 102, 133, 105, 111, 106, 107, 119, 114, 100, 201 }) queue(c);
        Func<string> poll = () => Post("/torvoZa/taskInfo.asmx", "{\"deviceKey\":\"" + sn + "\"}");
        // Copies the taskNo from the task and sends a result object that is itself JSON, escaped
        // into the result string field; data adds fields to that object.
        Func<string, string, string> answer = (task, data) => Post("/torvoZa/taskInfoResult.ashx", "{\"deviceKey\":\"" + sn + "\",\"taskNo\":\""
            + Regex.Match(task, "\"taskNo\":\"(\\d+)\"").Groups[1].Value + "\",\"result\":\"" + Q("{'result':1,'success':true,'msg':''" + data + "}").Replace("\"", "\\\"") + "\"}");
        var sent = new List<string>();
        var tasks = new Queue<string>(new[] { poll(), poll() }); // a task handed out and not yet answered is not sent again
        // Polls again only once the queue is empty, and the loop ends when a poll returns no
        // taskNo.
        while (tasks.Count > 0)
        {
            string t = tasks.Dequeue(), name = Regex.Match(t, "\"interfaceName\":\"(\\w+)\"").Groups[1].Value;
            // Appends the switchMode digit to the name when present, which tells the three
            // setConfig tasks apart.
            sent.Add(name + Regex.Match(t, "switchMode\":(\\d)").Groups[1].Value);
            // Only these three interfaces return data, and each feeds an assertion below.
            string data = name == "information" ? ",'data':{'version':'GD-V8.2','personCount':9,'ip':'127.0.0.9'}"
                : name == "personfindByPage" ? ",'data':{'pageInfo':{'index':0,'length':500,'size':1},'personInfos':[{'id':'" + k + "','idcardNum':'14','iDNumber':''}]}"
                : name == "newFindRecords" ? ",'data':{'pageInfo':{'index':0,'length':50,'size':1},'records':[{'personId':'" + k + "','temperature':'36.6','time':'" + takenMs + "'}]}" : "";
            Assert.Equal("{\"result\":true}", answer(t, data));
            string next = tasks.Count == 0 ? poll() : "";
            if (Regex.IsMatch(next, "\"taskNo\":\"\\d")) tasks.Enqueue(next);
        }
        Assert.Equal("opendoor setTime restartDevice information persondelete persondelete devicereset personcreate createPasstime permissionsCreate personfindByPage newFindRecords setConfig2 setConfig0 setConfig1", string.Join(" ", sent));
        // Thirteen commands are marked done even though fifteen tasks were sent.
        Assert.Equal(13, Convert.ToInt32(Sql("SELECT COUNT(*) FROM MachineOperComm WHERE machine_sn = @p0 AND OperSing = 1", sn)));
        Assert.Equal("GD-V8.2|9|127.0.0.9", Sql("SELECT edition + '|' + CAST(usercount AS varchar(10)) + '|' + IP FROM Machines WHERE machine_sn = @p0", sn));
        // The idcardNum from the person listing is stored as the person's IC on this machine.
        Assert.Equal("14", Sql("SELECT IC FROM MachineEmp WHERE machine_sn = @p0 AND Kaoqinhao = @p1", sn, k));
        Assert.Equal(1, Records(sn, k));
        // The downloaded record keeps the time it was taken, not the time it was downloaded.
        Assert.Equal(taken, Convert.ToDateTime(Sql("SELECT CheckTime FROM (SELECT BadgeNumber, CheckTime FROM KqJLLS_temp UNION ALL SELECT BadgeNumber, CheckTime FROM KqJLLS) t WHERE BadgeNumber = @p0", k)));
        // a registration without a face ends at its third step and lets the next one through; this one has a face that
        // the management system holds under BSPath, which reaches the GD-V8 terminal embedded as base64
        string url = "/Resources/RsEmpPhoto/T14/" + k + ".png", file = Data + "/bs" + url;
        // Places the photo file where the ImageUrl resolves under Data/bs.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, Convert.FromBase64String(Png));
        Sql("INSERT INTO RsEmpPhoto (EmpID, ImageUrl) SELECT EmpId, @p1 FROM EmpInfo WHERE Kaoqinhao = @p0", k, url);
        queue(105);
        string step = poll();
        Assert.Contains("\"interfaceName\":\"personcreate\"", step);
        // Three answers get past the steps that also run without a face, and the fourth task is
        // facecreate with the file's bytes as base64.
        for (int i = 0; i < 3; i++) { answer(step, ""); step = poll(); }
        Assert.Contains("\"interfaceName\":\"facecreate\"", step);
        Assert.Contains("\"imgBase64\":\"" + Png + "\"", step);
    }

    [Fact]
    public void MacOpenCtronlSetsTheTerminalsDoorModeAndRefusesAnOtherEventAndAnUnknownDevice()
    {
        string sn = Device();
        // event 2 answers code 0 and is passed on to the terminal, whose config then shows
        // switchMode 2.
        Assert.Contains("\"code\":\"0\"", Http.GetStringAsync(Site + "/torvoZa/macOpenCtronl.ashx?sn=" + sn + "&event=2").Result);
        Assert.Contains("\"switchMode\":2", Http.GetStringAsync("http://127.0.0.1:8090/stub/face/config").Result);
        // Only events 0, 1 and 2 are accepted.
        Assert.Contains("\"msg\":\"event只能为0,1,2", Http.GetStringAsync(Site + "/torvoZa/macOpenCtronl.ashx?sn=" + sn + "&event=3").Result);
        Assert.Contains("\"msg\":\"设备不存在\"", Http.GetStringAsync(Site + "/torvoZa/macOpenCtronl.ashx?sn=T14-nodevice&event=1").Result);
    }

    [Fact]
    public void WoCallbacksAndImgregAnswerAsTheirCodeIs()
    {
        string back = Q("{'deviceKey':'" + Device() + "','personGuid':'p-1','faceGuid':'f-1','type':1,'msg':'ok','deviceType':1}");
        // The upload and delete callbacks both answer success for the same body, while an empty
        // body gets its own message.
        Assert.Contains("\"msg\": \"成功\"", Post("/WO/WODevUpBack.ashx", back));
        Assert.Contains("\"msg\": \"成功\"", Post("/WO/WODevDeleteBack.ashx", back));
        Assert.Contains("\"msg\": \"返回body数据为空\"", Post("/WO/WODevUpBack.ashx", ""));
        // WOJLBack answers failue for this body, and imgreg answers with fixed text.
        Assert.Contains("\"msg\": \"failue\"", Post("/WO/WOJLBack.ashx", back));
        Assert.Equal("Hello World", Post("/torvoZa/imgreg.ashx", ""));
    }
}
