/*
 * Lists the numeric command codes that the terminal handling code compares against. Each member's
 * value is the code itself, so casting between int and DevCommand converts directly in either
 * direction.
 */
namespace Model.MegVii
{
    public class DevSDK
    {
        /// <summary>
        /// MachineOperComm.CommandNum values the MegVii terminals handle; same codes as
        /// Model.EnuCommandNum.
        /// </summary>
        public enum DevCommand
        {
            GET_DEVICE_TIME = 100,
            GET_ALLLOG_DATA = 101,
            GET_NEWLOG_DATA = 102,
            /// <summary>
            /// 203 falls outside the 100 to 150 run of the other codes, and it has to match exactly
            /// for the cast to land on this member.
            /// </summary>
            GET_TODAYLOG_DATA = 203,
            LW_INIT_USER = 105,
            LW_DELETE_USER = 106,
            LW_CLEAR_USER = 107,
            SEND_CLEAR_LOG = 111,
            LW_RESTART = 114,
            UPGRADE_DEVICE = 117,
            GET_USER_INDEX = 133,
            SEND_SET_NORMAL_DOOR_TIME = 150
        }
    }
}
