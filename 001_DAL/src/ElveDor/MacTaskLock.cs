/*
 * Holds one process-wide static dictionary from string keys to device records.
 */
using System.Collections.Generic;

namespace DAL.ElveDor
{
    public static class MacTaskLock
    {
        public static Dictionary<string, Model.ElveDor.tb_iocar_dev> taskDev = new Dictionary<string, Model.ElveDor.tb_iocar_dev>();
    }
}
