/*
 * Numeric codes for plate whitelist, vehicle group and remote barrier commands.
 */
namespace DAL.PkModel
{
    public enum EnuCommandNum
    {
        上传车牌白名单 = 101,
        删除车牌白名单 = 103,
        下发车辆组 = 104,
        删除车辆组 = 105,
        远程关闸 = 200,
        远程开闸 = 201,
    }
}
