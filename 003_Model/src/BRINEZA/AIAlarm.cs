using System;
using System.Collections.Generic;

namespace Model.BRINEZA
{
    /// <summary>
    /// One row of the AIAlarm table. DataID keeps a report from being stored twice.
    /// </summary>
    public class AIAlarm
    {
        public string DataID { get; set; }
        public int MachineID { get; set; }
        public int DeptID { get; set; }
        public DateTime CheckTime { get; set; }
        public string AlarmType { get; set; }
        public string AlarmPicture1 { get; set; }
        public string AlarmPicture2 { get; set; }
    }

    /// <summary>
    /// Heartbeat of an AI box (FaceReport.ashx), a short body with the box serial.
    /// </summary>
    public class BGAIheart
    {
        public string sn { get; set; }
    }

    /// <summary>
    /// Report of an AI box (FaceReport.ashx): behaviour alarms and face results.
    /// </summary>
    public class Root
    {
        public List<BehaviorResults> BehaviorResults { get; set; }
        public List<FaceResults> FaceResults { get; set; }
    }

    /// <summary>
    /// Timestamp is in seconds; AlarmType is the box's numeric alarm code.
    /// </summary>
    public class BehaviorResults
    {
        public string SerialNumber { get; set; }
        public int ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string IPCAddr { get; set; }
        public long Timestamp { get; set; }
        public int AlarmType { get; set; }
        public string DeviceName { get; set; }
        public AIImage BigImage { get; set; }
    }

    /// <summary>
    /// Same fields as a behaviour alarm, plus the face crop.
    /// </summary>
    public class FaceResults : BehaviorResults
    {
        public AIImage SmallImage { get; set; }
    }

    /// <summary>
    /// Image is the base64 picture.
    /// </summary>
    public class AIImage
    {
        public string Image { get; set; }
        public string ImageType { get; set; }
    }
}
