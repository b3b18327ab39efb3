/*
 * Collects log entries in a shared static list and writes them out later, or writes a message
 * straight to a dated text file. The two-string and three-string WriteLog overloads only append a
 * LogMsg to listLog. WriteLog(R_startPath) then drains that list from its last entry to its first,
 * sending each entry either to BLL.AccessLog database logging or to a daily file under
 * R_startPath\Logs, chosen by the SiteAndAttendance setting and the entry's database name. The
 * other methods bypass the list and append to a file in the Logs folder of the application base
 * directory, each with its own file name suffix.
 */
using System.IO;
using System.Configuration;
using System;
using System.Collections.Generic;
using Model;
namespace BLL
{
    /// <summary>
    /// 统一 记录日志处理
    /// </summary>
    public  static class LogManage
    {
        /// <summary>
        /// Read once, when the class is first used. If the SiteAndAttendance key is absent,
        /// ToString on the null value throws and the type initializer fails, so no LogManage member
        /// can be used. The value "4" is the only one that lets entries without a database name go
        /// to a file instead of the database.
        /// </summary>
        private static string SiteAndAttendance = ConfigurationManager.AppSettings["SiteAndAttendance"].ToString();
        //定义锁对象
        public static object LockObject = new object();
        //定义一个执行状态,避免重复执行
        public static bool Processing = false;


        /// <summary>
        /// Shared buffer: the queuing overloads add to it, and WriteLog(R_startPath) removes from
        /// it.
        /// </summary>
        public static List<LogMsg> listLog = new List<LogMsg>();
        /// <summary>
        /// Queues an entry with an empty database name, so when SiteAndAttendance is "4" the drain
        /// writes it to the text file rather than the database.
        /// </summary>
        public static void WriteLog(string title, string strMsg)
        {
            try
            {
                listLog.Add(new LogMsg(title, strMsg));
            }
            catch (Exception)
            {
                // If Add throws, the buffer is replaced by a new empty list, which discards every
                // entry still queued.
                listLog = new List<LogMsg>();
            }
        }

        /// <summary>
        /// Queues an entry tagged with a database name. Any _dbName other than "" (null included)
        /// sends the entry to the database in the drain, whatever SiteAndAttendance is.
        /// </summary>
        public static void WriteLog(string title, string strMsg,string _dbName)
        {
            try
            {
                listLog.Add(new LogMsg(title, strMsg, _dbName));
            }
            catch (Exception)
            {
                listLog = new List<LogMsg>();
            }
        }

