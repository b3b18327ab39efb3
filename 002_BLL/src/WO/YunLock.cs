/*
 * Static lock objects and busy flags shared across threads, one class per job type. YunModelLock
 * also keeps the group order, the one-time push-URL flag and two per-database dictionaries keyed
 * by DBName.
 */
using System;
using System.Collections.Generic;

namespace BLL.WO
{
    public static class YunLock
    {
        public static Object objLock = new Object();
        /// <summary>
        /// Set to false by YunModelAction.Beta once its last item counts in.
        /// </summary>
        public static bool Processing = false;
    }

    public static class YunOpenDoorLock
    {
        public static Object objLock = new Object();
        /// <summary>
        /// Set to false by SetOpenTask and by YunModelOpenDoorAction.Beta when a run ends.
        /// </summary>
        public static bool Processing = false;
    }

    public static class YunModelLock
    {
        public static Object objLock = new Object();
        /// <summary>
        /// Set to false by SetTask after its wait returns or when there is nothing to queue.
        /// </summary>
        public static bool Processing = false;
        /// <summary>
        /// 设备查询任务队列，单线线程，次序为1-50,51-100.....依次执行
        /// </summary>
        public static int GroupOrder = 0;
        /// <summary>
        /// 是否设置云平台推送地址
        /// </summary>
        public static bool hasSetYFUrl = false;
        /// <summary>
        /// 数据库锁
        /// </summary>
        public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();

        /// <summary>
        /// 数据库视频服务配置锁
        /// </summary>
        public static Dictionary<string, bool> dbHSUploadParaLock = new Dictionary<string, bool>();

    }
}
