/*
 * Turns device SDK shot callbacks into messages for the E6 simulator over a TruSim connection. A
 * launch callback, for a full swing or a putt, must pass the checks in CanStartNewShotFromSDK. It
 * then picks a per-shot handler by launch angle: FlightEquation computes and sends a trajectory,
 * while SimpleShotData sends only ball and club figures. Spin data, or putt ball data followed by
 * downswing data, completes the shot; the handler sends it, and the completion callback clears
 * currentShotHandler so the next launch can start. Full-swing club data is sent afterwards by a
 * background task that waits for that clear, and a discard flag set at launch drops the follow-up
 * callbacks of a rejected shot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIBEVIO.E6.TruSimAPI;
using PRIBEVIO.SDK;
using Environment = PRIBEVIO.SDK.FlightEquation.Environment;
using PRIBEVIO.E6.TruSimAPI.MessagesToE6;
using System.Runtime.CompilerServices;

namespace PRIBEVIO.E6
{
    // ReSharper disable once InconsistentNaming
    internal class SDKHandler : IDisposable, PRIBEVIO.SDK.IShotHandler
    {
        private readonly PRIBEVIO.SDK.Device device;
        private readonly BallType ballType;
        /// <summary>
        /// Called once per shot, at completion, with the device to get the environment passed to
        /// the handler.
        /// </summary>
        private readonly Func<PRIBEVIO.SDK.Device, Environment> getEnvironmentCallback;
        private readonly PRIBEVIO.E6.TruSimAPI.Connection truSimConnection;
        private readonly PRIBEVIO.E6.GameState stateMachine;

        /// <summary>
        /// Static, so one flag covers every instance; while false, every launch fails the first
        /// check in CanStartNewShotFromSDK.
        /// </summary>
        public static volatile bool Enabled = true;

        public SDKHandler(PRIBEVIO.SDK.Device device, BallType ballType, Func<Device, Environment> getEnvironmentCallback, Connection truSimConnection, GameState stateMachine)
        {
            this.device = device;
            this.ballType = ballType;
            this.getEnvironmentCallback = getEnvironmentCallback;
            this.truSimConnection = truSimConnection;
            this.stateMachine = stateMachine;
            currentShotHandler = null;
            // Registered last, so SDK callbacks reach this instance only once its fields are set.
            device.ShotHandler = this;
        }

        public void Dispose()
        {
        }

        void IShotHandler.OnStatusData(StatusData status)
        {

        }

        /// <summary>
        /// Returns true only if every check below passes, tested in this order; the first failing
        /// check logs why the shot is dropped and returns false. When not passed, caller is filled
        /// in automatically with the calling member's name, so the log shows which callback was
        /// rejected.
        /// </summary>
        private bool CanStartNewShotFromSDK(double launchSpeed, [CallerMemberName]string caller = null)
        {
            if (Enabled == false)
            {
                Console.WriteLine("===WARNING: SHOT DATA DISCARDED=== " + caller + " is requesting to send a shot to E6 but we have disabled shots (failed connection to Contoso servers?)");
                return false;
            }

            if (stateMachine.ShotInProgress == null)
            {
                Console.WriteLine("===WARNING: SHOT DATA DISCARDED=== " + caller + " is requesting to send a shot to E6 but E6 has not given us a SetupForShot message yet.");
                return false;
            }

            // A non-null handler means the previous shot has not yet reached
            // SdkHandlerShotCompleted, so only one shot is handled at a time.
            if (currentShotHandler != null)
            {
                Console.WriteLine("===WARNING: SHOT DATA DISCARDED=== " + caller + " is requesting to send a shot to E6 but we are still in the process of sending the last shot");
                return false;
            }

            if (stateMachine.ArmedForShot == false)
            {
                Console.WriteLine("===WARNING: SHOT DATA DISCARDED=== " + caller + " is requesting to send a shot to E6 but E6 is in the Disarm state.");
                return false;
            }


            // Only an exact zero is rejected; any other value, negative included, passes.
            if (launchSpeed == 0)
            {
                Console.WriteLine("===WARNING: SHOT DATA DISCARDED=== " + caller + " is requesting to send a shot but launchSpeed is 0.0");
                return false;
            }

            return true;
        }

        #region full swing

        /// <summary>
        /// Per-shot handler for launches above MinAngleDegreesForFlightEquation: it computes the
        /// ball's path with the SDK flight equation and sends that trajectory along with ball and
        /// club data before triggering the shot.
        /// </summary>
        private class FlightEquation : ISdkHandler
        {
            /// <summary>
            /// With FlightPointDifference this samples from 0 to 10 s every 0.05 s, which is 200
            /// steps.
            /// </summary>
            private static readonly TimeSpan FlightTime = TimeSpan.FromSeconds(10); // it is important that flight time is bigger than any time we will get from fs sdk on spin data (spin data has the biggest flight time as of today)
            private static readonly TimeSpan FlightPointDifference = TimeSpan.FromMilliseconds(50); // how much time between each flight point in the flight equation


            /// <summary>
            /// Set when the launch callback creates this handler; LogTime prints the milliseconds
            /// elapsed since then.
            /// </summary>
            private readonly DateTime dtBallLaunch;
            public FlightEquation(Connection truSimConnection)
            {
                dtBallLaunch = DateTime.Now;
                LogTime("FlightEquation Created");

                // The two handlers differ here: this one passes true, SimpleShotData passes false.
                truSimConnection.SetConfigData(true);
            }

            private void LogTime(string message)
            {
                Console.WriteLine(string.Format("___________ {0} : {1}", (DateTime.Now - dtBallLaunch).TotalMilliseconds, message));
            }

            /// <summary>
            /// Scales the vector in place to unit length; for example (3, 4, 0) has length 5 and
            /// becomes (0.6, 0.8, 0).
            /// </summary>
            internal static void Normalize(ref Vec3 vec3)
            {
                // A zero wind vector (a calm course) stays as it is: it has no direction, and its
                // inverse length would turn every component into NaN.
                var length = Math.Sqrt(vec3.X * vec3.X + vec3.Y * vec3.Y + vec3.Z * vec3.Z);
                if (length == 0) return;
                var inverseLength = 1d / length;
                vec3.X *= inverseLength;
                vec3.Y *= inverseLength;
                vec3.Z *= inverseLength;
            }

            /// <summary>
            /// Runs from OnSpinData while sdkLock is held. It replaces the wind direction in env
            /// with one derived from the game's camera-relative wind and computes the trajectory.
            /// It then sends ball data, empty club data and the trajectory, then the shot, and
            /// finally calls onShotComplete.
            /// </summary>
            void ISdkHandler.SDKCallbacksComplete(Connection truSimConnection, BallType ballType, PRIBEVIO.SDK.FlightEquation.Environment env,
                Action onShotComplete, GameState stateMachine, BallLaunch ballLaunch, SpinData spinData)
            {
                LogTime("SDKCallbacksComplete entered");

                // We need to provide relative wind info in a normalized usable format.
                double ToDegrees(double radians) { return (radians > 0 ? radians : (2 * Math.PI + radians)) * 360 / (2 * Math.PI); }

                var RelE6 = stateMachine.CurrentGame.TruSimEnvironment.Details.WindRelativeToCameraDirection;
                Normalize(ref RelE6);

                Console.WriteLine("Normalized RelE6: {0}, {1}, {2}", RelE6.X, RelE6.Y, RelE6.Z);

                // X is the first argument, so the angle is measured from the +Y axis toward +X;
                // normalized wind (0.6, 0.8) gives about 0.6435 rad, or 36.87 degrees.
                var radAngle = Math.Atan2(RelE6.X, RelE6.Y);

                Console.WriteLine("RelE6 Atan2: " + radAngle);

                var degSimpleAngle = ToDegrees(radAngle);
                Console.WriteLine("RelE6 Degrees: " + degSimpleAngle);

                degSimpleAngle = Interpolate.NormalizeDegrees(degSimpleAngle);
                Console.WriteLine("RelE6 Degrees: " + degSimpleAngle);

                // Only the direction changes; speed, temperature, pressure and humidity are copied
                // from env.
                var newEnv = new Environment(env.windSpeedMPS, degSimpleAngle, env.temperatureF, env.pressurePSI, env.humidityPCNT_0to100);

                // Samples the flight from time 0 to FlightTime in FlightPointDifference steps, all
                // given in seconds.
                var rawPoints = PRIBEVIO.SDK.FlightEquation.ForShot(ballType, newEnv, 0, FlightTime.TotalSeconds, FlightPointDifference.TotalSeconds, ballLaunch, spinData);
                
                var convertedPoints = ConvertPoints(rawPoints);

                var ballTrajecGram = new SetBallTrajectoryData { BallTrajectoryData = convertedPoints.ToArray() };

                // Side spin is sent with its sign flipped; SimpleShotData does the same, so both
                // paths agree.
                var ballData = SetBallData.BackAndSideSpin(ballLaunch.LaunchAngleDeg, ballLaunch.AzimuthDeg, ballLaunch.BallSpeedMPH, spinData.BackSpinRPM, -spinData.SideSpinRPM);

                truSimConnection.SendBallData(ballData);
                // An all-zero club message; the measured club figures follow later from
                // OnClubData.
                truSimConnection.SendClubData(new SetClubData());
                truSimConnection.SetBallTrajectoryData(ballTrajecGram);            

                truSimConnection.SendShot();

                // Clears currentShotHandler, which also releases the task waiting in OnClubData.
                onShotComplete();
            }

            /// <summary>
            /// Putt counterpart, called from OnPuttDownSwingData under sdkLock. Unlike the full
            /// swing it uses env as given, with no camera-relative wind. It sends club figures
            /// taken from the downswing data without clamping.
            /// </summary>
            void ISdkHandler.SDKCallbacksCompletePutt(Connection truSimConnection, BallType ballType, Environment env, Action onShotComplete, PuttBallData puttBallData, PuttBallLaunch puttBallLaunch, PuttDownSwingData puttDownSwingData)
            {
                var rawPoints = PRIBEVIO.SDK.FlightEquation.ForPutt(ballType, env, 0, FlightTime.TotalSeconds, FlightPointDifference.TotalSeconds, puttBallData, puttBallLaunch);
                var ballData = SetBallData.ForPutt(puttBallLaunch, puttBallData);
                var clubData = new PRIBEVIO.E6.TruSimAPI.MessagesToE6.SetClubData
                                   {
                                       ClubData =
                                           new TruSimAPI.MessagesToE6.SetClubData.ClubDataParams
                                               {
                                                   ClubHeadSpeed = puttDownSwingData.ClubSpeedMPH,
                                                   ClubAngleFace = puttDownSwingData.FaceAngleDeg,
                                                   ClubAnglePath = puttDownSwingData.HorizontalPathDeg
                                               }
                                   };
                var convertedPoints = ConvertPoints(rawPoints);
                var ballTrajecGram = new TruSimAPI.MessagesToE6.SetBallTrajectoryData { BallTrajectoryData = convertedPoints.ToArray() };

                truSimConnection.SendBallData(ballData);
                truSimConnection.SendClubData(clubData);
                truSimConnection.SetBallTrajectoryData(ballTrajecGram);

                truSimConnection.SendShot();
                
                onShotComplete();
            }

            /// <summary>
            /// Builds one E6 trajectory point per flight-equation point, converting metres to feet
            /// and ordering the position as Z, X, Y; an empty input gives an empty list. Each point
            /// is also logged with its index padded to three digits.
            /// </summary>
            private static List<SetBallTrajectoryData.Point> ConvertPoints(BallPosition[] fromFE)
            {

                var points = new List<SetBallTrajectoryData.Point>();
                for (int i = 0; i < fromFE.Length; i++)
                {
                    var pt = fromFE[i];
                    var time = pt.Time_seconds;
                    var z = meters2feet(pt.Z_meters);
                    var x = meters2feet(pt.X_meters);
                    var y = meters2feet(pt.Y_meters);

                    points.Add(new SetBallTrajectoryData.Point { Time = time, Position = new[] { z, x, y } });
                    Console.WriteLine(string.Format("Point {0} - time {1:F3}: {2:F3},  {3:F3},  {4:F3}  -  index {5}", i.LeadZeroes(3), time, z, x, y, pt.Index));
                }
                return points;
            }

            /// <summary>
            /// Feet per metre; 10 m becomes 32.8084 ft.
            /// </summary>
            private static double meters2feet(double meters) { return meters * 3.28084; }
        }

        #endregion

        #region simple shot data

        /// <summary>
        /// Per-shot handler for launches at or below MinAngleDegreesForFlightEquation: it sends
        /// only ball and club figures, with no trajectory.
        /// </summary>
        private class SimpleShotData : ISdkHandler
        {
            public SimpleShotData(Connection truSimConnection)
            {
                truSimConnection.SetConfigData(false);
            }

            /// <summary>
            /// Runs inside the caller's sdkLock section, so the 10 ms sleep also keeps the lock
            /// held and blocks the other callbacks for that time.
            /// </summary>
            private static void SendShot(Connection truSimConnection, SetBallData ballData, SetClubData clubData, Action onComplete)
            {
                truSimConnection.SendBallData(ballData);
                truSimConnection.SendClubData(clubData);
                System.Threading.Thread.Sleep(10);
                truSimConnection.SendShot();
                onComplete();
            }

            void ISdkHandler.SDKCallbacksComplete(Connection truSimConnection, PRIBEVIO.SDK.BallType ballType, PRIBEVIO.SDK.FlightEquation.Environment env,
                Action onShotComplete, GameState stateMachine, BallLaunch ballLaunch, SpinData spinData)
            {
                var ballData = SetBallData.BackAndSideSpin(ballLaunch.LaunchAngleDeg, ballLaunch.AzimuthDeg, ballLaunch.BallSpeedMPH, spinData.BackSpinRPM, -spinData.SideSpinRPM);

                var clubData = new SetClubData(); // all zeros. needed to tell E6 that shot is still in progress.
                SendShot(truSimConnection, ballData, clubData, onShotComplete);
            }

            void ISdkHandler.SDKCallbacksCompletePutt(Connection truSimConnection, BallType ballType, Environment env, Action onShotComplete, PuttBallData puttBallData, PuttBallLaunch puttBallLaunch, PuttDownSwingData puttDownSwingData)
            {
               
                // Putt club figures come from the downswing data, so this club message is filled
                // rather than left at zero.
                var ballData = SetBallData.ForPutt(puttBallLaunch, puttBallData);
                var clubData = new PRIBEVIO.E6.TruSimAPI.MessagesToE6.SetClubData
                {
                    ClubData =
                        new TruSimAPI.MessagesToE6.SetClubData.ClubDataParams
                        {
                            ClubHeadSpeed = puttDownSwingData.ClubSpeedMPH,
                            ClubAngleFace = puttDownSwingData.FaceAngleDeg,
                            ClubAnglePath = puttDownSwingData.HorizontalPathDeg
                        }
                };
                SendShot(truSimConnection, ballData, clubData, onShotComplete);
               
            }
        }

        #endregion

        #region sdk handler

        /// <summary>
        /// Common entry points for the two per-shot handlers; only the full-swing one receives the
        /// game state, which FlightEquation reads for the wind.
        /// </summary>
        interface ISdkHandler
        {
            void SDKCallbacksComplete(Connection truSimConnection, BallType ballType, PRIBEVIO.SDK.FlightEquation.Environment env,
                Action onShotComplete, GameState stateMachine, BallLaunch ballLaunch, SpinData spinData);
            void SDKCallbacksCompletePutt(Connection truSimConnection, BallType ballType, Environment env, Action onShotComplete, PuttBallData puttBallData, PuttBallLaunch puttBallLaunch, PuttDownSwingData puttDownSwingData);
        }

        // this is to handle race condition when shot is still in progress and sdk continues sends us data that we do not need
        private volatile bool discardingCurrentMessagesFromForesightSDK;
        /// <summary>
        /// Guards the launch, spin and putt callbacks and the handler's reset. Monitor locks are
        /// re-entrant, so SdkHandlerShotCompleted can take it again when a handler calls it from
        /// within OnSpinData on the same thread.
        /// </summary>
        private readonly object sdkLock = new object();

        /// <summary>
        /// Non-null from an accepted launch until its shot has been sent. OnClubData's task reads
        /// it outside the lock on another thread, a read that the volatile marking covers.
        /// </summary>
        private volatile ISdkHandler currentShotHandler;
        /// <summary>
        /// Saved at launch and read in OnSpinData, since spin data arrives in a separate callback.
        /// </summary>
        private SDK.BallLaunch ballLaunch;
        private SDK.PuttBallData puttBallData;
        private SDK.PuttBallLaunch puttBallLaunch;

        /// <summary>
        /// Strict comparison: a launch of exactly 3 degrees uses SimpleShotData, while 3.1 degrees
        /// uses FlightEquation.
        /// </summary>
        private const double MinAngleDegreesForFlightEquation = 3;

        /// <summary>
        /// Passed to the handlers as onShotComplete; clearing the handler lets the next launch pass
        /// CanStartNewShotFromSDK.
        /// </summary>
        private void SdkHandlerShotCompleted()
        {
            lock (sdkLock)
            {
                currentShotHandler = null;
            }
        }


        void IShotHandler.OnBallLaunch(BallLaunch ball)
        {
            lock (sdkLock)
            {
                // Set on every launch, so a rejected launch drops its own spin and club callbacks,
                // and an accepted one lifts a drop left by an earlier rejection.
                discardingCurrentMessagesFromForesightSDK = !CanStartNewShotFromSDK(ball.BallSpeedMPH);
                if (discardingCurrentMessagesFromForesightSDK)
                {
                    return;
                }

                ballLaunch = ball;

                // Asks the connection for environment data at launch, ahead of the spin callback
                // that completes the shot.
                truSimConnection.GetEnvironmentData();

                if (ballLaunch.LaunchAngleDeg > MinAngleDegreesForFlightEquation)
                {
                    currentShotHandler = new FlightEquation(truSimConnection); // can only do flight equation if launch angle is high enough
                }
                else
                {
                    currentShotHandler = new SimpleShotData(truSimConnection); // use simple shot data if angle is too low
                }
            }
            
        }

        void IShotHandler.OnSpinData(SpinData spin)
        {
            lock (sdkLock)
            {
                if (discardingCurrentMessagesFromForesightSDK)
                {
                    return;
                }

                // Spin data with no accepted launch since the last shot is ignored.
                if (currentShotHandler == null)
                {
                    return;
                }
                // let the state machine worry about deal with this variable
                var env = this.getEnvironmentCallback(device);
                currentShotHandler.SDKCallbacksComplete(truSimConnection, ballType, env, SdkHandlerShotCompleted, stateMachine, ballLaunch, spin);
            }
        }

        /// <summary>
        /// Not under sdkLock: it returns at once and sends the club figures on a pool thread.
        /// </summary>
        void IShotHandler.OnClubData(ClubData club)
        {
            if (discardingCurrentMessagesFromForesightSDK)
            {
                return;
            }

            // Checks every 10 ms until the handler is cleared, meaning the shot from the spin
            // callback has been sent. It then waits a further 500 ms before sending the club
            // figures as a shot update. If no shot is in progress, the loop ends at once.
            Task.Run(() =>
            {
                while (currentShotHandler != null)
                {
                    System.Threading.Thread.Sleep(10);
                }
                System.Threading.Thread.Sleep(500);
                // float.MaxValue marks a missing face or path angle and is sent as 0; other values
                // are clamped, so 230 mph becomes 200 and a -20 degree face becomes -15.
                var cd = new SetClubData()
                {
                    ClubData = new SetClubData.ClubDataParams()
                    {
                        ClubHeadSpeed = club.ClubSpeedMPH.Clamp(0, 200), // 200 is maximum that E6 will accept. if we send more than that nothing happens
                        ClubAngleFace = club.FaceAngleDeg == float.MaxValue ? 0 : club.FaceAngleDeg.Clamp(-15, 15),
                        ClubAnglePath = club.HorizontalPathDeg == float.MaxValue ? 0 : club.HorizontalPathDeg.Clamp(-15, 15),
                    }
                };

                truSimConnection.SendClubData(cd);
                truSimConnection.SendUpdateShotData();
            });            
        }

        #endregion

        #region putt

        /// <summary>
        /// Gates and starts a putt as OnBallLaunch does, choosing the handler by the putt's own
        /// launch angle.
        /// </summary>
        void IShotHandler.OnPuttBallLaunch(PuttBallLaunch puttBallLaunch)
        {
            lock (sdkLock)
            {
                discardingCurrentMessagesFromForesightSDK = !CanStartNewShotFromSDK(puttBallLaunch.BallSpeedMPH);
                if (discardingCurrentMessagesFromForesightSDK)
                {
                    return;
                }
                
                truSimConnection.GetEnvironmentData();
                if (puttBallLaunch.LaunchAngleDeg > MinAngleDegreesForFlightEquation)
                {
                    currentShotHandler = new FlightEquation(truSimConnection); // can only do flight equation if launch angle is high enough
                }
                else
                {
                    currentShotHandler = new SimpleShotData(truSimConnection); // use simple shot data if angle is too low
                }
                // The putt data is reset to null here, so data left over from an earlier putt is
                // never reused. If the downswing data arrives before the putt ball data, no putt
                // is sent.
                this.puttBallLaunch = puttBallLaunch;
                this.puttBallData = null;
            }
            
        }

        void IShotHandler.OnPuttBallData(PuttBallData ballData)
        {
            lock (sdkLock)
            {
                if (discardingCurrentMessagesFromForesightSDK)
                {
                    return;
                }
                // A later call replaces the stored data, so the downswing uses the most recent
                // putt ball data.
                this.puttBallData = ballData;
                
            }
        }

        void IShotHandler.OnPuttDownSwingData(PuttDownSwingData puttDownSwingData)
        {
            lock (sdkLock)
            {
                if (discardingCurrentMessagesFromForesightSDK)
                {
                    return;
                }
                // A downswing with no accepted putt launch since the last shot, or before its putt
                // ball data, has no putt to send.
                if (currentShotHandler == null || puttBallData == null)
                {
                    return;
                }
                //let the state machine worry about deal with this variable
                var env = this.getEnvironmentCallback(this.device);
                currentShotHandler.SDKCallbacksCompletePutt(truSimConnection, ballType, env, SdkHandlerShotCompleted, puttBallData, puttBallLaunch, puttDownSwingData);
            }
        }

        #endregion
    }
}
