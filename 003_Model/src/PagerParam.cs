/*
 * Holds one paged query's settings and its result counts. The table, column list, filter,
 * ordering, page index and page size go in, and Total and TotalPage are plain slots for counts set
 * by the caller. Only PageIndex and PageSize check their input; the other properties accept any
 * value, including null.
 */
using System;

namespace Model
{
    public class PagerParam
    {
        #region Fileds
        /// <summary>
        /// orderfields and table have no initializer and start null, unlike filter and fields
        /// below.
        /// </summary>
        private string orderfields;
        private string table;

        private int _total;
        private int _totalPage;
        /// <summary>
        /// The default is 1, but the setter rejects only negatives, so 0 is also accepted.
        /// </summary>
        private int pageindex = 1;
        private int pagesize = 20;
        private string filter = string.Empty;
        /// <summary>
        /// A new instance has an empty filter and "*" as its field list.
        /// </summary>
        private string fields = "*";
        #endregion
        #region Constructors
		public PagerParam()
		{
		}
        #endregion

        #region Properties
        public int PageIndex
        {
            get { return pageindex; }
            set
            {
                // The throw happens before the assignment, so a rejected value leaves the previous
                // index in place.
                if (value < 0) throw new ArgumentOutOfRangeException("PageIndex", "页索引数不能小于0 ！");
                pageindex = value;
            }
        }
        public int PageSize
        {
            get { return pagesize; }
            set
            {
                // Same rule as PageIndex: only negatives throw, so a page size of 0 can be stored.
                if (value < 0) throw new ArgumentOutOfRangeException("PageSize", "页记录数不能小于0 ！");
                pagesize = value;
            }
        }
        public string OrderFields
        {
            get { return orderfields; }
            set { orderfields = value; }
        }
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        public string Fields
        {
            get { return fields; }
            set { fields = value; }
        }
        public string Table
        {
            get { return table; }
            set { table = value; }
        }
        /// <summary>
        /// Total and TotalPage are independent fields; nothing here computes TotalPage from Total
        /// and PageSize or keeps them consistent.
        /// </summary>
        public int Total
        {
            get { return _total; }
            set { _total = value; }
        }
        public int TotalPage
        {
            get { return _totalPage; }
            set { _totalPage = value; }
        }
        #endregion
    }
}
