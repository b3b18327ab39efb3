// Stand-in for the FJM/ZT health-code platform at HealthZTUrl that BLL.velvaRo.E7ZTFJM calls: /FJM/HealthFJM.ashx
// (by ID card) and /FJM/HealthQRCodeFJM.ashx (by QR content). A request carries the x-tif-nonce, psd and authNo
// headers and authNo in its body; name, ID number and mobile come Base64-encoded twice. The answer is the envelope
// {code, healthcode, error, jsondata} whose jsondata holds {RequestId, Data{CheckFlag}, Error{Code, Msg}}, from the
// people it holds (POST /stub/fjm/person {idCard, name, qrCode, checkFlag}; "TX" is green). POST /stub/fjm/down
// ?d=true|false takes the platform out of service (it answers 503) and back; GET /stub/fjm/requests lists what it got.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

public static class FjmHealth
{
    public record Person(string idCard, string name, string qrCode, string checkFlag);
    static readonly ConcurrentDictionary<string, Person> People = new();
    static readonly ConcurrentQueue<string> Requests = new();
    static bool down;

    public static void Map(WebApplication app)
    {
        app.MapPost("/stub/fjm/person", (Person p) => { People[p.idCard ?? p.qrCode] = p; return Results.Ok(); });
        app.MapPost("/stub/fjm/down", (bool d) => { down = d; return Results.Ok(); });
        app.MapGet("/stub/fjm/requests", () => Results.Json(Requests.ToArray()));
        app.MapPost("/FJM/HealthFJM.ashx", (HttpRequest r, JsonObject b) => Answer(r, b, p => p.idCard == Twice(b["userIdCard"])));
        app.MapPost("/FJM/HealthQRCodeFJM.ashx", (HttpRequest r, JsonObject b) => Answer(r, b, p => p.qrCode != null && p.qrCode == (string)b["qrCodeContent"]));
    }

    static string Twice(JsonNode s) => Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(Convert.FromBase64String((string)s ?? ""))));

    static IResult Answer(HttpRequest r, JsonObject b, Func<Person, bool> match)
    {
        if (down) return Results.StatusCode(503);
        Requests.Enqueue(b.ToJsonString());
        if (string.IsNullOrEmpty(r.Headers["x-tif-nonce"]) || r.Headers["psd"].ToString().Length != 32 || r.Headers["authNo"] != (string)b["authNo"])
            return Results.Json(new { code = 401, healthcode = 0, error = "鉴权失败", jsondata = "" });
        Person p = null; string msg = "未查询到健康码信息";
        try { p = People.Values.FirstOrDefault(match); } catch (FormatException) { msg = "参数不是Base64编码"; }
        var data = new { RequestId = Guid.NewGuid().ToString("N"), Data = p == null ? null : new { CheckFlag = p.checkFlag },
            Error = p == null ? new { Code = 404, Msg = msg } : null };
        return Results.Json(new { code = 0, healthcode = p?.checkFlag == "TX" ? 1 : 0, error = "", jsondata = System.Text.Json.JsonSerializer.Serialize(data) });
    }
}
