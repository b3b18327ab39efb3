// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using System;
using Org.BouncyCastle.Crypto.Digests;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// SM3 hash through BouncyCastle's SM3Digest.
    /// </summary>
    public class SM3 : IDisposable
    {
        private readonly SM3Digest digest = new SM3Digest();

        public void BlockUpdate(byte[] input)
        {
            digest.BlockUpdate(input, 0, input.Length);
        }

        public void Update(byte input)
        {
            digest.Update(input);
        }

        /// <summary>
        /// The 32-byte hash; the digest starts over afterwards.
        /// </summary>
        public byte[] DoFinal()
        {
            byte[] output = new byte[digest.GetDigestSize()];
            digest.DoFinal(output, 0);
            return output;
        }

        public void Dispose() { }
    }
}
