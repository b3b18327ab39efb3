using System;
using System.Data.SqlClient;
using System.Net.Http;

// What the site tests share: the site that ./start.sh started (SITE_URL), its database (SITE_DB, default the
// SQL Server stand-in of Web.config), an HTTP client, a small PNG, start.sh's data folder and a one-value query with
// parameters @p0, @p1, ...
static class SiteHost
{
    public static readonly string Site = (Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080").TrimEnd('/');
    public static readonly string Db = Environment.GetEnvironmentVariable("SITE_DB") ?? "Data Source=127.0.0.1,14333;Initial Catalog=main;User ID=sa;Password=sa";
    public static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
    public static readonly string Data = AppDomain.CurrentDomain.BaseDirectory + "/../../../../../data";
    public const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAFUlEQVR42mNgWMVAGhrVMKph+GoAAGJMqgF7Car7AAAAAElFTkSuQmCC";

    public static object Sql(string sql, params object[] v)
    {
        using (var c = new SqlConnection(Db))
        {
            c.Open();
            var cmd = new SqlCommand(sql, c);
            for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
            return cmd.ExecuteScalar();
        }
    }
}
