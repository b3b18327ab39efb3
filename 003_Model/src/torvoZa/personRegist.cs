/*
 * Models a four-step person registration. personRegistStep holds one task object per step (person
 * record, pass time, permission and face) in stepObj1 through stepObj4. steup1 to steup4 are
 * per-step flags and stepNum is a counter. Every step type extends taskInfo_back, so each carries
 * its own taskNo, interfaceName and result. The types hold values only, so any ordering between
 * steps rests with the code that fills stepNum and the flags.
 */
namespace Model.torvoZa
{
    public class personRegist
    {
        public personRegist()
        {

        }
        public class personObj:taskInfo_back
        {
            /// <summary>
            /// The parameterless constructor leaves taskNo and interfaceName null, result false and
            /// person null.
            /// </summary>
            public personObj()
            {

            }
            /// <summary>
            /// The body overwrites the placeholders sent to the base, so the object ends with the
            /// given taskNo, interfaceName and result.
            /// </summary>
            public personObj(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            public personInfo person 
            {
                get;set;
            }
        }
        /// <summary>
        /// Each permission is an int flag, one per credential or combination, rather than a bool.
        /// </summary>
        public class personInfo
        {
            public string id { get; set; }
            public string name { get; set; }
            public string idcardNum { get; set; }
            public string iDNumber { get; set; }
            public int facePermission { get; set; }
            public int idCardPermission { get; set; }
            public int passwordPermission { get; set; }
            public int fingerPermission { get; set; }
            public int cardAndPasswordPermission { get; set; }
            public int faceAndCardPermission { get; set; }
            public int iDPermission { get; set; }
            public string tag { get; set; }
            public string phone { get; set; }
        }

        public class createPasstime:taskInfo_back
        {
            public createPasstime()
            {

            }
            public createPasstime(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            /// <summary>
            /// passtime holds a passtimeInfo, whose own passtime field is a string.
            /// </summary>
            public passtimeInfo passtime
            {
                get; set;
            }
        }
        public class passtimeInfo
        {
            public string passtime { get; set; }
            public string personId { get; set; }
        }

        public class permissionsCreate:taskInfo_back
        {
            public permissionsCreate()
            {

            }
            public permissionsCreate(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            /// <summary>
            /// time is kept as a string with no format enforced.
            /// </summary>
            public string time { get; set; }
            public string personId { get; set; }
        }

        public class face:taskInfo_back
        {
            public face()
            {

            }
            public face(string _taskNo, string _interfaceName, bool _result) : base("", "", true)
            {
                taskNo = _taskNo;
                interfaceName = _interfaceName;
                result = _result;
            }

            public string personId { get; set; }
            public string faceId { get; set; }
            /// <summary>
            /// A face can be given by url or by imgBase64. Both are plain strings and neither is
            /// required.
            /// </summary>
            public string url { get; set; }
            public string imgBase64 { get; set; }
            public bool isEasyWay { get; set; }
        }

        public class personRegistStep
        {
            public string key { get; set; }
            public int comid { get; set; }
            public string stepMsg { get; set; }
            /// <summary>
            /// stepNum is an int counter that the class does not tie to the four steup flags.
            /// </summary>
            public int stepNum { get; set; }
            public bool steup1 { get; set; }
            public bool steup2 { get; set; }
            public bool steup3 { get; set; }
            public bool steup4 { get; set; }
            public personObj stepObj1 { get; set; }
            public createPasstime stepObj2 { get; set; }
            public permissionsCreate stepObj3 { get; set; }
            public face stepObj4 { get; set; }
        }
    }
}
