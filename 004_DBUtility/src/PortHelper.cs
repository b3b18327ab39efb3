/*
 * Checks whether a TCP port has a listener and ends the processes that hold one. portInUse reads
 * the local listener table. KillApplion runs fuser, parses the process IDs it prints, and kills
 * each one except the current process. Problems are collected into msg rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace DBUtility
{
    /// <summary>
    /// 端口占用检查与释放
    /// </summary>
    public class PortHelper
    {
        /// <summary>
        /// TCP端口是否已被监听
        /// </summary>
        public bool portInUse(int port)
        {
            // Only listening sockets count, so a port used only by an established outgoing
            // connection reports false.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(p => p.Port == port);
        }

        /// <summary>
        /// 结束占用该TCP端口的进程(本进程除外)，出错信息放在 msg
        /// </summary>
        public void KillApplion(int port, out string msg)
        {
            msg = "";
            try
            {
                // fuser prints the PIDs on standard output and its labels on standard error, so
                // only standard output is parsed.
                ProcessStartInfo psi = new ProcessStartInfo("fuser", "-n tcp " + port) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                string pids;
                using (Process p = Process.Start(psi))
                {
                    pids = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }
                int self = Process.GetCurrentProcess().Id;
                // Tokens that do not parse as integers are skipped.
                foreach (string s in pids.Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int pid;
                    if (!int.TryParse(s, out pid)) continue;
                    // The current process is never killed; it is only noted in msg.
                    if (pid == self)
                    {
                        msg += string.Format("端口{0}被本进程占用;", port);
                        continue;
                    }
                    using (Process p = Process.GetProcessById(pid))
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as fuser being absent or a process exiting before Kill, ends
                // the loop. Its message is appended, and PIDs not yet reached are left running.
                msg += ex.Message;
            }
        }
    }
}
