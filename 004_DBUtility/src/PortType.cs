/*
 * Lists the two transport protocols a port can use: TCP or UDP.
 */
namespace DBUtility
{
    /// <summary>
    /// 端口类型
    /// </summary>
    public enum PortType
    {
        TCP = 0,
        UDP = 1,
    }
}
