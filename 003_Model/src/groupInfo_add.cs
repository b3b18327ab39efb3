/*
 * Face group request and reply bodies: adding a group by groupName, deleting one with a
 * deleteAllFace flag, and listing groups, where Root wraps Data holding each group's face count
 * and faceMaxNum.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 请求数据参数
    /// </summary>
    public class groupInfo_add
    {
        public String groupName { get; set; }
    }

    public class groupInfo_delete
    {
        public int deleteAllFace { get; set; }
    }

    public class groupInfo_all
    {
		public class FaceGroupListItem
		{
            public String groupName { get; set; }

            public int groupFaces { get; set; }
		}
		
		public class Data
		{
            public List<FaceGroupListItem> faceGroupList { get; set; }

            public int faceMaxNum { get; set; }
		}
		
		public class Root
		{
            public   int code { get; set; }
            public  String message { get; set; }
            /// <summary>
            /// timestamp and time_cost are long, so values beyond the int range deserialize without
            /// overflow.
            /// </summary>
            public long timestamp { get; set; }
            public long time_cost { get; set; }
            public Data data { get; set; }
		}
    }
}
