/*
 * Carries two string keys and two address strings; no value is checked or formatted here.
 */
namespace Model
{
    public class AddPsUrl
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string url { get; set; }
        public string wsurl { get; set; }
    }
}
