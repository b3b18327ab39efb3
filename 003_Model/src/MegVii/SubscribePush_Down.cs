/*
 * Models a paged query result. Root names the query by query_id, carries a Paging of limit, offset
 * and total, and lists DataItem records. DownJLTask repeats limit, offset and total alongside a
 * JsonFormat string.
 */
using System.Collections.Generic;

namespace Model.MegVii
{
    public class SubscribePush_Down
    {
        public class Paging
        {
            /// <summary>
            /// Plain ints with no checks: nothing here keeps offset within total or limit above
            /// zero.
            /// </summary>
            public int limit { get; set; }
            public int offset { get; set; }
            public int total { get; set; }
        }

        public class Root
        {
            public string query_id { get; set; }
            public Paging paging { get; set; }
            public List<DataItem> data { get; set; }
        }
        public class DataItem
        {

            public string person_id { get; set; }
            public string person_code { get; set; }
            public string pass_mode { get; set; }
            public string verification_mode { get; set; }
            public string recognition_type { get; set; }
            public string server_verify { get; set; }
            /// <summary>
            /// Both scores are double, while modes, flags and timestamp are strings. A reader has
            /// to parse timestamp from text. temperature is decimal and health_code is an int.
            /// </summary>
            public double recognition_score { get; set; }
            public string liveness { get; set; }
            public double liveness_score { get; set; }
            public string person_name { get; set; }
            public string card_number { get; set; }
            public string id_number { get; set; }
            public string timestamp { get; set; }
            public string mask { get; set; }
            public string therm { get; set; }
            public decimal temperature { get; set; }
            public int health_code { get; set; }
            public string puid { get; set; }
            public string qr_code { get; set; }
        }

        public class DownJLTask
        {
            public string JsonFormat { get; set; }
            public int limit { get; set; }
            public int offset { get; set; }
            public int total { get; set; }
        }
    }
}
