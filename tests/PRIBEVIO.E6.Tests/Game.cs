/*
 * Builds the JSON lines the tests send as E6's side of a game: course choice, game start,
 * environment, round reports, shot setup, arm and disarm, and the five reports of a finished shot.
 * Each line is plain string concatenation. Every number goes through N, so the text parses the
 * same on any machine. Tests send these in the order a real game runs, as ShotTests' ReadyForShot
 * does.
 */
using System.Globalization;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// The lines E6's part of a game is played with on the E6 stand-in.
    /// </summary>
    public static class Game
    {
        public const string CourseSelected = "{\"Type\":\"Callback\",\"Name\":\"CourseSelected\",\"Params\":{\"CourseName\":\"Pebble\"}}";
        public const string Menus = "{\"Type\":\"Callback\",\"Name\":\"ModeOfPlaySet\",\"Params\":{\"Name\":\"None\"}}";
        public const string Arm = "{\"Type\":\"SimCommand\",\"SubType\":\"Arm\"}";
        public const string Disarm = "{\"Type\":\"SimCommand\",\"SubType\":\"Disarm\"}";

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator; under a culture such as de-DE, 0.6
        /// would print as "0,6" and split the JSON number in two.
        /// </summary>
        private static string N(double value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// An empty player list gives "Players":[], while ("p1","p2") gives "Players":["p1","p2"]:
        /// each name is quoted and joined with "," between them.
        /// </summary>
        public static string Started(params string[] players) =>
            "{\"Type\":\"Callback\",\"Name\":\"GameStarted\",\"Params\":{\"CourseName\":\"Pebble\",\"ModeOfPlay\":\"StrokePlay\",\"Players\":[" + (players.Length == 0 ? "" : "\"" + string.Join("\",\"", players) + "\"") + "]}}";

        /// <summary>
        /// Wind relative to the camera as X (to the side) and Y (down range), with the course elevation in feet.
        /// </summary>
        public static string Environment(double windX = 0, double windY = 0, double elevationFeet = 0) =>
            "{\"Type\":\"SimCommand\",\"SubType\":\"EnvironmentDataModified\",\"Details\":{\"Elevation\":" + N(elevationFeet) + ",\"WindRelativeToCameraDirection\":{\"X\":" + N(windX) + ",\"Y\":" + N(windY) + ",\"Z\":0}}}";

        public static string Round(string id) => "{\"Type\":\"Notify\",\"Name\":\"ReportRound\",\"round_id\":\"" + id + "\",\"Data\":{\"courseName\":\"Pebble\",\"holeSet\":[1,2]}}";

        public static string RoundFinalized(string id) => "{\"Type\":\"Notify\",\"Name\":\"ReportRoundUpdate\",\"round_id\":\"" + id + "\",\"Data\":{\"finalized\":true}}";

        public static string Setup(string player, double windSpeed = 0, double windDirection = 0) =>
            "{\"Type\":\"Callback\",\"Name\":\"SetupForShot\",\"Params\":{\"PlayerID\":\"" + player + "\",\"HoleNumber\":1,\"WindSpeed\":" + N(windSpeed) + ",\"WindDirection\":" + N(windDirection) + ",\"ElevationToPin\":0}}";

        /// <summary>
        /// E6's reports of one finished shot, in the order E6 sends them.
        /// </summary>
        public static string[] Finished(string player, string round, double totalDistance, int holeIndex = 0, bool endedInHole = false, double segmentScore = 0)
        {
            // Shared by the last two reports so the shot report and its finalizing update name the
            // same shot; shot_id is the player followed by the distance, so "p1" and 250.5 give
            // "p1250.5".
            string id = "\"player_id\":\"" + player + "\",\"round_id\":\"" + round + "\",\"shot_id\":\"" + player + N(totalDistance) + "\"";
            // Carry is set to 90% of the total, so 200 gives 180, and endedInHole drives both
            // BallInHole in ShotComplete and endedInHole in ReportShot.
            return new[]
            {
                "{\"Type\":\"Callback\",\"Name\":\"ShotStarted\",\"Params\":{\"PlayerID\":\"" + player + "\"}}",
                "{\"Type\":\"SimCommand\",\"SubType\":\"ShotComplete\",\"Details\":{\"BallData\":{\"BallSpeed\":150,\"LaunchAngle\":11,\"BackSpin\":2700},\"ClubData\":{\"ClubHeadSpeed\":105,\"ClubAngleFace\":1},\"CarryDistance\":" + N(totalDistance * 0.9) + ",\"TotalDistance\":" + N(totalDistance) + ",\"BallInHole\":" + (endedInHole ? "true" : "false") + "}}",
                "{\"Type\":\"Callback\",\"Name\":\"ShotCompleted\",\"Params\":{\"PlayerID\":\"" + player + "\"}}",
                "{\"Type\":\"Notify\",\"Name\":\"ReportShot\"," + id + ",\"Data\":{\"courseHoleIndex\":" + holeIndex + ",\"clubTypeKey\":\"Driver\",\"endedInHole\":" + (endedInHole ? "true" : "false") + ",\"segmentScore\":" + N(segmentScore) + "}}",
                "{\"Type\":\"Notify\",\"Name\":\"ReportShotUpdate\"," + id + ",\"Data\":{\"finalized\":true}}",
            };
        }
    }
}
