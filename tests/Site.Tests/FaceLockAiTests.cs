using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;
using static SiteHost;

// Face locks and AI boxes against the started site: the face-lock timer (IsFace, every 30 s), FaceLock/*,
// BRINEZA/*, General1400Server/AIData and MegVii/SubscribePush. The lock cloud and the AI box are the stand-ins
// stubs/Clouds/LockCloud.cs and AiBox.cs on 127.0.0.1:18080. Devices and people are "T15...".
public class FaceLockAiTests
{
    /// <summary>
    /// Cloud has no scheme because it is passed as the ip query value that the handlers call. Token
    /// is already URL-encoded, with %20 standing for the space after "Basic".
    /// </summary>
    const string Cloud = "127.0.0.1:18080", Token = "Basic%20VDE1LWNsaWVudDpUMTUtc2VjcmV0", Gif = "R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
    /// <summary>
    /// Ticks divided by 10000 are milliseconds, and modulo 100000000 leaves at most eight digits.
    /// The value is read once when the class is first used, so every test of a run sees the same N.
    /// </summary>
    static readonly string N = (DateTime.Now.Ticks / 10000 % 100000000).ToString();

    /// <summary>
    /// Absolute URLs go straight to the cloud service and the rest to the site. Single quotes
    /// become double quotes before sending.
    /// </summary>
    static string Post(string url, string body) =>
        Http.PostAsync(url.StartsWith("http") ? url : Site + url, new StringContent(body.Replace('\'', '"'), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// The cloud's current record of one lock as JSON text, used to see what the site sent it.
    /// </summary>
    static string Lock(string sn) => Http.GetStringAsync("http://" + Cloud + "/stub/lock/" + sn).Result;

    /// <summary>The first column of the first row (values as @a, @b, ...), as text.</summary>
    static string One(string sql, params object[] v)
    {
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            // Parameters are named by letter from 'a', so the first value is @a and the third is
            // @c.
            for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@" + (char)('a' + i), v[i]);
            // A NULL or missing value comes back as an empty string, never as null.
            return Convert.ToString(cmd.ExecuteScalar());
        }
    }

    /// <summary>
    /// Returns the new row's ID as text. The tests pass devType 94 for locks, 113 for AI boxes and
    /// 110 for the push terminal.
    /// </summary>
    static string Machine(string sn, int devType) =>
        One("insert into Machines(machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,Deleted) values(@a,@a,'1','T15',@b,'0',0,0); select max(ID) from Machines where machine_sn=@a", sn, devType);

    static string Wait(Func<string> f, string want)
    {
        string got = null;
        // Calls f at most 90 times and sleeps a second after each miss, which gives the timers
        // about 90 s. The last value is returned so that a failing assert shows what was seen.
        for (int i = 0; i < 90 && (got = f()) != want; i++) Thread.Sleep(1000);
        return got;
    }

    [Fact]
    public void KeySync_RegistersAQueuedFaceAtTheLockAndMarksMachineEmp_ThenDeletesIt()
    {
        // The employee's Name and Kaoqinhao are the same text. The photo is stored as a relative
        // URL.
        string sn = "T15-L" + N, mid = Machine(sn, 94);
        string emp = One("insert into EmpInfo(Name,Kaoqinhao,DeptID,Status) values(@a,@a,1,1); select max(EmpId) from EmpInfo where Name=@a", "T15-E" + N);
        One("insert into RsEmpPhoto(EmpID,ImageUrl) values(@a,'/Resources/T15.jpg')", emp);
        // Command 105 with OperSing 0 is a pending add of this person on this lock.
        string add = One("insert into MachineOperComm(MachineID,machine_sn,EmpID,CommandNum,OperSing) values(@a,@b,@c,105,0); select max(ID) from MachineOperComm where machine_sn=@b", mid, sn, emp);
        // binding the new lock by hand reloads the lock list the timer reads (cached 5 min); the timer still binds it
        Assert.Contains("绑定锁成功", Post("/FaceLock/BindingLock.ashx?sn=" + sn + "&ip=" + Cloud + "&deptId=1&token=" + Token, ""));

        // Only the timer moves OperSing to 1, so this waits for its run after the bind.
        Assert.Equal("1", Wait(() => One("select OperSing from MachineOperComm where ID=@a", add), "1"));
        Assert.Equal("是", One("select bindinglock from Machines where ID=@a", mid));
        string l = Lock(sn);
        Assert.Contains("\"deptId\":\"1\"", l);
        // The lock cloud holds the key under the employee's EmpId as userFlag. The photo URL has
        // been made absolute with the cloud address.
        Assert.Contains("\"userFlag\":" + emp + ",", l);
        Assert.Contains("\"keyInfo\":\"http://127.0.0.1:18080/Resources/T15.jpg\"", l);
        // MachineEmp records the key as IC 1, state 1 and the absolute photo URL.
        Assert.Equal("1|1|http://127.0.0.1:18080/Resources/T15.jpg", One("select IC+'|'+cast(isstate as varchar)+'|'+face_template from MachineEmp where machine_sn=@a", sn));

        // Command 106 for the same person deletes the key. Afterwards the lock's key list is empty
        // and the MachineEmp state turns to -1.
        string del = One("insert into MachineOperComm(MachineID,machine_sn,EmpID,CommandNum,OperSing) values(@a,@b,@c,106,0); select max(ID) from MachineOperComm where machine_sn=@b", mid, sn, emp);
        Assert.Equal("1", Wait(() => One("select OperSing from MachineOperComm where ID=@a", del), "1"));
        Assert.Contains("\"keys\":[]", Lock(sn));
        Assert.Equal("-1", One("select isstate from MachineEmp where machine_sn=@a", sn));
    }

    [Fact]
    public void LockAdminCalls_ReachTheLockCloudAndAnswerWithItsData()
    {
        // Every admin call carries the serial, the cloud address and the token in the query, and
        // the call's JSON in the body.
        string sn = "T15-A" + N, q = "?sn=" + sn + "&ip=" + Cloud + "&token=" + Token;
        Machine(sn, 94);
        // Binding here uses deptId "T15", which the lock state shows later.
        Assert.Equal("{\"result\":1,\"msg\":\"绑定锁成功\",\"data\":null}", Post("/FaceLock/BindingLock.ashx" + q + "&deptId=T15", ""));
        Assert.Contains("\"keyCode\":1}", Post("/FaceLock/Reglock.ashx" + q, "{'userFlag':15,'userRole':1,'keyType':27,'registerType':1,'forceAdd':'true','keyInfo':'http://p/1.jpg'}"));
        Assert.Contains("\"keyCode\":1}", Post("/FaceLock/UpdKey.ashx" + q, "{'keyCode':1,'updateType':2,'userFlag':15,'keyInfo':'http://p/2.jpg'}"));
        Assert.Contains("更新租期成功", Post("/FaceLock/UpdZq.ashx" + q, "{'registerType':1,'userFlag':15,'KeyLimitDto':{'endDateTime':1900000000}}"));
        Assert.Contains("\"result\":1", Post("/FaceLock/StartStop.ashx" + q, "{'keyStopType':1,'keyStopStatus':1,'keyStopTime':'60','userFlag':15,'keyCode':1}"));
        Assert.Contains("\"result\":1", Post("/FaceLock/RemUnLock.ashx" + q, "{'ctrlChannel':1,'ctrlValue':1,'userFlag':15,'userRole':1}"));
        Assert.Contains("\"result\":1", Post("/FaceLock/Attribute.ashx" + q, "{'attributeChannel':2,'attributeValue':1}"));
        string pw = Post("/FaceLock/QdsPassWord.ashx" + q, "{'duration':60,'secretType':1,'startTime':1700000000,'weekInfo':127}");
        string l = Lock(sn);
        Assert.Contains("\"deptId\":\"T15\"", l);
        Assert.Contains("\"keyInfo\":\"http://p/2.jpg\",\"keyLimitDto\":{\"endDateTime\":1900000000", l);
        Assert.Contains("\"keyStopStatus\":1", l);
        Assert.Contains("\"ctrlChannel\":1", l);
        Assert.Contains("\"attributes\":{\"2\":1}", l);
        // Cuts 26 characters from the password answer, starting at "dynamicSecret". That is the
        // 15-character quoted key, the colon and the first ten characters of its value, and the
        // same text is expected in the lock state.
        Assert.Contains(pw.Substring(pw.IndexOf("\"dynamicSecret\""), 26), l);
        // Deleting by userFlag 15 empties the key list again.
        Assert.Contains("\"result\":1", Post("/FaceLock/DelKey.ashx" + q, "{'deleteType':1,'userFlag':15}"));
        Assert.Contains("\"keys\":[]", Lock(sn));
    }

    [Fact]
    public void MachineBack_DecryptsTheCloudPushAndStoresIt_APowerReportUpdatesTheLock()
    {
        // The cloud's push route is given MachineBack's URL, this key and the event. The test
        // checks the route's answer and the rows MachineBack writes.
        string sn = "T15-P" + N, key = "VDE1LWZhY2UtbG9jay1hZXMta2V5LTMyLWJ5dGVzISE=";
        Machine(sn, 94);
        // the power update also sets Machines.ModifyTime, a column the WO timer adds (30 s after start)
        Wait(() => One("select count(*) from dbo.syscolumns where id=(select id from dbo.sysobjects where name='Machines') and name='ModifyTime'"), "1");
        // An event of msgType 1793 with power 87 is expected both to land in BackMachine and to
        // update the lock's Power.
        string ev = "{'deviceCode':'" + sn + "','functionCode':'01','msgid':" + N + ",'createTime':'2026-12-15 10:00:00','msgType':1793,'content':{'device_id':'" + sn + "','power':87}}";
        Assert.Equal("{\"code\":0,\"result\":true,\"msg\":\"成功\",\"data\":\"\"}",
            Post("http://" + Cloud + "/stub/lock/push", "{'url':'" + Site + "/FaceLock/MachineBack.ashx','key':'" + key + "','event':" + ev + "}"));
        // The row keeps the type id, its name and the msgid, joined here as "1793|name|N".
        Assert.Equal("1793|NB通用属性信息|" + N, One("select cast(MsyTypeID as varchar)+'|'+MsyTypeName+'|'+cast(MsgId as varchar) from BackMachine where DeviceCode=@a", sn));
        // The stored content is reformatted JSON with a space after the colon.
        Assert.Contains("\"power\": 87", One("select Content from BackMachine where DeviceCode=@a", sn));
        Assert.Equal("87", One("select Power from Machines where machine_sn=@a", sn));
    }

    [Fact]
    public void AiAlarms_FromTheBoxCreateTheChannelAndStoreTheAlarmWithItsPicture()
    {
        string box = "T15-B" + N;
        // The box's camera channels each become their own Machines row, named by the box serial,
        // an underscore and the channel number, with devType 79.
        Machine(box, 113);
        // broadcasting on (read before the first alarm, cached 10 min) for helmet alarms
        One("if not exists(select 1 from SysParam where SysType=5 and ParaName='AI_Open_BroadCast') insert into SysParam(SysType,ParaName,ParaValue) values(5,'AI_Open_BroadCast','1')");
        // The broadcast setting is seeded only when missing, because it is read before the first
        // alarm and cached. The helmet category must be enabled in M1, and M2 is the spoken
        // template whose {MacName} the alarm fills in.
        One("if not exists(select 1 from AllCategory where GroupName='设备' and CategoryName='安全帽检测预警') insert into AllCategory(CategoryName,GroupName,M1,M2) values('安全帽检测预警','设备','启用','{MacName}请戴安全帽')");
        // Each call sends one helmet alarm from source 3 with the given Seq and a single picture.
        Func<int, string> hat = seq => Post("/BRINEZA/HatDetection.ashx?sn=" + box + "&ip=x",
            "{'SourceID':3,'SourceName':'cam3','TimeStamp':1700000000,'AlarmType':'SafetyHelmetAlarm','Seq':" + seq + ",'AlarmPicture':{'ImageInfoList':[{'Data':'" + Gif + "'}]}}");
        // Seq and TimeStamp name the picture: Seq N, TimeStamp 1700000000 and picture 1 give
        // "/Resources/AI/N_1700000000_1.JPEG".
        Assert.Equal("{\"result\":1,\"msg\":\"成功\",\"data\":null,\"lib_id\":0}", hat(int.Parse(N)));
        string pic = One("select AlarmPicture1 from AIAlarm a join Machines m on a.MachineID=m.ID where m.machine_sn=@a and m.devType=79 and a.AlarmType='安全帽检测预警'", box + "_3");
        Assert.Equal("/Resources/AI/" + N + "_1700000000_1.JPEG", pic);
        Assert.True(File.Exists(Data + "/ai" + pic)); // start.sh's photo root
        // a speaker of this channel gets the alarm's text
        One("insert into BroDev(deviceId,AIMacIDS) values(@a,@b)", "T15-S" + N, "0," + One("select ID from Machines where machine_sn=@a", box + "_3"));
        // The speaker lists channel IDs in AIMacIDS, here "0," followed by channel 3's ID. A
        // second alarm with a new Seq now also queues text for the speaker, with {MacName} filled
        // by the box serial.
        hat(int.Parse(N) + 1);
        Assert.Equal(box + "请戴安全帽|AIAlarm", One("select txtInfo+'|'+sourceTable from BroDevTask where deviceId=@a", "T15-S" + N));

        // A body with just sn is answered as a heartbeat.
        Assert.Contains("心跳成功", Post("/BRINEZA/FaceReport.ashx", "{'sn':'" + box + "'}"));
        // A behaviour result on channel 4 creates the channel "_4" row and stores its picture.
        Assert.Contains("成功", Post("/BRINEZA/FaceReport.ashx", "{'BehaviorResults':[{'SerialNumber':'" + box + "','ChannelId':4,'ChannelName':'cam4','IPCAddr':'10.0.0.9','Timestamp':1700000001,'AlarmType':7,'DeviceName':'" + box + "','BigImage':{'ImageType':'jpg','Image':'" + Gif + "'}}],'Padding':'" + new string('x', 200) + "'}"));
        Assert.Equal("1", One("select count(1) from AIAlarm a join Machines m on a.MachineID=m.ID where m.machine_sn=@a and a.AlarmPicture1<>''", box + "_4"));
        // An alert event from stream 5 files an alarm on channel "_5".
        Assert.Contains("\"result\":1", Post("/General1400Server/AIData.ashx", "{'device_id':'" + box + "','stream_id':5,'stream_name':'cam5','recv_ts':1700000002,'photo':'" + Gif + "','alert_events':[{'alertor_type':'smoke'}]}"));
        Assert.Equal("1", One("select count(1) from AIAlarm a join Machines m on a.MachineID=m.ID where m.machine_sn=@a", box + "_5"));
        // A face snapshot whose Description is "[15]T15face" yields EmpId 15 and name T15face. The
        // stored photo name starts with photo_md5.
        Assert.Contains("\"result\":1", Post("/General1400Server/AIData.ashx", "{'ImageID':'i','Description':'[15]T15face','device_id':'" + box + "','timestamp':1700000003,'video_number':6,'screen_token':'cam6','fullImage':'" + Gif + "','photo_md5':'m" + N + "','bindingInfo':[{'bindingType':2}]}"));
        Assert.Equal("15|T15face", One("select cast(EmpId as varchar)+'|'+Name from AISnapRec where photoname like @a", "m" + N + "%"));
        // another person on the same channel within 30 seconds is written too
        Post("/General1400Server/AIData.ashx", "{'ImageID':'i','Description':'[16]T16face','device_id':'" + box + "','timestamp':1700000004,'video_number':6,'screen_token':'cam6','fullImage':'" + Gif + "','photo_md5':'n" + N + "','bindingInfo':[{'bindingType':2}]}");
        // The two snapshots are one second apart on video 6, yet both rows must exist.
        Assert.Equal("16|T16face", One("select cast(EmpId as varchar)+'|'+Name from AISnapRec where photoname like @a", "n" + N + "%"));
    }

    [Fact]
    public void AddPerson_LogsIntoTheBoxAndAddsThePersonToItsWhitelistLibrary()
    {
        string box = "T15-F" + N, q = "?sn=" + box + "&ip=" + Cloud;
        Machine(box, 113);
        // A library of type 2 is created first, so that AddPerson has a whitelist library to add
        // to.
        Assert.Contains("\"result\":1", Post("/BRINEZA/Addpersonlib.ashx" + q, "{'name':'T15白名单','lib_type':2}"));
        string r = Post("/BRINEZA/AddPerson.ashx" + q, "{'name':'T15-" + N + "','card':'" + N + "'}");
        Assert.Contains("\"result\":1,\"msg\":\"成功\",\"data\":{\"person_id\":", r);
        // The lib_id is the answer's last field. The code takes the text after the 9-character
        // "\"lib_id\":" and trims the closing braces, so "...\"lib_id\":7}}" gives "7".
        string lib = r.Substring(r.LastIndexOf("\"lib_id\":") + 9).TrimEnd('}');
        Assert.Contains("\"card\":\"" + N + "\"", Post("/BRINEZA/GetPerson.ashx" + q + "&lib_id=" + lib, ""));
        Assert.Contains("{\"lib_id\":" + lib + ",\"lib_type\":2}", Post("/BRINEZA/GetPersonLib.ashx" + q, ""));
        // The box's own state on the cloud service confirms that the person arrived.
        Assert.Contains("\"name\":\"T15-" + N + "\"", Http.GetStringAsync("http://" + Cloud + "/stub/aibox").Result);
    }

    [Fact]
    public void SubscribePush_StoresTheRecognitionAndChecksAShortQrCode()
    {
        string sn = "T15-M" + N;
        Machine(sn, 110);
        // The employee's card number is N, which the QR check compares against.
        One("insert into EmpInfo(Name,Kaoqinhao,DeptID,Status,cardnumber) values(@a,@a,1,1,@b)", "T15-Q" + N, N);
        // A recognition with person_code is stored as one attendance row in the staging table.
        Assert.Equal("200 ok", Post("/MegVii/SubscribePush.ashx", "{'device_sn':'" + sn + "','timestamp':1700000000,'recognition_type':1,'person_code':'T15-Q" + N + "','person_name':'T15'}"));
        Assert.Equal("1", One("select count(1) from KqJLLS_temp where machine_sn=@a", sn));
        string qr = "{'device_sn':'" + sn + "','timestamp':1700000100,'verification_mode':5,'verification_type':2,'server_verify':1,'qr_code':'";
        // A QR code equal to a card number passes and names the employee.
        Assert.Contains("\"code\":1,\"message\":\"T15-Q" + N + "请通行\"", Post("/MegVii/SubscribePush.ashx", qr + N + "'}"));
        // The same digits wrapped in "0" and "9" match no card, so the code is refused with code
        // 9.
        Assert.Contains("\"code\":9,\"message\":\"身份验证不通过\"", Post("/MegVii/SubscribePush.ashx", qr + "0" + N + "9'}"));
    }

    [Fact]
    public void ErrorPaths_UnknownDeviceMissingParametersEmptyBodyAndARefusedToken()
    {
        string sn = "T15-X" + N, q = "?sn=" + sn + "&ip=" + Cloud + "&token=" + Token;
        // The serial is still unknown before Machine runs, so the call is refused as a device not
        // added.
        Assert.Equal("{\"result\":0,\"msg\":\"设备未添加\",\"data\":null}", Post("/FaceLock/Reglock.ashx" + q, "{'userFlag':1}"));
        // An empty body is reported as a missing parameter even though sn, ip and token are
        // present.
        Assert.Equal("{\"result\":0,\"msg\":\"请求参数缺少sn,ip,deptid,token,或body\",\"data\":null}", Post("/FaceLock/Reglock.ashx" + q, ""));
        // Without a token the handler fails with result 99 and the exception text.
        Assert.Contains("\"result\":99,\"msg\":\"请求异常:", Post("/FaceLock/Reglock.ashx?sn=" + sn + "&ip=" + Cloud, "{'userFlag':1}"));
        Machine(sn, 94);
        // Once the lock exists, a token the cloud does not accept yields the register failure with
        // an invalid-token reason.
        Assert.Contains("注册钥匙失败：token无效", Post("/FaceLock/Reglock.ashx" + q.Replace(Token, "Basic%20bad"), "{'userFlag':1}"));
        // An empty push to MachineBack gets the failure answer.
        Assert.Equal("{\"code\":0,\"result\":false,\"msg\":\"失败\",\"data\":\"\"}", Post("/FaceLock/MachineBack.ashx", ""));
        Assert.Contains("设备未添加", Post("/BRINEZA/AddPerson.ashx?sn=T15-none&ip=" + Cloud, "{'name':'x'}"));
        // HatDetection with sn but no ip is refused for the missing parameter.
        Assert.Contains("请求参数缺少sn,或ip", Post("/BRINEZA/HatDetection.ashx?sn=" + sn, "{}"));
        Assert.Contains("设备未添加", Post("/General1400Server/AIData.ashx", "{'device_id':'T15-none','alert_events':[{'alertor_type':'smoke'}]}"));
    }
}
