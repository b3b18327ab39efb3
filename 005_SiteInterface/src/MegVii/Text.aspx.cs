/*
 * The page load starts a background thread that runs BLL.MegVii.WSService.StartListening and
 * returns without waiting for it. The shared MegViiLock flag and lock keep a second page load from
 * starting another listener while one is running.
 */
namespace Site_Interface.MegVii
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public partial class Text : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            System.Threading.Thread t = new System.Threading.Thread(StartListening);
            t.Start();
        }

        #region WebSocket服务端---直接和摄像机一对一连接

        /// <summary>
        /// 定时器轮询TCP客户端，收到注册包并添加到客户端数组bool isRegister
        /// </summary>
        static private void StartListening()
        {
            // Processing stays true for as long as StartListening runs, and it is cleared when
            // StartListening returns or throws, so later loads that see true skip the lock
            // entirely.
            if (BLL.MegVii.MegViiLock.Processing == false)
            {
                lock (BLL.MegVii.MegViiLock.objLock)//防止多线程重复进入
                {
                    BLL.MegVii.MegViiLock.Processing = true;
                    try
                    {
                        BLL.MegVii.WSService.StartListening();
                    }
                    catch (System.Exception ex)
                    {
                        BLL.LogManage.WriteLog11("启动澎思websocket异常", "启动澎思websocket异常:" + ex.Message + ex.StackTrace);
                    }

                    BLL.MegVii.MegViiLock.Processing = false;//全局锁标记为处理完成
                }
            }
        }

        #endregion
    }
}
