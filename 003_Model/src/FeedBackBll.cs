using System;
using System.Collections.Generic;
using Model.Site_Interface;

namespace Model
{
    /// <summary>
    /// result 0 means success and 1 means failure. content holds per-command results grouped by
    /// command type.
    /// </summary>
    public class FeedBack
    {

        public string sn { get; set; }
        /// <summary>
        /// 0成功 1失败
        /// </summary>
        public int result { get; set; }
        public AcceptRoot content { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// Nothing ties count to logs.Count, so read logs rather than trusting count. logs is null when
    /// the key is absent.
    /// </summary>
    public class Identify
    {
        /// <summary>
        /// 记录数量
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 记录
        /// </summary>
        public List<AcceptLogsItem> logs { get; set; }
    }
    /// <summary>
    /// 推送通行记录的记录模型
    /// </summary>
    public class LogsItem
    {
        public string sn { get; set; }

        public string user_id { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a missing value becomes DateTime.MinValue and an unparseable
        /// string fails deserialization.
        /// </summary>
        public DateTime recog_time { get; set; }

        /// <summary>
        /// A string here, unlike the int recog_type in AcceptLogsItem.
        /// </summary>
        public string recog_type { get; set; }
        public string Idno { get; set; }
    }

    /// <summary>
    /// Cached settings for one device. inout is 0 for in and 1 for out, so an unset value reads as
    /// "in". The two nested settings objects stay null until assigned.
    /// </summary>
    public class LTPCache
    {
        /// <summary>
        /// 设备别名
        /// </summary>
        public string MachineAlias
        {
            get; set;
        }
        /// <summary>
        /// 设备SN号
        /// </summary>
        public string machine_sn
        {
            get; set;
        }
        /// <summary>
        /// 启用收费规则
        /// </summary>
        public int FeeRuleID
        {
            get; set;
        }
        /// <summary>
        /// 设备类型
        /// </summary>
        public int devType
        {
            get; set;
        }
        /// <summary>
        /// 启用设备类型
        /// </summary>
        public string devTypeUse
        {
            get; set;
        }
        /// <summary>
        /// 启用信息验证
        /// </summary>
        public int MacYzfs
        {
            get; set;
        }
        /// <summary>
        /// 设备组id
        /// </summary>
        public string Area
        {
            get; set;
        }
        /// <summary>
        /// 设备组名称
        /// </summary>
        public string AreaName
        {
            get; set;
        }
        /// <summary>
        /// 进出标识0进1出
        /// </summary>
        public int inout
        {
            get; set;
        }
        /// <summary>
        /// 设备餐厅名称
        /// </summary>
        public string Shitang
        {
            get; set;
        }
        /// <summary>
        /// 凭证号，通讯链路验证结果码
        /// </summary>
        public string PZNO
        {
            get; set;
        }
        /// <summary>
        /// 学校id
        /// </summary>
        public int ID
        {
            get; set;
        }
        /// <summary>
        /// 校区id
        /// </summary>
        public int DeptID
        {
            get; set;
        }
        /// <summary>
        /// 楼栋
        /// </summary>
        public int FKZYAddress
        {
            get; set;
        }
        /// <summary>
        /// 设备位置
        /// </summary>
        public string wz
        {
            get; set;
        }
        /// <summary>
        /// Undocumented. Like every other int here it reads as 0 when unset.
        /// </summary>
        public int InSchool
        {
            get; set;
        }
        public string FromTable
        {
            get; set;
        }
        /// <summary>
        /// 学校代码
        /// </summary>
        public string DBName
        {
            get; set;
        }
        /// <summary>
        /// 外部参数
        /// </summary>
        public string DBNameStr
        {
            get; set;
        }
        /// <summary>
        /// 外部参数
        /// </summary>
        public string CustomCode
        {
            get; set;
        }
        /// <summary>
        /// 外部参数
        /// </summary>
        public string ConnTime
        {
            get; set;
        }
        public string SiteAndAttendance
        {
            get; set;
        }
        /// <summary>
        /// 设备品牌
        /// </summary>
        public string MachinesProduct
        {
            get; set;
        }
        /// <summary>
        /// Faceid设备启用标识
        /// </summary>
        public string EnableFk
        {
            get; set;
        }
        /// <summary>
        /// 设备IP
        /// </summary>
        public string IP
        {
            get; set;
        }
        /// <summary>
        /// 设备备注
        /// </summary>
        public string Remark
        {
            get; set;
        }
        /// <summary>
        /// 设备 版本：LED-触屏  LCD-非触屏
        /// </summary>
        public string edition
        {
            get; set;
        }
        /// <summary>
        /// 人脸机收费规则绑定类
        /// </summary>
        public Model.WelleTra.cyDEVICE smCyDEVICE { get; set; }
        /// <summary>
        /// 人脸机收费规则绑定类
        /// </summary>
        public Model.WelleTra.cyFaceFeeRule smCyFaceFeeRule { get; set; }
    }
}
