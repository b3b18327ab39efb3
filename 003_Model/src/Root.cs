/*
 * Envelope of an int Result, a string Content and a string Msg; Content holds text, not a typed
 * object.
 */
namespace Model
{
    /// <summary>
    /// Json父Model,和subcribe同级（父json类型只支持成功－失败－指令，没有subject）
    /// </summary>
    public class Root
    {
        public int Result { get; set; }

        public string Content { get; set; }

        public string Msg { get; set; }
    }
}
