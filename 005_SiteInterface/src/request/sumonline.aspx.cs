/*
 * Web page that lists consumption record lines for one device. On first load it takes the device
 * serial number from the sn query value and reads the record list through the cache and
 * GetSumList. Each line is added to messageList as an li element, and a single hint item is added
 * when there are none. Lookup failures become a single message line instead of an error page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;
using Model.WelleTra.DevBack;
using DAL.WelleTra;

namespace Site_Interface.request
{
	public class sumonline : System.Web.UI.Page
	{
		/// <summary>
		/// The control that every list item is added to. It is bound by ID to the element in the
		/// page markup.
		/// </summary>
		protected HtmlGenericControl messageList;

		protected void Page_Load(object sender, EventArgs e)
		{
			// The list is built only on the first GET request, not on postbacks.
			if (!IsPostBack)
			{
				// The sn parameter is required; when it is missing, the ToString call throws. Only
				// the part before the first dot is used, so "ABC.01" gives "ABC".
				string[] tmps = Request.QueryString["sn"].ToString().Split('.');
				string sn = tmps[0];
				List<string> messages = GetMessagesFromApi(sn);
				// 绑定到UI
				BindMessagesToUI(messages);
			}
		}

		/// <summary>
		/// 从API获取消费记录列表
		/// </summary>
		private List<string> GetMessagesFromApi(string sn)
		{
			var messages = new List<string>();
			try
			{
				Model.LTPCache cache = DAL.cache.GetCache(sn);
				if ((cache != null) )
				{

					Model.WelleTra.DevBack.DevCallBack_Infoquery_xfkk record = null;
					// GetSumList fills record by reference, and only its msg lines are copied into
					// the list.
					BLL.WelleTra.Infoquery.GetSumList(cache, ref record);
					for (int i = 0; i < record.msg.Count; i++)
					{
						messages.Add(record.msg[i].line);
					}

				}
				else
				{
					messages.Add($"设备{sn}不存在");
				}
			}
			catch (Exception ex)
			{
				// 处理异常
				messages.Add($"数据获取失败：{ex.Message}");
			}
			return messages;
		}

		/// <summary>
		/// 将消息列表绑定到页面UI
		/// </summary>
		private void BindMessagesToUI(List<string> messages)
		{
			// An empty list produces a single hint item with the extra empty-hint class instead of
			// an empty list.
			if (messages == null || messages.Count == 0)
			{
				HtmlGenericControl emptyItem = new HtmlGenericControl("li");
				emptyItem.InnerText = "暂无消费记录";
				emptyItem.Attributes["class"] = "message-item empty-hint";
				messageList.Controls.Add(emptyItem);
				return;
			}
			foreach (var msg in messages)
			{
				HtmlGenericControl listItem = new HtmlGenericControl("li");
				// InnerText HTML-encodes the message, so record text is shown literally and not
				// parsed as markup.
				listItem.InnerText = msg;           
				listItem.Attributes["class"] = "message-item"; 
				messageList.Controls.Add(listItem);
			}
		}
    }
}
