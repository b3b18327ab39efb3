/*
 * Shape of an attendance upload: Root names the device by code and verify string and carries a
 * list of records, each holding a check time, a face image string, and a worker code and name.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class FjKq
    {
        public class AttendancesItem
        {
            ////时间
            public DateTime checkTime { get; set; }
            ////人脸图片
            public string image { get; set; }
            ////人员编号
            public string workerCode { get; set; }
            ////人员姓名
            public string workerName { get; set; }
        }

        public class Root
        {
            ////考勤记录
            public List<AttendancesItem> attendances { get; set; }
            ////考勤机Mac地址  唯一性
            public string deviceCode { get; set; }
            ////验证码
            public string deviceVerify { get; set; }
        }
    }
}
