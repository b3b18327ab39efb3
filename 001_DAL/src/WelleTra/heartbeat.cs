/*
 * Builds the JSON reply to a device heartbeat. The reply carries an OK result with empty records,
 * a fixed interval, a current timestamp and a 32-length random noncestr, echoes the device's
 * transaction_id, and is signed using the admin_pwd from the device's fee rule.
 */
using DBUtility;
using System;
using System.Collections.Generic;

namespace DAL.WelleTra
{
    /// <summary>
    /// 设备心跳类
    /// </summary>
    public class heartbeat
    {
        /// <summary>
        /// 处理心跳
        /// </summary>
        /// <param name="obj"></param>
        public static string HetHeart(Model.WelleTra.heartbeat obj, Model.LTPCache mac)
        {
            string strRes = "";
            Model.WelleTra.heartbeat_EmptyBack backObj = new Model.WelleTra.heartbeat_EmptyBack();
            backObj.records = new List<string>();
            backObj.time = Util.GetTimeStamp(DateTime.Now, false);//时间戳
            backObj.api = "heartbeat";
            backObj.interval = 10000L;
            backObj.noncestr = Util.GenerateRandomNumber(32);
            backObj.result_code = "0";
            backObj.result_msg = "OK";
            // The sign hashes time, noncestr and admin_pwd joined in that order through
            // Util.GetMD5LowerCode, so the device must join the same three values in the same
            // order to check it.
            backObj.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", backObj.time, backObj.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            backObj.transaction_id = obj.transaction_id;
            strRes = Newtonsoft.Json.JsonConvert.SerializeObject(backObj);
            return strRes;
        }
    }
}
