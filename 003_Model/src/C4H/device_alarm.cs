using System;
using System.Collections.Generic;

namespace Model.C4H
{
    /// <summary>
    /// Device alarm subscription messages. Root&lt;T&gt; is a single envelope of code, message and
    /// a typed data field, so one class serves replies carrying Data_device_alarm, Data_Alarm_type
    /// or any other data shape. Root_PutAlarm sends a list of alarm type names together with a
    /// handle.
    /// </summary>
    public class device_alarm
    {
        
       
        public class Data_device_alarm
        {
            /// <summary>
            /// 句柄，lua中有使用
            /// </summary>
            public int handle { get; set; }

            public String stream_id { get; set; }

        }

        public class Minor_typeItem
        {
            public String type { get; set; }
        }

        public class Alarm_type_listItem
        {
            public String major_type { get; set; }

            /// <summary>
            /// Here each minor type is an object with a type field, while Root_PutAlarm sends alarm
            /// types as bare strings.
            /// </summary>
            public List<Minor_typeItem> minor_type { get; set; }
        }

        public class Data_Alarm_type
        {
            public List<Alarm_type_listItem> alarm_type_list { get; set; }


            public int version { get; set; }
        }

        public class Root_PutAlarm
        {
            public List<String> alarm_type { get; set; }

            public int handle { get; set; }
        }


        /// <summary>
        /// 通用的根类
        /// </summary>
        public class Root<T>
        {
            public int code { get; set; }

            public T data { get; set; }

            public String message { get; set; }
        }

    }
}
