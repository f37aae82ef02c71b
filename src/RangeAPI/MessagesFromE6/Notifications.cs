/*
 * Payload shapes for the four notification kinds, each a nested class deriving from
 * BaseNotification that keeps its fields in a Data object. Every one carries round_id at top
 * level, and the two shot kinds also carry player and shot identifiers there in snake case. Fields
 * inside the Data classes declared here mostly use camel case. ReportShotUpdate reuses the whole
 * shot record through inheritance and adds a finalized flag, and ReportRoundUpdate holds only that
 * flag.
 */
#pragma warning disable 649

namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    internal static class Notifications
    {
        public class ReportRound : BaseNotification
        {
            public bool resumed_saved_game { get; set; }
            public string round_id { get; set; }
            /// <summary>
            /// Data reuses the GameSettingsWithID type rather than a class nested here, so its
            /// fields follow that type.
            /// </summary>
            public GameSettingsWithID Data { get; set; }
        }

        public class ReportShot : BaseNotification
        {
            public ReportShotData Data { get; set; }
            public string player_display_name { get; set; }
            public string player_id { get; set; }
            public string round_id { get; set; }
            /// <summary>
            /// shot_id at top level and id inside Data are separate properties, and nothing here
            /// ties one to the other.
            /// </summary>
            public string shot_id { get; set; }

            public class ReportShotData
            {
                public int actionIndex { get; set; }
                public string actionReason { get; set; }
                public string actionType { get; set; }
                public double aimHeading { get; set; }
                /// <summary>
                /// clientTime is the only DateTime in these payloads; other durations, such as
                /// milliseconds, rollTime and carryTime, are doubles.
                /// </summary>
                public System.DateTime clientTime { get; set; }
                public double clubFaceAngle { get; set; }
                public double clubHeadSpeed { get; set; }
                public double clubPathAngle { get; set; }
                public string clubTypeKey { get; set; }
                /// <summary>
                /// courseHoleIndex and detectedHoleIndex are stored independently; neither is
                /// derived from the other here.
                /// </summary>
                public int courseHoleIndex { get; set; }
                public int detectedHoleIndex { get; set; }
                public bool endedInHole { get; set; }
                public string id { get; set; }
                public double launchAngle { get; set; }
                public double launchBackSpin { get; set; }
                public double launchDirection { get; set; }
                public double launchSideSpin { get; set; }
                public bool mulligan { get; set; }
                /// <summary>
                /// penaltyShot and playerFinishedRound are strings, not bools, so tests against
                /// them compare text.
                /// </summary>
                public string penaltyShot { get; set; }
                public string playerFinishedRound { get; set; }
                public RawTrackingData rawTrackingData { get; set; }
                /// <summary>
                /// Score and round score each come with and without handicap, while segmentScore
                /// has no handicap pair.
                /// </summary>
                public double roundScore { get; set; }
                public double roundScoreWithHandicap { get; set; }
                public string roundSessionID { get; set; }
                public double score { get; set; }
                public double scoreWithHandicap { get; set; }
                public double segmentScore { get; set; }
                public int segmentScoreIndex { get; set; }
                public int shotIndex { get; set; }
                /// <summary>
                /// Each Snapshot carries its own milliseconds value plus position, velocity, spin
                /// and pin distance fields.
                /// </summary>
                public Snapshot[] snapshots { get; set; }
                public bool startedOnTee { get; set; }
                public string trackingSystemClubKey { get; set; }
                public string trackingSystemKey { get; set; }
                /// <summary>
                /// trackingSystemSettings is typed object, so its shape is not fixed here.
                /// </summary>
                public object trackingSystemSettings { get; set; }
                public string userID { get; set; }

                public class Snapshot
                {
                    public double distance { get; set; }
                    public double height { get; set; }
                    public double milliseconds { get; set; }
                    public double pinDistance { get; set; }
                    public double pinElevation { get; set; }
                    public Vec3LowerCase position { get; set; }
                    public double rollTime { get; set; }
                    public double speed { get; set; }
                    public Vec3LowerCase spin { get; set; }
                    public string terrainType { get; set; }
                    public Vec2LowerCase topViewPosition { get; set; }
                    public string type { get; set; }
                    public Vec3LowerCase velocity { get; set; }
                    /// <summary>
                    /// windVelocity is the only Snapshot vector typed Vec3LowerCaseNullable; the
                    /// others use Vec3LowerCase or Vec2LowerCase.
                    /// </summary>
                    public Vec3LowerCaseNullable windVelocity { get; set; }
                }

                public class RawTrackingData
                {
                    public double carryDistance { get; set; }
                    public double carryTime { get; set; }
                    public string finalRestingState { get; set; }
                    public double launchBallSpeed { get; set; }
                    public double launchDescentAngle { get; set; }
                    public double maxDistance { get; set; }
                    /// <summary>
                    /// maxHeight_from_start and minHeight_from_start mix underscores into
                    /// camel-case names, so keep them spelled exactly as they are.
                    /// </summary>
                    public double maxHeight_from_start { get; set; }
                    public double minDistance { get; set; }
                    public double minHeight_from_start { get; set; }
                    public double smashFactor { get; set; }
                    public string swingScore { get; set; }
                    public string swingTempo { get; set; }
                    public string swingType { get; set; }
                    public double totalDistance { get; set; }
                    public double totalTime { get; set; }
                }
            }
        }

        /// <summary>
        /// ReportShotUpdate repeats the four identifier properties instead of deriving from
        /// ReportShot, so a new top-level field on ReportShot must be added here separately.
        /// </summary>
        public class ReportShotUpdate : BaseNotification
        {
            public ReportShotUpdateData Data { get; set; }
            public string player_display_name { get; set; }
            public string player_id { get; set; }
            public string round_id { get; set; }
            public string shot_id { get; set; }

            /// <summary>
            /// Inherits every ReportShotData field, so a field added there also appears in updates;
            /// finalized is the only addition.
            /// </summary>
            public class ReportShotUpdateData : ReportShot.ReportShotData
            {
                public bool finalized { get; set; }
            }
        }

        public class ReportRoundUpdate : BaseNotification
        {
            public string round_id { get; set; }
            public ReportRoundUpdateData Data { get; set; }

            public class ReportRoundUpdateData
            {
                /// <summary>
                /// finalized is the only field, and the round is identified by the outer round_id.
                /// </summary>
                public bool finalized { get; set; }
            }
        }
    }
}
