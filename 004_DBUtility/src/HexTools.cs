/*
 * Converts between bytes and uppercase hexadecimal text. One method decodes Base64 and prints the
 * bytes as hex, and the other parses hex text back into bytes.
 */
using System;
using System.Text;

namespace DBUtility
{
    /// <summary>
    /// 16进制字符串工具
    /// </summary>
    public static class HexTools
    {
        /// <summary>
        /// Base64 字符串解码后转为16进制字符串(大写)
        /// </summary>
        public static string HexStringSToByteArray1(string base64Str)
        {
            byte[] bytes = Convert.FromBase64String(base64Str);
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // X2 writes two uppercase digits per byte, so byte 10 becomes "0A" and the output
                // is always twice the byte count.
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 16进制字符串转字节数组(忽略空格，奇数长度末尾补0)
        /// </summary>
        public static byte[] strToToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += "0";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
    }
}
