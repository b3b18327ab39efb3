/*
 * Records vehicle entry and exit events from the parking platform as rows through the DAL
 * carInOutBefore class, keyed by the platform's event ids so repeated events are skipped. An entry
 * event inserts a new row. An exit event updates the stored row that GetLastModel returns for the
 * same parking id and plate, or inserts an exit-only row when it returns null. Both paths call
 * DealObj before saving, which stores ready-made payment, fee-query and gate-control requests
 * built from the row's parking id, token and plate and the event's lane.
 */
using System;
using DAL.ElveDor;

namespace BLL.ElveDor
{
    public class carInOutBefore
    {

        /// <summary>
        /// Database name handed to each DAL object created here.
        /// </summary>
        private string ThisDBName = "";
        public carInOutBefore(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
        }

        public void Add(Model.ElveDor.get_carInBefore.Data info)
        {
            try
            {
                DAL.ElveDor.carInOutBefore dal = new DAL.ElveDor.carInOutBefore(ThisDBName);

                Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
                // Entry events whose id is already stored as inID are dropped without error, so a
                // replay of the same event inserts nothing.
                if (!dal.ExistsInID(info.id))
                {
                    model.inID = info.id;
                    model.inLaneId = info.inLaneId.ToString();
                    // DateTime.Parse throws on a null or unreadable inTime; the catch below
                    // rethrows it, so no row is saved.
                    model.inTime = DateTime.Parse(info.inTime);
                    model.parkingId = info.parkingId.ToString();
                    model.plateNumber = info.plateNumber.ToString();
                    model.token = info.token.ToString();
                    // addtime1 marks when the entry half was stored locally; addtime2 does the
                    // same for the exit half.
                    model.addtime1 = DateTime.Now;
                    // Must run after parkingId, token and plateNumber are set, since DealObj reads
                    // them from the model; the entry lane goes into the fee-query and gate
                    // requests.
                    DealObj(ref model, info.inLaneId);
                    int newid = dal.Add(model);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        public void Add(Model.ElveDor.get_carOutBefore.Data info)
        {
            try
            {
                DAL.ElveDor.carInOutBefore dal = new DAL.ElveDor.carInOutBefore(ThisDBName);

                Model.ElveDor.t_carInOutBefore model = new Model.ElveDor.t_carInOutBefore();
                // Exit events are deduplicated on outID the same way entries are on inID.
                if (!dal.ExistsOutID(info.id))
                {
                    // The exit is attached to whatever row this lookup by parking id and plate
                    // returns, not matched by entry id.
                    Model.ElveDor.t_carInOutBefore model2 = dal.GetLastModel(info.parkingId.ToString(), info.plateNumber);
                    // No row found: the exit is saved as its own row with no entry fields.
                    if (model2 == null)
                    {
                        model.plateNumber = info.plateNumber.ToString();
                        model.outID = info.id;
                        model.outLaneId = info.outLaneId.ToString();
                        model.outTime = DateTime.Parse(info.outTime);
                        model.parkingId = info.parkingId.ToString();
                        model.token = info.token.ToString();
                        model.addtime2 = DateTime.Now;
                        DealObj(ref model, info.outLaneId);
                        int newid = dal.Add(model);
                    }
                    else
                    {
                        model2.outID = info.id;
                        model2.outLaneId = info.outLaneId.ToString();
                        model2.outTime = DateTime.Parse(info.outTime);
                        model2.parkingId = info.parkingId.ToString();
                        model2.token = info.token.ToString();
                        model2.addtime2 = DateTime.Now;
                        // Rebuilding the requests here replaces those stored at entry, so the
                        // saved fee query and gate command now carry the exit lane.
                        DealObj(ref model2, info.outLaneId);
                        bool newid = dal.Update(model2);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Builds the three stored requests against MitenixUrl from the record's parking id, token
        /// and plate. The payment body keeps orderId and amount as the literal placeholders "{0}"
        /// and "{1}".
        /// </summary>
        private void DealObj(ref Model.ElveDor.t_carInOutBefore inObj, long laneId)
        {
            inObj.paySuccessUrl = DBUtility.Util.MitenixUrl + "/insideOpen/api/order/paySuccess";
            Model.ElveDor.paySuccess msModel = new Model.ElveDor.paySuccess();
            msModel.parkingId = inObj.parkingId;
            msModel.orderId = "{0}";
            msModel.amount = "{1}";
            // paymentMethod 3 here and operateType "1" below are fixed values written into every
            // record.
            msModel.paymentMethod = 3;
            msModel.token = inObj.token;
            string postData = Newtonsoft.Json.JsonConvert.SerializeObject(msModel);
            inObj.paySuccessJson = postData;

            //查询费用
            inObj.queryFeeUrl = DBUtility.Util.MitenixUrl + "/insideOpen/api/order/queryFee";
            Model.ElveDor.queryFee msModel2 = new Model.ElveDor.queryFee();
            msModel2.parkingId = inObj.parkingId;
            // laneId comes from the caller rather than from inObj, so one record can carry the
            // entry lane and later the exit lane.
            msModel2.laneId = laneId.ToString();
            msModel2.token = inObj.token;
            msModel2.plateNumber = inObj.plateNumber;
            postData = Newtonsoft.Json.JsonConvert.SerializeObject(msModel2);
            inObj.queryFeeJson = postData;

            //控制道闸
            inObj.gateControlUrl = DBUtility.Util.MitenixUrl + "/insideOpen/api/device/gateControl";
            Model.ElveDor.gateControl msModel3 = new Model.ElveDor.gateControl();
            msModel3.parkingId = inObj.parkingId;
            msModel3.laneId = laneId.ToString();
            msModel3.operateType = "1";
            msModel3.token = inObj.token;
            postData = Newtonsoft.Json.JsonConvert.SerializeObject(msModel3);
            inObj.gateControlJson = postData;
        }

        /// <summary>
        /// Passes the picture model straight to the DAL and returns its result; no id check or
        /// parsing happens here.
        /// </summary>
        public bool UpdateImage(Model.ElveDor.get_carInOutBeforePic model)
        {
            DAL.ElveDor.carInOutBefore dal = new DAL.ElveDor.carInOutBefore(ThisDBName);
            return dal.UpdateImage(model);
        }
    }
}
