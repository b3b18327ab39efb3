namespace DAL.WelleTra
{
    /// <summary>
    /// OperSing values written to cyMacEmp by Updata: 1 done, -100 failed (0 pending, 100 running).
    /// </summary>
    public static class CommandStatus
    {
        public const int Success = 1;
        public const int ReturnErr = -100;
    }
}
