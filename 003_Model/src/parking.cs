using Model.parking;
namespace Model
{
    namespace parking
    {
        /// <summary>
        /// Every request class here carries service, which its doc comment says must equal the
        /// class name, and parkid.
        /// </summary>
        public class checkKey
        {
            /// <summary>
            /// 每次请求都必传 checkKey
            /// </summary>
            public string service { get; set; }
            public string parkid { get; set; }
            /// <summary>
            /// Sent on every checkKey request together with parkid.
            /// </summary>
            public string parkkey { get; set; }
        }

        /// <summary>
        /// time is plain text, so the receiver gets whatever format the caller wrote into it.
        /// </summary>
        public class heartbeat
        {
            /// <summary>
            /// 每次请求都必传 heartbeat
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// 停车场编码
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
             /// 当前时间
             /// </summary>
            public string time { get; set; }
        }

        /// <summary>
        /// in_time is 14 digits in yyyyMMddHHmmss form: four for the year, then two each for month,
        /// day, hour, minute and second.
        /// </summary>
        public class uploadcarin
        {
            /// <summary>
            /// 每次请求都必传 uploadcarin
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
                /// 订单号
                /// </summary>
            public string order_id { get; set; }
            /// <summary>
            /// 车牌
            /// </summary>
            public string car_number { get; set; }
            /// <summary>
            /// 入场时间  格式：yyyyMMddHHmmss
            /// </summary>
            public string in_time { get; set; }
            /// <summary>
                /// 【0-默认，1-月租，
		        /// 2-免费，3-储值，4-授权，5-记
		        /// 名】
                /// </summary>
            public int car_type { get; set; }
            /// <summary>
            /// 通行券类型  0-在线（云端）移动支付，1-月租卡，2-一卡通，3-计时卡，4-贵宾卡，9-其他，10-访客卡
            /// </summary>
            public int card_type { get; set; }
            /// <summary>
                /// 进场通道Id
                /// </summary>
                public int gateinid { get; set; }
            /// <summary>
                /// 进场通道 名称
                /// </summary>
            public string gateinname { get; set; }
            /// <summary>
                /// 操作员
                /// </summary>
            public string operatorin { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string remark { get; set; }
            /// <summary>
            /// 车牌颜色 0:黄底黑字；1:蓝底白字；2:黑底白字；3:白底红字；4:红底白字；5:白底黑字
            /// </summary>
            public int carcolor { get; set; }
        }

        /// <summary>
        /// Every money field is a string, so amounts go out exactly as written and no rounding
        /// happens in this model. payed 0 (not paid) and card_type 0 (online mobile payment) are
        /// also what an unset int reads as.
        /// </summary>
        public class uploadcarout
        {
            /// <summary>
            /// 每次请求都必传 uploadcarout
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// 停车场编码
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
                /// 订单号
                /// </summary>
            public string order_id { get; set; }
            /// <summary>
            /// 车牌
            /// </summary>
            public string car_number { get; set; }
            /// <summary>
            /// 进出时间  格式：yyyyMMddHHmmss
            /// </summary>
            public string in_time { get; set; }
            /// <summary>
            /// 出场时间  格式：yyyyMMddHHmmss
            /// </summary>
            public string out_time { get; set; }
            /// <summary>
                /// 【0-默认，1-月租，
		        /// 2-免费，3-储值，4-授权，5-记
		        /// 名】
                /// </summary>
            public int car_type { get; set; }
            /// <summary>
            /// 通行券类型  0-在线（云端）移动支付，1-月租卡，2-一卡通，3-计时卡，4-贵宾卡，9-其他，10-访客卡
            /// </summary>
            public int card_type { get; set; }
            /// <summary>
                /// 进场通道Id
                /// </summary>
                public int gateinid { get; set; }
            /// <summary>
                /// 进场通道 名称
                /// </summary>
            public string gateinname { get; set; }
            /// <summary>
            /// 出场通道Id
            /// </summary>
            public int gateoutid { get; set; }
            /// <summary>
            /// 出场通道 名称
            /// </summary>
            public string gateoutname { get; set; }
            /// <summary>
            /// 进场操作员
            /// </summary>
            public string operatorin { get; set; }
            /// <summary>
            /// 出场操作员
            /// </summary>
            public string operatorout { get; set; }
            /// <summary>
            /// 应缴金额
            /// </summary>
            public string paycharge { get; set; }
            /// <summary>
            /// 实缴金额
            /// </summary>
            public string realcharge { get; set; }
            /// <summary>
            /// 优惠金额
            /// </summary>
            public string breaks_amount { get; set; }
            /// <summary>
            /// 打折金额
            /// </summary>
            public string discount_amount { get; set; }
            /// <summary>
            /// 打折券编码
            /// </summary>
            public string discount_no { get; set; }
            /// <summary>
            /// 打折原因
            /// </summary>
            public string discount_reason { get; set; }
            /// <summary>
            /// 在线支付方式  1-宝利支付，2-微信支付，3-支付宝支付，4-建行龙支付
            /// </summary>
            public string pay_type { get; set; }
            /// <summary>
            /// 支付状态  0-未支付，1-已支付，2-已线上支付，3-无需支付
            /// </summary>
            public int payed { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string remark { get; set; }
            /// <summary>
            /// 车牌颜色 0:黄底黑字；1:蓝底白字；2:黑底白字；3:白底红字；4:红底白字；5:白底黑字
            /// </summary>
            public int carcolor { get; set; }
        }

