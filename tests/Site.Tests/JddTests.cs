using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using Xunit;
using static SiteHost;

// The JDD health-code handlers (velvaRo/callBackQRcodeJDD*, callbackHealthJDD*, callbackHealthGDZJ) against the started site
// and the JDD platform stand-in (stubs/Clouds/JddHealth.cs on CLOUD_URL, default http://127.0.0.1:18080).
public class JddTests
{
    static readonly string Cloud = Environment.GetEnvironmentVariable("CLOUD_URL") ?? "http://127.0.0.1:18080";
    /// <summary>
    /// Ticks divided by 10000 gives milliseconds, and the remainder modulo 10^8 is padded to eight
    /// digits, for example "04567890". Serials and ID numbers built from N are then unique to this
    /// run.
    /// </summary>
    static readonly string N = (DateTime.Now.Ticks / 10000 % 100000000).ToString("D8");
    static int seq;
    static readonly string Sn = "T9-" + N;

    /// <summary>
    /// Runs once before the first test of the class uses Sn.
    /// </summary>
    static JddTests() { Sql("insert into Machines(machine_sn,MachineAlias,Area,devType,devTypeUse,inout,IP,Deleted) values(@v,'T9',1,110,'0',0,'127.0.0.1',0)", Sn); }

    static string Sql(string sql, string v)
    {
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            cmd.Parameters.AddWithValue("@v", v);
            return Convert.ToString(cmd.ExecuteScalar());
        }
    }

    /// <summary>
    /// Takes an absolute URL and performs no quote rewriting, so the bodies in this file are
    /// already real JSON.
    /// </summary>
    static string Post(string url, string body) => Http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>A person the platform holds (1 green, 3 red, 100 orange; QR "FJQRJKM-" + ID number), with kqh also an employee here.</summary>
    static string Person(int colour, string kqh = null)
    {
        // "3501", then the eight digits of N, then seq padded to six digits. For example, N
        // "04567890" and seq 1 give "350104567890000001", which is 18 characters.
        string id = "3501" + N + (++seq).ToString("D6");
        Post(Cloud + "/stub/jdd/person", "{\"id\":\"" + id + "\",\"name\":\"张" + seq + "\",\"qrCode\":\"FJQRJKM-" + id + "\",\"healthCode\":" + colour + ",\"hsjcsj\":\"2026-12-14 08:00:00\",\"hsjcjg\":\"1\",\"hsjcjgmc\":\"2\"}");
        // Gonghao and Kaoqinhao are both kqh, and FK is 0, so the person is an employee rather
        // than a visitor.
        if (kqh != null) Sql("insert into EmpInfo(DeptID,Gonghao,Kaoqinhao,Name,Shenfenzheng,Status,FK) values(1,@v,@v,N'张" + seq + "','" + id + "',1,0)", kqh);
        return id;
    }

    /// <summary>
    /// The device key goes in the query string, not the body. Passing sn lets a test name an
    /// unregistered device.
    /// </summary>
    static string Qr(string handler, string qr, string sn = null) => Post(Site + "/velvaRo/" + handler + ".ashx?deviceKey=" + (sn ?? Sn), "{\"QRdata\":\"" + qr + "\",\"img\":\"\",\"temperature\":\"36.5\"}");

    /// <summary>
    /// The face body reports 36.6 against the QR body's 36.5, so the reply text shows which reading
    /// was used.
    /// </summary>
    static string Face(string handler, string kqh) => Post(Site + "/velvaRo/" + handler + ".ashx?deviceKey=" + Sn, "{\"event\":{\"eventType\":5,\"personId\":\"" + kqh + "\",\"img\":\"\",\"temperature\":\"36.6\"}}");

    /// <summary>
    /// The body carries no personId, so the handler has only the ID number in data to work from.
    /// </summary>
    static string Card(string handler, string id) => Post(Site + "/velvaRo/" + handler + ".ashx?deviceKey=" + Sn, "{\"event\":{\"eventType\":5,\"result\":1,\"img\":\"\",\"data\":{\"idNumber\":\"" + id + "\",\"name\":\"张\",\"photoPathBase64\":\"\"}}}");

    /// <summary>What the stand-in decrypted, one "path json" a request.</summary>
    static string Requests() => Http.GetStringAsync(Cloud + "/stub/jdd/requests").Result.Replace("\\\"", "\"");

    /// <summary>
    /// Returns AllowOpen, nucleic text and vaccine text of the newest check row for Sn. For
    /// example, "1|阴性|已接种2针" for an allowed check, or a value starting with "0|" for a refused one.
    /// </summary>
    static string LastYz() => Sql("select top 1 cast(AllowOpen as varchar)+'|'+isnull(nucleicAcidTest,'')+'|'+isnull(vaccineStatus,'') from MachineYzList where machine_sn=@v order by ID desc", Sn);

    [Fact]
    public void QRcodeJDD_SendsTheQrEncryptedAndOpensOnGreenOnly()
    {
        string green = Person(1), red = Person(3), orange = Person(100);
        string r = Qr("callBackQRcodeJDD", "FJQRJKM-" + green);
        Assert.Contains("\"qrCodeStatus\":\"00\"", r);
        Assert.Contains("36.5度,绿码请通行", r);
        Assert.Contains("\"isOpenRelay\":true", r);
        Assert.StartsWith("1|", LastYz());
        // A QR check reaches the platform with empty id and name, and only sn and the code are
        // filled in.
        Assert.Contains("/JDD/jkm {\"id\":\"\",\"name\":\"\",\"sn\":\"" + Sn + "\",\"photo\":\"\",\"qrCode\":\"FJQRJKM-" + green + "\"}", Requests());
        r = Qr("callBackQRcodeJDD", "FJQRJKM-" + red);
        Assert.Contains("红码禁止通行", r);
        Assert.Contains("\"isOpenRelay\":false", r);
        Assert.StartsWith("0|", LastYz());
        Assert.Contains("橙码禁止通行", Qr("callBackQRcodeJDD", "FJQRJKM-" + orange));
    }

    [Theory]
    [InlineData("callBackQRcodeJDD", "FJQRJKM-T9-unknown", "校验失败,禁止通行")]
    [InlineData("callBackQRcodeJDDHS", "FJQRJKM-T9-unknown", "校验失败,禁止通行")]
    [InlineData("callBackQRcodeJDD", "MZTJKM_1", "请通用福建健康码")]
    [InlineData("callBackQRcodeJDD", "", "未读数到二维码数据")]
    public void QRcodeJDD_RefusesAnUnknownCodeAndOtherQrs(string handler, string qr, string text)
    {
        string r = Qr(handler, qr);
        Assert.Contains(text, r);
        Assert.Contains("\"isOpenRelay\":false", r);
        // The same body sent to an unregistered serial is refused as unauthorized, whatever the
        // code.
        Assert.Contains("设备未授权", Qr(handler, qr, "T9-NOSUCH"));
    }

    [Fact]
    public void QRcodeJDDHS_ReportsTheNucleicResultAndRefusesRed()
    {
        string green = Person(1), red = Person(3);
        string r = Qr("callBackQRcodeJDDHS", "FJQRJKM-" + green);
        Assert.Contains("\"isOpenRelay\":true", r);
        // The nucleic date in the reply is the hsjcsj value Person seeded.
        Assert.Contains("\"nucleicStatus\":\"1\",\"nucleicDate\":\"2026-12-14 08:00:00\"", r);
        Assert.Equal("1|阴性|已接种2针", LastYz());
        Assert.Contains("/JDD/jkmhs {\"id\":\"\",\"name\":\"\",\"sn\":\"" + Sn + "\",\"photo\":\"\",\"qrCode\":\"FJQRJKM-" + green + "\"}", Requests());
        r = Qr("callBackQRcodeJDDHS", "FJQRJKM-" + red);
        // The HS handler refuses a red code with the generic failure text rather than a colour
        // message.
        Assert.Contains("校验失败,禁止通行", r);
        Assert.Contains("\"isOpenRelay\":false", r);
    }

    [Fact]
    public void HealthJDD_FaceOrIdCardPassesOnGreenWithAnAttendanceRecord()
    {
        // green and red are employees. orange and card are held only by the platform.
        string kqh = "T9-" + N + "-g", green = Person(1, kqh), red = Person(3, "T9-" + N + "-r"), orange = Person(100), card = Person(1);
        string r = Face("callbackHealthJDD", kqh);
        Assert.Contains("36.6度,绿码请通行", r);
        Assert.Contains("\"isOpenRelay\":true", r);
        // Counts both attendance tables, expecting exactly one row for the pass.
        Assert.Equal("1", Sql("select (select count(1) from KqJLLS_temp where BadgeNumber=@v)+(select count(1) from KqJLLS where BadgeNumber=@v)", kqh));
        Assert.StartsWith("1|", LastYz());
        Assert.Contains("红码禁止通行", Face("callbackHealthJDD", "T9-" + N + "-r"));
        // An unknown attendance number is refused as an illegal user, and an empty personId is
        // refused as a visitor.
        Assert.Contains("非法用户,禁止通行", Face("callbackHealthJDD", "T9-" + N + "-none"));
        Assert.Contains("访客禁止通行", Face("callbackHealthJDD", ""));
        // A person who is on the platform but is not an employee still opens by ID card.
        Assert.Contains("\"isOpenRelay\":true", Card("callbackHealthJDD", card));
        r = Card("callbackHealthJDD", orange);
        Assert.Contains("橙码禁止通行", r);
        Assert.Contains("\"isOpenRelay\":false", r);
    }

    [Fact]
    public void HealthJDDHS_PassesGreenWithTheNucleicResultAndRefusesRed()
    {
        string kqh = "T9-" + N + "-hg", green = Person(1, kqh), red = Person(3, "T9-" + N + "-hr"), card = Person(1);
        string r = Face("callbackHealthJDDHS", kqh);
        Assert.Contains("\"isOpenRelay\":true", r);
        Assert.Contains("\"nucleicStatus\":\"1\"", r);
        Assert.Equal("1|阴性|已接种2针", LastYz());
        // The face pass reaches the platform with the employee's ID number as id and a non-empty
        // name.
        Assert.Matches("/JDD/jkmhs {\"id\":\"" + green + "\",\"name\":\"[^\"]+\",\"sn\":\"" + Sn + "\"", Requests());
        Assert.Contains("校验失败,禁止通行", Face("callbackHealthJDDHS", "T9-" + N + "-hr"));
        Assert.Contains("\"isOpenRelay\":true", Card("callbackHealthJDDHS", card));
        Assert.Contains("校验失败,禁止通行", Card("callbackHealthJDDHS", red));
    }

    /// <summary>The site (工地) gate works in SiteAndAttendance 1 only; the started site runs mode 2.</summary>
    [Fact]
    public void HealthGDZJ_RefusesOutsideSiteMode()
    {
        // The site runs mode 2, so the reply carries the site-mode-only text and the gate stays
        // shut.
        string r = Face("callbackHealthGDZJ", "T9-" + N + "-x");
        Assert.Contains("仅限工地模式", r);
        Assert.Contains("\"isOpenRelay\":false", r);
    }
}
