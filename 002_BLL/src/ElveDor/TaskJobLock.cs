/*
 * Process-wide lock object and busy flag for callers to share.
 */
using System;
namespace BLL.ElveDor
{
    public static class TaskJobLock
    {
        public static Object objLock = new Object();
        public static bool Processing = false;
    }
}
