/*
 * Business-layer access to employee photos and cards. Two methods pass straight through to
 * DAL.RsEmpPhoto, while the overload of AddPhoto that takes a base64 image posts it to a remote
 * HTTP API instead.
 */
using System; using System.IO; using System.Text; using System.Net;
namespace BLL
{
	/// <summary>
	/// 员工照片 业务处理类
	/// </summary>
	public class RsEmpPhoto
	{
        DAL.RsEmpPhoto dal = new DAL.RsEmpPhoto();

        public int AddPhoto(Model.RsEmpPhoto model,string dbName)
        {
            return dal.AddPhoto(model, dbName);
        }
        public void AddPhoto(int EmpID, string base64, string eCode)
        {
            try
            {
                // Doubled braces are literal braces in string.Format. Example: EmpID 7 with base64
                // "QUJD" gives {"empid":"7","facebase64":"QUJD"}.
                string json = string.Format("{{\"empid\":\"{0}\",\"facebase64\":\"{1}\"}}", EmpID, base64);

                byte[] data = System.Text.Encoding.UTF8.GetBytes(json);

                string ret_str = string.Empty;
                // The apikey query value is the lower-case MD5 of a fixed string.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri
                    (string.Format("{0}/Api/EmpImageAdd.ashx?apikey={1}&ecode={2}", DBUtility.Util.BSUrl, DBUtility.Util.GetMD5LowerCode( "API_KEY_PLACEHOLDER"), eCode)));

                req.Method = "POST";
                req.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count and must be set before GetRequestStream.
                req.ContentLength = data.Length;

                Stream requestStream = req.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();

                // The response body is read but not returned. Any failure along the way ends in
                // the catch below, and this overload returns nothing in either case.
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                //返回结果网页（html）代码 
                string content = sr.ReadToEnd();


                sr.Close();
                response.Close();


            }
            catch (Exception)
            {
            }

        }

        public int AddCard(int EmpID, string card, string dbName)
        {
            return dal.AddCard(EmpID, card, dbName);
        }
    }
}
