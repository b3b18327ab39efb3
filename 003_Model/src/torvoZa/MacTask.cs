/*
 * Pairs a status code with the local time at which the object was constructed.
 */
using System;

namespace Model.torvoZa
{
    public class MacTask
    {
        public MacTask(int status)
        {
            createTime = DateTime.Now;
            this.status = status;
        }
        public DateTime createTime { get; set; }
        public int status { get; set; }
    }
}
