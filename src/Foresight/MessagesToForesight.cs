/*
 * Message bodies sent to Foresight, each a plain set of properties filled from E6's game and shot
 * state. The internal constructors copy fields from GameState's CurrentGameDetails and
 * CurrentShotDetails. ShotUpload and ClubUpload both read the same TruSimShot.Details.
 * PlayerSession turns EndSession into JSON with JsonConvert, so its property names become the JSON
 * keys.
 */
using static PRIBEVIO.E6.GameState;

namespace PRIBEVIO.E6.Foresight.MessagesToForesight
{
    /// <summary>
    /// Opens a session; made with no arguments when no game is known, as a retry does.
    /// </summary>
    public class StartSession
    {
        public string CourseName { get; set; }
        public string ModeOfPlay { get; set; }

        public StartSession()
        {
        }

        /// <summary>
        /// A null game, Course or Game leaves the matching field null instead of throwing.
        /// </summary>
        internal StartSession(CurrentGameDetails game)
        {
            CourseName = game?.Course?.Params.CourseName;
            ModeOfPlay = game?.Game?.Params.ModeOfPlay;
        }
    }

    /// <summary>
    /// Closes a session with its totals, which ExtensionsE6.AddShot and AddHoleScore keep.
    /// </summary>
    public class EndSession
    {
        public string SessionID { get; set; }
        /// <summary>
        /// The constructor sets only SessionID, so every total below starts at zero until it is
        /// updated.
        /// </summary>
        public int TotalShots { get; set; }
        public double TotalDistance_M { get; set; }
        public double DriveAvg_M { get; set; }
        public double LongestDrive_M { get; set; }
        public int LongestDriveHole { get; set; }
        public int Albatrosses { get; set; }
        public int Eagles { get; set; }
        public int Birdies { get; set; }
        public int Pars { get; set; }
        public int Bogeys { get; set; }
        public int DoubleBogeys { get; set; }

        public EndSession(string sessionID)
        {
            SessionID = sessionID;
        }
    }

    /// <summary>
    /// One finished shot, from the ball data E6 simulated for it.
    /// </summary>
    public class ShotUpload
    {
        public string SessionID { get; set; }
        public int ShotNumber { get; set; }
        public int HoleNumber { get; set; }
        public double BallSpeed { get; set; }
        public double LaunchAngle { get; set; }
        public double LaunchDirection { get; set; }
        public double BackSpin { get; set; }
        public double SideSpin { get; set; }
        public double CarryDistance { get; set; }
        public double TotalDistance { get; set; }
        public double TotalDeviationFeet { get; set; }
        public double DistanceToPin { get; set; }
        public bool BallInHole { get; set; }

        /// <summary>
        /// Expects shot.TruSimShot.Details to be set, since it is read without a null check.
        /// HoleNumber comes from the shot itself, and the ball values come from Details.BallData.
        /// </summary>
        internal ShotUpload(string sessionID, int shotNumber, CurrentShotDetails shot)
        {
            var details = shot.TruSimShot.Details;
            SessionID = sessionID;
            ShotNumber = shotNumber;
            HoleNumber = shot.HoleNumber;
            BallSpeed = details.BallData.BallSpeed;
            LaunchAngle = details.BallData.LaunchAngle;
            LaunchDirection = details.BallData.LaunchDirection;
            BackSpin = details.BallData.BackSpin;
            SideSpin = details.BallData.SideSpin;
            CarryDistance = details.CarryDistance;
            TotalDistance = details.TotalDistance;
            TotalDeviationFeet = details.TotalDeviationFeet;
            DistanceToPin = details.DistanceToPin;
            BallInHole = details.BallInHole;
        }
    }

    /// <summary>
    /// The club of an uploaded shot, named by the shot id its upload returned.
    /// </summary>
    public class ClubUpload
    {
        public string SessionID { get; set; }
        public string ShotID { get; set; }
        public string ClubType { get; set; }
        public double ClubHeadSpeed { get; set; }
        public double ClubAngleFace { get; set; }
        public double ClubAnglePath { get; set; }

        /// <summary>
        /// Also expects TruSimShot.Details to be set. ClubType comes from the shot's Report data,
        /// not from the TruSim details the club speeds and angles are read from.
        /// </summary>
        internal ClubUpload(string sessionID, string shotID, CurrentShotDetails shot)
        {
            var club = shot.TruSimShot.Details.ClubData;
            SessionID = sessionID;
            ShotID = shotID;
            ClubType = shot.Report.Data.clubTypeKey;
            ClubHeadSpeed = club.ClubHeadSpeed;
            ClubAngleFace = club.ClubAngleFace;
            ClubAnglePath = club.ClubAnglePath;
        }
    }
}
