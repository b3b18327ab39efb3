/*
 * Models paged attendance queries built on a common task header. taskInfo_back carries taskNo,
 * interfaceName and result. The paging task adds filters and an index/length window.
 * attendancePage tracks the run's totalPage, index and length and keeps the task in stepObj1.
 * attendanceRet starts with result 0 and success false until set.
 */
namespace Model.torvoZa
{
    public class attendanceRet
    {
        public attendanceRet()
        {
            result = 0;
            success = false;
        }
        public int result { get; set; }
        public bool success { get; set; }
    }

    public class attendance
    {
        public attendance()
        {

        }
        public class taskInfo_attendancefindByPage : taskInfo_back
        {
            /// <summary>
            /// The base call first writes empty strings and true, and the body then overwrites all
            /// three. The final values are therefore the arguments: passing ("T1", "find", false)
            /// leaves result false.
            /// </summary>
            public taskInfo_attendancefindByPage(string _taskNo, string _interfaceName,bool _result) : base("","",true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            public string personId { get; set; }
            public int order { get; set; }
            public int model { get; set; }
            /// <summary>
            /// startTime and endTime are strings here but ints in taskInfo_downjlByPage.
            /// </summary>
            public string startTime { get; set; }
            public string endTime { get; set; }
            public int length { get; set; }
            public int index { get; set; }
        }

        public class attendancePage
        {
            public string key { get; set; }
            public int comid { get; set; }
            public string stepMsg { get; set; }
            public int totalPage { get; set; }
            public int index { get; set; }
            public int length { get; set; }
            public taskInfo_attendancefindByPage stepObj1 { get; set; }
        }
    }

    public class taskInfo_back
    {
        /// <summary>
        /// The parameterless constructor leaves taskNo and interfaceName null and result false.
        /// </summary>
        public taskInfo_back()
        {

        }
        public taskInfo_back(string _taskNo, string _interfaceName, bool _result)
        {
            taskNo = _taskNo;
            interfaceName = _interfaceName;
            result = _result;
        }
        public string taskNo { get; set; }
        public string interfaceName { get; set; }
        public bool result { get; set; }
    }
}
