/*
 * Models a paged person lookup. taskInfo_personfindByPage adds personId and an index/length window
 * to the task header. macpersonPage tracks totalPage, index and length and stores that task in
 * stepObj1.
 */
namespace Model.torvoZa
{
    public class macperson
    {
        public macperson()
        {
             
        }
        public class taskInfo_personfindByPage:taskInfo_back
        {
            /// <summary>
            /// The arguments replace the empty strings and true passed to the base constructor.
            /// </summary>
            public taskInfo_personfindByPage(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }
            
            public string personId { get; set; }
            public int length { get; set; }
            public int index { get; set; }
        }
        public class macpersonPage
        {
            public string key { get; set; }
            public int comid { get; set; }
            public string stepMsg { get; set; }
            public int totalPage { get; set; }
            public int index { get; set; }
            public int length { get; set; }
            public taskInfo_personfindByPage stepObj1 { get; set; }
        }
    }
}
