/*
 * Defines the outbound E6 message bodies. Each derives from BaseMessage, so its class name becomes
 * its Type, and the empty classes act as bare commands. SetBallData clamps launch values into
 * fixed ranges when built. SetClubData and SetBallTrajectoryData only hold data, and
 * SetConfigData.Data starts from shared config plus fixed defaults.
 */
using PRIBEVIO.SDK;

namespace PRIBEVIO.E6.TruSimAPI.MessagesToE6;

class GetEnvironmentData : BaseMessage
{
}


class SendShot : BaseMessage
{
}

class Handshake : BaseMessage
{
}

class UpdateShotData : BaseMessage
{
}

class SetBallData : BaseMessage
{
    public readonly BallDataParams BallData;

    /// <summary>
    /// The constructor is private, so ball data is built only through the static factories below.
    /// </summary>
    SetBallData(double launchAngle, double launchDirection, double ballSpeed, double backSpin, double sideSpin, double spinAxis, double totalSpin)
    {
        BallData = new BallDataParams(launchAngle, launchDirection, ballSpeed, backSpin, sideSpin, spinAxis, totalSpin);
    }

    public static SetBallData BackAndSideSpin(double launchAngle, double launchDirection, double ballSpeed, double backSpin, double sideSpin)
    {
        return new SetBallData(launchAngle, launchDirection, ballSpeed, backSpin, sideSpin, 0, 0);
    }

    public static SetBallData ForPutt(PuttBallLaunch puttBallLaunch, PuttBallData puttBallData)
    {
        // The putt spin is converted into back and side spin, and both are negated before being
        // stored.
        puttBallData.ToBackAndSideSpin(out var backSpin, out var sideSpin);

        return new SetBallData(
            launchAngle: puttBallLaunch.LaunchAngleDeg,
            launchDirection: puttBallLaunch.AzimuthDeg,
            ballSpeed: puttBallLaunch.BallSpeedMPH,
            backSpin: -backSpin,
            sideSpin: -sideSpin,
            spinAxis: 0,
            totalSpin: 0
        );
    }

    public class BallDataParams
    {
        public double LaunchAngle { get; set; }
        public double LaunchDirection { get; set; }
        public double BallSpeed { get; set; }
        public double BackSpin { get; set; }
        public double SideSpin { get; set; }
        public double SpinAxis { get; set; }
        public double TotalSpin { get; set; }

        public BallDataParams(double launchAngle, double launchDirection, double ballSpeed, double backSpin, double sideSpin, double spinAxis, double totalSpin)
        {
            // Each input is clamped to a fixed range. For example, a ball speed of 300 becomes
            // 249.9 and a launch angle of -5 becomes 0. Spin axis goes through NormalizeDegrees
            // instead of a clamp, and total spin passes through unchanged.
            LaunchAngle = launchAngle.Clamp(0, 80);
            LaunchDirection = launchDirection.Clamp(-90, 90);
            BallSpeed = ballSpeed.Clamp(0.1, 249.9);
            BackSpin = backSpin.Clamp(-1000, 20000);
            SideSpin = sideSpin.Clamp(-6000, 6000);

            SpinAxis = spinAxis.NormalizeDegrees();


            TotalSpin = totalSpin;

            // If both spins are zero after clamping, back spin is set to 1, so this constructor
            // never produces a zero back and side spin pair.
            if (BackSpin == 0 && SideSpin == 0)
            {
                BackSpin = 1;
            }
        }

        /// <summary>
        /// The parameterless constructor skips all clamping and the zero-spin check, leaving every
        /// value at 0.
        /// </summary>
        public BallDataParams()
        {
        }
    }
}

class SetClubData : BaseMessage
{
    public ClubDataParams ClubData = new();

    public class ClubDataParams
    {
        public double ClubHeadSpeed { get; set; }
        public double ClubAngleFace { get; set; }
        public double ClubAnglePath { get; set; }
        public string ClubType { get; set; }
        public double SmashFactor { get; set; }
        public double ClubHeadSpeedMPH { get; set; }
    }
}

class SetBallTrajectoryData : BaseMessage
{
    /// <summary>
    /// This is always true, so every trajectory sent is marked as final.
    /// </summary>
    public bool IsFinalTrajectory => true;

    public Point[] BallTrajectoryData { get; set; }

    public class Point
    {
        public double Time { get; set; }

        public double[] Position { get; set; }
    }
}

class SetConfigData : BaseMessage
{
    public Data ConfigData { get; set; }

    public class Data
    {
        /// <summary>
        /// These defaults read the shared config when a Data instance is created.
        /// Connection.SetConfigData assigns every field anyway.
        /// </summary>
        public bool LogToFile { get; set; } = Config.Shared.E6Config_LogToFile;
        public bool UsesClubs { get; set; } = true;
        public bool SendsTrajectory { get; set; } = true;
        public bool ShowBallOnScreen { get; set; } = true;
        public bool StartBallAtImpact { get; set; } = true;
        public double BallOnScreenDistance { get; set; } = -1;
        public bool ShowPostShot { get; set; } = Config.Shared.E6Config_ShowPostShot;
    }
}
