/*
 * Records per lot when its counts last changed, with a separate sendTime, for change polling.
 */
using System;

namespace DAL.ElveDorLocal
{
    public class ParkChangeTime
    {
        public ParkChangeTime(string _parkID, DateTime _changeTime)
        {
            parkID = _parkID;
            changeTime = _changeTime;
            // The two-argument form defaults sendTime to 2000-01-01.
            sendTime = new DateTime(2000, 1, 1);
        }

        public ParkChangeTime(string _parkID, DateTime _changeTime, DateTime _sendTime)
        {
            parkID = _parkID;
            changeTime = _changeTime;
            sendTime = _sendTime;
        }

        public DateTime changeTime { get; set; }

        public DateTime sendTime { get; set; }

        public string parkID { get; set; }

    }
}
