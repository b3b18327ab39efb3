using System.Collections.Generic;

namespace Model.Ralsatia
{
    /// <summary>
    /// WebSocket messages of the Ralsatia terminals. Every message carries method and req_id; the
    /// server's commands use the command id (MachineOperComm.ID) as req_id and the device's
    /// replies echo it. result 0 means success, errMsg says why not.
    /// </summary>
    public class MitenixCmd
    {
        public string method { get; set; }
    }

    /// <summary>
    /// A person as the terminal stores it. PersonPicture is base64; Authority comes from
    /// MachineRight.
    /// </summary>
    public class BasePersons
    {
        public string PersonID { get; set; }
        public string PersonName { get; set; }
        public int PersonType { get; set; }
        public string IDCardNo { get; set; }
        public string ICCardID { get; set; }
        public string Password { get; set; }
        public int Authority { get; set; }
        public string PersonPicture { get; set; }
    }

    public class registerDevice
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public string ProdType { get; set; }
            public string ProdName { get; set; }
            public string DeviceVersion { get; set; }
            public string DeviceVerDate { get; set; }
        }
    }

    /// <summary>
    /// params starts set, so callers fill Timestamp directly.
    /// </summary>
    public class registerDevice_Back
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public int result { get; set; }
            public string errMsg { get; set; }
            public Params @params { get; set; } = new Params();
        }
        public class Params
        {
            public long Timestamp { get; set; }
        }
    }

    /// <summary>
    /// Root is the device's heartbeat; Root_Back its reply to pushPerson or pushRebootDevice;
    /// Root_pushChangePersons its reply to pushChangePersons, done at Progress 100.
    /// </summary>
    public class Heartbeat
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        public class Root_Back
        {
            public int req_id { get; set; }
            public int result { get; set; }
            public string errMsg { get; set; }
            public Params @params { get; set; }
        }
        public class Root_pushChangePersons : Root_Back
        {
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public int Progress { get; set; }
        }
    }

    /// <summary>
    /// Same shape as registerDevice_Back.
    /// </summary>
    public class Heartbeat_back : registerDevice_Back
    {
    }

    public class uploadRecords
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public List<Records> Records { get; set; }
        }
        /// <summary>
        /// RecordTime is a Unix time; RecordPicture is base64.
        /// </summary>
        public class Records
        {
            public string PersonID { get; set; }
            public string PersonName { get; set; }
            public long RecordTime { get; set; }
            public string RecordPicture { get; set; }
        }
    }

    public class uploadRecords_back
    {
        public int req_id { get; set; }
        public string method { get; set; }
        public int result { get; set; }
        public string errMsg { get; set; }
    }

    public class getPersonsById
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public List<Persons> Persons { get; set; }
        }
        public class Persons
        {
            public string PersonID { get; set; }
        }
    }

    public class getPersonsById_back
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public int result { get; set; }
            public string errMsg { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public int PersonCount { get; set; }
            public List<BasePersons> Persons { get; set; }
        }
    }

    /// <summary>
    /// Asks whether the device holds PersonID; the reply is loadPersonInfo_Back.
    /// </summary>
    public class loadPersonInfo
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string PersonID { get; set; }
        }
    }

    /// <summary>
    /// result 0 with a Person: the device has it; result 200 with "人员不存在": it has not.
    /// </summary>
    public class loadPersonInfo_Back
    {
        public class Root
        {
            public int req_id { get; set; }
            public int result { get; set; }
            public string errMsg { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public BasePersons Person { get; set; }
        }
    }

    /// <summary>
    /// Batch change of persons; the device then asks for each one (getPersonsById). params and
    /// its lists start set, so callers add to them directly.
    /// </summary>
    public class pushChangePersons
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; } = new Params();
        }
        public class Params
        {
            public long Timestamp { get; set; }
            public int SyncMode { get; set; }
            public List<InsertPersons> InsertPersons { get; set; } = new List<InsertPersons>();
            public List<UpdatePersons> UpdatePersons { get; set; } = new List<UpdatePersons>();
            public List<RemovePersons> RemovePersons { get; set; } = new List<RemovePersons>();
        }
        public class InsertPersons
        {
            public string PersonID { get; set; }
            public int PersonType { get; set; }
        }
        public class UpdatePersons : InsertPersons
        {
        }
        public class RemovePersons : InsertPersons
        {
        }
    }

    /// <summary>
    /// Sends one whole person.
    /// </summary>
    public class pushPerson
    {
        public class Root
        {
            public string req_id { get; set; }
            public string method { get; set; }
            public @params @params { get; set; }
        }
        public class @params
        {
            public string DeviceId { get; set; }
            public BasePersons Person { get; set; }
        }
    }

    public class pushRebootDevice
    {
        public class Root
        {
            public int req_id { get; set; }
            public string method { get; set; }
            public Params @params { get; set; }
        }
        /// <summary>
        /// Delay in seconds before the restart.
        /// </summary>
        public class Params
        {
            public int Delay { get; set; }
        }
    }

    /// <summary>
    /// Asks for every person ID the device holds; the reply is pushGetAllPersonID_Back.
    /// </summary>
    public class pushGetAllPersonID
    {
        public int req_id { get; set; }
        public string method { get; set; }
    }

    public class pushGetAllPersonID_Back
    {
        public class Root
        {
            public int req_id { get; set; }
            public int result { get; set; }
            public string errMsg { get; set; }
            public Params @params { get; set; }
        }
        public class Params
        {
            public string DeviceId { get; set; }
            public int PersonIDCount { get; set; }
            public List<string> PersonIDs { get; set; }
        }
    }
}
