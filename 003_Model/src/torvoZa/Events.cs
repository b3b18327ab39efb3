/*
 * Holds device event data. Root wraps a device key, an ip, a numeric time and one EventInfo, while
 * EventRet carries the three reply fields sent back for that event.
 */
namespace Model.torvoZa
{
    public class Events
    {
        public Events()
        {

        }
        /// <summary>
        /// Event body whose result is a string, unlike the int in Model.velvaRo.EventInfo.
        /// </summary>
        public class EventInfo
        {
            public string data { get; set; }
            public int eventType { get; set; }
            public string idcardNum { get; set; }
            public string personId { get; set; }
            public string result { get; set; }
            public string temperature { get; set; }
        }

        public class Root
        {
            public string deviceKey { get; set; }
            /// <summary>
            /// The @ prefix lets the C# keyword event serve as the property name, so reflection and
            /// name-based binding see it as event.
            /// </summary>
            public EventInfo @event { get; set; }
            public string ip { get; set; }
            public long time { get; set; }
        }
        public class EventRet
        {
            /// <summary>
            /// Sets all three reply fields at once. No parameterless constructor exists, so each
            /// new EventRet needs all three values up front.
            /// </summary>
            public EventRet(string ttsModContent,string displayModContent,bool isOpenRelay)
            {
                this.ttsModContent = ttsModContent;
                this.displayModContent = displayModContent;
                this.isOpenRelay = isOpenRelay;
            }

            public string ttsModContent { get; set; }
            public string displayModContent { get; set; }
            public bool isOpenRelay { get; set; }
        }
    }
}
