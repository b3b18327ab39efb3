/*
 * Command envelope. GetRequest holds a result code, a message and a RootR, which gathers the
 * commands by kind. Each command carries comid and comtype; Servertime adds a time string and
 * Startdev adds start.
 */
using System.Collections.Generic;

namespace Model
{
    public class GetRequest
    {
        public int result { get; set; }

        public RootR content { get; set; }

        public string msg { get; set; }

    }
    public class RootR
    {
        public int comcount { get; set; }

        public List<AddempsItem> addemps { get; set; }

        public List<DeleteempsItem> deleteemps { get; set; }

        /// <summary>
        /// deleteallemps, servertime, startdev and downjl each hold one command, not a list as the
        /// others do.
        /// </summary>
        public Deleteallemps deleteallemps { get; set; }

        public List<DownempsItem> downemps { get; set; }

        public Servertime servertime { get; set; }

        public Startdev startdev { get; set; }

        public Downjl downjl { get; set; }
    }

    public class Servertime
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string time { get; set; }
    }

    public class Startdev
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string start { get; set; }
    }
}
