/*
 * Holds a single sn string, with no other members.
 */
using Newtonsoft.Json.Linq;

namespace Model
{
    public class repsonsedata
    {
        public string sn { get; set; }
    }
}
