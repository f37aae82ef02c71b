// Stand-in for the launch monitor SDK (PRIBEVIO.SDK): a small ball flight and putt roll model that
// computes the ball's path from its launch and the environment.
using System;
using System.Collections.Generic;

namespace PRIBEVIO.SDK
{
    public static class FlightEquation
    {
        public class Environment
        {
            public readonly double windSpeedMPS;
            /// <summary>
            /// The direction the wind blows toward, in degrees from down range toward the right.
            /// </summary>
            public readonly double windAngleDeg;
            public readonly double temperatureF;
            public readonly double pressurePSI;
            public readonly double humidityPCNT_0to100;

            public Environment(double windSpeedMPS, double windAngleDeg, double temperatureF, double pressurePSI, double humidityPCNT_0to100)
            {
                this.windSpeedMPS = windSpeedMPS;
                this.windAngleDeg = windAngleDeg;
                this.temperatureF = temperatureF;
                this.pressurePSI = pressurePSI;
                this.humidityPCNT_0to100 = humidityPCNT_0to100;
            }
        }

        // Conventions: X down range, Y up, Z to the right when looking down range (metres).
        // Azimuth is positive to the right; positive side spin curves the ball to the right (+Z).
        // Wind: windAngleDeg is the direction it blows toward, 0 = down range, 90 = toward +Z.
        private const double BallMassKg = 0.04593;
        private const double BallRadiusM = 0.021335;
        private const double Gravity = 9.81;
        private const double MphToMps = 0.44704;
        private const double SpinDecaySeconds = 25.0;    // spin falls by e every 25 s
        private const double GreenDecelerationMps2 = 0.6; // rolling friction on a green
        private const int MaxPoints = 100000;             // guard against a tiny time step

        public static BallPosition[] ForShot(BallType ballType, Environment env, double startTime, double endTime, double timeStep, BallLaunch launch, SpinData spin)
        {
            var points = new List<BallPosition>();
            Add(points, startTime, 0, 0, 0);
            if (!(timeStep > 0) || launch == null)
            {
                return points.ToArray();
            }

            double speed = Clamp(launch.BallSpeedMPH, 0, 300) * MphToMps;
            double elev = launch.LaunchAngleDeg * Math.PI / 180.0;
            double azim = launch.AzimuthDeg * Math.PI / 180.0;
            double vx = speed * Math.Cos(elev) * Math.Cos(azim), vy = speed * Math.Sin(elev), vz = speed * Math.Cos(elev) * Math.Sin(azim);

            // Spin vector (rad/s), fixed in direction: back spin about the horizontal axis square to
            // the launch direction (its Magnus force lifts), side spin about -Y (its force pushes to +Z).
            double back = Clamp(spin?.BackSpinRPM ?? 0, -20000, 20000) * Math.PI / 30.0;
            double side = Clamp(spin?.SideSpinRPM ?? 0, -20000, 20000) * Math.PI / 30.0;
            double wx = -back * Math.Sin(azim), wy = -side, wz = back * Math.Cos(azim);
            double spin0 = Math.Sqrt(wx * wx + wy * wy + wz * wz);

            double windSpeed = Clamp(env?.windSpeedMPS ?? 0, 0, 100);
            double windAngle = (env?.windAngleDeg ?? 0) * Math.PI / 180.0;
            double windX = windSpeed * Math.Cos(windAngle), windZ = windSpeed * Math.Sin(windAngle);
            // Force per unit mass per (coefficient * speed squared): 0.5 * rho * area / mass.
            double k = 0.5 * AirDensity(env) * Math.PI * BallRadiusM * BallRadiusM / BallMassKg;

            // Integrate with small sub steps; emit one point per time step.
            int subSteps = (int)Math.Min(1000, Math.Ceiling(timeStep / 0.002));
            double dt = timeStep / subSteps;
            double x = 0, y = 0, z = 0;
            for (int n = 1; startTime + n * timeStep <= endTime + 1e-9 && n < MaxPoints; n++)
            {
                for (int i = 0; i < subSteps; i++)
                {
                    double t = startTime + (n - 1) * timeStep + i * dt;
                    // Air relative velocity, spin ratio and the coefficients.
                    double rx = vx - windX, ry = vy, rz = vz - windZ;
                    double rel = Math.Sqrt(rx * rx + ry * ry + rz * rz);
                    double decay = Math.Exp(-(t - startTime) / SpinDecaySeconds);
                    double omega = spin0 * decay;
                    double s = rel > 1e-9 ? omega * BallRadiusM / rel : 0;
                    double cd = 0.18 + 0.4 * s;
                    double cl = 3.0 * s / (1 + 6 * s);

                    // Drag opposes the relative velocity; lift is along spin x velocity.
                    double ax = -k * cd * rel * rx, ay = -k * cd * rel * ry - Gravity, az = -k * cd * rel * rz;
                    if (omega > 1e-9 && rel > 1e-9)
                    {
                        double f = k * cl * rel / spin0; // |spin x rel| is spin0 * rel * sin(angle)
                        ax += f * (wy * rz - wz * ry);
                        ay += f * (wz * rx - wx * rz);
                        az += f * (wx * ry - wy * rx);
                    }

                    // Semi-implicit Euler step.
                    vx += ax * dt; vy += ay * dt; vz += az * dt;
                    double nx = x + vx * dt, ny = y + vy * dt, nz = z + vz * dt;
                    if (ny < 0)
                    {
                        // Landed: interpolate to Y = 0 and make it the last point.
                        double frac = y / (y - ny);
                        Add(points, t + frac * dt, x + frac * (nx - x), 0, z + frac * (nz - z));
                        return points.ToArray();
                    }
                    x = nx; y = ny; z = nz;
                }
                Add(points, startTime + n * timeStep, x, y, z);
            }
            return points.ToArray();
        }

