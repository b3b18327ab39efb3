// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using System;

namespace Com.FirstSolver.Security
{
    public static class Base64
    {
        public static byte[] DecodeBase64(string s)
        {
            return Convert.FromBase64String(s);
        }
    }
}
