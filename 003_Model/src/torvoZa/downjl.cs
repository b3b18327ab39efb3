/*
 * Models a paged download task for records. taskInfo_downjlByPage extends taskInfo_back with
 * filters and an index/length window, and macpersonPage tracks the run and holds that task in
 * stepObj1.
 */
namespace Model.torvoZa
{
    public class downjl
    {
        public downjl()
        {

        }
        public class taskInfo_downjlByPage:taskInfo_back
        {
            /// <summary>
            /// As in the other paging tasks, the body replaces the base call's empty strings and
            /// true with the arguments.
            /// </summary>
            public taskInfo_downjlByPage(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            /// <summary>
            /// personId, startTime and endTime are ints here, unlike the strings in the attendance
            /// paging task.
            /// </summary>
            public int personId { get; set; }
            public int startTime { get; set; }
            public int endTime { get; set; }
            public int order { get; set; }
            public int model { get; set; }
            public int length { get; set; }
            public int index { get; set; }
        }
        /// <summary>
        /// This type is nested in downjl, so it is distinct from macperson.macpersonPage despite
        /// the same name.
        /// </summary>
        public class macpersonPage
        {
            public string key { get; set; }
            public int comid { get; set; }
            public string stepMsg { get; set; }
            public int totalPage { get; set; }
            public int index { get; set; }
            public int length { get; set; }
            public taskInfo_downjlByPage stepObj1 { get; set; }
        }
    }
}
