using System;
using System.Collections.Generic;

namespace Model.C4H
{
    public class Person
    {
       

        public class DataItem
        {
            public int data_size { get; set; }

            public String image_type { get; set; }

            public String img_name { get; set; }
        }

        public class Face_data
        {
            /// <summary>
            /// 数据体,根据不同数据体有相应的字段,字段内容传http url 或者 base64
            ///  一般情况，改为 HTTP URL，比配置传base64小太多了
            /// </summary>
            public List<DataItem> data { get; set; }

            /// <summary>
            /// 数据类型,取值范围:
            /// 6 : 人员照片
            /// </summary>
            public int data_type { get; set; }

            /// <summary>
            /// 是否储存图片,取值范围: 
            /// true : 是
            /// false : 否 
            /// 当该设备不支持人脸存储时，请求该字段需设置true
            /// </summary>
            public bool save_image { get; set; }
        }

        public class GroupsItem
        {
            public String group_id { get; set; }
        }

        /// <summary>
        /// type is a string although its codes are numbers, so it serializes quoted, e.g.
        /// "type":"2". visit_time_expire_delete is an int and is sent as 1 or 0.
        /// </summary>
        public class Person_info
        {
            /// <summary>
            /// 人员名称
            /// </summary>
            public String name { get; set; }

            /// <summary>
            /// 人员编号
            /// </summary>
            public String code { get; set; }

            /// <summary>
            /// 人员证件编号
            /// </summary>
            public String card_id { get; set; }

            /// <summary>
            /// 人脸库列表
            /// </summary>
            public List<String> face_groups { get; set; }

            /// <summary>
            /// 人员到访时间
            /// </summary>
            public String visit_time { get; set; }

            /// <summary>
            /// 是否到期删除人员（功能开启后到期删除人员，否则把人脸从人脸库中移除）1：开启,0-不开启
            /// </summary>
            public int visit_time_expire_delete { get; set; }

            /// <summary>
            /// 权限类型  0-普通权限、1-黑名单权限、2-访客权限
            /// </summary>
            public String type { get; set; }
        }

        public class Root
        {
            /// <summary>
            /// Unset members are null, and Newtonsoft writes them as null unless the serializer
            /// settings skip nulls. face_data may stay null when only person information is added.
            /// </summary>
            public String person_id { get; set; }

            /// <summary>
            /// 如果添加人脸ID(或名单人脸)，该项必填； 仅添加人员信息时可选
            /// </summary>
            public Face_data face_data { get; set; }

            public List<GroupsItem> groups { get; set; }

            public Person_info person_info { get; set; }
        }
    }
}
