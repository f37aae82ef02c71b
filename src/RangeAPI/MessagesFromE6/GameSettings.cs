/*
 * Plain data shape for a game's settings as E6 describes them, with properties named after the
 * lowercase JSON keys. Per-player entries sit in players as PlayerDetails, whose handicap is a
 * double, unlike the int handicap sent in AddUser. GameSettingsWithID has the same shape with an
 * extra id.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    class GameSettings
    {
        public string atmosphere { get; set; }
        public bool autoCaddy { get; set; }
        public bool autoFlybys { get; set; }
        public string courseID { get; set; }
        public string courseName { get; set; }
        public int courseVersion { get; set; }
        public double elevation { get; set; }
        public string fairwayHardness { get; set; }
        public string gameMode { get; set; }
        public string gameType { get; set; }
        public string greenHardness { get; set; }
        public int[] holeSet { get; set; }
        public int mulliganSetting { get; set; }
        public int[] pinSet { get; set; }
        public bool playerFinishPutt { get; set; }
        public PlayerDetails[] players { get; set; }
        public string puttingMode { get; set; }
        public string scoringType { get; set; }
        public int stimpRating { get; set; }
        /// <summary>
        /// Tee options come as a list of strings, while each player's chosen tee is the single
        /// teeLevel string.
        /// </summary>
        public string[] teeOptions { get; set; }
        public bool terrainPenalty { get; set; }
        public string tournamentID { get; set; }
        public string windSpeed { get; set; }

        public class PlayerDetails
        {
            public string id { get; set; }
            public string teeLevel { get; set; }
            public int team { get; set; }
            public double handicap { get; set; }
        }
    }

    class GameSettingsWithID : GameSettings
    {
        public string id { get; set; }
    }
}
