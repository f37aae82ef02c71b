/*
 * Results of adding a player: success or one of four distinct failure causes.
 */
namespace PRIBEVIO.E6.Players
{
    public enum AddPlayerResult
    {
        Success,
        FSXLoginFailed,
        E6UpsertFailed,
        E6EmailAlreadyExistsLocally,
        E6PhoneNumberAlreadyExistsLocally
    }
}
