/*
 * Serializable, partial class that here carries only an int ID property.
 */
using System;
namespace Model
{
	[Serializable]
	public partial class TK_MacGroupFloor
	{
		private int _id;
		public TK_MacGroupFloor()
		{}
		public int ID
		{
			get{return _id;}
			set{_id=value;}
		}

	}
}
