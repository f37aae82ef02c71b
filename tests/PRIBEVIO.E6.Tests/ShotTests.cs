/*
 * Runs whole shots end to end. ReadyForShot sends E6's setup messages, the device reports a swing
 * or putt, and the test reads what reached the TruSim socket as E6.Lines("trusim> "). Each test
 * counts those lines before the shot and parses only the later ones, so earlier shots never count.
 * The checks cover message order, ball, club and trajectory values, clamping, the trajectory
 * threshold and the cases that send no shot.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PRIBEVIO.SDK;
using Xunit;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// Shots from the stand-in device reach the E6 stand-in's TruSim socket.
    /// </summary>
    public class ShotTests : WithE6
    {
        /// <summary>
        /// Shared by every swing; the 300 side spin arrives as -300 in the ball data.
        /// </summary>
        private static readonly SpinData Spin = new SpinData { BackSpinRPM = 2700, SideSpinRPM = 300 };
        private static readonly ClubData Club = new ClubData { ClubSpeedMPH = 105, FaceAngleDeg = 1, HorizontalPathDeg = 2 };

        private void ReadyForShot(string environment)
        {
            // Course, start, environment, round, shot setup for "p1", then arm, in the order a
            // game runs.
            Send(Game.CourseSelected, Game.Started(), environment, Game.Round("r1"), Game.Setup("p1", windSpeed: 10), Game.Arm);
            // Polls at most 100 × 50 ms = 5 s for the game to start, then waits another 500 ms
            // before the test shoots.
            for (int i = 0; i < 100 && !Host.DataManager.GameInProgress; i++) Thread.Sleep(50);
            Thread.Sleep(500);
        }

        /// <summary>
        /// The TruSim messages sent after the given number of them, after a fixed wait and then until the expected count has come (at most ten seconds more).
        /// </summary>
        private JObject[] SentAfter(int before, int waitMs = 0, int expected = 0)
        {
            Thread.Sleep(waitMs);
            if (expected > 0) E6.WaitFor("trusim> ", before + expected, 10000);
            // Skip(before) drops every line logged before the shot; each remaining line must be a
            // whole JSON object for JObject.Parse.
            return E6.Lines("trusim> ").Skip(before).Select(JObject.Parse).ToArray();
        }

        private static string[] Types(JObject[] sent) => sent.Select(m => (string)m["Type"]).ToArray();

        [Fact]
        public void FullSwingSendsBallDataTrajectoryShotThenRealClub()
        {
            ReadyForShot(Game.Environment(windX: 0.6, windY: -0.8));
            int before = E6.Lines("trusim> ").Length;
            Host.Device.Swing(new BallLaunch { BallSpeedMPH = 150, LaunchAngleDeg = 11, AzimuthDeg = 1 }, Spin, Club);
            var sent = SentAfter(before, expected: 8);

            // Club data goes twice: first with zero head speed before the trajectory and shot,
            // then the real club after SendShot, followed by UpdateShotData.
            Assert.Equal(new[] { "GetEnvironmentData", "SetConfigData", "SetBallData", "SetClubData", "SetBallTrajectoryData", "SendShot", "SetClubData", "UpdateShotData" }, Types(sent));
            Assert.True((bool)sent[1]["ConfigData"]["SendsTrajectory"]);
            var ball = sent[2]["BallData"];
            // Speed, angle, azimuth and back spin pass through as sent, while side spin changes
            // sign.
            Assert.Equal((150.0, 11.0, 1.0, 2700.0, -300.0), ((double)ball["BallSpeed"], (double)ball["LaunchAngle"], (double)ball["LaunchDirection"], (double)ball["BackSpin"], (double)ball["SideSpin"]));
            Assert.Equal(0.0, (double)sent[3]["ClubData"]["ClubHeadSpeed"]);
            Assert.Equal((105.0, 1.0, 2.0), ((double)sent[6]["ClubData"]["ClubHeadSpeed"], (double)sent[6]["ClubData"]["ClubAngleFace"], (double)sent[6]["ClubData"]["ClubAnglePath"]));

            var landing = sent[4]["BallTrajectoryData"].Last["Position"].Select(p => (double)p).ToArray();
            Assert.Equal(0.0, landing[2], 6);
            Assert.InRange(landing[1], 650, 950);
        }

        [Fact]
        public void LowShotsGoWithoutTrajectoryAndCalmWindGivesFinitePoints()
        {
            ReadyForShot(Game.Environment());
            int before = E6.Lines("trusim> ").Length;
            Host.Device.Swing(new BallLaunch { BallSpeedMPH = 90, LaunchAngleDeg = 3, AzimuthDeg = 0 }, Spin, Club);
            var low = SentAfter(before, expected: 7);
            // At 90 mph and 3° the shot goes without SetBallTrajectoryData and with
            // SendsTrajectory false, so seven messages instead of eight.
            Assert.Equal(new[] { "GetEnvironmentData", "SetConfigData", "SetBallData", "SetClubData", "SendShot", "SetClubData", "UpdateShotData" }, Types(low));
            Assert.False((bool)low[1]["ConfigData"]["SendsTrajectory"]);

            before = E6.Lines("trusim> ").Length;
            // Raising the launch to 3.1° brings the trajectory back, so the cut lies between the
            // two angles; all-zero wind must still give finite coordinates.
            Host.Device.Swing(new BallLaunch { BallSpeedMPH = 90, LaunchAngleDeg = 3.1, AzimuthDeg = 0 }, Spin, Club);
            var points = SentAfter(before, expected: 8).Single(m => (string)m["Type"] == "SetBallTrajectoryData")["BallTrajectoryData"];
            Assert.True(points.Count() > 10);
            Assert.All(points.SelectMany(p => p["Position"]), v => Assert.True(double.IsFinite((double)v)));
        }

        [Fact]
        public void LateClubDataIsClamped()
        {
            ReadyForShot(Game.Environment());
            int before = E6.Lines("trusim> ").Length;
            Host.Device.Swing(new BallLaunch { BallSpeedMPH = 150, LaunchAngleDeg = 11 }, Spin, new ClubData { ClubSpeedMPH = 250, FaceAngleDeg = -20 });
            // Last picks the club data sent after SendShot: 250 mph becomes 200, a -20° face
            // becomes -15°, and the unset path stays 0.
            var club = SentAfter(before, expected: 8).Last(m => (string)m["Type"] == "SetClubData")["ClubData"];
            Assert.Equal((200.0, -15.0, 0.0), ((double)club["ClubHeadSpeed"], (double)club["ClubAngleFace"], (double)club["ClubAnglePath"]));
        }

        [Fact]
        public void PuttSendsBallPutterPathAndShot()
        {
            ReadyForShot(Game.Environment());
            int before = E6.Lines("trusim> ").Length;
            var launch = new PuttBallLaunch { BallSpeedMPH = 5, LaunchAngleDeg = 4, AzimuthDeg = 2 };
            var downSwing = new PuttDownSwingData { ClubSpeedMPH = 4, FaceAngleDeg = 0.5, HorizontalPathDeg = 1 };
            Host.Device.Putt(launch, new PuttBallData { TotalSpinRPM = 100 }, downSwing);
            var sent = SentAfter(before, expected: 6);

            // A putt sends club data once, before the shot, and nothing after SendShot, so six
            // messages.
            Assert.Equal(new[] { "GetEnvironmentData", "SetConfigData", "SetBallData", "SetClubData", "SetBallTrajectoryData", "SendShot" }, Types(sent));
            Assert.Equal((5.0, 2.0, -100.0), ((double)sent[2]["BallData"]["BallSpeed"], (double)sent[2]["BallData"]["LaunchDirection"], (double)sent[2]["BallData"]["BackSpin"]));
            Assert.Equal((4.0, 0.5, 1.0), ((double)sent[3]["ClubData"]["ClubHeadSpeed"], (double)sent[3]["ClubData"]["ClubAngleFace"], (double)sent[3]["ClubData"]["ClubAnglePath"]));
            var stop = sent[4]["BallTrajectoryData"].Last["Position"].Select(p => (double)p).ToArray();
            Assert.InRange(stop[1], 5, 30);

            // A downswing with no putt launch since the last putt, or before its ball data, sends no putt.
            before = E6.Lines("trusim> ").Length;
            // This downswing follows a putt already sent; the launch after it brings only the two
            // opening messages, and the second downswing still lacks ball data.
            Host.Device.ShotHandler.OnPuttDownSwingData(downSwing);
            Host.Device.ShotHandler.OnPuttBallLaunch(launch);
            Host.Device.ShotHandler.OnPuttDownSwingData(downSwing);
            Assert.Equal(new[] { "GetEnvironmentData", "SetConfigData" }, Types(SentAfter(before, 600, 2)));
        }

        [Fact]
        public void RefusedLaunchesSendNothing()
        {
            var launch = new BallLaunch { BallSpeedMPH = 150, LaunchAngleDeg = 11 };
            var putt = new PuttBallLaunch { BallSpeedMPH = 5, LaunchAngleDeg = 4 };
            // A refused shot must add no line within 700 ms.
            void Refused(Action shot)
            {
                int before = E6.Lines("trusim> ").Length;
                shot();
                Assert.Empty(SentAfter(before, 700));
            }

            // No game has started yet, so this swing is refused.
            Refused(() => Host.Device.Swing(launch, Spin, Club));
            ReadyForShot(Game.Environment());
            Host.DataManager.ShotsFromDeviceEnabled = false;
            Refused(() => Host.Device.Swing(launch, Spin, Club));
            Host.DataManager.ShotsFromDeviceEnabled = true;
            // A swing with ball speed left at 0 is refused, and so is a putt with all default
            // data.
            Refused(() => Host.Device.Swing(new BallLaunch { LaunchAngleDeg = 11 }, Spin, Club));
            Refused(() => Host.Device.Putt(new PuttBallLaunch(), new PuttBallData(), new PuttDownSwingData()));

            // While disarmed even a valid putt is refused; the 300 ms pauses let each command
            // arrive before the next shot.
            E6.Send(Game.Disarm);
            Thread.Sleep(300);
            Refused(() => Host.Device.Putt(putt, new PuttBallData(), new PuttDownSwingData()));
            E6.Send(Game.Arm);
            Thread.Sleep(300);

            // A bare ball launch opens a shot that sends only the environment request and config.
            // A full swing while that shot is open is refused, so exactly those two lines follow
            // this count.
            int sending = E6.Lines("trusim> ").Length;
            Host.Device.ShotHandler.OnBallLaunch(launch);
            Thread.Sleep(300);
            Refused(() => Host.Device.Swing(launch, Spin, Club));
            Assert.Equal(new[] { "GetEnvironmentData", "SetConfigData" }, Types(SentAfter(sending, 0)));
        }
    }
}
