/*
 * Extends DevCallBack with a list of per-entry results, each with three id strings and an integer
 * result_code.
 */
using System.Collections.Generic;

namespace Model.WelleTra.DevBack
{
    public class DevCallBack_Addperson : DevCallBack
    {
       /// <summary>
       /// Starts null; no empty list is created.
       /// </summary>
       public List<Whitelist> whitelist { get; set; }
    }

    public class Whitelist
    {
        public string account_id { get; set; }
        public string emp_id { get; set; }
        public string rec_id { get; set; }
        public int result_code { get; set; }
    }
}
