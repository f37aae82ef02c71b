/*
 * Checks rules that need no socket or running game: clamping of ball data, session totals and hole
 * score buckets, ACK parsing, login failure texts and the standard atmosphere. Each test calls the
 * library type directly and compares exact values.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using PRIBEVIO.E6.Foresight.MessagesToForesight;
using PRIBEVIO.E6.FlightEquation;
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.TruSimAPI.MessagesFromE6;
using PRIBEVIO.E6.TruSimAPI.MessagesToE6;
using PRIBEVIO.SDK;
using Xunit;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// The rules the shot and session jobs rest on.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void BallDataIsClampedAndNeverSpinless()
        {
            // Arguments and fields line up in the order the assertion lists them, so -5→0, 100→90,
            // 300→249.9, 25000→20000 and -7000→-6000: each value is pulled to the nearest end of
            // its range.
            var wild = SetBallData.BackAndSideSpin(-5, 100, 300, 25000, -7000).BallData;
            Assert.Equal((0.0, 90.0, 249.9, 20000.0, -6000.0), (wild.LaunchAngle, wild.LaunchDirection, wild.BallSpeed, wild.BackSpin, wild.SideSpin));

            var spinless = SetBallData.BackAndSideSpin(12, 0, 100, 0, 0).BallData;
            // With both spins zero, back spin is raised to 1 while side spin stays 0.
            Assert.Equal((1.0, 0.0), (spinless.BackSpin, spinless.SideSpin));

            // A putt's forward roll goes to E6 as negative back spin.
            var putt = SetBallData.ForPutt(new PuttBallLaunch { BallSpeedMPH = 5 }, new PuttBallData { TotalSpinRPM = 100 }).BallData;
            Assert.Equal(-100.0, putt.BackSpin, 6);
        }

        [Fact]
        public void SessionTotalsKeepAverageAndFirstLongestDrive()
        {
            var session = new EndSession("s");
            session.AddShot(1, 200);
            session.AddShot(2, 250);
            session.AddShot(3, 250);
            // Hole 3 ties hole 2's 250 without replacing it, so the longest drive stays on hole 2;
            // the average 700 / 3 ≈ 233.33 is checked to nine places.
            Assert.Equal((3, 700.0, 250.0, 2), (session.TotalShots, session.TotalDistance_M, session.LongestDrive_M, session.LongestDriveHole));
            Assert.Equal(700.0 / 3, session.DriveAvg_M, 9);
        }

        [Fact]
        public void HoleScoresFallInTheirBuckets()
        {
            var session = new EndSession("s");
            // Nine differences go in, but only 1+1+1+2+2+1 = 8 are counted, so one of them lands
            // in none of these six buckets.
            foreach (double diff in new[] { -3, -2, -1, 0, 1, 2, 1.9, -0.5, 5 })
                session.AddHoleScore(diff);
            Assert.Equal((1, 1, 1, 2, 2, 1), (session.Albatrosses, session.Eagles, session.Birdies, session.Pars, session.Bogeys, session.DoubleBogeys));
        }

        [Fact]
        public void AcknowledgementsOfTheHandshakeAndTheEnvironmentRequestParse()
        {
            foreach (var command in new[] { "Handshake", "GetEnvironmentData", "SendShot" })
                Assert.Equal(command, JsonConvert.DeserializeObject<BaseACK>("{\"Type\":\"ACK\",\"SubType\":\"" + command + "\",\"Details\":\"Success.\"}").SubType.ToString());
        }

        [Fact]
        public void EveryLoginFailureHasATextToShow()
        {
            foreach (var failure in Enum.GetValues<FSXLoginResponse>().Where(r => r != FSXLoginResponse.Success))
                Assert.False(string.IsNullOrWhiteSpace(failure.ToStringToShowUser()));
        }

        [Fact]
        public void StandardAtmosphereAtSeaLevelAndAltitude()
        {
            Assert.Equal(14.696, AirPressureAndTempAtAltitude.GetPSI(0, out double seaLevelC), 3);
            Assert.Equal(15.0, seaLevelC, 6);
            // At 1609, a mile in metres, 15 − 6.5 × 1.609 ≈ 4.54 °C matches the standard lapse
            // rate of 6.5 °C per kilometre.
            Assert.Equal(12.10, AirPressureAndTempAtAltitude.GetPSI(1609, out double mileHighC), 2);
            Assert.Equal(4.54, mileHighC, 2);
        }
    }
}
