// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using System.Text;

namespace Com.FirstSolver.Security
{
    public static class Utils
    {
        /// <summary>
        /// Bytes as upper-case hex, two digits per byte.
        /// </summary>
        public static string ToString(byte[] a)
        {
            StringBuilder sb = new StringBuilder(a.Length * 2);
            foreach (byte b in a) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
