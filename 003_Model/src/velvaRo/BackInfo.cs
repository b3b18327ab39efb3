/*
 * Describes the event callbacks a device posts, along with the health and ID card data they carry.
 * BackInfo, BackInfoYf and BackInfoStr share deviceKey, ip and a string time. The first two hold
 * event as a structured EventInfo, while BackInfoStr keeps it as raw text, so the event can be
 * stored before its shape is parsed. EventInfo links to EventInfo_IDCardFace through data and to
 * HealthInfoNew through healthInfo. EventInfo_IDCard is a separate card shape whose photo is
 * described by bitmap metadata rather than image text.
 */
namespace Model.velvaRo
{
    public class BackInfo
    {
        public string deviceKey { get; set; }
        /// <summary>
        /// The @ prefix makes the keyword event usable as the property name.
        /// </summary>
        public EventInfo @event { get; set; }
        public string ip { get; set; }
        /// <summary>
        /// time is a string here, while the torvoZa event root uses a long.
        /// </summary>
        public string time { get; set; }
    }
    public class HealthInfoNew
    {
        public string idCard { get; set; } 
        public string name { get; set; } 
        public string nucleicDate { get; set; } 
        public string nucleicDateTime { get; set; } 
        public string nucleicStatus { get; set; } 
        public string qrCodeStatus { get; set; } 
        public string vaccinate { get; set; } 
    }
    public class BackInfoYf
    {
        /// <summary>
        /// Adds QR text, an image and temperature fields at the top level, beside similar fields
        /// also found inside EventInfo.
        /// </summary>
        public string QRdata { get; set; }
        public string deviceKey { get; set; }
        public string errorTemperature { get; set; }
        public string img { get; set; }
        public string ip { get; set; }
        public string temperature { get; set; }
        public string time { get; set; }
        public EventInfo @event { get; set; }
    }
    public class BackInfoStr
    {
        public string deviceKey { get; set; }
        /// <summary>
        /// event is a plain string, so the raw event text can be held without binding it to
        /// EventInfo.
        /// </summary>
        public string @event { get; set; }
        public string ip { get; set; }
        public string time { get; set; }
    }
    public class EventInfo
    {
        /// <summary>
        /// img and base64Img are separate fields for the captured image.
        /// </summary>
        public string img { get; set; }
        public string base64Img { get; set; }
        public EventInfo_IDCardFace data { get; set; }
        public string errorTemperature { get; set; }
        public int eventType { get; set; }
        public string idcardNum { get; set; }
        public string idNumber { get; set; }
        public string name { get; set; }
        public string personId { get; set; }
        public string qrCode { get; set; }
        public int result { get; set; }
        public string temperature { get; set; }

        public HealthInfoNew healthInfo { get; set; }
    }

    public class EventInfo_IDCardFace
    {
        public string address { get; set; }
        public string birth { get; set; }
        /// <summary>
        /// fignerPrint keeps its spelling as the binding name. fignerPrintSize and photoSize are
        /// stored apart from the data they describe.
        /// </summary>
        public string fignerPrint { get; set; }
        public int fignerPrintSize { get; set; }
        public string idNumber { get; set; }
        public string name { get; set; }
        public string nation { get; set; }
        public string photoPath { get; set; }

        /// <summary>
        /// photoPathBase64 sits beside photoPath, so a photo may come by path or inline.
        /// </summary>
        public string photoPathBase64 { get; set; }
        public int photoSize { get; set; }
        public string sex { get; set; }
        public string signOffice { get; set; }
        public string validityDateEnd { get; set; }
        public string validityDateStart { get; set; }
    }
    public class EventInfo_IDCard
    {
        public class Photo
        {
            public int allocationByteCount { get; set; }
            public int byteCount { get; set; }
            public string config { get; set; }
            public int density { get; set; }
            public int generationId { get; set; }
            public int height { get; set; }
            /// <summary>
            /// mNativeBitmap is an int, and mutable, premultiplied and recycled are bools,
            /// recording bitmap metadata as given.
            /// </summary>
            public int mNativeBitmap { get; set; }
            public bool mutable { get; set; }
            public bool premultiplied { get; set; }
            public bool recycled { get; set; }
            public int rowBytes { get; set; }
            public int width { get; set; }
        }

        public class Root
        {
            public string address { get; set; }
            /// <summary>
            /// The birth date is split into three strings here, whereas EventInfo_IDCardFace keeps
            /// a single birth string.
            /// </summary>
            public string birthDay { get; set; }
            public string birthMonth { get; set; }
            public string birthYear { get; set; }
            public string idNumber { get; set; }
            public string name { get; set; }
            public string nation { get; set; }
            public Photo photo { get; set; }
            public string sex { get; set; }
            public string signOffice { get; set; }
            public string validityTime { get; set; }
        }
    }
}