        /// <summary>
        /// Nothing here derives spaceLeft from spacetotal and spaceused. With 200 total and 150
        /// used, the caller has to set 50 itself.
        /// </summary>
        public class parkingspace
        {
            /// <summary>
            /// 每次请求都必传 parkingspace
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
            /// 总车位
            /// </summary>
            public int spacetotal { get; set; }
            /// <summary>
            /// 已使用车位
            /// </summary>
            public int spaceused { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string remark { get; set; }

            /// <summary>
            /// Unlike time, spaceLeft has no doc saying it is optional.
            /// </summary>
            public int spaceLeft { get; set; }
            /// <summary>
            /// 当前时间 格式：yyyyMMddHHmmss 备：非必须，服务器会自动生成
            /// </summary>
            public string time { get; set; }
        }

        /// <summary>
        /// operate_type 0 adds, 1 changes and 2 deletes a car type. An unset value reads as 0,
        /// which means add.
        /// </summary>
        public class uploadcartype
        {
            /// <summary>
            /// 每次请求都必传 uploadcartype
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// 【0-新增，1-修改，2-删除】
            /// </summary>
            public int operate_type { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }

            /// <summary>
            /// 车辆类型描述
            /// </summary>
            public string car_typedesc { get; set; }
            /// <summary>
			/// 【0-默认，1-月租，
			///2-免费，3-储值，4-授权，5-记
			///名】
			/// </summary>
            public int car_type { get; set; }
        }

        /// <summary>
        /// The text property cannot be named card_typedesc, because C# forbids a member with its
        /// class's name. It is therefore sent under the key card_typedesc1.
        /// </summary>
        public class card_typedesc
        {
            /// <summary>
            /// 通行券类型
            /// </summary>
            public int card_type { get; set; }

            /// <summary>
            /// 通行券类型描述
            /// </summary>
            public string card_typedesc1 { get; set; }
            /// <summary>
            /// 每次请求都必传 card_typedesc
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// 【0-新增，1-修改，2-删除】
            /// </summary>
            public int operate_type { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }

        }

        /// <summary>
        /// Unlike uploadcarin, card_type here lists no 0 code, so an unset 0 is outside the
        /// documented set. startdate and validdate use the 14-digit yyyyMMddHHmmss form. cardmoney
        /// is a double while the fee fields in uploadcarout are strings.
        /// </summary>
        public class uploadwhitelist
        {
            /// <summary>
            /// 每次请求都必传 uploadwhitelist
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
                /// 白名单UUID或卡ID
                /// </summary>
            public string uuid { get; set; }
            /// <summary>
            /// 车牌
            /// </summary>
            public string car_number { get; set; }
            /// <summary>
			/// 【0-默认，1-月租，
			///2-免费，3-储值，4-授权，5-记
			///名】
			/// </summary>
            public int car_type { get; set; }
            /// <summary>
            ///通行券类型  1-月租卡，2-一卡通，3-计时卡，4-贵宾卡，9-其他，10-访客卡
            /// </summary>
            public int card_type { get; set; }
            /// <summary>
            ///有效期 格式：yyyyMMddHHmmss
            /// </summary>
            public string startdate { get; set; }
            /// <summary>
            ///有效期 格式：yyyyMMddHHmmss
            /// </summary>
            public string validdate { get; set; }
            /// <summary>
            ///优惠券面额
            /// </summary>
            public double cardmoney { get; set; }
            /// <summary>
            ///优惠限制
            /// </summary>
            public string period { get; set; }
            /// <summary>
            ///车主
            /// </summary>
            public string carusername { get; set; }
            /// <summary>
            ///车主电话
            /// </summary>
            public string carusertel { get; set; }
            /// <summary>
            /// 驾驶证号
            /// </summary>
            public string drive_no { get; set; }
            /// <summary>
            /// 住址
            /// </summary>
            public string address { get; set; }
            /// <summary>
            /// 停车位置
            /// </summary>
            public string carlocate { get; set; }
            /// <summary>
                /// 创建时间 yyyyMMddHHmmss
                /// </summary>
            public string create_time { get; set; }
            /// <summary>
            /// 修改时间 yyyyMMddHHmmss
            /// </summary>
            public string modify_time { get; set; }
            /// <summary>
            /// 操作人
            /// </summary>
            public string @operator { get; set; }
            /// <summary>
                /// 0:新增 1:修改 2:删除
                /// </summary>
            public int operate_type { get; set; }
            /// <summary>
                /// 限制天数类型 0 没限制 1 工作日 2 实际 3 双休日
                /// </summary>
            public int limitdaytype { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string remark { get; set; }
        }

