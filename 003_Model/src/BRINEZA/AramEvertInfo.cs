using System.Collections.Generic;

namespace Model.BRINEZA.AramEvertInfo
{
    /// <summary>
    /// Alarm an AI box pushes to HatDetection.ashx. TimeStamp is in seconds, AlarmType a name such
    /// as "SafetyHelmetAlarm".
    /// </summary>
    public class Root
    {
        public int SourceID { get; set; }
        public string SourceName { get; set; }
        public long TimeStamp { get; set; }
        public string AlarmType { get; set; }
        public long Seq { get; set; }
        public AlarmPicture AlarmPicture { get; set; }
    }

    public class AlarmPicture
    {
        public List<ImageInfo> ImageInfoList { get; set; }
    }

    /// <summary>
    /// Data is the base64 picture.
    /// </summary>
    public class ImageInfo
    {
        public string Data { get; set; }
    }
}
