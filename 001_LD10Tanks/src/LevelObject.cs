/*
 * Declares two enums, one for tank gun variants and one for wall variants.
 */
namespace LD10Tanks
{
    public enum TankType
    {
        Gun1, Gun2, Gun3, Gun4, Gun5
    }
    public enum WallType
    {
        Normal,
        Tall,
        HoleShallow,
        HoleDeep,
    }
}
