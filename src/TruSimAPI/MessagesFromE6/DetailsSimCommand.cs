/*
 * Payload shapes for three simulator commands that carry details, each deriving from
 * BaseSimCommand and keeping its fields in a nested Details object. The shot payload embeds the
 * ball and club data classes declared with the outgoing SetBallData and SetClubData messages,
 * which is why the outgoing namespace is imported.
 */
using PRIBEVIO.E6.TruSimAPI.MessagesToE6;

namespace PRIBEVIO.E6.TruSimAPI.MessagesFromE6
{
    internal static class DetailsSimCommand
    {
        internal class Shot : BaseSimCommand
        {
            public BallDetails Details { get; set; }

            public class BallDetails
            {
                /// <summary>
                /// BallData and ClubData use the outgoing message parameter types, so changing
                /// those types also changes this incoming shape.
                /// </summary>
                public SetBallData.BallDataParams BallData { get; set; }
                public bool BallInHole { get; set; }
                public string BallLocation { get; set; }
                /// <summary>
                /// Deviation is given both as an angle and in feet, for carry and for total
                /// distance, and each pair is stored independently.
                /// </summary>
                public double CarryDeviationAngle { get; set; }
                public double CarryDeviationFeet { get; set; }
                public double CarryDistance { get; set; }
                public SetClubData.ClubDataParams ClubData { get; set; }
                public double DistanceToPin { get; set; }
                public double TotalDeviationAngle { get; set; }
                public double TotalDeviationFeet { get; set; }
                public double TotalDistance { get; set; }
            }
        }

        internal class Player : BaseSimCommand
        {
            public PlayerDetails Details { get; set; }

            public class PlayerDetails
            {
                public string ClubType { get; set; }
                /// <summary>
                /// Handedness is a plain string here, unlike the Handedness enum on roster
                /// callbacks, so comparing it means matching text.
                /// </summary>
                public string Handedness { get; set; }
                public string PlayerName { get; set; }
                public string UserID { get; set; }
            }
        }

        internal class EnvironmentData : BaseSimCommand
        {
            public EnvironmentDetails Details { get; set; }

            public class EnvironmentDetails
            {
                public bool BallOnTee { get; set; }
                /// <summary>
                /// Positions and directions here use Vec3, not the Vec3Array of the range
                /// callbacks.
                /// </summary>
                public Vec3 BallPosition { get; set; }
                public Vec3 CameraDirection { get; set; }
                public double DistanceToPin { get; set; }
                public double Elevation { get; set; }
                public Vec3 PinPosition { get; set; }
                public double TeeHeight { get; set; }
                public Vec3 TerrainNormal { get; set; }
                public string TerrainType { get; set; }
                /// <summary>
                /// Wind comes as Wind and as WindRelativeToCameraDirection, plus a scalar
                /// WindSpeed, and none is derived from the others here.
                /// </summary>
                public Vec3 Wind { get; set; }
                public Vec3 WindRelativeToCameraDirection { get; set; }
                public double WindSpeed { get; set; }
            }
        }
    }
}
