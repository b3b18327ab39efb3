using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;

namespace BLL.Tests
{
    /// <summary>
    /// What the BLL tests share. Run: the test body in an AppDomain of its own (the BLL keeps its state in statics and the
    /// cache). Outside a web host, Mono's HttpRuntime (behind the cache) replaces ConfigurationManager's configuration system
    /// by the web one, which holds no settings here; the runner puts the domain's own back, so settings stay readable.
    /// Sql: a one-value query on the test database with parameters @p0, @p1, ...
    /// </summary>
    static class Isolated
    {
        public static void Run(CrossAppDomainDelegate body)
        {
            AppDomain d = AppDomain.CreateDomain("test", null, AppDomain.CurrentDomain.SetupInformation);
            try { d.DoCallBack(new Job { Body = body }.Run); } finally { AppDomain.Unload(d); }
        }

        [Serializable]
        class Job
        {
            public CrossAppDomainDelegate Body;
            public void Run()
            {
                FieldInfo f = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
                object own = f.GetValue(null), cache = System.Web.HttpRuntime.Cache;
                f.SetValue(null, own);
                try { Body(); } catch (Exception ex) { throw new Exception(ex.ToString()); }
            }
        }

        public static object Sql(string sql, params object[] v)
        {
            using (var c = new SqlConnection(DBUtility.DbHelperSQL.connectionString))
            {
                c.Open();
                var cmd = new SqlCommand(sql, c);
                for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
