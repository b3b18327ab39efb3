/*
 * Settles parking exits. It picks recent exit records that still lack a payment time. For each one
 * it calls the fee query, payment confirmation and gate control addresses stored on the record
 * itself, then writes the fee, order ID and payment time back. SetTask wraps each record in its
 * own try, so a failing car is logged and the rest still run, while DoCar carries one record
 * through the three HTTP steps. A record leaves the pending set only once payTime is set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Newtonsoft.Json;

namespace BLL.ElveDor
{
    /// <summary>
    /// 停车场出场结算任务(Global 定时器在 TaskJobLock 下调用):对停车场推送的出场前记录(t_carInOutBefore),
    /// 依次调用其中保存的查询费用、支付成功、道闸控制地址,并记下费用、订单号和支付时间
    /// </summary>
    public class TaskJob
    {
        /// <summary>
        /// 查询费用的应答
        /// </summary>
        public class queryFeeResult
        {
            /// <summary>
            /// DoCar treats an answer as usable only when code is 0 and data is present.
            /// </summary>
            public int code { get; set; }
            public string msg { get; set; }
            public Data data { get; set; }
            public class Data
            {
                public string orderId { get; set; }
                public decimal totalFee { get; set; }
            }
        }

        /// <summary>
        /// 处理近 days 天内出场、尚未支付的记录
        /// </summary>
        public void SetTask(int days)
        {
            // outID>0 selects exits, payTime is null selects unsettled ones, and a blank
            // queryFeeUrl cannot be called; ordering by ID processes the oldest rows first.
            string sql = "select * from t_carInOutBefore where outID>0 and payTime is null and isnull(queryFeeUrl,'')<>'' and outTime>=@outTime order by ID";
            // With days = 3, a run at noon includes exits from noon three days earlier onward;
            // with days = 0, only exits at or after the current moment remain.
            DataTable dt = DbHelperSQL.Query(sql, new SqlParameter("@outTime", SqlDbType.DateTime) { Value = DateTime.Now.AddDays(-days) }).Tables[0];
            DAL.t_carInOutBefore dal = new DAL.t_carInOutBefore("");
            foreach (DataRow dr in dt.Rows)
            {
                Model.ElveDor.t_carInOutBefore model = dal.RowToModel(dr);
                try
                {
                    // Anything DoCar throws, such as a failed request, bad JSON or a null
                    // template, is caught per record so that the loop continues.
                    DoCar(model);
                }
                catch (Exception ex)
                {
                    LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "出场结算异常:" + model.plateNumber + ex.Message);
                }
            }
        }

        private void DoCar(Model.ElveDor.t_carInOutBefore model)
        {
            //查询费用
            string ret = httpTools.GenHttpJson(model.queryFeeUrl, model.queryFeeJson);
            queryFeeResult fee = JsonConvert.DeserializeObject<queryFeeResult>(ret);
            // Returning before the update leaves the row pending, so the next run queries the fee
            // again.
            if (fee == null || fee.code != 0 || fee.data == null)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "查询费用失败:" + model.plateNumber + ret);
                return;
            }
            //无需付费,或支付成功(订单号和金额填入保存的 {0} {1})后,控制道闸
            bool paid = fee.data.totalFee <= 0;
            if (!paid)
            {
                // {0} becomes the order ID and {1} the fee's ToString text, such as 12.50;
                // paySuccessJson must not be null, or Replace throws and SetTask logs the
                // exception.
                ret = httpTools.GenHttpJson(model.paySuccessUrl, model.paySuccessJson.Replace("{0}", fee.data.orderId).Replace("{1}", fee.data.totalFee.ToString()));
                Model.ElveDor.PostResult pay = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(ret);
                paid = pay != null && pay.code == 0;
            }
            Model.ElveDor.PostResult post = null;
            if (paid)
            {
                ret = httpTools.GenHttpJson(model.gateControlUrl, model.gateControlJson);
                post = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(ret);
            }
            // A failed gate call is only logged, and the update below still runs, so a paid record
            // gets payTime and is not picked again.
            if (post == null || post.code != 0)
            {
                LogManage.WriteLogMitenix(Model.AccessLog.AllLogType.Mitenix.ToString(), "出场结算失败:" + model.plateNumber + ret);
            }
            // When unpaid, payFee and payTime are written as NULL, so the row stays in the pending
            // set; totalFee and the order ID are recorded either way.
            string sql = "update t_carInOutBefore set totalFee=@totalFee,payFee=@payFee,payTime=@payTime,orderId_mitenix=@orderId_mitenix where ID=@ID";
            SqlParameter[] parameters = {
                    new SqlParameter("@totalFee", SqlDbType.Decimal){Value = fee.data.totalFee},
                    new SqlParameter("@payFee", SqlDbType.Decimal){Value = paid ? (object)fee.data.totalFee : DBNull.Value},
                    new SqlParameter("@payTime", SqlDbType.DateTime){Value = paid ? (object)DateTime.Now : DBNull.Value},
                    new SqlParameter("@orderId_mitenix", SqlDbType.VarChar,50){Value = (object)fee.data.orderId ?? DBNull.Value},
                    new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID}};
            DbHelperSQL.ExecuteSql(sql, parameters);
        }
    }
}
