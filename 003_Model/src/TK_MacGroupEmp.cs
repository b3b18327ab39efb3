/*
 * Serializable, partial record linking one EmpID to groups. It holds GroupIDS and GroupNames as
 * single strings, plus an EndDate and an UpdateTime.
 */
using System;
namespace Model
{
	[Serializable]
	public partial class TK_MacGroupEmp
	{
		private int _id;
		private int _empid;
		private string _groupids;
		private string _groupnames;
		private DateTime _enddate;
		private DateTime _updatetime;
		public TK_MacGroupEmp()
		{}
		public int ID
		{
			get{return _id;}
			set{_id=value;}
		}
		public int EmpID
		{
			get{return _empid;}
			set{_empid=value;}
		}
		/// <summary>
		/// GroupIDS and GroupNames are each one string, so any list format inside them is defined
		/// by the code that fills and reads them.
		/// </summary>
		public string GroupIDS
		{
			get{return _groupids;}
			set{_groupids=value;}
		}
		public string GroupNames
		{
			get{return _groupnames;}
			set{_groupnames=value;}
		}
		public DateTime EndDate
		{
			get{return _enddate;}
			set{_enddate=value;}
		}
		public DateTime UpdateTime
		{
			get{return _updatetime;}
			set{_updatetime=value;}
		}
	}
}
