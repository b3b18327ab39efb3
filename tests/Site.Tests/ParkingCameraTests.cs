/*
 * The static constructor builds one park, two lanes and four plate holders, and each test adds its
 * own cameras through Camera so that Passes reads one camera's history. Requests go out as camera
 * form posts through Cam and Online, or as JSON and query strings through Post and Get. Replies
 * are matched on the gpio block (Open or Shut) and on screen text converted with Led. Commands
 * queued in tb_iocar_cmd are handed out on the next heartbeat of the matching camera, which drives
 * the gate-open, whitelist and payment flows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;
using static SiteHost;

// Plate cameras and parking controllers against the started site (SiteAndAttendance 2, MitenixPayHurs 1,
// MitenixPayFee 5): ElveDor/WebApi, BSApi, OnlyRecApi, CalFee, CalTimeTicker, TALDETO/*, parking/*. The camera is a
// form POST; its LED/voice frames are GBK text in hex. Parks, cameras and plates are "T12...".
public class ParkingCameraTests
{
    /// <summary>
    /// The remainder of the millisecond count modulo 10^7, padded to seven digits, makes every
    /// park, plate and camera name unique to the run.
    /// </summary>
    static readonly string N = (DateTime.Now.Ticks / 10000 % 10000000).ToString("D7");
    static readonly string Park = "T12P" + N, White = "W" + N, Temp = "L" + N, Temp2 = "M" + N, Visitor = "V" + N;
    static readonly string ParkId, LaneIn, LaneOut;
    static int seq;

    // The site caches the employees and the parks, so they are in place before the first request; a park pushed by the
    // cloud (ElveDor/ParkApi) resets the cached park list.
    static ParkingCameraTests()
    {
        // @@IDENTITY returns the new row's id. Camera rows store this id as park_id, while camera
        // messages send the code Park.
        ParkId = Sql("INSERT INTO AllCategory (CategoryCode, CategoryName, GroupName, M1, CLTotal) VALUES (@p0, N'T12场', 'ParkType', '100', 100); SELECT @@IDENTITY", Park).ToString();
        // The pushed park has the code Park + "X". Per the comment above, the push resets the
        // cached park list, so the row inserted just before is seen.
        Post("/ElveDor/ParkApi.ashx", "{\"api\":\"parking\",\"parkingId\":\"" + Park + "X\",\"parkingName\":\"T12\"}");
        string lane = "INSERT INTO AllCategory (CategoryCode, CategoryName, GroupName, M1, M2) VALUES (@p0, @p0, 'ParkLane', @p1, @p2); SELECT @@IDENTITY";
        // M1 holds the park code, and M2 is "0" for the entry lane and "1" for the exit lane.
        LaneIn = Sql(lane, Park + "I", Park, "0").ToString();
        LaneOut = Sql(lane, Park + "O", Park, "1").ToString();
        // White and both temporary cars get Status 1 and FK 0. Visitor gets Status 2, FK 1 and no
        // plate type. Each holder also gets a tb_iocar_emp row naming the park code and valid
        // until 2099.
        foreach (var e in new[] { new[] { White, "白名单", "1", "0" }, new[] { Temp, "临时车", "1", "0" }, new[] { Temp2, "临时车", "1", "0" }, new[] { Visitor, "", "2", "1" } })
            Sql(@"INSERT INTO EmpInfo (Gonghao, Name, Status, chepai_1, chepaitype, FK, M15, M6, M7, M8, M9) VALUES (@p0, @p0, @p2, @p0, @p1, @p3, N'同意', '2020-01-01', '00:00', '2099-01-01', '23:59');
                  INSERT INTO tb_iocar_emp (EmpID, ParkTypeIDS, EndDate) SELECT EmpId, @p4, '2099-01-01' FROM EmpInfo WHERE Gonghao = @p0", e[0], e[1], e[2], e[3], Park);
    }

    /// <summary>All rows as "a|b;c|d" (bits as True/False).</summary>
    static string Rows(string sql, params object[] v)
    {
        // Null columns come out empty and bit columns as True or False. For example, one row of a
        // plate, a set bit and a null gives "W1234567|True|".
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
            var rows = new List<string>();
            using (var r = cmd.ExecuteReader())
                while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())));
            return string.Join(";", rows);
        }
    }

    static string Post(string path, string body) =>
        Http.PostAsync(Site + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
    static string Get(string path) => Http.GetStringAsync(Site + path).Result;

    /// <summary>A camera message: form fields as "key=value" pairs.</summary>
    static string Cam(string path, params string[] kv) => Http.PostAsync(Site + path, new FormUrlEncodedContent(
        kv.Select(s => s.Split(new[] { '=' }, 2)).Select(p => new KeyValuePair<string, string>(p[0], p[1])))).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// fk is appended to the path as a query string. start_time is in Unix seconds, and the picture
    /// is a fixed small image.
    /// </summary>
    static string Online(string path, string cam, string plate, long time, string fk = "") =>
        Cam(path + fk, "type=online", "park_id=" + Park, "cam_id=" + cam, "start_time=" + time, "plate_num=" + plate, "triger_type=video",
            "picture=iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ_pLvAAAAAElFTkSuQmCC");

    static long Now(int seconds = 0) => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;

    /// <summary>A camera on the entry (in) or exit lane of the park; returns its cam_id.</summary>
    static string Camera(bool exit)
    {
        // Interlocked keeps camera ids distinct even if tests of this class run concurrently.
        string id = "T12C" + N + "-" + Interlocked.Increment(ref seq);
        // The exit flag picks the lane, which is what makes a camera an entry or an exit camera.
        Sql("INSERT INTO tb_iocar_dev (park_id, lane_id, cam_name, cam_id, produceType, deleted) VALUES (@p0, @p1, @p2, @p2, 0, 0)", ParkId, exit ? LaneOut : LaneIn, id);
        return id;
    }

    /// <summary>
    /// Each GBK byte becomes two uppercase hex digits. For example, "VIP车" is 3 ASCII bytes plus 2
    /// bytes for the last character, giving 10 hex digits.
    /// </summary>
    static string Led(string text) => string.Concat(Encoding.GetEncoding(936).GetBytes(text).Select(b => b.ToString("X2")));
    const string Open = "\"gpio_data\":[{\"ionum\":\"io1\",\"action\":\"on\"}]", Shut = "\"gpio_data\":[]";

    /// <summary>The camera's passes as "plate|nodeflag|HasIn|is_whitelist|isOnline|has image", oldest first.</summary>
    static string Passes(string cam) => Rows(@"SELECT CarPlate, nodeflag, HasIn, is_whitelist, isOnline, CASE WHEN ImgUrl LIKE '%.jpg' THEN 'img' ELSE '' END
        FROM tb_iocar_history WHERE nodeName = @p0 ORDER BY ioTime", cam);

    [Fact]
    public void WebApi_WhiteListedPlateOpensAndIsRecorded_StrangerIsRefused_CommandsGoOutOnTheHeartbeat()
    {
        string cam = Camera(false);
        // Command 201 is queued unsent, with OperSing 0. The heartbeat answers with an open gate
        // and marks the command as sent with 1.
        Sql("INSERT INTO tb_iocar_cmd (MachineID, CommandNum, OperSing) SELECT id, '201', 0 FROM tb_iocar_dev WHERE cam_id = @p0", cam);
        Assert.Contains(Open, Cam("/ElveDor/WebApi.ashx", "type=heartbeat", "cam_id=" + cam));
        Assert.Equal(1, Sql("SELECT OperSing FROM tb_iocar_cmd c JOIN tb_iocar_dev d ON d.id = c.MachineID WHERE d.cam_id = @p0", cam));

        string r = Online("/ElveDor/WebApi.ashx", cam, White, Now(-60));
        Assert.Contains(Open, r);
        Assert.Contains(Led("VIP车"), r);
        // the space left is on the entry screen at the next heartbeat
        Assert.Contains(Led("剩余车位"), Cam("/ElveDor/WebApi.ashx", "type=heartbeat", "cam_id=" + cam));

        // two strangers: refused, each recorded under its own id and photo
        r = Online("/ElveDor/WebApi.ashx", cam, "X" + N, Now(-50));
        Assert.Contains(Shut, r);
        Assert.Contains(Led("外来车辆禁止入内"), r);
        Online("/ElveDor/WebApi.ashx", cam, "Y" + N, Now(-50));
        // The whitelisted entry is stored with HasIn 1 and is_whitelist 1. Both refused strangers
        // get 2 in those columns, and all three rows keep an image.
        Assert.Equal(White + "|0|1|1|True|img;X" + N + "|0|2|2|True|img;Y" + N + "|0|2|2|True|img", Passes(cam));
        // Each stranger's photo is stored under its own URL.
        Assert.Equal(2, Sql("SELECT COUNT(DISTINCT ImgUrl) FROM tb_iocar_history WHERE CarPlate IN (@p0, @p1)", "X" + N, "Y" + N));

        // an unknown camera is told so, and its heartbeat registers it under the park it names
        string unknown = "T12U" + N;
        // Even a whitelisted plate is refused when the camera is not registered.
        r = Online("/ElveDor/WebApi.ashx", unknown, White, Now());
        Assert.Contains(Led("设备未注册"), r);
        Assert.Contains(Shut, r);
        // A heartbeat naming a park registers the camera under that park's id with the remark
        // shown, and the reply is empty.
        Assert.Equal("", Cam("/ElveDor/WebApi.ashx", "type=heartbeat", "park_id=" + Park, "cam_id=" + unknown));
        Assert.Equal(ParkId + "|自动增加", Sql("SELECT park_id + '|' + remark FROM tb_iocar_dev WHERE cam_id = @p0", unknown));
        // A message with no type gets an empty reply.
        Assert.Equal("", Cam("/ElveDor/WebApi.ashx", "cam_id=" + cam));
    }

    [Fact]
    public void WebApi_TempCarsAreChargedAtTheExit_PayingOpensEachExitOnItsNextHeartbeat()
    {
        string camIn = Camera(false), camOut = Camera(true), camOut2 = Camera(true);
        // Both cars enter about two hours before the exit, at 7200 and 7100 seconds ago.
        Assert.Contains(Open, Online("/ElveDor/WebApi.ashx", camIn, Temp, Now(-7200)));
        Assert.Contains(Open, Online("/ElveDor/WebApi.ashx", camIn, Temp2, Now(-7100)));
        // The entry leaves one open stay, with the in time set and no out time yet.
        Assert.Equal(1, Sql("SELECT COUNT(*) FROM t_carInOutBefore WHERE plateNumber = @p0 AND inTime IS NOT NULL AND outTime IS NULL", Temp));

        // At the exit an unpaid car is held and asked to pay, and the fee is stored as totalFee.
        string r = Online("/ElveDor/WebApi.ashx", camOut, Temp, Now());
        Assert.Contains(Shut, r);
        Assert.Contains(Led("请缴费"), r);
        decimal fee = Convert.ToDecimal(Sql("SELECT totalFee FROM t_carInOutBefore WHERE plateNumber = @p0", Temp));
        Assert.True(fee > 0);
        Online("/ElveDor/WebApi.ashx", camOut2, Temp2, Now());

        string q = Get("/ElveDor/CalFee.ashx?type=calfee&plate_num=" + Temp);
        Assert.Contains("\"error_num\":0", q);
        // The query reports the stored fee with one decimal, for example 10 becomes "10.0".
        Assert.Contains("\"fee\":" + fee.ToString("0.0"), q);
        // The order id ends with the exit camera's id, which ties the payment to the camera that
        // saw the car.
        string order = q.Split(new[] { "\"orderid\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
        Assert.EndsWith("_" + camOut, order);
        // A result call without success and orderid is rejected as bad parameters.
        Assert.Equal("参数有误", Get("/ElveDor/CalFee.ashx?type=result&plate_num=" + Temp));
        Assert.Equal("ok", Get("/ElveDor/CalFee.ashx?type=result&success=true&plate_num=" + Temp + "&orderid=" + order));
        q = Get("/ElveDor/CalFee.ashx?type=calfee&plate_num=" + Temp2);
        Assert.Equal("ok", Get("/ElveDor/CalFee.ashx?type=result&success=true&plate_num=" + Temp2 + "&orderid=" + q.Split(new[] { "\"orderid\":\"" }, StringSplitOptions.None)[1].Split('"')[0]));

        // both exits open, each on its own heartbeat
        foreach (string cam in new[] { camOut, camOut2 })
        {
            r = Cam("/ElveDor/WebApi.ashx", "type=heartbeat", "cam_id=" + cam);
            Assert.Contains(Open, r);
            Assert.Contains(Led("成功缴费"), r);
        }
        // The exit row has nodeflag 1 and HasIn 1.
        Assert.Equal(Temp + "|1|1|2|True|img", Passes(camOut));
        // A plate with no stay is answered with error 100.
        Assert.Contains("\"error_num\":100", Get("/ElveDor/CalFee.ashx?type=calfee&plate_num=NOSUCH"));
    }

    [Fact]
    public void BSApi_SyncsTheWhiteListOnTheHeartbeat_AndOpensForWhiteListAndInvitedVisitor()
    {
        string cam = Camera(false);
        // Queues command 101 carrying White's plate for this camera.
        Sql("INSERT INTO tb_iocar_cmd (MachineID, EmpID, CommandNum, Chepai, OperSing) SELECT d.id, e.EmpId, '101', e.chepai_1, 0 FROM tb_iocar_dev d, EmpInfo e WHERE d.cam_id = @p0 AND e.Gonghao = @p1", cam, White);
        Assert.Contains("\"whitelist_data\":[{\"Action\":\"add\",\"PlateNumber\":\"" + White + "\",\"Type\":\"W\"", Cam("/ElveDor/BSApi.ashx", "type=heartbeat", "cam_id=" + cam));
        // After the heartbeat, the command is marked as sent and as added.
        Assert.Equal("1|True", Rows("SELECT OperSing, HasAdd FROM tb_iocar_cmd c JOIN tb_iocar_dev d ON d.id = c.MachineID WHERE d.cam_id = @p0", cam));

        Assert.Contains(Open, Online("/ElveDor/BSApi.ashx", cam, White, Now(-40)));
        // fk=true lets the invited visitor in with the visitor screen text, and fk=false keeps the
        // same plate out.
        string r = Online("/ElveDor/BSApi.ashx", cam, Visitor, Now(-30), "?fk=true");
        Assert.Contains(Open, r);
        Assert.Contains(Led("访客车辆"), r);
        Assert.Contains(Shut, Online("/ElveDor/BSApi.ashx", cam, Visitor, Now(-20), "?fk=false"));
        // The visitor's rows differ only in HasIn, 1 when admitted and 2 when refused.
        Assert.Equal(White + "|0|1|1|True|img;" + Visitor + "|0|1|2|True|img;" + Visitor + "|0|2|2|True|img", Passes(cam));
    }

    [Fact]
    public void OnlyRecApi_RecordsOnlineAndOfflinePassesWithoutAGateDecision()
    {
        string cam = Camera(true);
        // The online pass is recorded, and the reply is empty.
        Assert.Equal("", Online("/ElveDor/OnlyRecApi.ashx", cam, White, Now(-30)));
        Assert.Equal("{\"error_num\":0,\"error_str\":\"\",\"gpio_data\":[],\"rs485_data\":[]}",
            Cam("/ElveDor/OnlyRecApi.ashx", "type=offline", "cam_id=" + cam, "start_time=" + Now(-20), "plate_num=" + Temp));
        // Both rows have nodeflag 1 because the camera is on the exit lane. The offline pass is
        // stored with isOnline False and no image.
        Assert.Equal(White + "|1|1|2|True|img;" + Temp + "|1|1|2|False|", Passes(cam));
    }

    [Fact]
    public void Taldeto_LstApiOpensAndRecords_PushedPlateIsStored_KeepAliveAnswers()
    {
        string cam = Camera(false);
        Assert.Contains(Open, Online("/TALDETO/LSTApi.ashx", cam, White, Now(-30)));
        // The push is answered with "fail", yet its pass is still stored, as the next assertion
        // shows.
        Assert.Contains("\"info\":\"fail\"", Post("/TALDETO/LSTInoutHandle.ashx", "{\"AlarmInfoPlate\":{\"serialno\":\"" + cam +
            "\",\"result\":{\"PlateResult\":{\"license\":\"" + Temp + "\",\"colorType\":1,\"timeStamp\":{\"Timeval\":{\"sec\":" + Now(-20) + "}}}}}}"));
        Assert.Equal(White + "|0|1|1|True|img;" + Temp + "|0|1|2|True|", Passes(cam));
        // The pushed colorType 1 is stored as 蓝色.
        Assert.Equal("蓝色", Sql("SELECT plate_color FROM tb_iocar_history WHERE CarPlate = @p0 AND nodeName = @p1", Temp, cam));
        Assert.Contains("\"info\":\"ok\"", Cam("/TALDETO/LSTHeart.ashx", "serialno=" + cam));
        // The serial handler answers with an empty body.
        Assert.Equal("", Cam("/TALDETO/LSTSerial1Handle.ashx", "serialno=" + cam));
    }

    [Fact]
    public void ParkingController_StoresEntryAndExitThenThePicture()
    {
        string order = "T12R" + N;
        // The reply echoes the order id with "0000" appended.
        Assert.Equal("{\"service\":\"uploadcarin\",\"result_code\":0,\"order_id\":\"" + order + "0000\",\"message\":\"上传成功\"}", Post("/parking/cp_jstcpaddr.ashx",
            "{\"service\":\"uploadcarin\",\"parkid\":\"" + Park + "\",\"order_id\":\"" + order + "\",\"car_number\":\"" + White + "\",\"in_time\":\"2026-01-02 08:00:00\",\"gateinid\":1,\"gateinname\":\"东门\"}"));
        Assert.Contains("\"service\":\"uploadcarout\"", Post("/parking/cp_jstcpaddr.ashx",
            "{\"service\":\"uploadcarout\",\"parkid\":\"" + Park + "\",\"order_id\":\"" + order + "\",\"car_number\":\"" + White + "\",\"out_time\":\"2026-01-02 09:00:00\",\"gateoutid\":2,\"gateoutname\":\"西门\"}"));
        Assert.Contains("上传成功", Post("/parking/parking/cp_jstcpaddrpic.ashx", "{\"service\":\"uploadfile\",\"recordid\":\"" + order + "\",\"parkid\":\"" + Park +
            "\",\"pic_source\":1,\"content\":\"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC\"}"));
        // Both rows match the order prefix. The entry row gets the image name park code, order and
        // "_0.jpg", and the exit row gets no image.
        Assert.Equal("东门|0|" + Park + "_" + order + "_0.jpg;西门|1|", Rows("SELECT nodeName, nodeflag, ImgName FROM tb_iocar_history WHERE WebSerId LIKE @p0 ORDER BY ioTime", order + "%"));
        // An unknown park id is refused with the authentication-failure text.
        Assert.Contains("认证失败", Post("/parking/cp_jstcpaddr.ashx", "{\"service\":\"uploadcarin\",\"parkid\":\"NOSUCH\",\"order_id\":\"1\",\"car_number\":\"x\",\"in_time\":\"2026-01-02 08:00:00\"}"));
    }

    [Fact]
    public void CalFee_ReportsFreeSpaces_CalTimeTickerConvertsDates()
    {
        // The total of 100 matches CLTotal as inserted in the static constructor.
        Assert.Contains("车场-T12场，总车位：100", Get("/ElveDor/CalFee.ashx?type=cw&park_id=" + Park));
        Assert.Equal("park_id 车场代码参数有误", Get("/ElveDor/CalFee.ashx?type=cw&park_id=NOSUCH"));
        // The date is read as local time and converted to Unix seconds.
        long t = new DateTimeOffset(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Local)).ToUnixTimeSeconds();
        Assert.Equal(t.ToString(), Get("/ElveDor/CalTimeTicker.ashx?strDate=2024-05-01T08:00:00&isLong=false"));
        // With isLong true the answer is in milliseconds, which is the seconds value followed by
        // "000".
        Assert.Equal(t + "000", Get("/ElveDor/CalTimeTicker.ashx?strDate=2024-05-01T08:00:00&isLong=true"));
        Assert.Equal("无有效数据", Get("/ElveDor/CalTimeTicker.ashx"));
    }
}