        public static BallPosition[] ForPutt(BallType ballType, Environment env, double startTime, double endTime, double timeStep, PuttBallData ballData, PuttBallLaunch launch)
        {
            // The ball rolls straight along its azimuth on a flat green with constant deceleration;
            // launch angle, spin and wind are ignored.
            var points = new List<BallPosition>();
            Add(points, startTime, 0, 0, 0);
            double speed = Clamp(launch?.BallSpeedMPH ?? 0, 0, 100) * MphToMps;
            if (!(timeStep > 0) || speed <= 0)
            {
                return points.ToArray();
            }

            double azim = launch.AzimuthDeg * Math.PI / 180.0;
            double stopTime = speed / GreenDecelerationMps2;
            for (int i = 1; i < MaxPoints; i++)
            {
                double t = Math.Min(i * timeStep, stopTime);
                if (startTime + t > endTime + 1e-9)
                {
                    break;
                }
                double d = speed * t - 0.5 * GreenDecelerationMps2 * t * t;
                Add(points, startTime + t, d * Math.Cos(azim), 0, d * Math.Sin(azim));
                if (t >= stopTime)
                {
                    break;
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Moist air density (kg/m³) from temperature (°F), pressure (psi) and relative humidity (%).
        /// </summary>
        private static double AirDensity(Environment env)
        {
            if (env == null)
            {
                return 1.2;
            }
            double tempC = Clamp((env.temperatureF - 32.0) * 5.0 / 9.0, -60, 60);
            double pressurePa = Clamp(env.pressurePSI, 0, 30) * 6894.757;
            // Saturation vapour pressure (Tetens) times relative humidity.
            double vapourPa = Clamp(env.humidityPCNT_0to100, 0, 100) / 100.0 * 610.78 * Math.Exp(17.27 * tempC / (tempC + 237.3));
            vapourPa = Math.Min(vapourPa, pressurePa);
            double kelvin = tempC + 273.15;
            return (pressurePa - vapourPa) / (287.05 * kelvin) + vapourPa / (461.5 * kelvin);
        }

        private static double Clamp(double value, double min, double max)
        {
            return double.IsNaN(value) ? 0 : Math.Max(min, Math.Min(max, value));
        }

        private static void Add(List<BallPosition> points, double time, double x, double y, double z)
        {
            // A landing or stop at the same time as the last point replaces it.
            if (points.Count > 0 && time - points[points.Count - 1].Time_seconds < 1e-9)
            {
                points.RemoveAt(points.Count - 1);
            }
            points.Add(new BallPosition { Index = points.Count, Time_seconds = time, X_meters = x, Y_meters = y, Z_meters = z });
        }
    }
}
