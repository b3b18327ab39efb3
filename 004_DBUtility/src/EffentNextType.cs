/*
 * Lists the follow-up behaviours after a transaction step, with None as the default zero value.
 */
namespace DBUtility
{
    /// <summary>
    /// 事物后的影响范围
    /// </summary>
    public enum EffentNextType
    {
        WhenHaveContine = 1, //必须要有Next事件才执行合同操作该类型执行CommandText的第一条!
        WhenNoHaveContine = 2, //必须在没有Next事件的情况下执行该事件
        ExcuteEffectRows = 3,//影响的行数
        SolicitationEvent = 4,//主动执行
        None = 0
    }
}
