/*
 * The two kinds of user account a player can have: limited or full.
 */
namespace PRIBEVIO.E6.Players
{
    public enum E6UserType
    {
        Limited,
        Full
    }
}
