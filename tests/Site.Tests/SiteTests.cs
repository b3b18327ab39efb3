/*
 * Smoke tests that post to the started site to check routing to handlers, the query string and
 * handler headers. They also check a device lookup that reads the database, inserting into
 * Machines directly to turn an unknown serial into a known one.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using static SiteHost;

// Runs against the site that ./start.sh started: SITE_URL (default http://127.0.0.1:8080) and its
// database SITE_DB (default the SQL Server stand-in of Web.config).
public class SiteTests
{

    /// <summary>
    /// Returns the whole response so that the status and headers can be checked.
    /// </summary>
    static HttpResponseMessage Post(string path, string body) =>
        Http.PostAsync(Site + path, new StringContent(body, Encoding.UTF8, "application/json")).Result;

    [Theory]
    [InlineData("/request/heartbeat")]
    [InlineData("/request/heartbeat?serialno=x")]
    [InlineData("/callback/healthCodeCheck")]
    [InlineData("/callback/healthCodeCheck?id=1&time=2")]
    public void ExtensionlessPathReachesItsHandler(string path)
    {
        // Paths with or without an extension and a query must reach the same handler and answer
        // 200.
        var r = Post(path, "{}");
        Assert.Equal(200, (int)r.StatusCode);
        // only the handler adds this header (after its CORS handling)
        Assert.Contains("POST", string.Join(",", r.Headers.GetValues("Access-Control-Allow-Methods")));
    }

    [Fact]
    public void PathWithExtensionKeepsItsQuery()
    {
        // The query string survives the .aspx route, since the page echoes the sn it was given.
        string page = Http.GetStringAsync(Site + "/request/sumonline.aspx?sn=NOSUCH").Result;
        Assert.Contains("设备NOSUCH不存在", page);
    }

    [Fact]
    public void DeviceCommandPollReadsTheMachineFromTheDatabase()
    {
        // A serial unique to each run, so the first poll meets an unknown machine.
        string sn = "T" + DateTime.Now.Ticks, alias = "dev-" + sn;
        string unknown = Post("/DevService/GetRequest.ashx", "{\"sn\":\"" + sn + "\"}").Content.ReadAsStringAsync().Result;
        // The exact spacing of each answer is part of the assertion.
        Assert.Contains("\"result\": \"-2\"", unknown);

        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand("INSERT INTO dbo.Machines (machine_sn, MachineAlias, devType, devTypeUse, inout, Deleted) VALUES (@sn, @alias, 101, '0', 0, 0)", c);
            cmd.Parameters.AddWithValue("@sn", sn);
            cmd.Parameters.AddWithValue("@alias", alias);
            cmd.ExecuteNonQuery();
        }
        // After the insert, the same poll returns result 0 and the alias as macName.
        string known = Post("/DevService/GetRequest.ashx", "{\"sn\":\"" + sn + "\"}").Content.ReadAsStringAsync().Result;
        Assert.Contains("\"result\":\"0\"", known);
        Assert.Contains("\"macName\":\"" + alias + "\"", known);
    }
}
