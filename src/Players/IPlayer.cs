/*
 * A player's account type, credentials, phone number and local profile in one read view. Only the
 * GUID, the security token and the token expiration can be written through it. The account type,
 * email, password, phone number and local name, handedness and handicap are read-only.
 */
namespace PRIBEVIO.E6.Players
{
    public interface IPlayer
    {
        E6UserType E6UserType { get; }
        string E6Guid { get; set; }
        string E6SecurityToken { get; set; }
        System.DateTime E6SecurityTokenExpiration { get; set; }
        string E6FullUserEmail { get; }
        string E6FullUserPassword { get; }
        PhoneNumberE6 E6LimitedUserPhoneNumber { get; }
        string FSXUsername { get; }
        string FSXPassword { get; }
        string LocalPlayerName { get; }
        PRIBEVIO.SDK.Handedness LocalPlayerHandedness { get; }
        int LocalPlayerHandicap { get; }
    }
}
