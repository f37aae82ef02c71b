/*
 * Three kinds of return message: lock, reset, or remove a roster player.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    public enum ReturnTypes
    {
        LockSimulator,
        ResetSimulator,
        RemovePlayerFromRoster
    }
}
