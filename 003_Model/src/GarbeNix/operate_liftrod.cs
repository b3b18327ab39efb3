/*
 * Defines the message shape for one lift-rod operation. Root holds service_name, park_id and sign
 * next to a single Data payload. Data names the channel by name and id, the device, the lift rod
 * and the operate code.
 */
namespace Model.GarbeNix
{
    /// <summary>
    /// WCF服务 道闸操作
    /// </summary>
    public class operate_liftrod
    {
        /// <summary>
        /// The outer class has no members of its own. It only scopes Root and Data, so these names
        /// do not clash with the nested Root and Data in down_black, which share the Model.GarbeNix
        /// namespace.
        /// </summary>
        public class Root
        {
            /// <summary>
            /// 4110000004
            /// </summary>
            public string service_name { get; set; }
            public string park_id { get; set; }
            public string sign { get; set; }

            /// <summary>
            /// Data stays null until a caller assigns it, because nothing here creates the
            /// instance.
            /// </summary>
            public Data data { get; set; }
        }
        
        public class Data
        {
            /// <summary>
            /// 通道名称
            /// </summary>
            public string channel_name { get; set; }
            /// <summary>
            /// 通道id
            /// </summary>
            public int channel_id { get; set; }

            public string device_id { get; set; }
            /// <summary>
            /// 0：停止，1：上升，2：下降
            /// </summary>
            public int operate { get; set; }
            /// <summary>
            /// 道闸ID
            /// </summary>
            public string liftrod_id { get; set; }
        }
    }
}
