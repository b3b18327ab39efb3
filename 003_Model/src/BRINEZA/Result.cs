namespace Model.BRINEZA
{
    /// <summary>
    /// Reply of the BRINEZA and MegVii handlers. As in Model.FaceLock.Roots, result carries the
    /// EnumResult number; data and lib_id are set only with the person a box returned.
    /// </summary>
    public class Result
    {
        public Result(EnumResult result, string msg, object data = null, int lib_id = 0)
        {
            this.result = (int)result;
            this.msg = msg;
            this.data = data;
            this.lib_id = lib_id;
        }

        public int result { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public int lib_id { get; set; }
    }
}
