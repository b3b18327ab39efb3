/*
 * Shapes a paged request for alarm history: Root carries offset and size plus a Query_condition
 * whose start and end times are plain strings, so no date format is checked here.
 */
using System;
using System.Collections.Generic;

namespace Model.C4H
{
    public class alarm_history
    {

       

       public class Ext
	    {
	    }
        /// <summary>
	    /// 搜索的条件
	    /// </summary>	
	    public class Alarm_typeItem
	    {
		    /// <summary>
		    /// major_type names one alarm category and minor_type lists its subtypes as strings.
		    /// </summary>
		    public String major_type { get; set; }
		
		    public List<String> minor_type { get; set; }
	    }
        /// <summary>
        /// 查询条件
        /// </summary>
	    public class Query_condition
	    {
		    /// <summary>
		    /// 开始时间，格式类似2017-03-03
		    /// </summary>
            public String start_time { get; set; }
		    /// <summary>
		    /// 结束时间
		    /// </summary>
            public String end_time { get; set; }
	    }
        /// <summary>
        /// 请求实时数据状态值
        /// </summary>
	    public class Root
	    {
            public int offset { get; set; }

            public int size { get; set; }

		    /// <summary>
		    /// 搜索类型
		    /// </summary>
            public Query_condition query_condition { get; set; }
	    }
    }
}
