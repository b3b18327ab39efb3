/*
 * Plain data shapes. Gpio_dataItem nests reply types that share an error_num/error_str pair and
 * differ in payload: GPIO and RS485 lists, whitelist entries, or a fee result. DecLedJob pairs an
 * LED JSON string and a camera id with the time the object was created.
 */
using System;
using System.Collections.Generic;

namespace Model.ElveDorLocal
{
    public class Gpio_dataItem
    {
        public class Gpio_dataItem1
        {
            public string ionum { get; set; }
            public string action { get; set; }
        }

        public class rs485_data1
        {
            public string encodetype { get; set; }
            public string data { get; set; }
        }

        public class triger_data
        {
            public string action { get; set; }
        }

        public class whitelist_data1
        {
            public string Action { get; set; }
            public string PlateNumber { get; set; }
            public string Type { get; set; }
            public string Start { get; set; }
            public string End { get; set; }
        }

        /// <summary>
        /// gpio_data and rs485_data stay null unless assigned, so iterating them on an unfilled
        /// Root throws NullReferenceException.
        /// </summary>
        public class Root
        {
            public int error_num { get; set; }
            public string error_str { get; set; }
            public List<Gpio_dataItem1> gpio_data { get; set; }
            public List<rs485_data1> rs485_data { get; set; }
        }

        public class Root_emplist
        {
            public int error_num { get; set; }
            public string error_str { get; set; }
            public List<whitelist_data1> whitelist_data { get; set; }
        }

        /// <summary>
        /// fee is a decimal, but totalStrHour, JcDate and CcDate are strings, so comparing or
        /// subtracting the two dates needs parsing first.
        /// </summary>
        public class Root_feeCal
        {
            public int error_num { get; set; }
            public string error_str { get; set; }
            public decimal fee { get; set; }
            public string totalStrHour { get; set; }
            public string orderid { get; set; }
            public string JcDate { get; set; }
            public string CcDate { get; set; }
        }
    }

    public class DecLedJob
    {
        /// <summary>
        /// The only constructor, so every instance gets JobTime = DateTime.Now (local clock) when
        /// created. LedJson is the first argument and cam_id the second; JobTime can still be
        /// reassigned later.
        /// </summary>
        public DecLedJob(string LedJson, string cam_id)
        {
            this.cam_id = cam_id;
            this.LedJson = LedJson;
            this.JobTime = DateTime.Now;
        }

        public DateTime JobTime { get; set; }
        public string LedJson { get; set; }
        public string cam_id { get; set; }
    }
}
