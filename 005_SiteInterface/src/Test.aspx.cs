/*
 * Page that checks whether the interface can reach its database. It picks a COUNT query by the
 * configured mode, runs it, and stores the outcome text in Error.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Site_Interface
{
    /// <summary>
    /// 验证【接口】能否连接上数据库
    /// </summary>
    public partial class Test : System.Web.UI.Page
    {
        protected HtmlForm form1;
        /// <summary>
        /// Static, so the text is shared by every request and keeps the last outcome until the next
        /// load overwrites it.
        /// </summary>
        public static string Error = "接口测试地址验证有误";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var construc_Company = DAL.cache.GetSiteAndAttendance();
                string sql = "";
                // Modes 1 and 2 query EmpInfo, and modes 3 and 4 query Enterprise. Any other value
                // leaves sql empty and yields the configuration message.
                switch (construc_Company)
                {
                    case "1":
                        sql = "SELECT COUNT(*) FROM dbo.EmpInfo ";
                        break;
                    case "2":
                        sql = "SELECT COUNT(*) FROM dbo.EmpInfo ";
                        break;
                    case "3":
                        sql = "SELECT COUNT(*) FROM dbo.Enterprise ";
                        break;
                    case "4":
                        sql = "SELECT COUNT(*) FROM dbo.Enterprise ";
                        break;
                    default:
                        break;
                }
                if (sql == "") {
                    Error = "接口模式有误web.config配置文件SiteAndAttendance只能设置为1-工地模式 2-考勤系统模式 3-学校 4-云考勤";
                }

                else
                {
                    // Only success matters here: the returned count is ignored, and any exception
                    // becomes the error text below.
                    DBUtility.DbHelperSQL.ExecuteSql(sql);
                    Error = "接口数据库连接正常";
                }
            }
            catch (Exception eee)
            {
                Error = "接口测试连接异常，异常信息如下:" + eee.Message;
            }

        }
    }
}
