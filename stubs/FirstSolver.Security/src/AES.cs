// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// AES (128/192/256-bit key by key length) through BouncyCastle's AesEngine.
    /// </summary>
    public class AES : BlockCipherBase
    {
        public AES(CipherDirection direction, CipherMode mode, PaddingMode padding, uint ivOffset)
            : base(direction, mode, padding, ivOffset) { }

        protected override IBlockCipher CreateEngine()
        {
            return new AesEngine();
        }
    }
}
