/*
 * Serializable record of a machine entry. It holds an int ID, a Code and a Name, an IP string with
 * an int Port, a MachineID, an int Floors and a free-text Remark. Each value is passed straight
 * through to its private field. The class is partial, so other declarations of TK_Mac can add
 * members.
 */
using System;
namespace Model
{
    [Serializable]
    public partial class TK_Mac
    {
        private int _id;
        private string _code;
        private string _name;
        private string _ip;
        private int _port;
        private int _machineid;
        private int _floors;
        private string _remark;
        public TK_Mac()
        { }
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// IP is a plain string and Port a plain int with no range check. A port outside 0–65535,
        /// or an IP in any text form, is accepted here as given.
        /// </summary>
        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        public int MachineID
        {
            get { return _machineid; }
            set { _machineid = value; }
        }
        public int Floors
        {
            get { return _floors; }
            set { _floors = value; }
        }
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
