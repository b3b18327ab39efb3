/*
 * Builds a sample in_park message and replies with an upper-case MD5 signature over a fixed JSON
 * text, followed by the sign the sample carries, so the two can be compared. Nothing is read from
 * the request.
 */
using System;
using System.Web;
using System.Web.SessionState;
using DBUtility;

namespace Site_Interface.GarbeNix
{
    /// <summary>
    /// Token 的摘要说明
    /// </summary>
    public class Token : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {

            Model.GarbeNix.in_park.Root dd = new Model.GarbeNix.in_park.Root();
            dd.data = new Model.GarbeNix.in_park.Data();
            dd.park_id = 31809;
            dd.service_name = "in_park";
            dd.sign = "242441AAC1911DB6E47A942A2B6477D5";
            dd.data.uid = "大门入口";
            dd.data.in_time = 1611731098;
            dd.data.car_number = "赣A12345";
            dd.data.c_type = "临时车";//001_001 003_001
            dd.data.in_channel_id = "大门入口";
            dd.data.order_id = "1902";
            dd.data.force_update = 1;//保留字段
            dd.data.empty_plot = 879;//剩余车位数
            dd.data.car_type = "";//保留字段
            dd.data.source = "ist";
            dd.data.pic_addr = "http://images.example/order-images/31809/in/1902.jpg?Expires=1611817499&OSSAccessKeyId=YOUR_ACCESS_KEY_ID&Signature=YOUR_SIGNATURE";

            string key = "YOUR_SIGN_KEY";

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(dd.data);

            // The signed text is this literal, since it replaces the serialized dd.data. The
            // signature depends on its exact characters and field order.
            json = "{\"uid\":\"大门入口\",\"in_time\":1611731098,\"car_number\":\"赣A12345\",\"c_type\":\"临时车\",\"in_channel_id\":\"大门入口\",\"order_id\":\"1902\",\"force_update\":1,\"empty_plot\":879,\"car_type\":\"\",\"source\":\"ist\",\"pic_addr\":\"http://images.example/order-images/31809/in/1902.jpg?Expires=1611817499&OSSAccessKeyId=YOUR_ACCESS_KEY_ID&Signature=YOUR_SIGNATURE\"}";

            string ALongs = GetSign(key, json);
            context.Response.ContentType = "text/plain";
            // Output is the computed sign, a run of dashes, then the sign set on the sample
            // message.
            context.Response.Write(ALongs + "-----------242441AAC1911DB6E47A942A2B6477D5");

        }
        /// <summary>
        /// Appends "key=" and the key directly after the JSON with no separator, hashes the result
        /// with MD5 as lower-case hex, and upper-cases it into 32 hex characters.
        /// </summary>
        string GetSign(string ukey, string jsonData)
        {
            string str = jsonData + "key=" + ukey;
            string AVasdf = DBUtility.Util.GetMD5LowerCode(str).ToUpper();
            return AVasdf;
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