        /// <summary>
        /// opentype 1 holds the barrier open, 2 holds it shut and 3 returns it to normal. 0 is not
        /// a documented value.
        /// </summary>
        public class Setopenstrobe
        {
            /// <summary>
            /// 每次请求都必传 Setopenstrobe
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
                /// 请求号
                /// </summary>
            public string requestId { get; set; }
            /// <summary>
                /// 操作方式 【1：栏杆常开，2：栏杆常关，3：栏杆正常】
                /// </summary>
            public int opentype { get; set; }
            /// <summary>
                /// 设备编码
                /// </summary>
            public int gateid { get; set; }
            /// <summary>
            /// 设备名称
            /// </summary>
            public string gatename { get; set; }
        }

        /// <summary>
        /// iostate is an int, so the documented "001" and "002" are sent as 1 and 2 with no leading
        /// zeros.
        /// </summary>
        public class uploadgate
        {
            /// <summary>
            /// 每次请求都必传 uploadgate
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Car park code, as documented in heartbeat.
            /// </summary>
            public string parkid { get; set; }
            /// <summary>
                /// 设备编码
                /// </summary>
            public int gateid { get; set; }
            /// <summary>
            /// 设备名称
            /// </summary>
            public string gatename { get; set; }
            /// <summary>
            /// 001-进 002-出
            /// </summary>
            public int iostate { get; set; }
            /// <summary>
                /// 0-不透出 1-透出
                /// </summary>
            public int ispass { get; set; }
            /// <summary>
            /// 【0-新增，1-修改，2-删除】
            /// </summary>
            public int operate_type { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string remark { get; set; }
        }

        /// <summary>
        /// pic_type says how content is to be read: 1 means a JPG file, 2 means a URL.
        /// </summary>
        public class uploadfilem
        {
            /// <summary>
            /// 每次请求都必传 uploadfilem
            /// </summary>
            public string service { get; set; }
            /// <summary>
            /// Together with pic_source, links the picture to a record.
            /// </summary>
            public string recordid { get; set; }
            public string parkid { get; set; }
            /// <summary>
            ///   图片类型  1--Jpg文件   2--Url 类型
            /// </summary>
            public int pic_type { get; set; }
            /// <summary>
            /// 图片来源 
            ///                                                 【1--入口摄像机 2--出口摄像机 5--计费时拍的照片】
            /// </summary>
            public int pic_source { get; set; }
            /// <summary>
            /// Has the kind given by pic_type.
            /// </summary>
            public string content { get; set; }
        }

        /// <summary>
        /// Reply to a whitelist push. result_code 0 means success, and an unset int also reads as
        /// 0.
        /// </summary>
        public class whitelist_sync
        {
            public string message { get; set; }
            public string service { get; set; }
            public string parkid { get; set; }
            public int result_code { get; set; }//成功返回：0
            public string car_number { get; set; }
            public string card_id { get; set; }
            /// <summary>
            /// Matches the uuid sent in uploadwhitelist.
            /// </summary>
            public string uuid { get; set; }
        }

        /// <summary>
        /// Generic reply. result_code 0 is success and any other value is failure.
        /// </summary>
        public class retCode
        {
            public string service { get; set; }
            /// <summary>
            /// 结果码 【0--成功  其它--失败】
            /// </summary>
            public int result_code { get; set; }
            /// <summary>
            /// Failure detail. Its content is set by whoever sends the reply.
            /// </summary>
            public string message { get; set; }
        }

        /// <summary>
        /// visitor_id is an int and uuid a string. Both are echoed back in visitor_sync.
        /// </summary>
        public class visitor
        {
            public string service { get; set; }
            public string parkid { get; set; }
            public string uuid { get; set; }
            public int visitor_id { get; set; }
            public string car_number { get; set; }
            public string begin_time { get; set; }
            public string end_time { get; set; }
            public string mobile { get; set; }
            public string remark { get; set; }
            public int state { get; set; }
            /// <summary>
            /// Not documented here. The other classes use 0 to add, 1 to change and 2 to delete.
            /// </summary>
            public int operate_type { get; set; }
        }

        /// <summary>
        /// Reply to a visitor push. result_code follows the same convention as retCode.
        /// </summary>
        public class visitor_sync
        {
            public string service { get; set; }
            public int result_code { get; set; }
            public string message { get; set; }
            public string uuid { get; set; }
            public int visitor_id { get; set; }
            public string parkid { get; set; }
        }
    }
}
