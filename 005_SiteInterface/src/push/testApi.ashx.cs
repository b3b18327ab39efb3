/*
 * Test endpoint: each request calls the device info, add white car and delete white car business
 * methods in that order, then replies with plain text.
 */
using System.Web;

namespace Site_Interface.push
{
	// <summary> 
	// 接口测试
	// </summary> 
	public class testApi : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			BLL.ElveDor.push_device.GetDeviceInfo();
			BLL.ElveDor.whiteCar.AddwhiteCar();
			BLL.ElveDor.whiteCar.DeletewhiteCar();
			context.Response.ContentType = "text/plain";
			context.Response.Write("Hello World");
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
