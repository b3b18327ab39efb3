/*
 * Holds a device heartbeat report and its reply. heartbeat stores every reading as a string,
 * counts and rates included. heartbeat_back carries a single result set through its only
 * constructor.
 */
namespace Model.torvoZa
{
    public class heartbeat_back
    {
        public heartbeat_back(bool _result)
        {
            result = _result;
        }
        public bool result { get; set; }
    }

    public  class heartbeat
    {
        public string SDKVersion { get; set; }
        public string cpuTemperature { get; set; }
        public string cpuUsageRate { get; set; }
        public string deviceKey { get; set; }
        public string deviceName { get; set; }
        public string faceCount { get; set; }
        public string freeDiskSpace { get; set; }
        public string ip { get; set; }
        public string memoryUsageRate { get; set; }
        public string personCount { get; set; }
        public string time { get; set; }
        public string version { get; set; }
    }
}
