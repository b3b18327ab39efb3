/*
 * Employee record of EmpId, Name, Kaoqinhao and an UpdateTime, each freely settable.
 */
using System;

namespace Model.Site_Interface
{
    public class EmpInfo
    {


       public int EmpId { get; set; }

       public string Name { get; set; }

       public string Kaoqinhao { get; set; }

       public DateTime UpdateTime { get; set; }

    }
}
