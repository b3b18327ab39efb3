/*
 * JSON shapes exchanged with a face lock device service. MachineKey pairs an encrypt value with an
 * oauthServiceId. MachineBack is one device message: device and function codes, a message id and
 * type, a creation time and a Centent body. Centent is a single flat class holding fields for many
 * kinds of message, such as device identity, signal, power, user keys, access periods, lock-outs
 * and records, so fields a message leaves out keep their defaults: 0 for an int and null for a
 * string.
 */
using System;

namespace Model.FaceLock
{
    public class MachineKey
    {
        public String encrypt { get; set; }

        public String oauthServiceId { get; set; }
    }
    public class MachineBack
    {
        public String deviceCode { get; set; }

        public String functionCode { get; set; }

        public int msgid { get; set; }

        public DateTime createTime { get; set; }

        public int msgType { get; set; }

        public Centent content { get; set; }
    }

    public class Centent
    {
        public int count { get; set; }

        public String device_id { get; set; }

        public String imei { get; set; }

        public String imsi { get; set; }

        public String iccid { get; set; }

        public String signal_power { get; set; }

        public String rsrq { get; set; }

        public String device_type { get; set; }

        public String harfware_version { get; set; }

        public String sorftware_version { get; set; }

        public int secret_key { get; set; }

        public int power { get; set; }

        public int secure_type { get; set; }

        /// <summary>
        /// time_stamp, start_date_time and end_date_time are ints while recordTime is a string, so
        /// times arrive in two different forms within one body.
        /// </summary>
        public int time_stamp { get; set; }

        public int onoff_state { get; set; }

        public int sync_type { get; set; }

        public int unlock_way { get; set; }

        public int userFlag { get; set; }

        public int user_level { get; set; }

        public int register_type { get; set; }

        public int user1Code { get; set; }

        public String keyinfo { get; set; }

        public int sync_status { get; set; }

        public int start_date_time { get; set; }

        public int end_date_time { get; set; }

        public int week_period { get; set; }

        public int period_start_hour { get; set; }

        public int period_start_minute { get; set; }

        public int period_duration_minute { get; set; }

        public int attempt_count { get; set; }

        public int delete_type { get; set; }

        public int key_stop_type { get; set; }

        public int key_stop_flag { get; set; }

        public int key_stop_status { get; set; }

        public int key_stop_time { get; set; }

        public int key_warning_status { get; set; }

        public int key_warning_time { get; set; }

        public int sum { get; set; }

        public int record_type { get; set; }

        public int user2Code { get; set; }

        public String recordTime { get; set; }

        public int infoLen { get; set; }

        public int attribute_channel { get; set; }

        public int attribute_value { get; set; }

        public int keyCount { get; set; }

        public String deviceCode { get; set; }

        /// <summary>
        /// deviceCode, timeStamp and msgid repeat names also found on MachineBack or as time_stamp
        /// here; they are separate values with no link to those.
        /// </summary>
        public int timeStamp { get; set; }

        public int msgid { get; set; }
    }
}
