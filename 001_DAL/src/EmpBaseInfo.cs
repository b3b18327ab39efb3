/*
 * Holds one employee's basic record as settable properties: database IDs, work and card numbers,
 * name, identity-card number, and three further strings, with no behaviour.
 */
using System.Data.SqlClient;
using DBUtility;

namespace DAL
{
    public class EmpBaseInfo
    {
        public int EmpID { get; set; }
        public int DeptID { get; set; }
        public string Gonghao { get; set; }//工号
        public string Kaoqinhao { get; set; }//卡号
        public string cardnumber { get; set; }//物理卡号

        public string Name { get; set; }//姓名
        public string Shenfenzheng { get; set; }//身份证

        public string matchRule { get; set; }
        public string violation { get; set; }

        public string UP_GuID_WO { get; set; }
    }
}
