/*
 * Starts the site's background work when the web application starts and rewrites extensionless
 * request URLs to their .ashx handlers. Static fields read appSettings once, when the type is
 * first initialised; Application_Start uses them to decide which System.Timers.Timer instances to
 * create, and each timer then fires its handler on a thread-pool thread. Most handlers share one
 * guard: a static Processing flag on a lock holder is checked, Monitor.Enter takes its objLock,
 * the flag stays set while the work runs and is cleared before Monitor.Exit in finally. A tick
 * that arrives while work is still running therefore returns at once instead of queuing behind it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using System.Collections.Generic;
using static Model.AccessLog;
using System.Threading;

namespace Site_Interface
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Holds the application base directory, set in Application_Start and later used as the
        /// root for log writing and for the Watermark folder.
        /// </summary>
        private static string R_startPath = "";

        //是否写debug日志
        public static bool WriteDebugLog = ConfigurationManager.AppSettings["WriteDebugLog"] != null && bool.Parse(ConfigurationManager.AppSettings["WriteDebugLog"]);

        /// <summary>
        /// Given in minutes and defaulting to 5; Application_Start turns it into the timer period,
        /// so the default gives 5 * 60 * 1000 = 300000 ms. A value that is not an integer makes
        /// int.Parse throw during type initialisation.
        /// </summary>
        public static int KqJLDealTime = ConfigurationManager.AppSettings["KqJLDealTime"] == null ? 5 : int.Parse(ConfigurationManager.AppSettings["KqJLDealTime"].ToString());
        /// <summary>
        /// Defaults to 5 when the key is absent, with the same int.Parse rule as KqJLDealTime.
        /// </summary>
        public static int MacTime = ConfigurationManager.AppSettings["MacTime"] == null ? 5 : int.Parse(ConfigurationManager.AppSettings["MacTime"].ToString());

        //上传图片地址

        public static string HRServerPhotoPath = ConfigurationManager.AppSettings["HRServerPhotoPath"];

        /// <summary>
        /// Each yf_ value becomes an empty string when its key is absent; Application_Start treats
        /// an empty AppKey, AppSecret or AppId as turning the whole WO section off.
        /// </summary>
        public static string yf_AppKey = ConfigurationManager.AppSettings["yf_AppKey"] == null ? "" : ConfigurationManager.AppSettings["yf_AppKey"].ToString();
        public static string yf_AppSecret = ConfigurationManager.AppSettings["yf_AppSecret"] == null ? "" : ConfigurationManager.AppSettings["yf_AppSecret"].ToString();
        public static string yf_AppId = ConfigurationManager.AppSettings["yf_AppId"] == null ? "" : ConfigurationManager.AppSettings["yf_AppId"].ToString();
        public static string yf_Url1 = ConfigurationManager.AppSettings["yf_Url1"] == null ? "" : ConfigurationManager.AppSettings["yf_Url1"].ToString();

        public static string yf_Url2 = ConfigurationManager.AppSettings["yf_Url2"] == null ? "" : ConfigurationManager.AppSettings["yf_Url2"].ToString();
        public static string yf_Url3 = ConfigurationManager.AppSettings["yf_Url3"] == null ? "" : ConfigurationManager.AppSettings["yf_Url3"].ToString();

        public static bool onlineOpenDoor = ConfigurationManager.AppSettings["onlineOpenDoor"] != null && bool.Parse(ConfigurationManager.AppSettings["onlineOpenDoor"].ToString());//WO判断是否在线远程开门标识
        public static int onlineOpenDoorSecond = ConfigurationManager.AppSettings["onlineOpenDoorSecond"] == null ? 10 : int.Parse(ConfigurationManager.AppSettings["onlineOpenDoorSecond"].ToString());//WO在线远程开门间隔秒数（1秒~N秒）
        /// <summary>
        /// This key has no null check, so it must be present and numeric or type initialisation
        /// throws; the values 1 and 2 pick the periodic push branch in Application_Start and the
        /// GetOpenDoor path in OnWOWOpenDoorEvent.
        /// </summary>
        public static int interType = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SiteAndAttendance"].ToString());//0场端 1 平台 2雄迈
        #region 车牌
        //记录上次进出时间
        public static Dictionary<string, DateTime> jlSpanTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// Defaults to false when the key is absent; when false, OnCPEvent does nothing at start-up
        /// or on its timer.
        /// </summary>
        public static bool isChepaiTcp = System.Configuration.ConfigurationManager.AppSettings["isChepaiTcp"] != null && bool.Parse(System.Configuration.ConfigurationManager.AppSettings["isChepaiTcp"]);
        /// <summary>
        /// OnCPEvent both opens the server and probes client listening on this port, which defaults
        /// to 9876.
        /// </summary>
        public static int ChepaiTcpPort = System.Configuration.ConfigurationManager.AppSettings["ChepaiTcpPort"] == null ? 9876 : int.Parse(System.Configuration.ConfigurationManager.AppSettings["ChepaiTcpPort"]);
        #endregion 车牌

        #region 澎思人脸追踪
        /// <summary>
        /// Unlike most flags here, a missing key turns this on: only an explicit false disables the
        /// StartListening websocket.
        /// </summary>
        public static bool OpenWSService = System.Configuration.ConfigurationManager.AppSettings["OpenWSService"] == null || bool.Parse(System.Configuration.ConfigurationManager.AppSettings["OpenWSService"].ToString());
        #endregion 澎思人脸追踪

        /// <summary>
        /// Defaults to false, so the StartKSListening websocket runs only when the key is
        /// explicitly true.
        /// </summary>
        public static bool OpenWSServiceMegii = System.Configuration.ConfigurationManager.AppSettings["OpenWSServiceMegii"] != null && bool.Parse(System.Configuration.ConfigurationManager.AppSettings["OpenWSServiceMegii"].ToString());

        //雨飞同步黑名单
        public static bool YFBlackOpen = System.Configuration.ConfigurationManager.AppSettings["YFBlackOpen"] == null || bool.Parse(System.Configuration.ConfigurationManager.AppSettings["YFBlackOpen"].ToString());

        #region 蜂控rest
        /// <summary>
        /// Domain, DeptId and BasicToken must all be non-blank for Application_Start to create the
        /// OnFaceLock timer; each is passed to TaskLock.SetTask on every tick.
        /// </summary>
        public static string Domain = System.Configuration.ConfigurationManager.AppSettings["Domain"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["Domain"].ToString();
        public static string DeptId = System.Configuration.ConfigurationManager.AppSettings["DeptId"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["DeptId"].ToString();
        public static string BasicToken = System.Configuration.ConfigurationManager.AppSettings["BasicToken"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["BasicToken"].ToString();
        #endregion 蜂控rest


        public static bool IsFace = System.Configuration.ConfigurationManager.AppSettings["IsFace"] != null && bool.Parse(System.Configuration.ConfigurationManager.AppSettings["IsFace"].ToString());

        public static string photo = ConfigurationManager.AppSettings["photo"]==null? "" : ConfigurationManager.AppSettings["photo"].ToString();//摄像头型号
        public static bool hd_Enable= ConfigurationManager.AppSettings["hd_Enable"] != null && bool.Parse(ConfigurationManager.AppSettings["hd_Enable"].ToString());//开门确认功能
        /// <summary>
        /// Static for the process, so PushUrl with yf_Url1 is sent on the first successful
        /// OnWOWGDEvent pass only, not again until the application restarts.
        /// </summary>
        private static bool hasSetYFUrl = false;
        /// <summary>
        /// Runs once per application start and only wires up work; each timer is created locally
        /// and enabled, and only OnCPEvent and OnWOWEvent are also called directly, so they run
        /// once before their first tick.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            #region 蜂控
            // IsFace alone is not enough; all three values must be non-blank, otherwise no
            // FaceLock timer is created.
            if (IsFace && !string.IsNullOrWhiteSpace(Domain) && !string.IsNullOrWhiteSpace(DeptId) && !string.IsNullOrWhiteSpace(BasicToken))
            {
                System.Timers.Timer tomFaceLock = new System.Timers.Timer(30 * 1000);//开启定时器，30秒
                tomFaceLock.Elapsed += new System.Timers.ElapsedEventHandler(OnFaceLock);
                tomFaceLock.Enabled = true;
            }

            #endregion 蜂控

            #region 任务作业
            if (DBUtility.Util.MitenixOpen)
            {
                // DBUtility.Util.MitenixJonTime is taken as seconds here, so a value of 30 gives a
                // 30000 ms period.
                System.Timers.Timer tomBSJob = new System.Timers.Timer(1000*DBUtility.Util.MitenixJonTime);//开启定时器
                tomBSJob.Elapsed += new System.Timers.ElapsedEventHandler(OnElveDorJob);
                tomBSJob.Enabled = true;
            }
            #endregion 任务作业


            // Set before the log timer below is created, so OnSysLogdEvent, which fires at the
            // earliest 60 s later, never sees the empty initial value.
            R_startPath = AppDomain.CurrentDomain.BaseDirectory;




            System.Timers.Timer tom = new System.Timers.Timer(60 * 1000);//开启定时器，1分钟执行一次
            tom.Elapsed += new System.Timers.ElapsedEventHandler(OnSysLogdEvent);
            tom.Enabled = true;

            // The OnCyWriteEvent timer exists only when SiteAndAttendance is "2" and
            // FaceCyRealWrite is off.
            if (!DBUtility.Util.FaceCyRealWrite && DBUtility.Util.SiteAndAttendance == "2")//开启定时器,
            {
                System.Timers.Timer tomCyWrite = new System.Timers.Timer(120 * 1000);
                tomCyWrite.Elapsed += new System.Timers.ElapsedEventHandler(OnCyWriteEvent);
                tomCyWrite.Enabled = true;
            }

            // OnFileDeleteEvent does its own time-of-day check, so this short 20 s period only
            // controls how often that check runs.
            System.Timers.Timer tomfileDelete = new System.Timers.Timer(20 * 1000);//开启定时器，20秒
            tomfileDelete.Elapsed += new System.Timers.ElapsedEventHandler(OnFileDeleteEvent);
            tomfileDelete.Enabled = true;

            System.Timers.Timer tomMacTime = new System.Timers.Timer(3 * 60 * 1000);//开启定时器
            tomMacTime.Elapsed += new System.Timers.ElapsedEventHandler(OnMacTimeEvent);
            tomMacTime.Enabled = true;

            // With the default KqJLDealTime of 5 this is 300000 ms; a configured 0 gives a zero
            // interval, which System.Timers.Timer rejects with an exception.
            System.Timers.Timer jlTimer = new System.Timers.Timer(KqJLDealTime * 60 * 1000);//开启定时器，默认5分钟执行一次
            jlTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnJLEvent);
            jlTimer.Enabled = true;

            #region 车牌 TCP

            System.Timers.Timer cpTimer = new System.Timers.Timer(3 * 60 * 1000);//开启定时器，3分钟执行一次(启动时执行一次)
            cpTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnCPEvent);
            cpTimer.Enabled = true;
            // Calling with a null source is how OnCPEvent tells start-up apart from a timer tick:
            // null opens the TCP server, while the tick's non-null source only probes and reopens
            // it.
            OnCPEvent(null, null);
            #endregion 车牌 TCP
            #region WO
            // All three yf_ credentials must be non-empty for any WO timer to start, including the
            // open-door timer below.
            if (!(yf_AppKey == "" || yf_AppSecret == "" || yf_AppId == ""))
            {
                // Both values 1 and 2 use the periodic push handler; only the period differs.
                if (interType == 1||interType==2)//平台模式
                {
                    // interType 2 keeps 30 s while interType 1 is raised to 90 s, for example 90 *
                    // 1000 = 90000 ms.
                    int wogdTime = 30;
                    if (interType == 1)
                    {
                        wogdTime = 90;
                    }
                    System.Timers.Timer woTimergd = new System.Timers.Timer(wogdTime * 1000);
                    woTimergd.Elapsed += new System.Timers.ElapsedEventHandler(OnWOWGDEvent);
                    woTimergd.Enabled = true;
                }
                else
                {
                    System.Timers.Timer woTimer = new System.Timers.Timer(50 * 1000);
                    woTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnWOWEvent);
                    woTimer.Enabled = true;
                    // Runs the cloud task once immediately so the first run does not wait the full
                    // 50 s period.
                    OnWOWEvent(null, null);
                }

                if (onlineOpenDoor)
                {
                    // onlineOpenDoorSecond defaults to 10, giving 10000 ms between open-door
                    // checks.
                    System.Timers.Timer woTimerOpenDoor = new System.Timers.Timer(onlineOpenDoorSecond * 1000);
                    woTimerOpenDoor.Elapsed += new System.Timers.ElapsedEventHandler(OnWOWOpenDoorEvent);
                    woTimerOpenDoor.Enabled = true;
                }
            }
            #endregion WO

            #region 启动澎思websocket

            if (OpenWSService)
            {
                // The listener is started on its own thread so that Application_Start does not
                // wait for the port check, its 5 s sleep or the listener start-up.
                ThreadStart thsStart = new ThreadStart(StartListening);
                Thread autoStartThs = new Thread(thsStart);
                autoStartThs.Start();

                // The watchdog timer is created even if the first start fails; it is what restarts
                // the listener later.
                System.Timers.Timer websocketeTimer = new System.Timers.Timer(2 * 60 * 1000);//开启定时器，2分钟执行一次
                websocketeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnWsEvent);
                websocketeTimer.Enabled = true;
            }

            #endregion 启动澎思websocket

            #region 启动MegVii
            // Same arrangement as the block above, but for the StartKSListening service and its
            // own watchdog.
            if(OpenWSServiceMegii)
            {
                ThreadStart thsStart = new ThreadStart(StartKSListening);
                Thread autoStartThs = new Thread(thsStart);
                autoStartThs.Start();

                System.Timers.Timer websocketeTimer = new System.Timers.Timer(2*60 * 1000);//开启定时器，2分钟执行一次
                websocketeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnWsKSEvent);
                websocketeTimer.Enabled = true;
            }
            #endregion 启动MegVii
        }
        #region 20221109 澎思人脸追踪mianfei 增加websocket服务
        /// <summary>
        /// Starts the StartListening websocket once, both from its start-up thread and from the
        /// OnWsEvent watchdog. If BLL.Alvotix.AlvotixLock.Processing is already set, it returns
        /// without waiting for the lock.
        /// </summary>
        static void StartListening()
        {
            if (OpenWSService)
            {
                if (!BLL.Alvotix.AlvotixLock.Processing)
                {
                    // 尝试获取锁
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(BLL.Alvotix.AlvotixLock.objLock, ref lockTaken);

                        //标记开始处理
                        BLL.Alvotix.AlvotixLock.Processing = true;
                        {
                            try
                            {
                                string str = "";
                                DBUtility.PortHelper p = new DBUtility.PortHelper();
                                // A process still holding the websocket port is killed first, so a
                                // listener left over from an earlier start does not block the new
                                // bind.
                                if (p.portInUse(BLL.Alvotix.WSService.port))
                                {
                                    p.KillApplion(BLL.Alvotix.WSService.port, out str);
                                    // Gives the killed process 5 s to release the port before
                                    // listening again; any message returned in str is logged after
                                    // that wait.
                                    System.Threading.Thread.Sleep(5000);
                                    if (!String.IsNullOrEmpty(str))
                                    {
                                        BLL.LogManage.WriteLogWS("启动澎思websocket 端口有误", str);
                                    }
                                }
                                BLL.Alvotix.WSService.StartListening();
                            }
                            catch (Exception e)
                            {
                                BLL.LogManage.WriteLogWS("启动澎思websocket异常", "启动澎思websocket异常:" + e.Message + e.StackTrace);
                            }
                        }
                        {//标记处理结束
                            // Cleared only after the start call returns, so while that call runs a
                            // watchdog restart is skipped at the Processing check.
                            BLL.Alvotix.AlvotixLock.Processing = false;
                        }

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            // 释放锁
                            Monitor.Exit(BLL.Alvotix.AlvotixLock.objLock);
                        }

                    }
                }
            }
        }
        //开启澎思websocket 失败时重启
        private static void OnWsEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Exceptions from probing or restarting are swallowed, so a failing tick never escapes
            // the timer thread and the next tick tries again.
            try
            {
                bool flag = false;

                if (OpenWSService)
                {
                    // i runs 0 to 3, which is four probes with a 5 s pause after each failure;
                    // only a failure on the fourth probe, about 20 s into the tick, triggers a
                    // restart.
                    for (int i = 0; i <= 3; i++) //重试4次
                    {
                        flag = BLL.Alvotix.WSService.ClientListening();
                        if (!flag)
                        {
                            System.Threading.Thread.Sleep(5000);
                            if (i == 3)//由于启动websocket  不需要重试，没有办法所以重启
                            {
                                BLL.LogManage.WriteLogWS("启动澎思websocket失败后重新启动", "启动澎思websocket失败后重新启动");
                                // The restart runs synchronously on this timer thread, so the port
                                // kill and its 5 s wait happen inside this tick.
                                StartListening();
                            }
                        }
                        else
                        {
                            BLL.LogManage.WriteLogWS("澎思websocket正常运行", "澎思websocket正常运行");

                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        //开启MegVii websocket时
        static void StartKSListening()
        {
            // Mirrors StartListening for the second websocket service, using
            // BLL.MegVii.MegViiLock, and writes a start-up entry to both logs before the port
            // check.
            if (OpenWSServiceMegii)
            {
                if (!BLL.MegVii.MegViiLock.Processing)
                {
                    // 尝试获取锁
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(BLL.MegVii.MegViiLock.objLock, ref lockTaken);
                        BLL.LogManage.WriteLog11("启动MegVii", "启动MegVii....");
                        BLL.LogManage.WriteLogKS("启动MegVii", "启动MegVii....");
                        //标记开始处理
                        BLL.MegVii.MegViiLock.Processing = true;
                        {
                            try
                            {
                                string str = "";
                                DBUtility.PortHelper p = new DBUtility.PortHelper();
                                if (p.portInUse(BLL.MegVii.WSService.port))
                                {
                                    p.KillApplion(BLL.MegVii.WSService.port, out str);
                                    System.Threading.Thread.Sleep(5000);
                                    if (!String.IsNullOrEmpty(str))
                                    {
                                        BLL.LogManage.WriteLogKS("启动MegVii websocket 端口有误", str);
                                    }
                                }
                                BLL.MegVii.WSService.StartListening();
                            }
                            catch (Exception e)
                            {
                                BLL.LogManage.WriteLogKS("启动MegVii websocket异常", "启动MegVii websocket异常:" + e.Message + e.StackTrace);
                            }
                        }


                        {//标记处理结束
                            BLL.MegVii.MegViiLock.Processing = false;
                        }

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            // 释放锁
                            Monitor.Exit(BLL.MegVii.MegViiLock.objLock);
                        }

                    }
                }
            }
        }
        //开启MegVii websocket 失败时重启
        private static void OnWsKSEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                bool flag = false;

                if (OpenWSServiceMegii)
                {
                    for (int i = 0; i <= 3; i++) //重试4次
                    {
                        flag = BLL.MegVii.WSService.ClientListening();
                        if (!flag)
                        {
                            System.Threading.Thread.Sleep(5000);
                            if (i == 3)//由于启动websocket  不需要重试，所以重启
                            {
                                BLL.LogManage.WriteLogKS("启动MegVii websocket失败后重新启动", "启动MegVii websocket失败后重新启动");
                                // The flag is cleared before restarting so that StartKSListening's
                                // Processing check passes even if an earlier start left it set.
                                BLL.MegVii.MegViiLock.Processing = false;
                                StartKSListening();
                            }
                        }
                        else
                        {
                            BLL.LogManage.WriteLogKS("MegVii websocket正常运行", "MegVii websocket正常运行");

                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion 20221109 澎思人脸追踪mianfei 增加websocket服务
        #region WO
        /// <summary>
        /// Builds a fresh WOBLL on every tick and runs two independently guarded stages in order:
        /// the first pushes device and staff changes, the second sends device commands. Each stage
        /// has its own lock, so a busy push stage does not stop the command stage from running on
        /// the same tick.
        /// </summary>
        private static void OnWOWGDEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Both stages read wo.token; an empty token makes both skip their work while still
            // taking and releasing their locks.
            BLL.WO.WOBLL wo = new BLL.WO.WOBLL(yf_AppKey, yf_AppSecret, yf_AppId, photo,interType.ToString());
           

                #region 更新任务 主要用于更新URL 设备的增删改  人员的增删改
              
                if (!BLL.WO.MacLock.Processing)
                {
                    // 尝试获取锁
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(BLL.WO.MacLock.objLock, ref lockTaken);

                        //标记开始处理
                        BLL.WO.MacLock.Processing = true;
                        {
                            try
                            {
                                DateTime dtimeNow = DateTime.Now;
                                // Devices are pushed before people, each as add, update, delete;
                                // an exception in one step skips the steps after it until the next
                                // tick.
                                if(wo.token!="")
                                {
                                    // 设备增加
                                    wo.PushDevicAdd();

                                    //设备更新
                                    wo.PushDevicUpdate();
                                    
                                    //设备删除
                                    wo.PushDevicDelete();

                                    //人员增加
                                    wo.PushEmpAdd();

                                    //人员更新
                                    wo.PushEmpUpdate();
                                
                                    //人员删除
                                    wo.PushEmpDelete();

                                    // Only yf_Url1 is pushed by this handler; hasSetYFUrl is set
                                    // only after PushUrl returns, so a throwing PushUrl is
                                    // attempted again next tick.
                                    if(!hasSetYFUrl)
                                    {
                                        wo.PushUrl(1, yf_Url1);
                                        hasSetYFUrl = true;
                                    }
                                }
                               
                                // Also cleared after the block and again before the lock is
                                // released, so an exception swallowed by the empty catch still
                                // leaves the flag clear.
                                BLL.WO.MacLock.Processing = false;
                            }
                            catch (Exception)
                            {

                            }

                        }
                        {//标记处理结束
                            BLL.WO.MacLock.Processing = false;
                        }

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            // 释放锁
                            Monitor.Exit(BLL.WO.MacLock.objLock);
                        }

                    }
                }
              
                #endregion 更新任务

                #region 发命令
               
                // The command stage runs on every tick regardless of whether the push stage above
                // ran or was skipped.
                if (!BLL.WO.MacCommandLock.Processing)
                {
                    // 尝试获取锁
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(BLL.WO.MacCommandLock.objLock, ref lockTaken);

                        //标记开始处理
                        BLL.WO.MacCommandLock.Processing = true;
                        {
                            try
                            {
                                if (wo.token != "")
                                {
                                    wo.SendMacCommand();
                                }                             

                                BLL.WO.MacCommandLock.Processing = false;
                            }
                            catch (Exception)
                            {

                            }

                        }
                        {//标记处理结束
                            BLL.WO.MacCommandLock.Processing = false;
                        }

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            // 释放锁
                            Monitor.Exit(BLL.WO.MacCommandLock.objLock);
                        }

                    }
                }
                #endregion 发命令
                       

        }
        //任务给设备
        private static void OnWOWEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO_1");
            // Builds a YunModel with all three yf_ URLs and hands it the token of a newly created
            // WOBLL; any exception, including one from getting the token, is logged and the next
            // 50 s tick tries again.
            try
            {
               
                
                    BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO_3");
                    BLL.WO.YunModel model = new BLL.WO.YunModel(yf_AppKey, yf_AppSecret, yf_AppId, photo,interType.ToString(), yf_Url1, yf_Url2, yf_Url3);
                    BLL.WO.WOBLL wo = new BLL.WO.WOBLL(yf_AppKey, yf_AppSecret, yf_AppId,photo, interType.ToString());
                    model.SetTask(wo.token);
                
            }
            catch (Exception ex)
            {
                BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO云模式异常:" + ex.Message);
            }
           
        }
        /// <summary>
        /// Acts only after timesLock exceeds 5. It resets acquiredLock and timesLock before calling
        /// Monitor.Exit on BLL.WO.YunLock.objLock.
        /// </summary>
        static void ClearLock()
        {
            if (timesLock > 5)//一分钟内重试5次解锁
            {
                try
                {
                    BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO_4");
                    acquiredLock = false;
                    timesLock = 0;


                    // Monitor.Exit throws SynchronizationLockException when the calling thread
                    // does not hold this lock; the catch below logs that case.
                    System.Threading.Monitor.Exit(BLL.WO.YunLock.objLock);
                   
                    BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO_5");

                }
                catch (Exception)
                {
                    BLL.LogManage.WriteLog(AllLogType.人脸识别WO_1.ToString(), "人脸识别WO_6");
                }
            }
        }
        /// <summary>
        /// Runs on the onlineOpenDoorSecond timer under YunOpenDoorLock, so a check that runs
        /// longer than one period makes the following ticks return at once.
        /// </summary>
        private static void OnWOWOpenDoorEvent(Object source, System.Timers.ElapsedEventArgs e)//远程开门功能
        {


            #region 判断是否在线 开门 发命令
            if (!BLL.WO.YunOpenDoorLock.Processing)
            {
                // 尝试获取锁
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(BLL.WO.YunOpenDoorLock.objLock, ref lockTaken);

                    //标记开始处理
                    BLL.WO.YunOpenDoorLock.Processing = true;
                    {
                        try
                        {
                            // In modes 1 and 2 WOBLL queries open-door requests directly; every
                            // other mode sends an open task through YunModel using a freshly
                            // obtained token.
                            if(interType==1||interType==2)
                            {
                                BLL.WO.WOBLL wo = new BLL.WO.WOBLL(yf_AppKey, yf_AppSecret, yf_AppId, photo, interType.ToString());
                                wo.GetOpenDoor();

                            }
                            else
                            {

                                BLL.WO.YunModel model = new BLL.WO.YunModel(yf_AppKey, yf_AppSecret, yf_AppId, photo, interType.ToString(), yf_Url1, yf_Url2, yf_Url3);
                                BLL.WO.WOBLL wo = new BLL.WO.WOBLL(yf_AppKey, yf_AppSecret, yf_AppId, photo, interType.ToString());
                                model.SetOpenTask(wo.token);
                            }

                            
                            BLL.WO.YunOpenDoorLock.Processing = false;
                        }
                        catch (Exception)
                        {
                            BLL.WO.YunOpenDoorLock.Processing = false;
                        }

                    }
                    {//标记处理结束
                        BLL.WO.YunOpenDoorLock.Processing = false;
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        // 释放锁
                        Monitor.Exit(BLL.WO.YunOpenDoorLock.objLock);
                    }

                }
            }
                
            #endregion 判断是否在线 开门 发命令
           
        }
        #endregion WO
        /// <summary>
        /// These two statics are read and reset in ClearLock, which runs its unlock only when
        /// timesLock is above 5.
        /// </summary>
        static bool acquiredLock = false;
        static int timesLock = 0;
        #region 蜂控

        /// <summary>
        /// Runs every 30 s with no Processing guard, so a TaskLock.SetTask call that takes longer
        /// than 30 s can overlap with the next tick's call.
        /// </summary>
        private static void OnFaceLock(Object source, System.Timers.ElapsedEventArgs e)
        {
            BLL.LogManage.WriteLog(AllLogType.人脸锁.ToString(), "人脸锁");
            try
            {
              
                    BLL.LogManage.WriteLog(AllLogType.人脸锁.ToString(), "人脸锁");
                    //处理任务
                    BLL.FaceLock.TaskLock task = new BLL.FaceLock.TaskLock();
                    // interType is passed as its string form, for example "1" for the platform
                    // mode.
                    task.SetTask(Domain, DeptId, BasicToken,interType.ToString());                
            }
            catch (Exception ex)
            {
                BLL.LogManage.WriteLog(AllLogType.人脸锁.ToString(), "人脸锁云模式异常:" + ex.Message);
            }
        }
        #endregion 蜂控
        #region 任务作业
        /// <summary>
        /// Guarded by TaskJobLock, so with a short MitenixJonTime a running job makes later ticks
        /// return rather than stack up.
        /// </summary>
        private static void OnElveDorJob(Object source, System.Timers.ElapsedEventArgs e)
        {

            #region 任务

            if (!BLL.ElveDor.TaskJobLock.Processing)
            {
                // 尝试获取锁
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(BLL.ElveDor.TaskJobLock.objLock, ref lockTaken);

                    //标记开始处理
                    BLL.ElveDor.TaskJobLock.Processing = true;
                    // Logged on every tick that acquires the lock, not only at the first start.
                    BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.启动服务.ToString(), "启动服务");
                    {
                        try
                        {
                            BLL.ElveDor.TaskJob task = new BLL.ElveDor.TaskJob();
                         
                            task.SetTask(1);

                        }
                        catch (Exception ex)
                        {
                            BLL.LogManage.WriteLog(Model.AccessLog.AllLogType.启动服务.ToString(), "启动服务异常:" + ex.Message);

                        }
                    }

                    {//标记处理结束
                        BLL.ElveDor.TaskJobLock.Processing = false;
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        // 释放锁
                        Monitor.Exit(BLL.ElveDor.TaskJobLock.objLock);
                    }

                }
            }
            #endregion 任务

        }
        #endregion 任务作业
        /// <summary>
        /// bolCyWrite gates when BLL.WelleTra.cyBill.DoTask may start, and intCyWrite counts the
        /// ticks skipped since the last start; both are shared by every OnCyWriteEvent tick.
        /// </summary>
        static bool bolCyWrite = true;
        static int intCyWrite = 0;
        /// <summary>
        /// Starts DoTask only when bolCyWrite is true and never sets it back to true when DoTask
        /// returns; the flag is reopened only after more than four skipped ticks. On the 120 s
        /// timer, a start on tick 1 is followed by ticks 2 to 6 raising intCyWrite to 5, tick 6
        /// reopens the gate and tick 7 starts again, so DoTask starts about every 720 s.
        /// </summary>
        private static void OnCyWriteEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (bolCyWrite)
                {
                    bolCyWrite = false;//当设备多时，会导致出现要等很久
                    intCyWrite = 0;
                    BLL.WelleTra.cyBill.DoTask();
                }
                else
                {
                    // An exception from DoTask also adds one in the catch, so a failed run counts
                    // as one skipped tick toward the reopen.
                    intCyWrite++;
                }
            }
            catch (Exception)
            {

                intCyWrite++;
            }
            finally
            {
                // More than four means the fifth skipped tick, at which point the counter is reset
                // and the next tick may start DoTask.
                if (intCyWrite > 4)//超过四次 就重启
                {
                    intCyWrite = 0;
                    bolCyWrite = true;
                }
            }
        }
        /// <summary>
        /// Clears the Watermark folder under the application base directory at two fixed minutes of
        /// the day; outside those minutes a tick does nothing.
        /// </summary>
        private static void OnFileDeleteEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            //删除水印文件夹里所有内容

            string startPath = "";

            try
            {
                DateTime dtimeNow = DateTime.Now;
                // The time is compared as an "HH:mm" string, so 23:00 and 05:01 each match for a
                // whole minute, and on a 20 s timer that minute usually holds three ticks, each of
                // which can run the delete.
                if (dtimeNow.ToString("HH:mm") == "23:00" || DateTime.Now.ToString("HH:mm") == "05:01")
                {

                    BLL.LogManage.WriteLog(AllLogType.删除图片0.ToString(), "开始删除水印图片文件夹");
                    // The Processing flag and lock only stop deletes from overlapping; they do not
                    // limit the delete to once per matching minute.
                    if (!DBUtility.Util.FileDeleteLock.Processing)
                    {
                        // 尝试获取锁
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(DBUtility.Util.FileDeleteLock.ObjLock, ref lockTaken);

                            //标记开始处理
                            DBUtility.Util.FileDeleteLock.Processing = true;
                            {
                                try
                                {
                                    // The folder name is joined to R_startPath with no separator
                                    // added.
                                    startPath = R_startPath + "Watermark";
                                    DBUtility.Util.DeletePic(startPath);

                                    DBUtility.Util.FileDeleteLock.Processing = false;
                                    BLL.LogManage.WriteLog(AllLogType.删除图片0.ToString(), "删除水印图片文件夹成功");
                                }
                                catch (Exception ex)
                                {
                                    DBUtility.Util.FileDeleteLock.Processing = false;
                                    BLL.LogManage.WriteLog(AllLogType.删除图片0.ToString(), "删除水印图片文件夹异常，异常信息如下：" + ex.Message);
                                }
                            }
                            {//标记处理结束
                                DBUtility.Util.FileDeleteLock.Processing = false;
                            }

                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                // 释放锁
                                Monitor.Exit(DBUtility.Util.FileDeleteLock.ObjLock);
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Each minute, runs two independently locked jobs in order: the staff roster write, then
        /// the log write under R_startPath. A failure in the first is logged and does not prevent
        /// the second.
        /// </summary>
        private static void OnSysLogdEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Captured once at the start of the tick, so the forced collection below uses the
            // tick's start time even if the roster write takes long.
            DateTime dtimeNow = DateTime.Now;

            #region 人员花名册

            if (!BLL.FKUserDetailLoack.Processing)
            {
                // 尝试获取锁
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(BLL.FKUserDetailLoack.objLock, ref lockTaken);

                    //标记开始处理
                    BLL.FKUserDetailLoack.Processing = true;
                    {
                        try
                        {
                           
                                BLL.FKUserDetail.WriteData();
                            
                        }
                        catch (Exception ex)
                        {
                            BLL.LogManage.WriteLogWS("人员花名册写入异常", "人员花名册写入异常:" + ex.Message + ex.StackTrace);
                        }

                    }
                    {//标记处理结束
                        BLL.FKUserDetailLoack.Processing = false;
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        // 释放锁
                        Monitor.Exit(BLL.FKUserDetailLoack.objLock);
                    }

                }
            }
            #endregion 人员花名册

            #region 日志

            if (!BLL.LogManageLoack.Processing)
            {

                // 尝试获取锁
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(BLL.LogManageLoack.objLock, ref lockTaken);

                    //标记开始处理
                    BLL.LogManageLoack.Processing = true;
                    {
                        try
                        {
                            BLL.LogManage.WriteLog(R_startPath);

                            // Hour 1 with minutes 0 to 3 is a four-minute window, so on the 60 s
                            // timer a forced GC.Collect runs on up to four ticks a night.
                            if (dtimeNow.Hour == 1 && dtimeNow.Minute <= 3)
                            {
                                GC.Collect();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    {//标记处理结束
                        BLL.LogManageLoack.Processing = false;
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        // 释放锁
                        Monitor.Exit(BLL.LogManageLoack.objLock);
                    }

                }
            }
            #endregion 日志

        }
        /// <summary>
        /// Marks that BLL.MacTime.UpdateConTime is running, so a tick arriving during a long update
        /// skips it.
        /// </summary>
        static bool timeMin = false;
        /// <summary>
        /// On the 3-minute timer, calls BLL.MacTime.UpdateConTime when no earlier tick is still
        /// inside it; the finally always clears timeMin, so the flag is set only while an update is
        /// in progress.
        /// </summary>
        private static void OnMacTimeEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            DateTime dtimeNow = DateTime.Now;
            // Set before the call so that an overlapping tick takes the else branch instead of
            // starting a second update.
            if (!timeMin)
            {//设备无任务 开始更新任务
                timeMin = true;
                try
                {
                    BLL.MacTime.UpdateConTime();
                    timeMin = false;
                }
                catch (Exception ex)
                {
                    BLL.LogManage.WriteLog11(AllLogType.删除图片0.ToString(), string.Format("【OnMacTimeEvent】设备时间更新异常，{0}", ex.Message));
                }
                finally
                {
                    timeMin = false;
                }
            }
            else if (DateTime.Now.Minute < 10)
            {
                // A tick that finds the flag set during the first ten minutes of the hour clears
                // it, so the next tick can start an update even while the earlier one is still
                // running.
                timeMin = false;
            }
            
             
        }
        private static void OnJLEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            DateTime dtimeNow = DateTime.Now;

            // Moves attendance records with BLL.KqJLDeal.DealKqJl under KqJLDealLoack; a run
            // longer than KqJLDealTime minutes makes the next tick return immediately.
            if (!BLL.KqJLDealLoack.Processing)
            {
                // 尝试获取锁
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(BLL.KqJLDealLoack.objLock, ref lockTaken);

                    //标记开始处理
                    BLL.KqJLDealLoack.Processing = true;
                    {
                        try
                        {

                            BLL.KqJLDeal.DealKqJl();
                        }
                        catch (Exception ex)
                        {
                            BLL.LogManage.WriteLog11(AllLogType.删除图片0.ToString(), string.Format("【OnJLEvent】考勤记录定时处理到正式表异常，{0}", ex.Message));
                        }
                    }
                    {//标记处理结束
                        BLL.KqJLDealLoack.Processing = false;
                    }

                }
                finally
                {
                    if (lockTaken)
                    {
                        // 释放锁
                        Monitor.Exit(BLL.KqJLDealLoack.objLock);
                    }

                }
            }

        }
        #region 车牌
        #region Tcp

        /// <summary>
        /// Called once directly from Application_Start with a null source and afterwards every 3
        /// minutes by its timer, and chooses between opening and probing the TCP server from that
        /// source. A new CpTcpServer object is created on each call.
        /// </summary>
        private static void OnCPEvent(Object source, System.Timers.ElapsedEventArgs e)//必须启动.Net4.0 否则无法进入
        {
            try
            {
                if (isChepaiTcp)
                {
                    BLL.CpTcpServer chepai = new BLL.CpTcpServer();

                    #region 开启监听TCP服务
                    // Only the direct start-up call opens the server; timer ticks never open it
                    // here unless the probe below fails.
                    if (source == null)//启动时开启服务
                    {
                        chepai.OpenServer(ChepaiTcpPort);
                    }
                    #endregion 开启监听TCP服务
                    #region 客户端监听
                    if (source != null)//客户端监听
                    {
                        // A false result means client listening could not be confirmed on
                        // ChepaiTcpPort, which leads to freeing the port and reopening the server.
                        bool bolls = chepai.StartClientListening(ChepaiTcpPort);
                        if (!bolls)
                        {
                            DBUtility.PortHelper p = new DBUtility.PortHelper();
                            string str = "";
                            // Whatever process holds the port is killed, followed by a 10 s wait
                            // and, when str is non-empty, a log entry.
                            if (p.portInUse(ChepaiTcpPort))
                            {
                                p.KillApplion(ChepaiTcpPort, out str);
                                System.Threading.Thread.Sleep(10000);
                                if (!String.IsNullOrEmpty(str))
                                {
                                    BLL.LogManage.WriteLog11("启动JS车牌 端口有误", str);
                                }
                            }
                            // This second 10 s wait happens whether or not a process was killed,
                            // so a failed probe delays the reopen by 10 to 20 s on the timer
                            // thread.
                            System.Threading.Thread.Sleep(10000);
                            chepai.OpenServer(ChepaiTcpPort);
                        }

                    }
                    #endregion 客户端监听
                }

            }
            catch (Exception ex)
            {
                BLL.LogManage.WriteLog11(AllLogType.佳顺车牌识别.ToString(), string.Format("【OnCPEvent】佳顺车牌识别Tcp服务异常，{0}", ex.Message));
            }


        }
        #endregion Tcp
        #endregion 车牌

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs for every request before handler selection and maps extensionless paths to .ashx
        /// handlers by rewriting the URL in place; the path is always passed to RewritePath,
        /// unchanged when no rule matches.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            string url = Request.RawUrl;
            // Request.Path excludes the query string, so a dot in a query value does not block the
            // rewrite, while any extension on the last path segment does.
            if (System.IO.Path.HasExtension(Request.Path)) return;//只改无扩展名的路径(如 /request/heartbeat?x=1)
            // The substring checks are case-sensitive and look at the whole raw URL, including its
            // query string. For example, /push/report?a=1 becomes /push/report.ashx?a=1.
            if (url.IndexOf(".ashx") < 0 && (url.IndexOf("/uploadfile") >= 0 || url.IndexOf("/callback") >= 0 || url.IndexOf("/Cxfk") >= 0 || url.IndexOf("/push") >= 0))
            {
                // ".ashx" is inserted just before the first '?' or appended when there is none, so
                // the query string is kept after the handler name.
                url = url.Insert(url.IndexOf('?') < 0 ? url.Length : url.IndexOf('?'), ".ashx");
            }
            else if (url.IndexOf(".ashx") < 0 && (url.IndexOf("/parking/") >= 0 || url.IndexOf("/api/") >= 0 || url.IndexOf("/callback/") >= 0 || url.IndexOf("/request/") >= 0 || url.IndexOf("/Cxfk") >= 0 || url.IndexOf("/push") >= 0))
            {
                // Reached in practice only for /parking/, /api/ and /request/ paths, since
                // /callback, /Cxfk and /push are already taken by the first branch;
                // /request/heartbeat?x=1 becomes /request/heartbeat.ashx?x=1.
                url = url.Insert(url.IndexOf('?') < 0 ? url.Length : url.IndexOf('?'), ".ashx");
                // A trailing slash would leave "/.ashx"; /api/list/?a=1 first becomes
                // /api/list/.ashx?a=1 and this replace turns it into /api/list.ashx?a=1.
                url = url.Replace("/.ashx", ".ashx");
            }
            Context.RewritePath(url);
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
    }
}
