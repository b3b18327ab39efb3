using System;
using System.Collections.Generic;

namespace Model.MegVii
{
    /// <summary>
    /// Container for one alert upload. Root is the payload and Alert_eventsItem is an entry in its
    /// alert_events list.
    /// </summary>
    public class AIData
    {
        /// <summary>
        /// Both fields are matched as exact strings such as "rect" or "blacklist", so letter case
        /// must agree.
        /// </summary>
        public class Alert_eventsItem
        {
            //分析的区域类型： rect -区域内分析 line -禁止区域分析
            public string area_type { get; set; }
            //预警的类型 blacklist -黑名单 whitelist -白名单 List_Camera -盲区告警 List_Distance -距离告警需要配置alertor_type对应的字段才有报警返回
            public string alertor_type { get; set; }
        }
        public class Alert_face
        {
            public string faceToken { get; set; }
            public string ImageID { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// stream_id and algType are Int32 while the frame and time counters are Int64.
        /// alert_events is null when the upload omits it.
        /// </summary>
        public class Root
        {
            //预警相关信息
            public List<Alert_eventsItem> alert_events { get; set; }
            //jpeg格式的图片数据
            public string photo { get; set; }
            //av格式的图片数据
            public string photo_crop { get; set; }
            //设备序列号
            public string device_id { get; set; }
            //通道id
            public Int32 stream_id { get; set; }
            //通道名称 从设备返回来的固定传moo
            public string stream_name { get; set; }
            //设备端上报的帧数下标
            public Int64 frame_id { get; set; }
            //从demux解析之后的帧的解码时间戳
            public Int64 dts { get; set; }
            //从demux解析之后的帧的显示时间戳
            public Int64 pts { get; set; }
            public Int64 recv_ts { get; set; }
            //算法任务类型 2:face_recognition 数据管理 3:face_track 轨迹
            public Int32 algType { get; set; }
        }
    }
}
