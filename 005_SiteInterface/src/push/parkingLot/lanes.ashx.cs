/*
 * Receives a parking lane information update as a JSON POST body, logs it with its own prefix and
 * parses it into the same get_parkingLot.Data type that the parking lot info handler uses. Errors
 * are logged under masterException and swallowed. The finally block always sends cross-origin
 * headers and an empty body, then ends the response.
 */
using System;
using System.Text;
using System.IO;
using System.Web;

namespace Site_Interface.push.parkingLot
{
	/// <summary> 
	/// 车场通道信息更新上报
	/// </summary> 
	public class lanes : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{

			string responseText = "";

			try
			{
				Stream stream = System.Web.HttpContext.Current.Request.InputStream;
				// The byte count comes from the stream length, so the body is read in full in a
				// single Read call.
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, (int)stream.Length);
				string body = Encoding.UTF8.GetString(bytes);
				BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.param.ToString(), "push.parkingLot.lanes 车场通道信息上报" + body);

				Model.ElveDor.get_parkingLot.Data cloudDeviceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ElveDor.get_parkingLot.Data>(body);

			}
			catch (Exception ex)
			{
				BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.masterException.ToString(), ex.Message + ex.StackTrace);
			}
			finally
			{
				//防止出现跨域问题
				context.Response.Clear();
				context.Response.ClearHeaders();
				var origin = context.Request.Headers["Origin"];
				context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
				var origin2 = context.Request.Headers["Access-Control-Request-Headers"];
				context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(origin2) ? "*" : origin2);
				context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
				// This second Clear removes only buffered body output; the headers appended just
				// above are kept.
				context.Response.Clear();
				context.Response.Write(responseText); context.Response.End();
			}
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
