/*
 * Sends HTTP requests to devices and returns the response body as text. Every public overload
 * builds its request through Create, which sets the method, a 10-second timeout and the optional
 * session cookie. It then writes a body through Write where there is one and reads the answer
 * through Read. Write and Read are internal so Util.HttpRequest can reuse them. Because Read
 * returns the body of HTTP error responses instead of throwing, callers must inspect the text to
 * detect a failed request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DBUtility
{
    /// <summary>
    /// 设备HTTP接口调用，会话号以 Cookie(session_id=…)随请求发送
    /// </summary>
    public static class HttpHassTool
    {
        public static string GetRequest(string url)
        {
            // Passing null means Create adds no Cookie header.
            return GetRequest(url, null);
        }

        public static string GetRequest(string url, string session_id)
        {
            HttpWebRequest request = Create(url, "GET", session_id);
            return Read(request);
        }

        public static string PostRequest(string url, string data, string method, bool isJson)
        {
            return PostRequest(url, data, method, null, isJson);
        }

        /// <summary>
        /// 以 method(POST/PUT)发送 data，isJson 为真时按 application/json 发送，否则按表单
        /// </summary>
        public static string PostRequest(string url, string data, string method, string session_id, bool isJson)
        {
            HttpWebRequest request = Create(url, method, session_id);
            // The data string is sent exactly as given. For the form content type the caller must
            // already have URL-encoded it.
            request.ContentType = isJson ? "application/json;charset=UTF-8" : "application/x-www-form-urlencoded";
            // Null data becomes an empty body with Content-Length 0.
            Write(request, Encoding.UTF8.GetBytes(data ?? ""));
            return Read(request);
        }

        /// <summary>
        /// 以 multipart/form-data 上传人员(id、json)和照片(fileData，为空时读 filePath)
        /// </summary>
        public static string PostRequest(string url, string id, string json, string filePath, byte[] fileData, string session_id)
        {
            // The boundary comes from the current tick count in hex, so it differs per call. It
            // must not occur inside id, json or the photo bytes.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest request = Create(url, "POST", session_id);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // fileData takes priority over filePath. With neither, the file part is left out and
            // only id and json are sent.
            if (fileData == null && !string.IsNullOrEmpty(filePath)) fileData = File.ReadAllBytes(filePath);
            using (MemoryStream ms = new MemoryStream())
            {
                // Each part opens with --boundary and CRLF, ends its headers with a blank line,
                // and ends its value with CRLF before the next delimiter.
                string head = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"id\"\r\n\r\n{1}\r\n--{0}\r\nContent-Disposition: form-data; name=\"json\"\r\n\r\n{2}\r\n", boundary, id, json);
                byte[] b = Encoding.UTF8.GetBytes(head);
                ms.Write(b, 0, b.Length);
                if (fileData != null)
                {
                    // The file name sent comes from filePath when one is given, and is photo.jpg
                    // when only bytes were passed. The part is always labelled image/jpeg.
                    b = Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: image/jpeg\r\n\r\n", boundary, Path.GetFileName(filePath ?? "photo.jpg")));
                    ms.Write(b, 0, b.Length);
                    ms.Write(fileData, 0, fileData.Length);
                    // CRLF ends the binary part so the closing delimiter starts on its own line.
                    ms.Write(new byte[] { 13, 10 }, 0, 2);
                }
                // The trailing -- after the boundary marks the end of the multipart body.
                b = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                ms.Write(b, 0, b.Length);
                Write(request, ms.ToArray());
            }
            return Read(request);
        }

        private static HttpWebRequest Create(string url, string method, string session_id)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Timeout is in milliseconds and applies to obtaining both the request stream and the
            // response.
            request.Timeout = 10000;
            if (!string.IsNullOrEmpty(session_id))
                request.Headers[HttpRequestHeader.Cookie] = "session_id=" + session_id;
            return request;
        }

        internal static void Write(HttpWebRequest request, byte[] body)
        {
            // ContentLength has to be set before GetRequestStream is called.
            request.ContentLength = body.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// 读应答正文；HTTP错误时返回错误应答的正文
        /// </summary>
        internal static string Read(HttpWebRequest request)
        {
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
