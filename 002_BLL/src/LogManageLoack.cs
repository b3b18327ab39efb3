/*
 * Exposes two process-wide static fields: a shared lock object and a Processing flag starting
 * false.
 */
using System;
using System.Data.SqlClient;
using Model;
using DBUtility;
using BLL;


namespace BLL
{
    public static class LogManageLoack
    {
        //创建一个对象锁
        public static object objLock = new Object();
        //判断日志线程是否正在操作
        public static bool Processing = false;
    }

}
