/*
 * Appends titled, timestamped entries to per-day text files in a Logs folder under the application
 * base directory, with one file per day for each suffix. Every failure is swallowed, so logging
 * never throws to its callers.
 */
using System;
using System.IO;

namespace DBUtility
{
    /// <summary>
    /// 日志写入站点目录下的 Logs 文件夹(与 BLL.LogManage 同一目录和文件名)
    /// </summary>
    public static class LogManage
    {
        public static void WriteLog11(string title, string strMsg)
        {
            Write("_log.txt", title, strMsg);
        }

        public static void WriteLogMitenix(string title, string strMsg)
        {
            Write("Mitenix_log.txt", title, strMsg);
        }

        private static void Write(string suffix, string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                // The name is yyyyMMdd followed by the suffix, so each day and each suffix get
                // their own file.
                string logFile = R_startPath + "\\Logs\\" + dt.ToString("yyyyMMdd") + suffix;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                // AppendText creates the file when it is missing. Each entry opens and closes the
                // file. If another writer holds it at that moment the open throws, and the catch
                // drops that entry.
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                }
            }
            catch (Exception) { }
        }
    }
}
