/*
 * Holds a device status snapshot like heartbeat, but personCount is an int. It adds languageType
 * and timeZone fields and has no deviceName.
 */
namespace Model.torvoZa
{
    public class information
    {
        public string SDKVersion { get; set; }
        public string cpuTemperature { get; set; }
        public string cpuUsageRate { get; set; }
        public string deviceKey { get; set; }
        public string faceCount { get; set; }
        public string freeDiskSpace { get; set; }
        public string ip { get; set; }
        public string languageType { get; set; }
        public string memoryUsageRate { get; set; }
        public int personCount { get; set; }
        public string time { get; set; }
        public string timeZone { get; set; }
        public string version { get; set; }
    }
}
