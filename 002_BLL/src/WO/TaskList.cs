/*
 * Describes one slice of a row table for a worker: Order is the 1-based slice number, and RowStart
 * and RowEnd are inclusive zero-based row indexes, as produced by YunModel.GetTaskList. The
 * properties simply wrap their backing fields.
 */
namespace BLL.WO
{
    public class TaskList
    {
        private int _Order;
        private int _RowStart;
        private int _RowEnd;

        public TaskList(int _Order, int _RowStart, int _RowEnd)
        {
            Order = _Order;
            RowStart = _RowStart;
            RowEnd = _RowEnd;
        }

        /// <summary>
        /// 次序
        /// </summary>
        public int Order
        {
            get { return _Order; }
            set { _Order = value; }
        }
        /// <summary>
        /// 起始行
        /// </summary>
        public int RowStart
        {
            get { return _RowStart; }
            set { _RowStart = value; }
        }
        /// <summary>
        /// 结束行
        /// </summary>
        public int RowEnd
        {
            get { return _RowEnd; }
            set { _RowEnd = value; }
        }
    }
}
