// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// Common part of AES and SM4: ECB, CBC and CTR over a BouncyCastle block engine, padding done here.
    /// TransformBlock chains across calls; TransformFinalBlock ends the message and resets the chain to the IV,
    /// so the next message starts afresh. In CTR mode with no IV the counter block starts at ivOffset.
    /// </summary>
    public abstract class BlockCipherBase : IDisposable
    {
        private readonly CipherDirection direction;
        private readonly CipherMode mode;
        private readonly PaddingMode padding;
        private readonly uint ivOffset;
        private IBlockCipher cipher;
        private readonly List<byte> pending = new List<byte>();

        protected BlockCipherBase(CipherDirection direction, CipherMode mode, PaddingMode padding, uint ivOffset)
        {
            this.direction = direction;
            this.mode = mode;
            this.padding = padding;
            this.ivOffset = ivOffset;
        }

        protected abstract IBlockCipher CreateEngine();

        public void Initialize(byte[] key, byte[] iv)
        {
            IBlockCipher engine = CreateEngine();
            ICipherParameters param = new KeyParameter(key);
            if (mode == CipherMode.ECB)
            {
                cipher = engine;
            }
            else if (mode == CipherMode.CBC)
            {
                cipher = new CbcBlockCipher(engine);
                param = new ParametersWithIV(param, iv);
            }
            else
            {
                cipher = new SicBlockCipher(engine);
                if (iv == null)
                {
                    iv = new byte[engine.GetBlockSize()];
                    for (int i = 0; i < 4; i++) iv[iv.Length - 1 - i] = (byte)(ivOffset >> (8 * i));
                }
                param = new ParametersWithIV(param, iv);
            }
            cipher.Init(direction == CipherDirection.ENCRYPT || mode == CipherMode.CTR, param);
            pending.Clear();
        }

        /// <summary>
        /// Transforms every whole block of what has been given so far and keeps the rest for later.
        /// </summary>
        public void TransformBlock(byte[] input, int offset, int count, List<byte> output)
        {
            Append(input, offset, count);
            int bs = cipher.GetBlockSize();
            int whole = pending.Count / bs * bs;
            output.AddRange(Process(pending.GetRange(0, whole).ToArray()));
            pending.RemoveRange(0, whole);
        }

        /// <summary>
        /// Transforms the rest of the message with padding (none in CTR mode).
        /// False when decrypting input that is not whole blocks or whose padding is wrong.
        /// </summary>
        public bool TransformFinalBlock(byte[] input, int offset, int count, List<byte> output)
        {
            Append(input, offset, count);
            int bs = cipher.GetBlockSize();
            byte[] data = pending.ToArray();
            pending.Clear();
            try
            {
                if (mode == CipherMode.CTR)
                {
                    byte[] full = new byte[(data.Length + bs - 1) / bs * bs];
                    Array.Copy(data, full, data.Length);
                    byte[] result = Process(full);
                    for (int i = 0; i < data.Length; i++) output.Add(result[i]);
                    return true;
                }
                if (direction == CipherDirection.ENCRYPT)
                {
                    int n = bs - data.Length % bs;
                    byte[] full = new byte[data.Length + n];
                    Array.Copy(data, full, data.Length);
                    for (int i = data.Length; i < full.Length; i++)
                        full[i] = (padding == PaddingMode.PKCS7 || i == full.Length - 1) ? (byte)n : (byte)0;
                    output.AddRange(Process(full));
                    return true;
                }
                if (data.Length % bs != 0) return false;
                byte[] plain = Process(data);
                if (plain.Length == 0) return true;
                int pad = plain[plain.Length - 1];
                if (pad < 1 || pad > bs) return false;
                for (int i = plain.Length - pad; i < plain.Length - 1; i++)
                    if (plain[i] != (padding == PaddingMode.PKCS7 ? pad : 0)) return false;
                for (int i = 0; i < plain.Length - pad; i++) output.Add(plain[i]);
                return true;
            }
            finally
            {
                cipher.Reset();
            }
        }

        private void Append(byte[] input, int offset, int count)
        {
            if (input == null) return;
            for (int i = offset; i < offset + count; i++) pending.Add(input[i]);
        }

        private byte[] Process(byte[] data)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i += cipher.GetBlockSize())
                cipher.ProcessBlock(data, i, result, i);
            return result;
        }

        public void Dispose() { }
    }
}
