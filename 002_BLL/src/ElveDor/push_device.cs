/*
 * Reports this site's device information to the platform: GetDeviceInfo serializes the configured
 * parking id and token and posts them to MitenixUrl plus strDeviceInfo through
 * httpTools.GenHttpJson. The class also has its own HttpWebRequest-based GenHttpJson, which
 * returns the body or a JSON-shaped error string.
 */
using System;
using System.Text;
using DAL.ElveDor;
using Model.ElveDor;
using System.Net;
using System.IO;

namespace BLL.ElveDor
{
    public class push_device
    {
        public static void GetDeviceInfo()
        {
            Model.ElveDor.push_device _timePalce = new Model.ElveDor.push_device();
            _timePalce.parkingId = DBUtility.Util.MitenixParkID;
            _timePalce.token = DBUtility.Util.MitenixToken;

            string postData = Newtonsoft.Json.JsonConvert.SerializeObject(_timePalce);
            string postUrl = DBUtility.Util.MitenixUrl + push_device.strDeviceInfo;
            // The returned text is discarded.
            httpTools.GenHttpJson(postUrl, postData);
        }

        public static string GenHttpJson(string postUrl, string paramData)
        {
            string result = string.Empty;
            HttpWebResponse response = null;
            try
            {
                // This and SecurityProtocol below are process-wide ServicePointManager settings,
                // so each call sets them for every later request in the process.
                ServicePointManager.DefaultConnectionLimit = 50;
                byte[] data2 = System.Text.Encoding.UTF8.GetBytes(paramData);
                
                HttpWebRequest webClient = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(postUrl));

                webClient.Method = "POST";
                webClient.ContentType = "application/json";
                //下面代码是支持https支持
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                webClient.ContentLength = data2.Length;
                System.IO.Stream newStream = webClient.GetRequestStream();
                newStream.Write(data2, 0, data2.Length);
                newStream.Close();

                
                response = (HttpWebResponse)webClient.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                result = sr.ReadToEnd();
                sr.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                if (response != null)
                {
                    response.Close();
                }
                // The doubled braces print as single ones, giving {"code": "-1","data": "","msg" :
                // "<exception message>"} in place of a reply.
                result = string.Format("{{\"code\": \"-1\",\"data\": \"\",\"msg\" : \"{0}\"}}", ex.Message);
            }
            return result;
        }
        public static string strDeviceInfo = "/insideOpen/push/device/info";
    }
}