        /// <summary>
        /// Drains listLog, newest entry first. Each entry is removed after one attempt whether or
        /// not writing it succeeded, so no entry is retried. R_startPath is the folder under which
        /// the Logs directory is created for file output.
        /// </summary>
        public static void WriteLog(string R_startPath)
        {
            string title = "";
            string strMsg = "";
            string dbName = "";
            // Counts down so that removing entry i-1 leaves the indexes still to visit unchanged.
            // With three entries, i takes 3, 2, 1 and reads indexes 2, 1, 0.
            for (int i = listLog.Count; i - 1 >= 0; i--)
            {
                try
                {
                    //写文件
                    DateTime dt = DateTime.Now;
                    title = listLog[i - 1].Title;
                    strMsg = listLog[i - 1].Content;
                    dbName = listLog[i - 1].dbName;
                    // An entry goes to the file only when SiteAndAttendance is "4" and its
                    // database name is exactly "". For example, setting "3" with name "" still
                    // goes to the database.
                    if ((SiteAndAttendance != "4") || (dbName != ""))
                    {
                        // The title picks the database log type. UnHandle and Handle pass through
                        // under their own names; any other title, null included, is stored as SYS.
                        if (title == Model.AccessLog.AllLogType.UnHandle.ToString())
                        {
                            BLL.AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.UnHandle.ToString()
                                , string.Format("{0}",strMsg),dbName);
                        }
                        else if (title == Model.AccessLog.AllLogType.Handle.ToString())
                        {
                            BLL.AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.Handle.ToString()
                                , string.Format("{0}",strMsg), dbName);
                        }
                        else
                        {
                            BLL.AccessLog.Instance.AddModuleDoBySysServer(Model.AccessLog.AllLogType.SYS.ToString()
                                , string.Format("{0}", strMsg), dbName);
                        }
                    }
                    else
                    {
                        // There is one file per calendar day, named by the eight-digit date
                        // followed by _log.txt. Entries from the same day share a file, and the
                        // time of day appears only in each header.
                        string strFileName = dt.ToString("yyyyMMdd") + "_log.txt";
                        string logFile = R_startPath + "\\Logs\\" + strFileName;
                        if (!Directory.Exists(R_startPath + "\\Logs"))
                        {
                            Directory.CreateDirectory(R_startPath + "\\Logs");
                        }
                        if (!File.Exists(logFile))
                        {
                            // File.Create returns an open stream. Disposing it at once releases
                            // the handle so that AppendText below can open the same file.
                            File.Create(logFile).Dispose();
                        }
                        using (StreamWriter sw = File.AppendText(logFile))
                        {
                            sw.WriteLine("/*-----" + title + "  " + dt.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                            sw.WriteLine(strMsg);
                            sw.Close();
                        }
                    }
                }
                catch (Exception )
                {
                    // A failed entry only resets Processing. The finally block still removes it,
                    // and the loop goes on to the next lower index.
                    Processing = false;
                }
                finally
                {
                    try
                    {
                        // Removal is by the entry object, not by index. If the list has shrunk or
                        // been replaced so that index i-1 no longer exists, the indexer throws and
                        // the empty catch lets the loop continue.
                        if (listLog.Count > 0)
                        {
                            listLog.Remove(listLog[i - 1]);
                        }
                    }
                    catch(Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Writes at once, without the buffer, to the day's _log.txt in the application base
        /// directory, using the same name pattern as the drain. Every exception is swallowed, so a
        /// failed write leaves no trace.
        /// </summary>
        public static void WriteLog11(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same as WriteLog11, except that JL_log.txt follows the date directly with no separator.
        /// </summary>
        public static void WriteLog22(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "JL_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Same direct-write pattern, with SmCy_log.txt after the date.
        /// </summary>
        public static void WriteLogSmCy(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "SmCy_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Same direct-write pattern, with its own suffix after the date.
        /// </summary>
        public static void WriteLogMitenix(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "Mitenix_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same direct-write pattern, with its own suffix after the date.
        /// </summary>
        public static void WriteLogB4H(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "B4H_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same direct-write pattern, with its own suffix after the date.
        /// </summary>
        public static void WriteLogLST(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "LST_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception) { }
        }

        public static void WriteLogWS(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                // W and S are not DateTime format specifiers, so they are copied as literal text.
                // The name becomes the eight-digit date, then WS, then JL_log.txt, which keeps
                // this file apart from the WriteLog22 file.
                string strFileName = dt.ToString("yyyyMMddWS") + "JL_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same direct-write pattern; here an underscore separates the date from the suffix.
        /// </summary>
        public static void WriteLogKS(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "_KS_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same direct-write pattern, with an underscore before the suffix.
        /// </summary>
        public static void WriteLogBis(string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                string strFileName = dt.ToString("yyyyMMdd") + "_Bis_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }

        public static void WriteLogAddTitleName(string titleName,string title, string strMsg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
                // titleName is placed between underscores after the date; for example, Door gives
                // the date followed by _Door_log.txt. The name is not checked, so characters not
                // allowed in a file name make the write throw, and the catch swallows it.
                string strFileName = dt.ToString("yyyyMMdd") + "_"+titleName+"_log.txt";
                string logFile = R_startPath + "\\Logs\\" + strFileName;
                if (!Directory.Exists(R_startPath + "\\Logs"))
                {
                    Directory.CreateDirectory(R_startPath + "\\Logs");
                }
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Dispose();
                }
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("/*-----" + title + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------*/");
                    sw.WriteLine(strMsg);
                    sw.Close();
                }
            }
            catch (Exception e) { }
        }
    }

    /// <summary>
    /// One queued log entry. LogManage only reads and removes these entries; it never changes them.
    /// </summary>
    [Serializable]
    public class LogMsg
    {
        /// <summary>
        /// 日志标题
        /// </summary>
        private string _Title;
        /// <summary>
        /// 日志内容
        /// </summary>
        private string _Content;
        /// <summary>
        /// 单位库
        /// </summary>
        private string _dbName = "";

        /// <summary>
        /// Leaves _dbName at its empty-string initializer, which the drain treats as having no
        /// database name.
        /// </summary>
        public LogMsg(string _Title, string _Content)
        {
            this._Content = _Content;
            this._Title = _Title;
        }

        public LogMsg(string _Title, string _Content,string _dbName)
        {
            this._Content = _Content;
            this._Title = _Title;
            this._dbName = _dbName;
        }

        public string dbName
        {
            get
            {
                return _dbName;
            }
            set
            {
                _dbName = value;
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                _Title = value;
            }
        }

        public string Content
        {
            get
            {
                return _Content;
            }

            set
            {
                _Content = value;
            }
        }
    }
}
