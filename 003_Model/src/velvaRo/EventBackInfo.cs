/*
 * Builds reply objects a device shows after an event. EventBackInfo defaults to an open relay, an
 * empty image, the green color name and a display time. EventBackInfo_E8 uses ints for relay and
 * result plus a success flag. EventBackInfoJKM adds health-code fields, all of which start as
 * empty strings except the fixed title. No constructor sets ttsModContent or displayModContent, so
 * they stay null until a caller fills them.
 */
namespace Model.velvaRo
{
    public class EventBackInfo
    {
        public EventBackInfo(int _displayModTime)
        {
            displayModTime = _displayModTime;
            isOpenRelay = true;
            imgBase64 = "";
            // ToString on an enum value yields its member name, so displayModColor holds the text
            // green.
            displayModColor = EnumColor.green.ToString() ;
        }

        public EventBackInfo()
        {
            // The parameterless form uses 3 for displayModTime, while the other form takes the
            // value as given.
            displayModTime = 3;
            isOpenRelay = true;
            imgBase64 = "";
            displayModColor = EnumColor.green.ToString();
        }

        public string ttsModContent { get; set; }
        public string displayModContent { get; set; }
        public bool isOpenRelay { get; set; }
        public string displayModColor { get; set; }
        public string imgBase64 { get; set; }
        public int displayModTime { get; set; }
    }
    public class EventBackInfo_E8
    {
        public EventBackInfo_E8(int _displayModTime)
        {
            displayModTime = _displayModTime;
            // isOpenRelay and result are ints here, both set to 1, rather than bools.
            isOpenRelay = 1;
            result = 1;
            success = true;
        }

        public EventBackInfo_E8()
        {
            displayModTime = 3;
            isOpenRelay = 1;
            result = 1;
            success = true;
        }

        public string ttsModContent { get; set; }
        public string displayModContent { get; set; }
        public int isOpenRelay { get; set; }
        public int result { get; set; }
        public bool success { get; set; }
        public int displayModTime { get; set; }
    }
    public class EventBackInfoJKM : EventBackInfo
    {
        /// <summary>
        /// The optional argument defaults to 0 and goes to the int constructor. So new
        /// EventBackInfoJKM() gives displayModTime 0, not the 3 of the parameterless base.
        /// </summary>
        public EventBackInfoJKM(int _displayModTime = 0) : base(_displayModTime)
        {
            title = "疫情防控人人有责";
            qrCodeStatus = "";
            qrCodeMsg = "";
            vaccinate = "";
            vaccinateDate = "";
            nucleicStatus = "";
            nucleicDate = "";
            stopOverCity = "";
            name = "";
            idCard = "";
        }
        public string title { get; set; }
        public string qrCodeStatus { get; set; }
        public string qrCodeMsg { get; set; }
        public string vaccinate { get; set; }
        public string vaccinateDate { get; set; }
        public string nucleicStatus { get; set; }
        public string nucleicDate { get; set; }
        public string stopOverCity { get; set; }
        public string name { get; set; }
        public string idCard { get; set; }
    }
}
