/*
 * Dispatches real-time device requests by their api field. The body is parsed once into
 * DevCallBack_InfoqueryType to read api and serialno, the device is resolved from the cache, and
 * the body is parsed again into DevCallBack_Infoquery for the matching branch. The branch's
 * business method produces responseText, which the finally block writes with cross-origin headers.
 * An unknown device or an unrecognised api value gets an empty reply. Exceptions are logged with
 * the text built so far.
 */
using System;
using Model.WelleTra.DevBack;
using System.Text;
using System.IO;
using System.Web;
using DAL.WelleTra;

namespace Site_Interface.request
{
	/// <summary> 
	/// 数脉平台推送设备的通知接口，设备发起请求
	/// </summary> 
	public class real : IHttpHandler
	{

		public void ProcessRequest(HttpContext context)
		{

			string responseText = "";
			string body = "";
			// This first parse only needs api and serialno. Each branch parses the full body again
			// into its own type.
			DevCallBack_InfoqueryType oSubmit = new DevCallBack_InfoqueryType();
			try
			{
				Stream stream = System.Web.HttpContext.Current.Request.InputStream;
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, (int)stream.Length);
				body = Encoding.UTF8.GetString(bytes);
				if (Global.WriteDebugLog)
				{
					BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.paramter.ToString(), "infoquery-body:" + body);
				}
				oSubmit = Newtonsoft.Json.JsonConvert.DeserializeObject<DevCallBack_InfoqueryType>(body);
				// Nothing is dispatched when the serial number is not in the cache, but the reply
				// log below still runs.
				Model.LTPCache cache = DAL.cache.GetCache(oSubmit.serialno);
				if (cache != null)
				{
					BLL.MacTime.AddMacTime(cache);
					// Activity times are refreshed for every request from a known device, whatever
					// its api value.
					BLL.KqJLDeal.AddDBTime(cache);
					// The api values are compared as exact, case-sensitive strings, so a value
					// that differs only in case falls through every branch.
					if (oSubmit.api == "infoquery")
					{
						if (Global.WriteDebugLog)
						{
							BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.paramter.ToString(), "infoquery:" + body);
						}
						// For this one serial number, the body is also written through
						// WriteLogAddTitleName, which takes the serial number as an argument.
						if (oSubmit.serialno == "410204309796")
						{
							BLL.LogManage.WriteLogAddTitleName(oSubmit.serialno, Model.AccessLog.AllLogType.paramter.ToString(), "infoquery:" + body);
						}
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						responseText = BLL.WelleTra.Infoquery.InfoqueryCal(devCallBack_Infoquery, cache);
					}
					else if (oSubmit.api == "posonline")
					{
						//Record  Posonline
						if (Global.WriteDebugLog)
						{
							BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.paramter.ToString(), "posonline:" + body);
						}
						if (oSubmit.serialno == "410205111566")
						{
							BLL.LogManage.WriteLogAddTitleName(oSubmit.serialno, Model.AccessLog.AllLogType.paramter.ToString(), "posonline:" + body);
						}
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						//工业称
						if (cache.devTypeUse == "20")
						{
							responseText = BLL.WelleTra.cyBill.AddCyWeigh(devCallBack_Infoquery, cache);
						}
						//消费
						else
						{
							responseText = BLL.WelleTra.Infoquery.PosonlineCal(devCallBack_Infoquery, cache);
						}
						// The posonline reply is logged even when Global.WriteDebugLog is off.
						BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "real-back-posonline:" + responseText);
					}
					else if (oSubmit.api == "correctonline")
					{
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
					}
					else if (oSubmit.api == "recordquery")
					{
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						//响应录像信息
						responseText = BLL.WelleTra.Infoquery.RecordqueryCal(devCallBack_Infoquery, cache);
					}
					else if (oSubmit.api == "rechargeonline")
					{
						//Rechargeonline
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						responseText = BLL.WelleTra.Infoquery.RechargeonlineCal(devCallBack_Infoquery, cache);
					}
					else if (oSubmit.api == "getmoneyonline")
					{
						//Getmoneyonline
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						responseText = BLL.WelleTra.Infoquery.GetmoneyonlineCal(devCallBack_Infoquery, cache);
					}
					else if (oSubmit.api == "sumonline")
					{
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						// SumonlineCal fills xfkk by reference. The filled value is not read again
						// in this handler.
						DevCallBack_Infoquery_xfkk xfkk = null;
						responseText = BLL.WelleTra.Infoquery.SumonlineCal(oSubmit.api, devCallBack_Infoquery, cache, ref xfkk);
					}
					else if (oSubmit.api == "sumonlinehtml")
					{
						Model.WelleTra.DevBack.DevCallBack_Infoquery devCallBack_Infoquery = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.DevBack.DevCallBack_Infoquery>(body);
						// The html variant passes the api name through just as sumonline does, but
						// uses SumonlineHtmlCal and has no by-reference output.
						responseText = BLL.WelleTra.Infoquery.SumonlineHtmlCal(oSubmit.api, devCallBack_Infoquery, cache);
					}
				}
				// The reply is logged when debugging is on, and always for this one serial number.
				if ((Global.WriteDebugLog) || oSubmit.serialno == "L33C2OE6W0")
				{
					BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "real-back:" + responseText);
				}
			}
			catch (Exception ex)
			{
				BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "real-back-异常:" + ex.Message + ex.StackTrace);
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
