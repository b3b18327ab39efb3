/*
 * Builds serial frames for the display and voice board as hex strings. Every public method ends in
 * Frame. Display methods pass the text through ShowFrame, which prefixes the line number, while
 * voice methods concatenate plate and text directly. All text becomes bytes through Gbk. Frame
 * prepends the packet number, address, and big-endian command and length fields, computes a CRC
 * over those bytes plus the data, and wraps the result in the AA55 header and AF trailer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DBUtility.LED
{
    /// <summary>
    /// 车牌相机485口所接LED屏和语音板的串口帧。返回16进制字符串，调用方以 encodetype "hex2string" 放进相机应答的 rs485_data。
    /// 帧格式同 OpenRight.GetGDQXDeafult 的清屏帧 AA550164002100010FF537AF：
    /// AA 55 | 包序号 | 地址 64 | 命令(2字节) | 数据长度(2字节) | 数据 | CRC16(MODBUS，高字节在前) | AF。
    /// 显示帧的数据为 行号 + GBK 文字，语音帧的数据为 GBK 文字。
    /// </summary>
    public static class LedData
    {
        /// <summary>
        /// GD屏显示文字：cmd 命令，line 行号，packetNo 包序号
        /// </summary>
        public static string SendStrGD(int cmd, int line, int packetNo, string text)
        {
            return ShowFrame(cmd, line, packetNo, text);
        }

        /// <summary>
        /// LS屏显示文字，carPlate 为本次的车牌(不显示)
        /// </summary>
        public static string SendStrLS(int cmd, int line, int packetNo, string text, string carPlate)
        {
            return ShowFrame(cmd, line, packetNo, text);
        }

        /// <summary>
        /// 同上，from 为调用处，和车牌、文字一起记入 Mitenix 日志
        /// </summary>
        public static string SendStrLS(int cmd, int line, int packetNo, string text, string carPlate, string from)
        {
            // Logs through LogManage, which swallows its own errors, so a logging failure never
            // prevents the frame from being returned.
            LogManage.WriteLogMitenix("LED", string.Format("{0}-车牌:{1} 第{2}行:{3}", from, carPlate, line, text));
            return ShowFrame(cmd, line, packetNo, text);
        }

        /// <summary>
        /// LS语音：先播车牌再播文字
        /// </summary>
        public static string SendVoicStrLS(int cmd, int packetNo, string carPlate, string text)
        {
            // No separator is inserted between plate and text, and a null plate concatenates as
            // empty.
            return Frame(cmd, packetNo, Gbk(carPlate + text));
        }

        /// <summary>
        /// LS语音：只播车牌
        /// </summary>
        public static string SendVoicStrLSChePai(int cmd, int packetNo, string carPlate)
        {
            return Frame(cmd, packetNo, Gbk(carPlate));
        }

        /// <summary>
        /// GD语音：有车牌时先播车牌再播文字，否则只播文字
        /// </summary>
        public static string SendVoicStrGDOrChePai(int cmd, int packetNo, string carPlate, string text)
        {
            // With a null plate only the text is encoded. Otherwise plate and text become one
            // continuous string.
            return Frame(cmd, packetNo, Gbk((carPlate ?? "") + text));
        }

        private static string ShowFrame(int cmd, int line, int packetNo, string text)
        {
            List<byte> data = new List<byte> { (byte)line };
            data.AddRange(Gbk(text));
            return Frame(cmd, packetNo, data.ToArray());
        }

        private static byte[] Gbk(string text)
        {
            try
            {
                // Code page 936 is GBK. Where the runtime has no provider for it, GetEncoding
                // throws and UTF-8 is used instead, which produces different bytes for Chinese
                // characters.
                return Encoding.GetEncoding(936).GetBytes(text ?? "");
            }
            catch (Exception)
            {
                return Encoding.UTF8.GetBytes(text ?? "");
            }
        }

        private static string Frame(int cmd, int packetNo, byte[] data)
        {
            // Command and data length are each split high byte first. For example, cmd 0x0102
            // gives 01 02 and 12 data bytes give 00 0C. Lengths above 65535 keep only their low 16
            // bits.
            List<byte> body = new List<byte> { (byte)packetNo, 0x64, (byte)(cmd >> 8), (byte)cmd, (byte)(data.Length >> 8), (byte)data.Length };
            body.AddRange(data);
            // CRC-16/MODBUS: start at 0xFFFF, XOR in each byte, then shift right eight times,
            // XORing 0xA001 whenever the bit shifted out was 1. The AA55 header is outside the
            // CRC; it covers the packet number through the data.
            ushort crc = 0xFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            StringBuilder sb = new StringBuilder("AA55");
            foreach (byte b in body) sb.Append(b.ToString("X2"));
            // X4 prints the CRC as four hex digits, high byte first, and AF closes the frame.
            return sb.Append(crc.ToString("X4")).Append("AF").ToString();
        }
    }
}
