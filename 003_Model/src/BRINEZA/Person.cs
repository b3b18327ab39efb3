using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Model.BRINEZA
{
    /// <summary>
    /// Body relayed as is between the caller and the AI box: every JSON field is kept.
    /// </summary>
    public class Relay
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}

namespace Model.BRINEZA.Person
{
    /// <summary>
    /// Person paths of the box's web API (login is /api/v1/user/login).
    /// </summary>
    public static class Url
    {
        public static string add(int lib_id) { return "/api/v1/lib/" + lib_id + "/person"; }
        public static string upt(int lib_id) { return "/api/v1/lib/" + lib_id + "/person"; }
        public static string get(int lib_id) { return "/api/v1/lib/" + lib_id + "/person/query"; }
        public static string del { get { return "/api/v1/person"; } }
    }

    public class Persons : Relay { }
    public class UpdPerson : Relay { }
    public class DelPer : Relay { }
    /// <summary>
    /// Query filter, {"page":1,"size":100} when the caller sends none.
    /// </summary>
    public class GetPer : Relay { }
    public class data : Relay { }
    public class GetData : Relay { }

    /// <summary>
    /// Box reply; code 200 is success, otherwise msg says why.
    /// </summary>
    public class Root
    {
        public int code { get; set; }
        public data data { get; set; }
        public string msg { get; set; }
    }

    public class GetRoot
    {
        public int code { get; set; }
        public GetData data { get; set; }
        public string msg { get; set; }
    }

    public class DelRoot
    {
        public int code { get; set; }
        public string msg { get; set; }
    }
}

namespace Model.BRINEZA.Personlib
{
    /// <summary>
    /// Face-library path of the box's web API: GET lists, POST creates.
    /// </summary>
    public static class Url
    {
        public static string get { get { return "/api/v1/lib"; } }
        public static string add { get { return "/api/v1/lib"; } }
    }

    public class ACdate : Relay { }

    /// <summary>
    /// lib_type 2 is a whitelist library.
    /// </summary>
    public class Gdata
    {
        public int lib_id { get; set; }
        public int lib_type { get; set; }
    }

    public class GRoot
    {
        public int code { get; set; }
        public List<Gdata> data { get; set; }
        public string msg { get; set; }
    }

    public class ARoot
    {
        public int code { get; set; }
        public AData data { get; set; }
        public string msg { get; set; }
    }

    public class AData
    {
        public int lib_id { get; set; }
    }
}
