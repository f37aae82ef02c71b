using Newtonsoft.Json;
using PRIBEVIO.E6.Foresight.MessagesToForesight;
using static PRIBEVIO.E6.GameState;

namespace PRIBEVIO.E6.Players
{
    /// <summary>
    /// The player's Foresight game session: at most one is open at a time.
    /// </summary>
    internal class PlayerSession
    {
        private readonly Player player;
        private ForesightSession open;

        public PlayerSession(Player player, string fsxLoggedInToken)
        {
            this.player = player;
            FSXLoggedInToken = fsxLoggedInToken;
        }

        public string FSXLoggedInToken { get; }

        public bool IsInForesightGameSession => open != null;

        public EndSession Data => open?.Data;

        public int ShotNumber
        {
            get { return open.ShotNumber; }
            set { open.ShotNumber = value; }
        }

        /// <summary>
        /// A session the service refuses stays unopened.
        /// </summary>
        public void StartForesightGameSession(CurrentGameDetails game)
        {
            var call = new Foresight.ServerCalls.StartSession(FSXLoggedInToken, new StartSession(game));
            string sessionID = call.Try();
            if (sessionID == null) return;
            open = new ForesightSession(FSXLoggedInToken, sessionID, player.E6Guid) { ShotNumber = 1 };
        }

        /// <summary>
        /// The session is closed here even when its end cannot be sent.
        /// </summary>
        public void EndForesightGameSession()
        {
            var ending = open;
            if (ending == null) return;
            open = null;
            string json = JsonConvert.SerializeObject(ending.Data);
            new Foresight.ServerCalls.EndSession(FSXLoggedInToken, ending.FSXSessionToken, json).Try();
        }
    }
}
