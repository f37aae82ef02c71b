// Stand-in for the launch monitor SDK (PRIBEVIO.SDK): only the types and members the E6 bridge
// calls. The data types carry what a launch monitor reports for one shot.
using System;

namespace PRIBEVIO.SDK
{
    public enum BallType
    {
        Normal
    }

    public enum Handedness
    {
        Right,
        Left
    }

    public class StatusData
    {
    }

    public class BallLaunch
    {
        public double BallSpeedMPH { get; set; }
        public double LaunchAngleDeg { get; set; }
        public double AzimuthDeg { get; set; }
    }

    public class SpinData
    {
        public double BackSpinRPM { get; set; }
        public double SideSpinRPM { get; set; }
    }

    /// <summary>
    /// float.MaxValue in a field means the device did not measure it.
    /// </summary>
    public class ClubData
    {
        public float ClubSpeedMPH { get; set; }
        public float FaceAngleDeg { get; set; } = float.MaxValue;
        public float HorizontalPathDeg { get; set; } = float.MaxValue;
    }

    public class PuttBallLaunch
    {
        public double BallSpeedMPH { get; set; }
        public double LaunchAngleDeg { get; set; }
        public double AzimuthDeg { get; set; }
    }

    /// <summary>
    /// The putt's spin as a total and an axis; axis 0 is pure forward roll (top spin).
    /// </summary>
    public class PuttBallData
    {
        public double TotalSpinRPM { get; set; }
        public double SpinAxisDeg { get; set; }

        /// <summary>
        /// Top spin comes out positive as back spin, so a caller sending back spin flips the sign.
        /// </summary>
        public void ToBackAndSideSpin(out double backSpin, out double sideSpin)
        {
            double axis = SpinAxisDeg * Math.PI / 180.0;
            backSpin = TotalSpinRPM * Math.Cos(axis);
            sideSpin = TotalSpinRPM * Math.Sin(axis);
        }
    }

    public class PuttDownSwingData
    {
        public double ClubSpeedMPH { get; set; }
        public double FaceAngleDeg { get; set; }
        public double HorizontalPathDeg { get; set; }
    }

    /// <summary>
    /// One point of a computed ball path: X down range, Y height, Z to the side, in metres.
    /// </summary>
    public class BallPosition
    {
        public int Index { get; set; }
        public double Time_seconds { get; set; }
        public double X_meters { get; set; }
        public double Y_meters { get; set; }
        public double Z_meters { get; set; }
    }
}
