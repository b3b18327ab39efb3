namespace DAL.BRINEZA
{
    /// <summary>
    /// SysParam groups (SysParam.SysType) read by the BRINEZA DAL.
    /// </summary>
    public class SysParam
    {
        public enum SysGroup
        {
            设备 = 5 //设备服务器数据接口参数 (Model.WelleTra.SysParamType.Machine)
        }
    }
}
