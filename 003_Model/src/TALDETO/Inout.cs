/*
 * Describes a nested plate-recognition alarm message as plain property bags with no behavior. The
 * object path runs from Root to AlarmInfoPlate, then to result, PlateResult, timeStamp and finally
 * Timeval. Every level is a separate reference that stays null unless something assigns it.
 * Property names keep the payload's casing, so a name-matching serializer binds each one to the
 * key with the same spelling.
 */
using System.Collections.Generic;

namespace Model.TALDETO
{
    public class Inout
    {
        /// <summary>
        /// Holds the same moment in two ways, as sec with usec and as the broken-down dec fields.
        /// Nothing here keeps the two in agreement.
        /// </summary>
        public class Timeval
        {
            public int decday { get; set; }
            public int dechour { get; set; }
            public int decmin { get; set; }
            public int decmon { get; set; }
            public int decsec { get; set; }
            public int decyear { get; set; }
            public long sec { get; set; }
            public int usec { get; set; }
        }

        public class TimeStamp
        {
            public Timeval Timeval { get; set; }
        }

        public class PlateResult
        {
            public int bright { get; set; }
            public int carBright { get; set; }
            public int carColor { get; set; }
            public int colorType { get; set; }
            public int colorValue { get; set; }
            public int confidence { get; set; }
            public int direction { get; set; }
            /// <summary>
            /// gioouts is a list reference that starts null rather than empty.
            /// </summary>
            public List<string> gioouts { get; set; }
            public string imageFile { get; set; }
            /// <summary>
            /// imageFileLen is stored apart from imageFile and is not derived from it.
            /// </summary>
            public int imageFileLen { get; set; }
            public int isoffline { get; set; }
            public string license { get; set; }
            public int license_ext_type { get; set; }
            public int plateid { get; set; }
            public TimeStamp timeStamp { get; set; }
            public int triggerType { get; set; }
            public int type { get; set; }
        }

        public class Result
        {
            public PlateResult PlateResult { get; set; }
        }

        public class AlarmInfoPlate
        {
            public int channel { get; set; }
            public string deviceName { get; set; }
            public string ipaddr { get; set; }
            public Result result { get; set; }
            public string serialno { get; set; }
            public string user_data { get; set; }
        }

        public class Root
        {
            public AlarmInfoPlate AlarmInfoPlate { get; set; }
        }
    }
}
