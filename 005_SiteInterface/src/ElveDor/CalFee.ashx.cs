/*
 * Serves fee requests chosen by the "type" parameter. "calfee" returns a JSON fee for a plate from
 * DAL.ElveDorLocal.CalFee.GetFee, priced at the recorded exit time or the current time. "result"
 * passes a payment outcome to DoPay. "cw" reports parking-space counts from the cached park list
 * next to freshly computed ones. Plate numbers longer than 10 characters are treated as URL-safe
 * Base64 and decoded. An exception yields a serialized PostResult with code 100, and the finally
 * block always logs and writes the response with CORS headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Model;
using Model.ElveDor;
using Model.ElveDorLocal;
using BLL;
using DAL;
using DBUtility;
using DAL.ElveDorLocal;
using AccessLog = Model.AccessLog;

namespace Site_Interface.ElveDor
{
    /// <summary>
    /// CalFee 的摘要说明
    /// </summary>
    public class CalFee : IHttpHandler
    {
        /// <summary>
        /// Every branch sets responseText; re is built only in the catch block as a fallback reply.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string responseText = string.Empty;
            string sourceText = string.Empty;
            Model.ElveDor.PostResult re = null;
            try
            {
                // ECode is kept only in SiteAndAttendance modes "3" and "4", where it is also
                // logged and one alias becomes E1001. Every other mode clears it so the main
                // database is used.
                string ECode = HttpContext.Current.Request["ECode"] == null ? "" : HttpContext.Current.Request["ECode"].ToString();
                if (DBUtility.Util.SiteAndAttendance == "3" || DBUtility.Util.SiteAndAttendance == "4")
                {
                    BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(),
                        "ParkApi车辆信息上报eCode:" + ECode);
                    if (ECode == "ralsatia")
                    {
                        ECode = "E1001";
                    }
                }
                else
                {
                    ECode = "";//默认主库
                }
                // The type is read through the combined request indexer, so it may come from the
                // query string or the form.
                string type = context.Request["type"] == null ? "" : context.Request["type"].ToString();
                tb_iocar_dev dev_new = new tb_iocar_dev();
                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(),
                        "CalFee车辆缴费上报body:" + sourceText);
                string plate_num = "";
                switch (type)
                {
                    #region 计费端的主要逻辑
                    case "calfee":
                        Gpio_dataItem.Root_feeCal root_FeeCal = new Gpio_dataItem.Root_feeCal();
                        plate_num = context.Request["plate_num"] == null ? "" : context.Request["plate_num"].ToString();
                        // A plate over 10 characters is taken as URL-safe Base64: '-', '_' and '.'
                        // become '+', '/' and '=' before decoding. A value of 10 characters or
                        // fewer is used as sent.
                        if (plate_num.Length > 10)
                        {
                            plate_num = plate_num.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                            plate_num = DBUtility.Util.FromBase64Str(plate_num);
                        }
                        // A blank plate, or one that decodes to blank, returns error_num 1 with
                        // fee 0 and an empty orderid.
                        if (String.IsNullOrWhiteSpace(plate_num))
                        {
                            root_FeeCal.error_str = "参数有误";
                            root_FeeCal.error_num = 1;
                            root_FeeCal.fee = 0;
                            root_FeeCal.orderid = "";
                        }
                        else
                        {
                            DAL.t_carInOutBefore fist = new DAL.t_carInOutBefore(ECode);
                            Model.ElveDor.t_carInOutBefore lastModel = fist.GetLastModel(plate_num);

                            // The fee is priced at the current time unless the plate's latest
                            // record has an outTime passing the year check, which then fixes the
                            // fee end time.
                            DateTime feeAT = DateTime.Now;

                            if (lastModel != null)
                            {
                                if (lastModel.outTime != null && lastModel.outTime.Value.Year >= 2023)
                                {
                                    feeAT = lastModel.outTime.Value;
                                }
                            }
                            root_FeeCal = DAL.ElveDorLocal.CalFee.GetFee(ECode, plate_num, feeAT);
                        }

                        //取不到出场时间以当前时间计算 20210331增加拿到的出场时间有误判断处理

                        responseText = JsonConvert.SerializeObject(root_FeeCal);
                        break;
                    //POST 支付结果通知
                    case "result":
                        plate_num = context.Request["plate_num"] == null ? "" : context.Request["plate_num"].ToString();
                        if (plate_num.Length > 10)
                        {
                            plate_num = plate_num.Replace("-", "+").Replace("_", "/").Replace(".", "=");
                            plate_num = DBUtility.Util.FromBase64Str(plate_num);
                        }
                        string orderid = context.Request["orderid"] == null ? "" : context.Request["orderid"].ToString();
                        // A missing success counts as false, while text other than "true"/"false"
                        // throws into the catch block. The check below still rejects a request
                        // with no success parameter at all.
                        bool success = context.Request["success"] == null ? false : bool.Parse(context.Request["success"].ToString());
                        string msg = context.Request["msg"] == null ? "" : context.Request["msg"].ToString();
                        //订单编号
                        if (!(String.IsNullOrWhiteSpace(plate_num) || String.IsNullOrWhiteSpace(orderid) || null == context.Request["success"]))
                        {
                            // DoPay is called only when plate, orderid and success are all
                            // present, and the reply is then plain "ok".
                            DAL.ElveDorLocal.CalFee.DoPay(ECode, plate_num, orderid, success, msg);

                            responseText = ("ok");
                        }
                        else
                        {
                            responseText = ("参数有误");

                        }
                        break;
                    //GET 车位数量
                    case "cw":
                        string park_id = context.Request["park_id"] == null ? "" : context.Request["park_id"].ToString();
                        if (string.IsNullOrWhiteSpace(park_id))
                        {
                            responseText = ("无效的park_id 车场代码参数");
                        }
                        else
                        {
                            #region 车场通讯类型 idType=1 查找条件
                            // park_id is matched against CategoryCode in the ParkType categories.
                            // The cached entry, if any, adds a prefix, and GetPark supplies
                            // current totals, parked and free spaces by CategoryID. An unknown
                            // code gives an error text.
                            List<Model.AllCategory> parkCars = new DAL.AllCategory("").GetModelList("ParkType");
                            Model.AllCategory parkCarsFirstOrDefault = parkCars.Where(c => c.CategoryCode.Equals(park_id)).FirstOrDefault();
                            if (parkCarsFirstOrDefault != null)
                            {
                                List<Model.AllCategory> parkStaticCars = DAL.ElveDorLocal.ParkCarDetail.ParkCar;//缓存数据
                                Model.AllCategory parkStaticFirstOrDefault = parkStaticCars.Where(c => c.CategoryCode.Equals(park_id)).FirstOrDefault();
                                string parkStr = "";
                                if (parkStaticFirstOrDefault != null)
                                {
                                    parkStr = (string.Format("缓存车场-{0}，总车位：{1}，已停车位：{2}，剩余车位：{3}； ",
                                    parkStaticFirstOrDefault.CategoryName, parkStaticFirstOrDefault.CLTotal,
                                    parkStaticFirstOrDefault.ZCLTotal, parkStaticFirstOrDefault.LCLTotal));
                                }

                                Model.AllCategory parkModel = DAL.ElveDorLocal.ParkCarDetail.GetPark("", parkCarsFirstOrDefault.CategoryID.ToString());
                                if (parkModel != null)
                                {
                                    responseText = (parkStr + string.Format("车场-{0}，总车位：{1}，已停车位：{2}，剩余车位：{3}"
                                    , parkModel.CategoryName, parkModel.CLTotal, parkModel.ZCLTotal, parkModel.LCLTotal));
                                }
                                else
                                {
                                    responseText = (parkStr + "park_id 车场代码参数有误");
                                }
                            }
                            else
                            {
                                responseText = ("park_id 车场代码参数有误");
                            }
                            #endregion

                        }

                        break;
                    #endregion

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Code 100 reaches the caller only if no branch had set responseText before the
                // exception.
                re = new PostResult(100, "处理异常，请参考服务日志的错误信息");
                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "CalFee处理异常:" + ex.Message + "" + ex.StackTrace);
                BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi-CalFee车辆信息上报" + sourceText);
            }
            finally
            {
                // This handler logs every response unconditionally.
                if (string.IsNullOrWhiteSpace(responseText) && re != null)
                {
                    responseText = JsonConvert.SerializeObject(re);
                    BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi-CalFee-responseText0 : " + responseText);
                }
                else
                {
                    BLL.LogManage.WriteLogMitenix(AccessLog.AllLogType.停车场.ToString(), "ParkApi-CalFee-responseText1 : " + responseText);
                }

                context.Response.Clear();
                context.Response.ClearHeaders();

                string origin = context.Request.Headers["Origin"];
                context.Response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);

                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                context.Response.AppendHeader("Access-Control-Allow-Headers", string.IsNullOrEmpty(headers) ? "*" : headers);

                context.Response.AppendHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                context.Response.Clear();

                context.Response.Write(responseText);

                context.Response.End();
            }
        }

        /// <summary>
        /// Returning false means a new handler instance serves each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
