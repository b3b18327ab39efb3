/*
 * Declares an empty Tools class in the BLL.torvoZa namespace.
 */
namespace BLL.torvoZa
{
  public  class Tools
    {
    }
}
