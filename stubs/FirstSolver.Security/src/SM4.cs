// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// SM4 (128-bit key) through BouncyCastle's SM4Engine.
    /// </summary>
    public class SM4 : BlockCipherBase
    {
        public SM4(CipherDirection direction, CipherMode mode, PaddingMode padding)
            : base(direction, mode, padding, 0) { }

        protected override IBlockCipher CreateEngine()
        {
            return new SM4Engine();
        }
    }
}
