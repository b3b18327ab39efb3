/*
 * Uses the first load of this page to start the WebSocket service on a background thread. It also
 * starts a 12-second timer that checks whether the service still answers. After four failed checks
 * in one tick, it clears the shared busy flag and starts listening again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.WebSockets;
using System.Threading;
using System.Timers;

namespace Site_Interface.Ralsatia
{
    public partial class Test : System.Web.UI.Page
    {
        private static int started;
        private static System.Timers.Timer timer;

        /// <summary>
        /// The first load of the page starts the listener thread and the timer; later loads reuse
        /// them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // CompareExchange stores 1 only while started is 0 and returns the old value. Only the
            // first caller sees 0 and goes on; every later load returns here.
            if (Interlocked.CompareExchange(ref started, 1, 0) != 0)
            {
                return;
            }
            //初始化socket，并开始接收消息
            System.Threading.Thread InitWebSocketThread = new Thread(new ThreadStart(StartListening));
            InitWebSocketThread.Start();

            //每隔12秒，检查websocket是否正常运行
            timer = new System.Timers.Timer(12000);
            timer.Elapsed += new ElapsedEventHandler(OnWsEvent);
            timer.Enabled = true;
           
        }

        private static void StartListening()
        {
            //多线程无锁检查
            if (!BLL.Ralsatia.MegViiLock.Processing)
            {
                lock (BLL.Ralsatia.MegViiLock.objLock)
                {
                    BLL.Ralsatia.MegViiLock.Processing = true;

                    try
                    {
                        BLL.Ralsatia.WSService.StartListening();
                    }
                    catch (Exception ex)
                    {
                        BLL.LogManage.WriteLog11("启动yzt websocket异常", "启动澎思websocket异常:" + ex.Message + ex.StackTrace);
                    }

                    // Reached whether StartListening returned or raised an exception that was
                    // logged.
                    BLL.Ralsatia.MegViiLock.Processing = false;
                }

            }

        }

        private static void OnWsEvent(Object source, ElapsedEventArgs e)
        {
            // Makes up to four checks (i = 0 to 3), with a 15-second sleep after each failure. A
            // failing tick takes over 60 seconds, longer than the 12-second interval, so Elapsed
            // events can overlap.
            for (int i = 0; i <= 3; i++)
            {
                bool result = BLL.Ralsatia.WSService.ClientListening();
                if (!result)
                {
                    Thread.Sleep(15000);
                    //多次自检都不成功，则说明socket已经挂了，重新启动
                    if (i == 3)
                    {
                        BLL.LogManage.WriteLogWS("启动yzt websocket失败后重新启动", "启动yzt websocket失败后重新启动");
                        //无锁重置状态
                        BLL.Ralsatia.MegViiLock.Processing = false;
                        //重新启动
                        StartListening();
                    }
                }
                else
                {
                    BLL.LogManage.WriteLogWS("ralsatia websocket正常运行", "ralsatia websocket正常运行");
                    break;
                }
            }

        }
    }
}
