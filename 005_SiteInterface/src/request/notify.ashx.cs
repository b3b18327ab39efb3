/*
 * Receives a device notify post. It parses the body into Model.WelleTra.heartbeat, writes the raw
 * body to the debug log, and looks up the device cache entry by serial number. No further
 * processing follows the lookup. Exceptions are swallowed, and the reply is always an empty body
 * with cross-origin headers.
 */
using System;
using Model.WelleTra.DevBack;
using System.Text;
using System.IO;
using System.Web;

namespace Site_Interface.request
{
	public class notify : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			string responseText = "";
			string body = "";
			Model.WelleTra.heartbeat oSubmit = new Model.WelleTra.heartbeat();
			try
			{
				Stream stream = System.Web.HttpContext.Current.Request.InputStream;
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, (int)stream.Length);
				body = Encoding.UTF8.GetString(bytes);
				// A body that is empty or malformed makes oSubmit null or throws. Either way, the
				// empty catch leaves the reply unchanged.
				oSubmit = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.heartbeat>(body);
				if (Global.WriteDebugLog)
				{
					BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "notify:" + body);
				}
				Model.LTPCache cache = DAL.cache.GetCache(oSubmit.serialno);
			}
			catch (Exception )
			{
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
				context.Response.Clear();
				// Response.End runs inside finally, so it ends the request even when an exception
				// was caught.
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
