/*
 * Units of measure numbered explicitly from 1, so reordering keeps values.
 */
namespace _jalroVo
{
    public enum  UnitaDiMisuraBase
    {
        METRI = 1,
        CENTIMETRI = 2,

        CHILI = 3,
        GRAMMI = 4,
        Kv = 5,
        Ki = 6,

        M2 = 7
    };
}
