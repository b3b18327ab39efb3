/*
 * Item types for AcceptRoot's getdevsuser, getdevsinform, upgradedevs, opendoor, addPsUrl and
 * addPsPara lists. Each echoes comid and comtype with a string result and msg.
 */
namespace Model
{
    public class GetDevsUser
    {
        public string comid { get; set; }

        public string comtype { get; set; }

        public string result { get; set; }

        public string msg { get; set; }

        public string ic { get; set; }

        public string Idcard { get; set; }

        public string name { get; set; }

        public string user_id { get; set; }
        public string sn { get; set; }
        /// <summary>
        /// hasface is a string, not a bool, and face_template is text, so callers compare both as
        /// strings.
        /// </summary>
        public string hasface { get; set; }
        public string face_template { get; set; }


    }

    public class GetDevsInform
    {
        /// <summary>
        /// ver and ip start as "", while the other strings, count among them, stay null. count is
        /// text, so a numeric total must be parsed.
        /// </summary>
        public GetDevsInform()
        {
            ver = "";
            ip = "";
        }
        public string comid { get; set; }
        public string comtype { get; set; }
        public string result { get; set; }
        public string msg { get; set; }
        public string sn { get; set; }
        public string count { get; set; }
        public string ver { get; set; }
        public string appVersion { get; set; }

        public string ip { get; set; }

    }

    public class upgradedevs
    {
       /// <summary>
       /// upgradedevs and opendoors both start msg as "" and otherwise match the Accept* shape,
       /// with result left null until set.
       /// </summary>
       public upgradedevs()
        {
            msg = "";
        }
        public string comid { get; set; }

        public string comtype { get; set; }
      
        public string result { get; set; }

        public string msg { get; set; }
    }
    public class opendoors
    {
        public opendoors()
        {
            msg = "";
        }
        public string comid { get; set; }

        public string comtype { get; set; }
      
        public string result { get; set; }

        public string msg { get; set; }
    }
}
