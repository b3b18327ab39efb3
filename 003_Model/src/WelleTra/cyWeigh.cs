/*
 * Simple record of one weight value for an employee id, with a date and an added time, both
 * non-nullable DateTime.
 */
using System;

namespace Model.WelleTra
{
    public class cyWeigh
    {
        public int ID { get; set; }
        public int EmpID { get; set; }
        public decimal Weigh { get; set; }

        public DateTime Rq { get; set; }

        public DateTime AddTime { get; set; }
    }
}
