namespace Model
{
    public enum EnumYzType
    {
        人脸识别 = 0,
        刷身份证 = 1,
        人证比对 = 2,
        刷二维码 = 3,
        刷健康码 = 4,
        // Other names callers use; stored as the int YzType, so each takes the kind it records.
        Face = 0, FaceYz = 0, 人脸 = 0, 人脸E7Back = 0, 卡验证 = 0, WuTp = 0, 访客 = 0,
        IDCard = 1, IdcardYz = 1, OnlyIDCard = 1, 身份证 = 1, 身份 = 1, 陌生人online = 1, Card = 1,
        IDFace = 2, IntChecksExamIdcardYz = 2, OnlyIDCardFace2 = 2, 身份证加人脸 = 2, 人脸验证 = 2,
        人脸比闸机脸凭证 = 2, CardTp = 2,
        QRcode = 3, Qrcode = 3, Qrc = 3, 二维码 = 3, Code = 3,
        健康码 = 4, 扫健康码 = 4, 人脸健康码 = 4
    }
    public enum EnumJKM
    {
        /// <summary>
        /// -1 marks an unchecked health code, not a colour.
        /// </summary>
        代表未校验这块 = -1,
        绿码 = 0,
        黄码 = 1,
        红码 = 2,
        // Other names callers use; stored as the int JKM, so each takes the colour it records.
        UnKnow = -1, 未知 = -1, Error = -1, Wu = -1, 无法获取用户健康状态 = -1,
        Pass = 0, Success = 0, Lv = 0, 校验成功 = 0,
        Hz = 1, CChangeM = 1, 不允许通行 = 1,
        Red = 2, Hong = 2, Forbid = 2
    }
    public enum WebCustom
    {
        quatelix = 0,
        zenrotra = 1,
        galvito = 2,
        solvolor = 3,
        // quadarel, 一威橙科技 and 考勤 are matched by name, LTP8 by number.
        quadarel = 4,
        一威橙科技 = 5,
        考勤 = 6,
        LTP8 = 8
    }
    // These two are compared with Global.interType (appSetting SiteAndAttendance): 1 is site mode.
    public enum HRInterfaceOuterType
    {
        GongDi = 1
    }
    public enum EnumMachineYzList
    {
        KqLTProFz = 1
    }
}
