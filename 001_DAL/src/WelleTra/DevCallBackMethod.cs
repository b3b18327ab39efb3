/*
 * Handles device callbacks by writing each command's outcome back through cyDevCmd.Updata, keyed
 * by the callback's transaction_id. Each handler builds its own cyDevCmd from the device cache
 * entry. For person add and delete, it walks every whitelist entry and maps that entry's
 * result_code to Success or ReturnErr with a message. A parameter callback is simply marked
 * successful.
 */
using System;

namespace DAL.WelleTra
{
    /// <summary>
    /// 设备回调类
    /// </summary>
    public class DevCallBackMethod
    {
        /// <summary>
        /// 处理信息
        /// </summary>
        /// <param name="obj"></param>
        public static void DealAddperson(Model.WelleTra.DevBack.DevCallBack_Addperson obj, Model.LTPCache mac)
        {
            // Built before the try, so a failure while constructing cyDevCmd reaches the caller
            // instead of being swallowed by the outer catch.
            cyDevCmd dal = new cyDevCmd(mac, true);
            try
            {
                Model.WelleTra.DevBack.Whitelist whiteObj = null;
                // Every entry reports against the same transaction_id, so a callback with several
                // entries writes one status update per entry for that single command.
                for (int i = 0; i < obj.whitelist.Count; i++)
                {
                    try
                    {
                        whiteObj = obj.whitelist[i];
                        // Only codes present in CodeEnum.dicError get a described message; any
                        // code missing from the table is recorded as an unknown error.
                        if (CodeEnum.dicError.ContainsKey(whiteObj.result_code))
                        {
                            // Code 400 is counted as a success, not an error.
                            if (whiteObj.result_code == 400)//2023-05-10老版本的过来，这个算成功
                            {
                                dal.Updata(CommandStatus.Success, obj.transaction_id, "执行成功");
                            }
                            else if (whiteObj.result_code == 401 && !DBUtility.Util.FaceCyMustPhoto)
                            {
                                // 401 means the person has no photo; when Util.FaceCyMustPhoto is
                                // false this still counts as success, with the code and its
                                // description appended to the message.
                                dal.Updata(CommandStatus.Success, obj.transaction_id, "执行成功,但是人员无照片," + string.Format("[{0}]:{1}", whiteObj.result_code, CodeEnum.dicError[whiteObj.result_code]));
                            }
                            else
                            {
                                // Any other listed code, or 401 when a photo is required, is
                                // recorded as ReturnErr with text of the form [code]:description
                                // taken from dicError.
                                dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, string.Format("[{0}]:{1}", whiteObj.result_code, CodeEnum.dicError[whiteObj.result_code]));
                            }
                        }
                        else
                        {
                            dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, "未知错误");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on one entry is recorded as ReturnErr with its message, and
                        // the loop goes on to the next entry.
                        dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, "处理异常:" + ex.Message);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 处理下发删除信息后设备的回调
        /// </summary>
        /// <param name="obj"></param>
        public static void DealDeletePerson(Model.WelleTra.DevBack.DevCallBack_Addperson obj, Model.LTPCache mac)
        {
            cyDevCmd dal = new cyDevCmd(mac, true);
            try
            {
                Model.WelleTra.DevBack.Whitelist whiteObj = null;
                for (int i = 0; i < obj.whitelist.Count; i++)
                {
                    try
                    {
                        whiteObj = obj.whitelist[i];
                        // Deletion does not use the dicError table: 0 is success, and any other
                        // code is written into the failure text.
                        if (whiteObj.result_code == 0)
                        {
                            dal.Updata(CommandStatus.Success, obj.transaction_id, "执行成功");
                        }
                        else
                        {
                            dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, "执行失败，错误码:" + whiteObj.result_code);
                        }
                    }
                    catch (Exception ex)
                    {
                        dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, "处理异常:" + ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void DealParam(Model.WelleTra.DevBack.DevCallBack obj, Model.LTPCache mac)
        {
            cyDevCmd dal = new cyDevCmd(mac, true);
            try
            {
                // Parameter callbacks carry no result list, so receiving one is enough to mark the
                // transaction successful.
                dal.Updata(CommandStatus.Success, obj.transaction_id, "执行成功");
            }
            catch (Exception ex)
            {
                dal.Updata(CommandStatus.ReturnErr, obj.transaction_id, "处理异常:" + ex.Message);
            }
        }
    }
}
