/*
 * Drives the site's terminal endpoints with plain HTTP POSTs and checks the resulting rows
 * directly with SQL. Each test seeds its own terminal in Machines and person in EmpInfo through
 * Device and Person, and queues commands in MachineOperComm through Queue. It then plays the
 * terminal: it polls for commands, sends feedback or uploads records, and reads OperSing through
 * State to see how each command ended. Ids from Id keep the rows of different tests and runs
 * apart, so the tests share one database without cleaning up.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static SiteHost;

// Face terminals on the DevService protocol, attendance uploads and the root pages against the started site
// (SiteAndAttendance 2); the terminal is played by plain POSTs. Rows are "T11-...".
public class DevServiceTests
{
    static int seq;
    /// <summary>
    /// Ticks modulo 100000000 keep at most eight digits, and the static counter makes two calls
    /// within one tick still differ, e.g. "T11-12345678-3" then "T11-12345678-4".
    /// </summary>
    static string Id() => "T11-" + DateTime.Now.Ticks % 100000000 + "-" + ++seq;
    static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>
    /// Builds a JSON POST to the started site. The optional hzyf header carries a terminal's token.
    /// The call blocks on Result, so a test has each answer before its next step.
    /// </summary>
    static HttpResponseMessage Send(string path, string body, string hzyf = null)
    {
        var m = new HttpRequestMessage(HttpMethod.Post, Site + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if (hzyf != null) m.Headers.Add("hzyf", hzyf);
        return Http.SendAsync(m).Result;
    }
    static string Post(string path, string body) => Send(path, body).Content.ReadAsStringAsync().Result;
    /// <summary>
    /// Lets the JSON in these tests be written with single quotes. Every apostrophe becomes a
    /// double quote, so no value in that JSON may contain one.
    /// </summary>
    static string Q(string json) => json.Replace('\'', '"');

    static string Device(string sn = null)
    {
        sn = sn ?? Id();
        // The serial doubles as the alias. The row is a non-deleted terminal of type 101 in area
        // 1, which is what the endpoints look up by machine_sn.
        Sql("INSERT INTO Machines (machine_sn, MachineAlias, Area, devType, devTypeUse, inout, Deleted) VALUES (@p0, @p0, 1, 101, '0', 0, 0)", sn);
        return sn;
    }

    static string Person(string name, string card = "")
    {
        string k = Id();
        // Work number and attendance number get the same id, which the tests send as user_id and
        // read back as BadgeNumber or Kaoqinhao.
        Sql("INSERT INTO EmpInfo (DeptID, Gonghao, Kaoqinhao, Name, Status, cardnumber) VALUES (0, @p0, @p0, @p1, 1, @p2)", k, name, card);
        return k;
    }

    /// <summary>Queues a command for the terminal and person; returns its id.</summary>
    static int Queue(string sn, string kqh, int cmd) => Convert.ToInt32(Sql(
        "INSERT INTO MachineOperComm (MachineID, machine_sn, EmpID, EmpName, kaoqinhao, CommandNum) SELECT m.ID, m.machine_sn, e.EmpId, e.Name, e.Kaoqinhao, @p2 " +
        "FROM Machines m, EmpInfo e WHERE m.machine_sn = @p0 AND e.Kaoqinhao = @p1; SELECT MAX(ID) FROM MachineOperComm WHERE machine_sn = @p0", sn, kqh, cmd));

    /// <summary>
    /// As asserted below, OperSing is 1 once a command is handed out or confirmed, and -100 after
    /// feedback with a failing result.
    /// </summary>
    static int State(int comid) => Convert.ToInt32(Sql("SELECT OperSing FROM MachineOperComm WHERE ID = @p0", comid));

    // attendance rows of a terminal, staged or already moved by the P_KqJLDeal timer
    static int Records(string sn, string kqh) => Convert.ToInt32(Sql(
        "SELECT COUNT(*) FROM (SELECT BadgeNumber, machine_sn FROM KqJLLS_temp UNION ALL SELECT BadgeNumber, machine_sn FROM KqJLLS) t WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, kqh));

    /// <summary>
    /// Upper-case hex of the MD5 of the UTF-8 bytes, two digits per byte, 32 characters in all.
    /// </summary>
    static string Md5(string s) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));

    [Fact]
    public void PollHandsOutQueuedCommandsAndFeedbackMarksThemDone()
    {
        // The card "12345" is expected back padded to ten digits, and the photo bytes 1, 2, 3 come
        // back in Base64 as "AQID".
        string sn = Device(), kqh = Person("张十一", "12345");
        Sql("INSERT INTO RsEmpPhoto (EmpID, ByteData) SELECT EmpId, @p1 FROM EmpInfo WHERE Kaoqinhao = @p0", kqh, new byte[] { 1, 2, 3 });
        // Queued in this order, so the ids rise: add 105, delete 106, time 100 and restart 114,
        // all for the same person on the same terminal.
        int add = Queue(sn, kqh, 105), del = Queue(sn, kqh, 106), time = Queue(sn, kqh, 100), restart = Queue(sn, kqh, 114);

        // a pending delete holds the add back; the restart is done once handed out
        string r = Post("/DevService/GetRequest.ashx", Q("{'sn':'" + sn + "'}"));
        Assert.Contains("\"addemps\":[]", r);
        Assert.Contains(Q("'deleteemps':[{'comid':" + del + ",'comtype':106,'name':'张十一','user_id':'" + kqh + "'}]"), r);
        Assert.Contains(Q("'servertime':[{'comid': '" + time + "'"), r);
        Assert.Contains(Q("'startdev':[{'comid': '" + restart + "','comtype': '114','start': 'true'}]"), r);
        Assert.Equal(1, State(restart));

        // The delete reports result 0 and is marked 1. The time command reports -1 and is marked
        // -100. The endpoint still answers 0 for the feedback as a whole.
        r = Post("/DevService/FeedBack.ashx", Q("{'sn':'" + sn + "','content':{'deleteemps':[{'comid':'" + del + "','result':'0','msg':'ok'}],'servertime':[{'comid':'" + time + "','result':'-1','msg':'bad'}]}}"));
        Assert.Contains("\"result\": \"0\"", r);
        Assert.Equal(1, State(del));
        Assert.Equal(-100, State(time));

        // With the delete done, nothing holds the add back, so this second poll hands out the
        // person with card, photo and pass times.
        r = Post("/DevService/GetRequest.ashx", Q("{'sn':'" + sn + "'}"));
        Assert.Contains(Q("'addemps':[{'comid':'" + add + "','empid':"), r);
        Assert.Contains(Q("'ic':'0000012345'"), r);
        Assert.Contains(Q("'face_template':'AQID'"), r);
        Assert.Contains(Q("'passtime':'00:00:00,23:59:59'"), r); // no time group: the whole day
        Post("/DevService/FeedBack.ashx", Q("{'sn':'" + sn + "','content':{'addemps':[{'comid':'" + add + "','comtype':'105','result':'0','msg':'ok'}]}}"));
        Assert.Equal(1, State(add));
    }

    [Fact]
    public void PSerialTerminalGetsTheTenDigitCardWithoutItsLeadingZerosOnly()
    {
        // A serial starting with "P" gets the card without its leading zeros: "0001234500" becomes
        // "1234500", and the trailing zeros stay.
        string sn = Device("P" + Id()), kqh = Person("张十二", "0001234500");
        Sql("INSERT INTO RsEmpPhoto (EmpID, ByteData) SELECT EmpId, @p1 FROM EmpInfo WHERE Kaoqinhao = @p0", kqh, new byte[] { 1, 2, 3 });
        Queue(sn, kqh, 105);
        Assert.Contains(Q("'ic':'1234500'"), Post("/DevService/GetRequest.ashx", Q("{'sn':'" + sn + "'}")));
    }

    [Fact]
    public void YuFanTerminalMustSignItsPoll()
    {
        // YuFan serials are 16 hex digits (MAC + model); the token is MD5 of the serial
        string sn = Device(DateTime.Now.Ticks.ToString("X16"));
        // Without the hzyf header the poll is refused with a missing-token message. With a token
        // that is not the serial's hash, the door poll answers -2.
        Assert.Contains("未提供令牌", Post("/DevService/GetRequest.ashx", Q("{'sn':'" + sn + "'}")));
        Assert.Contains("\"result\": \"-2\"", Send("/DevService/OpenDoor.ashx", Q("{'sn':'" + sn + "'}"), Md5("other")).Content.ReadAsStringAsync().Result);
        var r = Send("/DevService/GetRequest.ashx", Q("{'sn':'" + sn + "'}"), Md5(sn));
        Assert.Contains("\"result\":\"0\"", r.Content.ReadAsStringAsync().Result);
        // The site signs its answer in turn: the hzyf response header is the MD5 of the token,
        // here the MD5 of the MD5 of the serial.
        Assert.Equal(Md5(Md5(sn)), r.Headers.GetValues("hzyf").Single());
    }

    [Fact]
    public void OpenDoorPollHandsOutTheOpenCommand()
    {
        string sn = Device(), kqh = Person("门十一");
        int open = Queue(sn, kqh, 201);
        // The whole answer is compared, so field order, the count sent as text and the comid sent
        // as an unquoted number all matter.
        Assert.Equal(Q("{'result':'0','content':{'comcount':'1','opendoor':[{'comid':" + open + ",'comtype':201}]},'msg':'获取成功'}"),
            Post("/DevService/OpenDoor.ashx", Q("{'sn':'" + sn + "'}")));
        Post("/DevService/FeedBack.ashx", Q("{'sn':'" + sn + "','content':{'opendoor':[{'comid':'" + open + "','result':'0','msg':'opened'}]}}"));
        Assert.Equal(1, State(open));
    }

    [Fact]
    public void FeedbackStoresDownloadedRecordsUsersAndDeviceInfo()
    {
        string sn = Device(), kqh = Person("下十一");
        // Three commands are answered by one feedback: 102 downloads records, 133 reads device
        // users and 119 reads device info. Each is confirmed by its own block in the body.
        int jl = Queue(sn, kqh, 102), users = Queue(sn, kqh, 133), info = Queue(sn, kqh, 119);
        string r = Post("/DevService/FeedBack.ashx", Q("{'sn':'" + sn + "','content':{" +
            "'downjl':[{'comid':'" + jl + "','user_id':'" + kqh + "','recog_time':'" + Now + "','photo':'" + Png + "','temperature':'36.6','result':'0','msg':'成功'}]," +
            "'getdevsuser':[{'comid':'" + users + "','user_id':'" + kqh + "','name':'下十一','ic':'0000000000','hasface':'1','sn':'" + sn + "','result':'0','msg':'ok'}]," +
            "'getdevsinform':[{'comid':'" + info + "','count':'42','ver':'V1.67','ip':'10.0.0.9','result':'0','msg':'ok'}]}}"));
        Assert.Contains("设备操作后回馈消息给服务端执行成功", r);
        Assert.Equal(1, Records(sn, kqh));
        // The photo row is counted in both the staging table and the table the timer moves it to,
        // because the move can happen at any moment.
        Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM kqphotoes_temp WHERE machine_sn = @p0", sn)) + Convert.ToInt32(Sql("SELECT COUNT(*) FROM kqphotoes WHERE machine_sn = @p0", sn)));
        // A card of all zeros from the terminal is stored as an empty IC.
        Assert.Equal("", Sql("SELECT IC FROM MachineEmp WHERE machine_sn = @p0 AND Kaoqinhao = @p1", sn, kqh));
        Assert.Equal("42|V1.67|10.0.0.9", Sql("SELECT CAST(usercount AS varchar(10)) + '|' + edition + '|' + IP FROM Machines WHERE machine_sn = @p0", sn));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { State(jl), State(users), State(info) });

        // A serial that is not in Machines gets result -2.
        Assert.Contains("\"result\": \"-2\"", Post("/DevService/FeedBack.ashx", Q("{'sn':'" + Id() + "','content':{}}")));
    }

    [Fact]
    public void UploadAttendanceWritesTheRecord()
    {
        string sn = Device(), kqh = Person("传十一");
        string r = Post("/DevService/UploadAttendance.ashx", Q("{'sn':'" + sn + "','content':{'count':1,'logs':[{'sn':'" + sn + "','user_id':'" + kqh +
            "','recog_time':'" + Now + "','recog_type':1,'photoes':'" + Png + "','temperature':'36.5'}]}}"));
        Assert.Contains("上传识别结果成功", r);
        Assert.Equal(1, Records(sn, kqh));

        // an unknown terminal is answered 0 and named
        string other = Id();
        // Even with no logs, an unknown serial is answered with result 0 and a message that names
        // it, unlike the feedback endpoint's -2.
        Assert.Contains("\"result\": \"0\"", r = Post("/DevService/UploadAttendance.ashx", Q("{'sn':'" + other + "','content':{'count':0,'logs':[]}}")));
        Assert.Contains("序列号为" + other + "的设备在系统中不存在", r);
    }

    [Fact]
    public void UploadAttendanceGivesARecordWithoutAPhotoNoPhoto()
    {
        string sn = Device(), a = Person("传十二"), b = Person("传十三");
        Func<string, string, string> log = (k, img) => "{'sn':'" + sn + "','user_id':'" + k + "','recog_time':'" + Now + "','recog_type':1,'photoes':'" + img + "','temperature':'36.5'}";
        // Two logs go in one upload, one with the photo and one with an empty photoes field.
        Assert.Contains("上传识别结果成功", Post("/DevService/UploadAttendance.ashx", Q("{'sn':'" + sn + "','content':{'count':2,'logs':[" + log(a, Png) + "," + log(b, "") + "]}}")));
        Func<string, string> photo = k => Sql("SELECT Photoname FROM KqJLLS_temp WHERE machine_sn = @p0 AND BadgeNumber = @p1", sn, k).ToString();
        // The photo name carries the person's attendance number, while the record without a photo
        // keeps an empty name.
        Assert.Contains(a, photo(a));
        Assert.Equal("", photo(b));
    }

    /// <summary>
    /// Posts url-encoded form fields instead of JSON, as the form-based attendance endpoint
    /// expects.
    /// </summary>
    static string Form(string path, Dictionary<string, string> form) =>
        Http.PostAsync(Site + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;

    [Fact]
    public void FjKqUploadWritesTheRecordOfTheWorker()
    {
        string sn = Device(), kqh = Person("福十一");
        // The JSON travels in the form field "data". The image keeps its data URI prefix, and
        // checkTime uses the sortable "s" format.
        string data = Q("{'deviceCode':'" + sn + "','deviceVerify':'P01','attendances':[{'workerCode':'" + kqh + "','workerName':'x','image':'data:image/jpeg;base64," +
            Png + "','checkTime':'" + DateTime.Now.ToString("s") + "'}]}");
        Assert.Contains("\"code\": 0", Form("/DevService/FjKq.ashx", new Dictionary<string, string> { { "data", data } }));
        Assert.Equal(1, Records(sn, kqh));

        // Without a "data" field the answer is empty. With the device code swapped for an unknown
        // one, the answer says it does not exist.
        Assert.Equal("", Form("/DevService/FjKq.ashx", new Dictionary<string, string> { { "x", data } }));
        Assert.Contains("不存在", Form("/DevService/FjKq.ashx", new Dictionary<string, string> { { "data", data.Replace(sn, Id()) } }));
    }

    [Fact]
    public void PlatformPushWritesTheRecord()
    {
        string sn = Device(), kqh = Person("推十一");
        // The terminal serial travels as ldid and the attendance number as jobNumber, and the
        // answer is compared in full.
        string r = Post("/STKqjl/STRecord1.ashx", Q("{'messageId':'m1','eventType':1,'data':{'ldid':'" + sn + "','jobNumber':'" + kqh + "','signTimeStr':'" + Now + "'}}"));
        Assert.Equal(Q("{'code':200,'message':'success','desc':'','data':null}"), r);
        Assert.Equal(1, Records(sn, kqh));
    }

    [Theory]
    [InlineData("/DevService/ImgRegCallBack.ashx")]
    [InlineData("/DevService/RecUserInfo.ashx")]
    public void EnrolledPersonBecomesThePhotoAndCard(string path)
    {
        string sn = Device(), kqh = Person("录十一");
        // Both enrolment endpoints get the same body and must answer result 0 with an empty
        // message.
        Assert.Equal(Q("{'result':'0','msg':''}"), Post(path, Q("{'sn':'" + sn + "','user_id':'" + kqh + "','name':'录十一','ic':'778899','face_template':'" + Png + "'}")));
        // The stored photo must equal the Base64-decoded face_template byte for byte, and the card
        // must replace the empty one Person set.
        Assert.Equal(Convert.FromBase64String(Png), (byte[])Sql("SELECT p.ByteData FROM RsEmpPhoto p JOIN EmpInfo e ON e.EmpId = p.EmpID WHERE e.Kaoqinhao = @p0", kqh));
        Assert.Equal("778899", Sql("SELECT cardnumber FROM EmpInfo WHERE Kaoqinhao = @p0", kqh));

        Assert.Contains("\"result\": \"-2\"", Post(path, Q("{'sn':'" + Id() + "','user_id':'" + kqh + "','ic':'','face_template':''}")));
    }

    [Fact]
    public void StrangerSnapshotIsSavedAndListed()
    {
        string sn = Device();
        // A stranger log carries no user_id. The snapshot is written to a file, and the file's
        // path is stored in FaceBlacklist.
        Assert.Contains("上传黑名单成功", Post("/DevService/FaceBlacklist.asmx", Q("{'sn':'" + sn + "','content':{'logs':[{'sn':'" + sn + "','recog_time':'" + Now + "','photoes':'" + Png + "'}]}}")));
        string photo = (string)Sql("SELECT photo FROM FaceBlacklist WHERE sn = @p0", sn);
        // The stored path uses backslashes and one folder per day. Turning them into slashes lets
        // File.Exists check it on a host that uses forward-slash paths.
        Assert.Contains(@"\Black\" + DateTime.Now.ToString("yyyyMMdd") + @"\", photo);
        Assert.True(System.IO.File.Exists(photo.Replace('\\', '/')));

        // An empty log list gets an empty answer, and an unknown serial gets -2.
        Assert.Equal("", Post("/DevService/FaceBlacklist.asmx", Q("{'sn':'" + sn + "','content':{'logs':[]}}")));
        Assert.Contains("\"result\": \"-2\"", Post("/DevService/FaceBlacklist.asmx", Q("{'sn':'" + Id() + "','content':{'logs':[{'sn':'x','recog_time':'" + Now + "','photoes':''}]}}")));
    }

    [Fact]
    public void AttendanceStubsAndRootPagesAnswer()
    {
        // Init echoes the body back only when all its query values are present; with just
        // deviceKey the answer is empty.
        Assert.Equal("body", Post("/Attendance/Init.ashx?deviceKey=k&time=1&ip=1&personCount=1&faceCount=1&version=1", "body"));
        Assert.Equal("", Post("/Attendance/Init.ashx?deviceKey=k", "body"));
        Assert.Equal("Hello World", Http.GetStringAsync(Site + "/Attendance/downPerson.ashx").Result);
        Assert.Contains("<div>接口数据库连接正常</div>", Http.GetStringAsync(Site + "/Test.aspx").Result);
        Assert.Contains("<div></div>", Http.GetStringAsync(Site + "/WebForm1.aspx").Result);
    }
}
