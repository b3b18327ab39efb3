/*
 * Decrypts a Base64 AES-CBC message whose key is also Base64 and whose IV is the key's first 16
 * bytes. The plaintext is then unpacked: the 32-byte padding is stripped and 16 leading bytes are
 * skipped. Four big-endian bytes then give the message length, the message follows, and the
 * remaining bytes form a trailing identifier. Any failure returns null.
 */
using System;
using System.Text;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using System.Security.Cryptography;

namespace BLL.FaceLock
{
    public class Test
    {

        public string decrypt(string text, string key)
        {

            byte[] decrypted;
            try
            {
                // The decoded key must be 16, 24 or 32 bytes, or setting Key throws and the method
                // returns null.
                byte[] aesKey = Base64.Decode(Encoding.UTF8.GetBytes(key));
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.BlockSize = 128;
                    aes.Key = aesKey;
                    aes.Mode = CipherMode.CBC;
                    // Padding is None because PKCS7Encoder.decode removes the 32-byte block
                    // padding afterwards.
                    aes.Padding = PaddingMode.None;
                    aes.IV = Arrays.CopyOfRange(aesKey, 0, 16);//AES的IV 是密钥的前16个字节

                    using(ICryptoTransform decryptor = aes.CreateDecryptor()) 
                    {
                        byte[] base64Decoded = Base64.Decode(Encoding.UTF8.GetBytes(text));
                        byte[] decryptedPadded = decryptor.TransformFinalBlock(base64Decoded, 0, base64Decoded.Length);

                        //清理
                        aes.Clear();
                        decrypted = decryptedPadded;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            string sourceStr = null;
            byte[] pads;
            byte[] netOrder;
            int sourceLen;
            try
            {
                pads = new PKCS7Encoder().decode(decrypted);
                netOrder = Arrays.CopyOfRange(pads, 16, 20);
                sourceLen = recoverNetworkBytesOrder(netOrder);
                sourceStr = Encoding.UTF8.GetString(Arrays.CopyOfRange(pads, 20, 20 + sourceLen));
                string sourceAppid = Encoding.UTF8.GetString(Arrays.CopyOfRange(pads, 20 + sourceLen, pads.Length));
            }
            catch (Exception)
            {
                return null;
            }

            return sourceStr;
        }

        /// <summary>
        /// Reads four bytes as a big-endian value: {0,0,1,2} gives 258.
        /// </summary>
        public int recoverNetworkBytesOrder(byte[] orderBytes)
        {
            int sourceLength = 0;
            for (int i = 0; i < 4; i++)
            {
                sourceLength <<= 8;
                sourceLength |= orderBytes[i] & 0xff;
            }
            return sourceLength;
        }
    }
}
