/*
 * Gives the web and DAL layers shared helpers: typed appSettings reads, HTTP calls, base64 image
 * saving and watermarking, hashing and AES, Unix-time conversion, string masking and DataTable
 * mapping. Every config property reads appSettings again on each access, so changed values are
 * picked up without a cached copy. Most image and download helpers catch every exception and
 * return null, "" or false instead of throwing, so callers must check the return value. The HTTP
 * helpers funnel into HttpRequest, and the image helpers share FromBase64Image and ToJpeg.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace DBUtility
{
    /// <summary>
    /// 公共方法：配置项(appSettings 中与属性同名的键)、HTTP、图片、加密、时间
    /// </summary>
    public static class Util
    {
        #region 配置项
        /// <summary>
        /// A missing key yields "" rather than null, so the typed readers below and every string
        /// property never see null.
        /// </summary>
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
        /// <summary>
        /// Surrounding whitespace is trimmed; only "1" or "true" in any letter case is true, and
        /// anything else, including a missing key, is false.
        /// </summary>
        private static bool BoolSetting(string key)
        {
            string v = Setting(key).Trim();
            return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// A missing or unparsable value becomes 0. Parsing uses the current culture, so the
        /// decimal separator follows the server's locale.
        /// </summary>
        private static decimal DecimalSetting(string key)
        {
            decimal d;
            return decimal.TryParse(Setting(key), out d) ? d : 0;
        }
        /// <summary>
        /// As with DecimalSetting, a missing or non-integer value becomes 0, so MitenixJonTime is 0
        /// when unset.
        /// </summary>
        private static int IntSetting(string key)
        {
            int i;
            return int.TryParse(Setting(key), out i) ? i : 0;
        }

        /// <summary>运行模式 0场端 1平台 2 …</summary>
        public static string SiteAndAttendance { get { return Setting("SiteAndAttendance"); } }
        public static string HRServerPhotoPath { get { return Setting("HRServerPhotoPath"); } }
        public static string BSPath { get { return Setting("BSPath"); } }
        public static string BSUrl { get { return Setting("BSUrl"); } }
        public static string WebCustom { get { return Setting("WebCustom"); } }
        public static int ChepaiUpType { get { return IntSetting("ChepaiUpType"); } }
        public static string ServeIP { get { return Setting("ServeIP"); } }
        public static bool MitenixOpen { get { return BoolSetting("MitenixOpen"); } }
        /// <summary>定时任务间隔(秒)</summary>
        public static int MitenixJonTime { get { return IntSetting("MitenixJonTime"); } }
        public static string MitenixParkID { get { return Setting("MitenixParkID"); } }
        public static string MitenixToken { get { return Setting("MitenixToken"); } }
        public static decimal MitenixPayHurs { get { return DecimalSetting("MitenixPayHurs"); } }
        public static decimal MitenixPayFee { get { return DecimalSetting("MitenixPayFee"); } }
        public static string MitenixUrl { get { return Setting("MitenixUrl"); } }
        public static string MitenixUrlAI { get { return Setting("MitenixUrlAI"); } }
        /// <summary>下载消费记录的日期范围 start~end</summary>
        public static string FaceCyDownDay { get { return Setting("FaceCyDownDay"); } }
        public static bool FaceCyMustPhoto { get { return BoolSetting("FaceCyMustPhoto"); } }
        public static bool FaceCyRealWrite { get { return BoolSetting("FaceCyRealWrite"); } }
        public static bool Watermark { get { return BoolSetting("Watermark"); } }
        public static bool WriteDebugLog { get { return BoolSetting("WriteDebugLog"); } }
        public static string WXDB { get { return Setting("WXDB"); } }
        /// <summary>以逗号分隔的设备序列号</summary>
        public static string DESN { get { return Setting("DESN"); } }
        public static string DownloadUrl { get { return Setting("DownloadUrl"); } }
        public static string DownloadFaceFeeUrl { get { return Setting("DownloadFaceFeeUrl"); } }
        /// <summary>门禁终端 WebSocket 签名密钥</summary>
        public static string AlvotixSignKey { get { return Setting("AlvotixSignKey"); } }
        /// <summary>AI盒子登录账号及密码</summary>
        public static string AIBoxUser { get { return Setting("AIBoxUser"); } }
        public static string AIBoxPassword { get { return Setting("AIBoxPassword"); } }
        #endregion

        #region 锁
        /// <summary>
        /// One shared instance is exposed below. Processing is a plain field, so reads and writes
        /// of it are coordinated only while callers hold ObjLock.
        /// </summary>
        public class FileLock
        {
            public object ObjLock = new object();
            public bool Processing = false;//是否正在删除文件
        }
        /// <summary>删除水印图片文件夹时用的锁</summary>
        public static readonly FileLock FileDeleteLock = new FileLock();
        #endregion

        #region HTTP
        /// <summary>
        /// 以 method 发送 data，token 不为空时放在 Authorization 头，返回应答正文(HTTP错误时为错误应答正文)
        /// </summary>
        public static string HttpRequest(string url, string data, string method, string token, string contentType)
        {
            // Each call builds a new request with a 10-second timeout; GET sends no body and no
            // Content-Type.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 10000;
            // The token is sent exactly as given, with no scheme added in front of it.
            if (!string.IsNullOrEmpty(token)) request.Headers[HttpRequestHeader.Authorization] = token;
            if (method != "GET")
            {
                request.ContentType = string.IsNullOrEmpty(contentType) ? "application/json" : contentType;
                // A null data is sent as an empty UTF-8 body; the content type falls back to JSON
                // when none is given.
                HttpHassTool.Write(request, Encoding.UTF8.GetBytes(data ?? ""));
            }
            return HttpHassTool.Read(request);
        }

        public static string DoGet(string url, string token)
        {
            return HttpRequest(url, "", "GET", token, "");
        }

        /// <summary>
        /// 以表单 POST 参数，token 放在 Authorization 头
        /// </summary>
        public static void PostFormAddAuthorization(string url, Dictionary<string, string> parameters, string token, out bool isSuccess, out string error, out string result)
        {
            // The outputs are reset first, so on failure result stays "" and error holds the
            // exception message. isSuccess only means that no exception was thrown, not that the
            // server accepted the call.
            isSuccess = false;
            error = "";
            result = "";
            try
            {
                // Keys and values are URL-encoded, so {"a":"x y","b":"1&2"} becomes
                // "a=x+y&b=1%262".
                string form = string.Join("&", parameters.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
                result = HttpRequest(url, form, "POST", token, "application/x-www-form-urlencoded");
                isSuccess = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }

        /// <summary>
        /// 客户端IP，经代理时取 X-Forwarded-For 的第一个
        /// </summary>
        public static string GetClinetIP()
        {
            // Relies on HttpContext.Current, so it works only on a thread that is serving a
            // request.
            HttpRequest request = HttpContext.Current.Request;
            string ip = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(ip)) return ip.Split(',')[0].Trim();
            return request.UserHostAddress;
        }
        #endregion

        #region 图片
        private static byte[] FromBase64Image(string base64)
        {
            // Accepts both bare base64 and data-URL text: everything up to and including "base64,"
            // (7 characters) is skipped before decoding.
            int i = base64.IndexOf("base64,");
            return Convert.FromBase64String(i >= 0 ? base64.Substring(i + 7) : base64);
        }

        /// <summary>
        /// 图片转 JPEG 字节(文件由托管代码写，路径写法与其他文件操作一致)
        /// </summary>
        private static byte[] ToJpeg(Image img)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 保存成功时的图片文件；可当作文件路径(string)或图片(Image/Bitmap)使用，失败时为 null
        /// </summary>
        public class SavedImage
        {
            /// <summary>
            /// Holds the decoded bytes as received, not the JPEG written to FilePath, so Image and
            /// Bitmap conversions rebuild the picture from the original data.
            /// </summary>
            private readonly byte[] data;
            public string FilePath { get; private set; }
            public SavedImage(string filePath, byte[] data) { FilePath = filePath; this.data = data; }
            public static implicit operator string(SavedImage s) { return s == null ? null : s.FilePath; }
            /// <summary>
            /// Each conversion creates a new image that the caller owns. The stream is left open
            /// because GDI+ needs it open for as long as the image lives.
            /// </summary>
            public static implicit operator Image(SavedImage s) { return s == null ? null : Image.FromStream(new MemoryStream(s.data)); }
            public static implicit operator Bitmap(SavedImage s) { return s == null ? null : new Bitmap(new MemoryStream(s.data)); }
        }

        /// <summary>
        /// Base64 图片保存为 JPEG 文件 filePath(目录 folder 不存在时创建)，失败返回 null
        /// </summary>
        public static SavedImage Base64StringToImage(string base64, string folder, string filePath)
        {
            try
            {
                byte[] data = FromBase64Image(base64);
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                // Decoding into a Bitmap validates the data as an image and lets it be re-encoded
                // as JPEG. Invalid data throws here, and the method returns null.
                using (Bitmap bmp = new Bitmap(new MemoryStream(data)))
                {
                    File.WriteAllBytes(filePath, ToJpeg(bmp));
                }
                return new SavedImage(filePath, data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Base64 图片原样写入 filePath(目录 folder 不存在时创建)
        /// </summary>
        public static bool Base64GenImagePath_Save(string base64, string folder, string filePath)
        {
            try
            {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                // The bytes are written unchanged, so the file keeps whatever format the sender
                // used, whatever extension filePath has.
                File.WriteAllBytes(filePath, FromBase64Image(base64));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 在识别照片左上角加上身份证号、姓名、识别时间和进出水印，存为站点 Watermark\{guid}.jpg，返回水印图片的 Base64，失败返回 ""
        /// </summary>
        public static string Base64GenImagePath_Watermark(string idCard, string name, string base64, string guid, string recogTime, string inout)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Watermark");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, guid + ".jpg");
                // inout "1" prints 出 and any other value prints 进; the four values go on separate
                // lines.
                string text = string.Format("{0}\n{1}\n{2}\n{3}", idCard, name, recogTime, inout == "1" ? "出" : "进");
                // The source is copied onto a fresh bitmap because Graphics.FromImage fails on
                // indexed-pixel images. The font is height/30 pixels with a floor of 8, so a
                // 480-pixel-high photo gets 16 px and a 120-pixel-high one gets 8 px.
                using (Bitmap src = new Bitmap(new MemoryStream(FromBase64Image(base64))))
                using (Bitmap bmp = new Bitmap(src.Width, src.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, src.Height / 30f), GraphicsUnit.Pixel))
                {
                    g.DrawImage(src, 0, 0, src.Width, src.Height);
                    g.DrawString(text, font, Brushes.Red, 5, 5);
                    byte[] jpeg = ToJpeg(bmp);
                    File.WriteAllBytes(file, jpeg);
                    return Convert.ToBase64String(jpeg);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 图片文件转 Base64，文件不存在或读取失败返回 ""
        /// </summary>
        public static string GetBase64FromImage(string imagefile)
        {
            try
            {
                // A missing file gives "" without throwing; read errors are also turned into "".
                return File.Exists(imagefile) ? Convert.ToBase64String(File.ReadAllBytes(imagefile)) : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 下载网络图片转 Base64，失败返回 ""
        /// </summary>
        public static string UrlToBase64(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return Convert.ToBase64String(client.DownloadData(url));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 下载网络图片保存到 filePath
        /// </summary>
        public static bool UrlToSaveImage(string url, string filePath, ref string error)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 是否为默认照片(DefalutPhoto，即“无”照片)：文件名含 default/defalut 或文件为空
        /// </summary>
        public static bool GetImageIsDefault(string imagefile)
        {
            // The name test runs first, so a matching name returns true without touching the disk.
            // Otherwise FileInfo.Length needs the file to exist.
            string name = Path.GetFileNameWithoutExtension(imagefile).ToLower();
            return name.Contains("default") || name.Contains("defalut") || new FileInfo(imagefile).Length == 0;
        }

        /// <summary>
        /// 删除文件夹下的全部文件和子文件夹
        /// </summary>
        public static void DeletePic(string folder)
        {
            if (!Directory.Exists(folder)) return;
            // Files go first, then each subfolder is removed recursively; the folder itself is
            // kept. A missing folder is not an error.
            foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
            foreach (string d in Directory.GetDirectories(folder)) Directory.Delete(d, true);
        }
        #endregion

        #region 加密
        private static string Hex(byte[] bytes, string format)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            // "x2" gives two lowercase hex digits per byte; for example, 0x0A becomes "0a".
            foreach (byte b in bytes) sb.Append(b.ToString(format));
            return sb.ToString();
        }

        /// <summary>UTF8 的 MD5，32位小写</summary>
        public static string GetMD5LowerCode(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(str)), "x2");
            }
        }

        /// <summary>UTF8 的 SHA256，64位小写</summary>
        public static string SHA256Encrypt(string str)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(str)), "x2");
            }
        }

        /// <summary>AES-ECB-PKCS7 加密(密钥长度16/24/32)，返回 Base64</summary>
        public static string AesEncrypt(string str, byte[] key)
        {
            // The key length picks AES-128, 192 or 256; any other length makes the Key setter
            // throw. ECB uses no IV, so equal plaintexts under one key give equal output.
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
                aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                byte[] input = Encoding.UTF8.GetBytes(str);
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(enc.TransformFinalBlock(input, 0, input.Length));
                }
            }
        }

        /// <summary>裕帆设备令牌/签名：UTF8 的 MD5，32位大写</summary>
        public static string YFEncode(string str)
        {
            // Same digest as GetMD5LowerCode, only in upper case.
            return GetMD5LowerCode(str).ToUpper();
        }

        /// <summary>
        /// 校验裕帆设备令牌：令牌应为 YFEncode(设备序列号)，不区分大小写
        /// </summary>
        public static bool ValidYFEncode(string token, string sn, ref string error)
        {
            if (string.IsNullOrEmpty(token))
            {
                error = "令牌为空";
                return false;
            }
            // A null sn is hashed as "", and the comparison ignores case, so upper- or lower-case
            // hex tokens both match.
            if (!string.Equals(token, YFEncode(sn ?? ""), StringComparison.OrdinalIgnoreCase))
            {
                error = "令牌与设备序列号不匹配";
                return false;
            }
            return true;
        }

        /// <summary>宇泛设备：序列号为16位十六进制(12位MAC加4位型号)，如 84E0F42C58111607</summary>
        public static bool IsYuFan(string sn)
        {
            // Uri.IsHexDigit accepts both letter cases, so "84e0f42c58111607" also passes; a
            // string of any other length fails.
            return sn != null && sn.Length == 16 && sn.All(Uri.IsHexDigit);
        }

        /// <summary>Base64 解码为 UTF8 字符串</summary>
        public static string FromBase64Str(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
        #endregion

        #region 时间
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>时间戳，bflag 为真时单位秒，否则毫秒</summary>
        public static long GetTimeStamp(DateTime dt, bool bflag = true)
        {
            // Kind Unspecified is treated as local by ToUniversalTime. Fractions are truncated:
            // 1970-01-01 00:00:10.9 UTC gives 10, or 10900 in milliseconds.
            TimeSpan ts = dt.ToUniversalTime() - Epoch;
            return bflag ? (long)ts.TotalSeconds : (long)ts.TotalMilliseconds;
        }

        /// <summary>时间戳转本地时间，13位及以上按毫秒，否则按秒</summary>
        public static DateTime GetTime(long timeStamp)
        {
            // Any value above 9999999999 is taken as milliseconds: 1700000000 is read as seconds,
            // 1700000000000 as milliseconds. The result is converted to local time.
            return timeStamp > 9999999999L ? Epoch.AddMilliseconds(timeStamp).ToLocalTime() : Epoch.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>秒级时间戳转本地时间</summary>
        public static DateTime TicksToDateBySeconds(long seconds)
        {
            // Unlike GetTime, this never switches to milliseconds, whatever the magnitude.
            return Epoch.AddSeconds(seconds).ToLocalTime();
        }
        #endregion

        #region 字符串
        /// <summary>
        /// 脱敏：保留前 startLen 位和后 endLen 位，中间每个字符换成 specialChar，如 ("张三丰",1,0,"x") 为 "张xx"
        /// </summary>
        public static string ReplaceWithSpecialChar(string value, int startLen, int endLen, string specialChar)
        {
            // Values no longer than startLen+endLen come back unchanged, so nothing is masked in
            // short input.
            if (string.IsNullOrEmpty(value) || value.Length <= startLen + endLen) return value;
            int len = value.Length - startLen - endLen;
            // Example: ("13812345678",3,4,"*") gives len 4 and returns "138" + "****" + "5678".
            return value.Substring(0, startLen) + string.Concat(Enumerable.Repeat(specialChar, len)) + value.Substring(startLen + len);
        }

        private static readonly Random random = new Random();
        /// <summary>由数字和字母组成的 length 位随机串</summary>
        public static string GenerateRandomNumber(int length)
        {
            const string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] buf = new char[length];
            // Random is not thread-safe, so the shared instance is locked while the characters are
            // drawn; each character is one of 62.
            lock (random)
            {
                for (int i = 0; i < length; i++) buf[i] = chars[random.Next(chars.Length)];
            }
            return new string(buf);
        }

        /// <summary>DataTable 转 JSON 数组，时间格式 yyyy-MM-dd HH:mm:ss</summary>
        public static string getJsonStr(DataTable dt)
        {
            // Newtonsoft writes a DataTable as an array of row objects keyed by column name.
            return JsonConvert.SerializeObject(dt, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" });
        }
        #endregion

        /// <summary>
        /// DataTable 转实体列表，列名与属性名不区分大小写对应，DBNull 跳过
        /// </summary>
        public class ModelConvertHelper<T> where T : new()
        {
            public static List<T> ConvertToModel(DataTable dt)
            {
                List<T> ts = new List<T>();
                // Properties with no writable setter or no matching column keep the value set by
                // T's constructor.
                PropertyInfo[] propertys = typeof(T).GetProperties();
                foreach (DataRow dr in dt.Rows)
                {
                    T t = new T();
                    foreach (PropertyInfo pi in propertys)
                    {
                        if (!pi.CanWrite || !dt.Columns.Contains(pi.Name)) continue;
                        object value = dr[pi.Name];
                        if (value == DBNull.Value) continue;
                        Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                        // Nullable types convert to their underlying type; for example, a long
                        // column value 5 for an int? property becomes int 5. A value that
                        // Convert.ChangeType cannot handle throws out of the method.
                        pi.SetValue(t, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type), null);
                    }
                    ts.Add(t);
                }
                return ts;
            }
        }
    }
}
