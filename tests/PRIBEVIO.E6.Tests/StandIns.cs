/*
 * Test helpers that run stub programs as child processes and stand in for the library's host.
 * StandIn finds a built stub from the solution root and the current build configuration, starts
 * it, collects its output under a lock and lets tests block until an expected line appears. Web
 * keeps one web stub alive across tests and points the default web proxy at it before creating
 * accounts through the web services. Host builds a DataManager over a player source, a device and
 * itself as process manager, recording game-in-progress changes, retries and external closes for
 * assertions. Tests in this assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using PRIBEVIO.E6;
using PRIBEVIO.E6.Foresight;
using PRIBEVIO.E6.Players;
using PRIBEVIO.SDK;
using Xunit;
using WebE6 = PRIBEVIO.E6.WebServices.E6;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// A stand-in started as a process; it keeps every line it prints and takes lines on its input.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Guarded by locking on itself; the same object is the monitor that WaitFor sleeps on and
        /// the output handler pulses.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        /// <summary>
        /// The expected lines are awaited in order; if any wait times out, the process is killed
        /// before the exception is rethrown, so a failed start leaves no stub running.
        /// </summary>
        private StandIn(string program, params string[] waitFor)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            // The child starts without the HTTPS_PROXY variable, so it does not inherit that proxy
            // setting from the test process.
            start.Environment.Remove("HTTPS_PROXY");
            process = Process.Start(start);
            // A null Data marks the end of the output stream and is skipped; PulseAll wakes any
            // WaitFor blocked on the lock.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.BeginOutputReadLine();
            // Kills the child when the test host exits, even if the test never disposed it.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Dispose();
            try
            {
                foreach (string text in waitFor) WaitFor(text);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static string Root { get; } = FindRoot();
        /// <summary>
        /// For a base directory like .../bin/Debug/net10.0/, trimming the separator and taking the
        /// parent gives "Debug", which picks the stubs built the same way.
        /// </summary>
        private static readonly string Configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PRIBEVIO.E6.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// For "E6Connect" under Debug this gives Root/stubs/E6Connect/bin/Debug/net10.0/E6Connect,
        /// the executable with no extension.
        /// </summary>
        private static string Program(string name) => Path.Combine(Root, "stubs", name, "bin", Configuration, "net10.0", name);

        /// <summary>
        /// The E6 stand-in, listening on both ports.
        /// </summary>
        public static StandIn E6() => new StandIn(Program("E6Connect"), "listening on 127.0.0.1:2484");

        /// <summary>
        /// A second E6 stand-in, waiting for the running one to free its ports.
        /// </summary>
        public static StandIn E6Waiting() => new StandIn(Program("E6Connect"), "2484 busy", "2483 busy");

        /// <summary>
        /// The E6 stand-in serving TruSim while the test holds the Range port.
        /// </summary>
        public static StandIn E6WithoutRange() => new StandIn(Program("E6Connect"), "2484 busy", "listening on 127.0.0.1:2483");

        public static StandIn Web() => new StandIn(Program("WebServices"), "stand-in ready");

        public bool Exited => process.HasExited;

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public string[] Lines(string prefix)
        {
            // Returns the remainder after the prefix, so prefix "shot " on the line "shot 12"
            // yields "12"; the list is copied under the lock.
            lock (lines) return lines.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();
        }

        /// <summary>
        /// Waits for the count-th printed line that holds the text, and returns it.
        /// </summary>
        public string WaitFor(string text, int count = 1, int timeoutMs = 15000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (lines)
            {
                while (true)
                {
                    // Matches are counted over every line since start, so count 2 means the second
                    // matching line ever printed, not the second after this call.
                    var found = lines.Where(l => l.Contains(text)).ToArray();
                    if (found.Length >= count) return found[count - 1];
                    if (DateTime.Now > until) throw new TimeoutException("No line with " + text + " in:\n" + string.Join("\n", lines));
                    // Releases the lock for up to 100 ms so the output handler can add lines, then
                    // rechecks; the deadline is tested on each pass.
                    Monitor.Wait(lines, 100);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException once the process has exited; ignoring it
                // lets Dispose run twice, from a test and from the exit hook.
                process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The web stand-in, started once for the whole run; the library reaches it as its proxy.
    /// </summary>
    public static class Web
    {
        private static StandIn running;

        public static StandIn Ensure()
        {
            // Locking the type object serialises Ensure and Stop.
            lock (typeof(Web))
            {
                // Set on every call, even when the stub is already running, so the library's web
                // requests go through the stub on port 8888.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8888");
                if (running != null && !running.Exited) return running;
                return running = StandIn.Web();
            }
        }

        public static void Stop()
        {
            lock (typeof(Web))
            {
                running?.Dispose();
                running = null;
            }
        }

        /// <summary>
        /// Makes a full account with a fresh e-mail and returns its e-mail.
        /// </summary>
        public static string NewFullAccount(string password = "secret")
        {
            Ensure();
            // The "N" format gives 32 hex digits with no hyphens, making each address fresh.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            var created = WebE6.CreateFullUserWithoutPhoneNumber(new WebE6.API.Requests.CreateFullUserWithoutPhoneNumber { email = email, password = password, displayName = "New", handedness = "right" });
            Assert.True(created.Successful);
            return email;
        }

        public static PhoneNumberE6 NewLimitedAccount()
        {
            Ensure();
            // "555" plus seven random digits makes a ten-digit number.
            var phone = new PhoneNumberE6("555" + Random.Shared.Next(1000000, 9999999));
            var created = WebE6.CreateLimitedUserByPhoneNumber(new WebE6.API.Requests.CreateLimitedUserByPhoneNumber { phoneNumber = phone.ToString(false), displayName = "New" });
            Assert.True(created.Successful);
            return phone;
        }
    }

    /// <summary>
    /// The host's part as the example plays it, with what the library told it kept for the tests.
    /// </summary>
    public sealed class Host : IE6ProcessManager, IDisposable
    {
        public readonly Example.PlayerDataSource Players = new Example.PlayerDataSource();
        public readonly Device Device = new Device();
        public readonly List<bool> GameInProgressChanges = new List<bool>();
        public readonly List<bool> Retries = new List<bool>();
        public volatile int E6Closed;
        public readonly DataManager DataManager;

        public Host()
        {
            // Config.Shared outlives each test, so a failure switch left on by an earlier test is
            // cleared here.
            Config.Shared.ForceAllForesightCallsToFail = false;
            var devices = new DeviceAPI();
            // The device is connected on the left side before the DataManager is built over these
            // devices.
            devices.Left.Connect(Device);
            // The callback may run on another thread, so additions to the list are locked.
            DataManager = new DataManager(Players, devices, this, b => { lock (GameInProgressChanges) GameInProgressChanges.Add(b); });
            DataManager.ShotsFromDeviceEnabled = true;
        }

        public Player AddFull(string email, string name = "Ann", string password = "secret")
        {
            Assert.Equal(AddPlayerResult.Success, Players.Add(new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = email, E6FullUserPassword = password, LocalPlayerName = name, LocalPlayerHandicap = 7 }, "fs-" + name));
            // The player just added is taken as the last entry in the list; the list is read while
            // the lock is held.
            using (Players.Lock(out var list)) return list.Last();
        }

        /// <summary>
        /// What the test does between the failure and the host's retry.
        /// </summary>
        public Action BeforeRetry;

        public void ForesightConnectionFailed(ConnectionFailedException error)
        {
            BeforeRetry?.Invoke();
            lock (Retries) Retries.Add(error.Retry());
        }

        public void E6ProcessClosedExternally() => E6Closed++;

        public void Dispose() => DataManager.Dispose();
    }
}
