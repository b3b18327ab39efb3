/*
 * Selects how IniSM4Key decodes the key and IV strings.
 */
namespace DBUtility
{
    /// <summary>
    /// 加解密来源，
    /// 京东的密钥是经过了Base64字符了
    /// 四方的密钥没有经过Base64编码
    /// </summary>
    public enum JKMSource
    {
        JDD = 0,
        FJM = 1,
    }
}
