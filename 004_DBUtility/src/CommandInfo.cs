/*
 * Holds one statement and its parameters. ExecuteSqlTranWithIndentity runs these in list order.
 * Parameters may be null, and any null entries inside it are skipped.
 */
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// 事务中的一条命令
    /// </summary>
    public class CommandInfo
    {
        public string CommandText { get; set; }
        public SqlParameter[] Parameters { get; set; }
    }
}
