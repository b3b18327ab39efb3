// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
namespace Com.FirstSolver.Security
{
    /// <summary>
    /// ANSIX923: zeros, then the pad length in the last byte. PKCS7: every pad byte is the pad length.
    /// Both always add 1..16 bytes when encrypting.
    /// </summary>
    public enum PaddingMode
    {
        ANSIX923,
        PKCS7,
    }
}
