namespace Model
{
    public enum EnumYzType
    {
        人脸识别 = 0,
        刷身份证 = 1,
        人证比对 = 2,
        刷二维码 = 3,
        刷健康码 = 4
    }
    public enum EnumJKM
    {
        /// <summary>
        /// -1 marks an unchecked health code, not a colour.
        /// </summary>
        代表未校验这块 = -1,
        绿码 = 0,
        黄码 = 1,
        红码 = 2
    }
    public enum WebCustom
    {
        quatelix = 0,
        zenrotra = 1,
        galvito = 2,
        solvolor = 3
    }
}
