/*
 * Payload shapes for the twelve callback kinds, one nested class per kind, each deriving from
 * BaseCallback. Each is a plain bag of settable properties. Ten of them keep their fields in a
 * Params object whose class is declared inside the callback. SessionClosed and
 * ReportArrivedAtMainMenus carry a single top-level string instead. Casing differs by section:
 * camel case under ReportPostGameData and Pascal case elsewhere, so keep each name spelled as it
 * stands when editing.
 */
#pragma warning disable 649

using PRIBEVIO.SDK;

namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    /// <summary>
    /// Only a container; every payload class is nested here and referred to as
    /// Callbacks.&lt;Kind&gt;.
    /// </summary>
    internal static class Callbacks
    {
        public class SessionClosed : BaseCallback
        {
            /// <summary>
            /// Reason is free text rather than an enum, so any test against it compares the exact
            /// string.
            /// </summary>
            public string Reason { get; set; }
        }

        public class SimulatorLocked : BaseCallback
        {
            public SimulatorLockedParams Params { get; set; }

            public class SimulatorLockedParams
            {
                /// <summary>
                /// One callback type carries both states, so handlers must read Locked rather than
                /// treat the arrival itself as a lock.
                /// </summary>
                public bool Locked { get; set; }
            }
        }

        public class PlayerAddedToRoster : BaseCallback
        {
            public ParamsDetails Params { get; set; }

            public class ParamsDetails
            {
                public string DisplayName { get; set; }
                /// <summary>
                /// Handed uses the SDK Handedness enum, while the TruSim player details carry
                /// handedness as a plain string.
                /// </summary>
                public Handedness Handed { get; set; }
                /// <summary>
                /// Handicap is a double here, but IPlayer exposes LocalPlayerHandicap as an int.
                /// Moving a value between them needs an explicit conversion; for example, a cast
                /// turns 12.6 into 12.
                /// </summary>
                public double Handicap { get; set; }
                public bool IsGuest { get; set; }
                public string PlayerColor { get; set; }
                /// <summary>
                /// PlayerID is also carried by SetupForShot, ShotStarted and ShotCompleted, which
                /// lets their data be matched to a roster entry.
                /// </summary>
                public string PlayerID { get; set; }
                public int RosterIndex { get; set; }
                public int SkillLevel { get; set; }
            }
        }

        public class PlayerRemovedFromRoster : BaseCallback
        {
            public PlayerRemovedFromRosterParams Params { get; set; }

            public class PlayerRemovedFromRosterParams
            {
                public string DisplayName { get; set; }
                public bool IsGuest { get; set; }
                public string PlayerID { get; set; }
                public int RosterIndex { get; set; }
            }
        }

        public class ModeOfPlaySet : BaseCallback
        {
            public Details Params { get; set; }

            /// <summary>
            /// Details is nested per callback, so this type and CourseSelected.Details share a name
            /// but are unrelated types.
            /// </summary>
            public class Details
            {
                public string Name { get; set; }
            }
        }

        public class CourseSelected : BaseCallback
        {
            public Details Params { get; set; }

            public class Details
            {
                public string CourseName { get; set; }
            }
        }

        public class GameStarted : BaseCallback
        {
            /// <summary>
            /// GameStarted is the only callback with a second top-level object beside Params.
            /// </summary>
            public EnvironmentDetails Environment { get; set; }
            public GameStartedParams Params { get; set; }

            public class GameStartedParams
            {
                public string CourseName { get; set; }
                public string ModeOfPlay { get; set; }
                /// <summary>
                /// Left unset, Players stays null rather than an empty array, so check it before
                /// iterating.
                /// </summary>
                public string[] Players { get; set; }
            }

            public class EnvironmentDetails
            {
                /// <summary>
                /// These hardness values are doubles, whereas ReportPostGameData carries
                /// fairwayHardness and greenHardness as strings.
                /// </summary>
                public double Elevation { get; set; }
                public double FairwayHardness { get; set; }
                public double GreenHardness { get; set; }
                public double GreenSpeed { get; set; }
                public double WindDirection { get; set; }
                public double WindSpeed { get; set; }
            }
        }

        public class ReportArrivedAtMainMenus : BaseCallback
        {
            public string MenuName { get; set; }
        }

        public class SetupForShot : BaseCallback
        {
            public SetupForShotParams Params { get; set; }

            public class SetupForShotParams
            {
                /// <summary>
                /// AimForward and DirToPin use Vec2Array, while the positions in ShotStarted and
                /// ShotCompleted use Vec3Array.
                /// </summary>
                public Vec2Array AimForward { get; set; }

                /// <summary>
                /// Wind is given twice: in CurrentWind and in the flat WindDirection and WindSpeed
                /// below. Nothing here keeps the two in agreement, so pick one source and read it
                /// consistently.
                /// </summary>
                public SetupForShotWind CurrentWind { get; set; }

                public Vec2Array DirToPin { get; set; }
                public double DistanceToPin { get; set; }
                public double ElevationToPin { get; set; }
                public GameSettings GameSettings { get; set; }
                public int HoleIndex { get; set; }
                public int HoleNumber { get; set; }
                public string PlayerDisplayName { get; set; }
                public string PlayerID { get; set; }

                /// <summary>
                /// The terrain normal is split into three separate doubles rather than one vector
                /// value, so read all three together.
                /// </summary>
                public double TerrainNormalX { get; set; }
                public double TerrainNormalY { get; set; }
                public double TerrainNormalZ { get; set; }

                public string TerrainType { get; set; }
                public double WindDirection { get; set; }
                public double WindSpeed { get; set; }
            }

            public class SetupForShotWind
            {
                public double Heading { get; set; }
                public double HeadingPrevailing { get; set; }
                public double HeadingVariance { get; set; }
                public double Speed { get; set; }
                public double SpeedMaximum { get; set; }
                public double SpeedPrevailing { get; set; }
                public double SpeedVarianceRatio { get; set; }
                public Vec2Array Velocity { get; set; }
            }
        }

        public class ShotStarted : BaseCallback
        {
            public ShotStartedParams Params { get; set; }

            public class ShotStartedParams
            {
                public Vec3Array Forward { get; set; }
                public bool IsTrajectory { get; set; }
                public LaunchDataDetails LaunchData { get; set; }
                public Vec3Array PinPosition { get; set; }
                public string PlayerID { get; set; }
                public Vec3Array StartPosition { get; set; }

                public class LaunchDataDetails
                {
                    /// <summary>
                    /// Four spin values arrive side by side, and none is derived from another here.
                    /// </summary>
                    public double BackSpin { get; set; }
                    public double SideSpin { get; set; }
                    public double SpinAxis { get; set; }
                    public double TotalSpin { get; set; }

                    public double BallSpeed { get; set; }
                    public double LaunchAngle { get; set; }
                    public double LaunchDirection { get; set; }
                }
            }
        }

        public class ShotCompleted : BaseCallback
        {
            public ShotCompletedParams Params { get; set; }

            public class ShotCompletedParams
            {
                public Vec3Array BallPosition { get; set; }
                public Vec3Array PinPosition { get; set; }
                public string PlayerID { get; set; }
                public string TerrainType { get; set; }
            }
        }

        #region Reporting

        public class ReportPostGameData : BaseCallback
        {
            public ReportPostGameDataParams Params { get; set; }

            public class ReportPostGameDataParams
            {
                /// <summary>
                /// shotEndPositions is typed object, so its contents have no fixed shape here and
                /// must be inspected at run time.
                /// </summary>
                public object shotEndPositions { get; set; }
                public ReportPostGameDataParamsRound round { get; set; }

                public class ReportPostGameDataParamsRound
                {
                    public string atmosphere { get; set; }
                    public bool autoCaddy { get; set; }
                    public bool autoFlybys { get; set; }
                    public string courseID { get; set; }
                    public string courseName { get; set; }
                    public int courseVersion { get; set; }
                    public double elevation { get; set; }
                    /// <summary>
                    /// fairwayHardness, greenHardness and windSpeed arrive as strings here, and
                    /// stimpRating is an int, while GameStarted uses doubles for such values.
                    /// </summary>
                    public string fairwayHardness { get; set; }
                    public string gameMode { get; set; }
                    public string gameType { get; set; }
                    public string greenHardness { get; set; }
                    public int[] holeSet { get; set; }
                    public string id { get; set; }
                    public int mulliganSetting { get; set; }
                    public int[] pinSet { get; set; }
                    public bool playerFinishPutt { get; set; }
                    /// <summary>
                    /// Each entry pairs a player id with a teeLevel string.
                    /// </summary>
                    public ReportPostGameDataPlayer[] players { get; set; }
                    public string puttingMode { get; set; }
                    public string scoringType { get; set; }
                    public int stimpRating { get; set; }
                    public string[] teeOptions { get; set; }
                    public bool terrainPenalty { get; set; }
                    public string tournamentID { get; set; }
                    public string windSpeed { get; set; }

                    public class ReportPostGameDataPlayer
                    {
                        public string id { get; set; }
                        public string teeLevel { get; set; }
                    }
                }
            }
        }

        #endregion
    }
}
