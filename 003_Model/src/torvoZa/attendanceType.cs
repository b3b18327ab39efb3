/*
 * Holds attendance lookup data. attendanceType pairs an int model with a deviceKey, and
 * attendanceInfo carries one record as strings, with recType as its only integer.
 */
namespace Model.torvoZa
{
    /// <summary>
    /// Declared in Model.torvoZa even though the file sits under TALDETO; refer to it through that
    /// namespace.
    /// </summary>
    public class attendanceType
    {
        /// <summary>
        /// model is an int here but a string in attendanceInfo, so copying between them needs a
        /// conversion.
        /// </summary>
        public int model { get; set; }
        public string deviceKey { get; set; }
    }

    public class attendanceInfo
    {
        public string aliveType { get; set; }
        /// <summary>
        /// base64 and path are separate fields, so a record may carry its image inline, by path, or
        /// not at all.
        /// </summary>
        public string base64 { get; set; }
        public string data { get; set; }
        public string deviceKey { get; set; }
        public string idcardNum { get; set; }
        public string identifyType { get; set; }
        public string ip { get; set; }
        public string model { get; set; }
        public string passTimeType { get; set; }
        public string path { get; set; }
        public string permissionTimeType { get; set; }
        public string personId { get; set; }
        public string recModeType { get; set; }
        public int recType { get; set; }
        public string time { get; set; }
        public string type { get; set; }
        public string temperature { get; set; }
    }
}
