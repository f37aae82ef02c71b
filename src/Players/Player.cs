/*
 * Builds a player from a PlayerData by assigning each of its fields at construction, so setting a
 * PlayerData property afterwards does not change the player. Only E6Guid, the security token and
 * its expiry can be set later; the rest are fixed. Each player owns a PlayerSession made with the
 * given Foresight token, and that session holds its open Foresight game.
 */
namespace PRIBEVIO.E6.Players
{
    /// <summary>
    /// A player made from its details and its Foresight sign-in token.
    /// </summary>
    public class Player : IPlayer
    {
        public Player(PlayerData data, string fsxLoggedInToken)
        {
            E6UserType = data.E6UserType;
            E6Guid = data.E6Guid;
            E6SecurityToken = data.E6SecurityToken;
            E6SecurityTokenExpiration = data.E6SecurityTokenExpiration;
            E6FullUserEmail = data.E6FullUserEmail;
            E6FullUserPassword = data.E6FullUserPassword;
            E6LimitedUserPhoneNumber = data.E6LimitedUserPhoneNumber;
            FSXUsername = data.FSXUsername;
            FSXPassword = data.FSXPassword;
            LocalPlayerName = data.LocalPlayerName;
            LocalPlayerHandedness = data.LocalPlayerHandedness;
            LocalPlayerHandicap = data.LocalPlayerHandicap;
            // Session is made last and is handed this. PlayerSession reads player.E6Guid when it
            // opens a game session, so it uses the E6 id held at that moment, not the one held at
            // construction.
            Session = new PlayerSession(this, fsxLoggedInToken);
        }

        public E6UserType E6UserType { get; }
        public string E6Guid { get; set; }
        public string E6SecurityToken { get; set; }
        public System.DateTime E6SecurityTokenExpiration { get; set; }
        public string E6FullUserEmail { get; }
        public string E6FullUserPassword { get; }
        public PhoneNumberE6 E6LimitedUserPhoneNumber { get; }
        public string FSXUsername { get; }
        public string FSXPassword { get; }
        public string LocalPlayerName { get; }
        public PRIBEVIO.SDK.Handedness LocalPlayerHandedness { get; }
        public int LocalPlayerHandicap { get; }

        internal PlayerSession Session { get; }
    }
}
