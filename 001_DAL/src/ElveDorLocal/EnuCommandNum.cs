/*
 * Numeric codes for whitelist add, edit and delete, gate opening, device list pull, clearing all
 * plates and RS485 pass-through.
 */
namespace DAL.ElveDorLocal
{
    #region 命令代码
    public enum EnuCommandNum
    {
        上传车牌白名单 = 101,
        修改车牌白名单 = 102,
        删除车牌白名单 = 103,
        远程开闸 = 201,
        拉取设备名单 = 202,
        删除所有车牌 = 203,
        RS485透传 = 204,
    }
    #endregion
}
