/*
 * Argument passed to a thread-pool callback: a table plus an inclusive row range and group order.
 * The one-argument constructor leaves dt null, which Beta treats as nothing to do.
 */
using System.Data;

namespace BLL.WO
{
    public class TaskSomeState
    {
        public int Cookie;
        public DataTable dt, dtDept;
        public int RowStart;
        public int RowEnd;
        public int GroupOrder;

        public TaskSomeState(int _Cookie, DataTable _dt, int _RowStart, int _RowEnd,int _GroupOrder)
        {
            Cookie = _Cookie;
            dt = _dt;
            RowStart = _RowStart;
            RowEnd = _RowEnd;
            GroupOrder = _GroupOrder;
        }
        public TaskSomeState(int _Cookie)
        {
            Cookie = _Cookie;
        }
    }
}
