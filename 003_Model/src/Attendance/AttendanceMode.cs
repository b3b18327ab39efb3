/*
 * Plain data shapes: timing values in Init, and in Root a success flag, error text and an untyped
 * Result.
 */
namespace Model.Attendance
{
    public class Init
    {
        public int ErrorDelay { get; set; }
        public int Delay { get; set; }
        public int OpStamp { get; set; }
    }

    public  class Root
    {
        public object Result { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
