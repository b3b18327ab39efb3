/*
 * Describes a device settings response. Root carries code, msg, a numeric result, success as a
 * string and one Data object holding the settings. Most output behaviors come as an int Type
 * chosen together with a string Content, and several are split into a default form and a 485 form.
 * switchPlan lists scheduled switch slots, each with a week, a period and a list of time strings.
 * The types hold values only, so any meaning of the integer codes rests with whatever reads or
 * writes them.
 */
using System.Collections.Generic;

namespace Model.torvoZa
{
    public class YFF
    {
        /// <summary>
        /// One entry of switchPlan. time is a list of plain strings, so its format is not checked
        /// here.
        /// </summary>
        public class SwitchPlanItem
        {
            public int period { get; set; }
            public List<string> time { get; set; }
            public int week { get; set; }
        }

        /// <summary>
        /// Flags such as ttsEnable, maskDetect and isOpenRelay are ints rather than bools, so they
        /// carry numeric codes instead of true or false.
        /// </summary>
        public class Data
        {
            public int aliveFailedCount { get; set; }
            public int antiTamper { get; set; }
            public int audioVolume { get; set; }
            /// <summary>
            /// The 232 and 485 baud-rate modes are kept as two independent integers.
            /// </summary>
            public int baudRateModeType232 { get; set; }
            public int baudRateModeType485 { get; set; }
            /// <summary>
            /// comModContent pairs with comModType, and the two 485 fields form a parallel pair.
            /// </summary>
            public string comModContent { get; set; }
            public string comModContent485 { get; set; }
            public int comModType { get; set; }
            public int comModType485 { get; set; }
            public string companyName { get; set; }
            public int delayTimeForCloseDoor { get; set; }
            public int delayTimeForOpenDoor { get; set; }
            public string deviceName { get; set; }
            public string displayModContent { get; set; }
            /// <summary>
            /// Two stranger display settings exist, each with its own Type and Content, beside the
            /// general displayMod pair.
            /// </summary>
            public string displayModStranger2Content { get; set; }
            public int displayModStranger2Type { get; set; }
            public string displayModStrangerContent { get; set; }
            public int displayModStrangerType { get; set; }
            public int displayModType { get; set; }
            public int highQualityMode { get; set; }
            public int identifyDistance { get; set; }
            public int identifyScores { get; set; }
            /// <summary>
            /// isOpenRelay is an int here, while EventRet and EventBackInfo use a bool for a field
            /// of the same name.
            /// </summary>
            public int isOpenRelay { get; set; }
            public int isRecognitionOpen { get; set; }
            public int isSimilarEnable { get; set; }
            public int maskDetect { get; set; }
            public int multiplayerDetection { get; set; }
            public int recDisplayImageMode { get; set; }
            public int recDoubleValue { get; set; }
            public int recFailSaveSpotImage { get; set; }
            /// <summary>
            /// Settings prefixed recFail, recNoPer and recSuc form separate groups. Within each
            /// group, text settings come as a Type integer with a matching Content string.
            /// </summary>
            public string recFailWiegandContent { get; set; }
            public int recFailWiegandType { get; set; }
            public int recModeIdcardScene { get; set; }
            /// <summary>
            /// recNoPer has both a default and a 485 serial pair, matching the comMod split above.
            /// </summary>
            public string recNoPerComModeContent { get; set; }
            public string recNoPerComModeContent485 { get; set; }
            public int recNoPerComModeType { get; set; }
            public int recNoPerComModeType485 { get; set; }
            public string recNoPerDisplayText1Content { get; set; }
            public int recNoPerDisplayText1Type { get; set; }
            public string recNoPerDisplayText2Content { get; set; }
            public int recNoPerDisplayText2Type { get; set; }
            public int recNoPerRelayType { get; set; }
            public int recNoPerSaveSpotImage { get; set; }
            public string recNoPerTtsModeContent { get; set; }
            public int recNoPerTtsModeType { get; set; }
            public string recNoPerWiegandContent { get; set; }
            public int recNoPerWiegandType { get; set; }
            public int recRank { get; set; }
            public int recStrangerTimesThreshold { get; set; }
            public int recStrangerType { get; set; }
            public string recSucDisplayText2Content { get; set; }
            public int recSucDisplayText2Type { get; set; }
            public int recSucSaveSpotImage { get; set; }
            public string recSucWiegandContent { get; set; }
            public int recSucWiegandType { get; set; }
            public int recType { get; set; }
            public int regInterval { get; set; }
            public int relaySwitch { get; set; }
            public int repeatRegEnable { get; set; }
            public int saveIdentifyTime { get; set; }
            public int saveRegisterPhoto { get; set; }
            public int screenSaverTime { get; set; }
            /// <summary>
            /// serialOut also splits into a default and a 485 variant, each with its own mode and
            /// content.
            /// </summary>
            public string serialOutContent { get; set; }
            public string serialOutContent485 { get; set; }
            public int serialOutMode { get; set; }
            public int serialOutMode485 { get; set; }
            public int showDeviceKey { get; set; }
            public int showDeviceVersion { get; set; }
            public int showIp { get; set; }
            public int showPeopleNum { get; set; }
            public int spotImageSize { get; set; }
            public int switchMode { get; set; }
            /// <summary>
            /// switchPlan starts null, so an empty schedule and no schedule are different values.
            /// </summary>
            public List<SwitchPlanItem> switchPlan { get; set; }
            public int ttsEnable { get; set; }
            public string ttsModContent { get; set; }
            public string ttsModStrangerContent { get; set; }
            public int ttsModStrangerType { get; set; }
            public int ttsModType { get; set; }
            public int wgInputContentType { get; set; }
            public int wgInputType { get; set; }
        }

        public class Root
        {
            /// <summary>
            /// code is a string and result is an int, so both forms of status travel together.
            /// </summary>
            public string code { get; set; }
            public Data data { get; set; }
            public string msg { get; set; }
            public int result { get; set; }
            /// <summary>
            /// success is a string here, unlike the bool success in YFResult, so any check on it
            /// must compare text.
            /// </summary>
            public string success { get; set; }
        }
    }
}
