/*
 * Three reply envelopes share code, msg, result and a bool success. YFResultStr has no data,
 * YFResult holds data as a string, and YFResultObj<T> types data by its argument, so one envelope
 * shape can carry any payload type.
 */
namespace Model.torvoZa
{
    public class YFResultStr
    {
        public string code { get; set; }
        public string msg { get; set; }
        public int result { get; set; }
        public bool success { get; set; }
    }
    public class YFResult
    {
        public string code { get; set; }
        public string data { get; set; }
        public string msg { get; set; }
        public int result { get; set; }
        public bool success { get; set; }
    }

    public class YFResultObj<T>
    {
        public string code { get; set; }
        public T data { get; set; }
        public string msg { get; set; }
        public int result { get; set; }
        public bool success { get; set; }
    }

}
