/*
 * Answers a device heartbeat. The body is parsed into Model.WelleTra.heartbeat, and the device's
 * cache entry gets its version and activity times updated. The handler then builds one reply:
 * offline records to settle first, otherwise the first pending device command, otherwise a plain
 * heartbeat answer. Exceptions are logged, and the finally block always writes responseText with
 * cross-origin headers.
 */
using System;
using System.Text;
using System.IO;
using System.Web;

namespace Site_Interface.request
{
	// <summary> 
	// 数脉心跳上报
	// </summary> 
	public class heartbeat : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{

			string responseText = "";
			string body = "";
			Model.WelleTra.heartbeat cloudDeviceInfo = new Model.WelleTra.heartbeat();
			try
			{
				Stream stream = System.Web.HttpContext.Current.Request.InputStream;
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, (int)stream.Length);
				body = Encoding.UTF8.GetString(bytes);
				cloudDeviceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.WelleTra.heartbeat>(body);
				if (Global.WriteDebugLog)
				{
					BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "heartbeat:" + body);
				}
				Model.LTPCache cache = DAL.cache.GetCache(cloudDeviceInfo.serialno);
				if (cache != null)
				{
					// The cache entry is changed in place, so the reported version is stored on
					// the shared cache object before the other updates run.
					cache.edition = cloudDeviceInfo.version;
					BLL.MacTime.AddMacTime(cache);
					BLL.KqJLDeal.AddDBTime(cache);
					// UpdateIp runs only in minutes 0 to 2 of an even hour. For example, 14:01
					// qualifies, while 15:01 and 14:03 do not. Each heartbeat inside that window
					// calls it again.
					if (DateTime.Now.Minute <= 2)
					{
						if ((DateTime.Now.Hour % 2) == 0)
						{
							BLL.MacTime.UpdateIp(cache, cloudDeviceInfo.personCount, cloudDeviceInfo.fireware, cloudDeviceInfo.ip);
						}
					}
					// If smCyFaceFeeRule is unset, only a log line is written and the reply stays
					// empty; records and commands are not processed.
					if (cache.smCyFaceFeeRule == null)
					{
						BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "heartbeat-responseText-人脸参数未设置: " + responseText);
					}
					#region 断网通过数脉记录补账logs
					else if (cloudDeviceInfo.records != null && cloudDeviceInfo.records.Count > 0)
					{
						// Records carried in the heartbeat are settled through onlineCard1, and
						// its result replaces the command chain as the reply.
						responseText = BLL.WelleTra.cyBill.onlineCard1(cloudDeviceInfo, cache);
					}
					#endregion 断网通过数脉记录补账logs
					else
					{
						// Each command query sets tag when it produced a reply. The chain stops at
						// the first call that sets tag, and that call's text is sent. The order is
						// parameters, upgrade, deletions, additions, then records.
						DAL.WelleTra.cyDevCmd cyDevCmd = new DAL.WelleTra.cyDevCmd(cache);
						bool tag = false;
						responseText = cyDevCmd.GetMacPara(cache.machine_sn, cache.devType, ref tag);//20201017  补加  对于时间的设置
						if (!tag)
						{//下载跟新Hash数据
							responseText = cyDevCmd.upgradedevs(cache.machine_sn, cache.devType, ref tag);//版本升级 2021-07-08
							if (!tag)
							{
								responseText = cyDevCmd.GetDeleteempsItem(cache.machine_sn, cache.devType, ref tag);
								if (!tag)
								{
									responseText = cyDevCmd.GetAddempsItem(cache.machine_sn, cache.devType, ref tag);
									if (!tag)
									{
										responseText = cyDevCmd.GetMacJL(cache.machine_sn, ref tag);
										// If GetMacJL also leaves tag false, its text is still
										// sent when it is non-empty and not "{}". Otherwise the
										// reply falls back to HetHeart.
										if (!tag && (responseText == "" || responseText == "{}"))
										{
											responseText = DAL.WelleTra.heartbeat.HetHeart(cloudDeviceInfo, cache);
										}
									}
								}
							}
						}
						else
						{
							// This branch runs when GetMacPara set tag, and it logs the parameter
							// reply that is about to be sent.
							BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "heartbeat-responseText-无人脸参数: " + responseText);
						}
					}
				}
				else
				{
					if (Global.WriteDebugLog)
					{
						BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "heartbeat-responseText:设备不存在");
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged, and responseText keeps whatever value it had when the
				// exception was thrown.
				BLL.LogManage.WriteLog11(Model.AccessLog.AllLogType.paramter.ToString(), "heartbeat-请求异常:" + ex.Message + ex.StackTrace);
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
