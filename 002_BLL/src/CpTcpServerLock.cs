/*
 * Static shared state with no logic of its own: a busy flag, a lock object and a string-to-string
 * map.
 */
using System.Collections.Generic;

namespace BLL
{
    public static class CpTcpServerLock
    {
        public static bool Processing = false;
        public static object objLock = new object();
        public static Dictionary<string, string> dicComid = new Dictionary<string, string>();
    }
}
