/*
 * Person-record shapes for a face device. Root_Add and Root_Add11 are two variants of an add
 * request that share most fields, including group names and a list of indexed face entries.
 * Root_Add also has person_id and auth_mode, and Root_Add11 has phone_num and a feature_list of
 * the same entry type instead.
 */
using System.Collections.Generic;


namespace Model.MegVii
{
    public class persons
    {
        /// <summary>
        /// Each entry pairs an int idx with string data; face_list and feature_list both use this
        /// shape.
        /// </summary>
        public class Face_listItem
        {
            public int idx { get; set; }
            public string data { get; set; }
        }
        public class Root_Add11
        {
            public string recognition_type { get; set; }
            public string id { get; set; }
            public string phone_num { get; set; }
            public string pass { get; set; }
            /// <summary>
            /// is_admin and enabled are bools that default to false, so a person is sent as
            /// disabled unless enabled is set to true.
            /// </summary>
            public bool is_admin { get; set; }
            public bool enabled { get; set; }
            public string person_name { get; set; }
            public string password { get; set; }
            public string card_number { get; set; }
            public string person_code { get; set; }
            /// <summary>
            /// Visit times are strings, so their format is whatever the caller writes.
            /// </summary>
            public string visit_begin_time { get; set; }
            public string visit_end_time { get; set; }
            public List<string> group_list { get; set; }
            public List<Face_listItem> face_list { get; set; }
            public List<Face_listItem> feature_list { get; set; }
        }
        public class Root_Add
        {
            public string person_code { get; set; }
            public string visit_begin_time { get; set; }
            public string visit_end_time { get; set; }
            public string recognition_type { get; set; }
            public string person_name { get; set; }
            public string person_id { get; set; }
            public string id { get; set; }
            public string card_number { get; set; }
            public string pass { get; set; }
            public string password { get; set; }
            public bool is_admin { get; set; }
            public bool enabled { get; set; }
            public List<string> group_list { get; set; }
            public List<Face_listItem> face_list { get; set; }
            public int auth_mode { get; set; }
        }
    }
}
