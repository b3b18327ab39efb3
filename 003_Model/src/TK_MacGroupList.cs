/*
 * Serializable, partial record with its own ID, a HeadID, a MacIDS string, an int RightType and a
 * FloorRight string. All values are stored as given.
 */
using System;
namespace Model
{
	[Serializable]
	public partial class TK_MacGroupList
	{
		private int _id;
		private int _headid;
		private string _macids;
		private int _righttype;
		private string _floorright;
		public TK_MacGroupList()
		{}
		public int ID
		{
			get{return _id;}
			set{_id=value;}
		}
		public int HeadID
		{
			get{return _headid;}
			set{_headid=value;}
		}
		/// <summary>
		/// MacIDS is a single string, not a collection, so any separator inside it belongs to the
		/// code that builds and parses it.
		/// </summary>
		public string MacIDS
		{
			get{return _macids;}
			set{_macids=value;}
		}
		public int RightType
		{
			get{return _righttype;}
			set{_righttype=value;}
		}
		public string FloorRight
		{
			get{return _floorright;}
			set{_floorright=value;}
		}
	}
}
