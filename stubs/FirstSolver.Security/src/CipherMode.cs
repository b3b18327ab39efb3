// Stand-in for the outside library Com.FirstSolver.Security (not served by any registry):
// only the members this project calls.
namespace Com.FirstSolver.Security
{
    public enum CipherMode
    {
        ECB,
        CBC,
        CTR,
    }
}
