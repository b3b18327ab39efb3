// Stand-in for the health-code (JKM) service that BLL.JKM calls: the token service at E7HRJKMUrl (/Api/E7HRJKM.ashx,
// JSON {e7hrToken, method:"GenJKMToken"} -> {status, token, expire, msg}) and the lookup that the code names as
// http://api.healthcode.example/v1/jkm (reached through Web.config's defaultProxy; form field qrstr or idcard, header
// Authorization = an issued token). It answers from the codes it holds (POST /stub/jkm/code {qrstr, idcard, name, code};
// code "0" is green) and the tokens it issued.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;

public static class JkmHealth
{
    public record Code(string qrstr, string idcard, string name, string code);
    static readonly ConcurrentDictionary<string, Code> Codes = new();
    static readonly ConcurrentDictionary<string, DateTime> Tokens = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/stub/jkm/code", (Code c) => { Codes[c.qrstr ?? c.idcard] = c; return Results.Ok(); });
        app.MapPost("/Api/E7HRJKM.ashx", (JsonObject b) =>
        {
            if ((string)b["method"] != "GenJKMToken" || string.IsNullOrEmpty((string)b["e7hrToken"]))
                return Results.Json(new { status = 401, token = "", expire = 0, msg = "口令无效" });
            string t = Guid.NewGuid().ToString("N");
            Tokens[t] = DateTime.Now.AddHours(2);
            return Results.Json(new { status = 200, token = t, expire = 7200, msg = "成功" });
        });
        app.MapPost("/v1/jkm", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            if (!Tokens.TryGetValue(r.Headers.Authorization.ToString(), out var exp) || exp < DateTime.Now)
                return Results.Json(new { success = false, status = 401, code = "", msg = "令牌无效" });
            string q = f["qrstr"], id = f["idcard"];
            var c = Codes.Values.FirstOrDefault(x => q != null ? x.qrstr == WebUtility.UrlDecode(q) : x.idcard == id);
            return c == null ? Results.Json(new { success = false, status = 404, code = "", msg = "未查询到健康码" })
                : Results.Json(new { success = true, status = 200, c.code, c.name, c.idcard, QRType = "0", msg = "成功" });
        }).RequireHost("api.healthcode.example");
    }
}
