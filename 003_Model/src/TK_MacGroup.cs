/*
 * Serializable, partial record of a group with an int ID, a Code, a Name and a Remark. Each is a
 * pass-through property over its private field.
 */
using System;
namespace Model
{
	[Serializable]
	public partial class TK_MacGroup
	{
		private int _id;
		private string _code;
		private string _name;
		private string _remark;
		public TK_MacGroup()
		{}
		public int ID
		{
			get{return _id;}
			set{_id=value;}
		}
		public string Code
		{
			get{return _code;}
			set{_code=value;}
		}
		public string Name
		{
			get{return _name;}
			set{_name=value;}
		}
		public string Remark
		{
			get{return _remark;}
			set{_remark=value;}
		}
	}
}
