namespace BLL.velvaRo
{
    /// <summary>
    /// 设备回调的事件类型(event.eventType),5 为人脸/身份证比对事件,与各回调处理里的 eventType == 5 相同
    /// </summary>
    public enum EventTypeEnum
    {
        full_empty = 5
    }

    /// <summary>
    /// 人证比对结果(event.result):1 成功,2 失败
    /// </summary>
    public enum FaceCompareResult
    {
        成功 = 1,
        失败 = 2
    }
}
