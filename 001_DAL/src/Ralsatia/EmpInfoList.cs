/*
 * Shares one static string-to-int dictionary across the whole process.
 */
using System.Collections.Generic;

namespace DAL.Ralsatia
{
    /// <summary>
    /// 人员缓存表
    /// </summary>
    public class EmpInfoList
    {
        public EmpInfoList()
        { }

        public static Dictionary<string, int> dicEmp = new Dictionary<string, int>();
    }
}
