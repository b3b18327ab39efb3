/*
 * Integration tests for several BLL classes, run against the test database and, where the code
 * calls an outside service, a local HttpListener that records each request and returns canned
 * JSON. Serve runs the listener loop on a background thread and hands each request's path and body
 * to the test's answer function. The tests then assert on the recorded requests and on rows read
 * back through Row. The SM4 test sets the static key before any traffic and runs in an AppDomain
 * of its own, so each domain holds its own key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace BLL.Tests
{
    public class BLLTests
    {
        /// <summary>A local HTTP server playing the outside service: answer(path, body) gives each reply.</summary>
        static HttpListener Serve(string prefix, Func<string, string, string> answer)
        {
            // Start must come before the thread starts, because the loop ends at once while
            // IsListening is false.
            HttpListener l = new HttpListener();
            l.Prefixes.Add(prefix);
            l.Start();
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once the listener is stopped or disposed, and returning
                    // then ends the thread without an unhandled exception.
                    try { c = l.GetContext(); } catch (Exception) { return; }
                    string reply;
                    // The whole body is read as UTF-8 before answer runs. An exception from
                    // answer, such as a failed decrypt, is sent back as text starting with "ERR "
                    // so the loop keeps serving and the caller gets a reply instead of waiting.
                    try { reply = answer(c.Request.Url.AbsolutePath, new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd()); }
                    catch (Exception ex) { reply = "ERR " + ex; }
                    byte[] b = Encoding.UTF8.GetBytes(reply);
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    // Closing the response sends it to the client; without this the code under
                    // test would wait for a reply.
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return l;
        }

        static DataRow Row(string sql, string value)
        {
            // The query binds a single @v parameter. Rows[0] throws when nothing matches, so every
            // lookup through Row also asserts that the row exists.
            return DBUtility.DbHelperSQL.Query(sql, new SqlParameter("@v", value)).Tables[0].Rows[0];
        }

        [Fact]
        public void TaskJob_QueriesFeePaysAndOpensTheGateForAnExitRow()
        {
            List<string> seen = new List<string>();
            // The tick remainder keeps the plate short and different per run. The same id goes
            // into the order id, so the test can pick its own requests out of everything the
            // listener saw.
            string plate = "T5-" + DateTime.Now.Ticks % 100000000;
            long id = DateTime.Now.Ticks % 1000000000;
            using (HttpListener l = Serve("http://127.0.0.1:18931/", (path, body) =>
            {
                lock (seen) seen.Add(path + " " + body);
                // queryFee gets an order number "OD"+id with a total fee of 6.5, and every other
                // path gets a bare success reply.
                return path.EndsWith("queryFee") ? "{\"code\":0,\"data\":{\"orderId\":\"OD" + id + "\",\"totalFee\":6.5}}" : "{\"code\":0,\"msg\":\"\"}";
            }))
            {
                BLL.ElveDor.carInOutBefore park = new BLL.ElveDor.carInOutBefore("");
                // An entry record from two hours earlier and an exit now for the same plate, on
                // lanes 1 and 2, with ids id and id+1.
                park.Add(new Model.ElveDor.get_carInBefore.Data { id = id, parkingId = 7, inLaneId = 1, plateNumber = plate, token = "tk", inTime = DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss") });
                park.Add(new Model.ElveDor.get_carOutBefore.Data { id = id + 1, parkingId = 7, outLaneId = 2, plateNumber = plate, token = "tk", outTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                // The assertions below expect every request to have been made by the time
                // SetTask(1) returns, because the listener is stopped right after.
                new BLL.ElveDor.TaskJob().SetTask(1);
                l.Stop();
            }
            // the gate call names only the park and lane: it is the one after the payment
            List<string> mine = seen.FindAll(s => s.Contains(plate) || s.Contains("OD" + id));
            // Exactly two requests carry the plate or the order: queryFee with the exit lane, then
            // paySuccess with the order id and the fee as a string.
            Assert.Equal(2, mine.Count);
            Assert.StartsWith("/insideOpen/api/order/queryFee ", mine[0]);
            Assert.Contains("\"laneId\":\"2\"", mine[0]);
            Assert.StartsWith("/insideOpen/api/order/paySuccess ", mine[1]);
            Assert.Contains("\"orderId\":\"OD" + id + "\"", mine[1]);
            Assert.Contains("\"amount\":\"6.5\"", mine[1]);
            // The gate call carries neither plate nor order id, so it is found as the request that
            // comes right after paySuccess in the full list.
            Assert.StartsWith("/insideOpen/api/device/gateControl ", seen[seen.IndexOf(mine[1]) + 1]);
            // The fee, the amount paid, the payment time and the outside order id are all written
            // back to the plate's t_carInOutBefore row.
            DataRow r = Row("select totalFee,payFee,payTime,orderId_mitenix from t_carInOutBefore where plateNumber=@v", plate);
            Assert.Equal(6.5m, Convert.ToDecimal(r["totalFee"]));
            Assert.Equal(6.5m, Convert.ToDecimal(r["payFee"]));
            Assert.NotEqual(DBNull.Value, r["payTime"]);
            Assert.Equal("OD" + id, r["orderId_mitenix"].ToString());
        }

        /// <summary>
        /// Set by JddChecks from the JDDKey setting before Sm4 is first used; as a static it
        /// belongs to the AppDomain that Isolated.Run creates.
        /// </summary>
        static byte[] key;

        /// <summary>SM4-ECB with PKCS7 padding, done by BouncyCastle, on the JDDKey setting.</summary>
        static byte[] Sm4(bool encrypt, byte[] data)
        {
            // The padded cipher is used with no mode wrapper, so each 16-byte block is processed
            // on its own.
            PaddedBufferedBlockCipher c = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            c.Init(encrypt, new KeyParameter(key));
            // When decrypting, DoFinal strips the padding and throws on bad padding, which Serve
            // turns into an "ERR " reply.
            return c.DoFinal(data);
        }

        /// <summary>Runs in an AppDomain of its own (Isolated.Run).</summary>
        [Fact]
        public void E7SM4JDD_EncryptsTheRequestAndDecryptsTheReply()
        {
            Isolated.Run(JddChecks);
        }

        static void JddChecks()
        {
            key = Convert.FromBase64String(System.Configuration.ConfigurationManager.AppSettings["JDDKey"]);
            int calls = 0;
            string id = "3501" + DateTime.Now.Ticks % 100000000;
            using (HttpListener l = Serve("http://127.0.0.1:18932/", (path, body) =>
            {
                calls++;
                // The stub decrypts the base64 body with the same key and reads id, name and sn
                // from the JSON request.
                var q = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(Sm4(false, Convert.FromBase64String(body))));
                // The reply echoes the id and joins name and sn with "|", so the test can see that
                // both were sent. healthCode is 3 for the "/jkm" path and 1 otherwise, which shows
                // which endpoint the call reached.
                var ret = new Model.velvaRo.JKM_JDD_Ret { code = 99, id = (string)q["id"], name = q["name"] + "|" + q["sn"], healthCode = path == "/jkm" ? 3 : 1, hsjcjg = "阴性" };
                return Convert.ToBase64String(Sm4(true, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ret))));
            }))
            {
                BLL.velvaRo.E7SM4JDD jdd = new BLL.velvaRo.E7SM4JDD();
                bool ok = false; string err = ""; Model.velvaRo.JKM_JDD_Ret ret = null;
                // Passing true sends the request to "/jkm"; the healthCode of 3 asserted below
                // confirms it.
                jdd.SM4ExecuteByCache(new Model.velvaRo.JKM_JDD(id, "张三", "SN1", ""), true, ref ok, ref err, ref ret);
                Assert.True(ok, err);
                Assert.Equal(id, ret.id);
                Assert.Equal("张三|SN1", ret.name);
                Assert.Equal(3, ret.healthCode);
                // answered from the cache
                ret = null;
                jdd.SM4ExecuteByCache(new Model.velvaRo.JKM_JDD(id, "张三", "SN1", ""), true, ref ok, ref err, ref ret);
                // calls stays at 1 because the repeated request with the same inputs is answered
                // without reaching the listener.
                Assert.Equal(1, calls);
                Assert.Equal(3, ret.healthCode);
                // health code with nucleic acid: success means green
                jdd.SM4ExecuteByCache(new Model.velvaRo.JKM_JDD(id, "张三", "SN1", ""), false, ref ok, ref err, ref ret);
                Assert.True(ok, err);
                Assert.Equal("阴性", ret.hsjcjg);
                l.Stop();
            }
        }

        [Theory]
        [InlineData("[如果]([消费次数][大于等于]3){8}[否则]{5}", 2, 5)]
        [InlineData("[如果](#[消费次数]包含(2,4)#){6}[否则]{9}", 4, 6)]
        [InlineData("[如果](#[消费次数]不包含(2,4)#){6}[否则]{9}", 4, 9)]
        [InlineData("[如果]([消费次数][大于]1 [并且] [消费次数][小于]5){0}[否则如果]([消费次数][等于]5){[消费次数]*2+1*3}[否则]{0}", 5, 13)]
        [InlineData("[如果]([消费次数][不等于]2 [或者] #服务器日期# [大于] '2000-01-01'){(10-4)/4}[否则]{0}", 2, 1.5)]
        [InlineData("[如果]([消费次数] [小于] 2) 3; [否则] 12 % 5;", 2, 2)]
        public void CustomEval_EvaluatesTheFormulasCYDiancanBuilds(string formula, int count, double expected)
        {
            // count fills in [消费次数]. Row four: count 5 fails 1<5<5, matches =5, and gives 5*2+1*3
            // = 13. Row five: count 2 fails ≠2, the date clause holds, and (10-4)/4 = 1.5. Row
            // six: 2<2 fails, so 12 % 5 = 2. The expected value comes in as a double because
            // attributes cannot hold decimal.
            Assert.Equal((decimal)expected, BLL.WelleTra.cyJYGS.GetResult(formula, count, "C1", "1", DateTime.Now));
        }

        [Fact]
        public void CustomEval_ValidGsTextAndFaults()
        {
            Assert.Equal(8, BLL.WelleTra.cyJYGS.ValidGsText("[如果]([消费次数][等于]2){8}[否则]{5}"));
            // A comparison with no right-hand operand makes GetResult return -99 instead of
            // throwing.
            Assert.Equal(-99m, BLL.WelleTra.cyJYGS.GetResult("[如果]([消费次数][大于]){8}", 2, "C1", "1", DateTime.Now));
        }

        [Fact]
        public void wmMjHeimindan_ExistsAndUpdate()
        {
            // A fresh identity number per run, so Exists cannot match a row left by an earlier
            // run.
            string idNo = "35010" + DateTime.Now.Ticks % 1000000000000;
            DBUtility.DbHelperSQL.ExecuteSql("insert into wmMjHeimindan(Shenfenzheng) values(@v)", new SqlParameter("@v", idNo));
            BLL.wmMjHeimindan black = new BLL.wmMjHeimindan(new Model.LTPCache { DBName = "" });
            Assert.True(black.Exists(idNo));
            // Exists matches the whole number, not a prefix: the same number with one more digit
            // is not found.
            Assert.False(black.Exists(idNo + "9"));
            DateTime t = new DateTime(2024, 5, 6, 7, 8, 9);
            // Update writes the given time to LastTime for that number, and it is read back
            // unchanged to the second.
            black.Update(idNo, t);
            Assert.Equal(t, Convert.ToDateTime(Row("select LastTime from wmMjHeimindan where Shenfenzheng=@v", idNo)["LastTime"]));
        }
    }
}
