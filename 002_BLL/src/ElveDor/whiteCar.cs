/*
 * Pushes whitelist plate changes for every device of produceType 1. Both entry points take the
 * same device list and give each device its own GetCmd worker, one for uploads and one for
 * deletes. CloudDevices calls Mac.Setcache(1) before reading Mac.Macdata from the cache.
 */
using System.Collections.Generic;
using System.Linq;

namespace BLL.ElveDor
{
    /// <summary>
    /// 白名单车牌推送:对每台云相机(produceType 1),由 DAL.ElveDor.GetCmd 取其车场车道待处理的上传(101)或删除(103)命令,
    /// 以各车场自己的编号和Token推送到停车场平台,并回写命令状态
    /// </summary>
    public class whiteCar
    {
        public static void AddwhiteCar()
        {
            foreach (Model.ElveDor.tb_iocar_dev dev in CloudDevices())
            {
                new DAL.ElveDor.GetCmd(dev, 2).AddChepai();
            }
        }

        public static void DeletewhiteCar()
        {
            foreach (Model.ElveDor.tb_iocar_dev dev in CloudDevices())
            {
                new DAL.ElveDor.GetCmd(dev, 2).DeleteChepai();
            }
        }

        private static List<Model.ElveDor.tb_iocar_dev> CloudDevices()
        {
            DAL.ElveDor.Mac.Setcache(1);
            List<Model.ElveDor.tb_iocar_dev> lst = DAL.ElveDor.Mac.GetCache(DAL.ElveDor.Mac.Macdata) as List<Model.ElveDor.tb_iocar_dev>;
            // A missing cache entry, or one of another type, gives null from the as cast and so an
            // empty list; the pushes then do nothing rather than throw.
            return (lst ?? new List<Model.ElveDor.tb_iocar_dev>()).Where(c => c.produceType == 1).ToList();
        }
    }
}
