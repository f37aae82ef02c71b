namespace PRIBEVIO.E6.Players
{
    /// <summary>
    /// The details a new player is made from; the E6 sign-in fields may be left empty until the
    /// player has signed in.
    /// </summary>
    public class PlayerData
    {
        public E6UserType E6UserType { get; set; }
        public string E6Guid { get; set; }
        public string E6SecurityToken { get; set; }
        public System.DateTime E6SecurityTokenExpiration { get; set; }
        public string E6FullUserEmail { get; set; }
        public string E6FullUserPassword { get; set; }
        public PhoneNumberE6 E6LimitedUserPhoneNumber { get; set; }
        public string FSXUsername { get; set; }
        public string FSXPassword { get; set; }
        public string LocalPlayerName { get; set; }
        public PRIBEVIO.SDK.Handedness LocalPlayerHandedness { get; set; }
        public int LocalPlayerHandicap { get; set; }
    }
}
