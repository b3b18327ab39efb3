using System.Web;

namespace BLL.WO
{
	/// <summary>
	/// Summary description for MacLock
	/// </summary>
	public static class MacLock
	{
		/// <summary>
		/// Static, so one lock and flag are shared across the application.
		/// </summary>
		public static object objLock = new object();
		public static bool Processing = false;
	}
}
