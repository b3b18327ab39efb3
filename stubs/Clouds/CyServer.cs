// Stand-in for the remote canteen server that velvaRo/callBackCyHQ books charges on
// (http://cy-server.example:8080/Api/CyManage/cyBillWrite.ashx, reached through Web.config's defaultProxy).
// It keeps a balance per EmpID, books a charge it can cover (result 0, Content = new balance) and refuses
// one it cannot (result 1). POST /stub/cyserver/balance {"EmpID":n,"Balance":x} sets a balance;
// GET /stub/cyserver/bills lists what it booked.
using System.Collections.Concurrent;
using System.Text.Json;

public static class CyServer
{
    static readonly ConcurrentDictionary<int, decimal> Balances = new();
    static readonly ConcurrentQueue<JsonElement> Bills = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/Api/CyManage/cyBillWrite.ashx", async (HttpRequest req) =>
        {
            var bill = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement.Clone();
            int emp = bill.GetProperty("EmpID").GetInt32();
            decimal fee = bill.GetProperty("Fee").GetDecimal();
            lock (Balances)
            {
                if (!Balances.TryGetValue(emp, out var ye)) return Results.Json(new { result = 1, Msg = "人员未发卡", Content = "" });
                if (ye < fee) return Results.Json(new { result = 1, Msg = "余额不足", Content = ye.ToString() });
                Balances[emp] = ye - fee;
                Bills.Enqueue(bill);
                return Results.Json(new { result = 0, Msg = "消费成功", Content = (ye - fee).ToString() });
            }
        }).RequireHost("cy-server.example:8080");
        app.MapPost("/stub/cyserver/balance", (JsonElement b) =>
        {
            Balances[b.GetProperty("EmpID").GetInt32()] = b.GetProperty("Balance").GetDecimal();
            return Results.Ok();
        });
        app.MapGet("/stub/cyserver/bills", () => Results.Json(Bills.ToArray()));
    }
}
