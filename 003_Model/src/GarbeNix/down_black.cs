/*
 * Defines the message shape for a car-number operation. Root holds service_name, sign and park_id
 * next to one Data object, and Data holds car_number, operate_time and operate_type.
 */
namespace Model.GarbeNix
{
    public class down_black
    {
        public class Root
        {
            public string service_name { get; set; }
            public string sign { get; set; }

            public string park_id { get; set; }
            public Data data { get; set; }
        }
        
        public class Data
        {
            public string car_number { get; set; }
            /// <summary>
            /// operate_time is a 32-bit int, so any value placed in it must lie between
            /// -2,147,483,648 and 2,147,483,647.
            /// </summary>
            public int operate_time { get; set; }
            public int operate_type { get; set; }
        }
    }

}
