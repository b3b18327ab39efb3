/*
 * Exercises the SM4 cipher wrapper and the Util and DateTimeUtil helpers, using round trips and
 * fixed expected outputs. Every SM4 test first builds its instance through Init, because
 * SM4Execute and DesSM4Execute depend on the key, mode and padding set there. Results come back
 * through ref flags and strings, not return values.
 */
using System;
using Com.FirstSolver.Security;
using DBUtility;
using Xunit;

namespace DBUtility.Tests
{
    public class E7SM4FJTests
    {
        // JDD keys arrive as Base64 of the 16 key bytes.
        const string Key = "MDEyMzQ1Njc4OWFiY2RlZg==";

        /// <summary>
        /// Sets up an instance with the given mode and padding and passes the same Key string in
        /// both key positions. Assert.True carries the returned error text, so a failed setup
        /// reports why.
        /// </summary>
        private static E7SM4FJ Init(CipherMode mode, PaddingMode padding)
        {
            bool success = false; string error = "";
            E7SM4FJ sm4 = new E7SM4FJ();
            sm4.IniSM4Key(JKMSource.JDD, E7SM4JMEnum.SM4加密, mode, padding, Key, Key, ref success, ref error);
            Assert.True(success, error);
            return sm4;
        }

        [Fact]
        public void SelfTestPassesAndHealthCodeRequestRoundTrips()
        {
            E7SM4FJ sm4 = Init(CipherMode.ECB, PaddingMode.PKCS7);
            string request = "{\"id\":\"350102199001011234\",\"name\":\"张三\",\"qrCode\":\"\"}";
            bool success = false; string error = "", base64 = "", hex = "", plain = "";
            sm4.SM4Execute(request, ref success, ref error, ref base64, ref hex);
            Assert.True(success, error);
            // Encryption returns the ciphertext in two forms, Base64 and hex. This checks they
            // hold the same bytes, with the hex in uppercase and without separators, as
            // BitConverter.ToString gives once its dashes are removed.
            Assert.Equal(BitConverter.ToString(Convert.FromBase64String(base64)).Replace("-", ""), hex);
            sm4.DesSM4Execute(base64, ref success, ref error, ref plain);
            Assert.True(success, error);
            Assert.Equal(request, plain);
        }

        [Fact]
        public void CbcWithAnsiX923RoundTrips()
        {
            E7SM4FJ sm4 = Init(CipherMode.CBC, PaddingMode.ANSIX923);
            bool success = false; string error = "", base64 = "", hex = "", plain = "";
            sm4.SM4Execute("0123456789abcdef", ref success, ref error, ref base64, ref hex);
            // A 16-byte input fills exactly one block. ANSI X9.23 padding still appends a whole
            // block, so the ciphertext is 16 bytes of data plus 16 of padding, 32 in all.
            Assert.Equal(32, Convert.FromBase64String(base64).Length);
            sm4.DesSM4Execute(base64, ref success, ref error, ref plain);
            Assert.Equal("0123456789abcdef", plain);
        }
    }

    public class UtilTests
    {
        [Fact]
        public void MasksIdNumbersAndNames()
        {
            // The arguments are the kept prefix length, the kept suffix length and the mask text.
            // 18 characters keeping 3 and 3 mask 12; 3 characters keeping 1 and 0 mask 2; 17
            // characters keeping 9 and 3 mask 5.
            Assert.Equal("350xxxxxxxxxxxx234", Util.ReplaceWithSpecialChar("350102199001011234", 3, 3, "x"));
            Assert.Equal("张xx", Util.ReplaceWithSpecialChar("张三丰", 1, 0, "x"));
            Assert.Equal("350102199*****234", Util.ReplaceWithSpecialChar("35010219900101234", 9, 3, "*"));
        }

        [Fact]
        public void TimeStampsAreUnixSecondsAndMilliseconds()
        {
            // A fixed UTC instant is converted to local time, so every expected value holds in any
            // time zone. Seconds and milliseconds since the Unix epoch must both map back to that
            // local value, and GetTime must tell the two sizes apart from the value alone.
            DateTime local = new DateTime(2024, 5, 1, 8, 30, 15, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(1714552215L, DateTimeUtil.DateTimeToTimeStamp(local));
            Assert.Equal(1714552215000L, DateTimeUtil.DateTimeToLongTimeStamp(local));
            Assert.Equal(local, DateTimeUtil.TimeStampToDateTime(1714552215L));
            Assert.Equal(local, DateTimeUtil.LongTimeStampToDateTime(1714552215000L));
            Assert.Equal(1714552215L, Util.GetTimeStamp(local, true));
            Assert.Equal(1714552215000L, Util.GetTimeStamp(local, false));
            Assert.Equal(local, Util.GetTime(1714552215L));
            Assert.Equal(local, Util.GetTime(1714552215000L));
            Assert.Equal(local, Util.TicksToDateBySeconds(1714552215L));
        }

        [Fact]
        public void Md5IsLowerHex()
        {
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", Util.GetMD5LowerCode("123456"));
        }

        [Fact]
        public void YFEncodeTokenValidatesForItsSerialOnly()
        {
            string error = "";
            string token = Util.YFEncode("YF0001");
            // A token made for one serial validates only for that serial, and an empty token is
            // refused.
            Assert.True(Util.ValidYFEncode(token, "YF0001", ref error));
            Assert.False(Util.ValidYFEncode(token, "YF0002", ref error));
            Assert.False(Util.ValidYFEncode("", "YF0001", ref error));
        }
    }
}
