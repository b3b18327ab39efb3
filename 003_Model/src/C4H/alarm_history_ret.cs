/*
 * Mirrors the JSON reply to an alarm history query. Root wraps a code, a message and Data, whose
 * list holds one ListItem per alarm record together with return_count and total_count. Each
 * ListItem nests the alarm types in Additional, detected faces with their recognition matches and
 * group memberships, full scene images and a Global_info header. Every image payload uses
 * Image_data, a format number plus a string value. RootBase has no data member, so a reply can be
 * read for its code and message alone.
 */
using System;
using System.Collections.Generic;

namespace Model.C4H
{
    public class alarm_history_ret
    {

       
	    public class Additional
	    {
		    public int alarm_id { get; set; }
		    public String alarm_major { get; set; }
		    public String alarm_minor { get; set; }
		    public String major_type { get; set; }
		    public String minor_type { get; set; }
	    }
        public class Image_data
	    {
		    public int image_data_format { get; set; }
		    public String value { get; set; }
	    }
        public class Link_infoItem
	    {
		    public int object_class { get; set; }
		    public String object_track_id { get; set; }
	    }
        public class Group_infoItem
	    {
		    public String group_id { get; set; }
		    public String group_name { get; set; }
	    }
        public class Recognition_infoItem
	    {
		    public String certificate_number { get; set; }
		    public int certificates_class { get; set; }
		    /// <summary>
		    /// face_score is a double while live_score is an int, so the two scores are not held in
		    /// the same numeric type.
		    /// </summary>
		    public double face_score { get; set; }
		    public List<Group_infoItem> group_info { get; set; }
		    public Image_data image_data { get; set; }
		    public int live_score { get; set; }
		    public String person_name { get; set; }
		    public String person_uuid { get; set; }
	    }
        public class FacesItem
	    {
		    public Image_data image_data { get; set; }
		    public List<Link_infoItem> link_info { get; set; }
		    public List<Recognition_infoItem> recognition_info { get; set; }
		    public String track_id { get; set; }
	    }
        public class Full_imagesItem
	    {
		    public Image_data image_data { get; set; }
	    }
        public class Global_info
	    {
		    public String data_uuid { get; set; }
		    public String message_type { get; set; }
            /// <summary>
            /// time_ms is held as text, so it must be parsed before it can be compared or used as a
            /// number.
            /// </summary>
            public String time_ms { get; set; }
		    public String version { get; set; }
	    }
        public class ListItem
	    {
		    public Additional additional { get; set; }
		    public List<FacesItem> faces { get; set; }
		    public List<Full_imagesItem> full_images { get; set; }
		    public Global_info global_info { get; set; }
	    }
        public class Data
	    {
		    public List<ListItem> list { get; set; }
		    public int return_count { get; set; }
		    public int total_count { get; set; }
	    }
        public class Root
	    {
		    public int code { get; set; }
		    public Data data { get; set; }
		    public String message { get; set; }
	    }
        /// <summary>
        /// 无data的基类
        /// </summary>
        public class RootBase
        {
            public int code { get; set; }

            public String message { get; set; }
        }
    }
}
