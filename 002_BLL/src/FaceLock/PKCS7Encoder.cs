/*
 * Builds and strips padding for a 32-byte block. encode returns the pad bytes to append to data of
 * a given length, and decode removes as many bytes as the last byte's value.
 */
using Org.BouncyCastle.Utilities;
using System.Text;

namespace BLL.FaceLock
{
    public class PKCS7Encoder
    {
        public int BLOCK_SIZE = 32;
        public byte[] encode(int count)
        {

            // For count 20 this gives 12 bytes of value 12, and a multiple of 32 gives a full
            // block of 32.
            int amountToPad = BLOCK_SIZE - (count % BLOCK_SIZE);
            if (amountToPad == 0)
            {
                amountToPad = BLOCK_SIZE;
            }
            char a = chr(amountToPad);
            string tmp = null;
            for (int index = 0; index < amountToPad; index++)
            {
                tmp += a;
            }
            return Encoding.UTF8.GetBytes(tmp);
        }
        public byte[] decode(byte[] decrypted)
        {
            int pad = (int)decrypted[decrypted.Length - 1];
            // A last byte outside 1 to 32 is treated as no padding.
            if (pad < 1 || pad > 32)
            {
                pad = 0;
            }
            return Arrays.CopyOfRange(decrypted, 0, decrypted.Length - pad);
        }
        public char chr(int a)
        {
            byte target = (byte)(a & 0xFF);
            return (char)target;
        }
    }
}
