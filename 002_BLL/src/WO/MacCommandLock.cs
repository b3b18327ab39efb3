namespace BLL.WO
{
	/// <summary>
	/// Summary description for MacCommandLock
	/// </summary>
	public static class MacCommandLock
	{
		/// <summary>
		/// Static, so one lock and flag are shared across the application.
		/// </summary>
		public static object objLock = new object();
		public static bool Processing = false;
	}
}
