using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;
using static SiteHost;

// Cloud parking platforms against the started site: ElveDor/ParkApi, push/*, GarbeNix/*, the Mitenix
// timer (MitenixOpen, every MitenixJonTime s) and the white-list TCP server (ChepaiTcpPort, ChepaiUpType 1).
// The platform is the stand-in stubs/Clouds/Mitenix.cs on 127.0.0.1:18080. Parks and plates are "T13...".
public class ParkingCloudTests
{
    /// <summary>
    /// Unlike the face-lock tests, the address keeps its scheme, because it is also checked inside
    /// stored URLs.
    /// </summary>
    const string Cloud = "http://127.0.0.1:18080";
    /// <summary>
    /// Milliseconds modulo 100000000 give at most eight digits, fixed for the run.
    /// </summary>
    static readonly string N = (DateTime.Now.Ticks / 10000 % 100000000).ToString();

    /// <summary>
    /// The body is sent as is. Only Api and the local api helper turn single quotes into double
    /// quotes.
    /// </summary>
    static string Post(string url, string body) =>
        Http.PostAsync(url.StartsWith("http") ? url : Site + url, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Every event of this platform goes to one handler, which picks the action from the api field.
    /// </summary>
    static string Api(string json) => Post("/ElveDor/ParkApi.ashx", json.Replace('\'', '"'));

    /// <summary>The first row of a query as "a|b|c" (NULL as "").</summary>
    static string Row(string sql, object v = null)
    {
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            // There is only one parameter, @v. A null value is sent as DBNull so that queries
            // without it still run.
            cmd.Parameters.AddWithValue("@v", v ?? DBNull.Value);
            // With an insert followed by select @@IDENTITY, the first result set is the identity,
            // so the same helper returns new IDs. NULL columns become "", and no row gives null.
            using (var r = cmd.ExecuteReader())
                return r.Read() ? string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())) : null;
        }
    }

    static string Wait(Func<string> f, string want, int seconds)
    {
        string got = null;
        // Polls every 500 ms, seconds × 2 times, so 40 s means 80 tries.
        for (int i = 0; i < seconds * 2 && (got = f()) != want; i++) Thread.Sleep(500);
        return got;
    }

    [Fact]
    public void ElveDorPushes_StoreParkLaneDeviceAndPasses_AndFetchThePhotos()
    {
        string park = "T13P" + N, lane = "T13L" + N, plate = "T13E" + N;
        // A park push answers code 0 with an empty msg, and the park is filed as an AllCategory
        // row of group ParkType under its code.
        Assert.Equal("{\"code\":0,\"msg\":\"\"}", Api("{'api':'parking','parkingId':'" + park + "','parkingName':'T13场','totalParkingNumber':50,'freeSpaces':40}"));
        Api("{'api':'lane','parkingId':'" + park + "','laneId':'" + lane + "','laneName':'T13出口','direction':1}");
        Api("{'api':'device','parkingId':'" + park + "','laneId':'" + lane + "','deviceName':'T13cam','deviceIp':'127.0.0.1','deviceId':'T13D" + N + "','token':'tk'}");
        string parkId = Row("select CategoryID from AllCategory where GroupName='ParkType' and CategoryCode=@v", park);
        // A lane row keeps its code and name, the park code in M1 and the direction in M2.
        Assert.Equal(lane + "|T13出口|" + park + "|1", Row("select CategoryCode,CategoryName,M1,M2 from AllCategory where GroupName='ParkLane' and CategoryCode=@v", lane));
        // the device is filed under its park's CategoryID and keeps its lane
        string laneId = Row("select CategoryID from AllCategory where GroupName='ParkLane' and CategoryCode=@v", lane);
        // The park and lane columns hold CategoryIDs, not codes, and produceType is 1 for a device
        // from this push.
        Assert.Equal(parkId + "|" + laneId + "|T13cam|1", Row("select park_id,lane_id,cam_name,produceType from tb_iocar_dev where cam_id=@v", "T13D" + N));
        // a device on a lane not pushed yet files that lane, named by its code, under its park, direction unknown
        Api("{'api':'device','parkingId':'" + park + "','laneId':'" + lane + "N','deviceName':'T13cam2','deviceIp':'127.0.0.1','deviceId':'T13E" + N + "','token':'tk'}");
        // The lane code is the pushed laneId with "N" appended, so Row shows "<lane>N|<park>|".
        Assert.Equal(lane + "N|" + park + "|", Row("select CategoryName,M1,M2 from AllCategory where GroupName='ParkLane' and CategoryCode=@v", lane + "N"));

        // pre-entry and pre-exit notices: one row with the platform's calls stored; photos on both
        Api("{'api':'carInBefore','id':" + N + "1,'parkingId':" + N + ",'inLaneId':1,'inTime':'" + DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") + "','plateNumber':'" + plate + "','token':'tk'}");
        // The ids are N with 1 or 2 appended as text, e.g. N=12345678 gives 123456781 and
        // 123456782. The parkingId here is the bare number N, not the park code.
        Api("{'api':'carOutBefore','id':" + N + "2,'parkingId':" + N + ",'outLaneId':2,'outTime':'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','plateNumber':'" + plate + "','token':'tk'}");
        // Pictures find their notice by id. Direction 0 fills the entry columns and direction 1
        // the exit columns of the same row.
        Api("{'api':'carInOutBeforePic','id':'" + N + "1','parkingId':'" + N + "','direction':0,'imgUrl':'in.jpg','plateImgUrl':'inp.jpg'}");
        Api("{'api':'carInOutBeforePic','id':'" + N + "2','parkingId':'" + N + "','direction':1,'imgUrl':'out.jpg','plateImgUrl':'outp.jpg'}");
        // queryFeeUrl is built from the platform address.
        Assert.Equal(N + "1|" + N + "2|" + Cloud + "/insideOpen/api/order/queryFee|in.jpg|inp.jpg|out.jpg|outp.jpg",
            Row("select inID,outID,queryFeeUrl,inImgUrl,inPlateImgUrl,outImgUrl,outPlateImgUrl from t_carInOutBefore where plateNumber=@v", plate));

        // entry and exit records, the exit's photo downloaded from the platform
        Post(Cloud + "/stub/mitenix/pic/" + plate + ".jpg", "JPEG-" + plate);
        // A picture was first put on the platform so that the site can download it when the exit
        // picture arrives.
        Api("{'api':'carIn','accessId':'T13A" + N + "','parkingId':'" + park + "','inLaneId':'" + lane + "','inTime':'2026-01-02 08:00:00','plateNumber':'" + plate + "'}");
        Api("{'api':'carOut','accessId':'T13B" + N + "','parkingId':'" + park + "','outLaneId':'" + lane + "','outTime':'2026-01-02 09:00:00','plateNumber':'" + plate + "'}");
        // Only the exit gets a picture, sent by access id with direction 1.
        Api("{'api':'carInOutPic','accessId':'T13B" + N + "','parkingId':'" + park + "','direction':1,'imgUrl':'" + Cloud + "/mitenix/pic/" + plate + ".jpg'}");
        // The entry keeps nodeflag 0 and no image. nodeName is the lane's name, found through the
        // lane code.
        Assert.Equal("0|2026-01-02 08:00:00||T13出口", Row("select nodeflag,convert(varchar(19),ioTime,120),ImgName,nodeName from tb_iocar_history where WebSerId=@v", "T13A" + N));
        // The downloaded picture is saved under the park code, the access id and the direction,
        // joined by underscores.
        Assert.Equal("1|" + park + "_T13B" + N + "_1.jpg|T13出口", Row("select nodeflag,ImgName,nodeName from tb_iocar_history where WebSerId=@v", "T13B" + N));

        // An empty api is answered with code 100, and an unknown api gets an empty body.
        Assert.Equal("{\"code\":100,\"msg\":\"无有效的api\"}", Api("{'api':''}"));
        Assert.Equal("", Api("{'api':'nosuch'}"));
    }

    [Fact]
    public void PushCallbacksAnswerEmpty_AndTestApiSendsTheCloudCamerasWhiteListToThePlatform()
    {
        // Each callback path gets the same small body and must answer empty.
        foreach (var p in new[] { "parkingLot/info", "parkingLot/lanes", "device/info", "accessRecord/cp_ElveDor", "accessRecord/cp_ElveDor1", "accessRecord/cp_ElveDor2" })
            Assert.Equal("", Post("/push/" + p + ".ashx", "{\"parkingId\":\"T13\",\"accessId\":\"x\"}"));

        // a cloud camera (produceType 1) and a plate camera (0) on one lane of a park whose token is M3
        string code = "T13Q" + N, plate = "T13W" + N, local = "T13X" + N;
        // M3 holds the park's token, here "tkQ".
        string park = Row("insert into AllCategory(CategoryCode,CategoryName,GroupName,M3) values(@v,@v,'ParkType','tkQ');select @@IDENTITY", code);
        string lane = Row("insert into AllCategory(CategoryCode,CategoryName,GroupName,M1) values(@v,@v,'ParkLane','" + code + "');select @@IDENTITY", code + "L");
        // Both devices sit on the same park and lane. Only produceType differs: 1 for the cloud
        // camera and 0 for the plate camera.
        Func<string, int, string> dev = (cam, type) => Row("insert into tb_iocar_dev(park_id,lane_id,cam_id,cam_name,produceType,connTime) values('" + park + "','" + lane + "',@v,@v," + type + ",getdate());select @@IDENTITY", cam);
        string cloudDev = dev("T13QC" + N, 1), localDev = dev("T13QL" + N, 0);
        // A white-list command for one device: CommandNum 101 adds the plate and 103 deletes it,
        // filed under the park's ID and code.
        Func<string, string, string, string> cmd = (machine, num, chepai) => Row("insert into tb_iocar_cmd(MachineID,EmpName,CommandNum,park_id,park_code,Chepai) values("
            + machine + ",'T13车主','" + num + "'," + park + ",'" + code + "',@v);select @@IDENTITY", chepai);
        string add = cmd(cloudDev, "101", plate), localAdd = cmd(localDev, "101", local);
        // A GET of testApi runs the sending pass and answers "Hello World".
        Assert.Equal("Hello World", Http.GetStringAsync(Site + "/push/testApi.ashx").Result);
        // The cloud camera's command is marked 1 with the upload remark, while the plate camera's
        // command stays 0.
        Assert.Equal("1|上传成功", Row("select OperSing,remark from tb_iocar_cmd where ID=@v", add));
        Assert.Equal("0", Row("select OperSing from tb_iocar_cmd where ID=@v", localAdd));
        string held = Http.GetStringAsync(Cloud + "/stub/mitenix/state").Result;
        // The platform then holds "code|plate" for the cloud camera's plate only.
        Assert.Contains("\"" + code + "|" + plate + "\"", held);
        Assert.DoesNotContain(local, held);
        // The delete goes through the same pass and removes the plate from the platform.
        string del = cmd(cloudDev, "103", plate);
        Http.GetStringAsync(Site + "/push/testApi.ashx").Wait();
        Assert.Equal("1|车牌删除成功", Row("select OperSing,remark from tb_iocar_cmd where ID=@v", del));
        Assert.DoesNotContain(plate, Http.GetStringAsync(Cloud + "/stub/mitenix/state").Result);
    }

    [Fact]
    public void GarbeNixPushes_StoreParkLaneDeviceAndPasses()
    {
        // pid is N with a 9 in front. ch is 700000 plus the last five digits of N, so N=12345678
        // gives 745678.
        string pid = "9" + N, ch = (700000 + int.Parse(N) % 100000).ToString(), plate = "T13G" + N, pic = Cloud + "/mitenix/pic/" + plate + ".jpg";
        Func<string, string> api = j => Post("/GarbeNix/ParkApi.ashx", j.Replace('\'', '"'));
        Post(Cloud + "/stub/mitenix/pic/" + plate + ".jpg", "JPEG");
        // The park answer echoes park_id as a number with state 1.
        Assert.Equal("{\"park_id\":" + pid + ",\"state\":1,\"errmsg\":\"\"}", api("{'service_name':'park_info','park_id':" + pid + ",'data':{'id':" + pid + ",'companyName':'T13G场','parkingTotal':30}}"));
        // A pass notice also files its channel as a lane of the park, with pass_type in M2.
        api("{'service_name':'upload_pass_info','park_id':" + pid + ",'data':{'channel_id':" + ch + ",'channel_name':'T13G口','record_id':'r1','pass_type':0}}");
        api("{'service_name':'device_status','park_id':" + pid + ",'data':{'device_id':'T13GD" + N + "','ip':{'address':'127.0.0.2'}}}");
        // in_time and out_time are Unix seconds, and out_time is 3600 later.
        api("{'service_name':'in_park','park_id':" + pid + ",'data':{'order_id':'T13o" + N + "','in_time':1767312000,'in_channel_id':'" + ch + "','car_number':'" + plate + "','pic_addr':'" + pic + "'}}");
        // Here park_id is a string while the other calls send a number; both must reach the same
        // park.
        api("{'service_name':'out_park','park_id':'" + pid + "','data':{'order_id':'T13o" + N + "','in_time':1767312000,'out_time':1767315600,'out_channel_id':'" + ch + "','car_number':'" + plate + "','pic_addr':'" + pic + "'}}");
        // Row finds the park only if parkingTotal 30 was stored in M1.
        string parkId = Row("select CategoryID from AllCategory where GroupName='ParkType' and CategoryCode=@v and M1='30'", pid);
        Assert.Equal("T13G口|" + pid + "|0", Row("select CategoryName,M1,M2 from AllCategory where GroupName='ParkLane' and CategoryCode='" + ch + "' and M1=@v", pid));
        // A device from this platform is stored with produceType 2 and its nested ip address.
        Assert.Equal(parkId + "|127.0.0.2|2", Row("select park_id,cam_ip,produceType from tb_iocar_dev where cam_id=@v", "T13GD" + N));
        // entry and exit, each with its lane's name and photo
        Assert.Equal(plate + "|0|T13G口|" + pid + "_T13o" + N + "_0_1767312000_0.jpg", Row("select CarPlate,nodeflag,nodeName,ImgName from tb_iocar_history where WebSerId=@v", "T13o" + N + "_0_1767312000"));
        // The history id joins order_id, direction and in_time with underscores, and the exit also
        // uses in_time. The image name puts pid in front and the direction at the end, e.g.
        // pid_T13oN_1_1767312000_1.jpg.
        Assert.Equal(plate + "|1|T13G口|" + pid + "_T13o" + N + "_1_1767312000_1.jpg", Row("select CarPlate,nodeflag,nodeName,ImgName from tb_iocar_history where WebSerId=@v", "T13o" + N + "_1_1767312000"));
        // A body without service_name gets state 0 and the no-valid-api message.
        Assert.Equal("{\"park_id\":0,\"state\":0,\"errmsg\":\"无有效的api\"}", api("{'park_id':0}"));
        // Only the fixed ending of the token answer is checked.
        Assert.EndsWith("-----------242441AAC1911DB6E47A942A2B6477D5", Http.GetStringAsync(Site + "/GarbeNix/Token.ashx").Result);
    }

    [Fact]
    public void MitenixTimer_QueriesTheFeePaysAndOpensTheExitGate()
    {
        string plate = "T13F" + N;
        // The platform is given the fee for this plate and park before the site asks for it.
        Post(Cloud + "/stub/mitenix/fee", "{\"parkingId\":\"8" + N + "\",\"plateNumber\":\"" + plate + "\",\"totalFee\":7.5}");
        // The parkingId is "8" followed by N, which keeps it apart from the other tests' parks.
        Api("{'api':'carInBefore','id':" + N + "3,'parkingId':8" + N + ",'inLaneId':5,'inTime':'" + DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss") + "','plateNumber':'" + plate + "','token':'tk'}");
        Api("{'api':'carOutBefore','id':" + N + "4,'parkingId':8" + N + ",'outLaneId':6,'outTime':'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','plateNumber':'" + plate + "','token':'tk'}");
        Func<string> paid = () => Row("select totalFee,payFee,case when payTime is null then 0 else 1 end,left(orderId_mitenix,2) from t_carInOutBefore where plateNumber=@v", plate);
        // The timer must query 7.50, pay it, set payTime and store a platform order id starting
        // with "MO". The test waits up to 40 s for this.
        Assert.Equal("7.50|7.50|1|MO", Wait(paid, "7.50|7.50|1|MO", 40));
        // After paying, the platform must have received the gate-open call for exit lane 6, with
        // the token from the notices.
        Assert.Contains("{\"parkingId\":\"8" + N + "\",\"laneId\":\"6\",\"operateType\":\"1\",\"token\":\"tk\"}", Http.GetStringAsync(Cloud + "/stub/mitenix/state").Result);
    }

    /// <summary>
    /// The parking software authenticates, gets the pending white-list record on its heartbeat and acknowledges it,
    /// while the server's own watchdog ("test") connects in between. A plate granted only another park is not sent.
    /// </summary>
    [Fact]
    public void TcpPeer_AuthenticatesReceivesTheWhiteListAndItsAckMarksIt()
    {
        // Three cars are set up. The plate is granted this park, other only a park that does not
        // exist, and last this park too; last marks when reading can stop.
        string park = "T13T" + N, plate = "T13C" + N, other = "T13O" + N, last = "T13K" + N;
        Api("{'api':'parking','parkingId':'" + park + "','parkingName':'T13T场','totalParkingNumber':9,'freeSpaces':9}");
        Func<string, string, string> car = (chepai, parks) =>
        {
            // The owner's plate goes in chepai_1, the slot whose upload id and status the
            // acknowledgement fills later.
            string id = Row("insert into EmpInfo(Name,Status,chepai_1,ShoujiHaoma) values('T13车主',1,@v,'139');select @@IDENTITY", chepai);
            Row("insert into tb_iocar_emp(EmpID,ParkTypeIDS,EndDate,UpdateTime) values(@v,'" + parks + "','2030-01-01',getdate())", id);
            return id;
        };
        string emp = car(plate, park);
        car(other, "T13none");
        car(last, park);
        // The white-list TCP server is reached on port 9876 of the local host.
        using (var peer = new TcpClient("127.0.0.1", 9876))
        {
            var s = peer.GetStream();
            Func<string, int, List<Dictionary<string, object>>> say = (msg, seconds) =>
            {
                var b = Encoding.UTF8.GetBytes(msg.Replace('\'', '"'));
                s.Write(b, 0, b.Length);
                var got = new List<Dictionary<string, object>>();
                string text = "";
                var buf = new byte[65536];
                // Reads until the last car's record has arrived or the time runs out, sleeping 100
                // ms whenever nothing is waiting.
                for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end && !text.Contains(last + "\",\"car_type");)
                    if (s.DataAvailable) text += Encoding.UTF8.GetString(buf, 0, s.Read(buf, 0, buf.Length)); else Thread.Sleep(100);
                // Messages arrive back to back without a separator, so each "}{" is split into two
                // objects before each is parsed.
                foreach (var m in text.Replace("}{", "}\n{").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    got.Add(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(m));
                return got;
            };
            // An unknown park is refused by message, and the known park authenticates with
            // result_code 0.
            Assert.Equal("认证失败，无此车场", say("{'service':'checkKey','parkid':'T13none','parkkey':'k'}", 2).Single()["message"]);
            Assert.Equal(0, say("{'service':'checkKey','parkid':'" + park + "','parkkey':'k'}", 2).Single()["result_code"]);
            // A second connection writes "test" and closes, and this session must still get its
            // records afterwards.
            using (var watchdog = new TcpClient("127.0.0.1", 9876)) watchdog.GetStream().Write(Encoding.UTF8.GetBytes("test"), 0, 4);
            Thread.Sleep(500);
            // The heartbeat gets up to 60 s to bring all pending records.
            var sent = say("{'service':'heartbeat','parkid':'" + park + "','time':'x'}", 60);
            // Keeps only this plate's messages. The plate granted only another park must not
            // appear at all.
            var mine = sent.Where(m => m.ContainsKey("car_number") && plate.Equals(m["car_number"])).ToList();
            Assert.DoesNotContain(sent, m => m.ContainsKey("car_number") && other.Equals(m["car_number"]));
            // a record never sent (status -1) is first deleted, then added
            Assert.Equal(new object[] { 3, "1" }, mine.Select(m => m["operate_type"]).ToArray());
            // operate_type arrives as the number 3 for the delete and the text "1" for the add, so
            // the types matter in the compare. The second message, the add, carries the owner's
            // name.
            Assert.Equal("T13车主", mine[1]["carusername"]);
            // The acknowledgement names the plate and a card id. The reply is read for one second
            // and ignored.
            say("{'service':'whitelist_sync','result_code':0,'message':'注册固定车成功','car_number':'" + plate + "','card_id':'K" + N + "','uuid':''}", 1);
            // The card id must land in UP_Id_chepai_1, and the status must turn to 1 within 10 s.
            Assert.Equal("K" + N + "|1", Wait(() => Row("select UP_Id_chepai_1,UP_Status_chepai_1 from EmpInfo where EmpId=@v", emp), "K" + N + "|1", 10));
        }
    }
}
