/*
 * Enum with two members, Kharkiv as 0 and Guanajuato as 1, by declaration order.
 */
namespace Melredor.UnityXR
{
    public enum CityKey
    {
        Kharkiv,
        Guanajuato,
    }
}
